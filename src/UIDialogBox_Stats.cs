/*
 * Dialog box that lists name and value rows, stacking each new stat row below the previous one
 * under StatStartLocation.
 */
using UnityEngine;

public class UIDialogBoxStat : MonoBehaviour 
{
	public UILabel StatName;
	public UILabel StatValue;
}

public class UIDialogBox_Stats : UIDialogBox 
{
	public UIWidget StatStartLocation;
	public UIWidget StatEndLocation;
	public UIDialogBoxStat StatPrefab;
	private int statCounter = 0;

	public void AddStat(string name, string value)
	{
		if (StatPrefab != null && StatPrefab.StatName != null && StatStartLocation != null)
		{
			GameObject statGO = NGUITools.AddChild(StatStartLocation.gameObject, StatPrefab.gameObject);
			if (statGO != null)
			{
				// Rows are one label height apart, offset by half a height: with a 20 unit tall
				// label, row 0 sits at y -10 and row 2 at -50.
				float y = -(statCounter * StatPrefab.StatName.localSize.y) - (StatPrefab.StatName.localSize.y * 0.5f);
				statGO.transform.localPosition = new Vector3(statGO.transform.localPosition.x, y, statGO.transform.localPosition.z);
				statGO.name = name;

				// StatEndLocation is moved onto and parented to the newest row, so it marks the
				// bottom of the list.
				StatEndLocation.transform.position = statGO.transform.position;
				StatEndLocation.transform.parent = statGO.transform;

				UIDialogBoxStat stat = statGO.GetComponent<UIDialogBoxStat>();
				if (stat != null)
				{
					if (stat.StatName != null)
					{
						stat.StatName.text = name + ":";
					}
					if (stat.StatValue != null)
					{
						stat.StatValue.text = value;
					}
				}
				statCounter++;
			}
		}
	}
}

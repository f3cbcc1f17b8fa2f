/*
 * Info panel trigger on a station map indicator: the nearest parent UIMapIndicator_Station, found
 * once in Awake, fills the panel, and a right click is passed to the map screen's click handler.
 */
using UnityEngine;

public class UIDisplayInfoPanel_City : UIDisplayInfoPanel 
{
	private UIMapIndicator_Station stationMapIndicator;

	private void Awake()
	{
		stationMapIndicator = GetComponentInParent<UIMapIndicator_Station>();
	}

	protected override UIInfoPanel CreatePanel()
	{
		UIInfoPanel panel = base.CreatePanel();
		if (panel != null && stationMapIndicator != null)
		{
			stationMapIndicator.PopulateInfoPanel(panel);
		}
		return panel;
	}

	private void OnClick()
	{
		if (enabled &&
			UICamera.currentTouchID == -2)//right click
		{
			UIScreen_Map map = UIService.Instance.GetScreen<UIScreen_Map>();
			if (map != null)
			{
				map.OnClickedMap();
			}
		}
	}
}

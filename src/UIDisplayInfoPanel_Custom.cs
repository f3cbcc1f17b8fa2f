/*
 * Lets another component on the same object fill the panel: Awake keeps the first MonoBehaviour
 * implementing IDisplayInfoPanel, and CreatePanel hands each new panel to it.
 */
using UnityEngine;

public class UIDisplayInfoPanel_Custom : UIDisplayInfoPanel 
{
	private IDisplayInfoPanel panelTarget;

	private void Awake()
	{
		foreach (MonoBehaviour monobehavior in GetComponents<MonoBehaviour>())
		{
			panelTarget = monobehavior as IDisplayInfoPanel;
			if (panelTarget != null)
			{
				break;
			}
		}
	}

	protected override UIInfoPanel CreatePanel()
	{
		UIInfoPanel panel = base.CreatePanel();
		if (panel != null && panelTarget != null)
		{
			panelTarget.PopulateInfoPanel(panel);
		}
		return panel;
	}
}

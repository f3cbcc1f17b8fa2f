/*
 * Sets a simple info panel's description from the inspector string; other panel types come back as
 * null.
 */
using UnityEngine;

public class UIDisplayInfoPanel_Simple : UIDisplayInfoPanel 
{
	public string Description;

	protected override UIInfoPanel CreatePanel()
	{
		UIInfoPanel_Simple panel = base.CreatePanel() as UIInfoPanel_Simple;
		if (panel != null)
		{
			if (panel.Description != null)
			{
				panel.Description.text = Description;
			}
		}
		return panel;
	}
}

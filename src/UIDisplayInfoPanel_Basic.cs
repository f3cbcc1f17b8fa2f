/*
 * Fills a basic info panel's title and description from inspector strings; panels not of the basic
 * type are returned as null.
 */
using UnityEngine;

public class UIDisplayInfoPanel_Basic : UIDisplayInfoPanel
{
	public string Title;
	public string Description;

	protected override UIInfoPanel CreatePanel()
	{
		UIInfoPanel_Basic panel = base.CreatePanel() as UIInfoPanel_Basic;
		if (panel != null)
		{
			if (panel.Title != null)
			{
				panel.Title.text = Title;
			}
			if (panel.Description != null)
			{
				panel.Description.text = Description;
			}
		}
		return panel;
	}
}

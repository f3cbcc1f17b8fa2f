/*
 * Extends the basic panel with an atlas sprite icon, set only when the created panel is the icon
 * type and has an Icon.
 */
using UnityEngine;

public class UIDisplayInfoPanel_Basic_Icon : UIDisplayInfoPanel_Basic
{
	public UIAtlas IconAtlas;
	public string IconSpriteName;

	protected override UIInfoPanel CreatePanel()
	{
		UIInfoPanel_Basic_Icon panel = base.CreatePanel() as UIInfoPanel_Basic_Icon;
		if (panel != null && panel.Icon != null)
		{
			panel.Icon.atlas = IconAtlas;
			panel.Icon.spriteName = IconSpriteName;
		}
		return panel;
	}
}

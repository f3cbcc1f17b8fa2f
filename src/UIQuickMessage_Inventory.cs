/*
 * Quick message variant adding an icon beside the inherited label.
 */
using UnityEngine;

public class UIQuickMessage_Inventory : UIQuickMessage
{
	public UISprite Icon;
}

/*
 * Quick message variant adding an icon and its background sprite.
 */
using UnityEngine;

public class UIQuickMessage_Reputation : UIQuickMessage
{
	public UISprite Icon;
	public UISprite IconBackground;
}

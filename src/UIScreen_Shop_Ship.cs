/*
 * Ship shop screen that shows the local player's credits with thousands separators each physics
 * step while a controlled entity exists, and closes itself through UIService.
 */
using System.Xml.Serialization;
using UnityEngine;

public class UIScreen_Shop_Ship : UIScreen
{
	public UILabel CreditsLabel;

	void FixedUpdate()
	{
		if (PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null)
		{
			if (this.CreditsLabel != null)
			{
				this.CreditsLabel.text = PlayerService.Instance.LocalPlayer.CurrentCredits.ToString("N0");
			}
		}
	}

	public void OnCloseButtonPressed()
	{
		UIService.Instance.DeactivateScreen(this.GetType());
	}
}

using UnityEngine;

/// <summary>
/// Controls overlay shown with the HUD when a game starts; it stays until closed.
/// </summary>
public class UIScreen_Help : UIScreen
{
	public void OnCloseButtonPressed()
	{
		UIService.Instance.DeactivateScreen(this.GetType());
	}
}

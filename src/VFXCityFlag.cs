/*
 * Hides the flag panel on enable, then a second later shows it and copies the parent station's
 * logo colors and icon sprite onto it.
 */
using UnityEngine;

public class VFXCityFlag : MonoBehaviour
{
	public UISprite IconBackground;
	public UISprite Icon;

	UIPanel panel;

	// Use this for initialization
	void Awake ()
	{
		panel = GetComponent<UIPanel> ();
	}

	void OnEnable ()
	{
		panel.alpha = 0;
		Invoke ("SetColors", 1.0f);
	}

	void SetColors ()
	{
		panel.alpha = 1;

		SSPieceComponent sc = GetComponentInParent<SSPieceComponent> ();
		// Without a parent piece, station or logo, the panel still becomes visible but keeps its
		// current sprites and colors.
		if (sc != null && sc.SpaceStation != null && sc.SpaceStation.Logo != null) {
			IconBackground.color = sc.SpaceStation.Logo.Background.color;
			Icon.spriteName = sc.SpaceStation.Logo.Icon.spriteName;
			Icon.color = sc.SpaceStation.Logo.Icon.color;
		}
	}
}

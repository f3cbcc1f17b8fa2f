/*
 * Station menu shown while landed. TransitionOn finds the station that owns the landing area,
 * fills in its name, building count and logo, and keeps it in cachedStation. Each physics step the
 * market and store buttons are enabled or disabled from the station's market and corporate office
 * counts. The button handlers check those counts again, then either open the screen or post a red
 * HUD message. TransitionOff drops the cached station.
 */
using System.Xml.Serialization;
using UnityEngine;

public class UIScreen_StationInteraction : UIScreen
{
	public UILabel Title;
	public UIButton MarketButton;
	public UIButton StoreButton;
	public UISprite IconBackground;
	public UISprite Icon;
	public UISprite SizeBackground;
	public UILabel Size;

	/// <summary>
	/// Null when the ship was not landed at a station on TransitionOn; the buttons are then left
	/// untouched and the market and store handlers do nothing.
	/// </summary>
	private SSManagerComponent cachedStation;

	public override void TransitionOn()
	{
		base.TransitionOn();

		if (PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null)
		{
			MovementComponent_Complex_Ship movComp = PlayerService.Instance.LocalPlayer.Controlled.GetComponent<MovementComponent_Complex_Ship>();
			if (movComp != null && movComp.CurrentState != null && movComp.CurrentState.GetType() == typeof(MovementState_Ship_Landed))
			{
				LandingAreaComponent landingArea = movComp.DesiredLandingArea.GetObject();
				if (landingArea != null)
				{
					SSPieceComponent ssPiece = landingArea.GetComponent<SSPieceComponent>();
					if (ssPiece != null)
					{
						if (ssPiece.SpaceStation != null)
						{
							this.cachedStation = ssPiece.SpaceStation;
							this.Title.text = ssPiece.SpaceStation.StationName;
							this.Size.text = ssPiece.SpaceStation.Stats.NumberOfBuildings.ToString("N0");

							if (ssPiece.SpaceStation.Logo != null)
							{
								this.IconBackground.color = ssPiece.SpaceStation.Logo.Background.color;
								this.Icon.color = ssPiece.SpaceStation.Logo.Icon.color;
								this.Icon.spriteName = ssPiece.SpaceStation.Logo.Icon.spriteName;
								// The size backdrop takes the icon color, not the background
								// color.
								this.SizeBackground.color = ssPiece.SpaceStation.Logo.Icon.color;
							}
						}
					}
				}
			}
		}
	}

	void FixedUpdate()
	{
		if (this.cachedStation != null)
		{
			if (this.cachedStation.Stats.MarketCount > 0)
			{
				// Only a Disabled button is switched back to Normal, so other states such as hover
				// or pressed are not reset each step.
				if (this.MarketButton.state == UIButtonColor.State.Disabled)
				{
					this.MarketButton.SetState(UIButtonColor.State.Normal, false);
				}
			}
			else
			{
				this.MarketButton.SetState(UIButtonColor.State.Disabled, false);
			}

			if (this.cachedStation.Stats.CorporateOfficeCount > 0)
			{
				if (this.StoreButton.state == UIButtonColor.State.Disabled)
				{
					this.StoreButton.SetState(UIButtonColor.State.Normal, false);
				}
			}
			else
			{
				this.StoreButton.SetState(UIButtonColor.State.Disabled, false);
			}
		}
	}

	public override void TransitionOff()
	{
		base.TransitionOff();

		// With no cached station, FixedUpdate stops updating the buttons until the next
		// TransitionOn.
		this.cachedStation = null;
	}

	public void OnMarketButtonPressed()
	{
		if (this.cachedStation != null)
		{
			if (this.cachedStation.Stats.MarketCount > 0)
			{
				UIService.Instance.ActivateScreen(typeof(UIScreen_Market));
			}
			else
			{
				UIScreen_HUD hud = UIService.Instance.GetScreen<UIScreen_HUD>();
				// The message is created from the HUD's QuickMessage object, and a null result is
				// skipped.
				UIQuickMessage quickMessage = hud.CreateQuickMessage(hud.QuickMessage.gameObject);
				if (quickMessage != null)
				{
					quickMessage.Label.text = "This city has no market";
					quickMessage.Label.color = Color.red;
				}
			}
		}
	}

	public void OnCustomizeShipButtonPressed()
	{

	}

	public void OnRepairButtonPressed()
	{
		if (PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null)
		{
			// Repairs need only a controlled entity, not a cached station.
			PlayerService.Instance.LocalPlayer.Controlled.OnRequestRepairs();
		}
	}

	public void OnShipShopButtonPressed()
	{
		if (this.cachedStation != null)
		{
			// This is the same corporate office check that drives the store button's state.
			if (this.cachedStation.Stats.CorporateOfficeCount > 0)
			{
				UIService.Instance.ActivateScreen(typeof(UIScreen_Shop_Ship));
			}
			else
			{
				UIScreen_HUD hud = UIService.Instance.GetScreen<UIScreen_HUD>();
				UIQuickMessage quickMessage = hud.CreateQuickMessage(hud.QuickMessage.gameObject);
				if (quickMessage != null)
				{
					quickMessage.Label.text = "This city has no store";
					quickMessage.Label.color = Color.red;
				}
			}
		}
	}
}

/*
 * Registers a ship with the game world at PostInit and unregisters it at Recycle. It also fills a
 * ship info panel from its cached display fields, its corporation and its starting damage stats.
 * Each panel element is set only when present, so a panel layout may omit any of them.
 */
using UnityEngine;

public class ShipComponent : GameComponent, IDisplayInfoPanel
{
	public int Cost;

	public string SpriteName; // cache name for tooltips
	public string DisplayName; // cache name for tooltips
	public string DisplayDescription; // cache description for tooltips

	public Corporation Corporation;
	public CameraFollowBehavior CameraBehavior; // how the camera inside the ship behaves


	#region GameComponent Methods
	protected override void PostInit()
	{
		base.PostInit();

		GameWorldService.Instance.OnShipSpawned(this);
	}

	public override void Recycle()
	{
		base.Recycle();

		GameWorldService.Instance.OnShipDestroyed(this);
	}
	#endregion


	#region IDisplayInfoPanel Implementation
	public virtual void PopulateInfoPanel(UIInfoPanel panel)
	{
		// Panels of other types are left unchanged.
		UIInfoPanel_Ship shipInfo = panel as UIInfoPanel_Ship;

		if (shipInfo != null)
		{
			// Set Ship Sprite
			if (shipInfo.Icon != null)
			{
				shipInfo.Icon.spriteName = SpriteName;
			}

			// Set Ship Title
			if (shipInfo.Title != null && DisplayName != null)
			{
				shipInfo.Title.text = DisplayName.ToUpper();
			}

			// Set Ship Description
			if (shipInfo.Description != null) {
				shipInfo.Description.text = DisplayDescription;
			}

			// Set Ship Corporation Icon
			if(Corporation != null)
			{
				// Set Ship Corporate Logo
				if (shipInfo.CorporateLogo != null)
				{
					shipInfo.CorporateLogo.spriteName = Corporation.IconSpriteName;
				}
				if (shipInfo.IconBackground != null)
				{
					shipInfo.IconBackground.spriteName = Corporation.IconBackgroundSpriteName;
				}

				// Set Ship Corporate Name
				if (shipInfo.CorporateName != null && Corporation.DisplayName != null)
				{
					shipInfo.CorporateName.text = Corporation.DisplayName.ToUpper();
				}
			}

			// Add Credits Cost
			shipInfo.AddStat("Cost", Cost.ToString("N0"), UIInfoPanel_Stats.EStatSymbol.Credits);

			DamageComponent damageComp = GetComponent<DamageComponent>();

			if(damageComp != null)
			{
				// Hull, armor and shields are listed only when their starting value is above zero,
				// so a ship without shields shows no Shields line.
				if (damageComp.StartingHull > 0.0f)
				{
					shipInfo.AddStat("Hull", damageComp.StartingHull.ToString("N0"), UIInfoPanel_Stats.EStatSymbol.None);
				}

				if (damageComp.StartingArmor > 0.0f)
				{
					shipInfo.AddStat("Armor", damageComp.StartingArmor.ToString("N0"), UIInfoPanel_Stats.EStatSymbol.None);
				}

				if (damageComp.StartingShields > 0.0f)
				{
					shipInfo.AddStat("Shields", damageComp.StartingShields.ToString("N0"), UIInfoPanel_Stats.EStatSymbol.None);
				}
			}
		}
	}
	#endregion
}

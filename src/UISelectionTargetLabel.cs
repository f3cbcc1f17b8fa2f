/*
 * Each physics step, this fills a panel for the local player's current selectable target with its
 * name, faction line, city logo, relationship status and shield and hull bars. The faction
 * component drives both the faction text and the logo, which is looked up through the city
 * registered for that faction ID. The damage component drives the status text and the bars. The
 * frame is hidden when there is no target, while a target lacking a SelectionComponent leaves the
 * panel as it was in the previous step.
 */
using UnityEngine;

public class UISelectionTargetLabel : MonoBehaviour
{
	public UIWidget Frame;

	public UILabel TitleName;
	public UILabel FactionName;

	public UISprite TitleBackground;

	public UISprite IconBackground;
	public UISprite IconBlackBackground;
	public UISprite Icon;

	public UISprite ShieldFrontSprite;
	public UISprite ShieldBackSprite;

	public UISprite HullFrontSprite;
	public UISprite HullBackSprite;

	public UILabel ActivityStatus;

	/// <summary>
	/// Editor alphas of the bar backs, saved in Awake and reapplied when a bar has a positive
	/// maximum.
	/// </summary>
	private float cachedHullBackAlpha;
	private float cachedShieldBackAlpha;

	private void Awake()
	{
		this.Frame.alpha = 0;
		this.cachedShieldBackAlpha = this.ShieldBackSprite.alpha;
		this.cachedHullBackAlpha = this.HullBackSprite.alpha;
	}

	private void FixedUpdate()
	{
		Player localPlayer = PlayerService.Instance.LocalPlayer;
		if ((localPlayer != null) && (localPlayer.Controlled != null))
		{
			GameObject target = localPlayer.Controlled.Target.GetObject();
			if (target != null)
			{
				SelectionComponent selectionComp = target.GetComponent<SelectionComponent>();
				if (selectionComp != null)
				{
					this.Frame.alpha = 1;

					if (selectionComp.DisplayName != null)
					{
						this.TitleName.text = selectionComp.DisplayName;
					}
					else
					{
						// An empty string is used so the previous target's name is cleared.
						this.TitleName.text = string.Empty;
					}

					FactionComponent factionComp = target.GetComponent<FactionComponent>();
					if (factionComp != null)
					{
						// Slightly hacky, but we're looking up the city based on the faction component, but we're actually acting on the SSManagerComponent.
						SSManagerComponent city = CityService.Instance.GetCityByFactionID(factionComp.FactionID);
						// Player-controlled targets are labelled "Player" before city ownership is
						// checked, so this label wins even when a player-owned city exists for the
						// faction.
						if (target.GetComponent<PlayerControllerComponent>() != null)
						{
							this.FactionName.text = "Player";
						}
						else if ((city != null) && city.IsPlayerOwned)
						{
							this.FactionName.text = city.StationName;
						}
						else
						{
							this.FactionName.text = factionComp.Faction;
						}

						// The logo is shown whenever the city has one, regardless of who owns the
						// city.
						if ((city != null) && (city.Logo != null))
						{
							this.Icon.alpha = 1;
							this.IconBackground.alpha = 1;

							this.Icon.spriteName = city.Logo.Icon.spriteName;
							this.Icon.color = city.Logo.Icon.color;
							this.IconBackground.color = city.Logo.Background.color;
							this.TitleBackground.color = city.Logo.Icon.color;
							this.IconBlackBackground.alpha = 1;
						}
						else
						{
							this.TitleBackground.color = Color.black;
							this.Icon.alpha = 0;
							this.IconBackground.alpha = 0;
							this.IconBlackBackground.alpha = 0;
						}
					}
					else
					{
						this.FactionName.text = string.Empty;
						// With no faction, the title background is black at alpha 0.025, unlike
						// the opaque black used for a faction without a logo.
						this.TitleBackground.color = new Color(0, 0, 0, 0.025f);
						this.Icon.alpha = 0;
						this.IconBackground.alpha = 0;
						this.IconBlackBackground.alpha = 0;
					}

					// The status is hidden by default and shown below only for a dead target or
					// one with a faction.
					this.ActivityStatus.alpha = 0;

					DamageComponent damageComp = target.GetComponent<DamageComponent>();
					if (damageComp != null)
					{
						// The backs start at full alpha, and a bar with a positive maximum then
						// resets its back to the saved alpha. With a zero maximum only the front
						// is hidden, and the back stays at 1.
						this.ShieldBackSprite.alpha = 1;
						this.HullBackSprite.alpha = 1;

						if (damageComp.IsDead() == true)
						{
							// Death is checked first, so a dead target shows "Dead" whatever its
							// faction.
							this.ActivityStatus.text = "Dead";
							this.ActivityStatus.color = Color.gray;
							this.ActivityStatus.alpha = 1;
						}
						else if (factionComp != null)
						{
							this.ActivityStatus.alpha = 1;

							// The value is concatenated into the text, so a value of -25 with a
							// hostile relationship reads "Hostile (-25)".
							float relationshipValue = FactionService.Instance.GetRelationshipValue(localPlayer.FactionID, factionComp.FactionID);
							EFactionRelationship relationship = FactionService.Instance.GetRelationship(localPlayer.FactionID, factionComp.FactionID);

							// A relationship outside these three cases keeps the previous step's
							// text and colour, with alpha already set to 1.
							switch (relationship)
							{
								case EFactionRelationship.Friendly:
									{
										this.ActivityStatus.text = "Friendly (" + relationshipValue + ")";
										this.ActivityStatus.color = Color.green;
									}
									break;

								case EFactionRelationship.Hostile:
									{
										this.ActivityStatus.text = "Hostile (" + relationshipValue + ")";
										this.ActivityStatus.color = Color.red;
									}
									break;

								case EFactionRelationship.Neutral:
									{
										this.ActivityStatus.text = "Neutral (" + relationshipValue + ")";
										this.ActivityStatus.color = Color.yellow;
									}
									break;
							}
						}

						// Update the shield meter
						if (damageComp.MaxShields > 0)
						{
							this.ShieldBackSprite.alpha = this.cachedShieldBackAlpha;
							this.ShieldFrontSprite.alpha = 1.0f;
							// The positive maximum checked above keeps this division from using a
							// zero divisor.
							this.ShieldFrontSprite.fillAmount = damageComp.CurrentShields / damageComp.MaxShields;
						}
						else
						{
							this.ShieldFrontSprite.alpha = 0.0f;
						}

						// Update the hull meter
						if (damageComp.MaxHull > 0)
						{
							this.HullBackSprite.alpha = this.cachedHullBackAlpha;
							this.HullFrontSprite.alpha = 1.0f;
							this.HullFrontSprite.fillAmount = damageComp.CurrentHull / damageComp.MaxHull;
						}
						else
						{
							this.HullFrontSprite.alpha = 0.0f;
						}
					}
					else
					{
						this.ShieldFrontSprite.alpha = 0.0f;
						this.HullFrontSprite.alpha = 0.0f;
						this.ShieldBackSprite.alpha = 0.0f;
						this.HullBackSprite.alpha = 0.0f;
					}
				}
			}
			else
			{
				this.Frame.alpha = 0;
			}
		}
	}
}

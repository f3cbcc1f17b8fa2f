/*
 * Each physics step, this shows the energy, shield and hull of the local player's controlled
 * object as fill bars with numeric labels, and hides the whole frame when there is no controlled
 * object. Awake records the editor-set alpha of each back sprite so that a bar hidden by setting
 * alpha to zero can later be restored to that value rather than to full opacity. A bar is hidden
 * whenever its component is missing or its maximum is not above zero.
 */
using UnityEngine;

public class UIPlayerFrame : MonoBehaviour
{
	public Vector2 ScreenOffset;

	public UIWidget Frame;

	public UISprite ShieldFrontSprite;
	public UISprite ShieldBackSprite;
	public UILabel ShieldLabel;

	public UISprite HullFrontSprite;
	public UISprite HullBackSprite;
	public UILabel HullLabel;

	public UISprite EnergyFrontSprite;
	public UISprite EnergyBackSprite;
	public UILabel EnergyLabel;

	/// <summary>
	/// Back-sprite alphas as set in the editor, captured in Awake before any code here writes them
	/// and reapplied whenever a bar is shown again.
	/// </summary>
	private float cachedHullBackAlpha;
	private float cachedShieldBackAlpha;
	private float cachedEnergyBackAlpha;

	private void Awake()
	{
		this.cachedShieldBackAlpha = this.ShieldBackSprite.alpha;
		this.cachedHullBackAlpha = this.HullBackSprite.alpha;
		this.cachedEnergyBackAlpha = this.EnergyBackSprite.alpha;

		// The frame starts invisible until FixedUpdate finds a controlled object.
		this.Frame.alpha = 0;
	}

	private void FixedUpdate()
	{
		Player localPlayer = PlayerService.Instance.LocalPlayer;
		if ((localPlayer != null) && (localPlayer.Controlled != null))
		{
			this.Frame.alpha = 1;

			SpecialActionComponent specialActions = localPlayer.Controlled.GetComponent<SpecialActionComponent>();
			// A maximum above zero marks the object as having energy and keeps the fill division
			// below from running with a zero divisor.
			if ((specialActions != null) && (specialActions.MaxEnergy > 0))
			{
				this.EnergyBackSprite.alpha = this.cachedEnergyBackAlpha;
				this.EnergyFrontSprite.alpha = 1.0f;
				this.EnergyFrontSprite.fillAmount = specialActions.CurrentEnergy / specialActions.MaxEnergy;

				// "N0" formats with no decimal places and with group separators, so with comma
				// grouping 1234.6 shows as "1,235".
				this.EnergyLabel.text = specialActions.CurrentEnergy.ToString("N0");
				this.EnergyLabel.alpha = 1.0f;
			}
			else
			{
				this.EnergyBackSprite.alpha = 0.0f;
				this.EnergyFrontSprite.alpha = 0.0f;
				this.EnergyLabel.alpha = 0.0f;
			}

			// Shield and hull both come from the damage component, so without one both bars are
			// hidden together.
			DamageComponent damageComp = localPlayer.Controlled.GetComponent<DamageComponent>();
			if (damageComp != null)
			{
				if (damageComp.MaxShields > 0)
				{
					this.ShieldBackSprite.alpha = this.cachedShieldBackAlpha;
					this.ShieldFrontSprite.alpha = 1.0f;
					this.ShieldFrontSprite.fillAmount = damageComp.CurrentShields / damageComp.MaxShields;

					this.ShieldLabel.text = damageComp.CurrentShields.ToString("N0");
					this.ShieldLabel.alpha = 1.0f;
				}
				else
				{
					this.ShieldBackSprite.alpha = 0.0f;
					this.ShieldFrontSprite.alpha = 0.0f;
					this.ShieldLabel.alpha = 0.0f;
				}

				if (damageComp.MaxHull > 0)
				{
					this.HullBackSprite.alpha = this.cachedHullBackAlpha;
					this.HullFrontSprite.alpha = 1.0f;
					this.HullFrontSprite.fillAmount = damageComp.CurrentHull / damageComp.MaxHull;

					this.HullLabel.text = damageComp.CurrentHull.ToString("N0");
					this.HullLabel.alpha = 1.0f;
				}
				else
				{
					this.HullBackSprite.alpha = 0.0f;
					this.HullFrontSprite.alpha = 0.0f;
					this.HullLabel.alpha = 0.0f;
				}
			}
			else
			{
				this.ShieldBackSprite.alpha = 0.0f;
				this.ShieldFrontSprite.alpha = 0.0f;
				this.ShieldLabel.alpha = 0.0f;

				this.HullBackSprite.alpha = 0.0f;
				this.HullFrontSprite.alpha = 0.0f;
				this.HullLabel.alpha = 0.0f;
			}

		}
		else
		{
			// Only the frame alpha is cleared here, and the individual bars keep whatever state
			// they last had.
			this.Frame.alpha = 0;
		}
	}
}

using UnityEngine;

/// <summary>
/// Base of HUD frames that follow one object (the target frame): each step it asks GetTarget, calls
/// OnTargetChanged when a new non-null target appears, and shows the target's name, shields and
/// hull, or hides the frame while there is none.
/// </summary>
public class UIHUDFrame : MonoBehaviour
{
	public UIWidget Frame;
	public UILabel NameLabel;
	public UISprite ShieldSprite;
	public UISprite HullSprite;

	protected GameObject cachedTarget;

	protected virtual GameObject GetTarget()
	{
		return null;
	}

	/// <summary>
	/// Only called with a non-null cachedTarget.
	/// </summary>
	protected virtual void OnTargetChanged()
	{
		if (this.NameLabel != null)
		{
			SelectionComponent selection = this.cachedTarget.GetComponent<SelectionComponent>();
			this.NameLabel.text = (selection != null) ? selection.DisplayName : this.cachedTarget.name;
		}
	}

	protected virtual void FixedUpdate()
	{
		GameObject target = GetTarget();
		if (target != this.cachedTarget)
		{
			this.cachedTarget = target;
			if (target != null)
			{
				OnTargetChanged();
			}
		}

		if (this.Frame != null)
		{
			this.Frame.alpha = (target != null) ? 1 : 0;
		}

		DamageComponent damage = (target != null) ? target.GetComponent<DamageComponent>() : null;
		if (damage != null)
		{
			// A zero maximum empties the bar rather than dividing by zero.
			if (this.ShieldSprite != null)
			{
				this.ShieldSprite.fillAmount = (damage.MaxShields > 0) ? damage.CurrentShields / damage.MaxShields : 0;
			}
			if (this.HullSprite != null)
			{
				this.HullSprite.fillAmount = (damage.MaxHull > 0) ? damage.CurrentHull / damage.MaxHull : 0;
			}
		}
	}
}

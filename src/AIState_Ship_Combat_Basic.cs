using UnityEngine;

/// <summary>
/// Fights at the desired range, falling back to targets chosen without the ticket limit, and leaves
/// combat when nothing hostile is in radar range.
/// </summary>
public class AIState_Ship_Combat_Basic : AIState_Ship
{
	public override void OnUpdate()
	{
		if(ShipComponent != null)
		{
			// Check to see if there is a new target
			ShipComponent.TargetNearestEnemy();

			GameObject target = ShipComponent.Target.GetObject();
			if(target == null)
			{
				// No target within radar range, look outside the range
				ShipComponent.TargetNearestEnemy(true);
				target = ShipComponent.Target.GetObject();
			}

			if(target != null)
			{
				ShipComponent.MoveToDesiredRangeAndOrientation(target);
				ShipComponent.TryToUseSpecialActions();
			}
			else
			{
				// If there is still no target then leave combat
				if(ShipComponent.DefaultNonCombatState != null)
				{
					ShipComponent.PushState(ShipComponent.DefaultNonCombatState.GetType());
				}
			}
		}
	}
}

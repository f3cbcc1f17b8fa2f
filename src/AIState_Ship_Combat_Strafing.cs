using UnityEngine;

/// <summary>
/// Same target selection and combat exit as the basic combat state, but attacks with strafing runs.
/// </summary>
public class AIState_Ship_Combat_Strafing : AIState_Ship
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
				ShipComponent.MoveToAndStrafeTarget(target);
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

using UnityEngine;

/// <summary>
/// Turrets do not move; they only select targets and use special actions while they have one.
/// </summary>
public class AIState_Turret_Basic : AIState_Turret
{
	public override void OnUpdate()
	{
		if(TurretComponent != null)
		{
			// Check to see if there is a new target
			TurretComponent.TargetNearestEnemy();
			
			GameObject target = TurretComponent.Target.GetObject();
			if(target != null)
			{
				TurretComponent.TryToUseSpecialActions();
			}
		}
	}
}

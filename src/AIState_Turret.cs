/*
 * Gives turret states a typed TurretComponent; binding to a controller that is not a turret logs
 * an error and leaves it null, which the states check.
 */
using UnityEngine;

public class AIState_Turret : AIState
{
	public AIControllerComponent_Turret TurretComponent { get; private set; }
	
	public override void SetComponent(AIControllerComponent component)
	{
		base.SetComponent(component);
		
		TurretComponent = component as AIControllerComponent_Turret;
		if(TurretComponent == null)
		{
			LogService.LogMessage(ELogChannel.Error, "Invalid AI component " + component + " set on AI state " + this.name);
		}
	}
}

/*
 * Gives ship states a typed ShipComponent; binding to a controller that is not a ship logs an
 * error and leaves it null, which the ship states check before acting.
 */
using UnityEngine;

public class AIState_Ship : AIState
{
	public AIControllerComponent_Ship ShipComponent { get; private set; }
	
	public override void SetComponent(AIControllerComponent component)
	{
		base.SetComponent(component);
		
		ShipComponent = component as AIControllerComponent_Ship;
		if(ShipComponent == null)
		{
			LogService.LogMessage(ELogChannel.Error, "Invalid AI component " + component + " set on AI state " + this.name);
		}
	}
}

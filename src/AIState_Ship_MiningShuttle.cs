/*
 * Abstract base for mining shuttle states with a typed controller, which is null, with no error
 * logged, when the ship is of another kind.
 */
using UnityEngine;

public abstract class AIState_Ship_MiningShuttle : AIState_Ship
{
	public AIControllerComponent_Ship_MiningShuttle MiningShipAIComponent { get; private set; }
	
	public override void SetComponent(AIControllerComponent component)
	{
		base.SetComponent(component);
		
		MiningShipAIComponent = component as AIControllerComponent_Ship_MiningShuttle;
	}
}

/*
 * When pushed, steers the missile at the controller's current target, or with no target at a point
 * 10000 units straight ahead. The movement component is cached in SetComponent, and the course is
 * never set again on later ticks.
 */
using UnityEngine;

public class AIState_HomingMissile : AIState
{
	private MovementComponent_Complex cachedMoveComp;

	public override void SetComponent(AIControllerComponent component)
	{
		base.SetComponent(component);

		if(component != null)
		{
			cachedMoveComp = component.GetComponent<MovementComponent_Complex>();
		}
	}

	public override void OnPushed()
	{
		base.OnPushed();

		if(cachedMoveComp != null)
		{
			GameObject target = Component.Target.GetObject();
			if(target != null)
			{
				cachedMoveComp.SetDesiredTarget(target);
			}
			else
			{
				cachedMoveComp.SetDesiredPosition(Component.transform.position + Component.transform.forward * 10000f);
			}
		}
	}
}

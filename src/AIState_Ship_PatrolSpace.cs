/*
 * Wanders to random points at y = 0 and picks a new one whenever the movement component reports
 * the current one reached. As soon as TargetNearestEnemy, ignoring tickets, finds a target, it
 * pushes the combat default.
 */
using UnityEngine;

public class AIState_Ship_PatrolSpace : AIState_Ship
{
	/// <summary>
	/// Looked up again on each push, so it follows the ship the state is currently bound to.
	/// </summary>
	private MovementComponent_Complex cachedMoveComp;

	public override void OnPushed()
	{
		base.OnPushed();

		if(ShipComponent != null)
		{
			cachedMoveComp = ShipComponent.GetComponent<MovementComponent_Complex>();

			PickRandomDestination();
		}
	}

	private void PickRandomDestination()
	{
		if(cachedMoveComp != null)
		{
			// Both axes use WorldWidth around the origin; for example, a width of 1000 gives x and
			// z each between -500 and 500.
			cachedMoveComp.SetDesiredPosition(new Vector3(Random.Range(-GameWorldService.Instance.WorldWidth * 0.5f, GameWorldService.Instance.WorldWidth * 0.5f),
							                              0,
														  Random.Range(-GameWorldService.Instance.WorldWidth * 0.5f, GameWorldService.Instance.WorldWidth * 0.5f)));
		}
	}

	public override void OnUpdate()
	{
		if(ShipComponent != null)
		{
			if(ShipComponent.DefaultCombatState != null)
			{
				ShipComponent.TargetNearestEnemy(true);
				GameObject target = ShipComponent.Target.GetObject();
				if(target != null && ShipComponent.DefaultCombatState != null)
				{
					ShipComponent.PushState(ShipComponent.DefaultCombatState.GetType());
					return;
				}
			}

			if(cachedMoveComp != null && cachedMoveComp.DesiredPositionReached)
			{
				PickRandomDestination();
			}
		}
	}
}

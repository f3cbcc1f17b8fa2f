/*
 * Makes the turret AI report its TurretMovementComponent's orientation as its facing, and falls
 * back to the transform's forward when that component is missing; the component is looked up once,
 * in Awake.
 */
using UnityEngine;

public class AIControllerComponent_Turret : AIControllerComponent
{
	private TurretMovementComponent movementComponent;

	protected override void Awake()
	{
		base.Awake();

		movementComponent = GetComponent<TurretMovementComponent>();
	}

	public override Vector3 GetFacing()
	{
		if(movementComponent != null)
		{
			return movementComponent.CurrentOrientation;
		}

		return base.GetFacing();
	}
}

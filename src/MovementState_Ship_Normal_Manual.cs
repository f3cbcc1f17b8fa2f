/*
 * Replaces the normal state's automatic movement with direct control, while OnFixedUpdate and the
 * sound handling are inherited. Each step it turns toward the desired orientation. It applies full
 * throttle while ManualThrust is set and otherwise brakes. It then caps the speed, forces the
 * velocity along the ship's forward axis and banks the ship according to its yaw rate.
 */
using UnityEngine;

public class MovementState_Ship_Normal_Manual : MovementState_Ship_Normal {
	public MovementState_Ship_Normal_Manual() {
	
	}


	protected override void Move()
	{
		if (this.Component == null)
			return;

		float newOrientationDistance = .0f;
		float newOrientationDiffToTarget = .0f;
		

        this.ShipComponent.TurnToFace(this.ShipComponent.MovementData, this.ShipComponent.GetDesiredOrientation(), out newOrientationDistance, out newOrientationDiffToTarget);

		if (this.ShipComponent.ManualThrust)
		{
			this.ShipComponent.CurrentThrottle = 1.0f;
			this.ShipComponent.ApplyThrottle(this.ShipComponent.CurrentThrottle, this.ShipComponent.MovementData);
		}
		else
		{
			this.ShipComponent.CurrentThrottle = 0.0f;
			this.ShipComponent.SlowMovement(this.ShipComponent.MovementData, 1.0f);
		}

		this.ShipComponent.SlowdownIfAboveMaxSpeed(this.ShipComponent.MovementData);
		
		// Rebuilding the velocity along forward with the same magnitude stops the ship from
		// sliding sideways after a turn.
		this.ShipComponent.rigidbody.velocity = this.ShipComponent.transform.forward * this.ShipComponent.rigidbody.velocity.magnitude;	
        if (this.ShipComponent.MovementData.MaxAngularSpeed.CurrentValue > .0f)
        {
            // Roll is the yaw rate as a fraction of max angular speed, negated, clamped to ±1 and
            // scaled by MaxTiltAngle; at half the max yaw rate it banks by minus half the tilt
            // angle. Pitch is always set to zero.
            this.ShipComponent.rigidbody.MoveRotation(Quaternion.Euler(0.0f, this.ShipComponent.rigidbody.rotation.eulerAngles.y, Mathf.Clamp(-this.ShipComponent.rigidbody.angularVelocity.y / this.ShipComponent.MovementData.MaxAngularSpeed.CurrentValue, -1.0f, 1.0f) * this.ShipComponent.MovementData.MaxTiltAngle));
        }
	}
}

using UnityEngine;

/// <summary>
/// Free flight toward the desired position: the ship turns toward the target and moves only along
/// its nose.
/// </summary>
public class MovementState_Ship_Normal : MovementState_Ship {
	protected DamageComponent cachedDamageComponent;

	public MovementState_Ship_Normal() {
	
	}

	public override void Init ()
	{
		base.Init ();
		
		if (this.ShipComponent != null)
		{
			this.cachedDamageComponent = this.ShipComponent.GetComponent<DamageComponent>();
		}
	}


	public override void OnPushed ()
	{
		base.OnPushed ();
		if (ShipComponent != null && ShipComponent.NormalEngineSound != null)
        {
            ShipComponent.NormalEngineSound.StartAudio();
        }
	}
	
	public override void OnPopped ()
	{
        base.OnPopped();

        if (ShipComponent != null && ShipComponent.NormalEngineSound != null)
        {
            ShipComponent.NormalEngineSound.FadeOut();
        }
	}

	public override void OnFixedUpdate ()
	{
		// A ship without a DamageComponent still moves; a dead ship stops being driven.
		if (this.cachedDamageComponent == null || !this.cachedDamageComponent.IsDead())
		{
			Move();

            if (this.ShipComponent.NormalEngineSound != null)
            {
                if (this.ShipComponent.CurrentThrottle > .0f)
                {
                    this.ShipComponent.NormalEngineSound.StartAudio();
                }
                else
                {
                    this.ShipComponent.NormalEngineSound.FadeOut();
                }
            }
		}
	}
	
	protected virtual void Move()
	{
		if (this.ShipComponent == null)
			return;
		
		float desiredThrottle = .0f;
		
		// Once the desired position has been reached, the ship only brakes and turns to the
		// desired orientation.
		if (this.ShipComponent.DesiredPositionReached)
		{
			//Perfection has been attained, now just be as stationary as possible.

			this.ShipComponent.SlowMovement(this.ShipComponent.MovementData, 1.0f);   
			
			if (this.ShipComponent.DesiredOrientationReached)
			{
                //If we are perfectly oriented, then slow down the turning.
                this.ShipComponent.SlowTurning(this.ShipComponent.MovementData);              
			}
			else
			{
                //If we are perfectly in place, but not perfectly oriented, forget about new translations, just turn.
                
                float newOrientationDistance = .0f;
                float newOrientationDiffToTarget = .0f;
                
                this.ShipComponent.TurnToFace(this.ShipComponent.MovementData, this.ShipComponent.GetDesiredOrientation(), out newOrientationDistance, out newOrientationDiffToTarget);
                
                // The orientation target is cleared once inside the threshold, so the ship stops
                // making small turns afterward.
                if (newOrientationDiffToTarget <= this.ShipComponent.MovementData.OrientationReachedThreshold)
                {
                    this.ShipComponent.ClearDesiredOrientation();
                }

			}
		}
		else
		{
			//Calculate the new orientation.
			float newOrientationDistance = .0f;
			float newOrientationDiffToTarget = .0f;

            Vector3 desiredMoveDirection = this.ShipComponent.GetDesiredPosition() - this.ShipComponent.transform.position;

            this.ShipComponent.TurnToFace(this.ShipComponent.MovementData, desiredMoveDirection, out newOrientationDistance, out newOrientationDiffToTarget);

            // Reaching the position clears the target, so the next step goes to the stationary
            // branch.
            if (desiredMoveDirection.magnitude <= this.ShipComponent.MovementData.DesiredPositionReachedThreshold)
            {
                this.ShipComponent.ClearDesiredPosition();
                this.ShipComponent.SlowMovement(this.ShipComponent.MovementData, 1.0f);
            }
            else
            {

    			if (newOrientationDiffToTarget <= this.ShipComponent.MovementData.OrientationReachedThreshold)
    			{
    				//If it's within threshold, allow movement.
    				desiredThrottle = 1.0f;
    			}
    			else
    			{

    				// A zero max speed or angular speed would divide by zero, so the ship neither
    				// moves nor brakes here and the throttle stays 0.
    				if (this.ShipComponent.MovementData.MaxAngularSpeed.CurrentValue > .0f && this.ShipComponent.MovementData.MaxSpeed.CurrentValue > .0f)
    				{
    					
    					//Compare the time taken to take our current angular travel to complete the angle to the time required to complete our current linear travel.
    					float turnToTime = newOrientationDiffToTarget / this.ShipComponent.MovementData.MaxAngularSpeed.CurrentValue;
    					// Example: 90 degrees to turn at 45 per second takes 2 s, and 10 units at
    					// speed 20 take 0.5 s, so the ship brakes and turns first.
    					float travelTime = desiredMoveDirection.magnitude / this.ShipComponent.MovementData.MaxSpeed.CurrentValue;
    		
    					//If the time required to turn is longer than it takes to do the other thing, then just turn, and slooow down for moving.
    					//It shouldn't matter how close to the threshold we are, because we want to reduce our error.
    					if (turnToTime > travelTime)
    					{
    						this.ShipComponent.SlowMovement(this.ShipComponent.MovementData, 1.0f);
    					}
    					else
    					{
    						// The time required to turn is shorter than the time required to move, so move.
    						desiredThrottle = 1.0f;
    					}
    				}		
    			}
    	
    			//Apply the desired throttle.
    			this.ShipComponent.ApplyThrottle(desiredThrottle, this.ShipComponent.MovementData);
            }
		}

		this.ShipComponent.CurrentThrottle = desiredThrottle;
		
		this.ShipComponent.SlowdownIfAboveMaxSpeed(this.ShipComponent.MovementData);
		
		
		// Velocity is turned along the ship's forward axis with its speed kept, so the ship never
		// slides sideways.
		this.ShipComponent.rigidbody.velocity = this.ShipComponent.transform.forward * this.ShipComponent.rigidbody.velocity.magnitude;	

        if (this.ShipComponent.MovementData.MaxAngularSpeed.CurrentValue > .0f)
        {
            // Roll comes from yaw rate: turning at the full angular speed gives a bank of
            // MaxTiltAngle, clamped to plus or minus that. Pitch is forced to 0.
            this.ShipComponent.rigidbody.MoveRotation(Quaternion.Euler(0.0f, this.ShipComponent.rigidbody.rotation.eulerAngles.y, Mathf.Clamp(-this.ShipComponent.rigidbody.angularVelocity.y / this.ShipComponent.MovementData.MaxAngularSpeed.CurrentValue, -1.0f, 1.0f) * this.ShipComponent.MovementData.MaxTiltAngle));
        }
	}
}

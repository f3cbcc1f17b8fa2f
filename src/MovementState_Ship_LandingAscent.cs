/*
 * Lifts a ship from below the y = 0 plane back up to it, and on the server hands it to the normal
 * movement state once its height is above zero. OnPushed sets full throttle and starts the engine
 * and ascent sounds. Each fixed step either pushes upward or brakes, depending on whether it can
 * still stop before reaching the plane. It also turns the ship toward its desired position
 * flattened to its current height. OnPopped removes the ability-disabling modifier that the
 * descent state adds and snaps the ship onto y = 0.
 */
using UnityEngine;

public class MovementState_Ship_LandingAscent : MovementState_Ship {
	private DamageComponent cachedDamageComponent;
	private SpecialActionComponent cachedActionComponent;

	public MovementState_Ship_LandingAscent() {
	
	}

	public override void Init ()
	{
		base.Init ();
		
		if (this.ShipComponent != null)
		{
			this.cachedDamageComponent = this.ShipComponent.GetComponent<DamageComponent>();
			this.cachedActionComponent = this.ShipComponent.GetComponent<SpecialActionComponent>();
		}
	}
	
	public override void OnPushed ()
	{
		if (this.ShipComponent != null)
		{
			this.ShipComponent.CurrentThrottle = 1.0f;
            if (this.ShipComponent.NormalEngineSound != null && !this.ShipComponent.NormalEngineSound.IsPlaying())
            {
                this.ShipComponent.NormalEngineSound.StartAudio();
            }

            if (ShipComponent.StartLandingAscentSound != null)
            {
                ShipComponent.StartLandingAscentSound.StartAudio();
            }
		}


		
	}

	public override void OnPopped ()
	{
		if (this.ShipComponent != null)
		{
			if (this.cachedActionComponent != null)
            {
              this.cachedActionComponent.AbilitiesDisabled.RemoveModifier(true);
            }


			// The height is set to exactly zero so the next state starts on the plane, even if the
			// last step overshot above it.
			this.ShipComponent.transform.position = new Vector3(this.ShipComponent.transform.position.x, 0.0f, this.ShipComponent.transform.position.z);
			UpdateDesiredPosition();
		}
	}
	
	/// <summary>
	/// Keeps the desired position's x and z but replaces its y with the ship's current height, so
	/// the aim direction used by TurnToFace has no vertical part.
	/// </summary>
	private void UpdateDesiredPosition()
	{
		Vector3 desiredPosition = this.ShipComponent.GetDesiredPosition();
		
		if (this.ShipComponent != null)
		{
			if (desiredPosition.y != this.ShipComponent.gameObject.transform.position.y)
			{
				this.ShipComponent.SetDesiredPosition(new Vector3(desiredPosition.x, this.ShipComponent.gameObject.transform.position.y, desiredPosition.z));
			}
		}
	}

	public override void OnFixedUpdate ()
	{
		if (this.ShipComponent != null && cachedDamageComponent != null && !cachedDamageComponent.IsDead())
		{
			
			if (this.ShipComponent.rigidbody != null)
			{
                // Depth below the plane; it stays 0 when the ship is at or above y = 0.
                float distToPlane = .0f;
                if (this.ShipComponent.transform.position.y < .0f)
                {
                    distToPlane = -this.ShipComponent.transform.position.y;
                }

				// Only while already rising does it choose between accelerating and braking;
				// otherwise the else branch pushes upward.
				if (this.ShipComponent.rigidbody.velocity.y > .0f)
				{
					float currentSpeed = this.ShipComponent.rigidbody.velocity.magnitude;

                    float timeToReachPlane = 0f;
                    if (distToPlane > .0f)
                    {
                        if (currentSpeed > .0f)
                        {
                            timeToReachPlane = distToPlane / currentSpeed;
                        }
                        else
                        {
                            // Below the plane with zero speed: an infinite arrival time makes the
                            // comparison below always choose to accelerate.
                            timeToReachPlane = float.MaxValue;
                        }
                    }
			
					float timeToReachStop = .0f;
					if (currentSpeed > .0f)
					{
						// Time to brake to a stop at the deceleration rate, e.g. speed 10 with
						// deceleration 5 gives 2 seconds.
						timeToReachStop = currentSpeed / this.ShipComponent.MovementData.Deceleration.CurrentValue;
					}


					// Example: 30 units below at speed 10 gives 3 s to the plane, which is more
					// than the 2 s stop time, so it accelerates; at 15 units below it is 1.5 s, so
					// it brakes.
					if (timeToReachPlane > timeToReachStop)
					{
						this.ShipComponent.rigidbody.velocity += new Vector3(0, 1.0f, 0)* this.ShipComponent.MovementData.Acceleration.CurrentValue * Time.fixedDeltaTime;
					}
					else
					{
						this.ShipComponent.SlowMovement(this.ShipComponent.MovementData, 1.0f);
					}
				}
				else
				{
					// When not moving upward, upward velocity is added at the deceleration rate,
					// which first cancels any downward motion.
					this.ShipComponent.rigidbody.velocity += new Vector3(0, 1.0f, 0)* this.ShipComponent.MovementData.Deceleration.CurrentValue * Time.fixedDeltaTime;
				}
				
				float newOrientationDistance = .0f;
				float newOrientationDiffToTarget = .0f;
				
				UpdateDesiredPosition();
				this.ShipComponent.TurnToFace(this.ShipComponent.MovementData, this.ShipComponent.GetDesiredPosition() - this.ShipComponent.transform.position, out newOrientationDistance, out newOrientationDiffToTarget);


                if (NetworkService.Instance.IsServer)
                {
                    // Leaving is decided only on the server and only once the ship is strictly
                    // above zero.
                    if (this.ShipComponent.transform.position.y > .0f)
                    {
                        this.ShipComponent.PushState(typeof(MovementState_Ship_Normal));
                    }
                }
			}
		}
	}
	
	
}

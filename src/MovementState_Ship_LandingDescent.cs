/*
 * Flies a ship to a chosen landing spot of its desired landing area and, on the server, switches
 * it to the landed state once it is close enough. OnPushed sets full throttle, starts the engine
 * and descent sounds, and disables abilities through a modifier that the ascent state later
 * removes. It also caches the spot and the area's damage component. Each fixed step accelerates or
 * brakes toward the spot and gradually bends the velocity onto the direct line to it. It turns the
 * ship horizontally toward its desired position. The landing area and spot index are sent in
 * network initialization data in the same layout as the landed state.
 */
using UnityEngine;

public class MovementState_Ship_LandingDescent : MovementState_Ship {
	/// <summary>
	/// Measured as full 3D distance to the spot, not height alone; anything under 3 units counts as
	/// arrived.
	/// </summary>
	private const float HeightReachedThreshold = 3.0f;
	/// <summary>
	/// Seconds after the push over which the velocity direction is blended fully onto the line to
	/// the spot.
	/// </summary>
	private const float TimeToTransitionVelocity = 4.0f;

    /// <summary>
    /// Stays null if the area can't be resolved or the index is outside LandingSpots; OnFixedUpdate
    /// then applies no steering at all.
    /// </summary>
    private Transform desiredLandingSpot;
	private DamageComponent cachedDamageComponent;
	private SpecialActionComponent cachedActionComponent;
	private DamageComponent cachedLandingDamageComponent;

	public MovementState_Ship_LandingDescent() {
	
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

            if (ShipComponent.StartLandingDescentSound != null)
            {
                ShipComponent.StartLandingDescentSound.StartAudio();
            }
			
			if (this.cachedActionComponent != null)
			{
			  // This modifier stays in place through landing and is removed in the ascent state's
			  // OnPopped.
			  this.cachedActionComponent.AbilitiesDisabled.AddModifier(true);
			}

            // The landing area is a soft reference; when it resolves to null, no spot or area
            // damage component is cached.
            LandingAreaComponent landingComp = this.ShipComponent.DesiredLandingArea.GetObject();

            if (landingComp != null)
            {
                this.cachedLandingDamageComponent = landingComp.GetComponent<DamageComponent>();
                if (this.ShipComponent.DesiredLandingSpotIndex >= 0 && this.ShipComponent.DesiredLandingSpotIndex < landingComp.LandingSpots.Count)
                {
                    this.desiredLandingSpot = landingComp.LandingSpots[this.ShipComponent.DesiredLandingSpotIndex];
                }
            }
		}
	}

	public override void OnPopped ()
	{
		// Only the descent sound fades here; the engine sound started in OnPushed keeps playing.
		if (this.ShipComponent != null && this.ShipComponent.StartLandingDescentSound != null)
        {
            this.ShipComponent.StartLandingDescentSound.FadeOut();
        }
	}

    /// <summary>
    /// Same flattening as in the ascent state: desired x and z are kept and y is set to the ship's
    /// current height, so the facing stays horizontal.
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

            //If the landing area is blown up, we should takeoff.
            if (NetworkService.Instance.IsServer && this.cachedLandingDamageComponent != null && this.cachedLandingDamageComponent.IsDead())
            {
                // Only the server reacts to a destroyed landing area; on clients this falls
                // through to normal steering until the server's state change arrives.
                this.ShipComponent.PushState(typeof(MovementState_Ship_LandingAscent));
            }
            else
            {
                // Without a resolved spot, no force is applied: the ship keeps its current
                // velocity and stays in this state.
                if (this.ShipComponent.rigidbody != null && this.desiredLandingSpot != null)
                {

                    Vector3 moveDir = this.desiredLandingSpot.position - this.ShipComponent.transform.position;
                    Vector3 dirNormal = moveDir.normalized;

                    float dist = moveDir.magnitude;
                    float currentSpeed = this.ShipComponent.rigidbody.velocity.magnitude;

                    float timeToReachPlane = .0f;
                    // Despite its name, this is the time to reach the landing spot at the current
                    // speed.
                    if (dist > .0f)
                    {
                        if (currentSpeed > .0f)
                        {
                            timeToReachPlane = dist / currentSpeed;
                        }
                        else
                        {
                            // At rest but not yet at the spot: an infinite time makes the next
                            // comparison choose to accelerate.
                            timeToReachPlane = float.MaxValue;
                        }
                    }

                    float timeToReachStop = .0f;
                    if (currentSpeed > .0f)
                    {
                        // Braking time at the deceleration rate, e.g. speed 12 with deceleration 4
                        // gives 3 seconds.
                        timeToReachStop = currentSpeed / this.ShipComponent.MovementData.Deceleration.CurrentValue;
                    }


                    // Example: 60 units away at speed 12 gives 5 s, which is more than 3 s, so it
                    // accelerates; at 30 units it is 2.5 s, so it brakes.
                    if (timeToReachPlane > timeToReachStop)
                    {
                        this.ShipComponent.rigidbody.velocity += dirNormal * this.ShipComponent.MovementData.Acceleration.CurrentValue * Time.fixedDeltaTime;
                    }
                    else
                    {
                        this.ShipComponent.SlowMovement(this.ShipComponent.MovementData, 1.0f);
                    }



                    // Keeps the speed but rotates the velocity toward the spot. The blend factor
                    // rises from 0 at push time to 1 after 4 seconds, e.g. 2 seconds in it moves
                    // halfway, and from 4 seconds on the velocity points straight at the spot.
                    this.ShipComponent.rigidbody.velocity = Vector3.Lerp(this.ShipComponent.rigidbody.velocity, this.ShipComponent.rigidbody.velocity.magnitude * dirNormal, Mathf.Clamp((Time.time - this.PushedTimestamp) / TimeToTransitionVelocity, .0f, 1.0f));

                    float newOrientationDistance = .0f;
                    float newOrientationDiffToTarget = .0f;

                    UpdateDesiredPosition();
                    // The flattened desired position makes this a yaw-only turn toward it.
                    this.ShipComponent.TurnToFace(this.ShipComponent.MovementData, this.ShipComponent.GetDesiredPosition() - this.ShipComponent.transform.position, out newOrientationDistance, out newOrientationDiffToTarget);


                    //Once the ship has reached the target, go into a landed state.
                    if (dist < HeightReachedThreshold)
                    {
                        // Velocity is zeroed on both server and client, so a client holds still
                        // while it waits for the server's switch to the landed state.
                        this.ShipComponent.rigidbody.velocity = Vector3.zero;
                        if (NetworkService.Instance.IsServer)
                        {
                            this.ShipComponent.PushState(typeof(MovementState_Ship_Landed));
                        }

                    }
                }
            }
		}
	}

    #region Data Saving & Loading

    /// <summary>
    /// Writes the area's network ID, or uint 0 when there is no area or no NetworkComponent,
    /// followed by the spot index; the read below depends on this order.
    /// </summary>
    public override void WriteNetworkInitializationData(Lidgren.Network.NetOutgoingMessage msg)
    {
        if (msg != null)
        {
            LandingAreaComponent desiredLanding = this.ShipComponent.DesiredLandingArea.GetObject();
            if (desiredLanding != null)
            {
                NetworkComponent netComp = desiredLanding.GetComponent<NetworkComponent>();
                if (netComp != null)
                {
                    msg.Write(netComp.NetworkID);
                }
                else
                {
                    msg.Write((uint)0);
                }
            }
            else
            {
                msg.Write((uint)0);
            }

            msg.Write(this.ShipComponent.DesiredLandingSpotIndex);
        }
    }

    /// <summary>
    /// Reads the ID and then the index; an ID that resolves to nothing leaves DesiredLandingArea
    /// unchanged, while the index is still read and assigned.
    /// </summary>
    public override void ReadNetworkInitializationData(Lidgren.Network.NetIncomingMessage msg)
    {
        if (msg != null)
        {
            uint desiredLandingNetID = msg.ReadUInt32();
            NetworkComponent desiredLandingNetComp = NetworkService.Instance.GetNetworkObject(desiredLandingNetID);
            if (desiredLandingNetComp != null)
            {
                this.ShipComponent.DesiredLandingArea = SoftReferenceService.Instance.GetSoftRef<LandingAreaComponent>(desiredLandingNetComp.GetComponent<LandingAreaComponent>());
            }

            this.ShipComponent.DesiredLandingSpotIndex = msg.ReadInt32();
        }
    }

    #endregion
}

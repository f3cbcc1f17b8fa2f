/*
 * Keeps a landed ship pinned to one spot of its landing area and sends it into the ascent state if
 * the area's damage component reports dead or no spot could be resolved. OnPushed cuts the
 * throttle, fades the engine sound and plays the landing-done sound. It then caches the spot and
 * the area's damage component, and opens the station interaction screen for the local pilot.
 * OnPopped closes the station, market and ship shop screens again. OnFixedUpdate acts only while
 * the ship's own damage component exists and is not dead.
 */
using UnityEngine;

public class MovementState_Ship_Landed : MovementState_Ship {
    /// <summary>
    /// Resolved once in OnPushed; it stays null if the landing area can't be resolved or the index
    /// is out of range, and OnFixedUpdate then takes off.
    /// </summary>
    private Transform desiredLandingSpot;
	private DamageComponent cachedDamageComponent;
	private DamageComponent cachedLandingDamageComponent;

	public MovementState_Ship_Landed() {
	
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
        if (this.ShipComponent != null)
        {
            this.ShipComponent.CurrentThrottle = .0f;
            if (this.ShipComponent.NormalEngineSound != null)
            {
                this.ShipComponent.NormalEngineSound.FadeOut();
            }

            if (ShipComponent.DoneLandingSound != null)
            {
                ShipComponent.DoneLandingSound.StartAudio();
            }

            // DesiredLandingArea is a soft reference; the resolved object is null-checked, and on
            // null neither the spot nor the area's damage component is cached.
            LandingAreaComponent landingComp = this.ShipComponent.DesiredLandingArea.GetObject();

            if (landingComp != null)
            {
                this.cachedLandingDamageComponent = landingComp.GetComponent<DamageComponent>();
                // Bounds check on the stored index: with 2 landing spots, index 2 or -1 is
                // rejected and the spot stays null.
                if (this.ShipComponent.DesiredLandingSpotIndex >= 0 && this.ShipComponent.DesiredLandingSpotIndex < landingComp.LandingSpots.Count)
                {
                    this.desiredLandingSpot = landingComp.LandingSpots[this.ShipComponent.DesiredLandingSpotIndex];
                }
            }

            
            PlayerControllerComponent pilot = this.ShipComponent.GetComponent<PlayerControllerComponent>();

            // The station UI is opened only on the machine whose local player pilots this ship;
            // other ships landing change no screens.
            if (pilot != null && pilot.Player != null && pilot.Player.IsLocalPlayer)
            {
                UIService.Instance.ActivateScreen(typeof(UIScreen_StationInteraction));
            }

        }

		


	}
	
	public override void OnPopped ()
	{
		base.OnPopped ();

        if (this.ShipComponent != null)
        {
            PlayerControllerComponent pilot = this.ShipComponent.GetComponent<PlayerControllerComponent>();

            if (pilot != null && pilot.Player != null && pilot.Player.IsLocalPlayer)
            {
                UIService.Instance.DeactivateScreen(typeof(UIScreen_StationInteraction));
                UIService.Instance.DeactivateScreen(typeof(UIScreen_Market));
                UIService.Instance.DeactivateScreen(typeof(UIScreen_Shop_Ship));
            }
        }



	}

	public override void OnFixedUpdate ()
	{
		if (this.ShipComponent != null && cachedDamageComponent != null && !cachedDamageComponent.IsDead())
		{

            // A destroyed landing area ends the landing before any position snapping happens this
            // step.
            if (this.cachedLandingDamageComponent != null && this.cachedLandingDamageComponent.IsDead())
            {
                TakeOff();
            }
            else
            {

                if (this.ShipComponent.rigidbody != null)
                {
                    // Movement and turning are damped every step, so any leftover physics velocity
                    // doesn't build up while the ship is held in place.
                    this.ShipComponent.SlowMovement(this.ShipComponent.MovementData, 1.0f);
                    this.ShipComponent.SlowTurning(this.ShipComponent.MovementData);

                    if (this.desiredLandingSpot != null)
                    {
                        // Writing the transform directly pins the ship to the spot each fixed
                        // step, regardless of what the rigidbody would do.
                        this.ShipComponent.transform.position = this.desiredLandingSpot.position;
                    }
                    else
                    {
                        TakeOff();
                    }
                }
            }
		}
	}

    /// <summary>
    /// Only the server changes state; on a client this call does nothing and this state keeps
    /// running.
    /// </summary>
    private void TakeOff()
    {
        if (NetworkService.Instance.IsServer)
        {
            this.ShipComponent.PushState(typeof(MovementState_Ship_LandingAscent));
        }
    }

    #region Data Saving & Loading

    /// <summary>
    /// Writes the landing area's network ID as a uint, or 0 when there is no area or it has no
    /// NetworkComponent, then the spot index as an int; ReadNetworkInitializationData reads them in
    /// this order.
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
    /// Reads the ID and index in the written order; if the ID resolves to no network object,
    /// DesiredLandingArea is left unchanged, but the index is still read and assigned.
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

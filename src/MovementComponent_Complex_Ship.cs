/*
 * Adds ship-specific movement on top of the complex movement component: manual turning and thrust,
 * landing descent and ascent, and fast travel. Fast travel and landing are driven by pushing state
 * types: charge-up, then cruise, then charge-down and back to the normal ship state. The
 * ship-specific fast-travel states read this component's fields for their sounds, effects and
 * tuning. On a client, a fast-travel start or stop becomes a reliable message instead. The
 * receiving side re-runs the same Start or Stop methods, which push states only where
 * NetworkService reports a server. Player ships also add their manual-thrust flag to each network
 * update.
 */
using Lidgren.Network;
using System;
using UnityEngine;

public class MovementComponent_Complex_Ship : MovementComponent_Complex
{
    /// <summary>
    /// Per-instance copy of FastTravelMovementPrefab made in Awake; it stays null when no prefab is
    /// assigned, and the fast-travel paths read it without a null check.
    /// </summary>
    public MovementData_FastTravel FastTravelMovementData { get; private set; }

    public MovementData FastTravelMovementPrefab;
    public VFXEffect FastTravelTrailEffect;
    public VFXEffect StartFastTravelEffect;
    public VFXEffect StopFastTravelEffect;

    public AudioEffect NormalEngineSound;
    public AudioEffect ThrustOnSound;
    public AudioEffect ThrustOffSound;
    public AudioEffect FastTravelEngineSound;
    public AudioEffect StartFastTravelSound;
    public AudioEffect EnterFastTravelSound;
    public AudioEffect StopFastTravelSound;
    public AudioEffect StartLandingDescentSound;
    public AudioEffect StartLandingAscentSound;
    public AudioEffect DoneLandingSound;

    [HideInInspector]
    public bool ManualThrust { get; protected set; }
    [HideInInspector]
    public SoftReference<LandingAreaComponent> DesiredLandingArea;
    [HideInInspector]
    public int DesiredLandingSpotIndex;

    private enum ENetworkMessageID
    {
        ClientStartedFastTravel,
        ClientStoppedFastTravel
    }

    /// <summary>
    /// Set in PostInit from the presence of a PlayerControllerComponent; both network update
    /// methods use it to decide whether the thrust bool is in the stream.
    /// </summary>
    private bool isPlayerShip;

    protected override void Awake()
    {
        base.Awake();

        // The prefab is instantiated so runtime changes to its values stay on this ship's copy;
        // the `as` cast gives null if the prefab is not MovementData_FastTravel.
        if (FastTravelMovementPrefab != null)
        {
            FastTravelMovementData
                = GameManager.Instance.InstantiateScriptableObject(FastTravelMovementPrefab, true) as MovementData_FastTravel;
        }
    }

    protected override void PostInit()
    {
        base.PostInit();

        isPlayerShip = GetComponent<PlayerControllerComponent>() != null;

        DamageComponent damage = GetComponent<DamageComponent>();

        if (damage != null)
        {
            // Subscribing first and then checking IsDead covers a ship that is already dead when
            // initialised, which would otherwise never get its effects shut down.
            damage.OnDeath += OnDeath;

            if (damage.IsDead())
            {
                OnDeath(damage, true);
            }
        }
    }

    public override void Recycle()
    {
        base.Recycle();

        ShutdownEffects();
    }

    /// <summary>
    /// Stops engine and fast-travel sounds immediately rather than fading them, and turns off
    /// emission on all three fast-travel effects; used on recycle and on death.
    /// </summary>
    private void ShutdownEffects()
    {
        if (NormalEngineSound != null)
        {
            NormalEngineSound.StopImmediate();
        }

        if (FastTravelEngineSound != null)
        {
            FastTravelEngineSound.StopImmediate();
        }

        if (StartFastTravelSound != null)
        {
            StartFastTravelSound.StopImmediate();
        }

        if (StopFastTravelSound != null)
        {
            StopFastTravelSound.StopImmediate();
        }

        if (FastTravelTrailEffect != null)
        {
            FastTravelTrailEffect.SetEmissionEnabled(false);
        }

        if (StartFastTravelEffect != null)
        {
            StartFastTravelEffect.SetEmissionEnabled(false);
        }

        if (StopFastTravelEffect != null)
        {
            StopFastTravelEffect.SetEmissionEnabled(false);
        }
    }

    private void OnDeath(DamageComponent damageComp, bool spawnedDead)
    {
        // An exact type match, so only the charge-up and cruise states are stopped; on a client
        // StopFastTravel only sends a message, while effects here are still shut down locally.
        if (CurrentState.GetType() == typeof(MovementState_Ship_FastTravelChargeUp)
            || CurrentState.GetType() == typeof(MovementState_Ship_FastTravel))
        {
            StopFastTravel();
        }

        ShutdownEffects();
    }

    /// <summary>
    /// Changes yaw rate by AngularAcceleration times the fixed step, e.g. 2 rad/s² at 0.02 s adds
    /// 0.04 rad/s per call. Left wins if both flags are set. The result is clamped to
    /// ±MaxAngularSpeed, and the clamp also zeroes any x and z spin.
    /// </summary>
    public void ManualTurn(MovementData movementData, bool left, bool right)
    {
        if (left)
        {
            rigidbody.angularVelocity += new Vector3(0, -movementData.AngularAcceleration.CurrentValue * Time.fixedDeltaTime, 0);
        }
        else if (right)
        {
            rigidbody.angularVelocity += new Vector3(0, movementData.AngularAcceleration.CurrentValue * Time.fixedDeltaTime, 0);
        }

        if (rigidbody.angularVelocity.y > movementData.MaxAngularSpeed.CurrentValue)
        {
            rigidbody.angularVelocity = new Vector3(0, movementData.MaxAngularSpeed.CurrentValue, 0);
        }
        else if (rigidbody.angularVelocity.y < -movementData.MaxAngularSpeed.CurrentValue)
        {
            rigidbody.angularVelocity = new Vector3(0, -movementData.MaxAngularSpeed.CurrentValue, 0);
        }
    }

    public void SetManualThrust(bool thrust)
    {
        // Repeated calls with the same value do nothing, so the on/off sounds fire once per
        // change. The flag itself changes in any state, but the sounds play only in the normal
        // ship state or a subclass of it.
        if (thrust != ManualThrust)
        {
            ManualThrust = thrust;

            if (typeof(MovementState_Ship_Normal).IsAssignableFrom(CurrentState.GetType()))
            {
                if (ManualThrust)
                {
                    if (ThrustOnSound != null)
                    {
                        ThrustOnSound.StartAudio();
                    }

                    if (ThrustOffSound != null)
                    {
                        ThrustOffSound.FadeOut();
                    }
                }
                else
                {
                    if (ThrustOffSound != null)
                    {
                        ThrustOffSound.StartAudio();
                    }

                    if (ThrustOnSound != null)
                    {
                        ThrustOnSound.FadeOut();
                    }
                }
            }
        }
    }

    public bool CanStartLandingDescent()
    {
        // IsAssignableFrom also accepts subclasses of the normal state, unlike the exact type
        // checks used for landing ascent and fast travel.
        return typeof(MovementState_Ship_Normal).IsAssignableFrom(CurrentState.GetType());
    }

    public bool CanStartLandingAscent()
    {
        return CurrentState.GetType() == typeof(MovementState_Ship_Landed)
            || CurrentState.GetType() == typeof(MovementState_Ship_LandingDescent);
    }

    public void StartLandingDescent(LandingAreaComponent landingArea)
    {
        if (landingArea != null)
        {
            DesiredLandingArea = SoftReferenceService.Instance.GetSoftRef(landingArea);
            // The integer Random.Range excludes its upper bound, so the index is always a valid
            // spot when the list is non-empty; with an empty list it is 0.
            DesiredLandingSpotIndex = UnityEngine.Random.Range(0, landingArea.LandingSpots.Count);

            PushState(typeof(MovementState_Ship_LandingDescent));
        }
    }

    public void StartLandingAscent()
    {
        PushState(typeof(MovementState_Ship_LandingAscent));
    }

    public bool CanStartFastTravel()
    {
        return typeof(MovementState_Ship_Normal).IsAssignableFrom(CurrentState.GetType());
    }

    public void StartFastTravel()
    {
        // Only the server changes state; a client asks the server, whose handler re-checks
        // CanStartFastTravel before starting.
        if (NetworkService.Instance.IsServer)
        {
            PushState(typeof(MovementState_Ship_FastTravelChargeUp));
        }
        else
        {
            SendReliableMessageToServer((byte)ENetworkMessageID.ClientStartedFastTravel);
        }
    }

    public void StopFastTravel()
    {
        // Stopping is ignored unless the ship is charging up or cruising, so a stop during
        // charge-down or in normal flight does nothing.
        if (CurrentState.GetType() == typeof(MovementState_Ship_FastTravel)
            || CurrentState.GetType() == typeof(MovementState_Ship_FastTravelChargeUp))
        {
            if (NetworkService.Instance.IsServer)
            {
                PushState(typeof(MovementState_Ship_FastTravelChargeDown));
            }
            else
            {
                SendReliableMessageToServer((byte)ENetworkMessageID.ClientStoppedFastTravel);
            }
        }
    }

    public override void SetDesiredPosition(Vector3 newDesiredPosition)
    {
        desiredTarget.Clear();

        // While cruising, a target closer than FastTravelIgnoreDesiredPosDist is swapped for a
        // point a world width away in the same direction. With the distance at 500, a target 200 m
        // ahead becomes the ship's position plus direction times WorldWidth, so the ship keeps
        // cruising and does not stop short.
        if (CurrentState.GetType() == typeof(MovementState_Ship_FastTravel)
            && (newDesiredPosition - transform.position).sqrMagnitude 
                < FastTravelMovementData.FastTravelIgnoreDesiredPosDist * FastTravelMovementData.FastTravelIgnoreDesiredPosDist)
        {
            desiredPosition
                = transform.position + (newDesiredPosition - transform.position).normalized * GameWorldService.Instance.WorldWidth;

            DesiredPositionReached = false;
        }
        else
        {
            desiredPosition = newDesiredPosition;
            DesiredPositionReached = false;
        }
    }

    protected override void WriteReliableMessageToServerData(NetOutgoingMessage msg, byte messageID)
    {
        base.WriteReliableMessageToServerData(msg, messageID);

        ENetworkMessageID enumID = (ENetworkMessageID)messageID;

        // Neither fast-travel message carries a payload; the message ID alone is the request.
        switch (enumID)
        {
            case ENetworkMessageID.ClientStartedFastTravel:
                break;
            case ENetworkMessageID.ClientStoppedFastTravel:
                break;
        }
    }

    public override void ReadReliableMessageFromClientData(NetIncomingMessage msg, byte messageID)
    {
        base.ReadReliableMessageFromClientData(msg, messageID);

        ENetworkMessageID enumID = (ENetworkMessageID)messageID;

        switch (enumID)
        {
            case ENetworkMessageID.ClientStartedFastTravel:

                // The client's request is checked against this side's current state, so a start is
                // dropped if the ship is not in the normal state here.
                if (CanStartFastTravel())
                {
                    StartFastTravel();
                }

                break;

            case ENetworkMessageID.ClientStoppedFastTravel:

                StopFastTravel();

                break;
        }
    }

    public override void WriteNetworkUpdateData(NetOutgoingMessage msg)
    {
        base.WriteNetworkUpdateData(msg);

        // Only player ships write the thrust flag, so the reader must use the same isPlayerShip
        // test to stay aligned with the stream.
        if (msg != null && isPlayerShip)
        {
            msg.Write(ManualThrust);
        }
    }

    public override void ReadNetworkUpdateData(NetIncomingMessage msg)
    {
        base.ReadNetworkUpdateData(msg);

        // A client-predicted ship takes the server's thrust value; other player ships still read
        // the bool and discard it so later fields are read from the right position.
        if (msg != null && NetworkBehavior == EClientMovementBehavior.ClientPredicted && isPlayerShip)
        {
            ManualThrust = msg.ReadBoolean();
        }
        else if (msg != null && isPlayerShip)
        {
            msg.ReadBoolean();
        }
    }
}

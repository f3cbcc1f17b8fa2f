/*
 * Plays an object's death once its damage component reports it dead. It spins the object, blends
 * the rigidbody toward a downward spiral velocity, spawns trail and timed death effects that also
 * blow apart fracture groups, and removes the object once it has sunk below a set depth. The
 * server chooses the spiral velocity and sends it to clients in a reliable Died message, while
 * clients that join later get the elapsed spiral time and velocities from the initialization data.
 * UpdateDeathSpiral runs as a coroutine each frame, PlayDeathEffect reschedules itself with
 * Invoke, and Recycle stops both and restores the rigidbody.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;

public class DeathComponent : GameComponent
  {
    #region "Network"
    private enum ENetworkMessageID
      {
      Died
      }

    /// <summary>
    /// Adds the server's spiral velocity to the Died message so every client drifts the same way;
    /// the spin is still chosen separately on each peer.
    /// </summary>
    protected override void WriteReliableMessageToClientData(NetOutgoingMessage msg, byte messageID)
      {
      switch ((ENetworkMessageID)messageID)
        {
        case ENetworkMessageID.Died:
          msg.Write(desiredDeathSpiralVelocity.x);
          msg.Write(desiredDeathSpiralVelocity.y);
          msg.Write(desiredDeathSpiralVelocity.z);
          break;
        }
      }

    public override void ReadReliableMessageFromServerData(NetIncomingMessage msg, byte messageID)
      {
      switch ((ENetworkMessageID)messageID)
        {
        case ENetworkMessageID.Died:
          // Reads the three components in the order they were written, then runs the full death
          // with sound and effects.
          desiredDeathSpiralVelocity = new Vector3(msg.ReadFloat(), msg.ReadFloat(), msg.ReadFloat());
          Died(false);
          break;
        }
      }
    #endregion // Network

    public DeathBehavior DeathBehavior;
    public AudioEffect DeathSound;

    /// <summary>
    /// Server-chosen velocity that the spiral blends toward; clients receive it instead of rolling
    /// their own.
    /// </summary>
    private Vector3 desiredDeathSpiralVelocity;
    /// <summary>
    /// Rigidbody velocity when the death began, which is the start of the blend.
    /// </summary>
    private Vector3 velocityAtDeathStart;
    private float timeStartedDeathSpiral;
    private bool isDead;
    private bool destroyDepthReached;
    private bool destroyed;
    private float timeDestroyDepthReached;

    /// <summary>
    /// The rigidbody's own spin limit from Awake, restored in Recycle after the spiral lowers it.
    /// </summary>
    private float cachedMaxAngularVelocity;

    // Death Effect Playback
    private int numDeathEffectsRemaining;
    /// <summary>
    /// Soft references to spawned trail and death effects, kept so Recycle can unparent the ones
    /// still attached.
    /// </summary>
    private List<SoftReference<GameObject>> deathEffectInstances;

    private FractureMeshComponent cachedFractureMeshComp;
    private CollisionComponent cachedCollisionComp;

    /// <summary>
    /// Fracture groups still to be blown apart, one for each PlayDeathEffect call.
    /// </summary>
    private List<FracturePieceGroup> diedFracturePiecesToExplode;

    #region "Loading/Initialization"

    protected override void Awake()
      {
      base.Awake();

      deathEffectInstances = new List<SoftReference<GameObject>>();

      if (rigidbody != null)
        {
        cachedMaxAngularVelocity = rigidbody.maxAngularVelocity;
        }

      cachedFractureMeshComp = GetComponent<FractureMeshComponent>();
      cachedCollisionComp = GetComponent<CollisionComponent>();

      diedFracturePiecesToExplode = new List<FracturePieceGroup>();
      }

    protected override void PostInit()
      {
      base.PostInit();

      // Hook into the damage component death event.
      DamageComponent damageComp = GetComponent<DamageComponent>();
      if (damageComp != null)
        {
        // An object that is already dead when this hooks in, such as one loaded dead, is handled
        // at once as spawned dead, with no explosion effects.
        damageComp.OnDeath += OnDeath;
        if (damageComp.IsDead())
          {
          OnDeath(damageComp, true);
          }
        }
      }

    public override void Recycle()
      {
      base.Recycle();

      isDead = false;
      destroyDepthReached = false;
      destroyed = false;

      // These string names must match the ones used with StartCoroutine and Invoke, or the calls
      // stop nothing.
      StopCoroutine("UpdateDeathSpiral");
      CancelInvoke("PlayDeathEffect");

      // Detach trail effects from this object so they don't recycle with it.
      for (int i = 0; i < deathEffectInstances.Count; ++i)
        {
        GameObject effectObject = deathEffectInstances[i].GetObject();
        if (effectObject != null && effectObject.transform.parent == transform)
          {
          effectObject.transform.parent = null;
          }
        }
      deathEffectInstances.Clear();

      if (rigidbody != null)
        {
        rigidbody.velocity = Vector3.zero;
        rigidbody.angularVelocity = Vector3.zero;
        rigidbody.maxAngularVelocity = cachedMaxAngularVelocity;
        }

      diedFracturePiecesToExplode.Clear();
      }
    #endregion

    #region "Functionality"
    private void OnDeath(DamageComponent damageComp, bool spawnedDead)
      {
      // Clients ignore the damage event and wait for the server's Died message or initialization
      // data, so the spiral velocity has a single source.
      if (NetworkService.Instance.IsServer)
        {
        Died(spawnedDead);
        }
      }

    private void Died(bool spawnedDead)
      {
      // isDead is set before the coroutine starts so that its loop condition holds on the first
      // frame.
      isDead = true;

      StartCoroutine("UpdateDeathSpiral");

      if (DeathBehavior != null)
        {
        // Trail effects need a fracture mesh for their positions and are parented to this object
        // so they move with it until Recycle.
        if (DeathBehavior.TrailEffects.Count > 0 && cachedFractureMeshComp != null)
          {
          foreach (GameObject trailEffectPrefab in DeathBehavior.TrailEffects)
            {
            GameObject trailEffect = GameManager.Instance.InstantiateGameObject(trailEffectPrefab, cachedFractureMeshComp.GetRandomPositionOnMesh(), Quaternion.identity);
            if (trailEffect != null)
              {
              trailEffect.transform.parent = transform;
              deathEffectInstances.Add(SoftReferenceService.Instance.GetSoftRef(trailEffect));
              }
            }
          }

        if (gameObject.rigidbody != null)
          {
          if (NetworkService.Instance.IsServer)
            {
            // The lateral direction follows the velocity the object has as it dies. A lateral
            // velocity of zero normalizes to zero.
            Vector2 lateralVelocity = new Vector2(rigidbody.velocity.x, rigidbody.velocity.z);
            // Example: a velocity of (3, 0, 4) gives the lateral direction (0.6, 0.8), scaled by
            // the default 3 to (1.8, 2.4); the downward part comes from the negated speed range,
            // -1.5 for the default.
            lateralVelocity = lateralVelocity.normalized * DeathBehavior.DeathSpiralMaxLateralSpeed;
            desiredDeathSpiralVelocity = new Vector3(lateralVelocity.x, Random.Range(-DeathBehavior.DeathSpiralDownSpeedRange.Minimum, -DeathBehavior.DeathSpiralDownSpeedRange.Maximum), lateralVelocity.y);
            }

          rigidbody.angularVelocity = new Vector3(
            Random.Range(DeathBehavior.DeathSpiralAngularSpeedRange.Minimum, DeathBehavior.DeathSpiralAngularSpeedRange.Maximum),
            Random.Range(DeathBehavior.DeathSpiralAngularSpeedRange.Minimum, DeathBehavior.DeathSpiralAngularSpeedRange.Maximum),
            Random.Range(DeathBehavior.DeathSpiralAngularSpeedRange.Minimum, DeathBehavior.DeathSpiralAngularSpeedRange.Maximum));
          // The spin limit is set to the range maximum, so the physics engine caps the random spin
          // above at that value.
          rigidbody.maxAngularVelocity = DeathBehavior.DeathSpiralAngularSpeedRange.Maximum;
          }

        // Jump to the end of the spiral if we're spawning dead.
        if (spawnedDead)
          {
          // When the elapsed spiral time from the initialization data is already past the
          // transition, the blend is over and the target velocity is applied directly.
          if (Time.time - timeStartedDeathSpiral > DeathBehavior.DeathSpiralTransitionTime && rigidbody != null)
            {
            rigidbody.velocity = desiredDeathSpiralVelocity;
            }

          // Fracture mesh off.
          if (cachedCollisionComp != null && cachedFractureMeshComp != null)
            {
            cachedFractureMeshComp.ForceDeadState();
            }
          }
        // Otherwise trigger effects and initiate the spiral behavior.
        else
          {
          // Marks the start of the velocity blend that UpdateDeathSpiral runs over
          // DeathSpiralTransitionTime.
          timeStartedDeathSpiral = Time.time;

          if (cachedFractureMeshComp != null)
            {
            foreach (FracturePieceGroup fracturePieceGroup in cachedFractureMeshComp.FractureGroups)
              {
              diedFracturePiecesToExplode.Add(fracturePieceGroup);
              }
            }

          if (DeathSound != null)
            {
            DeathSound.StartAudio();
            }

          // Needs both a count and at least one prefab; the first effect plays now and
          // PlayDeathEffect schedules the rest.
          if (DeathBehavior.NumDeathEffects > 0 && DeathBehavior.DeathEffects.Count > 0)
            {
            numDeathEffectsRemaining = DeathBehavior.NumDeathEffects;
            PlayDeathEffect();
            }

          if (gameObject.rigidbody != null)
            {
            velocityAtDeathStart = rigidbody.velocity;
            }
          }
        }

      // An object that starts out dead reaches clients through its initialization data instead.
      if (NetworkService.Instance.IsServer && !spawnedDead)
        {
        SendReliableMessageToClients((byte)ENetworkMessageID.Died);
        }
      }

    private IEnumerator UpdateDeathSpiral()
      {
      // Runs once per frame until Recycle clears isDead or the object is marked destroyed.
      while (isDead && !destroyed && DeathBehavior != null)
        {
        // Transition from velocity at time of death to desired spiral velocity.
        if (Time.time - timeStartedDeathSpiral < DeathBehavior.DeathSpiralTransitionTime)
          {
          // Update linear velocity.
          rigidbody.velocity = Vector3.Lerp(velocityAtDeathStart, desiredDeathSpiralVelocity, Mathf.Clamp((Time.time - timeStartedDeathSpiral) / DeathBehavior.DeathSpiralTransitionTime, 0f, 1f));
          }

        // Once we're below destroy depth, count down to object destruction.
        if (transform.position.y < DeathBehavior.DeathSpiralDestroyDepth)
          {
          if (!destroyDepthReached)
            {
            destroyDepthReached = true;
            timeDestroyDepthReached = Time.time;

            // Turn off fracture mesh.
            if (cachedFractureMeshComp != null)
              {
              cachedFractureMeshComp.TransitionOff();
              }
            }

          // Ten seconds after first going below the depth, every peer ends its loop, but only the
          // server destroys or recycles the object.
          if (Time.time - timeDestroyDepthReached > 10f)
            {
            destroyed = true;

            if (NetworkService.Instance.IsServer)
              {
              GameManager.Instance.DestroyOrRecycleObject(gameObject);
              }
            }
          }

        yield return null;
        }
      }

    private void PlayDeathEffect()
      {
      if (DeathBehavior != null)
        {
        // Spawn an effect at a random position in this object's mesh bounds.
        GameObject deathEffectPrefab = DeathBehavior.DeathEffects[Random.Range(0, DeathBehavior.DeathEffects.Count)];
        if (deathEffectPrefab != null && cachedFractureMeshComp != null)
          {
          GameObject deathEffect = GameManager.Instance.InstantiateGameObject(deathEffectPrefab,
            DeathBehavior.RandomDeathEffectLocation ? cachedFractureMeshComp.GetRandomPositionOnMesh() : transform.position, Quaternion.identity);
          if (deathEffect != null)
            {
            deathEffect.transform.parent = transform;
            deathEffectInstances.Add(SoftReferenceService.Instance.GetSoftRef(deathEffect));
            }
          }

        // Count down and play remaining death effects.
        numDeathEffectsRemaining--;
        if (numDeathEffectsRemaining > 0)
          {
          float timeBeforeNextDeath = Random.Range(DeathBehavior.DeathEffectsFrequency.Minimum, DeathBehavior.DeathEffectsFrequency.Maximum);
          // The delay is raised to at least 0.1 seconds: a roll of 0.05 waits 0.1, and a roll of
          // 0.5 waits 0.5.
          Invoke("PlayDeathEffect", Mathf.Clamp(timeBeforeNextDeath, 0.1f, timeBeforeNextDeath));
          }
        }

      // Each call also fractures one randomly picked remaining group, so at most NumDeathEffects
      // groups are blown apart.
      if (diedFracturePiecesToExplode.Count > 0 && cachedFractureMeshComp != null)
        {
        // Explode one of the fracture piece groups as well.
        int index = Random.Range(0, diedFracturePiecesToExplode.Count);
        cachedFractureMeshComp.Fracture(diedFracturePiecesToExplode[index]);
        diedFracturePiecesToExplode.RemoveAt(index);
        }
      }
    #endregion // Functionality

    #region "Serialization"
    /// <summary>
    /// The elapsed spiral time is sent instead of the start time because clocks differ between
    /// peers; the reader must keep this order.
    /// </summary>
    public override void WriteNetworkInitializationData(NetOutgoingMessage msg)
      {
      msg.Write(isDead);
      if (isDead)
        {
        msg.Write(Time.time - timeStartedDeathSpiral);
        msg.Write(velocityAtDeathStart.x);
        msg.Write(velocityAtDeathStart.y);
        msg.Write(velocityAtDeathStart.z);
        msg.Write(desiredDeathSpiralVelocity.x);
        msg.Write(desiredDeathSpiralVelocity.y);
        msg.Write(desiredDeathSpiralVelocity.z);
        }
      }

    public override void ReadNetworkInitializationData(NetIncomingMessage msg)
      {
      isDead = msg.ReadBoolean();
      if (isDead)
        {
        timeStartedDeathSpiral = Time.time - msg.ReadFloat();
        velocityAtDeathStart = new Vector3(msg.ReadFloat(), msg.ReadFloat(), msg.ReadFloat());
        desiredDeathSpiralVelocity = new Vector3(msg.ReadFloat(), msg.ReadFloat(), msg.ReadFloat());
        // Handled as spawned dead, so a late joiner gets no explosions or death sound;
        // velocityAtDeathStart keeps the value just read, since that path does not overwrite it.
        Died(true);
        }
      }
    #endregion // Serialization
  }

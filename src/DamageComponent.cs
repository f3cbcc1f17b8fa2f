/*
 * Tracks shields, hull and armor for one object, applies incoming hits and decides when the object
 * dies. Damage spends shields first, then passes what is left to DamageHull, where armor scales it
 * down. When shields were already empty, a hull hit also adds damage to a matching location area,
 * which can fracture part of the mesh. FixedUpdate regenerates shields only after both post-hit
 * delays have run out. Death goes through Died, which raises OnDeath once per life and, on the
 * server, sends a reliable Died message that clients answer with the same Died. Hull, armor and
 * shields reach clients through the initialization and update data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;

public class DamageComponent : GameComponent
  {
    #region "Network"

    /// <summary>
    /// Message IDs for the reliable messages this component sends; the value is cast to a byte when
    /// sent and cast back in ReadReliableMessageFromServerData.
    /// </summary>
    private enum ENetworkMessageID
      {
      Died
      }

    #endregion "Network"

    /// <summary>
    /// Raised once from Died; spawnedDead tells listeners whether the object started out dead
    /// through SpawnDead rather than being killed by damage.
    /// </summary>
    public delegate void DeathDelegate(DamageComponent damageComponent, bool spawnedDead);
    public delegate void ShieldsUpDelegate();
    public delegate void ShieldsDownDelegate();
    /// <summary>
    /// Raised only on the server, with the damage taken from shields and hull together after armor.
    /// </summary>
    public delegate void DamagedByPlayer(Player player, float damageDone);
    public delegate void KilledByPlayer(Player player);

    public DeathDelegate OnDeath;
    public ShieldsUpDelegate OnShieldsUp;
    public ShieldsDownDelegate OnShieldsDown;
    public DamagedByPlayer OnDamagedByPlayer;
    public KilledByPlayer OnKilledByPlayer;

    /// <summary>
    /// Shield points restored per second of fixed time while regen is allowed.
    /// </summary>
    public float ShieldRegenRate = 2.5f;
    /// <summary>
    /// Seconds after the last shield hit, or after any hit while shields are empty, before regen
    /// can start.
    /// </summary>
    public float ShieldDamagedRegenDelay = 3f;
    /// <summary>
    /// Seconds after shields reach zero before regen can start; both this delay and the damaged
    /// delay must have passed.
    /// </summary>
    public float ShieldDownedRegenDelay = 10f;

    public float StartingShields;
    public float StartingHull;
    public float StartingArmor;

    public bool Invincible;

    public GameObject ShieldImpactEffect;
    public GameObject HullImpactEffect;

    [Serializable]
    public class LocationBasedDamage
      {
      public Collider Collider;
      public FracturePieceGroup FracturePieces;
      public float DestroyThreshold;
      public float DestroyDamageBonus;
      [HideInInspector]
      public float DamageReceived;
      }
    public List<LocationBasedDamage> LocationBasedDamageAreas;

    /// <summary>
    /// Armor equal to this value halves hull damage; see DamageHull.
    /// </summary>
    private const float ArmorScalingCoefficient = 100f;
    /// <summary>
    /// Fraction of MaxHull above which a hull repair resets every area and repairs all fracture
    /// meshes at once.
    /// </summary>
    private const float RepairFractureMeshesThreshold = 0.95f;

    /// <summary>
    /// Set once by Died and cleared only in Recycle; it stops regen, damage callbacks and repeated
    /// death events.
    /// </summary>
    protected bool bDied;

    /// <summary>
    /// Time.time at which shields last reached zero.
    /// </summary>
    private float timeShieldsDowned;
    /// <summary>
    /// Time.time of the last shield hit.
    /// </summary>
    private float timeShieldsDamaged;
    private bool spawnedDead;

    /// <summary>
    /// Per SourceID, the last Time.time an impact effect was spawned, used to rate-limit effects
    /// from the same source.
    /// </summary>
    private Dictionary<int, float> lastShieldEffectTimes;
    private Dictionary<int, float> lastHullEffectTimes;

    private FractureMeshComponent cachedFractureMeshComp;

    public float CurrentShields { get; protected set; }
    public float CurrentHull { get; protected set; }
    public float CurrentArmor { get; protected set; }
    public float MaxShields { get; protected set; }
    public float MaxHull { get; protected set; }

    public DynamicBool ShieldRegenDisabled { get; protected set; }

    #region "Loading/Initialization"

    protected override void Awake()
      {
      base.Awake();

      ShieldRegenDisabled = new DynamicBool();

      lastShieldEffectTimes = new Dictionary<int, float>();
      lastHullEffectTimes = new Dictionary<int, float>();

      cachedFractureMeshComp = GetComponent<FractureMeshComponent>();
      }

    protected override void Init()
      {
      base.Init();

      // Negative starting values are clamped to zero, and the starting hull and shields become the
      // maximums that regen and repairs clamp to.
      CurrentHull = Mathf.Max(0f, StartingHull);
      CurrentShields = Mathf.Max(0f, StartingShields);
      CurrentArmor = Mathf.Max(0f, StartingArmor);
      MaxHull = CurrentHull;
      MaxShields = CurrentShields;

      // Places both last-hit times one delay in the past so regen is not held back at the start:
      // at Time.time 5 with the 10 second downed delay, 5 - (-10) = 15 exceeds 10.
      timeShieldsDowned = -ShieldDownedRegenDelay;
      timeShieldsDamaged = -ShieldDamagedRegenDelay;
      }

    /// <summary>
    /// Every event is cleared here, since its subscribers hook in again on the next PostInit.
    /// </summary>
    public override void Recycle()
      {
      base.Recycle();

      bDied = false;
      Invincible = false;
      OnDeath = null;
      OnShieldsUp = null;
      OnShieldsDown = null;
      OnDamagedByPlayer = null;
      OnKilledByPlayer = null;
      spawnedDead = false;

      ShieldRegenDisabled.ClearModifiers();

      lastShieldEffectTimes.Clear();
      lastHullEffectTimes.Clear();

      // Clears accumulated location damage so a reused object starts with no area near its
      // fracture threshold.
      foreach (LocationBasedDamage locationBasedDamage in LocationBasedDamageAreas)
        {
        locationBasedDamage.DamageReceived = 0f;
        }
      }

    /// <summary>
    /// Kills the object without damage after zeroing hull and shields; Died then passes spawnedDead
    /// as true to OnDeath.
    /// </summary>
    public void SpawnDead()
      {
      spawnedDead = true;

      CurrentHull = 0f;
      CurrentShields = 0f;

      Died();
      }

    protected virtual void FixedUpdate()
      {
      if (!bDied)
        {
        if (!ShieldRegenDisabled.CurrentValue && ShieldRegenRate > 0f && CurrentShields < MaxShields  &&
          Time.time - timeShieldsDowned > ShieldDownedRegenDelay && Time.time - timeShieldsDamaged > ShieldDamagedRegenDelay)
          {
          // OnShieldsUp is raised on the first regen step from empty, before the shields rise
          // above zero.
          if (CurrentShields <= 0f && OnShieldsUp != null)
            {
            OnShieldsUp();
            }

          // Example: a rate of 2.5 with a fixed step of 0.02 adds 0.05 per step, and the result is
          // clamped to MaxShields.
          CurrentShields += ShieldRegenRate * Time.fixedDeltaTime;
          if (CurrentShields > MaxShields)
            {
            CurrentShields = MaxShields;
            }
          }

        // Sixty seconds after the last recorded hit, the cooldown entries of every source are
        // discarded.
        if (Time.time - timeShieldsDamaged > 60f)
          {
          lastShieldEffectTimes.Clear();
          lastHullEffectTimes.Clear();
          }
        }
      }

    #endregion
    #region "Functionality"

    public bool IsDead()
      {
      return bDied;
      }

    /// <summary>
    /// Describes one hit: Collider selects a location area, SourceID with ImpactEffectCooldown
    /// rate-limits effects per source, and on the server Instigator is checked for a player
    /// controller.
    /// </summary>
    public struct DamageInfo
      {
      public float Damage;
      public Collider Collider;
      public Vector3 ImpactPoint;
      public Vector3 ImpactNormal;
      public GameObject Instigator;
      public int SourceID;
      public float ImpactEffectCooldown;
      }
    /// <summary>
    /// Invincible objects and zero or negative damage are ignored before any state changes,
    /// including the hit timers.
    /// </summary>
    public virtual void Damage(DamageInfo info)
      {
      if (Invincible || info.Damage <= 0f)
        {
        return;
        }

      float totalDamageDone = 0f, hullDamage = 0f, shieldDamageDone = 0f;

      // Shields absorb as much as they hold: 30 damage against 10 shields takes 10 from shields
      // and passes 20 on to the hull.
      if (CurrentShields > 0f)
        {
        timeShieldsDamaged = Time.time;

        shieldDamageDone = Mathf.Min(info.Damage, CurrentShields);
        totalDamageDone += shieldDamageDone;
        info.Damage -= shieldDamageDone;
        CurrentShields -= shieldDamageDone;

        if (ShieldImpactEffect != null)
          {
          // A SourceID of 0 always gets an effect; other sources get one only on their first hit
          // or once ImpactEffectCooldown seconds have passed since their last effect.
          if (info.SourceID == 0 || !lastShieldEffectTimes.ContainsKey(info.SourceID) ||
            Time.time - lastShieldEffectTimes[info.SourceID] > info.ImpactEffectCooldown)
            {
            GameObject impactEffect = GameManager.Instance.InstantiateGameObject(ShieldImpactEffect, transform.position, transform.rotation);
            if (impactEffect != null)
              {
              impactEffect.SetActive(true);

              VFXShieldImpact vfxShieldImpact = impactEffect.GetComponent<VFXShieldImpact>();
              if (vfxShieldImpact != null)
                {
                vfxShieldImpact.SetShimmerFacing(info.ImpactNormal);
                }

              // The effect is parented to this object and given the prefab's local scale and
              // position, so it moves with the object.
              impactEffect.transform.parent = transform;
              impactEffect.transform.localScale = ShieldImpactEffect.transform.localScale;
              impactEffect.transform.localPosition = ShieldImpactEffect.transform.localPosition;
              }

            lastShieldEffectTimes[info.SourceID] = Time.time;
            }
          }

        // When shields reach zero, the longer downed delay starts and OnShieldsDown is raised once
        // per drop, because this branch needs shields above zero on entry.
        if (CurrentShields <= 0f)
          {
          timeShieldsDowned = Time.time;

          if (OnShieldsDown != null)
            {
            OnShieldsDown();
            }
          }
        }
      else
        {
        // With shields already empty, every hit restarts both delays, so regen waits
        // ShieldDownedRegenDelay after the last hit.
        timeShieldsDowned = Time.time;
        timeShieldsDamaged = Time.time;
        }

      if (info.Damage > 0f)
        {
        DamageHull(info.Damage, ref totalDamageDone, ref hullDamage);

        // Hull impact effects and location damage apply only when shields were already empty; a
        // hit that breaks through shields damages the hull without them.
        if (shieldDamageDone == 0f)
          {
          if (HullImpactEffect != null)
            {
            if (info.SourceID == 0 || !lastHullEffectTimes.ContainsKey(info.SourceID) ||
              Time.time - lastHullEffectTimes[info.SourceID] > info.ImpactEffectCooldown)
              {
              GameManager.Instance.InstantiateGameObject(HullImpactEffect, info.ImpactPoint, Quaternion.LookRotation(info.ImpactNormal));

              lastHullEffectTimes[info.SourceID] = Time.time;
              }
            }

          if (cachedFractureMeshComp != null)
            {
            // Only the first area whose Collider matches the hit is used, and an area that is
            // already fractured takes no more location damage.
            foreach (LocationBasedDamage locationBasedDamage in LocationBasedDamageAreas)
              {
              if (locationBasedDamage.Collider == info.Collider)
                {
                if (!locationBasedDamage.FracturePieces.IsFractured)
                  {
                  locationBasedDamage.DamageReceived += hullDamage;

                  // Example: threshold 50, 45 already received and 10 hull damage gives 55, which
                  // is capped at 50; the bonus is then dealt and the area fractures.
                  if (locationBasedDamage.DamageReceived >= locationBasedDamage.DestroyThreshold)
                    {
                    locationBasedDamage.DamageReceived = locationBasedDamage.DestroyThreshold;

                    if (locationBasedDamage.DestroyDamageBonus > 0f)
                      {
                      DamageHull(locationBasedDamage.DestroyDamageBonus, ref totalDamageDone, ref hullDamage);
                      }

                    cachedFractureMeshComp.Fracture(locationBasedDamage.FracturePieces);
                    }
                  }
                break;
                }
              }
            }
          }
        }

      // Callbacks and death checks are skipped for an object that is already dead.
      if (!bDied)
        {
        PlayerControllerComponent instigatorPlayerController = null;

        // The instigator's player controller is looked up only on the server and only when
        // OnDamagedByPlayer has a subscriber, so OnKilledByPlayer depends on that lookup as well.
        if (NetworkService.Instance.IsServer && info.Instigator != null && OnDamagedByPlayer != null)
          {
          instigatorPlayerController = info.Instigator.GetComponent<PlayerControllerComponent>();
          if (instigatorPlayerController != null)
            {
            OnDamagedByPlayer(instigatorPlayerController.Player, totalDamageDone);
            }
          }

        // Only the server decides death, and only when this hit took hull; clients learn of it
        // from the Died message.
        if (hullDamage > 0f && CurrentHull <= 0f && NetworkService.Instance.IsServer)
          {
          Died();

          if (instigatorPlayerController != null && OnKilledByPlayer != null)
            {
            OnKilledByPlayer(instigatorPlayerController.Player);
            }
          }
        }
      }

    /// <summary>
    /// Reduces damage by armor, takes it from the hull and adds the amount actually taken to both
    /// running totals that Damage reports.
    /// </summary>
    private void DamageHull(float damage, ref float totalDamageDone, ref float hullDamage)
      {
      // Armor reduces damage by some amount depending on a scaling coefficient and the current armor amount.
      // This produces a curve that has a quick rise at low armor values, then a slow flattening as the values get higher.
      // At values above 200, damage reduction doesn't change that much, so it's a good value to focus on for balancing.
      float damageReduction = CurrentArmor / (ArmorScalingCoefficient + CurrentArmor);
      // Example: 100 armor gives 100 / 200 = 0.5, so 40 damage becomes 20; 200 armor gives about
      // 0.667, so 40 becomes about 13.3.
      damage *= (1f - damageReduction);

      // Damage beyond the remaining hull is not counted, so the totals report only hull actually
      // lost.
      if (damage > CurrentHull)
        {
        damage = CurrentHull;
        }

      CurrentHull -= damage;
      if (CurrentHull < 0f)
        {
        CurrentHull = 0f;
        }

      hullDamage += damage;
      totalDamageDone += damage;
      }

    /// <summary>
    /// Adds or removes shields directly, clamped to 0..MaxShields; no delays, timers or events are
    /// touched.
    /// </summary>
    public void ModifyShields(float value)
      {
      CurrentShields = Mathf.Clamp(CurrentShields + value, 0f, MaxShields);
      }

    /// <summary>
    /// Adds or removes hull, clamped to 0..MaxHull; only a positive value also repairs location
    /// damage, and bringing the hull to zero here does not call Died.
    /// </summary>
    public void ModifyHull(float value)
      {
      CurrentHull = Mathf.Clamp(CurrentHull + value, 0f, MaxHull);

      if (value > 0f)
        {
        // If we're near full hull health just repair all fracture meshes.
        // We do this because it's cheaper, but also because for multiplayer we have to do this operation on the server for all clients.
        if (CurrentHull / MaxHull > RepairFractureMeshesThreshold)
          {
          foreach (LocationBasedDamage locationBasedDamage in LocationBasedDamageAreas)
            {
            locationBasedDamage.DamageReceived = 0f;
            }

          if (cachedFractureMeshComp != null)
            {
            cachedFractureMeshComp.RepairAll();
            }
          }
        else
          {
          // Each pass spends the value on the first area reporting IsFractured: with 30 to spend,
          // an area at 20 is repaired, leaving 10 for the next pass.
          while (value > 0f)
            {
            // Repair fracture meshes.
            bool repairedFracture = false;
            foreach (LocationBasedDamage locationBasedDamage in LocationBasedDamageAreas)
              {
              if (locationBasedDamage.FracturePieces.IsFractured)
                {
                repairedFracture = true;

                locationBasedDamage.DamageReceived -= value;
                if (locationBasedDamage.DamageReceived <= 0f)
                  {
                  // Recompute the value remaining for repairs.
                  value = -locationBasedDamage.DamageReceived;
                  locationBasedDamage.DamageReceived = 0f;
                  locationBasedDamage.FracturePieces.RepairPieces();
                  break;
                  }
                else
                  {
                  // The whole remaining amount went into this area without repairing it, so
                  // nothing is left for other areas.
                  value = 0f;
                  break;
                  }
                }
              }

            // Ends the loop once no area reports IsFractured, even if some repair value is left
            // over.
            if (!repairedFracture)
              {
              break;
              }
            }
          }
        }
      }

    /// <summary>
    /// Because of the bDied guard, only the first call raises OnDeath and sends the message; later
    /// calls have no effect until Recycle.
    /// </summary>
    protected void Died()
      {
      if (!bDied)
        {
        bDied = true;

        if (OnDeath != null)
          {
          OnDeath(this, spawnedDead);
          }

        if (NetworkService.Instance.IsServer)
          {
          SendReliableMessageToClients((byte)ENetworkMessageID.Died);
          }
        }
      }

    #endregion
    #region "Serialization"

    /// <summary>
    /// Full state for a newly joined client; the read side must take the same five values in the
    /// same order.
    /// </summary>
    public override void WriteNetworkInitializationData(NetOutgoingMessage msg)
      {
      msg.Write(CurrentHull);
      msg.Write(CurrentArmor);
      msg.Write(CurrentShields);
      msg.Write(bDied);
      msg.Write(spawnedDead);
      }

    public override void ReadNetworkInitializationData(NetIncomingMessage msg)
      {
      CurrentHull = msg.ReadFloat();
      CurrentArmor = msg.ReadFloat();
      CurrentShields = msg.ReadFloat();
      bDied = msg.ReadBoolean();
      spawnedDead = msg.ReadBoolean();

      if (spawnedDead)
        {
        SpawnDead();
        }
      else if (bDied)
        {
        Died();
        }
      }

    /// <summary>
    /// Elapsed times since the last shield hit and drop are sent instead of timestamps, because
    /// each peer has its own Time.time.
    /// </summary>
    public override void WriteNetworkUpdateData(NetOutgoingMessage msg)
      {
      base.WriteNetworkUpdateData(msg);

      msg.Write(CurrentHull);
      msg.Write(CurrentArmor);
      msg.Write(CurrentShields);
      msg.Write(Time.time - timeShieldsDamaged);
      msg.Write(Time.time - timeShieldsDowned);
      }

    public override void ReadNetworkUpdateData(NetIncomingMessage msg)
      {
      base.ReadNetworkUpdateData(msg);

      CurrentHull = msg.ReadFloat();
      CurrentArmor = msg.ReadFloat();
      CurrentShields = msg.ReadFloat();
      // Example: an elapsed time of 4 read at a local Time.time of 100 sets the timestamp to 96,
      // which keeps the regen delays in step with the server.
      timeShieldsDamaged = Time.time - msg.ReadFloat();
      timeShieldsDowned = Time.time - msg.ReadFloat();
      }

    public override void ReadReliableMessageFromServerData(NetIncomingMessage msg, byte messageID)
      {
      switch ((ENetworkMessageID)messageID)
        {
        case ENetworkMessageID.Died:
          Died();
          break;
        }
      }

    /// <summary>
    /// Only hull and shields are saved; armor and the maximums are not part of the save data.
    /// </summary>
    public override void SaveData()
      {
      // The save object is created on the first save and reused after that.
      if (SaveComponentData == null)
        {
        SaveComponentData = new SaveComponentData_Damage();
        }

      SaveComponentData_Damage data = SaveComponentData as SaveComponentData_Damage;

      data.Hull = CurrentHull;
      data.Shields = CurrentShields;
      }

    public override void LoadData()
      {
      SaveComponentData_Damage data = SaveComponentData as SaveComponentData_Damage;
      if (data != null)
        {
        CurrentHull = data.Hull;
        CurrentShields = data.Shields;

        // If we loaded in with no health we should just spawn dead.
        if (CurrentHull <= 0f)
          {
          SpawnDead();
          }
        }
      }

    #endregion
  }

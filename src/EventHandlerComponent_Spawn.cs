/*
 * Spawns the configured groups of prefabs around the handler on the server, then checks them every
 * half second until all are dead or gone, at which point it sends AllSpawnsDiedEvent through the
 * parent event. Each spawn is recorded both in the handler's own list, for that check, and in the
 * event's Spawned list, where other handlers can find it. Optionally the event's object follows
 * the first spawn while it lives.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventHandlerComponent_Spawn : EventHandlerComponent
{
    [Serializable]
    public struct SpawnData
    {
        /// <summary>
        /// Zero or less spawns nothing for this entry.
        /// </summary>
        public int Number;
        public GameObject Prefab;
        // Faction given to the spawns. Ignored if using the nearest city's faction.
        public bool UseNearestCityFaction;
        public string Faction;
        public bool SpawnDead;
        public List<GameEffect> Effects;
        /// <summary>
        /// A distance added along the base direction, then an angle in degrees that turns the
        /// result, both picked per instance.
        /// </summary>
        public FloatRange RangeOffset;
        public FloatRange AngleOffset;
    }

    private const float UpdateFrequency = 0.5f;

    public List<SpawnData> Spawns;
    /// <summary>
    /// Degrees, picked once per activation, turning the base direction around the vertical axis.
    /// </summary>
    public FloatRange SpawnAngle;
    /// <summary>
    /// A distance picked once per activation for the shared base point.
    /// </summary>
    public FloatRange SpawnDistance;
    public bool AttachMissionToSpawn;
    public string AllSpawnsDiedEvent = "SpawnsDied";

    /// <summary>
    /// Holds only this handler's spawns; entries are removed as instances die or disappear.
    /// </summary>
    private List<SoftReference<GameObject>> spawnInstances;
    /// <summary>
    /// The event's object is moved onto this object on each check, and this is cleared when it
    /// dies.
    /// </summary>
    private GameObject attachedTo;

    protected override void Awake()
    {
        base.Awake();

        // Cleared on recycle, so a reused handler tracks only its new spawns.
        spawnInstances = new List<SoftReference<GameObject>>();
    }

    public override void Recycle()
    {
        base.Recycle();

        CancelInvoke("EventHandlerUpdate");

        spawnInstances.Clear();
        attachedTo = null;
    }

    protected override void OnActivated()
    {
        base.OnActivated();

        if (NetworkService.Instance.IsServer)
        {
            bool spawned = false;
            // The base point is shared by every entry: a vector of random length along world z is
            // turned by a random Y angle and added to the handler's position.
            Vector3 directionVector = new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(SpawnDistance.Minimum, SpawnDistance.Maximum));
            directionVector = directionVector.RotateY(UnityEngine.Random.Range(SpawnAngle.Minimum, SpawnAngle.Maximum) * Mathf.Deg2Rad);
            Vector3 spawnLocationBase = transform.position + directionVector;

            // Spawn all of the instances and store them in a list so we can destroy this object once they are all dead.
            for (int i = 0; i < Spawns.Count; i++)
            {
                if (Spawns[i].Prefab != null)
                {
                    if (Spawns[i].Number > 0)
                    {
                        SSManagerComponent closestCity = null;
                        FactionComponent closestCityFaction = null;

                        if (Spawns[i].UseNearestCityFaction)
                        {
                            if (Spawns[i].UseNearestCityFaction)
                            {
                                // Looked up once per entry, from the event's position rather than
                                // from the spawn point.
                                closestCity = CityService.Instance.GetNearestCity(eventComponent.transform.position, false);
                                if (closestCity != null)
                                {
                                    closestCityFaction = closestCity.GetComponent<FactionComponent>();
                                }
                            }
                        }

                        for (int j = 0; j < Spawns[i].Number; j++)
                        {
                            // Position offset from the spawn.
                            Vector3 rangeOffset = new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(Spawns[i].RangeOffset.Minimum, Spawns[i].RangeOffset.Maximum));
                            float angleOffset = UnityEngine.Random.Range(Spawns[i].AngleOffset.Minimum, Spawns[i].AngleOffset.Maximum) * Mathf.Deg2Rad;
                            // Each instance extends the base offset by its own range and turns it
                            // about the handler. Example: SpawnDistance 10 and SpawnAngle 0 give a
                            // base offset of (0,0,10); RangeOffset 2 and AngleOffset 0 then place
                            // the instance at (0,0,12) from the handler, and a nonzero angle
                            // swings that 12-unit offset around the vertical axis.
                            Vector3 position = transform.position + (spawnLocationBase + rangeOffset - transform.position).RotateY(angleOffset);

                            GameObject instance = GameManager.Instance.InstantiateGameObject(Spawns[i].Prefab, position, Quaternion.identity, true);
                            if (instance != null)
                            {
                                FactionComponent factionComponent = instance.GetComponent<FactionComponent>();
                                if (factionComponent != null)
                                {
                                    if (Spawns[i].UseNearestCityFaction)
                                    {
                                        // If no city or faction is found, the instance keeps the
                                        // faction it was spawned with.
                                        if (closestCity != null && closestCityFaction != null)
                                        {
                                            factionComponent.SetFaction(closestCityFaction.Faction);
                                        }
                                    }
                                    else
                                    {
                                        factionComponent.SetFaction(Spawns[i].Faction);
                                    }
                                }

                                if (Spawns[i].Effects.Count > 0)
                                {
                                    GameEffectComponent effects = instance.GetComponent<GameEffectComponent>();
                                    if (effects != null)
                                    {
                                        foreach (GameEffect effect in Spawns[i].Effects)
                                        {
                                            effects.ApplyGameEffect(effect);
                                        }
                                    }
                                }

                                // Registered before any SpawnDead call, so a spawn made dead is
                                // still tracked until the check sees it dead.
                                SoftReference<GameObject> instanceSoftRef = SoftReferenceService.Instance.GetSoftRef(instance);
                                spawnInstances.Add(instanceSoftRef);
                                spawned = true;
                                // Shared with the event so that other handlers, such as the
                                // reputation handler, can read the spawns.
                                eventComponent.Spawned.Add(instanceSoftRef);

                                if (Spawns[i].SpawnDead)
                                {
                                    DamageComponent damageComponent = instance.GetComponent<DamageComponent>();
                                    if (damageComponent != null)
                                    {
                                        damageComponent.SpawnDead();
                                    }
                                }

                                if (AttachMissionToSpawn && eventComponent != null && attachedTo == null)
                                {
                                    // Attach the mission to the first spawned object.
                                    attachedTo = instance;
                                }
                            }
                        }
                    }
                }
            }

            if (spawned)
            {
                // Only started when something spawned, so with no spawns AllSpawnsDiedEvent is
                // never sent.
                InvokeRepeating("EventHandlerUpdate", UpdateFrequency, UpdateFrequency);
            }
        }
    }

    private void EventHandlerUpdate()
    {
        // Attach the mission.
        if (attachedTo != null && eventComponent != null)
        {
            // Only the position follows; the rotation is left alone.
            eventComponent.transform.position = attachedTo.transform.position;
        }

        // Update all of the spawned objects and see if they're all dead.
        for (int i = spawnInstances.Count - 1; i >= 0; i--)
        {
            // Iterating backwards keeps the indices valid while RemoveAt drops entries.
            GameObject instance = spawnInstances[i].GetObject();
            if (instance != null)
            {
                DamageComponent damageComponent = instance.GetComponent<DamageComponent>();
                // An instance without a DamageComponent is never counted dead and stays until it
                // is destroyed.
                if (damageComponent != null && damageComponent.IsDead())
                {
                    // Remove the dead instance.
                    spawnInstances.RemoveAt(i);
                    if (instance == attachedTo)
                    {
                        // Stops the event from following a dead object; the event stays where it
                        // was last moved.
                        attachedTo = null;
                    }
                }
            }
            else
            {
                spawnInstances.RemoveAt(i);
            }
        }

        // If none of the spawned instances are still around, fire off that event.
        if (spawnInstances.Count == 0)
        {
            if (eventComponent != null)
            {
                // SendEvent acts only on the server, which is the only side that spawned and
                // started this check.
                eventComponent.SendEvent(AllSpawnsDiedEvent);
            }
            // Stopped so the event is sent once; a later activation is blocked anyway until
            // Recycle.
            CancelInvoke("EventHandlerUpdate");
        }
    }
}

/*
 * Builds a ring of asteroid belt sections around the world origin at BeltRadius and spins it at
 * RotationRate. Every quarter second it decides which sections should hold spawned asteroids and
 * which ships are inside the belt. The server takes a seed from the current date and sends the
 * seed, radius and yaw to clients, so each section's seeded generator produces the same layout on
 * every peer. Later updates carry only the yaw, which clients ease toward. Ships entering the band
 * get BeltEffects, a map-indicator modifier and a radar notice, and all three are undone on exit.
 * The radius must be set (directly, by LoadData or by the network read) before PostInit lays out
 * the sections.
 */
using Lidgren.Network;
using System.Collections.Generic;
using System;
using UnityEngine;

public class AsteroidBeltComponent : GameComponent
{
    /// <summary>
    /// Full radial thickness of the band. Half of it, 1200, is the distance the band reaches inside
    /// and outside BeltRadius.
    /// </summary>
    public const float AsteroidBeltWidth = 2400.0f;
    private const float CheckRelevancyFrequency = 0.25f;
    private const float InterpolateToServerRotationTime = 1.0f;

#pragma warning disable 649 // Variable never assigned

    public AsteroidBeltSectionComponent AsteroidBeltSectionPrefab;
    public float RotationRate;
    public List<GameEffect> BeltEffects;

#pragma warning restore 649 // Variable never assigned

    public float BeltRadius { get; private set; }

    List<AsteroidBeltSectionComponent> sections;
    /// <summary>
    /// Half-diagonal of a section's rectangle, which is the farthest any point of a section lies
    /// from its center. For a section length of 1000: sqrt(500² + 1200²) = 1300.
    /// </summary>
    float sectionMaxRadius;

    /// <summary>
    /// Degrees the client still has to turn to reach the last server yaw; Update uses it up.
    /// </summary>
    float lastServerRotationDelta;

    int numberGeneratorSeed;

    Dictionary<int, ShipComponent> shipsInBelt;
    /// <summary>
    /// Scratch map that CheckRelevancy reuses to find ships that have left the belt; it is emptied
    /// at the end of each pass.
    /// </summary>
    Dictionary<int, ShipComponent> tempShipsInBelt;

    protected override void Awake()
    {
        base.Awake();

        sections = new List<AsteroidBeltSectionComponent>();
        sectionMaxRadius = Mathf.Sqrt(Mathf.Pow(AsteroidBeltSectionPrefab.SectionLength * 0.5f, 2.0f) + Mathf.Pow(AsteroidBeltWidth * 0.5f, 2.0f));

        shipsInBelt = new Dictionary<int, ShipComponent>();
        tempShipsInBelt = new Dictionary<int, ShipComponent>();
    }

    public void SetBeltRadius(float radius)
    {
        BeltRadius = radius;
    }

    protected override void PostInit()
    {
        base.PostInit();

        if (NetworkService.Instance.IsServer)
        {
            // Set only on the server, and only the date part of the current time is used. Clients
            // receive the seed through ReadNetworkInitializationData.
            numberGeneratorSeed = (int)(DateTime.Now.Date.Ticks);
        }

        float beltCircumference = 2.0f * BeltRadius * Mathf.PI;
        // Truncates toward zero. With radius 10000 the circumference is about 62832, and a section
        // length of 1000 gives 62 sections. A circumference shorter than one section gives zero
        // sections.
        int matrixCount = (int)(beltCircumference / AsteroidBeltSectionPrefab.SectionLength);

        Vector3 nextPosition = new Vector3(BeltRadius, 0.0f, 0.0f);

        // The belt's yaw is saved and cleared so the sections are placed and parented in an
        // unrotated frame. Restoring the yaw afterwards turns the whole ring as one unit.
        float prevRotation = transform.rotation.eulerAngles.y;

        transform.rotation = Quaternion.identity;

        for (int i = 0; i < matrixCount; i++)
        {
            GameObject newMatrix = GameManager.Instance.InstantiateGameObject(AsteroidBeltSectionPrefab.gameObject, nextPosition, Quaternion.identity, true);

            if (newMatrix != null)
            {
                AsteroidBeltSectionComponent newSection = newMatrix.GetComponent<AsteroidBeltSectionComponent>();

                if (newSection != null)
                {
                    newSection.Owner = this;

                    // Each section's seed is the belt seed plus its index, so a given index gets
                    // the same layout on the server and on clients.
                    newSection.NumberGeneratorSeed = numberGeneratorSeed + i;

                    sections.Add(newSection);
                }

                // Parenting makes each section turn with the belt's rotation.
                newMatrix.transform.parent = this.transform;
            }

            // Steps 360/matrixCount degrees about Y; with 62 sections that is about 5.81° per
            // step.
            nextPosition = nextPosition.RotateY((360.0f / matrixCount) * Mathf.Deg2Rad);
        }

        transform.rotation = Quaternion.Euler(new Vector3(0.0f, prevRotation, 0.0f));

        // CheckRelevancy first runs after 0.25 s and then every 0.25 s.
        InvokeRepeating("CheckRelevancy", CheckRelevancyFrequency, CheckRelevancyFrequency);

        GameWorldService.Instance.OnAsteroidBeltSpawned(this);
    }

    public override void Recycle()
    {
        base.Recycle();

        foreach (AsteroidBeltSectionComponent section in sections)
        {
            GameManager.Instance.DestroyOrRecycleObject(section.gameObject);
        }

        sections.Clear();
    }

    void Update()
    {
        // Every peer spins the belt locally at RotationRate degrees per second; network updates
        // only correct drift.
        transform.rotation = Quaternion.Euler(new Vector3(0.0f, transform.rotation.eulerAngles.y + RotationRate * Time.deltaTime, 0.0f));

        if (!NetworkService.Instance.IsServer)
        {
            // Only a positive delta is applied. A negative delta, meaning the client is ahead, is
            // left alone until the next server update replaces it, so the server catches up.
            if (lastServerRotationDelta > 0.0f)
            {
                // Each frame applies deltaTime/1 s of what remains. For example, 10° left with a
                // 0.1 s frame applies 1°, then 0.9° on the next frame. The clamp stops the step
                // from passing the remaining delta on a long frame.
                float rotationToApply = Mathf.Clamp(lastServerRotationDelta * Time.deltaTime / InterpolateToServerRotationTime, 0.0f, lastServerRotationDelta);

                lastServerRotationDelta -= rotationToApply;

                transform.Rotate(0.0f, rotationToApply, 0.0f);
            }
        }
    }

    void CheckRelevancy()
    {
        float radarExtent = AsteroidBeltWidth * 0.5f;

        // The server activates every section seen by any active player, so the rich asteroids it
        // spawns cover all of them.
        if (NetworkService.Instance.IsServer)
        {
            // Server logic
            Dictionary<int, AsteroidBeltSectionComponent> pendingActiveSections = new Dictionary<int, AsteroidBeltSectionComponent>();

            foreach (Player player in PlayerService.Instance.GetActivePlayers())
            {
                if (player != null &&
                    player.Controlled != null)
                {
                    float radarRange = player.Controlled.RadarRange.CurrentValue;
                    Vector3 playerPosition = player.Controlled.transform.position;

                    // Distance from the origin. The test below asks whether the radar circle
                    // overlaps the ring band. With radius 10000 and radar 500, distances between
                    // 8300 and 11700 pass.
                    float playerDistanceFromZeroPlane = playerPosition.magnitude;

                    // Is player in range of belt?
                    if ((playerDistanceFromZeroPlane + radarRange > (BeltRadius - radarExtent)) &&
                        (playerDistanceFromZeroPlane - radarRange < (BeltRadius + radarExtent)))
                    {
                        foreach (AsteroidBeltSectionComponent section in sections)
                        {
                            // A section counts when its center is within its half-diagonal plus
                            // the radar range of the player.
                            if ((playerPosition - section.transform.position).magnitude < sectionMaxRadius + radarRange)
                            {
                                // Indexer assignment, so a section seen by several players is
                                // stored only once.
                                pendingActiveSections[section.GetInstanceID()] = section;
                            }
                        }
                    }
                }
            }

            // Enable all sections in range
            foreach (AsteroidBeltSectionComponent section in sections)
            {
                int instanceID = section.GetInstanceID();

                // Only sections whose state changes are toggled, so active sections are not
                // respawned.
                if (section.SectionActive &&
                    !pendingActiveSections.ContainsKey(instanceID))
                {
                    section.SetSectionActive(false);
                }
                else if (!section.SectionActive &&
                            pendingActiveSections.ContainsKey(instanceID))
                {
                    section.SetSectionActive(true);
                }
            }
        }
        else
        {
            // Client logic
            if (PlayerService.Instance.LocalPlayer != null &&
                PlayerService.Instance.LocalPlayer.Controlled != null)
            {
                // A client considers only its local player, so its active set can differ from the
                // server's.
                float radarRange = PlayerService.Instance.LocalPlayer.Controlled.RadarRange.CurrentValue;
                Vector3 playerPosition = PlayerService.Instance.LocalPlayer.Controlled.transform.position;

                float playerDistanceFromZeroPlane = playerPosition.magnitude;

                // Is player in range of belt?
                if ((playerDistanceFromZeroPlane + radarRange > (BeltRadius - radarExtent)) &&
                    (playerDistanceFromZeroPlane - radarRange < (BeltRadius + radarExtent)))
                {
                    foreach (AsteroidBeltSectionComponent section in sections)
                    {
                        if ((playerPosition - section.transform.position).magnitude < sectionMaxRadius + radarRange)
                        {
                            // Section in range, activate
                            if (!section.SectionActive)
                            {
                                section.SetSectionActive(true);
                            }
                        }
                        // Player can't see it, don't render
                        else if (section.SectionActive)
                        {
                            section.SetSectionActive(false);
                        }
                    }
                }
                else
                {
                    // Far away from belt, disable all sections
                    foreach (AsteroidBeltSectionComponent section in sections)
                    {
                        if (section.SectionActive)
                        {
                            section.SetSectionActive(false);
                        }
                    }
                }
            }
        }

        // Place all ships currently tracked in the temp array
        foreach (KeyValuePair<int, ShipComponent> container in shipsInBelt)
        {
            // Every tracked ship is copied here. The loop below removes ships that are still
            // inside, so those left over get OnExitBelt. This includes tracked ships that GetShips
            // no longer returns.
            tempShipsInBelt.Add(container.Key, container.Value);
        }

        // Check ship overlap
        foreach (ShipComponent ship in GameWorldService.Instance.GetShips())
        {
            if (ship != null)
            {
                // Ships are tested against the strict band, with no radar padding.
                float shipDistanceFromZeroPlane = ship.transform.position.magnitude;

                // Ship within belt?
                if ((shipDistanceFromZeroPlane > (BeltRadius - radarExtent)) &&
                    (shipDistanceFromZeroPlane < (BeltRadius + radarExtent)))
                {
                    int shipInstanceID = ship.GetInstanceID();

                    // Is this ship new to the belt?
                    if (!shipsInBelt.ContainsKey(shipInstanceID))
                    {
                        // Store
                        shipsInBelt.Add(shipInstanceID, ship);

                        // Give effects
                        OnEnterBelt(ship);
                    }
                    else
                    {
                        // Keep them in belt
                        tempShipsInBelt.Remove(shipInstanceID);
                    }
                }
            }
        }

        // Remove effects from any ship left in the temp array
        foreach (ShipComponent ship in tempShipsInBelt.Values)
        {
            // Remove effects
            OnExitBelt(ship);

            // Remove from collection
            shipsInBelt.Remove(ship.GetInstanceID());
        }

        // Must be emptied, or the next pass's Add on an existing key would throw.
        tempShipsInBelt.Clear();
    }

    void OnEnterBelt(ShipComponent ship)
    {
        if (ship != null)
        {
            GameEffectComponent gameEffectComp = ship.GetComponent<GameEffectComponent>();

            if (gameEffectComp != null)
            {
                foreach (GameEffect effect in BeltEffects)
                {
                    gameEffectComp.ApplyGameEffect(effect);
                }
            }

            MapComponent mapComponent = ship.GetComponent<MapComponent>();

            if (mapComponent != null &&
                mapComponent.DisabledInAsteroidBelts)
            {
                // Adds a true modifier that OnExitBelt removes, so each entry is paired with one
                // exit.
                mapComponent.IndicatorDisabled.AddModifier(true);
            }

            RadarComponent radar = ship.GetComponent<RadarComponent>();

            if (radar != null)
            {
                radar.OnEnterAsteroidBelt();
            }
        }
    }

    void OnExitBelt(ShipComponent ship)
    {
        if (ship != null)
        {
            GameEffectComponent gameEffectComp = ship.GetComponent<GameEffectComponent>();

            if (gameEffectComp != null)
            {
                foreach (GameEffect effect in BeltEffects)
                {
                    // Removes, by type, each effect that was applied on entry.
                    gameEffectComp.RemoveEffectsByType(effect);
                }
            }

            MapComponent mapComponent = ship.GetComponent<MapComponent>();

            if (mapComponent != null &&
                mapComponent.DisabledInAsteroidBelts)
            {
                mapComponent.IndicatorDisabled.RemoveModifier(true);
            }

            RadarComponent radar = ship.GetComponent<RadarComponent>();

            if (radar != null)
            {
                radar.OnExitAsteroidBelt();
            }
        }
    }

    public override void WriteNetworkInitializationData(NetOutgoingMessage msg)
    {
        // Write order (seed, radius, yaw) must match the read order in
        // ReadNetworkInitializationData.
        msg.Write(numberGeneratorSeed);
        msg.Write(BeltRadius);
        msg.Write(transform.rotation.eulerAngles.y);
    }

    public override void ReadNetworkInitializationData(NetIncomingMessage msg)
    {
        numberGeneratorSeed = msg.ReadInt32();
        SetBeltRadius(msg.ReadFloat());
        transform.rotation = Quaternion.Euler(0.0f, msg.ReadFloat(), 0.0f);
    }

    public override void WriteNetworkUpdateData(NetOutgoingMessage msg)
    {
        // Only the yaw is sent after initialization; the seed and radius do not change.
        msg.Write(transform.rotation.eulerAngles.y);
    }

    public override void ReadNetworkUpdateData(NetIncomingMessage msg)
    {
        float newY = msg.ReadFloat();

        // eulerAngles.y lies in [0, 360), so a yaw that crosses 0/360 needs the wrap cases below.
        float rot = transform.rotation.eulerAngles.y;

        // Interp to correct rotation, slightly behind
        if (newY < rot &&
            rot > 350.0f &&
            newY < 10.0f)
        {
            // The server has wrapped past 360 before the client. For example, rot 355 and newY 3
            // give 3 - (-5) = 8.
            lastServerRotationDelta = newY - (rot - 360.0f);
        }
        else if (newY > rot &&
            newY > 350.0f &&
            rot < 10.0f)
        {
            // The local yaw has wrapped past 0 ahead of the server's, so the delta is small and
            // negative, and the client waits.
            lastServerRotationDelta = (newY - 360.0f) - rot;
        }
        else
        {
            // Plain case: rot 100 and newY 102 give 2. A negative result means the client is
            // ahead, and Update ignores it.
            lastServerRotationDelta = newY - rot;
        }
    }

    public override void SaveData()
    {
        if (SaveComponentData == null)
        {
            SaveComponentData = new SaveComponentData_AsteroidBelt();
        }

        SaveComponentData_AsteroidBelt saveData = SaveComponentData as SaveComponentData_AsteroidBelt;

        // Only the radius is saved; PostInit regenerates the seed and the sections.
        saveData.Radius = BeltRadius;
    }

    public override void LoadData()
    {
        SaveComponentData_AsteroidBelt saveData = SaveComponentData as SaveComponentData_AsteroidBelt;

        // Missing save data, or save data of another type, leaves the radius unchanged.
        if (saveData != null)
        {
            SetBeltRadius(saveData.Radius);
        }
    }
}

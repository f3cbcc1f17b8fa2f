/*
 * Tracks which faction an object belongs to and turns player damage against it into reputation
 * events with that faction's city. PostInit sizes an anger threshold from the DamageComponent and
 * subscribes to its player-damage and player-kill events. Each hit adds to a per-player running
 * total and to a per-player tally; when the tally passes the threshold it fires AttackShip and
 * resets. A kill fires LoseShip if that player's running total reached the threshold. The faction
 * name and an optional instigator are sent to clients at network initialization, only the faction
 * name is saved, and Recycle clears everything for reuse.
 */
using UnityEngine;
using Lidgren.Network;
using System.Collections.Generic;

public class FactionComponent : GameComponent
{
    public const float AngerMinDamageThreshold = 50f;
    /// <summary>
    /// Fraction of the combined MaxHull and MaxShields used to size the anger threshold.
    /// </summary>
    public const float AngerTotalDamageThreshold = 0.3f;

    public string Faction { get; private set; }
    public int FactionID { get; private set; }

    SoftReference<GameObject> instigator;
    /// <summary>
    /// Set in PostInit and left at 0 when there is no DamageComponent, in which case the damage
    /// handlers are never subscribed.
    /// </summary>
    float angerDamageThreshold;
    /// <summary>
    /// Both dictionaries are keyed by the attacking player's FactionID, not by the Player object.
    /// </summary>
    Dictionary<int, float> playerTotalDamageReceived;
    Dictionary<int, float> playerDamageThresholdTracker;

    protected override void Awake()
    {
        base.Awake();

        playerTotalDamageReceived = new Dictionary<int, float>();
        playerDamageThresholdTracker = new Dictionary<int, float>();
    }

    protected override void PostInit()
    {
        base.PostInit();

        DamageComponent dmgComp = GetComponent<DamageComponent>();
        if (dmgComp != null)
        {
            // The smaller of 50 and 30% of hull plus shields. For example, hull 100 and shields 50
            // give 150 * 0.3 = 45, while hull 1000 and shields 500 give 50.
            angerDamageThreshold = Mathf.Min(AngerMinDamageThreshold, (dmgComp.MaxHull + dmgComp.MaxShields) * AngerTotalDamageThreshold);
            dmgComp.OnDamagedByPlayer += new DamageComponent.DamagedByPlayer(OnDamagedByPlayer);
            dmgComp.OnKilledByPlayer += new DamageComponent.KilledByPlayer(OnKilledByPlayer);
        }
    }

    public override void Recycle()
    {
        base.Recycle();

        // Passing null also resets FactionID to 0.
        SetFaction(null);
        instigator.Clear();
        playerTotalDamageReceived.Clear();
        playerDamageThresholdTracker.Clear();
    }

    public void SetInstigator(GameObject inst)
    {
        if (inst != null)
        {
            // A null argument is ignored, so the previous instigator stays in place.
            instigator = SoftReferenceService.Instance.GetSoftRef(inst);
        }
    }

    public GameObject GetInstigator()
    {
        return instigator.GetObject();
    }

    public void SetFaction(string newFaction)
    {
        Faction = newFaction;
        if (Faction != null)
        {
            // The ID is the hash of the name, and the city lookups in the damage and kill handlers
            // use it.
            FactionID = Faction.GetHashCode();
        }
        else
        {
            FactionID = 0;
        }
    }

    void OnDamagedByPlayer(Player player, float damageDone)
    {
        // Damage is recorded only while a city is registered for this faction's ID; otherwise the
        // hit leaves no trace.
        SSManagerComponent city = CityService.Instance.GetCityByFactionID(FactionID);
        if (city != null)
        {
            if (!playerTotalDamageReceived.ContainsKey(player.FactionID))
            {
                playerTotalDamageReceived.Add(player.FactionID, damageDone);
            }
            else
            {
                playerTotalDamageReceived[player.FactionID] += damageDone;
            }

            if (!playerDamageThresholdTracker.ContainsKey(player.FactionID))
            {
                playerDamageThresholdTracker.Add(player.FactionID, damageDone);
            }
            else
            {
                playerDamageThresholdTracker[player.FactionID] += damageDone;
            }

            // The comparison is strictly greater. With a threshold of 45, hits of 30 and 20 reach
            // 50 and fire one AttackShip event. The tally then returns to 0 and the 5 over is
            // dropped, so the next event needs another 46.
            if (playerDamageThresholdTracker[player.FactionID] > angerDamageThreshold)
            {
                playerDamageThresholdTracker[player.FactionID] = 0;
                CityPlayerRelationship relation = city.GetPlayerRelationship(player);
                if (relation != null)
                {
                    relation.OnReputationEvent(ECityRelationshipCategory.AttackShip);
                }
            }
        }
    }

    void OnKilledByPlayer(Player player)
    {
        SSManagerComponent city = CityService.Instance.GetCityByFactionID(FactionID);
        if (city != null)
        {
            // Uses the lifetime total rather than the resetting tally, and uses >=. A total of
            // exactly 45 against a threshold of 45 therefore counts.
            if (playerTotalDamageReceived.ContainsKey(player.FactionID) && playerTotalDamageReceived[player.FactionID] >= angerDamageThreshold)
            {
                CityPlayerRelationship relation = city.GetPlayerRelationship(player);
                if (relation != null)
                {
                    relation.OnReputationEvent(ECityRelationshipCategory.LoseShip);
                }
            }
        }
    }

    public override void WriteNetworkInitializationData(NetOutgoingMessage msg)
    {
        if (msg != null)
        {
            // Field order is the faction string, a presence flag, then the network ID.
            // ReadNetworkInitializationData reads them in the same order, so both methods must
            // change together.
            msg.Write(Faction);

            // The flag stays false when the instigator is gone or has no NetworkComponent, and
            // then no ID follows.
            bool hasInstigator = false;
            GameObject obj = instigator.GetObject();
            if (obj != null)
            {
                NetworkComponent networkComp = obj.GetComponent<NetworkComponent>();
                if (networkComp != null)
                {
                    hasInstigator = true;
                    msg.Write(true);
                    msg.Write(networkComp.NetworkID);
                }
            }

            if (!hasInstigator)
            {
                msg.Write(false);
            }
        }
    }

    public override void ReadNetworkInitializationData(NetIncomingMessage msg)
    {
        if (msg != null)
        {
            SetFaction(msg.ReadString());
            bool hasInstigator = msg.ReadBoolean();
            if (hasInstigator)
            {
                uint instigatorID = msg.ReadUInt32();

                // The instigator is restored only if the receiver already knows that network
                // object; otherwise it stays unset.
                NetworkComponent netObj = NetworkService.Instance.GetNetworkObject(instigatorID);
                if (netObj != null)
                {
                    SetInstigator(netObj.gameObject);
                }
            }
        }
    }

    public override void SaveData()
    {
        // The save record is created on first save and reused afterwards.
        if (SaveComponentData == null)
        {
            SaveComponentData = new SaveComponentData_Faction();
        }

        SaveComponentData_Faction saveData = SaveComponentData as SaveComponentData_Faction;
        // Only the faction name is persisted; the instigator and damage tallies are not.
        saveData.Faction = Faction;
    }
    public override void LoadData()
    {
        SaveComponentData_Faction saveData = SaveComponentData as SaveComponentData_Faction;
        // Save data of any other type is ignored, and the faction is left unchanged.
        if (saveData != null)
        {
            SetFaction(saveData.Faction);
        }
    }
}

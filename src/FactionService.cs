/*
 * Keeps symmetric numeric relationships between faction IDs and maps them to Hostile, Neutral or
 * Friendly. Init builds a lookup of hashed names from HostileFactions; those IDs count as hostile
 * to every other faction, whatever values are stored. SetRelationship writes the clamped value in
 * both directions. GetRelationship and GetRelationshipValue apply the same-ID and hostile-list
 * rules before reading the stored value.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FactionService : GameService
{
    /// <summary>
    /// Stored values at or below -50 read as Hostile and at or above 50 as Friendly; e.g. 30 is
    /// Neutral and -50 is Hostile.
    /// </summary>
    public const float HostileThreshold = -50.0f;
    public const float FriendlyThreshold = 50.0f;

    /// <summary>
    /// Nested map from one faction ID to the other's ID to a value in RelationshipRange;
    /// SetRelationship keeps both directions equal.
    /// </summary>
    private Dictionary<int, Dictionary<int, float>> factionRelationships;
    private List<int> hostileFactionLookup;

    public readonly FloatRange RelationshipRange = new FloatRange(-100.0f, 100.0f);
    public List<string> HostileFactions;

    public static FactionService Instance
    {
        get;
        private set;
    }

    protected override void Init()
    {
        base.Init();

        if (Instance != null)
            LogService.LogMessage(ELogChannel.Error, "Should never have multiple instances of type: " + this);

        Instance = this;
        factionRelationships = new Dictionary<int, Dictionary<int, float>>();
        hostileFactionLookup = new List<int>();

        foreach (string faction in HostileFactions)
        {
            if (!string.IsNullOrEmpty(faction))
                hostileFactionLookup.Add(faction.GetHashCode());
        }
    }

    public EFactionRelationship GetRelationship(int faction1ID, int faction2ID)
    {
        // The same-ID check comes first, so a faction on the hostile list is still Friendly with
        // itself.
        if (faction1ID == faction2ID)
            return EFactionRelationship.Friendly;

        if (hostileFactionLookup.Contains(faction1ID) || hostileFactionLookup.Contains(faction2ID))
            return EFactionRelationship.Hostile;

        if (factionRelationships.ContainsKey(faction1ID) && factionRelationships[faction1ID].ContainsKey(faction2ID))
        {
            float relationship = factionRelationships[faction1ID][faction2ID];

            if (relationship <= HostileThreshold)
                return EFactionRelationship.Hostile;
            else if (relationship >= FriendlyThreshold)
                return EFactionRelationship.Friendly;
            else
                return EFactionRelationship.Neutral;
        }

        // Pairs that were never set are Neutral.
        return EFactionRelationship.Neutral;
    }

    public float GetRelationshipValue(int faction1ID, int faction2ID)
    {
        // Mirrors GetRelationship: 100 for the same faction, -100 when either is on the hostile
        // list, the stored value otherwise, and 0 for unknown pairs.
        if (faction1ID == faction2ID)
            return RelationshipRange.Maximum;

        if (hostileFactionLookup.Contains(faction1ID) || hostileFactionLookup.Contains(faction2ID))
            return RelationshipRange.Minimum;

        if (factionRelationships.ContainsKey(faction1ID) && factionRelationships[faction1ID].ContainsKey(faction2ID))
            return factionRelationships[faction1ID][faction2ID];

        return 0.0f;
    }

    public void SetRelationship(int faction1ID, int faction2ID, float value)
    {
        if (!factionRelationships.ContainsKey(faction1ID))
            factionRelationships.Add(faction1ID, new Dictionary<int, float>());

        if (!factionRelationships[faction1ID].ContainsKey(faction2ID))
            factionRelationships[faction1ID].Add(faction2ID, 0.0f);

        // Clamped to -100..100; e.g. 150 is stored as 100 in both directions.
        factionRelationships[faction1ID][faction2ID] = Mathf.Clamp(value, RelationshipRange.Minimum, RelationshipRange.Maximum);

        if (!factionRelationships.ContainsKey(faction2ID))
            factionRelationships.Add(faction2ID, new Dictionary<int, float>());

        if (!factionRelationships[faction2ID].ContainsKey(faction1ID))
            factionRelationships[faction2ID].Add(faction1ID, 0.0f);

        factionRelationships[faction2ID][faction1ID] = Mathf.Clamp(value, RelationshipRange.Minimum, RelationshipRange.Maximum);
    }
}

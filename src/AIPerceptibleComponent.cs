/*
 * Tracks how an object appears to AIs. A static table turns each threat rating into a multiplier,
 * and a ticket count limits how many AI controllers can reserve the object at once. PostInit fills
 * the tickets from NumberOfAITickets and hooks the DamageComponent's death event, so death makes
 * the object imperceptible. TakeTicket and ReturnTicket move tickets per AI instance ID. Recycle
 * restores the starting perceptibility and ticket count so the object can be reused.
 */
using Lidgren.Network;
using System.Collections.Generic;
using System;
using UnityEngine;

public class AIPerceptibleComponent : GameComponent
{
    public enum EThreatRating
    {
        NoThreat,
        LowThreat,
        MediumThreat,
        HighThreat
    }

    /// <summary>
    /// Sized by the number of enum members and indexed by each member's int value. The static
    /// constructor fills it with values that double at each step, from 0.5 for NoThreat to 4.0 for
    /// HighThreat.
    /// </summary>
    private static float[] threatRatings = new float[Enum.GetValues(typeof(EThreatRating)).Length];

    static AIPerceptibleComponent()
    {
        threatRatings[(int)EThreatRating.NoThreat] = 0.5f;
        threatRatings[(int)EThreatRating.LowThreat] = 1.0f;
        threatRatings[(int)EThreatRating.MediumThreat] = 2.0f;
        threatRatings[(int)EThreatRating.HighThreat] = 4.0f;
    }

    [Tooltip("The threat this object should generate for AIs.")]
    public EThreatRating ThreatRating;

    [Tooltip("True if the game object is currently perceptible to AIs.")]
    public bool IsPerceptible = true;

    [Tooltip("The number of AIs that can target the object at any time.")]
    public int NumberOfAITickets;

    public int CurrentAITickets
    {
        get; private set;
    }

    /// <summary>
    /// Captured in PostInit because OnDeath forces IsPerceptible to false; Recycle puts the
    /// captured value back.
    /// </summary>
    bool startingIsPerceptible;

    /// <summary>
    /// Keyed by the AI's instance ID, so each AI can hold at most one ticket on this object.
    /// </summary>
    Dictionary<int, SoftReference<AIControllerComponent>> reservedTicketAIs;

    public static float GetThreatModifier(EThreatRating rating)
    {
        return threatRatings[(int)rating];
    }

    protected override void Awake()
    {
        base.Awake();

        reservedTicketAIs = new Dictionary<int, SoftReference<AIControllerComponent>>();
    }

    protected override void PostInit()
    {
        base.PostInit();

        CurrentAITickets = NumberOfAITickets;

        if (CurrentAITickets <= 0)
        {
            LogService.LogMessage(ELogChannel.Error, "Object has no AI tickets " + this.name);
        }

        startingIsPerceptible = IsPerceptible;

        DamageComponent damage = GetComponent<DamageComponent>();

        if (damage != null)
        {
            damage.OnDeath += OnDeath;

            // An object that is already dead at PostInit would never raise OnDeath, so the handler
            // is called directly.
            if (damage.IsDead())
            {
                OnDeath(damage, true);
            }
        }
    }

    public override void Recycle()
    {
        base.Recycle();

        IsPerceptible = startingIsPerceptible;

        reservedTicketAIs.Clear();

        CurrentAITickets = NumberOfAITickets;
    }

    void OnDeath(DamageComponent damageComponent, bool spawnedDead)
    {
        IsPerceptible = false;
    }

    public bool TakeTicket(AIControllerComponent ai)
    {
        if (ai != null &&
            CurrentAITickets > 0)
        {
            int aiInstanceID = ai.GetInstanceID();

            // A repeat request from an AI that already holds a ticket returns false and uses
            // nothing. With 2 tickets: A takes one (1 left), A asks again and gets false, B takes
            // one (0 left), and C gets false.
            if (!reservedTicketAIs.ContainsKey(aiInstanceID))
            {
                CurrentAITickets--;

                reservedTicketAIs.Add(aiInstanceID, SoftReferenceService.Instance.GetSoftRef<AIControllerComponent>(ai));

                return true;
            }
        }

        return false;
    }

    public void ReturnTicket(AIControllerComponent ai)
    {
        if (ai != null)
        {
            int aiInstanceID = ai.GetInstanceID();

            // Only AIs that hold a ticket can give one back, so returns never push
            // CurrentAITickets above the count that was taken.
            if (reservedTicketAIs.ContainsKey(aiInstanceID))
            {
                CurrentAITickets++;

                reservedTicketAIs.Remove(aiInstanceID);
            }
        }
    }
}

/*
 * Tracks whether an object's map indicator should be shown. The indicator is active while the
 * object is relevant and alive. It can optionally hide while the local player's ship is within its
 * relevancy range, which is checked twice a second, and IndicatorDisabled can hide it on top of
 * that. Death, known from the damage component or from network initialization data, turns it off
 * until the object is recycled.
 */
using UnityEngine;
using Lidgren.Network;

public class MapComponent : GameComponent
{
    private const float UpdateFrequency = 0.5f;

    [Tooltip("The indicator to show on the map by default.")]
    public GameObject DefaultIndicator;

    public bool DeactivateInPlayerRelevancyRange;

    public bool DisabledInNebulae;
    public bool DisabledInAsteroidBelts;

    [HideInInspector]
    public DynamicBool IndicatorDisabled;
    [HideInInspector]
    public bool IndicatorChanged;

    protected bool isActive;
    protected bool isDead;

    protected override void PostInit()
    {
        base.PostInit();

        // Alive objects without a relevancy component start active.
        isActive = !isDead;

        RelevancyComponent relevancy = GetComponent<RelevancyComponent>();
        if (relevancy != null)
        {
            if (!isDead)
            {
                isActive = relevancy.IsRelevant;
            }
            relevancy.OnRelevancyChanged += OnRelevancyChanged;
        }

        DamageComponent damageComponent = GetComponent<DamageComponent>();
        if (damageComponent != null)
        {
            damageComponent.OnDeath += OnDeath;
            if (damageComponent.IsDead())
            {
                // An object already dead when set up is handled the same as one that dies later.
                OnDeath(damageComponent, true);
            }
        }
    }

    public override void Recycle()
    {
        base.Recycle();

        isDead = false;

        CancelInvoke("CheckLocalPlayerRange");
    }

    protected virtual void OnDeath(DamageComponent damageComponent, bool spawnedDead)
    {
        isDead = true;
        isActive = false;

        CancelInvoke("CheckLocalPlayerRange");
    }

    public bool IsActive()
    {
        return (isActive && !IndicatorDisabled.CurrentValue);
    }

    public virtual GameObject GetMapIndicator()
    {
        return DefaultIndicator;
    }

    private void OnRelevancyChanged(bool relevant)
    {
        if (!isDead)
        {
            isActive = relevant;
            // The range check runs only while relevant, one at a time.
            CancelInvoke("CheckLocalPlayerRange");

            if (isActive && DeactivateInPlayerRelevancyRange)
            {
                InvokeRepeating("CheckLocalPlayerRange", UpdateFrequency, UpdateFrequency);
            }
        }
    }

    private void CheckLocalPlayerRange()
    {
        if (PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null)
        {
            float relevancyRange = PlayerService.Instance.LocalPlayer.GetRelevancyRange();

            // Compares squared distances to avoid a square root; with a range of 100 and a
            // distance of 80, 6400 is below 10000, so the indicator hides.
            if ((PlayerService.Instance.LocalPlayer.Controlled.transform.position - transform.position).sqrMagnitude < (relevancyRange * relevancyRange))
            {
                isActive = false;
            }
            else
            {
                isActive = true;
            }
        }
    }

    public override void WriteNetworkInitializationData(NetOutgoingMessage msg)
    {
        base.WriteNetworkInitializationData(msg);

        // Sent so clients know about an object that died before they joined;
        // ReadNetworkInitializationData must read it at the same position.
        msg.Write(isDead);
    }

    public override void ReadNetworkInitializationData(NetIncomingMessage msg)
    {
        base.ReadNetworkInitializationData(msg);

        isDead = msg.ReadBoolean();
    }
}

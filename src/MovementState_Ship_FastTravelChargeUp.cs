/*
 * Charge-up phase before fast travel. The ship brakes and turns toward its target while energy and
 * shields drain to zero over the charge-up time. Regeneration is blocked by modifiers that
 * charge-down removes. After the charge-up time the authoritative side pushes the cruise state.
 */
using UnityEngine;
using Lidgren.Network;

public class MovementState_Ship_FastTravelChargeUp : MovementState_Ship
{
    private DamageComponent cachedDamageComponent;
    private SpecialActionComponent cachedActionComponent;

    public override void Init()
    {
        base.Init();

        if (ShipComponent != null)
        {
            cachedDamageComponent = ShipComponent.GetComponent<DamageComponent>();
            cachedActionComponent = ShipComponent.GetComponent<SpecialActionComponent>();
        }
    }

    public override void OnPushed()
    {
        base.OnPushed();

        if (ShipComponent != null)
        {
            if (ShipComponent.StartFastTravelSound != null)
            {
                ShipComponent.StartFastTravelSound.StartAudio();
            }

            if (ShipComponent.StartFastTravelEffect != null)
            {
                // Emission is switched on while pushed, and OnPopped switches it off and fades the
                // start sound whichever state follows.
                ShipComponent.StartFastTravelEffect.SetEmissionEnabled(true, true);
            }

            if (cachedDamageComponent != null)
            {
                cachedDamageComponent.ShieldRegenDisabled.AddModifier(true);
            }

            if (cachedActionComponent != null)
            {
                cachedActionComponent.EnergyRegenDisabled.AddModifier(true);
            }
        }
    }

    public override void OnPopped()
    {
        base.OnPopped();

        if (ShipComponent != null)
        {
            if (ShipComponent.StartFastTravelEffect != null)
            {
                ShipComponent.StartFastTravelEffect.SetEmissionEnabled(false);
            }

            if (ShipComponent.StartFastTravelSound != null)
            {
                ShipComponent.StartFastTravelSound.FadeOut();
            }
        }
    }

    public override void OnFixedUpdate()
    {
        if (ShipComponent != null)
        {
            // Braking with the normal tuning lets the ship slow down before the cruise.
            ShipComponent.SlowMovement(ShipComponent.MovementData, 1);

            float deltaYaw;
            float deltaPitch;

            if (!ShipComponent.DesiredPositionReached)
            {
                ShipComponent.TurnToFace(ShipComponent.MovementData, ShipComponent.GetDesiredPosition() - ShipComponent.transform.position, out deltaYaw, out deltaPitch);
            }

            if (cachedActionComponent != null)
            {
                // Drain is max ÷ 6 s per second: with MaxShields 120 that is 20/s, or 0.4 per 0.02
                // s step, reaching zero when the cruise begins.
                cachedActionComponent.ModifyEnergy((-cachedActionComponent.MaxEnergy / ShipComponent.FastTravelMovementData.FastTravelChargeUpTime)
                    * Time.fixedDeltaTime);
            }

            if (cachedDamageComponent != null)
            {
                cachedDamageComponent.ModifyShields((-cachedDamageComponent.MaxShields / ShipComponent.FastTravelMovementData.FastTravelChargeUpTime)
                    * Time.fixedDeltaTime);
            }

            // Time.time minus PushedTimestamp must exceed 6 s; only the authoritative side pushes
            // the cruise, so a client waits for the server.
            if (ShipComponent.IsAuthoritative()
                && Time.time - PushedTimestamp > ShipComponent.FastTravelMovementData.FastTravelChargeUpTime)
            {
                ShipComponent.PushState(typeof(MovementState_Ship_FastTravel));
            }
        }
    }
}

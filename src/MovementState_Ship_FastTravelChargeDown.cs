/*
 * Winds fast travel down. It fades the cruise audio, re-enables shield and energy regeneration and
 * brakes from fast-travel speed. After a full cruise it also refills energy and shields. After the
 * charge-down time the authoritative side returns to the normal state.
 */
using UnityEngine;
using Lidgren.Network;

public class MovementState_Ship_FastTravelChargeDown : MovementState_Ship
{
    /// <summary>
    /// Fraction of max energy and max shields returned over the charge-down time, applied only when
    /// the previous state was the cruise.
    /// </summary>
    public float EnergyAndShieldRestorePercent;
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
                ShipComponent.StartFastTravelSound.FadeOut();
            }

            if (ShipComponent.FastTravelEngineSound != null)
            {
                ShipComponent.FastTravelEngineSound.FadeOut();
            }

            if (ShipComponent.FastTravelTrailEffect != null)
            {
                ShipComponent.FastTravelTrailEffect.SetEmissionEnabled(false);
            }

            if (ShipComponent.StartFastTravelEffect != null)
            {
                ShipComponent.StartFastTravelEffect.SetEmissionEnabled(false);
            }

            // Stop sound and effect play only after a real cruise; stopping during charge-up skips
            // them.
            if (ShipComponent.PreviousState != null && ShipComponent.PreviousState.GetType() == typeof(MovementState_Ship_FastTravel))
            {
                if (ShipComponent.StopFastTravelSound != null)
                {
                    ShipComponent.StopFastTravelSound.StartAudio();
                }

                if (ShipComponent.StopFastTravelEffect != null)
                {
                    ShipComponent.StopFastTravelEffect.SetEmissionEnabled(true);
                }
            }

            // Removes the regen-disabled modifiers that charge-up added, both after a full cruise
            // and after a stop during charge-up.
            if (cachedDamageComponent != null)
            {
                cachedDamageComponent.ShieldRegenDisabled.RemoveModifier(true);
            }

            if (cachedActionComponent != null)
            {
                cachedActionComponent.EnergyRegenDisabled.RemoveModifier(true);
            }
        }
    }

    public override void OnFixedUpdate()
    {
        if (ShipComponent != null && ShipComponent.rigidbody != null)
        {
            // Braking runs only while speed is above the normal MaxSpeed. The factor is MaxSpeed ÷
            // Deceleration ÷ ChargeDownTime from the fast-travel data, e.g. 300 ÷ 50 ÷ 2 = 3; zero
            // deceleration falls back to 1.
            if (ShipComponent.rigidbody.velocity.magnitude > Component.MovementData.MaxSpeed.CurrentValue)
            {
                if (ShipComponent.FastTravelMovementData.Deceleration.CurrentValue > 0)
                {
                    ShipComponent.SlowMovement(
                        ShipComponent.FastTravelMovementData,
                        ShipComponent.FastTravelMovementData.MaxSpeed.CurrentValue
                            / ShipComponent.FastTravelMovementData.Deceleration.CurrentValue
                            / ShipComponent.FastTravelMovementData.FastTravelChargeDownTime
                        );
                }
                else
                {
                    ShipComponent.SlowMovement(ShipComponent.FastTravelMovementData, 1);
                }
            }

            float deltaYaw;
            float deltaPitch;

            if (!ShipComponent.DesiredPositionReached)
            {
                ShipComponent.TurnToFace(ShipComponent.MovementData, ShipComponent.GetDesiredPosition() - ShipComponent.transform.position, out deltaYaw, out deltaPitch);
            }

            if (ShipComponent.PreviousState != null && ShipComponent.PreviousState.GetType() == typeof(MovementState_Ship_FastTravel))
            {
                if (cachedActionComponent != null)
                {
                    // Rate is max ÷ charge-down time per second, scaled by the percent. With
                    // MaxEnergy 100 and percent 0.5, each 0.02 s step adds 0.5, so 2 s adds 50.
                    cachedActionComponent.ModifyEnergy((cachedActionComponent.MaxEnergy / ShipComponent.FastTravelMovementData.FastTravelChargeDownTime)
                        * Time.fixedDeltaTime * EnergyAndShieldRestorePercent);
                }
                if (cachedDamageComponent != null)
                {
                    cachedDamageComponent.ModifyShields((cachedDamageComponent.MaxShields / ShipComponent.FastTravelMovementData.FastTravelChargeDownTime)
                        * Time.fixedDeltaTime * EnergyAndShieldRestorePercent);
                }
            }

            // Only the authoritative side leaves the state; others wait for the network to report
            // the change.
            if (ShipComponent.IsAuthoritative()
                && Time.time - PushedTimestamp > ShipComponent.FastTravelMovementData.FastTravelChargeDownTime)
            {
                ShipComponent.PushState(typeof(MovementState_Ship_Normal));
            }
        }
    }
}

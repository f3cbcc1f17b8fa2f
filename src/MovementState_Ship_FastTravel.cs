/*
 * Cruise phase of fast travel. It runs at full throttle with the fast-travel tuning, turns and
 * banks toward the target, and the authoritative side stops when the target is reached.
 */
using UnityEngine;
using Lidgren.Network;

public class MovementState_Ship_FastTravel : MovementState_Ship
{
    private DamageComponent cachedDamageComponent;

    public override void Init()
    {
        base.Init();

        if (Component != null)
        {
            cachedDamageComponent = Component.GetComponent<DamageComponent>();
        }
    }

    public override void OnPushed()
    {
        base.OnPushed();

        if (ShipComponent != null)
        {
            if (ShipComponent.FastTravelTrailEffect != null)
            {
                ShipComponent.FastTravelTrailEffect.SetEmissionEnabled(true);
            }

            if (ShipComponent.FastTravelEngineSound != null)
            {
                ShipComponent.FastTravelEngineSound.StartAudio();
            }

            if (ShipComponent.EnterFastTravelSound != null)
            {
                ShipComponent.EnterFastTravelSound.StartAudio();
            }

            // A reached or nearby target (under FastTravelIgnoreDesiredPosDist, 500) is replaced
            // by a point one world width straight ahead on the horizontal plane, so entering
            // cruise never stalls at once.
            if (ShipComponent.DesiredPositionReached
                || (ShipComponent.GetDesiredPosition() - ShipComponent.transform.position).sqrMagnitude
                    < ShipComponent.FastTravelMovementData.FastTravelIgnoreDesiredPosDist * ShipComponent.FastTravelMovementData.FastTravelIgnoreDesiredPosDist)
            {
                Vector3 forwardHorizontal = ShipComponent.transform.forward;
                forwardHorizontal.y = 0;
                forwardHorizontal.Normalize();

                ShipComponent.SetDesiredPosition(ShipComponent.transform.position + forwardHorizontal * GameWorldService.Instance.WorldWidth);
            }
        }
    }

    public override void OnFixedUpdate()
    {
        // The damage component is dereferenced before the ShipComponent check; a dead ship's state
        // does nothing each step.
        if (!cachedDamageComponent.IsDead() && ShipComponent != null)
        {
            float throttle = 1;
            float deltaYaw;
            float deltaPitch;

            Vector3 toTarget = ShipComponent.GetDesiredPosition() - ShipComponent.transform.position;
            ShipComponent.TurnToFace(ShipComponent.FastTravelMovementData, toTarget, out deltaYaw, out deltaPitch);

            // Within the reached threshold (3 m) every side clears the target, but only the
            // authoritative side starts the charge-down.
            if (toTarget.magnitude <= ShipComponent.FastTravelMovementData.DesiredPositionReachedThreshold)
            {
                ShipComponent.ClearDesiredPosition();

                if (ShipComponent.IsAuthoritative())
                {
                    ShipComponent.StopFastTravel();
                }
            }

            ShipComponent.CurrentThrottle = throttle;
            ShipComponent.ApplyThrottle(throttle, ShipComponent.FastTravelMovementData);
            ShipComponent.SlowdownIfAboveMaxSpeed(ShipComponent.FastTravelMovementData);

            // Dampen ship's ability to go in directions other than forward
            ShipComponent.rigidbody.velocity = ShipComponent.transform.forward * ShipComponent.rigidbody.velocity.magnitude;

            // Same bank rule as the missile, but scaled by the fast-travel turn limits.
            if (ShipComponent.FastTravelMovementData.MaxAngularSpeed.CurrentValue > 0)
            {
                ShipComponent.rigidbody.MoveRotation(Quaternion.Euler(
                    0,
                    ShipComponent.rigidbody.rotation.eulerAngles.y,
                    Mathf.Clamp(-ShipComponent.rigidbody.angularVelocity.y / ShipComponent.FastTravelMovementData.MaxAngularSpeed.CurrentValue, -1, 1)
                        * ShipComponent.FastTravelMovementData.MaxTiltAngle));
            }
        }
    }
}

/*
 * Heals the hull of a landed ship at a fixed rate each physics step. It removes itself once the
 * ship dies, leaves the landed state or reaches full hull. OnAttached caches the damage and ship
 * movement components that FixedUpdate relies on; if either is missing, the effect does nothing
 * and stays attached.
 */
using UnityEngine;

public class GameEffect_StationRepair : GameEffect
{
    public float RepairRatePerSec;

    private DamageComponent cachedDamageComponent;
    private MovementComponent_Complex_Ship cachedMoveComponent;

    protected override void OnAttached()
    {
        if (component != null)
        {
            cachedDamageComponent = component.GetComponent<DamageComponent>();
            cachedMoveComponent = component.GetComponent<MovementComponent_Complex_Ship>();
        }
    }

    private void FixedUpdate()
    {
        if (cachedDamageComponent != null && cachedMoveComponent != null)
        {
            if (cachedDamageComponent.IsDead() || cachedMoveComponent.CurrentState.GetType() != typeof(MovementState_Ship_Landed))
            {
                RemoveSelf();
            }
            else if (cachedDamageComponent.CurrentHull >= cachedDamageComponent.MaxHull)
            {
                RemoveSelf();
            }
            else
            {
                // Scales the per-second rate by the physics step, so 5 per second at a 0.02 second
                // step adds 0.1 hull per call.
                cachedDamageComponent.ModifyHull(RepairRatePerSec * Time.fixedDeltaTime);
            }
        }
    }

    protected override void OnRemoved()
    {
        cachedDamageComponent = null;
        cachedMoveComponent = null;
    }
}

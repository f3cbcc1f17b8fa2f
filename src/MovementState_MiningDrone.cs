/*
 * Each physics step eases the drone toward its desired orientation. It then accelerates toward its
 * target or brakes, whichever a stopping-time test picks.
 */
using UnityEngine;
using Lidgren.Network;

public class MovementState_MiningDrone : MovementState
{
    public override void OnFixedUpdate()
    {
        base.OnFixedUpdate();

        if (Component == null)
        {
            return;
        }

        Vector3 freelookPoint = Component.GetDesiredOrientation();

        // Smaller vectors are skipped; the 3 × fixed step lerp factor turns the nose part of the
        // way toward the look direction each step.
        if (freelookPoint.magnitude > 0.1f)
        {
            Component.transform.rotation = Quaternion.LookRotation(Vector3.Lerp(Component.transform.forward, freelookPoint, Time.fixedDeltaTime * 3));
        }

        Vector3 toTarget = Component.GetDesiredPosition() - Component.transform.position;
        float distance = toTarget.magnitude;
        float speed = Component.rigidbody.velocity.magnitude;
        // Compares time to arrive with time to stop. Example: at 20 m and 5 m/s, arrival takes 4
        // s, and with deceleration 2 stopping takes 2.5 s, so it accelerates. At speed 0,
        // distance/0 is infinite, so a stopped drone always starts moving.
        if (distance > 0 && distance / speed >= speed / Component.MovementData.Deceleration.CurrentValue)
        {
            Component.rigidbody.velocity += toTarget.normalized * Component.MovementData.Acceleration.CurrentValue * Time.fixedDeltaTime;
            Component.SlowdownIfAboveMaxSpeed(Component.MovementData);
            Component.CurrentThrottle = 1;
        }
        else
        {
            Component.CurrentThrottle = 0;
            Component.SlowMovement(Component.MovementData, 1);
        }
        // All velocity is redirected along the nose, so the drone only travels where it faces.
        Component.rigidbody.velocity = Component.transform.forward * Component.rigidbody.velocity.magnitude;
    }
}

/*
 * Each physics step steers the missile toward its target on the horizontal plane at full throttle.
 * It keeps all velocity along its nose and banks in proportion to its turn rate.
 */
using UnityEngine;
using Lidgren.Network;

public class MovementState_HomingMissile : MovementState
{
    public override void OnFixedUpdate()
    {
        base.OnFixedUpdate();

        float deltaYaw;
        float deltaPitch;

        Vector3 dir = Component.GetDesiredPosition() - Component.transform.position;
        // Flattening the direction keeps steering in the horizontal plane, whatever the target's
        // height.
        dir.y = 0;
        dir.Normalize();
        Component.TurnToFace(Component.MovementData, dir, out deltaYaw, out deltaPitch);

        Component.CurrentThrottle = 1;
        Component.ApplyThrottle(Component.CurrentThrottle, Component.MovementData);
        Component.SlowdownIfAboveMaxSpeed(Component.MovementData);
        // Keeps only the speed and points it along the nose, so the missile never slides sideways.
        Component.rigidbody.velocity = Component.transform.forward * Component.rigidbody.velocity.magnitude;

        // The check avoids dividing by zero. Bank is the yaw rate as a fraction of max, clamped to
        // ±1, times MaxTiltAngle; half of max right gives half the tilt the other way.
        if (Component.MovementData.MaxAngularSpeed.CurrentValue > 0)
        {
            Component.rigidbody.MoveRotation(Quaternion.Euler(
                0,
                Component.rigidbody.rotation.eulerAngles.y,
                Mathf.Clamp(-Component.rigidbody.angularVelocity.y / Component.MovementData.MaxAngularSpeed.CurrentValue, -1, 1)
                    * Component.MovementData.MaxTiltAngle));
        }
    }
}

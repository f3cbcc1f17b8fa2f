/*
 * Circles the station around the world's vertical axis at 1 m/s; it has the same per-step velocity
 * rule as the nebula and orbit components.
 */
using UnityEngine;

public class MovementComponent_SpaceStation : MovementComponent
{
    private const float Speed = 1f;

    protected override void FixedUpdate()
    {
        if (rigidbody != null)
        {
            Vector3 orientation = transform.position;
            orientation.y = 0;
            orientation.Normalize();
            rigidbody.velocity = orientation.RotateY(Mathf.PI / 2) * Speed;
        }
        base.FixedUpdate();
    }
}

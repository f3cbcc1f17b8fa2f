/*
 * Each physics step sets the velocity to 1 m/s at right angles to the horizontal direction from
 * the world origin, so the object circles the vertical axis.
 */
using UnityEngine;

public class MovementComponent_Nebula : MovementComponent
{
    private const float Speed = 1f;

    protected override void FixedUpdate()
    {
        if (rigidbody != null)
        {
            // At the origin the flattened vector normalises to zero, so the velocity becomes zero.
            Vector3 orientation = transform.position;
            orientation.y = 0;
            orientation.Normalize();
            rigidbody.velocity = orientation.RotateY(Mathf.PI / 2) * Speed;
        }
        base.FixedUpdate();
    }
}

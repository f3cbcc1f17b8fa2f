/*
 * Moves the planet once onto a fixed plane far below the play area, then circles it around the
 * world's vertical axis at 1 m/s.
 */
using UnityEngine;

public class MovementComponent_Planet : MovementComponent
{
    private const float Speed = 1f;
    private const float PlanetPlane = -1000;

    protected override void PostInit()
    {
        base.PostInit();

        // Only y is replaced; x and z keep the spawn position, which sets the orbit radius.
        transform.position = new Vector3(transform.position.x, PlanetPlane, transform.position.z);
    }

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

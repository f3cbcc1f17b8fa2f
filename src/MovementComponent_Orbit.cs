/*
 * Drifts the object around the world's vertical axis at 1 m/s, like the nebula, and gives it a
 * random spin once at initialisation.
 */
using UnityEngine;

public class MovementComponent_Orbit : MovementComponent
{
    private const float Speed = 1f;

    public FloatRange Tumble;

    protected override void PostInit()
    {
        base.PostInit();

        if (rigidbody != null)
        {
            // The random axis from insideUnitSphere has length at most 1, so the spin rate is at
            // most Tumble.Maximum.
            rigidbody.angularVelocity = Random.insideUnitSphere * UnityEngine.Random.Range(Tumble.Minimum, Tumble.Maximum);
        }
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

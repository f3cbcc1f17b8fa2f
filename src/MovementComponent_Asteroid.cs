/*
 * After base placement, spins the rigidbody about a random axis, at a rate scaled by a value drawn
 * from Tumble.
 */
using UnityEngine;

public class MovementComponent_Asteroid : MovementComponent
{
	public FloatRange Tumble;

	protected override void PostInit ()
	{
		base.PostInit ();

		if(rigidbody != null)
		{
			rigidbody.angularVelocity = Random.insideUnitSphere * Random.Range(Tumble.Minimum, Tumble.Maximum);
		}
	}
}

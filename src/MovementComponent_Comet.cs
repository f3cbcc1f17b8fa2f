/*
 * After base placement, sets a random spin from Tumble and a velocity of length Speed at a random
 * heading up to 2π radians.
 */
using UnityEngine;

public class MovementComponent_Comet : MovementComponent
{
	public float Speed;
	public FloatRange Tumble;

	protected override void PostInit ()
	{
		base.PostInit ();
		
		if(rigidbody != null)
		{
			rigidbody.angularVelocity = Random.insideUnitSphere * Random.Range(Tumble.Minimum, Tumble.Maximum);
			rigidbody.velocity = new Vector3(Speed, 0, 0).RotateY(Random.Range(0.0f, Mathf.PI * 2.0f));
		}
	}
}

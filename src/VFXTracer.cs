using UnityEngine;

/// <summary>
/// Fires one tracer particle from this object's particle system to a point: it travels at Speed
/// and dies as it arrives.
/// </summary>
public class VFXTracer : MonoBehaviour
{
	public float Speed = 500.0f;

	public void SpawnTracer(Vector3 target)
	{
		Vector3 offset = target - transform.position;
		float distance = offset.magnitude;

		if (particleSystem != null && distance > 0 && Speed > 0)
		{
			particleSystem.Emit(transform.position, offset / distance * Speed, particleSystem.startSize, distance / Speed, particleSystem.startColor);
		}
	}
}

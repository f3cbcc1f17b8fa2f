/*
 * Spins the object about its local axes each physics step, scaling DegreesPerSecond by the fixed
 * timestep.
 */
using System.Xml.Serialization;
using UnityEngine;

public class RotateObject : MonoBehaviour
{
	public Vector3 DegreesPerSecond;

	void FixedUpdate()
	{
		Vector3 stepRot = this.DegreesPerSecond * Time.fixedDeltaTime;

		this.transform.localRotation = this.transform.localRotation * Quaternion.Euler(stepRot);
	}
}

/*
 * On each enable, passes Shake and this object's position to the main camera's CameraComponent, if
 * both exist.
 */
using System.Xml.Serialization;
using UnityEngine;

public class PlayCameraShake : MonoBehaviour
{
	public CameraShake Shake;

	void OnEnable()
	{
		if (Camera.main != null)
		{
			CameraComponent comp = Camera.main.GetComponent<CameraComponent>();
			if (comp != null)
			{
				comp.AddCameraShake(this.Shake, this.transform.position);
			}
		}
	}
}

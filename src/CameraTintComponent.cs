using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Tints the camera particles with ParticleColor while the camera's target is near this object:
/// no tint at MinTintRange from it, rising to the full tint at MaxTintRange.
/// </summary>
public class CameraTintComponent : MonoBehaviour
{
	// The enabled tints, read by the CameraComponent each frame
	internal static readonly List<CameraTintComponent> ActiveTints = new List<CameraTintComponent>();

	public float MinTintRange;
	public float MaxTintRange;
	public Color ParticleColor = Color.white;

	void OnEnable()
	{
		ActiveTints.Add(this);
	}

	void OnDisable()
	{
		ActiveTints.Remove(this);
	}

	/// <summary>
	/// 0 at MinTintRange or further, 1 at MaxTintRange or nearer.
	/// </summary>
	internal float GetTintStrength(Vector3 position)
	{
		float distance = (position - transform.position).magnitude;
		if (MinTintRange <= MaxTintRange)
		{
			return distance <= MaxTintRange ? 1.0f : 0.0f;
		}

		return Mathf.Clamp((MinTintRange - distance) / (MinTintRange - MaxTintRange), 0.0f, 1.0f);
	}
}

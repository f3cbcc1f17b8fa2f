using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The game camera: follows the local player's ship as its CameraFollowBehavior asks, adds camera
/// shakes on top, and drives the camera particles (their tint and, through FramePositionDelta,
/// their emission).
/// </summary>
[AddComponentMenu("Scripts/Camera/CameraComponent")]
public class CameraComponent : MonoBehaviour
{
	public static CameraComponent MainCamera { get; private set; }

	// Used when the followed ship has no behaviour of its own
	public CameraFollowBehavior DefaultFollowBehavior = new CameraFollowBehavior();
	public VFXCameraParticles CameraParticles;

	// How far the camera moved this frame, shakes left out
	public Vector3 FramePositionDelta { get; private set; }

	private class ActiveShake
	{
		public CameraShake Shake;
		public float StartTime;
		public float Strength;
	}

	private SoftReference<GameObject> followTarget;
	private CameraFollowBehavior followBehavior;
	private Vector3 basePosition;
	private List<ActiveShake> shakes = new List<ActiveShake>();

	void Awake()
	{
		MainCamera = this;
		basePosition = transform.position;
	}

	void OnDestroy()
	{
		if (MainCamera == this)
		{
			MainCamera = null;
		}
	}

	public void OnGameStarted()
	{
		if (CameraParticles != null)
		{
			CameraParticles.Owner = this;
			CameraParticles.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The camera stops following once the target is destroyed or recycled.
	/// </summary>
	public void SetFollowTarget(GameObject target)
	{
		followTarget = SoftReferenceService.Instance.GetSoftRef(target);

		ShipComponent ship = target != null ? target.GetComponent<ShipComponent>() : null;
		followBehavior = (ship != null && ship.CameraBehavior != null) ? ship.CameraBehavior : DefaultFollowBehavior;
	}

	/// <summary>
	/// The shake is weaker the further its source is from what the camera looks at.
	/// </summary>
	public void AddCameraShake(CameraShake shake, Vector3 position)
	{
		if (shake == null)
		{
			return;
		}

		float strength = 1.0f;
		if (shake.Range > 0)
		{
			GameObject target = followTarget.GetObject();
			Vector3 focus = target != null ? target.transform.position : transform.position;
			strength = 1.0f - new Vector3(position.x - focus.x, 0, position.z - focus.z).magnitude / shake.Range;
		}

		if (strength > 0)
		{
			shakes.Add(new ActiveShake { Shake = shake, StartTime = Time.time, Strength = strength });
		}
	}

	void LateUpdate()
	{
		Vector3 lastPosition = basePosition;

		GameObject target = followTarget.GetObject();
		if (target != null)
		{
			Vector3 desiredPosition = target.transform.position - transform.forward * followBehavior.Distance;
			if (followBehavior.FollowSpeed > 0)
			{
				basePosition = Vector3.Lerp(basePosition, desiredPosition, Mathf.Clamp(followBehavior.FollowSpeed * Time.deltaTime, 0.0f, 1.0f));
			}
			else
			{
				basePosition = desiredPosition;
			}
		}

		FramePositionDelta = basePosition - lastPosition;
		transform.position = basePosition + GetShakeOffset();

		UpdateTint(target);
	}

	/// <summary>
	/// Sums the running shakes, each dying away linearly, and drops the finished ones. The camera
	/// moves in the XZ plane.
	/// </summary>
	private Vector3 GetShakeOffset()
	{
		Vector3 offset = Vector3.zero;

		for (int i = shakes.Count - 1; i >= 0; i--)
		{
			ActiveShake active = shakes[i];
			float age = Time.time - active.StartTime;
			if (age >= active.Shake.Duration)
			{
				shakes.RemoveAt(i);
				continue;
			}

			float amplitude = active.Shake.Magnitude * active.Strength * (1.0f - age / active.Shake.Duration);
			float phase = age * active.Shake.Frequency * 2.0f * Mathf.PI;
			offset += new Vector3(Mathf.Sin(phase), 0, Mathf.Cos(phase * 1.3f)) * amplitude;
		}

		return offset;
	}

	/// <summary>
	/// The strongest tint near the followed ship colours the camera particles.
	/// </summary>
	private void UpdateTint(GameObject target)
	{
		if (CameraParticles == null)
		{
			return;
		}

		CameraTintComponent strongestTint = null;
		float strongest = 0.0f;

		if (target != null)
		{
			foreach (CameraTintComponent tint in CameraTintComponent.ActiveTints)
			{
				float strength = tint.GetTintStrength(target.transform.position);
				if (strength > strongest)
				{
					strongest = strength;
					strongestTint = tint;
				}
			}
		}

		if (strongestTint != null)
		{
			CameraParticles.SetColorModifier(strongestTint.ParticleColor, strongest);
		}
		else
		{
			CameraParticles.ClearColorModifier();
		}
	}
}

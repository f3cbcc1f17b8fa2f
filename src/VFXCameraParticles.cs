/*
 * Ambient particle field that follows the camera. The object stays on the ground plane under the
 * screen centre, and particles are emitted at the edge of the visible area at a rate that grows
 * with camera speed. Each LateUpdate drops particles that drift out of range and recolours the
 * rest. Color and emission modifiers set from outside stay in effect until cleared.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class VFXCameraParticles : MonoBehaviour
{
	private const float StartSpawnPercent = 0.25f;

	public FloatRange EmissionRateByVelocity;
	public FloatRange EmissionVelocityRange;
	public FloatRange HeightRange;
	public FloatRange VelocityRange;
	public Color DefaultColor;
	public float ParticleMaxSize;

	[HideInInspector]
	public CameraComponent Owner;

	private List<ParticleSystem.Particle> cachedParticles;
	/// <summary>
	/// Fractional count of particles owed. SpawnParticles emits while it exceeds 1 and carries the
	/// remainder to later frames.
	/// </summary>
	private float emitCounter;
	private bool colorModifierActive;
	private Color colorModifier;
	private float colorModifierStrength;
	private float emissionModifier;

	// Use this for initialization
	void Start()
	{
		this.cachedParticles = new List<ParticleSystem.Particle>(this.particleSystem.maxParticles);

		// Starting at the top emission rate fills the view at once, and firstSpawn spreads these
		// particles across the whole visible radius.
		this.emitCounter = this.EmissionRateByVelocity.Maximum;
		this.SpawnParticles(true);
	}

	public void RespawnParticles()
	{
		this.emissionModifier = 0;
		this.particleSystem.Clear();
		this.emitCounter = this.EmissionRateByVelocity.Maximum;
		this.SpawnParticles(true);
	}

	public void SetColorModifier(Color color, float strength)
	{
		this.colorModifierActive = true;
		this.colorModifier = color;
		this.colorModifierStrength = Mathf.Clamp(strength, 0, 1);
	}

	public void ClearColorModifier()
	{
		this.colorModifierActive = false;
	}

	public void SetParticleCountModifier(float modifier)
	{
		// Emission is scaled by 1 + modifier, so 0 keeps the base rate and -1 stops new emission.
		this.emissionModifier = modifier;
	}

	public void ClearParticleCountModifier()
	{
		this.emissionModifier = 0;
	}

	private Color GetCurrentParticleColor()
	{
		if (this.colorModifierActive)
		{
			return Color.Lerp(this.DefaultColor, this.colorModifier, this.colorModifierStrength);
		}

		return this.DefaultColor;
	}

	void Update()
	{
		//keep particle parent in xz plane
		Plane xzPlane = new Plane(Vector3.up, Vector3.zero);
		Ray centerRay = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));

		float hitDist;
		if(xzPlane.Raycast(centerRay, out hitDist))
		{
			this.transform.position = centerRay.GetPoint(hitDist);
		}

		if (this.Owner != null)
		{
			// Camera speed is clamped to EmissionVelocityRange and mapped linearly onto
			// EmissionRateByVelocity. For example, speeds 0 to 20 and rates 5 to 50 give 27.5 per
			// second at speed 10, doubled by an emission modifier of 1.
			float currentVelocity = Mathf.Clamp(this.Owner.FramePositionDelta.magnitude / Time.deltaTime, this.EmissionVelocityRange.Minimum, this.EmissionVelocityRange.Maximum);
			float velocityRange = this.EmissionVelocityRange.Maximum - this.EmissionVelocityRange.Minimum;
			float partEmitRate = 1;
			// A zero-width velocity range would divide by zero, so the rate stays at one particle
			// per second.
			if (velocityRange > 0)
			{
				partEmitRate = Mathf.Lerp(this.EmissionRateByVelocity.Minimum, this.EmissionRateByVelocity.Maximum, (currentVelocity - this.EmissionVelocityRange.Minimum) / velocityRange);
			}
			this.emitCounter += partEmitRate * Time.deltaTime * (1f + this.emissionModifier);

			this.SpawnParticles(false);
		}
	}

	private float GetMaxVisibilityDistance()
	{
		float hitDist;
		// This ground plane sits at HeightRange.Minimum, unlike the height-zero plane used in
		// Update.
		Plane xzPlane = new Plane(Vector3.up, new Vector3(0, this.HeightRange.Minimum, 0));
		Vector3 maxScreenPos = new Vector3(Screen.width, Screen.height, 0);
		// Pushes the top-right screen corner outward along the screen diagonal by ParticleMaxSize
		// pixels.
		maxScreenPos = maxScreenPos + maxScreenPos.normalized * this.ParticleMaxSize;
		Ray maxScreenRay = Camera.main.ScreenPointToRay(maxScreenPos);
		Vector3 origin = Vector3.zero;
		// If either ray misses the plane, that point falls back to the world origin.
		if (xzPlane.Raycast(maxScreenRay, out hitDist))
		{
			origin = maxScreenRay.GetPoint(hitDist);
		}

		Ray centerScreenRay = Camera.main.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0));
		Vector3 destination = Vector3.zero;
		if (xzPlane.Raycast(centerScreenRay, out hitDist))
		{
			destination = centerScreenRay.GetPoint(hitDist);
		}

		return (origin - destination).magnitude;
	}

	private void SpawnParticles(bool firstSpawn)
	{
		//Calculate max camera distance
		float maxDist = this.GetMaxVisibilityDistance();
		Color currentColor = this.GetCurrentParticleColor();
		while (this.emitCounter > 1 && this.particleSystem.particleCount < this.particleSystem.maxParticles)
		{
			float distance;
			if (firstSpawn)
			{
				// Only the first spawn spreads particles between 1 and maxDist; later ones appear
				// at maxDist, turned by a random angle through RotateY.
				distance = UnityEngine.Random.Range(1, maxDist);
			}
			else
			{
				distance = maxDist;
			}
			
			Vector3 offset = new Vector3(0, 0, distance).RotateY(UnityEngine.Random.Range(0, Mathf.PI * 2));
			offset = this.transform.position + new Vector3(offset.x, UnityEngine.Random.Range(this.HeightRange.Minimum, this.HeightRange.Maximum), offset.z);
			// The velocity points along the particle's world position measured from the world
			// origin, not from this object.
			Vector3 startVelocity = offset.normalized * UnityEngine.Random.Range(this.VelocityRange.Minimum, this.VelocityRange.Maximum);
			this.particleSystem.Emit(offset, startVelocity, this.particleSystem.startSize, this.particleSystem.startLifetime, currentColor);
			this.emitCounter--;
		}
	}

	void LateUpdate()
	{
		int particleCount = this.particleSystem.particleCount;
		ParticleSystem.Particle[] existingParticles = new ParticleSystem.Particle[particleCount];
		this.particleSystem.GetParticles(existingParticles);

		this.cachedParticles.Clear();

		Color currentColor = this.GetCurrentParticleColor();
		float maxDist = this.GetMaxVisibilityDistance() + this.ParticleMaxSize;
		maxDist *= maxDist;
	
		for (int i = 0; i < existingParticles.Length; i++)
		{
			float sqrDist = (existingParticles[i].position - this.transform.position).sqrMagnitude;
			if (sqrDist < maxDist)
			{
				existingParticles[i].color = currentColor;
				this.cachedParticles.Add(existingParticles[i]);
			}
		}

		// Particles not copied into the list are removed from the system.
		this.particleSystem.SetParticles(this.cachedParticles.ToArray(), this.cachedParticles.Count);
	}
}

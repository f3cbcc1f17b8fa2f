/*
 * Gathers the child particle systems once in Awake, optionally starting them stopped, and switches
 * their emission together. Disabling only turns emission off, so live particles finish their
 * lifetime.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class VFXEffect : MonoBehaviour
{
	public bool StartDisabled;

	private List<ParticleSystem> particleSystems;

	void Awake()
	{
		this.particleSystems = new List<ParticleSystem>();
		foreach (ParticleSystem system in this.GetComponentsInChildren<ParticleSystem>())
		{
			this.particleSystems.Add(system);

			if (this.StartDisabled)
			{
				system.enableEmission = false;
				system.Stop();
			}
		}
	}

	public void SetEmissionEnabled(bool enabled, bool restart = false)
	{
		foreach (ParticleSystem system in this.particleSystems)
		{
			if (enabled)
			{
				if (restart)
				{
					// A restart clears live particles and plays from the beginning; otherwise a
					// stopped system is just started.
					system.Clear();
					system.Play();
				}
				else if (!system.isPlaying)
				{
					system.Play();
				}
				system.enableEmission = true;
			}
			else
			{
				system.enableEmission = false;
			}
		}
	}
}

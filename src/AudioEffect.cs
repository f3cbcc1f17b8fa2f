using UnityEngine;

/// <summary>
/// Starts and stops the AudioSource on this object, fading it out over FadeOutTime when asked.
/// A sound that is fading out no longer counts as playing.
/// </summary>
public class AudioEffect : MonoBehaviour
{
	public float FadeOutTime = 0.5f;

	private float startVolume;
	private bool fadingOut;

	void Awake()
	{
		// The authored volume, restored on every start after a fade
		startVolume = audio.volume;
	}

	public void StartAudio()
	{
		fadingOut = false;
		audio.volume = startVolume;
		audio.Play();
	}

	public void FadeOut()
	{
		if (FadeOutTime <= 0)
		{
			StopImmediate();
		}
		else if (audio.isPlaying)
		{
			fadingOut = true;
		}
	}

	public void StopImmediate()
	{
		fadingOut = false;
		audio.Stop();
		audio.volume = startVolume;
	}

	public bool IsPlaying()
	{
		return audio.isPlaying && !fadingOut;
	}

	void Update()
	{
		if (fadingOut)
		{
			audio.volume -= startVolume * Time.deltaTime / FadeOutTime;
			if (audio.volume <= 0)
			{
				StopImmediate();
			}
		}
	}
}

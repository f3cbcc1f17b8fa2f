/*
 * Plays a start, a loop and an end sound as one effect lasting about Duration seconds from enable.
 * The loop starts silent SoundOverlap seconds before the start clip ends, and runs for Duration
 * minus both clip lengths. The end clip then starts silent. In each later stage FixedUpdate fades
 * the earlier sound out over SoundFadeTime and raises the new one over SoundOverlap, up to the
 * volume cached in Awake. Disabling cancels pending steps and stops all three.
 */
using UnityEngine;

public class AudioLoop : MonoBehaviour
{
	enum ELoopStage
	{
		Start,
		Loop,
		End
	}

	public float Duration;

	public AudioSource Start;
	public AudioSource Loop;
	public AudioSource End;

	public float SoundFadeTime = 0.25f;
	public float SoundOverlap = 0.1f;

	private float loopDuration;
	/// <summary>
	/// Inspector volumes, kept because fading changes the live values.
	/// </summary>
	private float cachedStartVolume;
	private float cachedLoopVolume;
	private float cachedEndVolume;

	private ELoopStage stage;

	private void Awake()
	{
		if(Start != null)
		{
			cachedStartVolume = Start.volume;
		}

		if(Loop != null)
		{
			cachedLoopVolume = Loop.volume;
		}

		if(End != null)
		{
			cachedEndVolume = End.volume;
		}
	}

	// Use this for initialization
	void OnEnable()
	{
		// Example: a Duration of 5 with a 1-second start clip and a 1.5-second end clip gives a
		// 2.5-second loop, whose end is scheduled 2.4 seconds after the loop starts. If the clips
		// exceed Duration, the loop time becomes 0.
		loopDuration = Duration;

		if(Start != null && Start.clip != null)
		{
			loopDuration -= Start.clip.length;
		}
		if(End != null && End.clip != null)
		{
			loopDuration -= End.clip.length;
		}

		if(loopDuration < 0)
		{
			loopDuration = 0;
		}

		if(Start != null && Start.clip != null)
		{
			stage = ELoopStage.Start;
			// Restores the volume that a previous run faded out.
			Start.volume = cachedStartVolume;
			Start.Play();
			Invoke("StartLoop", Start.clip.length - SoundOverlap);
		}
		else
		{
			StartLoop();
		}
	}

	private void StartLoop()
	{
		if(Loop != null && Loop.clip != null)
		{
			stage = ELoopStage.Loop;
			// Starts silent; FixedUpdate raises it during the loop stage.
			Loop.volume = 0;
			Loop.loop = true;
			Loop.Play();
			Invoke("EndLoop", loopDuration - SoundOverlap);
		}
		else
		{
			EndLoop();
		}
	}

	private void EndLoop()
	{
		if(End != null && End.clip != null)
		{
			stage = ELoopStage.End;
			if(Loop != null)
			{
				// Lets the loop clip finish its current pass instead of repeating while it fades
				// out.
				Loop.loop = false;
			}
			End.volume = 0;
			End.Play();
		}
	}

	private void OnDisable()
	{
		CancelInvoke("StartLoop");
		CancelInvoke("EndLoop");

		if(Start != null)
		{
			Start.Stop();
		}

		if(Loop != null)
		{
			Loop.Stop();
		}

		if(End != null)
		{
			End.Stop();
		}
	}

	void FixedUpdate()
	{
		switch(stage)
		{
		case ELoopStage.Loop:
			
			if(Start != null)
			{
				// Example at a 0.02-second fixed step: a 0.25 fade lowers the volume by 0.08 per
				// step, so full volume is gone in about 13 steps, while a 0.1 overlap raises the
				// new sound by 0.2 per step.
				Start.volume -= Time.fixedDeltaTime / SoundFadeTime;
				if(Start.volume <= 0)
				{
					Start.Stop();
				}
			}

			if(Loop != null)
			{
				Loop.volume += Time.fixedDeltaTime / SoundOverlap;
				if(Loop.volume > cachedLoopVolume)
				{
					Loop.volume = cachedLoopVolume;
				}
			}
			
			break;
		case ELoopStage.End:

			if(Loop != null)
			{
				Loop.volume -= Time.fixedDeltaTime / SoundFadeTime;
				if(Loop.volume <= 0)
				{
					Loop.Stop();
				}
			}

			if(End != null)
			{
				End.volume += Time.fixedDeltaTime / SoundOverlap;
				if(End.volume > cachedEndVolume)
				{
					End.volume = cachedEndVolume;
				}
			}
			
			break;
		}
	}
}

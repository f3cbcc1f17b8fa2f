using UnityEngine;
using System.Collections.Generic;

// Plays the music once the game has started (the normal songs, or the combat songs while combat
// music is on) and global sound effects by name.
[AddComponentMenu("Scripts/Core/Services/AudioService")]
public class AudioService : GameService
{
	#region Singleton Variable
	public static AudioService Instance { get; private set; }
	#endregion

	public AudioSource MusicSource;
	public List<AudioClip> Songs;
	public List<AudioClip> CombatSongs;
	// Sounds played with PlayGlobalSoundEffect, found by clip name
	public List<AudioClip> SoundEffects;

	public AudioClip CurrentSong { get; private set; }

	private Dictionary<string, AudioClip> soundEffectsByName;
	private bool combatMusic;
	private int songIndex = -1;
	private int combatSongIndex = -1;

	protected override void Init()
	{
		base.Init();

		// Set the singleton
		if (Instance != null)
		{
			LogService.LogMessage(ELogChannel.Error, "Should never have multiple instances of type: " + ToString());
		}
		Instance = this;

		soundEffectsByName = new Dictionary<string, AudioClip>();
		if (SoundEffects != null)
		{
			foreach (AudioClip clip in SoundEffects)
			{
				if (clip != null)
				{
					soundEffectsByName[clip.name] = clip;
				}
			}
		}
	}

	public void OnGameStarted()
	{
		PlayNextSong();
	}

	#region Music
	public void OnCombatStarted()
	{
		if (!combatMusic)
		{
			combatMusic = true;
			PlayNextSong();
		}
	}

	public void OnCombatEnded()
	{
		if (combatMusic)
		{
			combatMusic = false;
			PlayNextSong();
		}
	}

	/// <summary>
	/// Plays the next song of the current list (the combat songs while combat music is on, when
	/// there are any), wrapping around, and queues the one after it for when it ends.
	/// </summary>
	public void PlayNextSong()
	{
		CancelInvoke("PlayNextSong");

		bool useCombatSongs = combatMusic && CombatSongs != null && CombatSongs.Count > 0;
		List<AudioClip> songs = useCombatSongs ? CombatSongs : Songs;
		if (songs == null || songs.Count == 0 || MusicSource == null)
		{
			return;
		}

		if (useCombatSongs)
		{
			combatSongIndex = (combatSongIndex + 1) % songs.Count;
			CurrentSong = songs[combatSongIndex];
		}
		else
		{
			songIndex = (songIndex + 1) % songs.Count;
			CurrentSong = songs[songIndex];
		}

		MusicSource.Stop();
		MusicSource.loop = false;
		MusicSource.clip = CurrentSong;
		MusicSource.Play();

		if (CurrentSong != null && CurrentSong.length > 0)
		{
			Invoke("PlayNextSong", CurrentSong.length);
		}
	}
	#endregion

	#region Sound Effects
	public void PlayGlobalSoundEffect(string soundName)
	{
		AudioClip clip;
		if (!string.IsNullOrEmpty(soundName) && soundEffectsByName.TryGetValue(soundName, out clip))
		{
			NGUITools.PlaySound(clip);
		}
		else
		{
			LogService.LogMessage(ELogChannel.Warning, "No sound effect named " + soundName);
		}
	}
	#endregion
}

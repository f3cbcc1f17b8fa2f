// The start: sound assets (songs, global sound effects, a gate's audio trigger, a station piece's audio loop) and a camera
// shake asset. Clips are blank: a name and a length.
using System.Collections.Generic;
using UnityEngine;

public static partial class HostScene
{
	static List<AudioClip> songs, combatSongs, soundEffects;

	static partial void MakeSaveAssets()
	{
		songs = new List<AudioClip> { Clip("SongA", 5f), Clip("SongB", 5f) };
		combatSongs = new List<AudioClip> { Clip("CombatA", 5f) };
		soundEffects = new List<AudioClip> { Clip("Ping", 1f), Clip("Click", 0.2f) };
		screens.Find(s => s is UIScreen_MenuStart).gameObject.AddComponent<PlayGlobalSoundEffect>().SoundName = "Click";

		Asset<CameraShake>("HullHitShake").Range = 0f;

		// The gate hums when a ship comes within 300 units. The zone sits on the Ignore Raycast layer (2), so rays
		// (shuttle routes, beams, mouse picks) pass through it, and the layer collision matrix keeps projectiles
		// passing through it from going off.
		GameObject zone = Child(world.JumpGatePrefab, "GateSound");
		zone.layer = 2;
		Physics.IgnoreLayerCollision(2, ProjectileLayer);
		SphereCollider trigger = zone.AddComponent<SphereCollider>();
		trigger.isTrigger = true;
		trigger.radius = 300f;
		zone.AddComponent<NonSelectableCollider>();
		zone.AddComponent<AudioSource>().clip = Clip("GateHum", 3f);
		zone.AddComponent<AudioTrigger>().Sound = zone.AddComponent<AudioEffect>();

		// A station piece's building effect: start, loop and end sounds over 5 s.
		SSPieceComponent piece = world.CityPrefabs[0].ControlCenterPrefab;
		GameObject building = Child(piece.gameObject, "BuildingSound");
		building.SetActive(false);
		AudioLoop loop = building.AddComponent<AudioLoop>();
		loop.Duration = 5f;
		loop.Start = Child(building, "Start").AddComponent<AudioSource>();
		loop.Loop = Child(building, "Loop").AddComponent<AudioSource>();
		loop.End = Child(building, "End").AddComponent<AudioSource>();
		foreach (AudioSource source in new[] { loop.Start, loop.Loop, loop.End }) source.clip = Clip("Building" + source.name, 1f);
		piece.BuildingEffects.Add(building);
	}

	static AudioClip Clip(string name, float length) { return new AudioClip { name = name, length = length }; }

	/// <summary>The audio service's songs and sound effects; combat music holds 3 s after the last hit.</summary>
	static void Sound(AudioService audio)
	{
		audio.Songs = songs;
		audio.CombatSongs = combatSongs;
		audio.SoundEffects = soundEffects;
		audio.CombatMusicHoldTime = 3f;
	}
}

// The start: sound assets (songs, global sound effects, a gate's audio trigger, a station piece's audio loop, the
// sounds of ships, the market, mining shuttles, rewards, recycling and notifications). Clips are blank: a name and a length.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static partial class HostScene
{
	static List<AudioClip> songs, combatSongs, soundEffects;

	static partial void MakeSoundAssets()
	{
		songs = new List<AudioClip> { Clip("SongA", 5f), Clip("SongB", 5f) };
		combatSongs = new List<AudioClip> { Clip("CombatA", 5f) };
		soundEffects = new List<AudioClip> { Clip("Ping", 1f), Clip("Click", 0.2f) };
		screens.Find(s => s is UIScreen_MenuStart).gameObject.AddComponent<PlayGlobalSoundEffect>().SoundName = "Click";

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

		// UI sounds (played on the listener): the market's, a mining shuttle's (and its launch, on the shuttle), a
		// mission reward's, a recycle's with the credits it gains, a notification's dismissal.
		UIScreen_Market market = screens.OfType<UIScreen_Market>().First();
		market.BuyResourceSound = Clip("Buy", 0.5f);
		market.SellResourceSound = Clip("Sell", 0.5f);
		AIControllerComponent_Ship_MiningShuttle shuttle = Resources.Load<GameObject>("MiningShuttle").GetComponent<AIControllerComponent_Ship_MiningShuttle>();
		shuttle.LaunchSound = Sound(shuttle.gameObject, "Launch").audio;
		shuttle.DockSound = Clip("Dock", 1f);
		Resources.Load<GameObject>("Mission").GetComponentsInChildren<EventHandlerComponent_RewardCredits>(true)[0].Sound = Clip("Reward", 1f);
		Resources.Load<Interaction_RecycleBuilding>("RecycleBuilding").RecycleSound = Clip("Recycle", 1f);
		playerPrefab.GainedCreditsSound = Clip("GainedCredits", 1f);
		foreach (string popup in new[] { "Notification", "LocationNotification" }) Resources.Load<GameObject>(popup).GetComponent<UINotification>().RightClickSound = Clip("Dismiss", 0.2f);
	}

	static AudioClip Clip(string name, float length) { return new AudioClip { name = name, length = length }; }

	/// <summary>Every sound effect field of the component: a sound (Scene_Combat.cs) of the field's name.</summary>
	static void Sounds(Component c)
	{
		foreach (FieldInfo f in c.GetType().GetFields().Where(f => f.FieldType == typeof(AudioEffect))) f.SetValue(c, Sound(c.gameObject, f.Name));
	}

	/// <summary>The audio service's songs and sound effects.</summary>
	static void Sound(AudioService audio)
	{
		audio.Songs = songs;
		audio.CombatSongs = combatSongs;
		audio.SoundEffects = soundEffects;
	}
}

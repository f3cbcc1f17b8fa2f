using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Saving and reloading, the remaining console commands, music and sound, in hosted games.</summary>
public class SaveTests
{
	/// <summary>A first start where Alice makes her profile and her world Terra.</summary>
	static void AliceAndTerra()
	{
		TestGame.Fresh();
		TestGame.Do(TestGame.Profile("Alice"));
		TestGame.Do(TestGame.World("Terra"));
	}

	/// <summary>Alice hosts her new world Terra; returns her once her ship is out.</summary>
	public static Player Host()
	{
		AliceAndTerra();
		return Play();
	}

	static Player Play()
	{
		TestGame.Do("press UIScreen_MenuStart.OnPlayButtonPressed");
		Assert.True(TestGame.Until(() => PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null, 15f));
		return PlayerService.Instance.LocalPlayer;
	}

	/// <summary>What standard output shows while the action runs.</summary>
	public static string Output(Action action)
	{
		TextWriter was = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try { action(); }
		finally { Console.SetOut(was); }
		return output.ToString();
	}

	static string Output(params string[] lines) { return Output(() => TestGame.Do(lines)); }

	/// <summary>The saved objects that stay put, with their save data: stations, nebulae, belts and the gate.</summary>
	static string[] World()
	{
		return Object.FindObjectsOfType<SSManagerComponent>().Select(c => c.StationName + " " + c.GetComponent<FactionComponent>().Faction + " " + c.transform.position)
			.Concat(Object.FindObjectsOfType<NebulaComponent>().Select(n => "Nebula " + n.Radius + " " + n.transform.position))
			.Concat(Object.FindObjectsOfType<AsteroidBeltComponent>().Select(b => "Belt " + b.BeltRadius))
			.Concat(new[] { "Gate " + GameWorldService.Instance.JumpGate.transform.position }).OrderBy(s => s).ToArray();
	}

	static Vector3 SavedPlanet() { return WorldSave.LoadWorld("Terra").SaveObjects.First(o => o.ObjectName == "Planet").Position; }

	[Fact]
	public void TheWorldAndTheProfileAutosaveWhilePlaying()
	{
		Host();
		TestGame.Do("console ADDCREDITS 500");
		Vector3 generated = SavedPlanet();
		Assert.Equal(0, PlayerProfile.LoadProfile("Alice").Credits);
		for (int frame = 0; frame < 31 * 60; frame++) EngineLoop.Step(EngineLoop.DefaultStep);
		Assert.NotEqual(generated, SavedPlanet());
		Assert.Equal(500, PlayerProfile.LoadProfile("Alice").Credits);
	}

	[Fact]
	public void QuittingSavesAndRestartingLoadsTheWorldProfileAndPreferences()
	{
		AliceAndTerra();
		TestGame.Do(TestGame.Server("Home", "127.0.0.1"));
		Play();
		TestGame.Do("console ADDCREDITS 500");
		Guid bob = PlayerService.Instance.CreateInactivePlayer(Guid.NewGuid(), Guid.NewGuid()).PlayerGuid;
		string[] world = World();
		TestGame.Do("quit");

		HostScene.Build();
		Assert.Equal(new[] { "Alice", "Terra", "Home", "127.0.0.1" }, TestGame.Menu());
		Player alice = Play();
		Assert.Contains(PlayerService.Instance.GetInactivePlayers(), p => p.PlayerGuid == bob);
		Assert.Equal(world, World());
		Assert.Equal(500, alice.CurrentCredits);
		Assert.Equal(Vector3.Scale(GameWorldService.Instance.JumpGate.transform.position, new Vector3(1f, 0f, 1f)), alice.Controlled.transform.position);
	}

	[Fact]
	public void ConsoleCommandsRunAndBadInputIsReportedNotThrown()
	{
		Host();
		Assert.Contains("PlayerShip.DamageComponent_Player.StartingHull: 100", Output("console DUMPCOMPONENT damage"));

		// The shake moves the camera off the place it follows for the shake's half second.
		Transform camera = Camera.main.transform;
		Func<Vector3> shake = () => { Vector3 was = camera.position; HostInput.Wait(0f); return camera.position - was - CameraComponent.MainCamera.FramePositionDelta; };
		TestGame.Do("console CAMERASHAKEATCURSOR hull");
		Assert.True(shake().magnitude > 0.5f);
		HostInput.Wait(0.5f);
		Assert.True(shake().magnitude < 0.01f);

		Assert.Equal("> console SETSIMULATEDLAG 0.2", Output("console SETSIMULATEDLAG 0.2").Trim());
		Assert.Contains("Command not found: NOSUCHCOMMAND", Output("console NOSUCHCOMMAND"));
		AudioClip song = AudioService.Instance.CurrentSong;
		Assert.DoesNotContain("\n!", "\n" + Output("console SETCOMBATMUSIC maybe", "console DAMAGE lots", "console ADDCREDITS many"));
		Assert.Same(song, AudioService.Instance.CurrentSong);
		Assert.Equal(100f, PlayerService.Instance.LocalPlayer.Controlled.GetComponent<DamageComponent>().CurrentHull);
	}

	[Fact]
	public void DisableAIIsReplicatedToAJoinedClient()
	{
		Host();
		using (ManualResetEvent told = new ManualResetEvent(false))
		using (Process bob = TestGame.Peer("bob", line => { if (line == "AI disabled") told.Set(); },
			TestGame.Profile("Bob").Concat(TestGame.Server("Home", NetworkService.Instance.LocalHostIPAddress)).Concat(new[] { "press UIScreen_MenuStart.OnJoinButtonPressed", "wait 30" })))
		{
			try
			{
				Assert.True(TestGame.Until(() => PlayerService.Instance.GetActivePlayers().Count(p => p.Controlled != null) == 2, 20f));
				TestGame.Do("console DISABLEAI true");
				Assert.True(TestGame.Until(() => told.WaitOne(0), 10f));
				Assert.True(AIControllerComponent.AIDisabled);
			}
			finally
			{
				if (!bob.HasExited) bob.Kill();
				TestGame.Do("console DISABLEAI false");
			}
		}
	}

	[Fact]
	public void MusicPlaysItsSongsInTurnAndTheConsoleChangesThem()
	{
		Host();
		AudioService audio = AudioService.Instance;
		Assert.Equal("SongA", audio.CurrentSong.name);
		Assert.True(audio.MusicSource.clip == audio.CurrentSong && audio.MusicSource.isPlaying);
		Assert.Contains("Current song: SongB", Output("console PLAYNEXTSONG", "console DISPLAYCURRENTSONG"));
		Assert.True(TestGame.Until(() => audio.CurrentSong.name == "SongA", 6f));
		Assert.Contains("Combat music enabled", Output("console SETCOMBATMUSIC true"));
		Assert.Equal("CombatA", audio.MusicSource.clip.name);
		TestGame.Do("console SETCOMBATMUSIC false");
		Assert.Equal("SongB", audio.MusicSource.clip.name);
	}

	[Fact]
	public void CombatMusicPlaysWhileTheLocalShipIsHit()
	{
		Host();
		AudioService audio = AudioService.Instance;
		TestGame.Do("console GOD", "console DAMAGE 10", "console GOD");
		Assert.Equal("SongA", audio.CurrentSong.name);
		TestGame.Do("console DAMAGE 10");
		Assert.Equal("CombatA", audio.CurrentSong.name);
		HostInput.Wait(2f);
		TestGame.Do("console DAMAGE 10");
		HostInput.Wait(2f);
		Assert.Equal("CombatA", audio.CurrentSong.name);
		Assert.True(TestGame.Until(() => audio.CurrentSong.name == "SongB", 1.5f));
	}

	[Fact]
	public void TheGateHumsForAShipThatComesInAndABuiltPiecePlaysItsLoop()
	{
		Host();
		AudioSource hum = GameWorldService.Instance.JumpGate.GetComponentInChildren<AudioTrigger>().Sound.GetComponent<AudioSource>();
		Assert.True(TestGame.Until(() => hum.isPlaying, 1f));

		AudioLoop loop = Object.FindObjectsOfType<AudioLoop>().First();
		Assert.True(TestGame.Until(() => loop.Loop.isPlaying && loop.Loop.volume == 1f && !loop.Start.isPlaying, 3f));
		Assert.True(TestGame.Until(() => loop.End.isPlaying && !loop.Loop.isPlaying, 4f));
		Assert.True(TestGame.Until(() => !loop.End.isPlaying, 1.5f));
	}

	[Fact]
	public void GlobalSoundEffectsPlayByName()
	{
		Func<string> heard = () => Camera.main.GetComponent<AudioSource>().clip.name;
		AliceAndTerra();
		TestGame.Do("press PlayGlobalSoundEffect.Play");
		Assert.Equal("Click", heard());
		Play();
		TestGame.Do("tap P");
		Assert.Equal("Ping", heard());
	}
}

/*
 * Plays hosted games and checks what outlives them: the autosaved world and profile, state
 * restored after quitting and rebuilding the scene, console commands including bad arguments,
 * simulated lag, replication to a second process, and music and sounds. World reduces the saved
 * objects that stay in place to sorted strings, so two scenes can be compared by value.
 * SavedPlanet reads the planet's position from the world file rather than from the scene.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Saving and reloading, the remaining console commands, music and sound, in hosted games.</summary>
public class SaveTests
{
	static string Output(params string[] lines) { return TestGame.Output(() => TestGame.Do(lines)); }

	/// <summary>The saved objects that stay put, with their save data: stations, nebulae, belts and the gate.</summary>
	static string[] World()
	{
		// The strings are sorted, so the comparison does not depend on the order in which
		// FindObjectsOfType returns objects.
		return Object.FindObjectsOfType<SSManagerComponent>().Select(c => c.StationName + " " + c.GetComponent<FactionComponent>().Faction + " " + c.transform.position)
			.Concat(Object.FindObjectsOfType<NebulaComponent>().Select(n => "Nebula " + n.Radius + " " + n.transform.position))
			.Concat(Object.FindObjectsOfType<AsteroidBeltComponent>().Select(b => "Belt " + b.BeltRadius))
			.Concat(new[] { "Gate " + GameWorldService.Instance.JumpGate.transform.position }).OrderBy(s => s).ToArray();
	}

	/// <summary>
	/// Reads the saved world from disk, so the value changes only after the world has been saved.
	/// </summary>
	static Vector3 SavedPlanet() { return WorldSave.LoadWorld("Terra").SaveObjects.First(o => o.ObjectName == "Planet").Position; }

	[Fact]
	public void TheWorldAndTheProfileAutosaveWhilePlaying()
	{
		TestGame.Hosted();
		TestGame.Do("console ADDCREDITS 500");
		Vector3 generated = SavedPlanet();
		// Right after the command, the added credits are not yet in the saved profile.
		Assert.Equal(0, PlayerProfile.LoadProfile("Alice").Credits);
		// Steps the engine loop 31 times 60 frames directly. Both autosaves are expected within
		// those frames.
		for (int frame = 0; frame < 31 * 60; frame++) EngineLoop.Step(EngineLoop.DefaultStep);
		Assert.NotEqual(generated, SavedPlanet());
		Assert.Equal(500, PlayerProfile.LoadProfile("Alice").Credits);
	}

	[Fact]
	public void QuittingSavesAndRestartingLoadsTheWorldProfileAndPreferences()
	{
		TestGame.AliceAndTerra();
		// The server entry is created so that the menu has one to remember after the restart.
		TestGame.Do(TestGame.Server("Home", "127.0.0.1"));
		TestGame.Play();
		TestGame.Do("console ADDCREDITS 500");
		// An inactive player made with fresh guids must be restored from the world save after the
		// restart.
		Guid bob = PlayerService.Instance.CreateInactivePlayer(Guid.NewGuid(), Guid.NewGuid()).PlayerGuid;
		string[] world = World();
		TestGame.Do("quit");

		// Rebuilding the scene acts as the restart within the same process. The menu must still
		// show the chosen profile, world and server.
		HostScene.Build();
		Assert.Equal(new[] { "Alice", "Terra", "Home", "127.0.0.1" }, TestGame.Menu());
		Player alice = TestGame.Play().Player;
		Assert.Contains(PlayerService.Instance.GetInactivePlayers(), p => p.PlayerGuid == bob);
		Assert.Equal(world, World());
		Assert.Equal(500, alice.CurrentCredits);
		// The player must reappear at the jump gate's position with y set to 0.
		Assert.Equal(Vector3.Scale(GameWorldService.Instance.JumpGate.transform.position, new Vector3(1f, 0f, 1f)), alice.Controlled.transform.position);
	}

	[Fact]
	public void ConsoleCommandsRunAndBadInputIsReportedNotThrown()
	{
		TestGame.Hosted();
		Assert.Contains("PlayerShip.DamageComponent_Player.StartingHull: 100", Output("console DUMPCOMPONENT damage"));

		// The shake moves the camera off the place it follows for the shake's half second.
		Transform camera = Camera.main.transform;
		// A zero wait advances one frame. Subtracting the camera's follow movement for that frame
		// leaves only the shake's offset.
		Func<Vector3> shake = () => { Vector3 was = camera.position; HostInput.Wait(0f); return camera.position - was - CameraComponent.MainCamera.FramePositionDelta; };
		TestGame.Do("console CAMERASHAKEATCURSOR hull");
		Assert.True(shake().magnitude > 0.5f);
		HostInput.Wait(0.5f);
		Assert.True(shake().magnitude < 0.01f);

		// A valid command prints nothing but its own echoed line.
		Assert.Equal("> console SETSIMULATEDLAG 0.2", Output("console SETSIMULATEDLAG 0.2").Trim());
		Assert.Contains("Command not found: NOSUCHCOMMAND", Output("console NOSUCHCOMMAND"));
		AudioClip song = AudioService.Instance.CurrentSong;
		// The newline prefix lets a message on the first line be caught too. None of the bad
		// arguments may print a line starting with ! or change the song or the hull.
		Assert.DoesNotContain("\n!", "\n" + Output("console SETCOMBATMUSIC maybe", "console DAMAGE lots", "console ADDCREDITS many"));
		Assert.Same(song, AudioService.Instance.CurrentSong);
		Assert.Equal(100f, PlayerService.Instance.LocalPlayer.Controlled.GetComponent<DamageComponent>().CurrentHull);
	}

	[Fact]
	public void SimulatedLagHoldsTheHostsThrustThatLongAndZeroPutsItBack()
	{
		MovementComponent_Complex_Ship move = TestGame.Hosted().GetComponent<MovementComponent_Complex_Ship>();
		// With lag set to 500, the Space toggle has not arrived after 0.3 seconds but must arrive
		// within a further second.
		TestGame.Do("console SETSIMULATEDLAG 500", "tap Space", "wait 0.3");
		Assert.False(move.ManualThrust);
		Assert.True(TestGame.Until(() => move.ManualThrust, 1f));
		// After lag is set back to 0, the next Space switches thrust off again within 0.1 seconds.
		TestGame.Do("console SETSIMULATEDLAG 0", "tap Space", "wait 0.1");
		Assert.False(move.ManualThrust);
	}

	[Fact]
	public void DisableAIIsReplicatedToAJoinedClient()
	{
		TestGame.Hosted();
		// The joined client watches its own output for the line AI disabled.
		using (ManualResetEvent told = new ManualResetEvent(false))
		using (Process bob = TestGame.Peer("bob", line => { if (line == "AI disabled") told.Set(); },
			TestGame.Profile("Bob").Concat(TestGame.Server("Home", NetworkService.Instance.LocalHostIPAddress)).Concat(new[] { "press UIScreen_MenuStart.OnJoinButtonPressed", "wait 30" })))
		{
			try
			{
				// Both players must have a ship before the command is sent.
				Assert.True(TestGame.Until(() => PlayerService.Instance.GetActivePlayers().Count(p => p.Controlled != null) == 2, 20f));
				TestGame.Do("console DISABLEAI true");
				Assert.True(TestGame.Until(() => told.WaitOne(0), 10f));
				Assert.True(AIControllerComponent.AIDisabled);
			}
			finally
			{
				// The peer is killed and AI is switched back on even when an assertion fails, so
				// the flag does not carry over into later tests.
				if (!bob.HasExited) bob.Kill();
				TestGame.Do("console DISABLEAI false");
			}
		}
	}

	[Fact]
	public void MusicPlaysItsSongsInTurnAndTheConsoleChangesThem()
	{
		TestGame.Hosted();
		AudioService audio = AudioService.Instance;
		// Songs are expected to play in turn, starting with SongA on the music source.
		Assert.Equal("SongA", audio.CurrentSong.name);
		Assert.True(audio.MusicSource.clip == audio.CurrentSong && audio.MusicSource.isPlaying);
		Assert.Contains("Current song: SongB", Output("console PLAYNEXTSONG", "console DISPLAYCURRENTSONG"));
		// PLAYNEXTSONG moves to SongB. Within six seconds that song must end and the turn must
		// wrap back to SongA.
		Assert.True(TestGame.Until(() => audio.CurrentSong.name == "SongA", 6f));
		Assert.Contains("Combat music enabled", Output("console SETCOMBATMUSIC true"));
		// Combat music replaces the playing clip. Switching it off is expected to play SongB.
		Assert.Equal("CombatA", audio.MusicSource.clip.name);
		TestGame.Do("console SETCOMBATMUSIC false");
		Assert.Equal("SongB", audio.MusicSource.clip.name);
	}

	[Fact]
	public void TheShipSoundsAHullHitThatShakesTheCameraAndItsThrust()
	{
		PlayerControllerComponent ship = TestGame.Hosted();
		// The wait lets the camera settle first. After 60 damage, the camera's horizontal offset
		// from the ship shows the shake.
		TestGame.Do("wait 1.5", "console DAMAGE 60", "wait 0.05");
		Assert.Contains("HullDamagedSound: HullDamagedSound", Output("sounds"));
		Vector3 off = Camera.main.transform.position - ship.transform.position;
		Assert.True(new Vector2(off.x, off.z).magnitude > 0.1f);
		TestGame.Do("tap Space", "wait 0.1");
		Assert.Contains("ThrustOnSound: ThrustOnSound", Output("sounds"));
	}

	[Fact]
	public void TheGateHumsForAShipThatComesInAndABuiltPiecePlaysItsLoop()
	{
		TestGame.Hosted();
		// The hum is the AudioSource on the gate's audio trigger sound. It must start within a
		// second of the ship being in the game.
		AudioSource hum = GameWorldService.Instance.JumpGate.GetComponentInChildren<AudioTrigger>().Sound.GetComponent<AudioSource>();
		Assert.True(TestGame.Until(() => hum.isPlaying, 1f));

		AudioLoop loop = Object.FindObjectsOfType<AudioLoop>().First();
		// A built piece's loop plays its start, then the loop at full volume, then the end sound,
		// and then falls silent.
		Assert.True(TestGame.Until(() => loop.Loop.isPlaying && loop.Loop.volume == 1f && !loop.Start.isPlaying, 3f));
		Assert.True(TestGame.Until(() => loop.End.isPlaying && !loop.Loop.isPlaying, 4f));
		Assert.True(TestGame.Until(() => !loop.End.isPlaying, 1.5f));
	}

	[Fact]
	public void GlobalSoundEffectsPlayByName()
	{
		// Reads the clip name of the camera's AudioSource, where a global effect is expected to be
		// heard.
		Func<string> heard = () => Camera.main.GetComponent<AudioSource>().clip.name;
		TestGame.AliceAndTerra();
		TestGame.Do("press PlayGlobalSoundEffect.Play");
		Assert.Equal("Click", heard());
		TestGame.Play();
		TestGame.Do("tap P");
		Assert.Equal("Ping", heard());
	}
}

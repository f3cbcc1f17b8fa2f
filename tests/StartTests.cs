/*
 * Provides the harness that the test classes share, and tests starting the game. TestGame points
 * the game's config folder at a temporary directory for this process, rebuilds the host scene on
 * demand and drives it with host input lines. Until lets game time pass in quarter-second steps,
 * Output captures standard output, and Peer runs the same program as another process fed input
 * lines. StartTests checks the empty menu, creating, choosing and deleting profiles, worlds and
 * servers, hosting a game, and joining a game hosted by another process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Runs the game as the host does: scenes from HostScene, player input as host lines, game data in a
/// folder of the test process's own.</summary>
public static class TestGame
{
	/// <summary>
	/// The process id in the folder name keeps test processes that run at the same time from
	/// sharing data.
	/// </summary>
	public static readonly string Data = Path.Combine(Path.GetTempPath(), "game-tests-" + Process.GetCurrentProcess().Id);

	static TestGame()
	{
		// Set in the static constructor, so it is in place before any member builds a scene, and
		// the game's files under the config home go into Data.
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Data);
		// Only IOException is swallowed, so a folder still in use at exit is left behind without
		// failing the run.
		EventHandler clean = (s, e) => { try { Directory.Delete(Data, true); } catch (IOException) { } };
		AppDomain.CurrentDomain.DomainUnload += clean;
		AppDomain.CurrentDomain.ProcessExit += clean;
	}

	/// <summary>A first start: no preferences, profiles or worlds yet.</summary>
	public static void Fresh()
	{
		// The engine loop is reset and the data deleted before the build, so the new scene finds
		// no preferences, profiles or worlds.
		EngineLoop.Reset();
		if (Directory.Exists(Data)) Directory.Delete(Data, true);
		HostScene.Build();
	}

	public static void Do(params string[] lines) { foreach (string line in lines) HostInput.Execute(line); }

	/// <summary>Lets game time pass until the condition holds (at most the seconds given).</summary>
	public static bool Until(Func<bool> condition, float seconds)
	{
		// The condition is checked before each wait, so a condition that already holds costs no
		// time. One second allows at most four waits of 0.25 seconds, and the last check after
		// them decides the result.
		for (float t = 0f; t < seconds && !condition(); t += 0.25f) HostInput.Wait(0.25f);
		return condition();
	}

	/// <summary>A first start where Alice makes her profile and her world Terra.</summary>
	public static void AliceAndTerra()
	{
		Fresh();
		Do(Profile("Alice"));
		Do(World("Terra"));
	}

	/// <summary>A hosted game of a new profile and world, once the HUD shows and the local player has a ship.</summary>
	public static PlayerControllerComponent Hosted()
	{
		AliceAndTerra();
		return Play();
	}

	public static PlayerControllerComponent Play()
	{
		Do("press UIScreen_MenuStart.OnPlayButtonPressed");
		// The local player and its ship must exist as well as the HUD, because callers use the
		// returned ship at once.
		Assert.True(Until(() => Shown<UIScreen_HUD>() && PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null, 15f));
		return PlayerService.Instance.LocalPlayer.Controlled;
	}

	/// <summary>What standard output shows while the action runs.</summary>
	public static string Output(Action action)
	{
		// The old writer is restored in finally, so an action that throws does not leave standard
		// output redirected.
		TextWriter was = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try { action(); }
		finally { Console.SetOut(was); }
		return output.ToString();
	}

	/// <summary>The host line putting the mouse over a point of the world.</summary>
	public static string Mouse(Vector3 point)
	{
		// WorldToScreenPoint gives pixels from the bottom-left corner. The invariant culture keeps
		// a dot as the decimal mark.
		Vector3 s = Camera.main.WorldToScreenPoint(point);
		return string.Format(System.Globalization.CultureInfo.InvariantCulture, "mouse {0} {1}", s.x, s.y);
	}

	public static string[] Menu()
	{
		UIScreen_MenuStart menu = UIService.Instance.GetScreen<UIScreen_MenuStart>();
		// Returns the last profile, world, server and server address, in the order the tests
		// compare them.
		return new[] { menu.LastProfile.text, menu.LastWorld.text, menu.LastServer.text, menu.LastServerIP.text };
	}

	/// <summary>
	/// Reads activeSelf, the screen's own flag, not whether its parents are active.
	/// </summary>
	public static bool Shown<T>() where T : UIScreen { return UIService.Instance.GetScreen<T>().gameObject.activeSelf; }

	/// <summary>
	/// Each helper returns the menu lines for Do: open the chooser, type the name (and the address
	/// for a server), then press create.
	/// </summary>
	public static string[] Profile(string name) { return new[] { "press UIScreen_MenuStart.OnProfileButtonPressed", "text UIScreen_ChooseProfile.NewProfileName " + name, "press UIScreen_ChooseProfile.OnCreateButtonPressed" }; }
	public static string[] World(string name) { return new[] { "press UIScreen_MenuStart.OnWorldButtonPressed", "text UIScreen_ChooseWorld.NewWorldName " + name, "press UIScreen_ChooseWorld.OnCreateButtonPressed" }; }
	public static string[] Server(string name, string address) { return new[] { "press UIScreen_MenuStart.OnServerButtonPressed", "text UIScreen_ChooseServer.NewServerName " + name, "text UIScreen_ChooseServer.NewServerAddress " + address, "press UIScreen_ChooseServer.OnCreateButtonPressed" }; }

	/// <summary>Another player's game: the host program in a process of its own (its HOME below Data) fed the lines given;
	/// each line it prints goes to the handler.</summary>
	public static Process Peer(string name, Action<string> printed, IEnumerable<string> lines)
	{
		string home = Path.Combine(Data, name);
		// Runs the assembly that holds HostScene under mono, with both standard streams redirected
		// so that lines can be fed in and printed lines read.
		ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + new Uri(typeof(HostScene).Assembly.CodeBase).LocalPath + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
		// Giving the peer its own HOME and config folder under Data keeps its files apart from
		// this process's, and they are deleted together with Data.
		start.EnvironmentVariables["HOME"] = home;
		start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
		Process peer = Process.Start(start);
		// Null data marks the end of the stream and is not passed on.
		peer.OutputDataReceived += (s, e) => { if (e.Data != null) printed(e.Data); };
		peer.BeginOutputReadLine();
		foreach (string line in lines) peer.StandardInput.WriteLine(line);
		// Flushing sends all the lines before the process is handed back. Printed lines arrive on
		// another thread through the handler.
		peer.StandardInput.Flush();
		return peer;
	}

	/// <summary>Every part of a generated world is live.</summary>
	public static bool WorldLive()
	{
		// True only when belts, nebulae, planets, stations and a star all exist and the spawned
		// container has a JumpGate child.
		return Object.FindObjectsOfType<AsteroidBeltComponent>().Any() && Object.FindObjectsOfType<NebulaComponent>().Any() && Object.FindObjectsOfType<MovementComponent_Planet>().Any()
			&& Object.FindObjectsOfType<SSManagerComponent>().Any() && Object.FindObjectsOfType<StarComponent>().Any()
			&& GameManager.Instance.SpawnedObjectContainer.transform.Find("JumpGate") != null;
	}
}

public class StartTests
{
	[Fact]
	public void StartShowsTheMenuWithDesignerTextWhenNothingWasChosen()
	{
		// On a first start the intro and the start menu are both shown, and each menu field holds
		// its placeholder text.
		TestGame.Fresh();
		Assert.True(TestGame.Shown<UIScreen_MenuStart>() && TestGame.Shown<UIScreen_Intro>());
		Assert.Equal(new[] { "No profile", "No world", "No server", "-" }, TestGame.Menu());
	}

	[Fact]
	public void ProfilesWorldsAndServersAreCreatedChosenDeletedAndRemembered()
	{
		TestGame.Fresh();
		TestGame.Do(TestGame.Profile("Alice"));
		TestGame.Do(TestGame.Profile("Bob"));
		// The first profile is chosen again. The second is deleted before going back.
		TestGame.Do("press UIScreen_MenuStart.OnProfileButtonPressed", "press UIProfileListItem.OnProfileButtonPressed Alice");
		TestGame.Do("press UIScreen_MenuStart.OnProfileButtonPressed", "press UIProfileListItem.OnDeleteButtonPressed Bob", "press UIScreen_ChooseProfile.OnBackButtonPressed");
		TestGame.Do(TestGame.World("Old"));
		TestGame.Do(TestGame.World("Terra"));
		TestGame.Do("press UIScreen_MenuStart.OnWorldButtonPressed", "press UIScreen_ChooseWorld.OnDeleteButtonPressed Old", "press UIScreen_ChooseWorld.OnWorldButtonPressed Terra");
		TestGame.Do(TestGame.Server("Far", "10.0.0.9"));
		TestGame.Do(TestGame.Server("Home", "127.0.0.1"));
		TestGame.Do("press UIScreen_MenuStart.OnServerButtonPressed", "press UIServerListItem.OnDeleteButtonPressed Far", "press UIServerListItem.OnServerButtonPressed Home");
		Assert.Equal(new[] { "Alice", "Terra", "Home", "127.0.0.1" }, TestGame.Menu());
		// Deleting a profile or a world also removes its save file.
		Assert.False(File.Exists(PlayerProfile.GetSavePath("Bob")) || File.Exists(WorldSave.GetSavePath("Old")));
		// After deleting one of the two servers, only one recent server remains.
		Assert.Single(GamePreferences.Instance.GetRecentServers());

		// Rebuilding the scene must restore all four remembered choices.
		HostScene.Build();
		Assert.Equal(new[] { "Alice", "Terra", "Home", "127.0.0.1" }, TestGame.Menu());
	}

	[Fact]
	public void PlayHostsAGame()
	{
		TestGame.Hosted();
		// Hosting makes this process the server, with its own client connected to itself.
		Assert.True(NetworkService.Instance.IsServer && NetworkService.Instance.Client.NetClient.ServerConnection != null);
		Assert.Equal("Alice", PlayerService.Instance.LocalPlayer.PlayerName);
		Assert.True(TestGame.WorldLive());
	}

	[Fact]
	public void ASecondProcessJoinsTheGame()
	{
		TestGame.Fresh();
		using (ManualResetEvent hosting = new ManualResetEvent(false))
		using (Process host = TestGame.Peer("host", line => { if (line.StartsWith("Client got a status changed message from the server : Connected")) hosting.Set(); },
			TestGame.Profile("Alice").Concat(TestGame.World("Terra")).Concat(new[] { "press UIScreen_MenuStart.OnPlayButtonPressed", "wait 30" })))
		{
			try
			{
				// Waits up to 20000 milliseconds for the host process.
				Assert.True(hosting.WaitOne(20000));

				TestGame.Do(TestGame.Profile("Bob"));
				TestGame.Do(TestGame.Server("Alice's game", NetworkService.Instance.LocalHostIPAddress));
				TestGame.Do("press UIScreen_MenuStart.OnJoinButtonPressed");
				// After joining, both players must have ships, the world must be live and the HUD
				// shown, while this process is not the server.
				Assert.True(TestGame.Until(() => PlayerService.Instance.GetActivePlayers().Count(p => p.Controlled != null) == 2 && TestGame.WorldLive() && TestGame.Shown<UIScreen_HUD>(), 15f));
				Assert.False(NetworkService.Instance.IsServer);
				Assert.Contains(PlayerService.Instance.GetActivePlayers(), p => p.PlayerName == "Alice" && !p.IsLocalPlayer);
				// Bob's ping, set by the server, comes back to him.
				TestGame.Do("tap P");
				Assert.True(TestGame.Until(() => PlayerService.Instance.LocalPlayer.Controlled.GetComponent<RelevancyComponent>().IsRelevantOverride, 2f));
			}
			finally { if (!host.HasExited) host.Kill(); }
		}
	}
}

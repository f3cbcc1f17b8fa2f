/*
 * Start menu that loads the last profile, world and server named in GamePreferences and shows them
 * in labels, falling back to each label's designed text when nothing is loaded. Play starts a
 * local server game and Join connects to the remembered server. Both need a profile with a GUID;
 * they fade to black and run the actual start 1.5 seconds later through Invoke. The profile, world
 * and server buttons swap this screen for the matching chooser screen.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

public class UIScreen_MenuStart : UIScreen
{
	public UILabel LastProfile;
	public UILabel LastWorld;
	public UILabel LastServer;
	public UILabel LastServerIP;
	public UIButton PlayButton;
	public UIButton JoinButton;

	[HideInInspector]
	public ServerSave LoadedServer;

	/// <summary>
	/// Label texts captured in Awake, restored whenever the matching item is missing or rejected.
	/// </summary>
	private string lastProfileStart;
	private string lastWorldStart;
	private string lastServerStart;
	private string lastServerIPStart;


	protected override void Awake()
	{
		base.Awake();

		this.lastProfileStart = LastProfile.text;
		this.lastWorldStart = LastWorld.text;
		this.lastServerStart = LastServer.text;
		this.lastServerIPStart = LastServerIP.text;

		// An empty preference name skips loading and leaves the service's current value untouched.
		if (!string.IsNullOrEmpty(GamePreferences.Instance.LastProfileName))
		{
			PlayerService.Instance.LoadedProfile = PlayerProfile.LoadProfile(GamePreferences.Instance.LastProfileName);
		}

		if (!string.IsNullOrEmpty(GamePreferences.Instance.LastWorldName))
		{
			GameWorldService.Instance.WorldSave = WorldSave.LoadWorld(GamePreferences.Instance.LastWorldName);
		}

		if (!string.IsNullOrEmpty(GamePreferences.Instance.LastServerName))
		{
			// LoadedServer stays null when no server name was saved.
			this.LoadedServer = GamePreferences.Instance.GetRecentServer(GamePreferences.Instance.LastServerName);
		}
	}

	public override void TransitionOn()
	{
		base.TransitionOn();

		if (PlayerService.Instance.LoadedProfile != null)
		{
			this.LastProfile.text = PlayerService.Instance.LoadedProfile.ProfileName;

			// A profile without a GUID is unloaded here, since both start methods build a Guid
			// from it.
			if (string.IsNullOrEmpty(PlayerService.Instance.LoadedProfile.ProfileGuid))
			{
				LogService.LogMessage(ELogChannel.Error, "Invalid GUID on profile " + PlayerService.Instance.LoadedProfile.ProfileName);
				PlayerService.Instance.LoadedProfile = null;
				this.LastProfile.text = lastProfileStart;
			}
		}
		else
		{
			this.LastProfile.text = lastProfileStart;
		}
		
		if (GameWorldService.Instance.WorldSave != null)
		{
			this.LastWorld.text = GameWorldService.Instance.WorldSave.WorldName;
		}
		else
		{
			this.LastWorld.text = lastWorldStart;
		}

		if (this.LoadedServer != null)
		{
			this.LastServer.text = this.LoadedServer.ServerName;
			this.LastServerIP.text = this.LoadedServer.IPAddress;
		}
		else
		{
			this.LastServer.text = lastServerStart;
			this.LastServerIP.text = lastServerIPStart;
		}
	}

	public void OnProfileButtonPressed()
	{
		UIService.Instance.DeactivateScreen(this.GetType());
		UIService.Instance.ActivateScreen(typeof(UIScreen_ChooseProfile));
	}

	public void OnWorldButtonPressed()
	{
		UIService.Instance.DeactivateScreen(this.GetType());
		UIService.Instance.ActivateScreen(typeof(UIScreen_ChooseWorld));
	}

	public void OnServerButtonPressed()
	{
		UIService.Instance.DeactivateScreen(this.GetType());
		UIService.Instance.ActivateScreen(typeof(UIScreen_ChooseServer));
	}

	public void OnPlayButtonPressed()
	{
		// Without both a loaded profile and a world the press is ignored.
		if (PlayerService.Instance.LoadedProfile != null && GameWorldService.Instance.WorldSave != null)
		{
			if (!string.IsNullOrEmpty(PlayerService.Instance.LoadedProfile.ProfileGuid))
			{
                UIService.Instance.ActivateScreen(typeof(UIScreen_BlackFade));
                UIService.Instance.DeactivateScreen(typeof(UIScreen_Intro));
                // The start runs 1.5 seconds later by Invoke, after the black fade screen is
                // activated and the intro screen deactivated.
                Invoke("StartServerGame", 1.5f);
            }
			else
			{
				LogService.LogMessage(ELogChannel.Error, "Invalid GUID on profile " + PlayerService.Instance.LoadedProfile.ProfileName);
			}
		}
	}

	/// <summary>
	/// Steps run in this order: the server starts before the player is activated, the world starts
	/// after the local player is set, and only then does the client connect to the local host
	/// address.
	/// </summary>
	private void StartServerGame()
	{
        UIService.Instance.DeactivateScreen(this.GetType());

        NetworkService.Instance.StartServer();

		// new Guid throws a FormatException if either stored string is not a valid GUID.
		Player player = PlayerService.Instance.ActivatePlayer(new Guid(PlayerService.Instance.LoadedProfile.ProfileGuid), new Guid(PlayerService.Instance.LoadedProfile.FactionGuid));
		PlayerService.Instance.SetLocalPlayer(player, PlayerService.Instance.LoadedProfile);

        
        GameWorldService.Instance.StartGameWorld();

        NetworkService.Instance.StartClient(NetworkService.Instance.LocalHostIPAddress);
    }

	public void OnJoinButtonPressed()
	{
		// Without both a loaded profile and a remembered server the press is ignored.
		if (PlayerService.Instance.LoadedProfile != null && this.LoadedServer != null)
		{
			if (!string.IsNullOrEmpty(PlayerService.Instance.LoadedProfile.ProfileGuid))
			{
                UIService.Instance.ActivateScreen(typeof(UIScreen_BlackFade));
                UIService.Instance.DeactivateScreen(typeof(UIScreen_Intro));
                Invoke("StartClientGame", 1.5f);
            }
			else
			{
				LogService.LogMessage(ELogChannel.Error, "Invalid GUID on profile " + PlayerService.Instance.LoadedProfile.ProfileName);
			}
		}
	}

	private void StartClientGame()
	{
		// Unlike the server path, the player is activated and set as local before this screen
		// closes, and no game world is started here.
		Player player = PlayerService.Instance.ActivatePlayer(new Guid(PlayerService.Instance.LoadedProfile.ProfileGuid), new Guid(PlayerService.Instance.LoadedProfile.FactionGuid));
		PlayerService.Instance.SetLocalPlayer(player, PlayerService.Instance.LoadedProfile);
		
		UIService.Instance.DeactivateScreen(this.GetType());

		NetworkService.Instance.StartClient(LoadedServer.IPAddress);
	}

	public void OnQuitButtonPressed()
	{
		Application.Quit();
	}
}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[AddComponentMenu("Scripts/Core/Services/PlayerService")]
public class PlayerService : GameService
{
	#region Singleton Variable
	public static PlayerService Instance { get; private set; }
	#endregion

	// We might later want to replace the Player with some kind of generic Actor type (the local player could for instance be controlling something other than a player ship)
	public Player LocalPlayer { get; protected set; }

	// The prefab used for player objects
	public Player PlayerPrefab;

	#region Profile Only Variables
	// This is the profile that is loaded from disk
	[HideInInspector]
	public PlayerProfile LoadedProfile;
	private const float ProfileAutoSaveFrequency = 25;
	#endregion

	#region Player Variables
	// Players are grouped into two dictionaries - the active ones are controlled by the server and exist in the game world. The inactive ones maintain all their data 
	// (and even have their own objects) but aren't actually running. The purpose of this system is to allow players to disconnect but continue to maintain their own data.
	// While it would be possible to keep match player data going even while they aren't in the world, we chose this approach as a matter of conserving resources.
	private Dictionary<Guid, Player> ActivePlayers;
	private Dictionary<Guid, Player> InactivePlayers;
	#endregion

	protected override void Init()
	{
		base.Init();

		// Set the singleton
		if (Instance != null)
		{
			LogService.LogMessage(ELogChannel.Error, "Should never have multiple instances of type: " + ToString());
		}
		Instance = this;

		// Initialize variables
		ActivePlayers	= new Dictionary<Guid, Player>();
		InactivePlayers	= new Dictionary<Guid, Player>();
	}

	private void OnApplicationQuit()
	{
		if (LoadedProfile != null)
		{
			LoadedProfile.SaveProfile();
		}
	}

	protected override void Update()
	{
		base.Update();
		if (GameWorldService.Instance.GameWorldStarted)
		{
			// Only active players are ticked, and only after the game world has started. Inactive
			// players keep their state but never update.
			foreach (Player player in ActivePlayers.Values)
			{
				if (player != null)
				{
					player.Update();
				}
			}
		}
	}

	/// <summary>
	/// Copies name and credits from the profile onto the player. The profile must be non-null,
	/// because it is read straight away.
	/// </summary>
	public void SetLocalPlayer(Player player, PlayerProfile profile)
	{
		LocalPlayer					= player;
		LocalPlayer.Profile			= profile;
		LocalPlayer.PlayerName		= profile.ProfileName;
		LocalPlayer.SetCredits(profile.Credits);

		// Autosave starts only once a local player is set, first firing after 25 seconds and then
		// every 25 seconds. It saves LoadedProfile, not the profile passed in here, so nothing is
		// written while LoadedProfile is null.
		InvokeRepeating("ProfileAutoSave", ProfileAutoSaveFrequency, ProfileAutoSaveFrequency);
	}

	private void ProfileAutoSave()
	{
		if (LoadedProfile != null)
		{
			LoadedProfile.SaveProfile();
		}
	}

	#region Player Management
	/// <summary>
	/// Returns the existing player when the guid is already active. Otherwise it moves the player
	/// from the inactive set or creates a new one, so a guid is never in both dictionaries. On a
	/// reused inactive player, factionGuid is ignored.
	/// </summary>
	public Player ActivatePlayer(Guid playerGuid, Guid factionGuid)
	{
		// See if this is already active, just return it
		if (ActivePlayers.ContainsKey(playerGuid))
		{
			return ActivePlayers[playerGuid];
		}

		// We will either get this from the inactive list or create a new one if the player has never been in this world
		Player player = null;
		if (!InactivePlayers.ContainsKey(playerGuid))
		{
			// Create a new player
			player = GameManager.Instance.InstantiateScriptableObject(PlayerPrefab, true) as Player;
			player.SetGuid(playerGuid);
			player.SetFactionGuid(factionGuid);
			// Only the server hands out network game IDs. On a client the player keeps whatever
			// GameID it already has.
			if (NetworkService.Instance.IsServer)
			{
				player.SetGameID(NetworkService.Instance.Server.GenerateNetworkID());
			}
		}
		else
		{
			player = InactivePlayers[playerGuid];
			InactivePlayers.Remove(playerGuid);
		}

		// Keyed by player.PlayerGuid, which SetGuid above made equal to playerGuid for new
		// players.
		ActivePlayers.Add(player.PlayerGuid, player);
		return player;
	}

	/// <summary>
	/// Moves a player to the inactive set without destroying it, so its data and object stay around
	/// for a later ActivatePlayer.
	/// </summary>
	public void DeactivatePlayer(Guid playerGuid)
	{
		if (!ActivePlayers.ContainsKey(playerGuid))
		{
			LogService.LogMessage(ELogChannel.Error, "Attempting to deactivate non-active player " + playerGuid);
			return;
		}

		Player player = ActivePlayers[playerGuid];
		ActivePlayers.Remove(playerGuid);
		InactivePlayers.Add(playerGuid, player);
	}

	/// <summary>
	/// Returns null and logs an error if the guid already exists in either set, so duplicates are
	/// never created.
	/// </summary>
	public Player CreateInactivePlayer(Guid playerGuid, Guid factionGuid)
	{
		// Make sure this doesn't already exist
		if (ActivePlayers.ContainsKey(playerGuid))
		{
			LogService.LogMessage(ELogChannel.Error, "Attempting to create an inactive player that is already active " + playerGuid);
			return null;
		}
		if (InactivePlayers.ContainsKey(playerGuid))
		{
			LogService.LogMessage(ELogChannel.Error, "Attempting to create an inactive player that is already created " + playerGuid);
			return null;
		}

		// Create the player
		Player player = GameManager.Instance.InstantiateScriptableObject(PlayerPrefab, true) as Player;
		player.SetGuid(playerGuid);
		player.SetFactionGuid(factionGuid);
		if (NetworkService.Instance.IsServer)
		{
			player.SetGameID(NetworkService.Instance.Server.GenerateNetworkID());
		}

		InactivePlayers.Add(playerGuid, player);
		return player;
	}

	public IEnumerable<Player> GetActivePlayers()
	{
		foreach (Player player in ActivePlayers.Values)
		{
			yield return player;
		}
	}

	public IEnumerable<Player> GetInactivePlayers()
	{
		foreach (Player player in InactivePlayers.Values)
		{
			yield return player;
		}
	}

	/// <summary>
	/// Linear search over both sets, active first. If nothing matches, it returns null.
	/// </summary>
	public Player GetPlayerByID(uint gameID)
	{
		foreach (Player player in ActivePlayers.Values)
		{
			if (player.GameID == gameID)
			{
				return player;
			}
		}

		foreach (Player player in InactivePlayers.Values)
		{
			if (player.GameID == gameID)
			{
				return player;
			}
		}

		return null;
	}

	public Player GetPlayerByGuid(Guid guid)
	{
		if (ActivePlayers.ContainsKey(guid))
		{
			return ActivePlayers[guid];
		}
		if (InactivePlayers.ContainsKey(guid))
		{
			return InactivePlayers[guid];
		}
		return null;
	}

	/// <summary>
	/// Compares references, not guids. A different Player object with the same guid counts as
	/// inactive.
	/// </summary>
	public bool IsPlayerActive(Player player)
	{
		foreach (Player p in ActivePlayers.Values)
		{
			if (p == player)	// Yes, the player scriptable object reference itself
			{
				return true;
			}
		}
		return false;
	}
	#endregion
}

using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

/// <summary>
/// One world on the hosting machine: stored as XML by XmlSerializer in one file per world name, so
/// the public fields are what is saved and loaded. While the world runs it tracks the live objects
/// that carry a SaveComponent, and SaveWorld snapshots them and every known player.
/// </summary>
public class WorldSave
{
	/// <summary>
	/// The world's record of a player, so saved objects can find their owner again by GUID.
	/// </summary>
	public class PlayerSaveData
	{
		public string PlayerGuid;
		public string FactionGuid;
		public string PlayerName;
	}

	public const string FileExtension = ".world";
	public static string SaveDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.Combine(GameManager.GameName, "Worlds"));

	public string WorldName;
	/// <summary>
	/// False until the world is first generated; after that the world is loaded from SaveObjects.
	/// </summary>
	public bool WorldGenerated;
	public List<PlayerSaveData> Players;
	public List<SaveGameObject> SaveObjects;

	// Live objects of the running world; never written to the file.
	private List<SaveComponent> liveSaveObjects;

	public WorldSave()
	{
		Players = new List<PlayerSaveData>();
		SaveObjects = new List<SaveGameObject>();
		liveSaveObjects = new List<SaveComponent>();
	}

	public static string GetSavePath(string worldName)
	{
		return Path.Combine(SaveDirectory, worldName + FileExtension);
	}

	#region SaveComponent Hooks
	public void OnSaveObjectSpawned(SaveComponent saveComponent)
	{
		if (saveComponent != null && !liveSaveObjects.Contains(saveComponent))
		{
			liveSaveObjects.Add(saveComponent);
		}
	}

	public void OnSaveObjectDestroyed(SaveComponent saveComponent)
	{
		liveSaveObjects.Remove(saveComponent);
	}
	#endregion

	#region Save and Load
	/// <summary>
	/// Returns null, and logs why, when the world does not exist or cannot be read.
	/// </summary>
	public static WorldSave LoadWorld(string worldName)
	{
		string path = GetSavePath(worldName);
		if (!File.Exists(path))
		{
			LogService.LogMessage(ELogChannel.Error, "World " + worldName + " not found at " + path);
			return null;
		}

		try
		{
			using (StreamReader fileStream = new StreamReader(path))
			{
				return new XmlSerializer(typeof(WorldSave)).Deserialize(fileStream) as WorldSave;
			}
		}
		catch (Exception ex)
		{
			LogService.LogMessage(ELogChannel.Error, "Error loading world " + worldName + ". " + ex.Message);
			return null;
		}
	}

	/// <summary>
	/// Snapshots every live save object and every player, active or not, then writes the world
	/// under its WorldName, replacing any earlier file of that name.
	/// </summary>
	public void SaveWorld()
	{
		SaveObjects.Clear();
		foreach (SaveComponent saveComponent in liveSaveObjects)
		{
			// Objects destroyed without being recycled are skipped.
			if (saveComponent != null)
			{
				saveComponent.SaveObject();
				SaveObjects.Add(saveComponent.SaveGameObject);
			}
		}

		Players.Clear();
		List<Player> players = new List<Player>(PlayerService.Instance.GetActivePlayers());
		players.AddRange(PlayerService.Instance.GetInactivePlayers());
		foreach (Player player in players)
		{
			PlayerSaveData playerSave = new PlayerSaveData();
			playerSave.PlayerGuid = player.PlayerGuid.ToString();
			playerSave.FactionGuid = player.Faction.ToString();
			playerSave.PlayerName = player.PlayerName;
			Players.Add(playerSave);
		}

		try
		{
			Directory.CreateDirectory(SaveDirectory);
			using (Stream fileStream = File.Open(GetSavePath(WorldName), FileMode.Create))
			{
				new XmlSerializer(GetType()).Serialize(fileStream, this);
			}
		}
		catch (Exception ex)
		{
			LogService.LogMessage(ELogChannel.Error, "Error while saving world " + WorldName + ". " + ex.Message);
		}
	}
	#endregion
}

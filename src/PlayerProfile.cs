using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using Lidgren.Network;

/// <summary>
/// The player's own data, kept on their machine: stored as XML by XmlSerializer in one file per
/// profile name, so the public fields are what is saved and loaded. It is also sent to the server
/// as the connection hail.
/// </summary>
public class PlayerProfile
{
	public const string FileExtension = ".profile";
	public static string SaveDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.Combine(GameManager.GameName, "Profiles"));

	public string ProfileName;
	public string ProfileGuid;
	/// <summary>
	/// Every player is a faction of their own, so this is a GUID of its own too.
	/// </summary>
	public string FactionGuid;
	public int Credits;
	public List<InventoryItemSaveData> InventoryData;

	/// <summary>
	/// A new profile gets fresh GUIDs; loading or reading one replaces them with the stored ones.
	/// </summary>
	public PlayerProfile()
	{
		ProfileGuid = Guid.NewGuid().ToString();
		FactionGuid = Guid.NewGuid().ToString();
		InventoryData = new List<InventoryItemSaveData>();
	}

	public static string GetSavePath(string profileName)
	{
		return Path.Combine(SaveDirectory, profileName + FileExtension);
	}

	/// <summary>
	/// Returns null, and logs why, when the profile does not exist or cannot be read.
	/// </summary>
	public static PlayerProfile LoadProfile(string profileName)
	{
		string path = GetSavePath(profileName);
		if (!File.Exists(path))
		{
			LogService.LogMessage(ELogChannel.Error, "Profile " + profileName + " not found at " + path);
			return null;
		}

		try
		{
			using (StreamReader fileStream = new StreamReader(path))
			{
				return new XmlSerializer(typeof(PlayerProfile)).Deserialize(fileStream) as PlayerProfile;
			}
		}
		catch (Exception ex)
		{
			LogService.LogMessage(ELogChannel.Error, "Error loading profile " + profileName + ". " + ex.Message);
			return null;
		}
	}

	/// <summary>
	/// Writes the profile under its ProfileName, replacing any earlier file of that name.
	/// </summary>
	public void SaveProfile()
	{
		try
		{
			Directory.CreateDirectory(SaveDirectory);
			using (Stream fileStream = File.Open(GetSavePath(ProfileName), FileMode.Create))
			{
				new XmlSerializer(GetType()).Serialize(fileStream, this);
			}
		}
		catch (Exception ex)
		{
			LogService.LogMessage(ELogChannel.Error, "Error while saving profile " + ProfileName + ". " + ex.Message);
		}
	}

	#region Network
	/// <summary>
	/// The layout ReadProfileData expects: name, GUIDs, credits, then the inventory count and each
	/// stack's prefab ID and count.
	/// </summary>
	public void WriteProfileData(NetOutgoingMessage msg)
	{
		msg.Write(ProfileName);
		msg.Write(ProfileGuid);
		msg.Write(FactionGuid);
		msg.Write(Credits);
		msg.Write(InventoryData.Count);
		foreach (InventoryItemSaveData item in InventoryData)
		{
			msg.Write(item.PrefabID);
			msg.Write(item.Count);
		}
	}

	public void ReadProfileData(NetIncomingMessage msg)
	{
		ProfileName = msg.ReadString();
		ProfileGuid = msg.ReadString();
		FactionGuid = msg.ReadString();
		Credits = msg.ReadInt32();
		InventoryData.Clear();
		for (int count = msg.ReadInt32(); count > 0; count--)
		{
			InventoryItemSaveData item = new InventoryItemSaveData();
			item.PrefabID = msg.ReadInt32();
			item.Count = msg.ReadInt32();
			InventoryData.Add(item);
		}
	}
	#endregion
}

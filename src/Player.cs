using UnityEngine;
using System;
using System.Collections.Generic;
using Lidgren.Network;

/// <summary>
/// One person in the game world, on the server and on every client: who they are, their faction and
/// credits, the ship they control and their station. On the server it also tracks which network
/// objects are relevant to the player and which the player's client already knows.
/// </summary>
public class Player : PooledScriptableObject
{
	#region Private ENetworkMessageID
	private enum ENetworkMessageID : byte
	{
		Credits = 0
	}
	#endregion

	#region Inspector Assigned
	/// <summary>
	/// The station kind the player builds; its control center must be the first piece.
	/// </summary>
	public SSManagerComponent SpaceStationPrefab;
	/// <summary>
	/// Objects closer than this to the controlled ship are relevant, or closer than its radar
	/// range when that reaches further.
	/// </summary>
	public float RelevancyRange;
	public float PingMapDuration;
	public string PingMapSoundName;
	public AudioClip GainedCreditsSound;
	#endregion

	#region Properties
	public Guid PlayerGuid { get; private set; }
	/// <summary>
	/// Handed out by the server, and the same on every machine.
	/// </summary>
	public uint GameID { get; private set; }
	public string PlayerName { get; set; }
	public Guid Faction { get; private set; }
	/// <summary>
	/// The faction as FactionComponent keys it: the hash of the faction GUID's string.
	/// </summary>
	public int FactionID { get; private set; }
	public int CurrentCredits { get; private set; }
	public PlayerProfile Profile { get; set; }
	public PlayerControllerComponent Controlled { get; private set; }
	public SSManagerComponent SpaceStation { get; private set; }
	/// <summary>
	/// On the server, the connection of this player's client.
	/// </summary>
	public NetConnection ClientNetConnection { get; private set; }

	public bool IsLocalPlayer
	{
		get { return PlayerService.Instance.LocalPlayer == this; }
	}
	#endregion

	private HashSet<GameObject> relevantObjects;
	private HashSet<NetworkComponent> knownObjects;
	private List<NetworkComponent> knownObjectsNoLongerRelevant;

	public override void Init()
	{
		base.Init();

		relevantObjects = new HashSet<GameObject>();
		knownObjects = new HashSet<NetworkComponent>();
		knownObjectsNoLongerRelevant = new List<NetworkComponent>();
	}

	/// <summary>
	/// Drops relevant objects that were destroyed or went back to the pool since they were added.
	/// </summary>
	public void Update()
	{
		relevantObjects.RemoveWhere(obj => obj == null || !obj.activeSelf);
	}

	#region Identity
	public void SetGuid(Guid guid)
	{
		PlayerGuid = guid;
	}

	public void SetGameID(uint gameID)
	{
		GameID = gameID;
	}

	public void SetFactionGuid(Guid factionGuid)
	{
		Faction = factionGuid;
		FactionID = factionGuid.ToString().GetHashCode();
	}

	/// <summary>
	/// The ship left behind (a wreck after a respawn, an old ship) is detached and keeps only its
	/// LastPlayerGameID. The new ship flies under the player's faction, as the player's station
	/// does (FactionID is read on both: AI and city targeting, the HUD's hostility).
	/// </summary>
	public void SetControlled(PlayerControllerComponent controlled)
	{
		if (Controlled != null && Controlled != controlled)
		{
			Controlled.DetachFromPlayer();
		}
		Controlled = controlled;

		FactionComponent faction = (controlled != null) ? controlled.GetComponent<FactionComponent>() : null;
		if (faction != null)
		{
			faction.SetFaction(Faction.ToString());
		}
	}

	public void SetSpaceStation(SSManagerComponent station)
	{
		SpaceStation = station;
	}

	public void ClearSpaceStation()
	{
		SpaceStation = null;
	}
	#endregion

	#region Credits
	/// <summary>
	/// Adds a signed amount; only the server should change credits, and it tells the player's
	/// client.
	/// </summary>
	public void ModifyCredits(int amount)
	{
		SetCredits(CurrentCredits + amount);
	}

	/// <summary>
	/// Also stores the credits in the profile, and for the local player in the loaded profile that
	/// is saved to disk. On the server the new amount is sent to the player's client.
	/// </summary>
	public void SetCredits(int credits)
	{
		CurrentCredits = credits;

		if (Profile != null)
		{
			Profile.Credits = credits;
		}
		if (IsLocalPlayer && PlayerService.Instance.LoadedProfile != null)
		{
			PlayerService.Instance.LoadedProfile.Credits = credits;
		}

		SendReliableMessageToClient((byte)ENetworkMessageID.Credits);
	}
	#endregion

	#region Relevancy
	public float GetRelevancyRange()
	{
		if (Controlled != null && Controlled.RadarRange.CurrentValue > RelevancyRange)
		{
			return Controlled.RadarRange.CurrentValue;
		}
		return RelevancyRange;
	}

	public bool IsRelevant(GameObject obj)
	{
		return obj != null && relevantObjects.Contains(obj);
	}

	/// <summary>
	/// An object that stops being relevant while the client knows it is queued so the server can
	/// tell the client to remove it.
	/// </summary>
	public void SetIsRelevant(GameObject obj, bool relevant)
	{
		if (obj == null)
		{
			return;
		}

		if (relevant)
		{
			relevantObjects.Add(obj);
		}
		else if (relevantObjects.Remove(obj))
		{
			NetworkComponent netComponent = obj.GetComponent<NetworkComponent>();
			if (netComponent != null && IsKnown(netComponent) && !knownObjectsNoLongerRelevant.Contains(netComponent))
			{
				knownObjectsNoLongerRelevant.Add(netComponent);
			}
		}
	}

	public IEnumerable<GameObject> GetRelevantGameObjects()
	{
		foreach (GameObject obj in relevantObjects)
		{
			if (obj != null && obj.activeSelf)
			{
				yield return obj;
			}
		}
	}

	public bool IsKnown(NetworkComponent component)
	{
		return component != null && knownObjects.Contains(component);
	}

	public void SetIsKnown(NetworkComponent component, bool known)
	{
		if (known)
		{
			knownObjects.Add(component);
		}
		else
		{
			knownObjects.Remove(component);
		}
	}

	/// <summary>
	/// Objects queued by SetIsRelevant that the client still knows.
	/// </summary>
	public IEnumerable<NetworkComponent> GetKnownObjectsNoLongerRelevant()
	{
		foreach (NetworkComponent component in knownObjectsNoLongerRelevant)
		{
			if (IsKnown(component))
			{
				yield return component;
			}
		}
	}

	public void ClearKnownObjectsNoLongerRelevant()
	{
		knownObjectsNoLongerRelevant.Clear();
	}
	#endregion

	#region Network
	public void SetClientNetConnection(NetConnection connection)
	{
		ClientNetConnection = connection;
	}

	/// <summary>
	/// The client is gone: nothing is known to it any more, so a later connection gets every object
	/// sent again.
	/// </summary>
	public void OnDisconnected()
	{
		ClientNetConnection = null;
		relevantObjects.Clear();
		knownObjects.Clear();
		knownObjectsNoLongerRelevant.Clear();
	}

	/// <summary>
	/// What other clients learn about this player; the faction GUID is sent before it.
	/// </summary>
	public void WriteNetworkInitializationData(NetOutgoingMessage msg)
	{
		msg.Write(GameID);
		msg.Write(PlayerName);
	}

	public void ReadNetworkInitializationData(NetIncomingMessage msg)
	{
		SetGameID(msg.ReadUInt32());
		PlayerName = msg.ReadString();
	}

	/// <summary>
	/// Sent from the server to this player's own client only; the host's local player has no
	/// remote client to tell.
	/// </summary>
	private void SendReliableMessageToClient(byte messageID)
	{
		if (NetworkService.Instance.IsServer && ClientNetConnection != null && !IsLocalPlayer)
		{
			NetServer netServer = NetworkService.Instance.Server.NetServer;
			NetOutgoingMessage msg = netServer.CreateMessage();
			// Header order is type byte, game ID, message ID, as the client reads it.
			msg.Write((byte)ENetworkGameMessageType.ServerPlayerReliableMessage);
			msg.Write(GameID);
			msg.Write(messageID);
			WriteReliableMessageToClientData(msg, messageID);
			netServer.SendMessage(msg, ClientNetConnection, NetDeliveryMethod.ReliableOrdered, (int)EChannelType.GenericReliableSequenced);
		}
	}

	private void WriteReliableMessageToClientData(NetOutgoingMessage msg, byte messageID)
	{
		switch ((ENetworkMessageID)messageID)
		{
			case ENetworkMessageID.Credits:
				msg.Write(CurrentCredits);
				break;
		}
	}

	public void ReadReliableMessageFromServerData(NetIncomingMessage msg, byte messageID)
	{
		switch ((ENetworkMessageID)messageID)
		{
			case ENetworkMessageID.Credits:
				SetCredits(msg.ReadInt32());
				break;
		}
	}

	/// <summary>
	/// Clients send no player messages yet, so any that arrives is logged and dropped.
	/// </summary>
	public void ReadReliableMessageFromClientData(NetIncomingMessage msg, byte messageID)
	{
		LogService.LogMessage(ELogChannel.Warning, "Unknown player message " + messageID + " from the client of player " + PlayerName);
	}
	#endregion
}

/*
 * Gives a game object a network identity and throttles how often updates go to each player. On the
 * server, Init takes a fresh ID from the server and registers the object with NetworkService
 * through SetNetworkID. ClearNetworkID unregisters the object before resetting its ID to 0.
 * Objects without a MovementComponent replicate position and Euler rotation as six floats, written
 * and read in the same order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Lidgren.Network;

public class NetworkComponent : GameComponent
{
	// Invalid Network ID
	const uint InvalidNetworkID = 0;

	/// <summary>
	/// Keyed by player GameID; holds the Time.time at which the last update was sent to that
	/// player.
	/// </summary>
	Dictionary<uint, float> LastUpdateTimes;

	List<uint> requiredNetworkObjectIDs;

	/// <summary>
	/// About 0.0667 seconds, so each player gets at most about 15 updates per second.
	/// </summary>
	public readonly float NetworkUpdateFrequency = 1.0f / 15.0f;

	// Getter and Setter Methods
	public uint NetworkID { get; private set; }
	public bool DisablePositionReplication { get; set; }

	protected override void Awake()
	{
		base.Awake();

		// Recycle clears this list rather than recreating it, while LastUpdateTimes is rebuilt on
		// every Init.
		requiredNetworkObjectIDs = new List<uint>();
	}

	protected override void Init()
	{
		base.Init();

		// Set Network ID to invalid
		NetworkID = InvalidNetworkID;

		LastUpdateTimes = new Dictionary<uint, float>();

		// Get unique network ID if server
		if (NetworkService.Instance.IsServer)
		{
			SetNetworkID(NetworkService.Instance.Server.GenerateNetworkID());
		}	
	}


	public override void Recycle() {
		base.Recycle();
		requiredNetworkObjectIDs.Clear();
	} 

	// Add Required NetworkObject to update List
	public void AddRequiredNetworkObject(NetworkComponent networkComponent)
	{
		// Duplicates are ignored. The ID is read at call time, so a component without an ID yet is
		// stored as 0.
		if (networkComponent != null && requiredNetworkObjectIDs.Contains(networkComponent.NetworkID) == false)
		{
			requiredNetworkObjectIDs.Add(networkComponent.NetworkID);
		}
	}

	// Remove Required NetworkObject from update List
	public void RemoveRequiredNetworkObject(NetworkComponent networkComponent)
	{
		if (networkComponent != null)
		{
			requiredNetworkObjectIDs.Remove(networkComponent.NetworkID);
		}
	}

	// Set Network ID
	public void SetNetworkID(uint id)
	{
		// The ID can be set only once: the call is ignored if an ID is already set or if id is 0.
		// Call ClearNetworkID first to change it.
		if (NetworkID == InvalidNetworkID && id != InvalidNetworkID)
		{
			NetworkID = id;

			NetworkService.Instance.OnNetworkObjectAdded(this);
		}
	}

	// Clear Network ID
	public void ClearNetworkID()
	{
		if (NetworkID != InvalidNetworkID)
		{
			// Unregisters while NetworkID still holds the old value.
			NetworkService.Instance.OnNetworkObjectRemoved(this);

			NetworkID = InvalidNetworkID;
		}
	}

	public bool IsAuthoritative()
	{
		// The server is authoritative over every object; a client is authoritative only over
		// objects controlled by its local player.
		if (NetworkService.Instance.IsServer)
		{
			return true;
		}

		PlayerControllerComponent playerController = GetComponent<PlayerControllerComponent>();
		if (playerController != null && playerController.Player != null && playerController.Player.IsLocalPlayer == true)
		{
			return true;
		}

		return false;
	}

	public bool ShouldSendPlayerUpdate(Player player)
	{
		if (player != null)
		{
			// The first send to a player is always allowed. If the last send was at 2.00, then at
			// 2.05 the elapsed 0.05 is under 0.0667, so this returns false; at 2.07 it returns
			// true. Call OnPlayerUpdateSent after sending to restart the window.
			if (LastUpdateTimes.ContainsKey (player.GameID) == false || Time.time - LastUpdateTimes[player.GameID] > NetworkUpdateFrequency) {
				return true;
			}
		}

		return false;
	}

	public void OnPlayerUpdateSent(Player player)
	{
		if (player != null)
		{
			LastUpdateTimes [player.GameID] = Time.time;
		}
	}

	// Check if a valid network ID has been set
	public bool HasValidNetworkID()
	{
		return NetworkID != InvalidNetworkID;
	}

	public override void WriteNetworkInitializationData(NetOutgoingMessage msg)
	{
		// These conditions must match ReadNetworkInitializationData, or the reader and writer
		// disagree on how many floats the message holds.
		if (msg != null && !DisablePositionReplication && GetComponent<MovementComponent>() == null)
		{		
			msg.Write (gameObject.transform.position.x);
			msg.Write (gameObject.transform.position.y);
			msg.Write (gameObject.transform.position.z);
			msg.Write (gameObject.transform.rotation.eulerAngles.x);
			msg.Write (gameObject.transform.rotation.eulerAngles.y);
			msg.Write (gameObject.transform.rotation.eulerAngles.z);
		}
	}

	public override void ReadNetworkInitializationData(NetIncomingMessage msg)
	{
		if (msg != null && !DisablePositionReplication && GetComponent<MovementComponent>() == null)
		{
			// C# evaluates arguments left to right, so x, y, z are read in the order they were
			// written.
			transform.position = new Vector3 (msg.ReadFloat (), msg.ReadFloat (), msg.ReadFloat ());
			transform.rotation = Quaternion.Euler (msg.ReadFloat (), msg.ReadFloat (), msg.ReadFloat ());
		}
	}

	// Get Required NetworkObject List
	public IEnumerable<uint> GetRequiredNetworkObjects()
	{
		// Yields lazily, so changing the list during enumeration throws.
		foreach( uint id in requiredNetworkObjectIDs ) {
			yield return id;
		}
	}
}

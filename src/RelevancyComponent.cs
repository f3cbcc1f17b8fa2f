/*
 * Decides whether an object is relevant to players and records that on each Player. The check runs
 * once at PostInit and then every second while the component is enabled. On the server it tests
 * every active player and can destroy or recycle the object when none find it relevant. On a
 * client it tests only the local player and never destroys anything. A change in the overall
 * result fires OnRelevancyChanged. IsRelevantOverride forces relevance and is replicated to
 * clients in initialization data and by reliable message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;

public class RelevancyComponent : GameComponent
{
	#region Private ENetworkMessageID
	private enum ENetworkMessageID : byte
	{
		IsRelevantOverride = 0
	}
	#endregion

	private const float RelevancyCheckFrequency = 1.0f;

	public delegate void RelevancyChangedDelegate(bool relevant);

	/// <summary>
	/// When set, a player who has once found the object relevant keeps it relevant regardless of
	/// distance.
	/// </summary>
	public bool AlwaysRelevantOnceDiscovered;
	public bool DestroyIfNotRelevant;
	/// <summary>
	/// Seconds to wait before destroying an object that no player finds relevant. Zero or less
	/// destroys it on the first such check.
	/// </summary>
	public float NotRelevantDestroyDelay;
	public FloatOverride RelevancyRangeOverride;
	public RelevancyChangedDelegate OnRelevancyChanged;

	private List<Player> discoveredBy;
	public bool IsRelevant{ get; private set; }
	public bool IsRelevantOverride{ get; private set; }

	#region GameComponent Implementation
	protected override void Awake()
	{
		base.Awake();

		discoveredBy = new List<Player>();
	}

	protected override void PostInit()
	{
		base.PostInit();

		CheckRelevancy();
	}

	public override void Recycle()
	{
		base.Recycle();

		IsRelevant = false;
		IsRelevantOverride = false;
		// Subscribers are dropped on recycle, so a reused object must be subscribed again.
		OnRelevancyChanged = null;
		discoveredBy.Clear();
		CancelInvoke("NotRelevantDestroy");
	}
	#endregion


	#region Main Methods
	private void OnEnable()
	{
		InvokeRepeating("CheckRelevancy", RelevancyCheckFrequency, RelevancyCheckFrequency);
	}

	private void OnDisable()
	{		
		CancelInvoke("CheckRelevancy");
	}

	/// <summary>
	/// Acts only when the player does not already count the object relevant. It then records the
	/// player as a discoverer and marks the object relevant for them.
	/// </summary>
	protected virtual void OnRelevantToPlayer(Player player)
	{
		if (player != null && !player.IsRelevant(gameObject))
		{
			if (!discoveredBy.Contains(player))
			{
				discoveredBy.Add(player);
			}

			player.SetIsRelevant(gameObject, true);
		}
	}

	protected virtual void CheckRelevancy()
	{
		bool isRelevant = false;

		if (NetworkService.Instance.IsServer)
		{
			IEnumerable<Player> players = PlayerService.Instance.GetActivePlayers();

			foreach (Player player in players)
			{
				// Players with no controlled object are skipped, and their relevancy entries are
				// left untouched.
				if (player != null && player.Controlled != null)
				{
					if (IsRelevantOverride)
					{
						OnRelevantToPlayer(player);
						isRelevant = true;
					}
					else if (AlwaysRelevantOnceDiscovered && discoveredBy.Contains(player))
					{
						OnRelevantToPlayer(player);
						isRelevant = true;
					}
					else
					{
						// Ok for clients to not report being destroyed even if they're mis-predicted.
						PlayerControllerComponent pcc = GetComponent<PlayerControllerComponent>();

						// The object this player last controlled stays relevant to them at any
						// distance.
						if (pcc != null && pcc.LastPlayerGameID == player.GameID)
						{
							OnRelevantToPlayer(player);
							isRelevant = true;
						}
						else
						{
							// The override can only widen the range. Squared distances avoid a
							// square root: with range 100 the limit is 10000, so an object 99
							// units away (9801) is relevant and one 101 units away (10201) is not.
							float relevancyRange = player.GetRelevancyRange();

							if (RelevancyRangeOverride.UseOverride && RelevancyRangeOverride.Value > relevancyRange)
							{
								relevancyRange = RelevancyRangeOverride.Value;
							}

							if ((transform.position - player.Controlled.transform.position).sqrMagnitude < relevancyRange * relevancyRange)
							{
								OnRelevantToPlayer(player);
								isRelevant = true;
							}
							else
							{
								player.SetIsRelevant(gameObject, false);
							}
						}
					}
				}
			}

			// Any relevant player cancels a pending destroy, so an object that comes back into
			// range before the delay ends survives.
			if (isRelevant)
			{
				CancelInvoke("NotRelevantDestroy");
			}
			else if (DestroyIfNotRelevant)
			{
				if (NotRelevantDestroyDelay > 0.0f)
				{
					// Queued once; later irrelevant checks leave the pending destroy to run.
					if (!IsInvoking("NotRelevantDestroy"))
					{
						Invoke("NotRelevantDestroy", NotRelevantDestroyDelay);
					}
				}
				else
				{
					NotRelevantDestroy();
				}
			}
		}
		else if (PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null)
		{
			if (IsRelevantOverride)
			{
				OnRelevantToPlayer(PlayerService.Instance.LocalPlayer);
				isRelevant = true;
			}
			else if (AlwaysRelevantOnceDiscovered && discoveredBy.Contains(PlayerService.Instance.LocalPlayer))
			{
				OnRelevantToPlayer(PlayerService.Instance.LocalPlayer);
				isRelevant = true;
			}
			else
			{
				// Locally predict objects being destroyed.
				PlayerControllerComponent pcc = GetComponent<PlayerControllerComponent>();

				if (pcc != null && pcc.LastPlayerGameID == PlayerService.Instance.LocalPlayer.GameID)
				{
					OnRelevantToPlayer(PlayerService.Instance.LocalPlayer);
					isRelevant = true;
				}
				else
				{
					float relevancyRange = PlayerService.Instance.LocalPlayer.GetRelevancyRange();

					if (RelevancyRangeOverride.UseOverride && RelevancyRangeOverride.Value > relevancyRange)
					{
						relevancyRange = RelevancyRangeOverride.Value;
					}

					if ((transform.position - PlayerService.Instance.LocalPlayer.Controlled.transform.position).sqrMagnitude < relevancyRange * relevancyRange)
					{
						OnRelevantToPlayer(PlayerService.Instance.LocalPlayer);
						isRelevant = true;
					}
					else
					{
						PlayerService.Instance.LocalPlayer.SetIsRelevant(gameObject, false);
					}
				}
			}
		}

		// The event fires only on a change, so repeated checks with the same outcome stay silent.
		if (isRelevant != IsRelevant)
		{
			IsRelevant = isRelevant;

			if (OnRelevancyChanged != null)
			{
				OnRelevancyChanged(IsRelevant);
			}
		}
	}

	private void NotRelevantDestroy()
	{
		LogService.LogMessage(ELogChannel.GameObject, "GameObject " + gameObject.name + " is no longer relevant to any players and is being destroyed.");
		GameManager.Instance.DestroyOrRecycleObject(gameObject);
	}

	/// <summary>
	/// Only a change is applied, and only the server forwards it; clients receive it through
	/// ReadReliableMessageFromServerData.
	/// </summary>
	public void SetIsRelevantOverride(bool relevantOverride)
	{
		if (relevantOverride != IsRelevantOverride)
		{
			IsRelevantOverride = relevantOverride;

			// Notify clients as well whenever this value changes.
			if (NetworkService.Instance.IsServer)
			{
				SendReliableMessageToClients((byte)ENetworkMessageID.IsRelevantOverride);
			}
		}
	}
	#endregion


	#region Network Initialization
	/// <summary>
	/// Carries the current override to newly initialized clients, because the reliable message is
	/// sent only when the value changes.
	/// </summary>
	public override void WriteNetworkInitializationData(NetOutgoingMessage msg)
	{
		if (msg != null)
		{
			msg.Write(IsRelevantOverride);
		}
	}

	public override void ReadNetworkInitializationData(NetIncomingMessage msg)
	{
		if (msg != null)
		{
			IsRelevantOverride = msg.ReadBoolean();
		}
	}
	#endregion


	#region Reliable Network Messages
	protected override void WriteReliableMessageToClientData(NetOutgoingMessage msg, byte messageID)
	{
		ENetworkMessageID networkMessageID = (ENetworkMessageID)messageID;

		switch (networkMessageID)
		{
			case ENetworkMessageID.IsRelevantOverride:
			{
				msg.Write(IsRelevantOverride);
			}
			break;
		}
	}

	public override void ReadReliableMessageFromServerData(NetIncomingMessage msg, byte messageID)
	{
		ENetworkMessageID networkMessageID = (ENetworkMessageID)messageID;

		switch (networkMessageID)
		{
			case ENetworkMessageID.IsRelevantOverride:
			{
				IsRelevantOverride = msg.ReadBoolean();
			}
			break;

		}
	}
	#endregion
}

using Lidgren.Network;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Components of this class are effects that spawn special mining shuttle ships to collect loot from wreckage.
/// </summary>
public class SpecialAction_LaunchMiningShuttle : SpecialAction_Aimed
{
	// how many shuttles can be out at once, and which shuttle is launched
	public int MaxShuttles;
	public GameObject ShuttlePrefab;

	// tracking variables
	private List<SoftReference<GameObject>> activeShuttles;

	// networking
	private enum ENetworkMessageID
	{
		ShuttleCount = 0,
	}

	/// <summary>
	/// The server owns this count. Clients only receive it through the ShuttleCount reliable
	/// message.
	/// </summary>
	public int AvailableShuttles { get; private set; }

	protected override void Awake()
	{
		// parent
		base.Awake();

		// hide on the HUD
		IsHiddenOnHUD = true;

		// initialze for no shuttles
		activeShuttles = new List<SoftReference<GameObject>>();
	}

	protected override void PostInit()
	{
		// parent
		base.PostInit();

		// start out with max shuttles
		AvailableShuttles = MaxShuttles;
	}

	/// <summary>
	/// AvailableShuttles is not changed here. PostInit is what resets it to MaxShuttles.
	/// </summary>
	public override void Recycle()
	{
		// parent
		base.Recycle();

		// clear shuttle tracking
		activeShuttles.Clear();
		CancelInvoke("CheckShuttles");
	}

	public override bool CanStart(bool replicated)
	{
		// parent
		if(!base.CanStart(replicated))
		{
			return false;
		}

		// verify that we have a valid parent to attach to
		if(Component == null)
		{
			return false;
		}

		// verify that we have inventory to store recovered items in
		if(Component.GetComponent<InventoryComponent>() == null)
		{
			return false;
		}

		// verify that we have an available shuttle
		if(AvailableShuttles < 1)
		{
			ShowUIMessage("No available drones");
			return false;
		}

		// what are we trying to mine?
		CalculateAim(replicated);
		// CalculateAim fills cachedTarget, so it must run before this read.
		GameObject target = cachedTarget.GetObject();
		if(target == null)
		{
			return false;
		}

		// make sure the target is dead
		DamageComponent damage = target.GetComponent<DamageComponent>();
		// Targets without a DamageComponent are treated as already dead and can be salvaged.
		if(damage != null && !damage.IsDead())
		{
			return false;
		}
		
		// make sure it has something to offer
		InventoryComponent inventory = target.GetComponent<InventoryComponent>();
		if(inventory == null || inventory.UsedSpace == 0)
		{
			ShowUIMessage("Nothing to salvage");
			return false;
		}

		// check for a valid range
		if((Component.transform.position - target.transform.position).sqrMagnitude > Range * Range)
		{
			ShowUIMessage("Out of range");
			return false;
		}

		// success
		return true;
	}

	private void ShowUIMessage(string text)
	{
		// inform the local player why the action can't start
		if(PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null && PlayerService.Instance.LocalPlayer.Controlled.gameObject == Component.gameObject)
		{
			UIScreen_HUD hud = UIService.Instance.GetScreen<UIScreen_HUD>();
			UIQuickMessage quickMessageInstance = hud.CreateQuickMessage(hud.QuickMessage.gameObject);
			if(quickMessageInstance != null)
			{
				quickMessageInstance.Label.text = text;
				quickMessageInstance.Label.color = Color.red;
			}
		}
	}

	public override void StartAction(bool replicated)
	{
		// parent
		base.StartAction(replicated);

		// server performs this action and then updates the client
		if(NetworkService.Instance.IsServer)
		{
			// look up the salvage target
			CalculateAim(replicated);
			GameObject target = cachedTarget.GetObject();
			if(target != null)
			{
				// instantiate the game object locally
				GameObject instanceObject = GameManager.Instance.InstantiateGameObject(ShuttlePrefab, transform.position, transform.rotation, true);
				if(instanceObject != null)
				{
					// assign valid targets
					AIControllerComponent_Ship_MiningShuttle aiComponent = instanceObject.GetComponent<AIControllerComponent_Ship_MiningShuttle>();
					if(aiComponent != null)
					{
						aiComponent.ReturnTarget = SoftReferenceService.Instance.GetSoftRef(Component.gameObject);
						aiComponent.MiningTarget = SoftReferenceService.Instance.GetSoftRef(target);
					}

					// add to list of active drones
					activeShuttles.Add(SoftReferenceService.Instance.GetSoftRef(instanceObject));

					// update available drones
					SetAvailableShuttleCount(AvailableShuttles - 1);

					// periodically check on the drones
					InvokeRepeating("CheckShuttles", 0.5f, 0.5f);
				}
			}
		}
	}

	private void CheckShuttles()
	{
		// check for any invalid shuttles and drop them
		for(int i=activeShuttles.Count-1; i>=0; --i)
		{
			GameObject instanceObject = activeShuttles[i].GetObject();
			if(instanceObject == null)
			{
				activeShuttles.RemoveAt(i);
			}
		}

		// nothing left?
		if(activeShuttles.Count == 0)
		{
			CancelInvoke("CheckShuttles");
		}

		// update the available count
		SetAvailableShuttleCount(MaxShuttles - activeShuttles.Count);
	}

	private void SetAvailableShuttleCount(int count)
	{
		// A message is sent only when the value actually changes.
		if(AvailableShuttles != count)
		{
			// set the count
			AvailableShuttles = count;

			// send a reliable message
			if(NetworkService.Instance.IsServer)
			{
				SendReliableMessageToClients((byte)ENetworkMessageID.ShuttleCount);
			}
		}
	}

	/// <summary>
	/// The payload is a single int32, which must match ReadReliableMessageFromServerData.
	/// </summary>
	protected override void WriteReliableMessageToClientData(NetOutgoingMessage msg, byte messageID)
	{
		// what type of message?
		ENetworkMessageID type = (ENetworkMessageID)messageID;
		switch(type)
		{
			case ENetworkMessageID.ShuttleCount:
			{
				// how many shuttles are available

				// write
				msg.Write(AvailableShuttles);
			}
			break;

			default:
			{
				// unknown
				return;
			}
		}
	}

	public override void ReadReliableMessageFromServerData(NetIncomingMessage msg, byte messageID)
	{
		// what type of message?
		ENetworkMessageID type = (ENetworkMessageID)messageID;
		switch(type)
		{
			case ENetworkMessageID.ShuttleCount:
			{
				// read
				AvailableShuttles = msg.ReadInt32();
			}
			break;

			default:
			{
				// unknown
				return;
			}
		}
	}

}

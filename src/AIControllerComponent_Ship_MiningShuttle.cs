/*
 * Docks a mining shuttle, handing over its cargo and removing it. DockShuttle acts once per life,
 * guarded by DockCompleted, which Recycle resets. On the server it moves inventory to
 * ReturnTarget, sends clients a reliable Docked message, then destroys or recycles the shuttle.
 * Clients reach DockShuttle through that message and only set the flag and play the sound.
 */
using System.Collections.Generic;
using Lidgren.Network;
using UnityEngine;

public class AIControllerComponent_Ship_MiningShuttle : AIControllerComponent_Ship
{
	/// <summary>
	/// Sent as a byte and cast back when it arrives, so the order of the values must match on
	/// server and client.
	/// </summary>
	enum ENetworkMessageID
	{
		Docked,
	}

	/// <summary>
	/// Pairs an item with the amount the target inventory took.
	/// </summary>
	struct TransferedInventoryAmount
	{
		public InventoryItem Item;
		public int Amount;
	}

	public SoftReference<GameObject> MiningTarget;
	public SoftReference<GameObject> ReturnTarget;

	public AudioSource LaunchSound;
	public AudioClip DockSound;

	public bool DockCompleted { get; private set; }
	public float ReturnRange;

	protected override void PostInit()
	{
		base.PostInit();

		if(LaunchSound != null)
		{
			LaunchSound.Play();
		}
	}

	public override void Recycle()
	{
		base.Recycle();
		DockCompleted = false;
	}

	public void DockShuttle()
	{
		if(!DockCompleted)
		{
			DockCompleted = true;

			if(DockSound != null)
			{
				NGUITools.PlaySound(DockSound);
			}

			// Only the server moves inventory and removes the shuttle.
			if (NetworkService.Instance.IsServer)
			{
				TransferInventory(ReturnTarget.GetObject(), this.gameObject);

				SendReliableMessageToClients((byte)ENetworkMessageID.Docked);

				GameManager.Instance.DestroyOrRecycleObject(this.gameObject);
			}
		}
	}

	/// <summary>
	/// Works in two passes: it first adds every item to the target and records the amount
	/// AddInventoryItem returns, then removes those amounts, so the source is not changed inside
	/// the first loop. Example: 50 units offered and 30 taken leaves 20 in the shuttle.
	/// </summary>
	public void TransferInventory(GameObject target, GameObject source)
	{
		InventoryComponent targetInventoryComponent = target.GetComponent<InventoryComponent>();
		if(targetInventoryComponent != null)
		{
			InventoryComponent sourceInventoryComponent = source.GetComponent<InventoryComponent>();
			if(sourceInventoryComponent != null)
			{
				List<TransferedInventoryAmount> transferedItemAmounts = new List<TransferedInventoryAmount>();
				foreach(InventoryItem item in sourceInventoryComponent.GetInventoryItems())
				{
					if(item != null)
					{
						TransferedInventoryAmount transferedItem = new TransferedInventoryAmount();
						transferedItem.Item = item;
						transferedItem.Amount = targetInventoryComponent.AddInventoryItem(item, item.Quantity, true);
						transferedItemAmounts.Add(transferedItem);
					}
				}

				// Remove the transfered items from the source
				for(int i = 0; i < transferedItemAmounts.Count; i++)
				{
					sourceInventoryComponent.RemoveInventoryItem(transferedItemAmounts[i].Item, transferedItemAmounts[i].Amount, false);
				}
			}
		}
	}

	public override void ReadReliableMessageFromServerData(NetIncomingMessage msg, byte messageID)
	{
		// Any other id is ignored.
		switch ((ENetworkMessageID)messageID)
		{
		case ENetworkMessageID.Docked:
		{
			// Update the AI shuttle to toggle its bools.
			DockShuttle();
			break;
		}
		}
	}
}

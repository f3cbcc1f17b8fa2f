using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The cargo of the ship the local player controls: one entry per item stack (its label shows the
/// name and count, its sprite, if any, the icon) and the used cargo space, refreshed every step.
/// An entry's jettison button passes the entry to OnJettisonButtonPressed.
/// </summary>
public class UIScreen_Inventory : UIScreen
{
	public UIGrid ItemGrid;
	public GameObject ItemEntryPrefab;
	public UILabel CargoSpaceLabel;

	private List<GameObject> itemEntries;
	// Item prefab ID shown by each entry, by the entry's instance ID.
	private Dictionary<int, int> itemIDsByEntry;

	protected override void Awake()
	{
		base.Awake();

		this.itemEntries = new List<GameObject>();
		this.itemIDsByEntry = new Dictionary<int, int>();
	}

	/// <summary>
	/// Entries are reused in order; extra ones are removed.
	/// </summary>
	private void FixedUpdate()
	{
		InventoryComponent inventory = GetLocalInventory();
		int count = 0;

		if (inventory != null)
		{
			foreach (InventoryItem item in inventory.GetInventoryItems())
			{
				if (count == this.itemEntries.Count)
				{
					this.itemEntries.Add(NGUITools.AddChild(this.ItemGrid.gameObject, this.ItemEntryPrefab));
				}
				GameObject entry = this.itemEntries[count++];
				entry.GetComponentInChildren<UILabel>().text = item.DisplayName + " x" + item.Quantity.ToString("N0");
				UISprite icon = entry.GetComponentInChildren<UISprite>();
				if (icon != null)
				{
					icon.spriteName = item.IconTextureName;
				}
				this.itemIDsByEntry[entry.GetInstanceID()] = PrefabRegistryService.Instance.GetPrefabID(item);
			}

			if (this.CargoSpaceLabel != null)
			{
				this.CargoSpaceLabel.text = inventory.UsedSpace.ToString("N0") + "/" + inventory.CargoSpace.ToString("N0");
			}
		}

		while (this.itemEntries.Count > count)
		{
			GameObject entry = this.itemEntries[this.itemEntries.Count - 1];
			this.itemEntries.RemoveAt(this.itemEntries.Count - 1);
			this.itemIDsByEntry.Remove(entry.GetInstanceID());
			entry.SetActive(false);
			GameManager.Instance.DestroyOrRecycleObject(entry);
		}

		this.ItemGrid.Reposition();
	}

	/// <summary>
	/// Throws the whole stack overboard.
	/// </summary>
	public void OnJettisonButtonPressed(GameObject entry)
	{
		int itemID;
		InventoryComponent inventory = GetLocalInventory();
		if (inventory != null && this.itemIDsByEntry.TryGetValue(entry.GetInstanceID(), out itemID))
		{
			PlayerService.Instance.LocalPlayer.Controlled.OnJettisonCargo(itemID, inventory.GetCount(itemID));
		}
	}

	public void OnCloseButtonPressed()
	{
		UIService.Instance.DeactivateScreen(this.GetType());
	}

	private InventoryComponent GetLocalInventory()
	{
		Player localPlayer = PlayerService.Instance.LocalPlayer;
		if (localPlayer != null && localPlayer.Controlled != null)
		{
			return localPlayer.Controlled.GetComponent<InventoryComponent>();
		}
		return null;
	}
}

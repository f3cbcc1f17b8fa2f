/*
 * Keeps an object's cargo as one pooled InventoryItem per prefab ID, each with a quantity, within
 * a space limit. Only the server may add or remove. Every change goes through
 * InternalModifyInventoryItem, which updates the item, UsedSpace and the HUD, sends the change to
 * clients as an item ID and delta, and fires OnSalvaged when the hold becomes empty. Clients apply
 * the same deltas through the same method, and new clients get the whole inventory as ID and
 * quantity pairs. Save and load store those pairs, and loading goes back through the
 * capacity-checked add.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;

public class InventoryComponent : GameComponent
{
    private enum ENetworkMessageID : int
    {
        InventoryItemChanged = 0,
    }

    public delegate void SalvagedDelegate(InventoryComponent invComp);

    [System.Serializable]
    public struct StartingInventoryData
    {
        public InventoryItem Item;
        public IntRange Quantity;
    }

    public int CargoSpace;
    /// <summary>
    /// Space in use: the sum over items of quantity times SpacePerUnit, not a count of items.
    /// </summary>
    public int UsedSpace { get; private set; }

    public List<StartingInventoryData> StartingInventory;
    public bool DestroyWhenSalvaged;

    /// <summary>
    /// Called when a change leaves UsedSpace at zero, on server and clients alike; cleared on
    /// Recycle.
    /// </summary>
    public SalvagedDelegate OnSalvaged;

    /// <summary>
    /// Keyed by prefab ID; an entry is removed and recycled as soon as its quantity reaches zero.
    /// </summary>
    protected Dictionary<int, InventoryItem> inventoryItems;

    /// <summary>
    /// The last change, stored so WriteReliableMessageToClientData can put it into the message sent
    /// right after.
    /// </summary>
    private int cachedChangedInventoryItemID;
    private int cachedChangedInventoryItemDelta;

    protected override void Awake()
    {
        base.Awake();

        inventoryItems = new Dictionary<int, InventoryItem>();

        // Negative capacity is treated as none.
        if (CargoSpace <= 0)
        {
            CargoSpace = 0;
        }
    }

    public override void Recycle()
    {
        base.Recycle();

        // Pooled items are returned before clearing, so a reused object starts empty.
        foreach(InventoryItem item in inventoryItems.Values)
        {
            if (item != null)
            {
                GameManager.Instance.DestroyOrRecycleObject(item);
            }
        }
        inventoryItems.Clear();
        UsedSpace = 0;

        OnSalvaged = null;
    }

    protected override void PostInit()
    {
        base.PostInit();

        if (NetworkService.Instance.IsServer)
        {
            for (int i = 0; i < StartingInventory.Count; ++i)
            {
                if (StartingInventory[i].Item != null)
                {
                    // Random.Range with ints excludes its upper bound, so the +1 makes Maximum
                    // reachable; a range of 2 to 5 yields 2, 3, 4 or 5.
                    int startingQuantity = Random.Range(StartingInventory[i].Quantity.Minimum, StartingInventory[i].Quantity.Maximum + 1);
                    if (startingQuantity > 0)
                    {
                        // Starting stock skips the capacity clamp in AddInventoryItem and is not
                        // sent as per-item messages.
                        InternalModifyInventoryItem(PrefabRegistryService.Instance.GetPrefabID(StartingInventory[i].Item), startingQuantity, false, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns how many units were actually added. This can be fewer than asked, or zero when the
    /// hold is full or one unit's SpacePerUnit exceeds the free space, so callers should use the
    /// returned value.
    /// </summary>
    public int AddInventoryItem(InventoryItem item, int amount, bool showLocalPlayerUIMessage)
    {
        int addedAmount = 0;
        if (NetworkService.Instance.IsServer && item != null && amount > 0)
        {
            if (CargoSpace - UsedSpace > 0)
            {
                // Clamped to the whole units that fit; with 10 free space and 2 space per unit, 5
                // items are added.
                if ((amount * item.SpacePerUnit) > (CargoSpace - UsedSpace))
                {
                    addedAmount = (CargoSpace - UsedSpace) / item.SpacePerUnit;
                }
                else
                {
                    addedAmount = amount;
                }
                if (addedAmount > 0)
                {
                    InternalModifyInventoryItem(PrefabRegistryService.Instance.GetPrefabID(item), addedAmount, showLocalPlayerUIMessage);
                }
            }
        }
        return addedAmount;
    }

    /// <summary>
    /// Same as the overload above but takes a prefab ID; an ID that does not resolve to an
    /// InventoryItem adds nothing and returns zero.
    /// </summary>
    public int AddInventoryItem(int itemID, int amount, bool showLocalPlayerUIMessage)
    {
        int addedAmount = 0;
        if (NetworkService.Instance.IsServer && amount > 0)
        {
            if (CargoSpace - UsedSpace > 0)
            {
                InventoryItem item = PrefabRegistryService.Instance.GetPrefabByID(itemID) as InventoryItem;
                if (item != null)
                {
                    if ((amount * item.SpacePerUnit) > (CargoSpace - UsedSpace))
                    {
                        addedAmount = (CargoSpace - UsedSpace) / item.SpacePerUnit;
                    }
                    else
                    {
                        addedAmount = amount;
                    }
                    if (addedAmount > 0)
                    {
                        InternalModifyInventoryItem(itemID, addedAmount, showLocalPlayerUIMessage);
                    }
                }
            }
        }
        return addedAmount;
    }

    /// <summary>
    /// Removal has no capacity check; the amount is passed on negated as the delta.
    /// </summary>
    public void RemoveInventoryItem(InventoryItem item, int amount, bool showLocalPlayerUIMessage)
    {
        if (NetworkService.Instance.IsServer && item != null && amount > 0)
        {
            InternalModifyInventoryItem(PrefabRegistryService.Instance.GetPrefabID(item), -amount, showLocalPlayerUIMessage);
        }
    }

    public void RemoveInventoryItem(int itemID, int amount, bool showLocalPlayerUIMessage)
    {
        if (NetworkService.Instance.IsServer && amount > 0)
        {
            InternalModifyInventoryItem(itemID, -amount, showLocalPlayerUIMessage);
        }
    }

    /// <summary>
    /// Applies a signed delta for one prefab ID. An existing entry has its quantity changed. A
    /// missing ID with a positive delta creates a pooled copy of the prefab. A negative delta for a
    /// missing ID, or an unknown ID, logs an error and returns before any space, network or salvage
    /// step. The replicate flag matters only on the server.
    /// </summary>
    private void InternalModifyInventoryItem(int itemID, int delta, bool showLocalPlayerUIMessage, bool replicate = true)
    {
        if (inventoryItems.ContainsKey(itemID))
        {
            InventoryItem item = inventoryItems[itemID];
            item.SetQuantity(item.Quantity + delta);
            if (item.Quantity <= 0)
            {
                inventoryItems.Remove(itemID);
                GameManager.Instance.DestroyOrRecycleObject(item);
            }
        }
        else
        {
            if (delta < 0)
            {
                LogService.LogMessage(ELogChannel.Error, "Attempting to remove " + -delta + " inventory items of type " + itemID + " not found in the inventory of object " + gameObject.name);
                return;
            }
            else
            {
                InventoryItem prefab = PrefabRegistryService.Instance.GetPrefabByID(itemID) as InventoryItem;
                if (prefab == null)
                {
                    LogService.LogMessage(ELogChannel.Error, "Trying to add inventory item to object " + gameObject.name + " with an invalid item ID " + itemID);
                    return;
                }

                InventoryItem item = GameManager.Instance.InstantiateScriptableObject(prefab, true) as InventoryItem;
                if (item != null)
                {
                    item.SetQuantity(delta);
                    inventoryItems.Add(itemID, item);
                }
            }
        }

        // The quick message shows only when this inventory sits on the object the local player
        // controls, and only if the item still exists, so a change that empties an item shows
        // nothing.
        if (showLocalPlayerUIMessage && PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null && PlayerService.Instance.LocalPlayer.Controlled.gameObject == gameObject)
        {
            InventoryItem item;
            if (inventoryItems.TryGetValue(itemID, out item) && item != null)
            {
                UIScreen_HUD screen = UIService.Instance.GetScreen<UIScreen_HUD>();
                UIQuickMessage_Inventory message = screen.CreateQuickMessage(screen.QuickMessage_Inventory.gameObject) as UIQuickMessage_Inventory;
                if (message != null)
                {
                    message.Label.text = item.DisplayName + " (" + delta + ")";
                    message.Label.color = Color.yellow;
                    message.Icon.spriteName = item.IconTextureName;
                }
            }
        }

        // Changes by the item delta times its SpacePerUnit, so UsedSpace counts space.
        UsedSpace += delta * (PrefabRegistryService.Instance.GetPrefabByID(itemID) as InventoryItem).SpacePerUnit;

        // Clients reach this too when applying server messages, but only the server sends.
        if (NetworkService.Instance.IsServer && replicate)
        {
            cachedChangedInventoryItemID = itemID;
            cachedChangedInventoryItemDelta = delta;

            SendReliableMessageToClients((byte)ENetworkMessageID.InventoryItemChanged);
        }

        // Reaching zero used space counts as salvaged; only the server destroys the object, and
        // clients just get the callback.
        if (UsedSpace == 0)
        {
            if (OnSalvaged != null)
            {
                OnSalvaged(this);
            }

            if (DestroyWhenSalvaged && NetworkService.Instance.IsServer)
            {
                GameManager.Instance.DestroyOrRecycleObject(gameObject);
            }
        }
    }

    public int GetCount(InventoryItem item)
    {
        if (item != null)
        {
            int itemID = PrefabRegistryService.Instance.GetPrefabID(item);
            if (inventoryItems.ContainsKey(itemID))
            {
                return inventoryItems[itemID].Quantity;
            }
        }

        return 0;
    }

    public int GetCount(int inventoryItemID)
    {
        if (inventoryItems.ContainsKey(inventoryItemID))
        {
            return inventoryItems[inventoryItemID].Quantity;
        }

        return 0;
    }

    public IEnumerable<InventoryItem> GetInventoryItems()
    {
        foreach(InventoryItem item in inventoryItems.Values)
        {
            yield return item;
        }
    }

    /// <summary>
    /// Writes a count, then one ID and quantity pair per entry, in the order
    /// ReadNetworkInitializationData reads them.
    /// </summary>
    public override void WriteNetworkInitializationData(NetOutgoingMessage msg)
    {
        msg.Write(inventoryItems.Count);
        foreach(InventoryItem item in inventoryItems.Values)
        {
            if (item != null)
            {
                msg.Write(PrefabRegistryService.Instance.GetPrefabID(item));
                msg.Write(item.Quantity);
            }
            else
            {
                msg.Write((int)0);
                msg.Write((int)0);
            }
        }
    }

    public override void ReadNetworkInitializationData(NetIncomingMessage msg)
    {
        int count = msg.ReadInt32();
        for(int i=0;i<count;++i)
        {
            // Each quantity is applied as a delta through the same path as a live change. C#
            // evaluates arguments left to right, so the ID is read before the quantity.
            InternalModifyInventoryItem(msg.ReadInt32(), msg.ReadInt32(), false);
        }
    }

    protected override void WriteReliableMessageToClientData(NetOutgoingMessage msg, byte messageID)
    {
        ENetworkMessageID id = (ENetworkMessageID)messageID;
        switch (id)
        {
            case ENetworkMessageID.InventoryItemChanged:
                {
                    msg.Write(cachedChangedInventoryItemID);
                    msg.Write(cachedChangedInventoryItemDelta);
                }
                break;
        }
    }

    public override void ReadReliableMessageFromServerData(NetIncomingMessage msg, byte messageID)
    {
        ENetworkMessageID id = (ENetworkMessageID)messageID;
        switch (id)
        {
            case ENetworkMessageID.InventoryItemChanged:
                {
                    // Passes true for the UI flag, so a change to the locally controlled ship's
                    // cargo shows a quick message on the client.
                    InternalModifyInventoryItem(msg.ReadInt32(), msg.ReadInt32(), true);
                }
                break;
        }
    }

    /// <summary>
    /// Rebuilds the save list from scratch on each call, reusing the existing list object when
    /// there is one.
    /// </summary>
    public override void SaveData()
    {
        if (SaveComponentData == null)
        {
            SaveComponentData = new SaveComponentData_Inventory();
        }

        SaveComponentData_Inventory saveCompData = SaveComponentData as SaveComponentData_Inventory;

        if (saveCompData.InventoryData == null)
        {
            saveCompData.InventoryData = new List<InventoryItemSaveData>();
        }
        else
        {
            saveCompData.InventoryData.Clear();
        }

        foreach (InventoryItem item in GetInventoryItems())
        {
            if (item != null)
            {
                InventoryItemSaveData saveData = new InventoryItemSaveData();
                saveData.PrefabID = PrefabRegistryService.Instance.GetPrefabID(item);
                saveData.Count = item.Quantity;

                saveCompData.InventoryData.Add(saveData);
            }
        }
    }
    public override void LoadData()
    {
        SaveComponentData_Inventory saveCompData = SaveComponentData as SaveComponentData_Inventory;
        if (saveCompData != null && saveCompData.InventoryData != null)
        {
            for (int i = 0; i < saveCompData.InventoryData.Count; ++i)
            {
                // Loading goes through the server-only, capacity-clamped add, so amounts that no
                // longer fit are cut down and nothing is loaded on a client.
                AddInventoryItem(saveCompData.InventoryData[i].PrefabID, saveCompData.InventoryData[i].Count, false);
            }
        }
    }
}

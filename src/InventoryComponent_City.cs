/*
 * Drives a city's resource stock on the server. When there is no save data, it seeds every
 * resource type with a random amount. Then, every ten seconds while the city has at least one
 * market, it nudges one random resource toward StartingResourceRange: below the range it is topped
 * up, above it is drawn down, and within it it drifts randomly either way.
 */
using System.Collections.Generic;
using UnityEngine;

public class InventoryComponent_City : InventoryComponent
{
    private const float CommodityUpdateFrequency = 10f; //seconds

    /// <summary>
    /// Resource prefab IDs shared by all cities, built once from the registry by the first
    /// instance's Awake.
    /// </summary>
    private static bool inventoryDataLoaded;
    private static List<int> inventoryItemIDs;

    public IntRange StartingResourceRange;
    public IntRange ResourceIncreasePerMinute;

    private SSManagerComponent cachedCityComponent;

    private static void LoadInventoryData()
    {
        if (!inventoryDataLoaded)
        {
            inventoryDataLoaded = true;

            inventoryItemIDs = new List<int>();

            foreach (InventoryItem_Resource resource in PrefabRegistryService.Instance.GetPrefabs<InventoryItem_Resource>())
            {
                inventoryItemIDs.Add(PrefabRegistryService.Instance.GetPrefabID(resource));
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();

        if (!inventoryDataLoaded)
        {
            LoadInventoryData();
        }

        cachedCityComponent = GetComponent<SSManagerComponent>();
    }

    protected override void PostInit()
    {
        base.PostInit();

        if (NetworkService.Instance.IsServer)
        {
            // Only the server runs the updates; clients see the changes through the base class's
            // replicated messages.
            InvokeRepeating("CommodityUpdate", CommodityUpdateFrequency, CommodityUpdateFrequency);

            // Null SaveComponentData is taken as a fresh city, so a loaded city keeps its saved
            // stock instead of being reseeded.
            if (SaveComponentData == null)
            {
                InventoryComponent invComp = GetComponent<InventoryComponent>();
                if (invComp != null)
                {
                    foreach (int itemID in inventoryItemIDs)
                    {
                        invComp.AddInventoryItem(itemID, Random.Range(StartingResourceRange.Minimum, StartingResourceRange.Maximum + 1), false);
                    }
                }
            }
        }
    }

    private void CommodityUpdate()
    {
        if (cachedCityComponent != null && cachedCityComponent.Stats.MarketCount > 0)
        {
            int itemID = inventoryItemIDs[Random.Range(0, inventoryItemIDs.Count)];
            if (!inventoryItems.ContainsKey(itemID))
            {
                // The int roll excludes the maximum, then the per-minute amount is scaled to the
                // ten-second tick and truncated. For a range of 6 to 12, a roll of 9 gives 9 * 10
                // / 60 = 1.5, so 1 unit.
                AddInventoryItem(itemID, (int)(Random.Range(ResourceIncreasePerMinute.Minimum, ResourceIncreasePerMinute.Maximum) * CommodityUpdateFrequency/ 60), false);
            }
            else
            {
                InventoryItem item = inventoryItems[itemID];
                if (item.Quantity < StartingResourceRange.Minimum)
                {
                    AddInventoryItem(itemID, (int)(Random.Range(ResourceIncreasePerMinute.Minimum, ResourceIncreasePerMinute.Maximum) * CommodityUpdateFrequency / 60), false);
                }
                else if (item.Quantity > StartingResourceRange.Maximum)
                {
                    RemoveInventoryItem(itemID, (int)(Random.Range(ResourceIncreasePerMinute.Minimum, ResourceIncreasePerMinute.Maximum) * CommodityUpdateFrequency / 60), false);
                }
                else
                {
                    // The drift roll spans minus to plus the maximum; a roll of 5 gives 0.83,
                    // which truncates to 0, so small rolls change nothing.
                    int delta = (int)(Random.Range(-ResourceIncreasePerMinute.Maximum, ResourceIncreasePerMinute.Maximum) * CommodityUpdateFrequency / 60);
                    if (delta > 0)
                    {
                        AddInventoryItem(itemID, delta, false);
                    }
                    else if (delta < 0)
                    {
                        RemoveInventoryItem(itemID, -delta, false);
                    }
                }
            }
        }
    }
}

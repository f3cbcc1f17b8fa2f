/*
 * Keeps a price table for tradeable resources, keyed by resource prefab ID. On the server, when
 * PostInit finds no saved component data, every registered resource prefab gets a random starting
 * price. Otherwise the table is filled by LoadData from a saved list, or by
 * ReadNetworkInitializationData from the count-then-pairs message that
 * WriteNetworkInitializationData produces. Recycle empties the table so a pooled instance starts
 * with no prices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;

public class MarketComponent : GameComponent
{
	private Dictionary<int, int> prices;
	/// <summary>
	/// Both ends are reachable: PostInit adds 1 to Maximum because the integer
	/// UnityEngine.Random.Range excludes its upper bound, giving prices from 10 to 100.
	/// </summary>
	private readonly IntRange CommodityStartingPriceRange = new IntRange(10, 100);
	
	#region MonoBehaviour Functions
	protected override void Awake()
	{
		base.Awake();
		
		prices = new Dictionary<int, int>();
	}
	#endregion
	
	#region GameComponent Functions
	protected override void PostInit()
	{
		base.PostInit();
		
		// Clients get their prices from the server's initialization data, and a saved market
		// restores its own prices, so random seeding happens only on a server with nothing saved.
		if (SaveComponentData == null && NetworkService.Instance.IsServer)
		{
			var resourcePrefabs = PrefabRegistryService.Instance.GetPrefabs<InventoryItem_Resource>();
			foreach (var resourcePrefab in resourcePrefabs)
			{
				prices.Add(PrefabRegistryService.Instance.GetPrefabID(resourcePrefab), UnityEngine.Random.Range(CommodityStartingPriceRange.Minimum, CommodityStartingPriceRange.Maximum + 1));
			}
		}
	}
	
	public override void Recycle()
	{
		base.Recycle();
		
		prices.Clear();
	}
	#endregion
	
	#region Accessors
		// Return price for this resource ID
	public int GetPrice(int resourceID)
	{
		// Resources that are missing from the table get -1 instead of a price.
		if (prices.ContainsKey(resourceID))
		{
			return prices[resourceID];
		}
		
		// Return -1 if we don't trade in this resource
		return -1;
	}
	#endregion
	
	#region Network Serialization
	public override void WriteNetworkInitializationData(NetOutgoingMessage msg)
	{
		// The wire format is an int count followed by one (prefab ID, price) int pair per entry.
		// ReadNetworkInitializationData must read it back in exactly this order.
		msg.Write(prices.Count);
		foreach (var kvp in prices)
		{
			msg.Write(kvp.Key);
			msg.Write(kvp.Value);
		}
	}
	
	public override void ReadNetworkInitializationData(NetIncomingMessage msg)
	{
		int numPrices = msg.ReadInt32();
		for (int i = 0; i < numPrices; ++i)
		{
			// C# evaluates arguments left to right, so the first ReadInt32 is the key and the
			// second is the price, which matches the write order. Dictionary.Add throws on a key
			// that is already present, so the table needs to be empty here.
			prices.Add(msg.ReadInt32(), msg.ReadInt32());
		}
	}
	#endregion
	
	#region Save and Load
	public override void SaveData()
	{
		if (SaveComponentData == null)
		{
			SaveComponentData = new SaveComponentData_Market();
		}
		
		SaveComponentData_Market myData = SaveComponentData as SaveComponentData_Market;
		
		if (myData.PriceData == null)
		{
			myData.PriceData = new List<MarketItemSaveData>();
		}
		else
		{
			// Reusing the existing list means it must be cleared, or repeated saves would append
			// the same prices again.
			myData.PriceData.Clear();
		}
		
		foreach (var kvp in prices)
		{
			MarketItemSaveData saveData = new MarketItemSaveData();
			saveData.PrefabID = kvp.Key;
			saveData.Price = kvp.Value;
			myData.PriceData.Add(saveData);
		}
	}
	
	public override void LoadData()
	{
		SaveComponentData_Market myData = SaveComponentData as SaveComponentData_Market;
		if (myData != null)
		{
			if (myData.PriceData != null)
			{
				for (int i = 0; i < myData.PriceData.Count; ++i)
				{
					// As with network reads, Add throws if the key is already present, so this
					// expects an empty table.
					prices.Add(myData.PriceData[i].PrefabID, myData.PriceData[i].Price);
				}
			}
		}
	}
	#endregion
} // class MarketComponent

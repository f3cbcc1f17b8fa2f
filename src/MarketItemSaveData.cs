/// <summary>
/// One saved market price: the item's prefab ID and its unit price in credits.
/// </summary>
public class MarketItemSaveData
{
	public int PrefabID;
	public int Price;
}

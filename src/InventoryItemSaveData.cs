/// <summary>
/// One saved inventory stack: the item's prefab ID and how many.
/// </summary>
public class InventoryItemSaveData
{
	public int PrefabID;
	public int Count;
}

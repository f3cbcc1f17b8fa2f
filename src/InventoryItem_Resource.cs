/*
 * Marks an inventory item as a resource; cities stock every prefab of this type.
 */
using UnityEngine;

public class InventoryItem_Resource : InventoryItem
{
}

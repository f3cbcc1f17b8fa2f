/*
 * A pooled stack of one cargo type, with display data, space per unit and a current quantity.
 */
using UnityEngine;

public class InventoryItem : PooledScriptableObject
{
    public string DisplayName;
    public string DisplayDescription;
    public int SpacePerUnit;

    public string IconTextureName;

    public int Quantity { get; private set; }

    public override void Init()
    {
        base.Init();
    }

    /// <summary>
    /// Negative values are ignored, leaving the quantity unchanged.
    /// </summary>
    public void SetQuantity(int value)
    {
        if (value >= 0)
        {
            Quantity = value;
        }
    }
}

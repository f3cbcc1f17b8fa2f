/// <summary>
/// HUD marker for containers holding items: it appears when the source's inventory has used space,
/// and every half second decides whether its sprite shows.
/// </summary>
public class UIHUDIndicator_Salvage : UIHUDIndicator 
{
	public UISprite Sprite;

	private const float UpdateFrequency = 0.5f;
	private InventoryComponent cachedInventoryComp;
	private DamageComponent cachedDamageComp;

	public override bool ShouldCreateIndicator(UnityEngine.GameObject source)
	{
		// Only inventories that have something in them (and thus space taken)
		InventoryComponent inventoryComp = source.GetComponentInParent<InventoryComponent>();
		if (inventoryComp != null && inventoryComp.UsedSpace > 0)
		{
			return true;
		}
		return false;
	}

	// Common set up for an indicator
	public override void SetSource(UnityEngine.GameObject source)
	{
		base.SetSource(source);

		cachedInventoryComp = source.GetComponentInParent<InventoryComponent>();
		if (cachedInventoryComp != null)
		{
			cachedDamageComp = cachedInventoryComp.GetComponent<DamageComponent>();
			UpdateVisibility();
		}

		// Start a repeating update
		InvokeRepeating("UpdateVisibility", UpdateFrequency, UpdateFrequency);
	}

	private void UpdateVisibility()
	{
		if (cachedInventoryComp != null && cachedInventoryComp.UsedSpace > 0)
		{
			// The sprite shows only when nothing can be damaged or the owner is dead, so living
			// ships carrying cargo stay unmarked.
			if (cachedDamageComp == null || cachedDamageComp.IsDead())
			{
				Sprite.enabled = true;
			}
			else
			{
				Sprite.enabled = false;
			}
		}
		else
		{
			// An emptied inventory, or none found in SetSource, recycles the indicator at the
			// first check.
			GameManager.Instance.DestroyOrRecycleObject(gameObject);
		}
	}
}

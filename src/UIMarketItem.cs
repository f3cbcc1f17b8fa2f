using UnityEngine;

/// <summary>
/// One resource row of the market screen: name and icon, the station's price, and how many the
/// station and the local ship hold, refreshed every step. Its buy and sell buttons pass the row to
/// the market screen.
/// </summary>
public class UIMarketItem : MonoBehaviour
{
	public InventoryItem Resource;
	public UILabel NameLabel;
	public UISprite Icon;
	public UILabel PriceLabel;
	public UILabel StationCountLabel;
	public UILabel PlayerCountLabel;

	private UIScreen_Market market;

	/// <summary>
	/// Called by the market screen each time it opens, after it has found the station.
	/// </summary>
	public void Init(UIScreen_Market market)
	{
		this.market = market;

		if (this.Resource != null)
		{
			this.NameLabel.text = this.Resource.DisplayName;
			if (this.Icon != null)
			{
				this.Icon.spriteName = this.Resource.IconTextureName;
			}
		}
		Refresh();
	}

	private void FixedUpdate()
	{
		Refresh();
	}

	private void Refresh()
	{
		if (this.market == null || this.Resource == null)
		{
			return;
		}

		int resourceID = PrefabRegistryService.Instance.GetPrefabID(this.Resource);

		MarketComponent stationMarket = this.market.StationMarketComp.GetObject();
		this.PriceLabel.text = (stationMarket != null) ? stationMarket.GetPrice(resourceID).ToString("N0") : "-";

		InventoryComponent stationInventory = this.market.StationInventoryComp.GetObject();
		this.StationCountLabel.text = (stationInventory != null) ? stationInventory.GetCount(resourceID).ToString("N0") : "0";

		Player localPlayer = PlayerService.Instance.LocalPlayer;
		InventoryComponent playerInventory = (localPlayer != null && localPlayer.Controlled != null) ? localPlayer.Controlled.GetComponent<InventoryComponent>() : null;
		this.PlayerCountLabel.text = (playerInventory != null) ? playerInventory.GetCount(resourceID).ToString("N0") : "0";
	}
}

/*
 * Trading screen for a landed ship. On enable it finds the station the ship is landed at, holds
 * soft references to that station's inventory and market, and then hands itself to each child
 * UIMarketItem. Each physics step it refreshes the credit and cargo readouts from the local
 * player's entity. Item buttons call the buy and sell handlers, each of which sends one
 * OnBuySellResource request with a signed count and plays a sound. Disabling the screen clears the
 * station references.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class UIScreen_Market : UIScreen
{
	public UILabel CargoSpaceLabel;
	public UILabel CreditsLabel;
	public UISprite CargoSpaceBar;
	public AudioClip BuyResourceSound;
	public AudioClip SellResourceSound;

	public SoftReference<InventoryComponent> StationInventoryComp;
	public SoftReference<MarketComponent> StationMarketComp;

	/// <summary>
	/// Collected once in Awake, so children added later are not included.
	/// </summary>
	private List<UIMarketItem> marketItems;

	protected override void Awake()
	{
		base.Awake();

		this.marketItems = new List<UIMarketItem>();

		foreach (UIMarketItem item in this.GetComponentsInChildren<UIMarketItem>())
		{
			this.marketItems.Add(item);
		}
	}

	void OnEnable()
	{
		if (PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null)
		{
			MovementComponent_Complex_Ship movComp = PlayerService.Instance.LocalPlayer.Controlled.GetComponent<MovementComponent_Complex_Ship>();
			// Only the Landed movement state counts. In any other state the station references
			// keep their current value, which OnDisable clears.
			if (movComp != null && movComp.CurrentState != null && movComp.CurrentState.GetType() == typeof(MovementState_Ship_Landed))
			{
				LandingAreaComponent landingArea = movComp.DesiredLandingArea.GetObject();
				if (landingArea != null)
				{
					SSPieceComponent ssPiece = landingArea.GetComponent<SSPieceComponent>();
					if (ssPiece != null)
					{
						if (ssPiece.SpaceStation != null)
						{
							// Both references come from the space station that owns the landing
							// area's station piece.
							this.StationInventoryComp = SoftReferenceService.Instance.GetSoftRef<InventoryComponent>(ssPiece.SpaceStation.GetComponent<InventoryComponent>());
							this.StationMarketComp = SoftReferenceService.Instance.GetSoftRef<MarketComponent>(ssPiece.SpaceStation.GetComponent<MarketComponent>());
						}
					}
				}
			}
		}

		// Items are initialised on every enable and after the station lookup, so the references
		// are already set when Init runs.
		foreach (UIMarketItem marketItem in this.marketItems)
		{
			marketItem.Init(this);
		}
	}

	void OnDisable()
	{
		// After this, no station is linked until the next enable resolves one again.
		this.StationInventoryComp.Clear();
		this.StationMarketComp.Clear();
	}

	void FixedUpdate()
	{
		if (PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null)
		{
			InventoryComponent inventoryComp = PlayerService.Instance.LocalPlayer.Controlled.GetComponent<InventoryComponent>();
			if (inventoryComp != null)
			{
				if (this.CreditsLabel != null)
				{
					this.CreditsLabel.text = PlayerService.Instance.LocalPlayer.CurrentCredits.ToString("N0");
				}

				if (this.CargoSpaceLabel != null)
				{
					// Used space is printed plain while capacity uses thousands separators, for
					// example "30/1,200".
					this.CargoSpaceLabel.text = inventoryComp.UsedSpace.ToString() + "/" + inventoryComp.CargoSpace.ToString("N0");
				}

				if (this.CargoSpaceBar != null)
				{
					// Example: 30 of 120 units fills the bar to 0.25, and the clamp holds an
					// over-full hold at 1.
					this.CargoSpaceBar.fillAmount = Mathf.Clamp((float)inventoryComp.UsedSpace / (float)inventoryComp.CargoSpace, 0, 1);
				}
			}
		}
	}

	/// <summary>
	/// Buy handlers pass 1, 5 or 25 and sell handlers pass the same counts negated, after resolving
	/// the item's resource to its prefab ID. Nothing happens without a controlled entity.
	/// </summary>
	public void OnBuy1ButtonPressed(UIMarketItem marketItem)
	{
		if (PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null)
		{
			PlayerService.Instance.LocalPlayer.Controlled.OnBuySellResource(PrefabRegistryService.Instance.GetPrefabID(marketItem.Resource), 1);
			if (this.BuyResourceSound != null)
			{
				NGUITools.PlaySound(this.BuyResourceSound);
			}
		}
	}

	public void OnBuy5ButtonPressed(UIMarketItem marketItem)
	{
		if (PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null)
		{
			PlayerService.Instance.LocalPlayer.Controlled.OnBuySellResource(PrefabRegistryService.Instance.GetPrefabID(marketItem.Resource), 5);
			if (this.BuyResourceSound != null)
			{
				NGUITools.PlaySound(this.BuyResourceSound);
			}
		}
	}

	public void OnBuy25ButtonPressed(UIMarketItem marketItem)
	{
		if (PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null)
		{
			PlayerService.Instance.LocalPlayer.Controlled.OnBuySellResource(PrefabRegistryService.Instance.GetPrefabID(marketItem.Resource), 25);
			if (this.BuyResourceSound != null)
			{
				NGUITools.PlaySound(this.BuyResourceSound);
			}
		}
	}

	public void OnSell1ButtonPressed(UIMarketItem marketItem)
	{
		if (PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null)
		{
			// A negative count marks a sale through the same request used for buying.
			PlayerService.Instance.LocalPlayer.Controlled.OnBuySellResource(PrefabRegistryService.Instance.GetPrefabID(marketItem.Resource), -1);
			if (this.SellResourceSound != null)
			{
				NGUITools.PlaySound(this.SellResourceSound);
			}
		}
	}

	public void OnSell5ButtonPressed(UIMarketItem marketItem)
	{
		if (PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null)
		{
			PlayerService.Instance.LocalPlayer.Controlled.OnBuySellResource(PrefabRegistryService.Instance.GetPrefabID(marketItem.Resource), -5);
			if (this.SellResourceSound != null)
			{
				NGUITools.PlaySound(this.SellResourceSound);
			}
		}
	}

	public void OnSell25ButtonPressed(UIMarketItem marketItem)
	{
		if (PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null)
		{
			PlayerService.Instance.LocalPlayer.Controlled.OnBuySellResource(PrefabRegistryService.Instance.GetPrefabID(marketItem.Resource), -25);
			if (this.SellResourceSound != null)
			{
				NGUITools.PlaySound(this.SellResourceSound);
			}
		}
	}

	public void OnCloseButtonPressed()
	{
		// Closes this screen through UIService by its runtime type.
		UIService.Instance.DeactivateScreen(this.GetType());
	}
}

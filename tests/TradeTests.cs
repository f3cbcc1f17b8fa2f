/*
 * Tests mining, station shuttles, the city's market, repair, the ship shop and the cargo and
 * credit console commands in a hosted game. The static helpers look up the local player, its ship
 * and its cargo on each access, so they follow the ship after a change. Items are identified by
 * the prefab id of their resource asset. Most tests add cargo or credits by console, land on the
 * nearest market piece and press market buttons. They then compare counts, credits and stock with
 * values worked out from the market's prices.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Mining, shuttles, the city's market, repair and ship shop, and the cargo and credit console
/// commands, in a hosted game. The ship starts beside its city's market piece (70 units west).</summary>
public class TradeTests
{
	static Player Me { get { return PlayerService.Instance.LocalPlayer; } }
	static PlayerControllerComponent Ship { get { return Me != null ? Me.Controlled : null; } }
	static InventoryComponent Cargo { get { return Ship.GetComponent<InventoryComponent>(); } }
	/// <summary>
	/// Id maps an item's resource name to its prefab registry id, and Held counts that id in the
	/// ship's cargo.
	/// </summary>
	static int Id(string item) { return PrefabRegistryService.Instance.GetPrefabID(Resources.Load<InventoryItem>(item)); }
	static int Held(string item) { return Cargo.GetCount(Id(item)); }
	/// <summary>
	/// Nearest orders by squared distance to the ship and gives null when no object of the type
	/// exists.
	/// </summary>
	static T Nearest<T>() where T : Component { return Object.FindObjectsOfType<T>().OrderBy(c => (c.transform.position - Ship.transform.position).sqrMagnitude).FirstOrDefault(); }
	/// <summary>
	/// Collects the text of every label under every object of the type.
	/// </summary>
	static string[] Texts<T>() where T : Component { return Object.FindObjectsOfType<T>().SelectMany(c => c.GetComponentsInChildren<UILabel>()).Select(l => l.text).ToArray(); }

	static void Host()
	{
		TestGame.Hosted();
		// Waits one more second after the HUD shows before any trading step.
		HostInput.Wait(1f);
	}

	/// <summary>
	/// Clicking the object's screen point with the left button makes it the ship's target.
	/// </summary>
	static void Click(Component target) { TestGame.Do(TestGame.Mouse(target.transform.position), "click 0"); }

	/// <summary>Targets the market piece and lands on it (L): the station screen opens.</summary>
	static SSManagerComponent Land()
	{
		SSPieceComponent_Market market = Nearest<SSPieceComponent_Market>();
		Click(market);
		TestGame.Do("tap L");
		// Landing may take up to ten seconds before the station screen shows.
		Assert.True(TestGame.Until(() => TestGame.Shown<UIScreen_StationInteraction>(), 10f));
		return market.SpaceStation;
	}

	static void OpenMarket() { TestGame.Do("press UIScreen_StationInteraction.OnMarketButtonPressed", "wait 0.1"); }

	[Fact]
	public void AMiningShuttleHarvestsARichAsteroidAndDocksItsCargoIntoTheShip()
	{
		Host();
		TestGame.Do("mouse 1056 360", "console SPAWNATCURSOR RichAsteroid", "wait 0.1");
		AsteroidComponent_Rich rock = Nearest<AsteroidComponent_Rich>();
		// The asteroid's ore count is the amount the ship is expected to receive.
		int ore = rock.GetComponent<InventoryComponent>().GetCount(Id("Ore"));
		Click(rock);
		Assert.Same(rock.gameObject, Ship.Target.GetObject());
		// The first H launches a mining shuttle. A second H while it is out must report No
		// available drones and launch no second shuttle.
		TestGame.Do("tap H");
		AIControllerComponent_Ship_MiningShuttle shuttle = Nearest<AIControllerComponent_Ship_MiningShuttle>();
		SpecialAction_Harvest harvest = shuttle.GetComponentInChildren<SpecialAction_Harvest>();
		TestGame.Do("tap H");
		Assert.Contains("No available drones", Texts<UIQuickMessage>());
		Assert.Single(Object.FindObjectsOfType<AIControllerComponent_Ship_MiningShuttle>());

		// Waits until the ship holds exactly the asteroid's ore. By then the harvest must have
		// started and both the asteroid and the shuttle must be inactive.
		Assert.True(TestGame.Until(() => Held("Ore") == ore, 20f));
		Assert.True(harvest.TimeStarted > 0f);
		Assert.False(rock.gameObject.activeInHierarchy || shuttle.gameObject.activeInHierarchy);
		Assert.Contains("Ore (" + ore + ")", Texts<UIQuickMessage_Inventory>());
		TestGame.Do("tap I", "wait 0.1");
		Assert.Contains("Ore x" + ore, Texts<UIScreen_Inventory>());
	}

	[Fact]
	public void AMiningShuttleWhoseAsteroidIsGoneWhileMiningDocksEmpty()
	{
		Host();
		TestGame.Do("mouse 1056 360", "console SPAWNATCURSOR RichAsteroid", "wait 0.1");
		AsteroidComponent_Rich rock = Nearest<AsteroidComponent_Rich>();
		Click(rock);
		TestGame.Do("tap H");
		AIControllerComponent_Ship_MiningShuttle shuttle = Nearest<AIControllerComponent_Ship_MiningShuttle>();
		// The shuttle must reach the mine state first, so the asteroid disappears during mining.
		Assert.True(TestGame.Until(() => shuttle.CurrentState is AIState_Ship_MiningShuttle_Mine, 10f));
		GameManager.Instance.DestroyOrRecycleObject(rock.gameObject);
		Assert.True(TestGame.Until(() => !shuttle.gameObject.activeInHierarchy, 10f));
		// A shuttle that loses its asteroid docks with nothing, so the ship holds no ore.
		Assert.Equal(0, Held("Ore"));
	}

	[Fact]
	public void StationShuttlesFlyFromBayToBayUntilDisabled()
	{
		Host();
		SSPieceComponent_Market piece = Nearest<SSPieceComponent_Market>();
		// Reads the station's private shuttles dictionary by reflection. Values is a live view, so
		// later counts follow shuttles as they are added and removed.
		ICollection<ShuttleObject> shuttles = ((Dictionary<int, ShuttleObject>)typeof(SSManagerComponent).GetField("shuttles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(piece.SpaceStation)).Values;
		Click(piece);
		try
		{
			TestGame.Do("console SPAWNSHUTTLE");
			Assert.True(TestGame.Until(() => shuttles.Count > 0, 10f));
			ShuttleObject shuttle = shuttles.First();
			HostInput.Wait(0.5f);
			// The drawn line lists each station shuttle with its position.
			Assert.Contains("StationShuttle " + shuttle.Position, TestGame.Output(() => TestGame.Do("drawn")));
			Vector3 door = shuttle.EndBay.GetObject().StartEndTransform.position;
			// The shuttle must come within 10 units of its end bay's door.
			Assert.True(TestGame.Until(() => (shuttle.Position - door).magnitude < 10f, 8f));
			TestGame.Do("console DISABLESHUTTLES true");
			Assert.True(TestGame.Until(() => shuttles.Count == 0, 10f));
			// Five more seconds with none present shows that no shuttle comes back while shuttles
			// are disabled.
			HostInput.Wait(5f);
			Assert.Empty(shuttles);
			Assert.DoesNotContain("StationShuttle", TestGame.Output(() => TestGame.Do("drawn")));
		}
		finally { TestGame.Do("console DISABLESHUTTLES false"); }
	}

	[Fact]
	public void TheMarketTradesAtItsPricesAndTradingRaisesTheCitysReputation()
	{
		Host();
		TestGame.Do("console ADDINVENTORY ore 10", "console ADDCREDITS 100");
		SSManagerComponent city = Land();
		OpenMarket();
		MarketComponent market = city.GetComponent<MarketComponent>();
		InventoryComponent stock = city.GetComponent<InventoryComponent>();
		int ore = Id("Ore"), crystal = Id("Crystal"), orePrice = market.GetPrice(ore), crystalPrice = market.GetPrice(crystal);
		int oreStock = stock.GetCount(ore), crystalStock = stock.GetCount(crystal);
		// Both prices must lie between 10 and 100.
		Assert.True(orePrice >= 10 && orePrice <= 100 && crystalPrice >= 10 && crystalPrice <= 100);
		// Id 0 must report -1 as its price.
		Assert.Equal(-1, market.GetPrice(0));
		UIMarketItem row = Object.FindObjectsOfType<UIMarketItem>().First(r => r.NameLabel.text == "Ore");
		// N0 formats with group separators and no decimals, so 1200 reads as 1,200 in an English
		// culture.
		Assert.Equal(new[] { orePrice.ToString("N0"), oreStock.ToString("N0"), "10" }, new[] { row.PriceLabel.text, row.StationCountLabel.text, row.PlayerCountLabel.text });

		TestGame.Do("press UIScreen_Market.OnSell5ButtonPressed Ore", "press UIScreen_Market.OnBuy1ButtonPressed Crystal");
		// With an ore price of 20 and a crystal price of 30, credits are 100 + 5 × 20 - 30 = 170.
		Assert.Equal(100 + 5 * orePrice - crystalPrice, Me.CurrentCredits);
		Assert.Equal(new[] { 5, 1, oreStock + 5, crystalStock - 1 }, new[] { Held("Ore"), Held("Crystal"), stock.GetCount(ore), stock.GetCount(crystal) });
		// These trades must give 5 Trade reputation with the city.
		Assert.Equal(5f, city.GetPlayerRelationship(Me).CategoryReputations[(int)ECityRelationshipCategory.Trade]);
		Assert.Contains(city.StationName + " reputation (5)", Texts<UIQuickMessage_Reputation>());
	}

	[Fact]
	public void APurchaseIsBoundedByCreditsStockAndCargoSpaceAndASaleByWhatTheShipHolds()
	{
		Host();
		TestGame.Do("console ADDINVENTORY ore 3", "console ADDINVENTORY crystal 90");
		SSManagerComponent city = Land();
		OpenMarket();
		MarketComponent market = city.GetComponent<MarketComponent>();
		InventoryComponent stock = city.GetComponent<InventoryComponent>();
		int orePrice = market.GetPrice(Id("Ore")), crystalPrice = market.GetPrice(Id("Crystal"));

		// Selling 25 ore with only 3 held sells 3, for 3 × the ore price.
		TestGame.Do("press UIScreen_Market.OnSell25ButtonPressed Ore");
		Assert.Equal(new[] { 0, 3 * orePrice }, new[] { Held("Ore"), Me.CurrentCredits });
		// Buying 5 ore with exactly those credits gets 3 back, so credits limit the amount bought.
		TestGame.Do("press UIScreen_Market.OnBuy5ButtonPressed Ore");
		Assert.Equal(new[] { 3, 0 }, new[] { Held("Ore"), Me.CurrentCredits });
		TestGame.Do("mouse 1200 700", "click 0", "console ADDCREDITS 10000");
		// Leaves the station only 2 crystals, so buying 5 gets 2 and the ship holds 92.
		stock.RemoveInventoryItem(Id("Crystal"), stock.GetCount(Id("Crystal")) - 2, false);
		TestGame.Do("press UIScreen_Market.OnBuy5ButtonPressed Crystal");
		Assert.Equal(new[] { 92, 0 }, new[] { Held("Crystal"), stock.GetCount(Id("Crystal")) });
		// Cargo holds 100: 3 ore and 92 crystal use 95, so buying 25 ore stops at 5 more, leaving
		// 8 ore and 100 used.
		TestGame.Do("press UIScreen_Market.OnBuy25ButtonPressed Ore");
		Assert.Equal(new[] { 8, 100 }, new[] { Held("Ore"), Cargo.UsedSpace });
		Assert.Equal(10000 - 5 * orePrice - 2 * crystalPrice, Me.CurrentCredits);
	}

	[Fact]
	public void ItemsOfTwoSpacesAUnitAreAddedAsFarAsTheirSpaceFitsAndCountedBySpace()
	{
		Host();
		InventoryItem crystal = Resources.Load<InventoryItem>("Crystal");
		// With 2 spaces a unit, 30 ore and 35 crystal × 2 fill the 100 spaces, so only 35 of the
		// 50 crystals fit. Selling 5 ore frees 5 spaces, enough for 2 crystals (4 spaces), which
		// leaves 99 used.
		crystal.SpacePerUnit = 2;
		try
		{
			TestGame.Do("console ADDINVENTORY ore 30", "console ADDINVENTORY crystal 50", "console ADDCREDITS 10000");
			Assert.Equal(new[] { 30, 35, 100 }, new[] { Held("Ore"), Held("Crystal"), Cargo.UsedSpace });
			Land();
			OpenMarket();
			TestGame.Do("press UIScreen_Market.OnSell5ButtonPressed Ore", "press UIScreen_Market.OnBuy5ButtonPressed Crystal");
			Assert.Equal(new[] { 25, 37, 99 }, new[] { Held("Ore"), Held("Crystal"), Cargo.UsedSpace });
		}
		finally { crystal.SpacePerUnit = 1; }
	}

	[Fact]
	public void RepairAtTheStationChargesTheMissingHullWhenCreditsExceedTheCost()
	{
		Host();
		TestGame.Do("console DAMAGE 80");
		DamageComponent damage = Ship.GetComponent<DamageComponent>();
		// With 100 hull and 50 shields, 80 damage leaves 70 hull.
		Assert.Equal(70f, damage.CurrentHull);
		Land();
		// Repairing 30 missing hull costs 30. With exactly 30 credits nothing happens, while 31
		// credits pay for it and leave 1.
		TestGame.Do("mouse 1200 700", "click 0", "console ADDCREDITS 30", "press UIScreen_StationInteraction.OnRepairButtonPressed", "wait 0.5");
		Assert.Equal(70f, damage.CurrentHull);
		TestGame.Do("console ADDCREDITS 1", "press UIScreen_StationInteraction.OnRepairButtonPressed");
		Assert.Equal(1, Me.CurrentCredits);
		Assert.True(TestGame.Until(() => damage.CurrentHull >= 100f, 5f));
	}

	[Fact]
	public void TheShipShopOpensAtTheOfficesCityAndChangeShipGivesThePlayerAnotherShip()
	{
		Host();
		Land();
		TestGame.Do("press UIScreen_StationInteraction.OnShipShopButtonPressed", "wait 0.1");
		Assert.True(TestGame.Shown<UIScreen_Shop_Ship>());
		// The shop's credits label shows the player's 0 credits.
		Assert.Equal("0", UIService.Instance.GetScreen<UIScreen_Shop_Ship>().CreditsLabel.text);
		PlayerControllerComponent old = Ship;
		// The shop is closed, the ship launches with L, and after three seconds the ship is
		// changed to the freighter.
		TestGame.Do("press UIScreen_Shop_Ship.OnCloseButtonPressed", "tap L", "wait 3", "mouse 1200 700", "click 0", "console CHANGESHIP freighter", "wait 0.2");
		Assert.False(TestGame.Shown<UIScreen_StationInteraction>() || old.gameObject.activeInHierarchy);
		// Ship is looked up again, so it now names the new Freighter with 200 cargo space.
		Assert.Equal(new object[] { "Freighter", 200 }, new object[] { Ship.name, Cargo.CargoSpace });
	}

	[Fact]
	public void ConsoleAddsItemsWithinCargoSpaceToTheTargetOrShipAndCreditsToThePlayer()
	{
		Host();
		// The name r is expected to add 60 ore and then crystal only up to the 100 free spaces,
		// which is 40. The two credit lines net 200.
		TestGame.Do("console ADDINVENTORY r 60", "console ADDCREDITS 250", "console ADDCREDITS -50");
		Assert.Equal(new[] { 60, 40, 100, 200 }, new[] { Held("Ore"), Held("Crystal"), Cargo.UsedSpace, Me.CurrentCredits });
		Assert.Equal(new[] { "Ore (60)", "Crystal (40)" }, Texts<UIQuickMessage_Inventory>());
		TestGame.Do("mouse 1056 360", "console SPAWNATCURSOR RichAsteroid", "wait 0.1");
		AsteroidComponent_Rich rock = Nearest<AsteroidComponent_Rich>();
		Click(rock);
		// With the asteroid targeted, the crystals go to its inventory instead of the ship's.
		TestGame.Do("console ADDINVENTORY crystal 5");
		Assert.Equal(5, rock.GetComponent<InventoryComponent>().GetCount(Id("Crystal")));
		// Jettisoning all 60 ore leaves only the 40 spaces of crystal in use.
		TestGame.Do("tap I", "wait 0.1", "press UIScreen_Inventory.OnJettisonButtonPressed Ore x60");
		Assert.Equal(new[] { 0, 40 }, new[] { Held("Ore"), Cargo.UsedSpace });
	}
}

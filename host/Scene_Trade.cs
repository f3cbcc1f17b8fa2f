// The start, trade jobs: resources, mining shuttles, the city's market, office and repair, the station's
// shuttles, a second ship for CHANGESHIP, and the market screen's rows.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class HostScene
{
	/// <summary>
	/// Ore is loaded as an existing asset and only gets its icon name here, while crystal is
	/// created fresh and takes one unit of cargo space per unit.
	/// </summary>
	static partial void MakeTradeAssets()
	{
		InventoryItem_Resource ore = Resources.Load<InventoryItem_Resource>("Ore");
		ore.IconTextureName = "Ore";
		InventoryItem_Resource crystal = Asset<InventoryItem_Resource>("Crystal");
		crystal.DisplayName = crystal.IconTextureName = "Crystal";
		crystal.SpacePerUnit = 1;
		GameObject rock = Resources.Load<GameObject>("RichAsteroid");
		rock.GetComponent<InventoryComponent>().DestroyWhenSalvaged = true;
		rock.GetComponent<SelectionComponent>().DisplayName = "Rich Asteroid";
		rock.GetComponent<SelectionComponent>().SelectionDistance = 30f;
		// Each asteroid belt section gets a rich asteroid count in the range 1 to 2.
		world.AsteroidBeltPrefab.AsteroidBeltSectionPrefab.RichAsteroidCount = new IntRange(1, 2);

		// The mining shuttle: flies in 3D to the asteroid, harvests (tracers), takes its cargo and docks.
		GameObject shuttle = Networked(Prefab("MiningShuttle", typeof(Rigidbody), typeof(SphereCollider), typeof(CollisionComponent), typeof(AIControllerComponent_Ship_MiningShuttle),
			typeof(MovementComponent_Complex_Ship), typeof(InventoryComponent), typeof(SocketComponent), typeof(SpecialActionComponent)), false);
		shuttle.GetComponent<SphereCollider>().radius = 3f;
		AIControllerComponent_Ship_MiningShuttle ai = shuttle.GetComponent<AIControllerComponent_Ship_MiningShuttle>();
		AIState_Ship_MiningShuttle_Mine mine = Asset<AIState_Ship_MiningShuttle_Mine>("ShuttleMine");
		mine.MineDuration = 2f;
		ai.StatePrefabs = new List<AIState> { Asset<AIState_Ship_MiningShuttle_MoveToTarget>("ShuttleMoveToTarget"), mine, Asset<AIState_Ship_MiningShuttle_ReturnCargo>("ShuttleReturnCargo") };
		ai.DefaultNonCombatState = ai.StatePrefabs[0];
		// The shuttle wants to be 20 to 60 units from its target, which is inside the harvest's
		// 100-unit range and AI start range of 0 to 100 set below.
		ai.DesiredRangeToTarget = new FloatRange(20f, 60f);
		ai.ReturnRange = 40f;
		ai.RadarRange.BaseValue = 1000f;
		MovementComponent_Complex_Ship drone = shuttle.GetComponent<MovementComponent_Complex_Ship>();
		drone.StartingPlane = MovementComponent.EStartingPlane.Custom;
		drone.MovementDataPrefab = Movement<MovementData>("ShuttleMovement", 80f, 150f, 100f);
		drone.MovementStates = Asset<MovementStateCollection>("ShuttleMovementStates");
		drone.MovementStates.StartingState = Asset<MovementState_MiningDrone>("MiningDrone");
		drone.MovementStates.States.Add(drone.MovementStates.StartingState);
		shuttle.GetComponent<InventoryComponent>().CargoSpace = 100;
		SpecialAction_Harvest harvest = Prefab<SpecialAction_Harvest>("Harvest");
		harvest.AimType = harvest.AIAimType = SpecialAction_Aimed.ESpecialActionAimType.ToTargetLocation;
		harvest.Range = 100f;
		harvest.AIStartRange = new FloatRange(0f, 100f);
		harvest.Duration = mine.MineDuration;
		harvest.EmissionRate = 10;
		harvest.Effect = Child(harvest.gameObject, "Tracer").AddComponent<VFXTracer>();
		Armed(shuttle, shuttle, "Bay", 0f, harvest);

		SpecialAction_LaunchMiningShuttle launch = Prefab<SpecialAction_LaunchMiningShuttle>("LaunchShuttle");
		launch.AimType = SpecialAction_Aimed.ESpecialActionAimType.ToTargetLocation;
		launch.Range = 600f;
		launch.MaxShuttles = 1;
		launch.ShuttlePrefab = shuttle;
		// The launch action is added to the player prefab before the freighter is copied from it,
		// so the freighter carries the launch action too.
		Armed(world.PlayerPrefab, world.PlayerPrefab, "Bay", 0f, launch);
		world.PlayerPrefab.SetActive(false);
		GameObject freighter = Object.Instantiate(world.PlayerPrefab);
		world.PlayerPrefab.SetActive(true);
		freighter.name = freighter.GetComponent<ShipComponent>().DisplayName = "Freighter";
		freighter.GetComponent<InventoryComponent>().CargoSpace = 200;
		Resources.Register(freighter);
		freighter.SetActive(true);

		// The city: a market and a corporate office to land at, with shuttle bays in clear line, repair.
		SSManagerComponent city = world.CityPrefabs[0];
		// Repair costs 1 credit per point and restores 20 points per second, so 100 points cost
		// 100 credits and take 5 s.
		city.CostPerRepairPoint = 1f;
		city.RepairEffectPrefab = Prefab<GameEffect_StationRepair>("StationRepair");
		city.RepairEffectPrefab.RepairRatePerSec = 20f;
		city.ShuttlePrefab = Asset<ShuttleObject>("StationShuttle");
		city.ShuttlePrefab.Speed = 200f;
		city.ShuttlePrefab.ShuttleMesh = new Mesh { name = "StationShuttle" };
		Interaction_Land land = Resources.Load<Interaction_Land>("Land");
		// The market and the office are placed on opposite sides of the city's origin, at (230, 0,
		// -300) and (-200, 0, 200).
		city.PieceData.Add(new SSManagerComponent.PieceSpawnData { PiecePrefab = Piece<SSPieceComponent_Market>("MarketPiece", "Market", land), Position = new Vector3(230f, 0f, -300f), Rotation = Quaternion.identity });
		city.PieceData.Add(new SSManagerComponent.PieceSpawnData { PiecePrefab = Piece<SSPieceComponent_CorporateOffice>("OfficePiece", "Corporate Office", land), Position = new Vector3(-200f, 0f, 200f), Rotation = Quaternion.identity });

		UIScreen_Market market = screens.OfType<UIScreen_Market>().First();
		GameObject rows = Child(market.gameObject, "Rows");
		rows.AddComponent<UIGrid>();
		// One market row is made per resource, ore first and then crystal. Each row is filled
		// before its resource is set.
		foreach (InventoryItem_Resource resource in new[] { ore, crystal })
		{
			UIMarketItem row = Child(rows, resource.name).AddComponent<UIMarketItem>();
			Fill(row);
			row.Resource = resource;
		}
	}

	/// <summary>A city piece to land at (a spot 50 below it, L) with a shuttle bay 30 above it.</summary>
	static GameObject Piece<T>(string name, string displayName, Interaction_Land land) where T : SSPieceComponent
	{
		GameObject piece = PiecePrefab(name, displayName, typeof(T));
		// City pieces use a wider 60° landing angle than the control center's 45°, and their spot
		// sits 50 units below the piece rather than 20 above.
		Landing(piece, land, 60f, -50f);
		GameObject bay = Child(piece, "ShuttleBay");
		bay.transform.localPosition = new Vector3(0f, 30f, 0f);
		ShuttleBayComponent shuttleBay = bay.AddComponent<ShuttleBayComponent>();
		shuttleBay.StartEndTransform = Child(bay, "Door").transform;
		// The door is 5 units along the bay's local z, so with no rotation on the bay it sits at
		// (0, 30, 5) in the piece's space.
		shuttleBay.StartEndTransform.localPosition = new Vector3(0f, 0f, 5f);
		return piece;
	}
}

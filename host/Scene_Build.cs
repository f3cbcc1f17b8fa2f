// The start: game effects, the player's station and its pieces, what cities show (flag, light,
// banner), the world event (mission) with its popups, and the props the world spawns (comets, beacons).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class HostScene
{
	/// <summary>
	/// The sections run in a fixed order because later ones reuse what earlier ones made: recycle
	/// and mesh go to every piece, the city's control center feeds the station, and the cutter and
	/// convoyTag become the mission's convoy.
	/// </summary>
	static partial void MakeBuildAssets()
	{
		// Game effects: registered and pooled, no network component; nebulae apply four of them.
		GameEffect_RadarRangeModifier radar = Prefab<GameEffect_RadarRangeModifier>("RadarDampening");
		radar.Modifier = radar.AIModifier = 0.5f;
		GameEffect_EngineModifier engine = Prefab<GameEffect_EngineModifier>("EngineDrag");
		engine.Modifier = engine.AccelerationModifier = 0.5f;
		GameEffect_Tag convoyTag = Prefab<GameEffect_Tag>("ConvoyTag");
		// Spawned objects carrying this effect get the Convoy tag, and the mission's reputation
		// handler below matches them through SpawnedTag "Convoy".
		convoyTag.Tags.Add("Convoy");
		NebulaComponent nebula = world.NebulaPrefabs[0];
		// Only the first nebula prefab is changed: three effects go in NebulaEffects here and one
		// in LocalPlayerNebulaEffects below, the four the section note counts.
		nebula.NebulaEffects.AddRange(new GameEffect[] { radar, engine, Prefab<GameEffect_NebulaDisableMapIndicator>("NebulaMapHiding") });
		nebula.LocalPlayerNebulaEffects.Add(Prefab<GameEffect_DisableLocalPlayerRadar>("RadarBlackout"));
		// The freighter is loaded by name from Resources; if either prefab lacks a MapComponent,
		// GetComponent returns null and this line throws.
		foreach (GameObject ship in new[] { world.PlayerPrefab, Resources.Load<GameObject>("Freighter") }) ship.GetComponent<MapComponent>().DisabledInNebulae = true;

		// Station pieces: the control center (shared with the cities) and four more kinds.
		Interaction_RecycleBuilding recycle = Asset<Interaction_RecycleBuilding>("RecycleBuilding");
		recycle.KeyboardShortcut = KeyCode.X;
		recycle.DisplayName = "Recycle";
		// One shared object serves as every piece's preview mesh, and its single material has a
		// null shader.
		GameObject mesh = Root("PieceMesh");
		mesh.AddComponent<MeshFilter>();
		mesh.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material((Shader)null) };
		SSManagerComponent city = world.CityPrefabs[0];
		GameObject control = city.ControlCenterPrefab.gameObject;
		// The last three arguments are cost, worker cost and workers: the control center costs 100
		// with worker cost 0 and workers 10, Population has workers 5, and the other three pieces
		// each have worker cost 2.
		StationPiece(control, recycle, mesh, 100, 0, 10);
		StationPiece(PiecePrefab("StationMarket", "StationMarket", typeof(SSPieceComponent_Market)), recycle, mesh, 100, 2, 0);
		StationPiece(PiecePrefab("Population", "Population", typeof(SSPieceComponent_Population)), recycle, mesh, 100, 0, 5);
		// StationPiece returns the object it was given, so the chain can reach the shield
		// generator's own component and set its strength.
		StationPiece(PiecePrefab("ShieldGenerator", "ShieldGenerator", typeof(SSPieceComponent_ShieldGenerator)), recycle, mesh, 100, 2, 0).GetComponent<SSPieceComponent_ShieldGenerator>().ShieldStrength = 100f;
		StationPiece(PiecePrefab("CorporateOffice", "CorporateOffice", typeof(SSPieceComponent_CorporateOffice)), recycle, mesh, 100, 2, 0);

		// The control center shows its city's flag and banner, and a light that grows with the city.
		GameObject flag = Child(control, "Flag");
		flag.AddComponent<UIPanel>();
		Fill(flag.AddComponent<VFXCityFlag>());
		Citylight light = Child(control, "CityLight").AddComponent<Citylight>();
		light.gameObject.AddComponent<Light>();
		light.IntensityRange = new FloatRange(0f, 1f);
		light.NumBuildingMaxIntensity = 5;
		light.EffectRadius = 3000f;
		VFXCityBanner banner = Child(control, "Banner").AddComponent<VFXCityBanner>();
		banner.Banners = Asset<VFXCityBannerCollection>("CityBanners");
		// Banners is the asset assigned on the line above, so the CityBanner prefab is added to
		// that asset's own list.
		banner.Banners.Banners.Add(Prefab("CityBanner", typeof(TweenRotation)));
		banner.Rotation = new Vector3(0f, 90f, 0f);

		// The player's station, founded by the first control center, repairs ships as cities do.
		SSManagerComponent station = Networked(Prefab("PlayerStation", typeof(FactionComponent), typeof(SSManagerComponent), typeof(MapComponent), typeof(SaveComponent)), true).GetComponent<SSManagerComponent>();
		// The station copies the city's control center prefab, repair effect and repair cost, so
		// the city section above must have run first.
		station.ControlCenterPrefab = city.ControlCenterPrefab;
		station.RepairEffectPrefab = city.RepairEffectPrefab;
		station.CostPerRepairPoint = city.CostPerRepairPoint;
		playerPrefab.SpaceStationPrefab = station;
		// First() throws if screens holds no UIScreen_Build, so the screens list has to be filled
		// before this method runs.
		SSBuildPreview preview = screens.OfType<UIScreen_Build>().First().BuildPreviewPrefab;
		preview.gameObject.AddComponent<MeshFilter>();
		preview.gameObject.AddComponent<MeshRenderer>();
		// Both materials have a null shader, so only their names tell valid and invalid apart.
		preview.ValidMaterial = new Material((Shader)null) { name = "Valid" };
		preview.InvalidMaterial = new Material((Shader)null) { name = "Invalid" };

		// A ship to spawn (a mission's convoy, or SPAWNATCURSOR cutter <faction>): a plain hull of a faction, that AIs perceive.
		GameObject cutter = Networked(Prefab("Cutter", typeof(SphereCollider), typeof(CollisionComponent), typeof(DamageComponent), typeof(FactionComponent), typeof(GameEffectComponent), typeof(SelectionComponent), typeof(MapComponent)), false);
		// The convoy is one of these cutters, spawned with 100 hull.
		cutter.GetComponent<DamageComponent>().StartingHull = 100f;
		cutter.GetComponent<SelectionComponent>().DisplayName = "Cutter";
		Perceptible(cutter);

		// The world event, spawned at a city a player is near (or SPAWNATCURSOR mission): armed pirates attack the city's convoy.
		GameObject mission = Networked(Prefab("Mission", typeof(EventComponent), typeof(SpawnComponent_CityCentric)), false);
		SpawnComponent_CityCentric nearCity = mission.GetComponent<SpawnComponent_CityCentric>();
		nearCity.Category = "Mission";
		// The spawner's own 30 s cooldown is paired with a 30 s Mission category cooldown
		// registered on the world below.
		nearCity.Cooldown = 30f;
		nearCity.CitySize = new IntRange(1, 10);
		nearCity.RangeFromAnyPlayer = new FloatRange(500f, 2500f);
		world.CategoryCooldowns.Add(new WorldGeneratorData.SpawnCategoryCooldown { Category = "Mission", Cooldown = 30 });
		// Handlers are keyed by event name: MissionSpawn gets the location notice, MissionStart
		// the dialog and both spawns, and ConvoyLost and SpawnsDied the closing handlers, all with
		// delay 0 except the two End handlers at 1 s.
		MissionHandler<EventHandlerComponent_Notification_Location>(mission, "MissionSpawn", 0f, "Distress call").Notification = (UINotification)PopupPrefab(typeof(UINotification_Location), "LocationNotification");
		MissionHandler<EventHandlerComponent_DialogBox>(mission, "MissionStart", 0f, "Convoy under attack").DialogBox = (UIDialogBox)PopupPrefab(typeof(UIDialogBox), "DialogBox");
		EventHandlerComponent_Spawn pirates = MissionHandler<EventHandlerComponent_Spawn>(mission, "MissionStart", 0f, null);
		pirates.SpawnDistance = new FloatRange(100f, 150f);
		// Two raiders of the Pirates faction, named as a string, spawn at a distance of 100 to 150
		// with a RangeOffset of 0 to 50.
		pirates.Spawns.Add(new EventHandlerComponent_Spawn.SpawnData { Number = 2, Prefab = Resources.Load<GameObject>("PirateRaider"), Faction = "Pirates", Effects = new List<GameEffect>(), RangeOffset = new FloatRange(0f, 50f) });
		EventHandlerComponent_Spawn convoy = MissionHandler<EventHandlerComponent_Spawn>(mission, "MissionStart", 0f, null);
		// The convoy handler names ConvoyLost as its AllSpawnsDiedEvent, which is the event the
		// lost notification and one End handler wait on.
		convoy.AllSpawnsDiedEvent = "ConvoyLost";
		convoy.Spawns.Add(new EventHandlerComponent_Spawn.SpawnData { Number = 1, Prefab = cutter, UseNearestCityFaction = true, Effects = new List<GameEffect> { convoyTag } });
		// One notification prefab is shared by the "Convoy lost" and "Convoy saved" handlers.
		UINotification notification = (UINotification)PopupPrefab(typeof(UINotification), "Notification");
		MissionHandler<EventHandlerComponent_Notification>(mission, "ConvoyLost", 0f, "Convoy lost").Notification = notification;
		MissionHandler<EventHandlerComponent_End>(mission, "ConvoyLost", 1f, null);
		MissionHandler<EventHandlerComponent_RewardCredits>(mission, "SpawnsDied", 0f, null).Amount = 100;
		MissionHandler<EventHandlerComponent_ReputationEvent>(mission, "SpawnsDied", 0f, null).SpawnedTag = "Convoy";
		MissionHandler<EventHandlerComponent_Notification>(mission, "SpawnsDied", 0f, "Convoy saved").Notification = notification;
		EventHandlerComponent_DialogBox_Stats stats = MissionHandler<EventHandlerComponent_DialogBox_Stats>(mission, "SpawnsDied", 0f, "Mission complete");
		stats.DialogBox = (UIDialogBox)PopupPrefab(typeof(UIDialogBox_Stats), "StatsDialogBox");
		// The value is the text "100", written by hand to match the reward Amount above; changing
		// one leaves the other as it is.
		stats.Stats.Add(new EventHandlerComponent_DialogBox_Stats.StatEntry { NameString = "Reward", ValueString = "100" });
		MissionHandler<EventHandlerComponent_End>(mission, "SpawnsDied", 1f, null);

		// Spawned props: comets in the outer ring near a player, beacons at cities a player is near.
		GameObject comet = Networked(Prefab("Comet", typeof(Rigidbody), typeof(SphereCollider), typeof(CollisionComponent), typeof(MovementComponent_Comet), typeof(SpawnComponent_WorldCentric), typeof(SelectionComponent), typeof(MapComponent)), false);
		MovementComponent_Comet cometMove = comet.GetComponent<MovementComponent_Comet>();
		cometMove.Speed = 50f;
		cometMove.Tumble = new FloatRange(0.1f, 0.5f);
		cometMove.StartingPlane = MovementComponent.EStartingPlane.Comet;
		// Comets get a 2 s spawner cooldown here, while the world's Comet category cooldown added
		// below is 4.
		SpawnComponent_WorldCentric inRing = PropSpawner<SpawnComponent_WorldCentric>(comet, "Comet", 2f);
		inRing.RangeFromWorldCenter = new FloatRange(15000f, 17000f);
		inRing.RangeFromAnyPlayer = new FloatRange(500f, 2500f);
		world.CategoryCooldowns.Add(new WorldGeneratorData.SpawnCategoryCooldown { Category = "Comet", Cooldown = 4 });
		// Unlike missions and comets, beacons get no category cooldown entry on the world.
		GameObject beacon = Networked(Prefab("Beacon", typeof(SpawnComponent_CityCentric), typeof(SelectionComponent), typeof(MapComponent)), false);
		SpawnComponent_CityCentric atCity = PropSpawner<SpawnComponent_CityCentric>(beacon, "Beacon", 3f);
		atCity.CitySize = new IntRange(1, 10);
		atCity.RangeFromAnyPlayer = new FloatRange(1200f, 2500f);
	}

	/// <summary>What every piece holds: cost and workforce, the recycle interaction, a preview mesh, four
	/// attach points at its edges (the first is the one a new piece aligns by) and the build-overlap sphere.</summary>
	static GameObject StationPiece(GameObject go, Interaction recycle, GameObject mesh, int cost, int workerCost, int workers)
	{
		// Unity's GetComponent also matches derived types, so this finds the market, population
		// and other piece components as SSPieceComponent.
		SSPieceComponent piece = go.GetComponent<SSPieceComponent>();
		piece.BuildCost = cost;
		piece.WorkerCost = workerCost;
		piece.Workers = workers;
		piece.PreviewMesh = mesh;
		// The same recycle asset instance goes into every piece's interaction list.
		go.GetComponent<InteractionComponent>().InteractionAssets.Add(recycle);
		// The four points sit 40 units out along +x, -x, +z and -z, so the first, the one a new
		// piece aligns by, is at (40, 0, 0).
		foreach (Vector3 edge in new[] { Vector3.right, -Vector3.right, Vector3.forward, -Vector3.forward })
			Child(go, "AttachPoint").AddComponent<SSAttachPoint>().transform.localPosition = edge * 40f;
		GameObject space = Child(go, "BuildSpace");
		// The overlap sphere is on layer 11 with radius 15, well inside the 40-unit attach
		// distance.
		space.layer = 11;
		space.AddComponent<SphereCollider>().radius = 15f;
		return go;
	}

	/// <summary>A popup closes through the tweener on its root.</summary>
	static Component PopupPrefab(System.Type type, string name)
	{
		Component popup = UIPrefab(type, name);
		// Every popup, and every info panel made through Panel, gets this 0.2 s alpha tween on its
		// root.
		popup.gameObject.AddComponent<TweenAlpha>().duration = 0.2f;
		return popup;
	}

	static T MissionHandler<T>(GameObject mission, string activateEvent, float delay, string title) where T : EventHandlerComponent
	{
		// The handler is added on a child named after its type, and Defaults runs before the
		// event, delay and title are set.
		T handler = Child(mission, typeof(T).Name).AddComponent<T>();
		Defaults(handler);
		handler.ActivateEvent = activateEvent;
		handler.ActivateDelay = delay;
		// Title is set by reflection since not every handler type has that field; when GetField
		// returns null, ?. skips the call, so the title passed for such a type is dropped.
		typeof(T).GetField("Title")?.SetValue(handler, title);
		return handler;
	}

	static T PropSpawner<T>(GameObject prop, string category, float cooldown) where T : SpawnComponent
	{
		// The prefab must already hold a T and a RelevancyComponent; otherwise GetComponent
		// returns null and the assignments below throw.
		T spawn = prop.GetComponent<T>();
		spawn.Category = category;
		spawn.Cooldown = cooldown;
		spawn.GetComponent<RelevancyComponent>().DestroyIfNotRelevant = true;
		return spawn;
	}
}

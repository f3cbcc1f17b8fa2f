// The start: what the engine would load from the game's scene and prefabs, built in code. Prefabs are the
// plainest that let the jobs run (blank art, few fields) and are registered with the Resources stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class HostScene
{
	/// <summary>
	/// The game's assembly. Defaults and Fill only touch fields declared by types from it, and Ship
	/// and MakeAssets scan its types for movement states and screens.
	/// </summary>
	static readonly Assembly game = typeof(GameManager).Assembly;
	/// <summary>
	/// Build checks this for null to decide whether MakeAssets has already run in this process. It
	/// is assigned partway through MakeAssets, and every asset field here is then reused by later
	/// Build calls.
	/// </summary>
	static WorldGeneratorData world;
	/// <summary>
	/// These hold assets made once by MakeAssets. Build hands them to each fresh scene's services.
	/// </summary>
	static Player playerPrefab;
	static StarComponent star;
	static List<UIScreen> screens;
	static UIConfirmationDialogBox confirmation;
	static CityLogo logo;
	/// <summary>The UI's layer, seen only by the UI camera.</summary>
	const int UILayer = 5;

	/// <summary>A fresh scene: the engine stand-in is reset, the assets are made once per process (the game
	/// caches some of them in statics), then the camera, UI root with its UI camera and the GameManager object, whose
	/// activation runs GameManager.Awake (Init and PostInit to every service).</summary>
	public static GameObject Build()
	{
		// The reset comes before anything is created, so every object made below belongs to the
		// new scene.
		EngineLoop.Reset();
		if (world == null) MakeAssets();

		// The main camera sits 150 units up, and the 90° turn about x points it straight down at
		// the play plane.
		GameObject cam = new GameObject("Main Camera") { tag = "MainCamera" };
		cam.transform.position = new Vector3(0f, 150f, 0f);
		cam.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
		Camera main = cam.AddComponent<Camera>();
		main.farClipPlane = 5000f;
		// With UILayer 5, 1 << 5 is 32. The complement keeps every layer but the UI's, so world
		// and UI cameras never draw the same objects.
		main.cullingMask = ~(1 << UILayer);
		cam.AddComponent<CameraComponent>();
		// The UI camera sees the UI's layer only, orthographic at one unit a pixel, the screen's centre at the root.
		GameObject uiRoot = new GameObject("UI Root") { layer = UILayer };
		Camera uiCamera = Child(uiRoot, "Camera").AddComponent<Camera>();
		uiCamera.orthographic = true;
		// An orthographic size is half the view height in world units. A 768-pixel screen gives
		// 384, which is one unit per pixel.
		uiCamera.orthographicSize = Screen.height / 2f;
		uiCamera.cullingMask = 1 << UILayer;

		GameObject gm = new GameObject("GameManager");
		// The object stays inactive while the services are added and configured, so no Awake runs
		// on half-set fields. The SetActive(true) at the end starts them.
		gm.SetActive(false);
		gm.AddComponent<GameManager>();
		foreach (Type t in new[] { typeof(LogService), typeof(TypeIDService), typeof(PrefabRegistryService), typeof(ObjectPoolService), typeof(SoftReferenceService),
			typeof(NetworkService), typeof(PlayerService), typeof(FactionService), typeof(GameWorldService), typeof(CityService), typeof(AudioService), typeof(UIService), typeof(ConsoleService) })
			Defaults(gm.AddComponent(t));
		// These world settings are read when the services wake, so they must be assigned before
		// activation.
		GameWorldService gw = gm.GetComponent<GameWorldService>();
		gw.WorldData = world;
		gw.StarPrefab = star;
		gw.PlayerRespawnDelay = 5f;
		gw.WorldWidth = 40000f;
		// An empty object fills the intro menu's asset slot.
		gw.IntroMenuAssets = new GameObject("IntroMenuAssets");
		gm.GetComponent<PlayerService>().PlayerPrefab = playerPrefab;
		gm.GetComponent<CityService>().CityNames = new List<string> { "Arcadia", "Borealis", "Cygnus" };
		gm.GetComponent<CityService>().CityLogos = new List<CityLogo> { logo };
		gm.GetComponent<FactionService>().HostileFactions = new List<string> { "Pirates" };
		// The music source is an AudioSource on the GameManager object itself.
		gm.GetComponent<AudioService>().MusicSource = gm.AddComponent<AudioSource>();
		Sound(gm.GetComponent<AudioService>());
		UIService ui = gm.GetComponent<UIService>();
		ui.UIRoot = uiRoot;
		ui.ScreenPrefabsToLoad = screens;
		// Every screen prefab is loaded, but only the intro and the start menu are shown at start.
		ui.StartingScreenPrefabs = screens.Where(s => s is UIScreen_Intro || s is UIScreen_MenuStart).ToList();
		ui.ConfirmationDialogBoxPrefab = confirmation;
		gm.SetActive(true);
		return gm;
	}

	#region Assets
	static void MakeAssets()
	{
		// Every UIScreen subclass in the game becomes a UI prefab named after its type. Sorting by
		// name keeps the list's order the same from run to run.
		screens = game.GetTypes().Where(t => t.IsSubclassOf(typeof(UIScreen))).OrderBy(t => t.Name).Select(t => (UIScreen)UIPrefab(t, t.Name)).ToList();
		UIScreen_MenuStart menu = screens.OfType<UIScreen_MenuStart>().First();
		// Fill has already made these UILabel fields as children, so their text can be set
		// directly.
		menu.LastProfile.text = "No profile";
		menu.LastWorld.text = "No world";
		menu.LastServer.text = "No server";
		menu.LastServerIP.text = "-";
		confirmation = (UIConfirmationDialogBox)UIPrefab(typeof(UIConfirmationDialogBox), "ConfirmationDialogBox");

		logo = Prefab<CityLogo>("CityLogo");
		// Prefab only adds the component. Fill then gives the logo's widget fields children of
		// their own.
		Fill(logo);
		star = Prefab<StarComponent>("Star");
		star.Radius = 1500f;
		// Damage per second ranges from 10 to 50 inside the 1500 radius.
		star.DamagePerSecond = new FloatRange(10f, 50f);

		playerPrefab = Asset<Player>("Player");
		playerPrefab.RelevancyRange = 3000f;
		playerPrefab.PingMapDuration = 2f;
		playerPrefab.PingMapSoundName = "Ping";

		// Assigning this makes later Build calls skip MakeAssets.
		world = Asset<WorldGeneratorData>("WorldData");
		world.PlayerPrefab = Ship("PlayerShip");
		// The gate and the other large fixed objects passed true to Networked get world-wide
		// relevancy.
		world.JumpGatePrefab = Networked(Prefab("JumpGate", typeof(SelectionComponent), typeof(MapComponent), typeof(SaveComponent)), true);
		world.JumpGatePrefab.GetComponent<SelectionComponent>().DisplayName = "Jump Gate";
		world.JumpGateOrbitRadius = 10000f;
		world.SpaceBackground = Prefab("SpaceBackground");
		// Each count range is paired with a distance range. Belts fall within 0–4000, cities
		// 9000–11000, the gate orbit at 10000, nebulae 14000–16000 and planets 18000–22000.
		world.AsteroidBelts = new IntRange(1, 2);
		world.AsteroidBeltRange = new FloatRange(0f, 4000f);
		world.Nebulae = new IntRange(1, 2);
		world.NebulaeRange = new FloatRange(14000f, 16000f);
		world.Planets = new IntRange(1, 2);
		world.PlanetRange = new FloatRange(18000f, 22000f);
		world.Cities = new IntRange(2, 3);
		world.CityRange = new FloatRange(9000f, 11000f);

		// This section's component becomes the belt's AsteroidBeltSectionPrefab further down.
		GameObject section = Prefab("AsteroidBeltSection", typeof(AsteroidBeltSectionComponent));
		AsteroidBeltSectionComponent s = section.GetComponent<AsteroidBeltSectionComponent>();
		s.SectionLength = 1000f;
		s.AsteroidsPerSection = 3;
		s.RichAsteroidCount = new IntRange(0, 1);
		s.PercentAboveShipPlane = 0.3f;
		// The plain and rich heights get the same 20–60 span, above and below the ship plane.
		s.UpperHeightRange = s.RichUpperHeightRange = new FloatRange(20f, 60f);
		s.LowerHeightRange = s.RichLowerHeightRange = new FloatRange(20f, 60f);
		// Root registers this asset. Nothing here keeps a reference to it.
		Prefab("Asteroid", typeof(AsteroidComponent_ClientOnly), typeof(SphereCollider));
		InventoryItem_Resource ore = Asset<InventoryItem_Resource>("Ore");
		ore.DisplayName = "Ore";
		ore.SpacePerUnit = 1;
		// A rich asteroid starts with 50–100 ore at one space a unit, well inside its 1000 cargo.
		// StartingInventory is non-null because Prefab ran Defaults on the component.
		InventoryComponent rock = Networked(Prefab("RichAsteroid", typeof(Rigidbody), typeof(SphereCollider), typeof(CollisionComponent), typeof(AsteroidComponent_Rich), typeof(InventoryComponent), typeof(SelectionComponent)), false).GetComponent<InventoryComponent>();
		rock.CargoSpace = 1000;
		rock.StartingInventory.Add(new InventoryComponent.StartingInventoryData { Item = ore, Quantity = new IntRange(50, 100) });
		world.AsteroidBeltPrefab = Networked(Prefab("AsteroidBelt", typeof(AsteroidBeltComponent), typeof(MapComponent), typeof(SaveComponent)), true).GetComponent<AsteroidBeltComponent>();
		world.AsteroidBeltPrefab.AsteroidBeltSectionPrefab = s;
		world.AsteroidBeltPrefab.RotationRate = 0.1f;

		NebulaComponent nebula = Networked(Prefab("Nebula", typeof(NebulaComponent), typeof(MapComponent), typeof(SaveComponent)), true).GetComponent<NebulaComponent>();
		nebula.RadiusRange = new FloatRange(1000f, 1500f);
		nebula.EffectStartDepth = 200f;
		world.NebulaPrefabs = new List<NebulaComponent> { nebula };
		// The planet is only registered; the world data here keeps no reference to it.
		Networked(Prefab("Planet", typeof(Rigidbody), typeof(MovementComponent_Planet), typeof(MapComponent), typeof(SaveComponent)), true);

		GameObject piece = PiecePrefab("ControlCenter", "Control Center", typeof(SSPieceComponent));
		GameObject city = Networked(Prefab("City", typeof(FactionComponent), typeof(SSManagerComponent), typeof(InventoryComponent_City), typeof(MarketComponent), typeof(MapComponent), typeof(SaveComponent)), true);
		SSManagerComponent ss = city.GetComponent<SSManagerComponent>();
		// A city spawns one piece, the control center, unrotated. The same prefab's component also
		// serves as its ControlCenterPrefab.
		ss.PieceData.Add(new SSManagerComponent.PieceSpawnData { PiecePrefab = piece, Rotation = Quaternion.identity });
		ss.ControlCenterPrefab = piece.GetComponent<SSPieceComponent>();
		InventoryComponent_City stock = city.GetComponent<InventoryComponent_City>();
		stock.CargoSpace = 100000;
		stock.StartingResourceRange = new IntRange(20, 100);
		stock.ResourceIncreasePerMinute = new IntRange(1, 5);
		world.CityPrefabs = new List<SSManagerComponent> { ss };
		// These run after the base world prefabs and the screens exist. Combat's part reads
		// world.PlayerPrefab and the screens list.
		MakeFlightAssets();
		MakeCombatAssets();
		MakeTradeAssets();
		MakeBuildAssets();
		MakeSoundAssets();
		MakePanelAssets();
	}

	// Each job's prefabs, in a file of its own.
	static partial void MakeFlightAssets();
	static partial void MakeCombatAssets();
	static partial void MakeTradeAssets();
	static partial void MakeBuildAssets();
	static partial void MakeSoundAssets();
	static partial void MakePanelAssets();

	/// <summary>The player's ship: physics, ship movement with its states, damage, network, relevancy, selection,
	/// map, radar, inventory and ability slots; engine, thrust, fast-travel, landing, shield and hull sounds, a hull-hit camera shake.</summary>
	static GameObject Ship(string name)
	{
		// The ship is not world-wide, so RelevancyComponent's own range applies instead of the
		// override.
		GameObject ship = Networked(Prefab(name, typeof(Rigidbody), typeof(SphereCollider), typeof(CollisionComponent), typeof(ShipComponent), typeof(PlayerControllerComponent),
			typeof(MovementComponent_Complex_Ship), typeof(DamageComponent_Player), typeof(FactionComponent), typeof(SelectionComponent), typeof(MapComponent_Player),
			typeof(RadarComponent), typeof(InventoryComponent), typeof(SpecialActionComponent), typeof(GameEffectComponent)), false);
		ship.GetComponent<ShipComponent>().DisplayName = "Shuttle";
		ship.GetComponent<PlayerControllerComponent>().RadarRange.BaseValue = 2000f;
		ship.GetComponent<SelectionComponent>().SelectionDistance = 30f;
		ship.GetComponent<InventoryComponent>().CargoSpace = 100;
		DamageComponent_Player damage = ship.GetComponent<DamageComponent_Player>();
		damage.StartingHull = 100f;
		damage.StartingShields = 50f;
		damage.HullWarningThreshold = 0.25f;
		damage.HullDamagedCameraShake = Asset<CameraShake>("HullHitShake");
		// A range of 0 is set on the hull-hit shake.
		damage.HullDamagedCameraShake.Range = 0f;
		Sounds(damage);
		SpecialActionComponent abilities = ship.GetComponent<SpecialActionComponent>();
		abilities.StartingEnergy = 100f;
		abilities.EnergyRegenRate = 5f;
		MovementComponent_Complex_Ship move = ship.GetComponent<MovementComponent_Complex_Ship>();
		move.StartingPlane = MovementComponent.EStartingPlane.Ship;
		// The chained assignment sets all three replication flags to true.
		move.replicateRotation = move.replicateVelocity = move.replicateAngularVelocity = true;
		// Normal flight accelerates at 40 up to 60 and decelerates at 60. Fast travel uses 150 for
		// all three.
		move.MovementDataPrefab = Movement<MovementData>("ShipMovement", 40f, 60f, 60f);
		move.FastTravelMovementPrefab = Movement<MovementData_FastTravel>("ShipFastTravelMovement", 150f, 150f, 150f);
		move.MovementStates = Asset<MovementStateCollection>("ShipMovementStates");
		// The states are one asset per MovementState_Ship subclass except Normal itself, each
		// named after its type. First throws if the Normal_Manual subclass is missing from that
		// set.
		move.MovementStates.States = game.GetTypes().Where(t => t.IsSubclassOf(typeof(MovementState_Ship)) && t != typeof(MovementState_Ship_Normal)).OrderBy(t => t.Name).Select(t => (MovementState)Asset(t, t.Name)).ToList();
		move.MovementStates.StartingState = move.MovementStates.States.First(m => m is MovementState_Ship_Normal_Manual);
		Sounds(move);
		// Both engine sounds loop, while the other effects play once.
		move.NormalEngineSound.audio.loop = move.FastTravelEngineSound.audio.loop = true;
		return ship;
	}

	/// <summary>
	/// Every movement data made here shares the angular values 2, 4 and 4 and a 20° tilt. Callers
	/// override them afterwards, as the missile does.
	/// </summary>
	static T Movement<T>(string name, float acceleration, float maxSpeed, float deceleration) where T : MovementData
	{
		T data = Asset<T>(name);
		data.Acceleration.BaseValue = acceleration;
		data.MaxSpeed.BaseValue = maxSpeed;
		data.Deceleration.BaseValue = deceleration;
		data.MaxAngularSpeed.BaseValue = 2f;
		data.AngularAcceleration.BaseValue = 4f;
		data.AngularDeceleration.BaseValue = 4f;
		data.MaxTiltAngle = 20f;
		return data;
	}

	/// <summary>Sent to clients: a network component and relevancy (world-wide for the big fixed objects).</summary>
	static GameObject Networked(GameObject prefab, bool worldWide)
	{
		// Defaults runs on both added components so their lists and strings exist before the
		// fields below are set.
		Defaults(prefab.AddComponent<NetworkComponent>());
		RelevancyComponent relevancy = prefab.AddComponent<RelevancyComponent>();
		Defaults(relevancy);
		// The value is always 100000, but it only takes effect when worldWide is true. It lies
		// well beyond the 40000 world width Build sets.
		relevancy.RelevancyRangeOverride = new FloatOverride { UseOverride = worldWide, Value = 100000f };
		return prefab;
	}

	/// <summary>A prefab asset tagged as the prefab registry expects; bodies float (no gravity).</summary>
	static GameObject Prefab(string name, params Type[] components)
	{
		GameObject go = Root(name);
		go.tag = "Pooled";
		foreach (Type t in components) Defaults(go.AddComponent(t));
		// These defaults follow the component loop, so they cover any Rigidbody or SphereCollider
		// just added. Gravity is off and spheres start at radius 20; callers override them, as
		// Projectile does with 5.
		foreach (Rigidbody body in go.GetComponents<Rigidbody>()) body.useGravity = false;
		foreach (SphereCollider sphere in go.GetComponents<SphereCollider>()) sphere.radius = 20f;
		return go;
	}

	static T Prefab<T>(string name) where T : Component { return Prefab(name, typeof(T)).GetComponent<T>(); }

	/// <summary>A station piece: selectable, of a faction, 1000 hull, with interactions.</summary>
	static GameObject PiecePrefab(string name, string displayName, Type type)
	{
		GameObject go = Networked(Prefab(name, typeof(SphereCollider), typeof(CollisionComponent), type, typeof(DamageComponent), typeof(FactionComponent), typeof(SelectionComponent), typeof(InteractionComponent)), false);
		// The type passed in must be an SSPieceComponent or derive from it, since its display name
		// is read back as one here.
		go.GetComponent<SSPieceComponent>().DisplayName = go.GetComponent<SelectionComponent>().DisplayName = displayName;
		go.GetComponent<SelectionComponent>().SelectionDistance = 30f;
		go.GetComponent<DamageComponent>().StartingHull = 1000f;
		return go;
	}

	/// <summary>A registered, inactive-in-the-world root: adding components to it wakes nothing.</summary>
	static GameObject Root(string name)
	{
		GameObject go = new GameObject(name);
		// Registration happens while the object is inactive. The object is active again when
		// returned.
		go.SetActive(false);
		Resources.Register(go);
		go.SetActive(true);
		return go;
	}

	static T Asset<T>(string name) where T : ScriptableObject { return (T)Asset(typeof(T), name); }
	static ScriptableObject Asset(Type type, string name)
	{
		// The asset is created by runtime type, which lets Ship build one per state subclass found
		// by reflection.
		ScriptableObject asset = ScriptableObject.CreateInstance(type);
		asset.name = name;
		Defaults(asset);
		Resources.Register(asset);
		return asset;
	}

	/// <summary>What the engine's loading gives every serialized field: strings empty, lists, arrays and
	/// serializable classes made.</summary>
	static void Defaults(object o, int depth = 0)
	{
		// The depth cap stops recursion after five nested levels of serializable classes, so a
		// class that holds its own type cannot loop forever.
		if (o == null || depth > 4) return;
		// The walk goes up the base types while they stay in the game's assembly, so engine base
		// classes are left alone. DeclaredOnly keeps each field to a single visit.
		for (Type t = o.GetType(); t != null && t.Assembly == game; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// Fields that are non-serialized, readonly or private without SerializeField are
				// skipped. Fields already holding a value are skipped too, so initialisers and
				// earlier assignments survive and a second call changes nothing.
				if (f.IsNotSerialized || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.GetValue(o) != null) continue;
				Type ft = f.FieldType;
				if (ft == typeof(string)) f.SetValue(o, "");
				else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
				else if (ft.IsClass && ft.IsSerializable && !ft.IsAbstract && !typeof(Delegate).IsAssignableFrom(ft) && ft.Assembly == game && ft.GetConstructor(Type.EmptyTypes) != null)
				{
					object v = Activator.CreateInstance(ft);
					// The nested object is filled before being stored, so its own lists and
					// strings exist too.
					Defaults(v, depth + 1);
					f.SetValue(o, v);
				}
			}
	}
	#endregion

	#region UI
	/// <summary>A UI prefab on the UI's layer: the component on a root, every widget field filled by a child holding it,
	/// and prefab fields (named so, and the HUD's quick messages) by prefabs of their own.</summary>
	static Component UIPrefab(Type type, string name)
	{
		GameObject go = Root(name);
		go.layer = UILayer;
		Component c = go.AddComponent(type);
		Fill(c);
		return c;
	}

	static void Fill(Component c)
	{
		Defaults(c);
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			// The `as Object` test uses Unity's object conversion, so a destroyed object counts as
			// empty. Fields set before Fill are kept; combat's TargetFrame relies on this.
			if (f.DeclaringType.Assembly != game || f.GetValue(c) as Object) continue;
			Type ft = f.FieldType;
			// For example, a field named AbilityButtonPrefab or one typed as a UIQuickMessage
			// counts as a prefab. Any other widget field is a child.
			bool prefab = f.Name.Contains("Prefab") || typeof(UIQuickMessage).IsAssignableFrom(ft);
			if (ft == typeof(GameObject))
			{
				// A prefab GameObject field becomes a separate registered root named
				// "Owner.Field", with Label and Icon children. A plain one becomes a child named
				// after the field.
				GameObject go = prefab ? Root(c.name + "." + f.Name) : Child(c.gameObject, f.Name);
				if (prefab) { Child(go, "Label").AddComponent<UILabel>(); Child(go, "Icon").AddComponent<UISprite>(); }
				f.SetValue(c, go);
			}
			else if (typeof(Component).IsAssignableFrom(ft) && !typeof(UIAtlas).IsAssignableFrom(ft))
			{
				// A prefab component field gets its own UIPrefab, which fills it. A plain one
				// becomes a child holding that component and is filled here. Atlas fields are left
				// empty.
				Component v = prefab ? UIPrefab(ft, c.name + "." + f.Name) : Child(c.gameObject, f.Name).AddComponent(ft);
				if (!prefab) Fill(v);
				f.SetValue(c, v);
			}
		}
	}

	/// <summary>A child on its parent's layer.</summary>
	static GameObject Child(GameObject parent, string name)
	{
		// The child copies the parent's layer, so UI children stay visible to the UI camera.
		GameObject go = new GameObject(name) { layer = parent.layer };
		go.transform.parent = parent.transform;
		return go;
	}
	#endregion
}

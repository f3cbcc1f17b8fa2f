// The start, combat's part: weapons on the player's ship, AI ships and a turret (SPAWNATCURSOR raider Pirates,
// SPAWNATCURSOR pirateturret Pirates, SPAWNATCURSOR patrol), projectiles and a homing missile, death with
// fracture pieces, and the target UI under the HUD. Plainest form, blank art, short timers.
using System;
using System.Linq;
using UnityEngine;

public static partial class HostScene
{
	/// <summary>The projectiles' own layer (a user layer of the project's settings).</summary>
	const int ProjectileLayer = 8;

	/// <summary>
	/// This runs inside MakeAssets after the world data and screens are made. It reads
	/// world.PlayerPrefab and the HUD from them.
	/// </summary>
	static partial void MakeCombatAssets()
	{
		// One explosion serves both as the death effect and as every projectile's blast. It lasts
		// 2 s.
		GameObject explosion = Prefab("Explosion", typeof(Lifetime));
		explosion.GetComponent<Lifetime>().Duration = 2f;
		DeathBehavior death = Asset<DeathBehavior>("ShipDeath");
		death.DeathEffects.Add(explosion);
		// Three effects play 0.2–0.5 s apart. The wreck spirals down at a constant 30 after a 1 s
		// transition and is destroyed at depth -60.
		death.NumDeathEffects = 3;
		death.DeathEffectsFrequency = new FloatRange(0.2f, 0.5f);
		death.DeathSpiralDownSpeedRange = new FloatRange(30f, 30f);
		death.DeathSpiralTransitionTime = 1f;
		death.DeathSpiralDestroyDepth = -60f;

		// Q laser, W beam, E shell aimed at the mouse, R homing missile, T engine boost.
		SpecialAction_Instant laser = Ability<SpecialAction_Instant>("Laser", 0.5f, 10f, 0.3f);
		// Ability arguments run cooldown, energy, then duration: 0.5 s, 10 and 0.3 s. The three
		// shots 0.1 s apart fall within that duration. Players and AIs aim the same way.
		laser.AimType = laser.AIAimType = SpecialAction_Aimed.ESpecialActionAimType.ToTargetLocation;
		laser.NumberOfShots = 3;
		laser.DelayBetweenShots = 0.1f;
		laser.DamagePerShot = 10f;
		laser.Range = 600f;
		laser.AIStartRange = new FloatRange(0f, 500f);
		// AIs open fire only within 500, inside the 600 range, and wait 2 s between uses.
		laser.AICooldown = 2f;

		SpecialAction_Beam beam = Ability<SpecialAction_Beam>("Beam", 5f, 20f, 3f);
		beam.AimType = beam.AIAimType = SpecialAction_Aimed.ESpecialActionAimType.ToTargetLocation;
		beam.Range = 400f;
		beam.ChargeUpTime = 0.5f;
		beam.DamagePerSecond = 20f;
		// The empty curve is set here; the beam's damage comes from the 20 per second.
		beam.DamageBonusCurve = new AnimationCurve();
		beam.BeamPrefab = Prefab<ArcReactor_Arc>("BeamArc");
		// The beam target and the four sounds are children of the beam prefab, so copies carry
		// them along.
		beam.BeamTarget = Child(beam.gameObject, "BeamTarget").transform;
		beam.ChargeUpSound = Sound(beam.gameObject, "ChargeUp");
		beam.BeamSound = Sound(beam.gameObject, "Beam");
		beam.BeamReleaseSound = Sound(beam.gameObject, "Release");
		beam.BeamStopSound = Sound(beam.gameObject, "Stop");
		beam.ImpactEffectCooldown = 0.5f;

		SpecialAction_Spawn shell = Ability<SpecialAction_Spawn>("Cannon", 1f, 15f, 0.1f);
		// Only the player's aim is set here; the AI aim keeps its default.
		shell.AimType = SpecialAction_Aimed.ESpecialActionAimType.ToMouseLocation;
		shell.ProjectileVelocity = 100f;
		shell.Range = 600f;
		// The shell flies on the simple projectile movement. The missile below instead gets
		// complex movement steered by an AI.
		shell.SpawnObjectPrefab = Projectile("Shell", explosion, typeof(MovementComponent_Projectile));

		SpecialAction_Spawn launcher = Ability<SpecialAction_Spawn>("Launcher", 2f, 20f, 0.1f);
		launcher.AimType = launcher.AIAimType = SpecialAction_Aimed.ESpecialActionAimType.ToTargetLocation;
		launcher.ProjectileVelocity = 150f;
		launcher.Range = 1500f;
		// The chained assignment stores the missile on the launcher and keeps it for the setup
		// below.
		GameObject missile = launcher.SpawnObjectPrefab = Projectile("HomingMissile", explosion, typeof(MovementComponent_Complex), typeof(AIControllerComponent));
		MovementComponent_Complex homing = missile.GetComponent<MovementComponent_Complex>();
		// The missile's turning replaces Movement's shared 2/4/4 with 3 maximum and 10 for
		// acceleration and deceleration.
		homing.MovementDataPrefab = Movement<MovementData>("MissileMovement", 200f, 150f, 60f);
		homing.MovementDataPrefab.MaxAngularSpeed.BaseValue = 3f;
		homing.MovementDataPrefab.AngularAcceleration.BaseValue = homing.MovementDataPrefab.AngularDeceleration.BaseValue = 10f;
		homing.MovementStates = States("MissileMovementStates", Asset<MovementState_HomingMissile>("MissileHoming"));
		// The missile has a combat state only, so AI leaves the non-combat state null.
		AI(missile, Asset<AIState_HomingMissile>("MissileAI"), null);

		SpecialAction_Self boost = Ability<SpecialAction_Self>("Boost", 10f, 20f, 0.1f);
		GameEffect_EngineModifier engine = Prefab<GameEffect_EngineModifier>("BoostEffect");
		engine.Duration = 5f;
		// For 5 s, both the general modifier and the acceleration modifier are 1.5.
		engine.Modifier = engine.AccelerationModifier = 1.5f;
		boost.EffectPrefabs.Add(engine);

		GameObject ship = world.PlayerPrefab;
		Perceptible(ship);
		Mortal(ship, death);
		// Mortal has just added the DeathComponent. Before that call, this lookup would find none.
		Sounds(ship.GetComponent<DeathComponent>());
		ship.GetComponent<PlayerControllerComponent>().AbilityIndicatorPrefab_Arrow = Prefab<UIAbilityIndicator_Arrow>("AimArrow");
		// The ship already has a SpecialActionComponent from Ship, so Armed reuses it and keeps
		// its energy settings. It only adds a socket component and the "Front" socket 30 ahead.
		Armed(ship, ship, "Front", 30f, laser, beam, shell, launcher, boost);

		// AI: a raider fighting face on and patrolling space; a patrol ship strafing and patrolling cities (those
		// not hostile to its faction, so not a pirate); a turret.
		MovementComponent_Complex_Ship playerMove = ship.GetComponent<MovementComponent_Complex_Ship>();
		// Both AI ships share this one-state collection and the player's movement data.
		MovementStateCollection aiMoves = States("AIShipMovementStates", Asset<MovementState_Ship_Normal>("AIShipNormal"));
		AIState_Ship_PatrolCities cities = Asset<AIState_Ship_PatrolCities>("PatrolCities");
		cities.TimeSpentAtCities = 10f;
		// Each tuple holds the prefab name, the combat state and the non-combat state.
		foreach (var p in new[] { Tuple.Create("PirateRaider", (AIState)Asset<AIState_Ship_Combat_Basic>("CombatBasic"), (AIState)Asset<AIState_Ship_PatrolSpace>("PatrolSpace")),
			Tuple.Create("PatrolShip", (AIState)Asset<AIState_Ship_Combat_Strafing>("CombatStrafing"), (AIState)cities) })
		{
			GameObject aiShip = Networked(Prefab(p.Item1, typeof(Rigidbody), typeof(SphereCollider), typeof(CollisionComponent), typeof(ShipComponent), typeof(MovementComponent_Complex_Ship),
				typeof(DamageComponent), typeof(FactionComponent), typeof(SelectionComponent), typeof(AIControllerComponent_Ship)), false);
			// The first six letters give "Pirate" and "Patrol", so every name here needs at least
			// six characters. Each ship has 60 hull and 20 shields.
			Target(aiShip, p.Item1.Substring(0, 6), 60f, 20f);
			Mortal(aiShip, death);
			// The AI ships carry only the shared laser asset.
			Armed(aiShip, aiShip, "Front", 30f, laser);
			MovementComponent_Complex_Ship move = aiShip.GetComponent<MovementComponent_Complex_Ship>();
			move.StartingPlane = MovementComponent.EStartingPlane.Ship;
			move.replicateRotation = move.replicateVelocity = move.replicateAngularVelocity = true;
			move.MovementDataPrefab = playerMove.MovementDataPrefab;
			move.FastTravelMovementPrefab = playerMove.FastTravelMovementPrefab;
			move.MovementStates = aiMoves;
			// AI finds the component as AIControllerComponent. Here that is the
			// AIControllerComponent_Ship added above, hence the cast.
			AIControllerComponent_Ship ai = (AIControllerComponent_Ship)AI(aiShip, p.Item2, p.Item3);
			// The ship tries to keep its target 100–200 away.
			ai.DesiredRangeToTarget = new FloatRange(100f, 200f);
		}

		GameObject turret = Networked(Prefab("PirateTurret", typeof(Rigidbody), typeof(SphereCollider), typeof(CollisionComponent), typeof(DamageComponent), typeof(FactionComponent), typeof(SelectionComponent),
			typeof(TurretMovementComponent), typeof(AIControllerComponent_Turret)), false);
		// The turret has 80 hull and no shields.
		Target(turret, "Turret", 80f, 0f);
		Mortal(turret, death);
		TurretMovementComponent mount = turret.GetComponent<TurretMovementComponent>();
		// The gun is a child of the base and turns at 90. Armed puts the socket on the gun with z
		// 0, so shots leave from the gun's pivot as it rotates.
		mount.TurretBase = Child(turret, "TurretBase");
		mount.Turret = Child(mount.TurretBase, "Gun");
		mount.TurnSpeed = 90f;
		Armed(turret, mount.Turret, "Gun", 0f, laser);
		// The turret's radar is narrowed to 800 after AI sets 1500.
		AI(turret, Asset<AIState_Turret_Basic>("TurretBasic"), null).RadarRange.BaseValue = 800f;

		// The HUD's ability buttons show icon, key and cooldown; the target frame, reticule, label and
		// offscreen arrow sit under the HUD.
		UIScreen_HUD hud = screens.OfType<UIScreen_HUD>().First();
		// Fill made this prefab as its own UI root and made its icon, key and cooldown fields as
		// empty child objects. The widgets are added to them here.
		UIAbilityButton button = hud.AbilityButtonPrefab;
		button.Icon.AddComponent<UISprite>();
		button.KeyLabel.AddComponent<UILabel>();
		button.CooldownIndicator.AddComponent<UISprite>();
		button.CooldownLabel.AddComponent<UILabel>();
		UITargetFrame frame = Child(hud.gameObject, "TargetFrame").AddComponent<UITargetFrame>();
		// The interaction button prefab is assigned before Fill. Fill then leaves it alone instead
		// of making a bare Label-and-Icon root for it.
		frame.InteractionButtonPrefab = UIPrefab(typeof(UIInteractionButton), "InteractionButton").gameObject;
		Fill(frame);
		GameObject reticule = Child(hud.gameObject, "Reticule");
		reticule.AddComponent<UIAttachToWorldObject>();
		UISelectionReticule rings = reticule.AddComponent<UISelectionReticule>();
		Fill(rings);
		// The colors are set after Fill, and the outer and inner rings get the same value.
		rings.OuterColor = rings.InnerColor = new UISelectionReticule.SelectionReticuleColor { HostileColor = Color.red, DeadColor = Color.gray, NeutralColor = Color.yellow };
		Fill(Child(hud.gameObject, "TargetLabel").AddComponent<UISelectionTargetLabel>());
		UITargetOffscreenIndicator arrow = Child(hud.gameObject, "OffscreenArrow").AddComponent<UITargetOffscreenIndicator>();
		Fill(arrow);
		arrow.HostileColor = Color.red;
		arrow.DeadColor = Color.gray;
		arrow.NeutralColor = Color.yellow;
		// The arrow stays 20 in from the screen edge.
		arrow.ScreenEdgePadding = 20;
	}

	static T Ability<T>(string name, float cooldown, float energy, float duration) where T : SpecialAction
	{
		T action = Prefab<T>(name);
		// The name doubles as display name and icon sprite name. A 0.5 s blank clip of that name
		// goes on an AudioSource on the prefab.
		action.DisplayName = action.IconAtlasSpriteName = name;
		action.Cooldown = cooldown;
		action.EnergyCost = energy;
		action.Duration = duration;
		action.gameObject.AddComponent<AudioSource>().clip = Clip(name, 0.5f);
		return action;
	}

	/// <summary>A sound effect: a child holding an AudioSource with a 1 s blank clip of its name.</summary>
	static AudioEffect Sound(GameObject parent, string name)
	{
		GameObject go = Child(parent, name);
		go.AddComponent<AudioSource>().clip = Clip(name, 1f);
		return go.AddComponent<AudioEffect>();
	}

	/// <summary>A networked trigger on the projectiles' layer that explodes on contact or at the end of its flight (Spawn sets the lifetime).</summary>
	static GameObject Projectile(string name, GameObject explosion, params Type[] movement)
	{
		// The shared projectile parts come first, then the movement types the caller asks for.
		GameObject p = Networked(Prefab(name, new[] { typeof(Rigidbody), typeof(SphereCollider), typeof(CollisionComponent), typeof(FactionComponent), typeof(Lifetime), typeof(ExplosionComponent) }.Concat(movement).ToArray()), false);
		p.layer = ProjectileLayer;
		SphereCollider sphere = p.GetComponent<SphereCollider>();
		// As a trigger, the projectile detects contact without a physical bounce. Its radius of 5
		// replaces Prefab's 20.
		sphere.isTrigger = true;
		sphere.radius = 5f;
		ExplosionComponent blast = p.GetComponent<ExplosionComponent>();
		blast.ExplosionDamage = 25f;
		blast.ExplosionRadius = 30f;
		// The explosion deals 25 damage within 30, whether it goes off on contact or when the
		// lifetime ends, and then the projectile is destroyed.
		blast.ExplodeOnCollision = blast.ExplodeOnLifetimeOver = blast.DestroyOnExplode = true;
		blast.ExplosionEffect = explosion;
		return p;
	}

	/// <summary>
	/// The single state is also the starting state.
	/// </summary>
	static MovementStateCollection States(string name, MovementState state)
	{
		MovementStateCollection states = Asset<MovementStateCollection>(name);
		states.States.Add(state);
		states.StartingState = state;
		return states;
	}

	static AIControllerComponent AI(GameObject go, AIState combat, AIState nonCombat)
	{
		// The component is looked up by its base type, so AI works on ship, turret and plain
		// controllers alike.
		AIControllerComponent ai = go.GetComponent<AIControllerComponent>();
		ai.RadarRange.BaseValue = 1500f;
		ai.DefaultCombatState = combat;
		ai.DefaultNonCombatState = nonCombat;
		// A missing non-combat state is left out, so the missile and the turret list only their
		// combat state.
		ai.StatePrefabs.AddRange(new[] { combat, nonCombat }.Where(s => s != null));
		return ai;
	}

	/// <summary>Selectable, perceived by AIs (three at a time), with shields and hull.</summary>
	static void Target(GameObject go, string name, float hull, float shields)
	{
		go.GetComponent<SelectionComponent>().DisplayName = name;
		go.GetComponent<SelectionComponent>().SelectionDistance = 30f;
		go.GetComponent<DamageComponent>().StartingHull = hull;
		go.GetComponent<DamageComponent>().StartingShields = shields;
		Perceptible(go);
	}

	static void Perceptible(GameObject go)
	{
		// Defaults runs before the two settings so any lists on the component exist.
		AIPerceptibleComponent perceptible = go.AddComponent<AIPerceptibleComponent>();
		Defaults(perceptible);
		perceptible.NumberOfAITickets = 3;
		perceptible.ThreatRating = AIPerceptibleComponent.EThreatRating.MediumThreat;
	}

	/// <summary>Dies with the death behaviour; hull hits with shields down break off a piece group.</summary>
	static void Mortal(GameObject go, DeathBehavior behavior)
	{
		DeathComponent death = go.AddComponent<DeathComponent>();
		Defaults(death);
		death.DeathBehavior = behavior;
		FractureMeshComponent fracture = go.AddComponent<FractureMeshComponent>();
		Defaults(fracture);
		// An existing Hull child is reused, otherwise a new one is made.
		fracture.DefaultMesh = (go.transform.Find("Hull") ?? Child(go, "Hull").transform).gameObject;
		GameObject wing = Child(go, "Wing");
		// A single Wing group holds two pieces.
		FracturePieceGroup group = wing.AddComponent<FracturePieceGroup>();
		Child(wing, "WingPiece").AddComponent<FracturePiece>();
		Child(wing, "WingTip").AddComponent<FracturePiece>();
		// The object's own sphere collider is the damage area. Once 30 is reached, the wing group
		// breaks off.
		go.GetComponent<DamageComponent>().LocationBasedDamageAreas.Add(new DamageComponent.LocationBasedDamage { Collider = go.GetComponent<SphereCollider>(), FracturePieces = group, DestroyThreshold = 30f });
	}

	/// <summary>A socket at z ahead on the mount, holding the actions.</summary>
	static void Armed(GameObject go, GameObject mount, string socket, float z, params SpecialAction[] actions)
	{
		SocketComponent sockets = go.GetComponent<SocketComponent>();
		// Defaults runs only on a component added here. An existing one keeps what it already had.
		if (sockets == null) Defaults(sockets = go.AddComponent<SocketComponent>());
		GameObject at = Child(mount, socket);
		at.transform.localPosition = new Vector3(0f, 0f, z);
		sockets.Sockets.Add(new SocketComponent.Socket { Name = socket, Transform = at.transform });
		SpecialActionComponent slots = go.GetComponent<SpecialActionComponent>();
		if (slots == null) Defaults(slots = go.AddComponent<SpecialActionComponent>());
		// Every action given is bound to the same socket by name.
		foreach (SpecialAction action in actions) slots.SpecialActionAssets.Add(new SpecialActionComponent.EquippedSpecialAction { ActionPrefab = action, SocketName = socket });
	}
}

/*
 * Each test starts a hosted game with Host, which stores the player's ship in the static field
 * that Mouse and Spawn measure from, so Host must come first. Input goes through TestGame.Do as
 * text commands (wait, click, tap, key, press, console), and slower effects are polled with
 * TestGame.Until. Spawn leans on SPAWNATCURSOR appending to SpawnedObjectContainer and picks the
 * container's last child. Tests read shared static state, which the assembly's serial test setting
 * keeps to one scene at a time.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Targeting, abilities, damage, death and respawn, AI and the combat console commands, in a hosted game
/// with ships spawned next to the player's by SPAWNATCURSOR. The AI, off while a test sets up, is on again after.</summary>
public class CombatTests : System.IDisposable
{
	/// <summary>
	/// Set by Host at the start of each test; until then it is null, or the ship of the previous
	/// test's game.
	/// </summary>
	static PlayerControllerComponent ship;

	/// <summary>
	/// xUnit calls Dispose after every test, so the static AIDisabled flag is cleared even when an
	/// assertion fails partway through.
	/// </summary>
	public void Dispose() { AIControllerComponent.AIDisabled = false; }

	/// <summary>A hosted game with the AI switched off.</summary>
	static void Host()
	{
		ship = TestGame.Hosted();
		// Issued after hosting, so ships spawned next stay idle until a test sends DISABLEAI
		// false.
		TestGame.Do("console DISABLEAI true");
	}

	/// <summary>The mouse over the point that far to the right of (+x) and ahead of (+z) the player's ship.</summary>
	static string Mouse(float right, float ahead) { return TestGame.Mouse(ship.transform.position + new Vector3(right, 0f, ahead)); }

	/// <summary>
	/// Example: Spawn("raider Pirates", 0f, 60f) aims the mouse 60 units ahead of the ship and
	/// spawns there; the new object is the container's last child, as the Transform enumerator
	/// yields children in the order they were attached.
	/// </summary>
	static GameObject Spawn(string what, float right, float ahead)
	{
		TestGame.Do(Mouse(right, ahead), "console SPAWNATCURSOR " + what);
		return GameManager.Instance.SpawnedObjectContainer.transform.Cast<Transform>().Last().gameObject;
	}

	/// <summary>
	/// Gives null when none exists, which some tests check to prove a UI element is gone.
	/// </summary>
	static T Live<T>() where T : Object { return Object.FindObjectOfType<T>(); }

	[Fact]
	public void ClickTabAndShiftTabPickTargetsThatTheTargetUIShows()
	{
		Host();
		GameObject raider = Spawn("raider Pirates", 0f, 60f), offscreen = Spawn("raider Pirates", 600f, 0f);
		TestGame.Do("wait 1.1", Mouse(0f, 60f), "click 0", "wait 0.1");
		Assert.Equal(raider, ship.Target.GetObject());
		UISelectionReticule reticule = Live<UISelectionReticule>();
		UISelectionTargetLabel label = Live<UISelectionTargetLabel>();
		// The six values are compared as one array, so a failure shows every mismatch at once.
		Assert.Equal(new object[] { 1f, Color.red, "Pirate", "Pirates", "Hostile (-100)", "Pirate" },
			new object[] { reticule.Frame.alpha, reticule.OuterSprite.color, label.TitleName.text, label.FactionName.text, label.ActivityStatus.text, Live<UITargetFrame>().NameLabel.text });

		// No ship was spawned at (-60, -60), so this click clears the target and the reticule
		// fades to alpha 0.
		TestGame.Do(Mouse(-60f, -60f), "click 0", "wait 0.1");
		Assert.Null(ship.Target.GetObject());
		Assert.Equal(0f, reticule.Frame.alpha);
		// With no target, Shift+Tab lands on the JumpGate and a following Tab moves on to the
		// raider.
		TestGame.Do("key down LeftShift", "tap Tab", "key up LeftShift");
		Assert.Equal("JumpGate", ship.Target.GetObject().name);
		TestGame.Do("tap Tab");
		Assert.Equal(raider, ship.Target.GetObject());
		// KILL acts on the current target, the raider, so Tab's next pick is the raider spawned
		// 600 units to the right, which the red offscreen arrow marks.
		TestGame.Do("console KILL", "tap Tab");
		UITargetOffscreenIndicator arrow = Live<UITargetOffscreenIndicator>();
		Assert.True(ship.Target.GetObject() == offscreen && arrow.IsActive && arrow.Sprite.color == Color.red);
	}

	[Fact]
	public void TheTargetFrameShowsTheTargetsEnabledInteractionsReusingItsButtons()
	{
		Host();
		SSManagerComponent city = CityService.Instance.GetNearestCity(ship.transform.position, false);
		SSPieceComponent center = city.GetStationPieces().Single(p => p.name == "ControlCenter"), market = city.GetStationPieces().OfType<SSPieceComponent_Market>().Single();
		// Halves x and z of the summed positions and zeroes y, giving the midpoint on the plane:
		// center (10, 5, 0) and market (30, 5, 20) put the ship at (20, 0, 10).
		ship.transform.position = Vector3.Scale(center.transform.position + market.transform.position, new Vector3(0.5f, 0f, 0.5f));
		TestGame.Do("wait 1.5");
		UIGrid grid = Live<UITargetFrame>().InteractionGrid;
		// With true it lists every button, hidden ones included; with false only the active ones;
		// a button holding no interaction reads "-".
		System.Func<bool, string[]> buttons = all => grid.GetComponentsInChildren<UIInteractionButton>(true).Where(b => all || b.gameObject.activeSelf)
			.Select(b => b.Interaction == null ? "-" : b.Interaction.DisplayName + " " + b.Interaction.Component.name).ToArray();
		// Selecting the center first fills two buttons; the market has one interaction, so the
		// second button is kept but emptied, proving buttons are reused rather than rebuilt.
		TestGame.Do(TestGame.Mouse(center.transform.position), "click 0", "wait 0.1", TestGame.Mouse(market.transform.position), "click 0", "wait 0.1");
		Assert.Equal(new[] { "Land MarketPiece", "-" }, buttons(true));
		TestGame.Do(TestGame.Mouse(center.transform.position), "click 0", "wait 0.1");
		// Recycle exists on the center but stays hidden, as the next line shows.
		Assert.Equal(new[] { "Land ControlCenter", "Recycle ControlCenter" }, buttons(true));
		Assert.Equal(new[] { "Land ControlCenter" }, buttons(false));
		// Recycling becomes hers to do once the city is her station: its hidden button shows.
		PlayerService.Instance.LocalPlayer.SetSpaceStation(city);
		TestGame.Do("wait 0.1");
		Assert.Equal(new[] { "Land ControlCenter", "Recycle ControlCenter" }, buttons(false));
	}

	[Fact]
	public void TheOffscreenArrowPointsTowardATargetAboveTheCameraOfALandedShip()
	{
		Host();
		GameObject cutter = Spawn("cutter Pirates", 80f, 0f);
		// The market nearest the ship, compared by squared distance.
		SSPieceComponent_Market market = Object.FindObjectsOfType<SSPieceComponent_Market>().OrderBy(m => (m.transform.position - ship.transform.position).sqrMagnitude).First();
		TestGame.Do(TestGame.Mouse(market.transform.position), "click 0", "tap L");
		Assert.True(TestGame.Until(() => TestGame.Shown<UIScreen_StationInteraction>(), 10f));
		TestGame.Do("tap Tab", "wait 0.1");
		UITargetOffscreenIndicator arrow = Live<UITargetOffscreenIndicator>();
		Assert.True(ship.Target.GetObject() == cutter && Camera.main.transform.position.y < cutter.transform.position.y && arrow.IsActive);
		// The arrow's up vector must point along +x, toward the cutter spawned 80 units to the
		// right; a dot product above 0.99 allows about 8 degrees of error.
		Assert.True(Vector3.Dot(arrow.transform.rotation * Vector3.up, Vector3.right) > 0.99f);
	}

	[Fact]
	public void HotkeysAndButtonsFireLaserBeamAimedShellHomingMissileAndBoost()
	{
		Host();
		DamageComponent raider = Spawn("raider Pirates", -60f, 60f).GetComponent<DamageComponent>(), turret = Spawn("pirateturret Pirates", 60f, 0f).GetComponent<DamageComponent>();
		SpecialActionComponent energy = ship.GetComponent<SpecialActionComponent>();
		TestGame.Do(Mouse(-60f, 60f), "click 0", "tap Q", "wait 0.4");
		// Q's laser has taken every shield point and part of the hull within 0.4 seconds.
		Assert.Equal(new[] { 0f, 50f }, new[] { raider.CurrentShields, raider.CurrentHull });
		Assert.InRange(energy.CurrentEnergy, 90f, 93f);

		TestGame.Do("tap E");
		Assert.True(ship.IsInAbilityAimMode && Live<UIAbilityIndicator_Arrow>() != null);
		TestGame.Do("tap Escape");
		Assert.False(ship.IsInAbilityAimMode || Live<UIAbilityIndicator_Arrow>() != null);
		// E enters aim mode and the click fires the shell at the target.
		TestGame.Do("tap E", "click 0");
		Assert.True(TestGame.Until(() => raider.CurrentHull == 25f, 2f));
		Assert.True(raider.GetComponentInChildren<FracturePieceGroup>().IsFractured);

		TestGame.Do("tap R");
		// The missile appears as a child named HomingMissile in the spawned-object container.
		Assert.NotNull(GameManager.Instance.SpawnedObjectContainer.transform.Find("HomingMissile"));
		Assert.True(TestGame.Until(() => raider.IsDead(), 3f));

		// W's arc needs the turret selected, so the mouse is moved over it before clicking.
		TestGame.Do(Mouse(60f, 0f), "click 0", "tap W", "wait 1");
		Assert.NotNull(Live<ArcReactor_Arc>());
		Assert.True(TestGame.Until(() => turret.CurrentHull < 60f, 2f));

		TestGame.Do(Mouse(-60f, -60f), "click 0", "press UIAbilityButton.OnClick T");
		// The boost, fired through the UI button rather than a hotkey, raises the top speed to 90,
		// read as 1.5 times 60.
		Assert.Equal(1.5f * 60f, ship.GetComponent<MovementComponent_Complex>().MovementData.MaxSpeed.CurrentValue);
	}

	[Fact]
	public void ConsoleDamageTakesShieldsBeforeHullAndSparesTheInvincibleAndTheDead()
	{
		Host();
		DamageComponent raider = Spawn("raider Pirates", 0f, 60f).GetComponent<DamageComponent>(), own = ship.GetComponent<DamageComponent>();
		int deaths = 0;
		raider.OnDeath += (d, spawnedDead) => deaths++;
		TestGame.Do(Mouse(0f, 60f), "click 0", "console DAMAGE 15");
		// 15 damage leaves 5 shields and the hull untouched, so shields absorb damage first.
		Assert.Equal(new[] { 5f, 60f }, new[] { raider.CurrentShields, raider.CurrentHull });
		TestGame.Do("console DAMAGE 15", "console DAMAGE -5");
		// The next 15 takes the last 5 shields and 10 hull (60 to 50); DAMAGE -5 leaves both
		// unchanged.
		Assert.Equal(new[] { 0f, 50f }, new[] { raider.CurrentShields, raider.CurrentHull });
		TestGame.Do("console KILL", "console DAMAGE 10");
		// Damage dealt to a dead ship raises no second OnDeath and leaves the hull at 0.
		Assert.True(raider.IsDead() && raider.CurrentHull == 0f && deaths == 1);

		DamageComponent other = Spawn("playership", 60f, 0f).GetComponent<DamageComponent>();
		TestGame.Do(Mouse(60f, 0f), "click 0", "console DAMAGE 50", "wait 10.5");
		// After 10.5 seconds the other ship's shields have regained some charge, but the HUD shows
		// no "Shields up" message, since this is not the player's own ship.
		Assert.True(other.CurrentShields > 0f);
		Assert.DoesNotContain("Shields up", UIService.Instance.GetScreen<UIScreen_HUD>().GetComponentsInChildren<UIQuickMessage>().Select(m => m.Label.text));

		// With no target, DAMAGE hits the player's own ship, and GOD makes it ignore the 30.
		TestGame.Do(Mouse(-60f, -60f), "click 0", "console GOD", "console DAMAGE 30");
		Assert.Equal(new[] { 50f, 100f }, new[] { own.CurrentShields, own.CurrentHull });
		TestGame.Do("console GOD", "console DAMAGE 70");
		// GOD again switches it off: of 70 damage, 50 empties the shields and 20 comes off the
		// hull (100 to 80).
		Assert.Equal(new[] { 0f, 80f }, new[] { own.CurrentShields, own.CurrentHull });
	}

	[Fact]
	public void ShootingDownACityShipCostsReputationOnceInEachOfItsLives()
	{
		Host();
		SSManagerComponent city = CityService.Instance.GetCities().First();
		CityPlayerRelationship relation = city.GetPlayerRelationship(ship.Player);
		GameObject first = null;
		for (int life = 1; life <= 2; life++)
		{
			DamageComponent patrol = Spawn("patrol " + city.GetComponent<FactionComponent>().Faction, 0f, 60f).GetComponent<DamageComponent>();
			// In the first life first is null, so patrol is compared with itself and stored; in
			// the second the spawn must bring back that same object.
			Assert.Same(first ?? patrol.gameObject, first = patrol.gameObject);
			TestGame.Do(Mouse(0f, 60f), "click 0");
			// Q is tapped on every poll so the laser keeps firing until the patrol dies.
			Assert.True(TestGame.Until(() => { TestGame.Do("tap Q"); return patrol.IsDead(); }, 10f));
			// Each kill costs 15: -15 after the first life, -30 after the second.
			Assert.Equal(-15f * life, relation.CategoryReputations[(int)ECityRelationshipCategory.LoseShip]);
			// The patrol must be deactivated before the next spawn can reuse it.
			Assert.True(TestGame.Until(() => !patrol.gameObject.activeInHierarchy, 15f));
		}
	}

	[Fact]
	public void AKilledShipExplodesBreaksUpAndSinksAndThePlayerRespawnsAtTheGate()
	{
		Host();
		PlayerControllerComponent wreck = ship;
		Player player = ship.Player;
		Vector3 heading = ship.transform.forward;
		// Space and the one-second wait give the ship speed before KILL, which with no target
		// falls on the player's own ship.
		TestGame.Do("tap Space", "wait 1", "console KILL", "wait 1");
		Assert.Contains(wreck.GetComponentsInChildren<Lifetime>(), effect => effect.name == "Explosion");
		Assert.True(wreck.GetComponentInChildren<FracturePieceGroup>().IsFractured && !wreck.GetComponent<AIPerceptibleComponent>().IsPerceptible);
		Assert.True(wreck.transform.position.y < -5f);
		// The wreck keeps moving forward at 3 to 4.5 units per second along its old heading.
		Assert.InRange(Vector3.Dot(wreck.rigidbody.velocity, heading), 3f, 4.5f);
		Assert.True(TestGame.Until(() => player.Controlled != wreck, 6f));
		// The wreck drops its player but keeps that player's game ID.
		Assert.True(wreck.Player == null && wreck.LastPlayerGameID == player.GameID);
		// The new ship appears at the JumpGate's x and z with y set to 0.
		Assert.Equal(Vector3.Scale(GameManager.Instance.SpawnedObjectContainer.transform.Find("JumpGate").position, new Vector3(1f, 0f, 1f)), player.Controlled.transform.position);
	}

	[Fact]
	public void PiratesAndTurretsAttackThePerceptibleAndPatrolsChaseThemOrFlyToCities()
	{
		Host();
		GameObject raider = Spawn("raider Pirates", 0f, 150f), turret = Spawn("pirateturret Pirates", 100f, 0f);
		AIControllerComponent raiderAI = raider.GetComponent<AIControllerComponent>(), turretAI = turret.GetComponent<AIControllerComponent>();
		TestGame.Do("console DISABLEAI false");
		// A TimeStarted above 0 shows the turret has used its special action.
		Assert.True(TestGame.Until(() => ship.GetComponent<DamageComponent>().CurrentShields < 50f && turret.GetComponentInChildren<SpecialAction>().TimeStarted > 0f, 4f));
		Assert.True(raiderAI.CurrentState is AIState_Ship_Combat_Basic && raiderAI.Target.GetObject() == ship.gameObject && turretAI.Target.GetObject() == ship.gameObject);

		// Cloaked, the ship drops out of both AIs' targets and the raider goes back to patrolling.
		TestGame.Do("console CLOAK", "wait 0.5");
		Assert.True(raiderAI.CurrentState is AIState_Ship_PatrolSpace && raiderAI.Target.GetObject() == null && turretAI.Target.GetObject() == null);
		// The second CLOAK uncloaks; with the AI off the raider stays in patrol until DISABLEAI
		// false lets it attack again.
		TestGame.Do("console DISABLEAI true", "console CLOAK", "wait 0.5");
		Assert.IsType<AIState_Ship_PatrolSpace>(raiderAI.CurrentState);
		TestGame.Do("console DISABLEAI false", "wait 0.5");
		Assert.IsType<AIState_Ship_Combat_Basic>(raiderAI.CurrentState);

		foreach (SSManagerComponent city in CityService.Instance.GetCities()) city.Stats.NumberOfBuildings = 11;
		foreach (AIPerceptibleComponent busy in new[] { raider, turret }.Select(g => g.GetComponent<AIPerceptibleComponent>())) Assert.True(busy.TakeTicket(raiderAI) && busy.TakeTicket(turretAI));
		// Threats far apart, so the patrol's choice is not overtaken by distances as it strafes.
		turret.GetComponent<AIPerceptibleComponent>().ThreatRating = AIPerceptibleComponent.EThreatRating.HighThreat;
		raider.GetComponent<AIPerceptibleComponent>().ThreatRating = AIPerceptibleComponent.EThreatRating.NoThreat;
		AIControllerComponent patrol = Spawn("patrol", -100f, 0f).GetComponent<AIControllerComponent>();
		Assert.True(TestGame.Until(() => patrol.CurrentState is AIState_Ship_Combat_Strafing && new[] { raider, turret }.Contains(patrol.Target.GetObject()), 1f));
		GameObject chosen = patrol.Target.GetObject();
		// Until must time out: the patrol keeps its first choice for a full second.
		Assert.False(TestGame.Until(() => patrol.Target.GetObject() != chosen, 1f));
		TestGame.Do(TestGame.Mouse(raider.transform.position), "click 0", "console KILL", TestGame.Mouse(turret.transform.position), "click 0", "console KILL", "wait 0.5");
		// With both threats dead the patrol switches to flying between cities, while the turret
		// breaks up and sinks below -1.
		Assert.True(patrol.CurrentState is AIState_Ship_PatrolCities && turret.GetComponentInChildren<FracturePieceGroup>().IsFractured && turret.transform.position.y < -1f);
		Vector3 goal = patrol.GetComponent<MovementComponent_Complex>().GetDesiredPosition();
		// The patrol's goal lies 100 to 200 units from the nearest city.
		Assert.InRange(CityService.Instance.GetCities().Min(c => (c.transform.position - goal).magnitude), 100f, 200f);
	}
}

/*
 * xUnit facts that drive a hosted game and check station building and recycling, city generation,
 * faction relationships, reputation, missions, world spawns, asteroid belts and nebula effects.
 * Every fact first calls TestGame.Hosted(). It then acts through TestGame.Do command strings (key
 * taps, mouse moves and clicks, button presses, console commands) or by calling components
 * directly, and lets game time pass with HostInput.Wait, TestGame.Until or When. The static
 * properties look up the local player, its ship and the city nearest that ship afresh on every
 * access, so moving the ship can change which city City returns. Spawned counts only objects
 * parented under the spawned-object container, which keeps the world's own objects out of the
 * counts.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Station building, cities and reputation, world events, spawning and game effects, in a hosted game.</summary>
public class WorldTests
{
	static Player Alice { get { return PlayerService.Instance.LocalPlayer; } }
	static PlayerControllerComponent Ship { get { return Alice.Controlled; } }
	/// <summary>
	/// Looked up from the ship's current position on every read, so tests that move the ship may
	/// get a different city each time.
	/// </summary>
	static SSManagerComponent City { get { return CityService.Instance.GetNearestCity(Ship.transform.position, false); } }

	/// <summary>Puts the ship at a point, as if flown there, and lets the camera catch up.</summary>
	static void MoveTo(Vector3 p)
	{
		Ship.transform.position = p;
		// Zeroing the velocity keeps the ship from drifting away from p during the two-second
		// wait.
		Ship.rigidbody.velocity = Vector3.zero;
		HostInput.Wait(2f);
	}

	/// <summary>The point at that distance from the centre farthest from every city and nebula.</summary>
	static Vector3 OpenSpace(float radius)
	{
		// Samples 72 points, 5 degrees apart, on a circle of that radius in the y = 0 plane, for
		// example (7000, 0, 0) and then the same vector turned by 5 degrees about y. Each point is
		// scored by its distance to the closest city or nebula, and the best-scoring point is
		// taken. Min throws InvalidOperationException if there are no cities and no nebulae.
		return Enumerable.Range(0, 72).Select(i => Quaternion.Euler(0f, i * 5f, 0f) * new Vector3(radius, 0f, 0f))
			.OrderByDescending(p => CityService.Instance.GetCities().Select(c => c.transform.position).Concat(GameWorldService.Instance.GetNebulae().Select(n => n.transform.position)).Min(c => (c - p).magnitude)).First();
	}

	/// <summary>
	/// The tolerance is under one unit, and the failure message prints both vectors.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual) { Assert.True((expected - actual).magnitude < 1f, expected + " != " + actual); }

	/// <summary>
	/// Reads the label of the last object FindObjectsOfType returns; Last throws if no message of
	/// that type exists.
	/// </summary>
	static string QuickMessage<T>() where T : UIQuickMessage { return Object.FindObjectsOfType<T>().Last().Label.text; }

	/// <summary>
	/// Only direct children of the container count, so pieces nested deeper in a spawned object are
	/// left out.
	/// </summary>
	static T[] Spawned<T>() where T : Component { return Object.FindObjectsOfType<T>().Where(c => c.transform.parent == GameManager.Instance.SpawnedObjectContainer.transform).ToArray(); }

	/// <summary>Builds pieces from the build menu: each at the mouse over the point given.</summary>
	static void Build(params object[] piecesAndPoints)
	{
		// Arguments come in pairs of piece name and Vector3, read two at a time. An odd count runs
		// past the end of the array, and a point that is not a boxed Vector3 fails the cast.
		for (int i = 0; i < piecesAndPoints.Length; i += 2)
			TestGame.Do("press UIScreen_Build.OnPieceButtonPressed " + piecesAndPoints[i], TestGame.Mouse((Vector3)piecesAndPoints[i + 1]), "click 0");
	}

	[Fact]
	public void BuildModePlacesPiecesOnAttachPointsWithAPreview()
	{
		TestGame.Hosted();
		TestGame.Do("tap B");
		// At start the ship sits near a city and Alice has no credits, so the credits check fails
		// first and the preview shows the Invalid material.
		Build("ControlCenter", Ship.transform.position);
		Assert.Equal("Not enough credits", QuickMessage<UIQuickMessage>());
		Assert.Equal("Invalid", Object.FindObjectOfType<SSBuildPreview>().GetComponent<MeshRenderer>().sharedMaterials.Single().name);
		// With 1000 credits the same click now fails on the distance-to-city rule, so no station
		// is created.
		TestGame.Do("console ADDCREDITS 1000", "click 0");
		Assert.Equal("Trying to build too close to existing city", QuickMessage<UIQuickMessage>());
		Assert.Null(Alice.SpaceStation);

		Vector3 at = OpenSpace(7000f);
		MoveTo(at);
		// The station centre is 60 units in -z from the ship, well away from any city.
		Vector3 center = at - new Vector3(0f, 0f, 60f);
		// A Population piece is refused while no Control Center exists.
		Build("Population", center);
		Assert.Equal("Must build a Control Center first", QuickMessage<UIQuickMessage>());
		// The short wait lets the new preview appear; the mouse is still over the centre from the
		// last Build.
		TestGame.Do("press UIScreen_Build.OnPieceButtonPressed ControlCenter", "wait 0.1");
		SSBuildPreview preview = Object.FindObjectOfType<SSBuildPreview>();
		Near(center, preview.transform.position);
		Assert.Equal("Valid", preview.GetComponent<MeshRenderer>().sharedMaterials.Single().name);
		// Clicking with a Valid preview builds the station core at the preview's position.
		TestGame.Do("click 0");
		SSManagerComponent station = Alice.SpaceStation;
		Near(center, station.transform.position);

		// Each piece snaps to the free attach point nearest the mouse, 80 out from the center.
		TestGame.Do("press UIScreen_Build.OnPieceButtonPressed StationMarket", TestGame.Mouse(center + new Vector3(60f, 0f, 20f)), "wait 0.1");
		// A mouse offset of (60, 0, 20) is about 28 from the +x attach point at (80, 0, 0) but
		// about 85 from the +z point at (0, 0, 80), so the preview snaps to +x.
		Near(station.transform.position + new Vector3(80f, 0f, 0f), preview.transform.position);
		Build("StationMarket", center + new Vector3(60f, 0f, 20f), "ShieldGenerator", center - new Vector3(60f, 0f, 0f),
			"CorporateOffice", center + new Vector3(0f, 0f, 70f), "Population", center - new Vector3(0f, 0f, 70f));
		// One piece goes on each of the four sides, so the station has 5 buildings: the core plus
		// four.
		Assert.Equal(new[] { 1, 1, 5 }, new[] { station.Stats.MarketCount, station.Stats.CorporateOfficeCount, station.Stats.NumberOfBuildings });
		Assert.Equal(new[] { 15, 6 }, new[] { station.TotalWorkforce, station.UsedWorkforce });
		// Start at 1000 credits; the five pieces together cost 500.
		Assert.Equal(500, Alice.CurrentCredits);
		SSPieceComponent core = station.GetStationPieces().First();
		// The core links to the four pieces around it.
		Assert.Equal(4, core.GetNeighbours().Count());
		Assert.All(station.GetStationPieces(), p => Assert.Equal(Alice.Faction.ToString(), p.GetComponent<FactionComponent>().Faction));

		TestGame.Do("tap Escape");
		// After Escape the build screen still counts as shown, but the ship has left build mode
		// and the destroyed preview compares equal to null.
		Assert.True(TestGame.Shown<UIScreen_Build>() && !Ship.IsInBuildMode && preview == null);
		TestGame.Do("tap B");
		// A second B hides the build screen.
		Assert.False(TestGame.Shown<UIScreen_Build>());
	}

	[Fact]
	public void RecyclingAPieceRefundsHalfItsCost()
	{
		TestGame.Hosted();
		MoveTo(OpenSpace(7000f));
		// The station centre is 60 units in +x from the ship.
		Vector3 center = Ship.transform.position + new Vector3(60f, 0f, 0f);
		TestGame.Do("console ADDCREDITS 200", "tap B");
		Build("ControlCenter", center, "StationMarket", center + new Vector3(0f, 0f, 60f));
		// Selects the market, which snapped to the +z attach point 80 out, then presses X to
		// recycle it.
		TestGame.Do("tap B", TestGame.Mouse(center + new Vector3(0f, 0f, 80f)), "click 0", "tap X", "wait 0.1");
		SSManagerComponent station = Alice.SpaceStation;
		Player bob = PlayerService.Instance.CreateInactivePlayer(Guid.NewGuid(), Guid.NewGuid());
		station.GetPlayerRelationship(bob).OnReputationEvent(ECityRelationshipCategory.AttackShip);
		// 200 − 100 (Control Center) − 100 (market) + 50 (half the market) leaves 50. The core's
		// attach points are then all free.
		Assert.Equal(new[] { 50, 0, 1 }, new[] { Alice.CurrentCredits, station.Stats.MarketCount, station.Stats.NumberOfBuildings });
		Assert.All(station.GetStationPieces().Single().GetAttachPoints(), a => Assert.False(a.AttachedToNeighbour));

		// Recycling the last piece takes the station down.
		TestGame.Do(TestGame.Mouse(center), "click 0", "tap X", "wait 0.1");
		// Recycling the core adds back half of its 100, giving 100.
		Assert.Equal(100, Alice.CurrentCredits);
		// The station object is deactivated rather than destroyed, and only the two generated
		// cities remain listed.
		Assert.True(Alice.SpaceStation == null && !station.gameObject.activeSelf && CityService.Instance.GetCities().Count == 2);
		// Pooled, the station and its pieces serve the next build.
		TestGame.Do("console ADDCREDITS 100", "tap B");
		Build("ControlCenter", center, "StationMarket", center + new Vector3(0f, 0f, 60f));
		// The rebuilt station is the same object instance as before.
		Assert.Equal(station, Alice.SpaceStation);
		Assert.Equal(new[] { 1, 2, 1 }, new[] { station.Stats.MarketCount, station.Stats.NumberOfBuildings, station.GetStationPieces().First().GetNeighbours().Count() });
		// The new station starts with no reputations of the old one.
		Assert.Equal(0f, station.GetPlayerRelationship(bob).CategoryReputations[(int)ECityRelationshipCategory.AttackShip]);
	}

	[Fact]
	public void CitiesAreGeneratedWithNamesFactionsLogosFlagsAndLights()
	{
		TestGame.Hosted();
		// Gives city generation 1.5 s of game time before the checks.
		HostInput.Wait(1.5f);
		Assert.Equal(2, CityService.Instance.GetCities().Count);
		foreach (SSManagerComponent city in CityService.Instance.GetCities())
		{
			Assert.Contains(city.StationName, CityService.Instance.CityNames);
			Assert.Equal(city.StationName, city.GetComponent<FactionComponent>().Faction);
			SSPieceComponent core = city.GetStationPieces().Single(p => p.name == "ControlCenter");
			Assert.Equal(city.StationName, core.GetComponent<FactionComponent>().Faction);
			VFXCityFlag flag = core.GetComponentInChildren<VFXCityFlag>();
			// The flag must be fully visible, with icon and background matching the city's logo.
			Assert.True(flag.GetComponent<UIPanel>().alpha == 1f && flag.Icon.spriteName == city.Logo.Icon.spriteName && flag.IconBackground.color == city.Logo.Background.color);
			Assert.Equal("CityBanner", core.GetComponentInChildren<VFXCityBanner>().transform.GetChild(0).name);
		}
		Assert.NotEqual(CityService.Instance.GetCities()[0].StationName, CityService.Instance.GetCities()[1].StationName);
		// The light of the city next to the gate: half by nearness (444 of 3000: 424 across, 130 down), half by size (3 of 5 buildings).
		Assert.Equal((1f - 443.73f / 3000f + 0.6f) / 2f, City.GetStationPieces().Single(p => p.name == "ControlCenter").GetComponentInChildren<Light>().intensity, 2);
	}

	[Fact]
	public void FactionsAreFriendlyNeutralOrHostile()
	{
		TestGame.Hosted();
		// The Pirates faction id is taken as the hash of its name string.
		int alice = Alice.FactionID, city = City.GetComponent<FactionComponent>().FactionID, pirates = "Pirates".GetHashCode();
		// Alice and her own ship share a faction, which counts as friendly.
		Assert.Equal(EFactionRelationship.Friendly, FactionService.Instance.GetRelationship(alice, Ship.GetComponent<FactionComponent>().FactionID));
		Assert.Equal(EFactionRelationship.Neutral, FactionService.Instance.GetRelationship(alice, city));
		Assert.Equal(EFactionRelationship.Hostile, FactionService.Instance.GetRelationship(city, pirates));

		// Tab targets the nearest hostile only: a pirate, never the city's own ship.
		TestGame.Do("mouse 640 500", "console SPAWNATCURSOR cutter " + City.StationName, "tap Tab");
		// Only a city ship is on screen, so Tab finds nothing to target.
		Assert.Null(Ship.Target.GetObject());
		TestGame.Do("mouse 640 600", "console SPAWNATCURSOR cutter Pirates", "tap Tab");
		GameObject pirate = Ship.Target.GetObject();
		Assert.Equal("Pirates", pirate.GetComponent<FactionComponent>().Faction);
		float along;
		Ray ray = Camera.main.ScreenPointToRay(new Vector3(640f, 600f, 0f));
		// The spawn point is where the screen ray through (640, 600) meets the y = 0 plane; along
		// receives the distance along the ray.
		new Plane(Vector3.up, Vector3.zero).Raycast(ray, out along);
		Near(ray.GetPoint(along), pirate.transform.position);
	}

	[Fact]
	public void AttackingACitysShipsCostsReputationShownOnTheHUD()
	{
		TestGame.Hosted();
		TestGame.Do("mouse 640 500", "console SPAWNATCURSOR cutter " + City.StationName);
		// Exactly one spawned damageable object named Cutter must exist.
		DamageComponent cutter = Spawned<DamageComponent>().Single(d => d.name == "Cutter");
		CityPlayerRelationship relation = City.GetPlayerRelationship(Alice);
		// Hull 100: past min(50, 30) damage since the last event is an attack; a kill after as much is a loss.
		Hit(cutter, 20f);
		Assert.Equal(0f, relation.CategoryReputations[(int)ECityRelationshipCategory.AttackShip]);
		Hit(cutter, 20f);
		Assert.Equal(-5f, relation.CategoryReputations[(int)ECityRelationshipCategory.AttackShip]);
		Assert.Equal(City.StationName + " reputation (-5)", QuickMessage<UIQuickMessage_Reputation>());
		Hit(cutter, 100f);
		Assert.Equal(new[] { -10f, -15f }, new[] { relation.CategoryReputations[(int)ECityRelationshipCategory.AttackShip], relation.CategoryReputations[(int)ECityRelationshipCategory.LoseShip] });
		// The relationship is the sum of the categories: −10 + −15 = −25.
		Assert.Equal(-25f, FactionService.Instance.GetRelationshipValue(Alice.FactionID, City.GetComponent<FactionComponent>().FactionID));
		Assert.Equal(Color.red, Object.FindObjectsOfType<UIQuickMessage_Reputation>().Last().Label.color);
	}

	static void Hit(DamageComponent target, float damage)
	{
		// Naming Alice's ship as instigator is what charges the reputation change to Alice.
		target.Damage(new DamageComponent.DamageInfo { Damage = damage, Instigator = Ship.gameObject, ImpactNormal = Vector3.right });
	}

	[Fact]
	public void ReputationCategoriesAreClampedCooledDownAndSummedIntoTheRelationship()
	{
		TestGame.Hosted();
		CityPlayerRelationship relation = City.GetPlayerRelationship(Alice);
		int alice = Alice.FactionID, city = relation.CityFaction;
		// Each DestroyShip event adds 10 here, so four events (40) stay Neutral and the fifth (50)
		// turns Friendly.
		for (int i = 0; i < 4; i++) relation.OnReputationEvent(ECityRelationshipCategory.DestroyShip);
		Assert.Equal(EFactionRelationship.Neutral, FactionService.Instance.GetRelationship(alice, city));
		relation.OnReputationEvent(ECityRelationshipCategory.DestroyShip);
		Assert.Equal(EFactionRelationship.Friendly, FactionService.Instance.GetRelationship(alice, city));
		// Trade counts once in 180 s.
		relation.OnReputationEvent(ECityRelationshipCategory.Trade);
		relation.OnReputationEvent(ECityRelationshipCategory.Trade);
		// 50 from DestroyShip plus one Trade of 5 makes 55; the second Trade within 180 s adds
		// nothing.
		Assert.Equal(55f, FactionService.Instance.GetRelationshipValue(alice, city));
		// Categories stop at their bounds (DestroyShip 200, LoseShip -200), the relationship at +-100.
		for (int i = 0; i < 30; i++) relation.OnReputationEvent(ECityRelationshipCategory.DestroyShip);
		// 35 DestroyShip events would give 350 but stop at 200; 200 + 5 Trade would be 205, capped
		// at 100.
		Assert.Equal(new[] { 200f, 100f }, new[] { relation.CategoryReputations[(int)ECityRelationshipCategory.DestroyShip], FactionService.Instance.GetRelationshipValue(alice, city) });
		for (int i = 0; i < 30; i++) relation.OnReputationEvent(ECityRelationshipCategory.LoseShip);
		Assert.Equal(-200f, relation.CategoryReputations[(int)ECityRelationshipCategory.LoseShip]);
		// Thirty LoseShip events stop at −200, so the sum is 200 + 5 − 200 = 5.
		Assert.Equal(5f, FactionService.Instance.GetRelationshipValue(alice, city));
		for (int i = 0; i < 20; i++) relation.OnReputationEvent(ECityRelationshipCategory.AttackShip);
		// Twenty AttackShip events at −5 each give 5 − 100 = −95, which is Hostile.
		Assert.Equal(-95f, FactionService.Instance.GetRelationshipValue(alice, city));
		Assert.Equal(EFactionRelationship.Hostile, FactionService.Instance.GetRelationship(alice, city));
	}

	[Fact]
	public void AMissionSpawnsAtACityNearAPlayerNotifiesStartsSpawnsRewardsAndEnds()
	{
		TestGame.Hosted();
		// The city position is flattened onto y = 0, where events spawn.
		Vector3 city = Vector3.Scale(City.transform.position, new Vector3(1f, 0f, 1f));
		// Places the ship 1800 units from the city, on the side toward the world centre.
		Ship.transform.position = city - city.normalized * 1800f;
		// The Mission category's 30 s count from the start.
		Assert.InRange(When(() => Spawned<EventComponent>().Any(), 32f), 30f, 31f);
		Assert.Equal(city, Spawned<EventComponent>().Single().transform.position);
		// Gives the notification a moment to be created.
		HostInput.Wait(0.2f);
		UINotification_Location notice = Object.FindObjectOfType<UINotification_Location>();
		Assert.Equal("DISTRESS CALL", notice.Title.text);
		Assert.True(TestGame.Until(() => Object.FindObjectOfType<UIDialogBox>() != null, 1f));
		Assert.Equal("CONVOY UNDER ATTACK", Object.FindObjectOfType<UIDialogBox>().Title.text);
		// The mission brings two pirate ships controlled by AI.
		Assert.Equal(new[] { "Pirates", "Pirates" }, Spawned<AIControllerComponent_Ship>().Select(p => p.GetComponent<FactionComponent>().Faction));
		FactionComponent convoy = Spawned<DamageComponent>().Single(d => d.name == "Cutter").GetComponent<FactionComponent>();
		Assert.Equal(City.StationName, convoy.Faction);
		Assert.Equal("Convoy", convoy.GetComponentInChildren<GameEffect_Tag>().Tags.Single());

		// Each Tab picks the nearest pirate and KILL destroys it, twice over.
		TestGame.Do("tap Tab", "console KILL", "tap Tab", "console KILL");
		// Winning pays the 100-credit reward within a second.
		Assert.True(TestGame.Until(() => Alice.CurrentCredits == 100, 1f));
		Assert.Equal(City.StationName + " reputation (10)", QuickMessage<UIQuickMessage_Reputation>());
		// The mission result records 10 DestroyShip, not 10 per pirate killed.
		Assert.Equal(10f, City.GetPlayerRelationship(Alice).CategoryReputations[(int)ECityRelationshipCategory.DestroyShip]);
		Assert.Equal("CONVOY SAVED", Object.FindObjectsOfType<UINotification>().Last().Title.text);
		UIDialogBoxStat stat = Object.FindObjectOfType<UIDialogBox_Stats>().GetComponentInChildren<UIDialogBoxStat>();
		Assert.Equal(new[] { "Reward:", "100" }, new[] { stat.StatName.text, stat.StatValue.text });
		// The mission ends a second later; its notifications close with it.
		Assert.True(TestGame.Until(() => !Spawned<EventComponent>().Any() && !Object.FindObjectsOfType<UINotification>().Any(), 2f));
		// The convoy outlives the mission.
		Assert.False(convoy.GetComponent<DamageComponent>().IsDead());
	}

	[Fact]
	public void PiratesThatDestroyTheConvoyEndTheMission()
	{
		TestGame.Hosted();
		// Spawns a mission at once at the cursor instead of waiting for its cooldown.
		TestGame.Do("mouse 800 360", "console SPAWNATCURSOR mission");
		// Left alone, the pirates destroy the convoy within 20 s and the CONVOY LOST notice
		// appears.
		Assert.True(TestGame.Until(() => Object.FindObjectsOfType<UINotification>().Any(n => n.Title.text == "CONVOY LOST"), 20f));
		Assert.True(TestGame.Until(() => !Spawned<EventComponent>().Any(), 2f));
		// The pirates stay after the mission ends, and no reward is paid.
		AIControllerComponent_Ship[] first = Spawned<AIControllerComponent_Ship>();
		Assert.Equal(2, first.Length);
		Assert.Equal(0, Alice.CurrentCredits);

		// The next mission, reusing the pooled one, is won by killing its own pirates while the first ones live on,
		// out of the way of the Tab that picks the nearest and with every AI held.
		foreach (AIControllerComponent_Ship pirate in first) pirate.transform.position += new Vector3(0f, 0f, 1000f);
		// DISABLEAI freezes every AI ship, so none of them move before they are killed.
		TestGame.Do("console DISABLEAI true", "console SPAWNATCURSOR mission", "wait 0.2");
		// Except(first) keeps only the second mission's pirates.
		foreach (AIControllerComponent_Ship pirate in Spawned<AIControllerComponent_Ship>().Except(first))
		{
			// Placing the ship 5 units from each new pirate makes that pirate the nearest for Tab.
			Ship.transform.position = pirate.transform.position + new Vector3(5f, 0f, 0f);
			TestGame.Do("tap Tab", "console KILL");
		}
		Assert.True(TestGame.Until(() => Alice.CurrentCredits == 100, 2f));
	}

	[Fact]
	public void ALocationNotificationSetsCourseAndCloses()
	{
		TestGame.Hosted();
		TestGame.Do("mouse 640 600", "console SPAWNATCURSOR mission", "wait 0.2", "press UINotification_Location.OnSetCourse", "wait 0.5");
		// Setting the course also closes the notification.
		Assert.Null(Object.FindObjectOfType<UINotification_Location>());
		// The ship's movement target becomes the event's position.
		Assert.Equal(Spawned<EventComponent>().Single().transform.position, Ship.GetComponent<MovementComponent_Complex_Ship>().GetDesiredPosition());
	}

	/// <summary>Runs 0.1 s steps (the spawn tick) until the condition holds; the game time it did.</summary>
	static float When(Func<bool> condition, float seconds)
	{
		// Checks the condition before each 0.1 s step and stops after about the given number of
		// seconds. The final assert fails the test if the condition still does not hold.
		for (float t = 0f; t < seconds && !condition(); t += 0.1f) HostInput.Wait(0.1f);
		Assert.True(condition());
		// Returns Time.time, not the time spent in this call; callers subtract two results to get
		// a gap.
		return Time.time;
	}

	[Fact]
	public void BeaconsSpawnAtACityWithAPlayerInRangeOncePerCooldown()
	{
		TestGame.Hosted();
		Vector3 city = Vector3.Scale(City.transform.position, new Vector3(1f, 0f, 1f));
		// 424 from the city (at the gate) is too close, 3000 too far; 1800 is in range.
		HostInput.Wait(Math.Max(0f, 4f - Time.time));
		Ship.transform.position = city - city.normalized * 3000f;
		HostInput.Wait(0.5f);
		// At 3000 units no beacon appears within half a second.
		Assert.Empty(Spawned<SpawnComponent_CityCentric>());
		Ship.transform.position = city - city.normalized * 1800f;
		// Moving to 1800 units brings a beacon within 0.3 s.
		float first = When(() => Spawned<SpawnComponent_CityCentric>().Length == 1, 0.3f);
		float second = When(() => Spawned<SpawnComponent_CityCentric>().Length == 2, 4f);
		// The second beacon follows after one cooldown, 3 s, plus at most a couple of 0.1 s ticks.
		Assert.InRange(second - first, 3f, 3.25f);
		// Beacons sit at the city's flattened position.
		Assert.All(Spawned<SpawnComponent_CityCentric>(), b => Assert.Equal(city, b.transform.position));
	}

	[Fact]
	public void CometsSpawnInTheirRingNearAPlayerAtTheCategoryCooldown()
	{
		TestGame.Hosted();
		// A point on the 16000 ring, away from cities and nebulae.
		Ship.transform.position = OpenSpace(16000f);
		// The Comet category's 4 s, counted from the start and from each spawn, outlasts the comet's own 2 s.
		float first = When(() => Spawned<MovementComponent_Comet>().Length == 1, 4f);
		Comet(Spawned<MovementComponent_Comet>().Single());
		float second = When(() => Spawned<MovementComponent_Comet>().Length == 2, 5f);
		Comet(Spawned<MovementComponent_Comet>().Last());
		// The first comet comes no earlier than 4 s, and the gap is at least the 4 s cooldown but
		// under 6 s.
		Assert.True(first >= 4f && second - first >= 4f && second - first < 6f, first + " " + second);
	}

	/// <summary>Just spawned (moved at most 0.1 s): in the ring, near the player but not too near, drifting.</summary>
	static void Comet(MovementComponent_Comet comet)
	{
		Vector3 p = comet.transform.position;
		// The horizontal distance from the centre lies in the 15000 to 17000 ring, with 5 units of
		// slack for movement.
		Assert.InRange(new Vector3(p.x, 0f, p.z).magnitude, 14995f, 17005f);
		// 500 to 2500 from the ship, again with 5 units of slack.
		Assert.InRange((p - Ship.transform.position).magnitude, 495f, 2505f);
		// The comet is already moving at roughly 50 units per second or more.
		Assert.True(comet.rigidbody.velocity.magnitude > 49f);
	}

	[Fact]
	public void BeltSectionsFillWithAsteroidsNearAPlayerAndTheStarBurns()
	{
		TestGame.Hosted();
		AsteroidBeltComponent belt = Object.FindObjectOfType<AsteroidBeltComponent>();
		AsteroidBeltSectionComponent[] sections = belt.GetComponentsInChildren<AsteroidBeltSectionComponent>();
		// No section is active before a player comes near.
		Assert.DoesNotContain(sections, s => s.SectionActive);
		Vector3 spot = OpenSpace(belt.BeltRadius);
		Ship.transform.position = spot;
		HostInput.Wait(0.5f);
		AsteroidBeltSectionComponent[] near = sections.Where(s => s.SectionActive).ToArray();
		// Between 2 and 10 sections nearest the ship are active, each holding 3 asteroids.
		Assert.InRange(near.Length, 2, 10);
		Assert.All(near, s => Assert.Equal(3, s.GetComponentsInChildren<AsteroidComponent_ClientOnly>().Length));

		DamageComponent damage = Ship.GetComponent<DamageComponent>();
		// Across the star from there, those sections are out of radar range and empty again.
		Ship.transform.position = -spot.normalized * 500f;
		HostInput.Wait(2f);
		Assert.All(near, s => Assert.True(!s.SectionActive && s.GetComponentsInChildren<AsteroidComponent_ClientOnly>().Length == 0));
		// Hull plus shields must lie between 76.6 and 114, meaning the star took 36 to 73.4 off
		// 150 during the 2 s wait.
		Assert.InRange(damage.CurrentHull + damage.CurrentShields, 150f - 2f * 36.7f, 150f - 36f);
	}

	[Fact]
	public void ANebulaDampensRadarAndEnginesAndHidesTheShipUntilItLeaves()
	{
		TestGame.Hosted();
		MovementData engine = Ship.GetComponent<MovementComponent_Complex_Ship>().MovementData;
		UIRadar radar = UIService.Instance.GetScreen<UIScreen_HUD>().Radar;
		Ship.transform.position = GameWorldService.Instance.GetNebulae().First().transform.position;
		// Waits 1.1 s for the nebula's effects to apply.
		HostInput.Wait(1.1f);
		Assert.Equal(new[] { 1000f, 30f, 20f, 1f, 2f }, new[] { Ship.RadarRange.CurrentValue, engine.MaxSpeed.CurrentValue, engine.Acceleration.CurrentValue, engine.MaxAngularSpeed.CurrentValue, engine.AngularAcceleration.CurrentValue });
		// The ship's map indicator is hidden and the radar shows its disabled background.
		Assert.True(Ship.GetComponent<MapComponent>().IndicatorDisabled.CurrentValue && radar.DisabledBackground.gameObject.activeSelf);
		// The nebula applies four game effects to the ship.
		Assert.Equal(4, Ship.GetComponent<GameEffectComponent>().GetEffects().Count());

		Ship.transform.position = OpenSpace(7000f);
		HostInput.Wait(1f);
		Assert.Equal(new[] { 2000f, 60f, 40f, 2f, 4f }, new[] { Ship.RadarRange.CurrentValue, engine.MaxSpeed.CurrentValue, engine.Acceleration.CurrentValue, engine.MaxAngularSpeed.CurrentValue, engine.AngularAcceleration.CurrentValue });
		Assert.False(Ship.GetComponent<MapComponent>().IndicatorDisabled.CurrentValue || radar.DisabledBackground.gameObject.activeSelf);
		// Leaving the nebula removes every effect and restores the values.
		Assert.Empty(Ship.GetComponent<GameEffectComponent>().GetEffects());
	}
}

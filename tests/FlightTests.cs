/*
 * Drives a hosted game through host input lines (key taps, mouse moves, button presses and waits)
 * and checks the ship's movement states, fast travel, landing, ping relevancy, map and radar
 * markers, HUD indicators, info panels and the follow camera. Each test starts from
 * TestGame.Hosted, so it gets a newly generated world with one local ship. The helpers read the
 * ship's movement component and its current state type, and turn world points into the pointer
 * lines the map needs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Flying, fast travel, landing, the map, the radar, the HUD indicators and the camera, in a hosted game.</summary>
public class FlightTests
{
	static MovementComponent_Complex_Ship Move(PlayerControllerComponent ship) { return ship.GetComponent<MovementComponent_Complex_Ship>(); }
	static Type State(PlayerControllerComponent ship) { return Move(ship).CurrentState.GetType(); }
	/// <summary>
	/// The invariant culture writes fractional coordinates with a dot, so the line reads the same
	/// on every machine locale.
	/// </summary>
	static string Mouse(float x, float y) { return string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", x, y); }

	/// <summary>Opens the map, clicks the world point on it and closes it again.</summary>
	static void PickOnMap(Vector3 point)
	{
		TestGame.Do("tap M");
		Assert.True(TestGame.Shown<UIScreen_Map>());
		// The map position is measured from the screen centre, so half the screen size is added to
		// it. For example, a map offset of (40, -20) on a 1280 by 720 screen becomes the line
		// mouse 680 340.
		Vector3 p = UIService.Instance.GetScreen<UIScreen_Map>().WorldToMapPosition(point);
		// Tapping M again closes the map, so the steps that follow see the flight view.
		TestGame.Do(Mouse(Screen.width / 2f + p.x, Screen.height / 2f + p.y), "press UIScreen_Map.OnClickedMap", "tap M");
	}

	/// <summary>The ship put on the ship plane at an offset from the city's landing spot, the camera caught up.</summary>
	static LandingAreaComponent NearCity(PlayerControllerComponent ship, float offsetX)
	{
		LandingAreaComponent area = Object.FindObjectsOfType<LandingAreaComponent>().First();
		// Only the spot's x and z are kept, with y forced to 0. The wait lets the follow camera
		// catch up before anything reads screen positions.
		ship.transform.position = new Vector3(area.LandingSpots[0].position.x + offsetX, 0f, area.LandingSpots[0].position.z);
		TestGame.Do("wait 1.5");
		return area;
	}

	[Fact]
	public void SpaceTogglesThrustTheRightButtonSteersTowardTheMouseAndTheCameraFollows()
	{
		PlayerControllerComponent ship = TestGame.Hosted();
		Vector3 start = ship.transform.position;
		// Space switches manual thrust on. Within 1.5 seconds the ship must move more than 30
		// units along z.
		TestGame.Do("tap Space", "wait 1.5");
		Assert.True(Move(ship).ManualThrust && ship.transform.position.z - start.z > 30f);
		// With the pointer to the right at mid-height, holding the right button turns the ship to
		// face +x. The second Space turns thrust off, so the ship must end facing +x, at rest and
		// displaced along x.
		TestGame.Do("mouse 1280 360", "button down 1", "wait 2", "button up 1", "tap Space", "wait 1.5");
		Assert.Equal(typeof(MovementState_Ship_Normal_Manual), State(ship));
		Assert.True(Vector3.Dot(ship.transform.forward, Vector3.right) > 0.99f && ship.rigidbody.velocity.magnitude < 0.1f && ship.transform.position.x - start.x > 30f);
		Vector3 camera = Camera.main.transform.position;
		// The camera must sit at height 150, within one unit of the ship on the x and z plane.
		Assert.True(new Vector2(camera.x - ship.transform.position.x, camera.z - ship.transform.position.z).magnitude < 1f && Math.Abs(camera.y - 150f) < 0.1f);
	}

	[Fact]
	public void JFastTravelsToThePointPickedOnTheMapOrFarAheadAndStopsOnJOrArrival()
	{
		PlayerControllerComponent ship = TestGame.Hosted();
		// One J starts the charge-up. A second J during charge-up switches to charge-down, which
		// returns to manual flight within three seconds.
		TestGame.Do("tap J", "wait 0.5");
		Assert.Equal(typeof(MovementState_Ship_FastTravelChargeUp), State(ship));
		TestGame.Do("tap J");
		Assert.Equal(typeof(MovementState_Ship_FastTravelChargeDown), State(ship));
		Assert.True(TestGame.Until(() => State(ship) == typeof(MovementState_Ship_Normal_Manual), 3f));

		// A point only 100 units away is picked, yet the desired position must lie more than 10000
		// units ahead along z, within a degree of the ship's heading.
		ship.transform.position = new Vector3(12000f, 0f, 12000f);
		PickOnMap(ship.transform.position + new Vector3(0f, 0f, 100f));
		TestGame.Do("tap J");
		Assert.True(TestGame.Until(() => State(ship) == typeof(MovementState_Ship_FastTravel), 8f));
		Assert.True((Move(ship).GetDesiredPosition() - ship.transform.position).z > 10000f);
		Assert.InRange(Vector3.Angle(Move(ship).GetDesiredPosition() - ship.transform.position, ship.transform.forward), 0f, 1f);
		// Picking a point 200 units ahead while travelling still leaves the destination within a
		// degree of the heading.
		PickOnMap(ship.transform.position + ship.transform.forward * 200f);
		Assert.InRange(Vector3.Angle(Move(ship).GetDesiredPosition() - ship.transform.position, ship.transform.forward), 0f, 1f);

		// Then a point 700 units ahead is picked. The ship must pass through fast travel,
		// charge-down and manual flight in that order, and stop 0 to 250 units beyond the point
		// along the old heading.
		Vector3 heading = ship.transform.forward, point = ship.transform.position + heading * 700f;
		PickOnMap(point);
		List<Type> states = new List<Type>();
		// Records each new state the first time it appears and stops once three distinct states
		// are seen, or after 12 seconds.
		TestGame.Until(() => { if (states.LastOrDefault() != State(ship)) states.Add(State(ship)); return states.Count > 2; }, 12f);
		Assert.Equal(new[] { typeof(MovementState_Ship_FastTravel), typeof(MovementState_Ship_FastTravelChargeDown), typeof(MovementState_Ship_Normal_Manual) }, states);
		Assert.InRange(Vector3.Dot(ship.transform.position - point, heading), 0f, 250f);
	}

	[Fact]
	public void LandingAtACityOpensItsStationScreenAndLLaunchesAgain()
	{
		PlayerControllerComponent ship = TestGame.Hosted();
		// At 200 units from the spot, targeting the area and tapping L only shows a Not in range
		// message, and the ship stays in manual flight.
		LandingAreaComponent area = NearCity(ship, 200f);
		TestGame.Do(TestGame.Mouse(area.transform.position), "click 0", "tap L", "wait 0.2");
		Assert.Equal(area.gameObject, ship.Target.GetObject());
		Assert.Contains("Not in range", UIService.Instance.GetScreen<UIScreen_HUD>().GetComponentsInChildren<UIQuickMessage>().Select(m => m.Label.text));
		Assert.Equal(typeof(MovementState_Ship_Normal_Manual), State(ship));

		// At 50 units the landing succeeds. The ship ends exactly on the spot, and the station
		// screen is titled with the city's name.
		ship.transform.position = new Vector3(area.LandingSpots[0].position.x + 50f, 0f, area.LandingSpots[0].position.z);
		TestGame.Do("tap L");
		Assert.True(TestGame.Until(() => State(ship) == typeof(MovementState_Ship_Landed), 8f));
		Assert.True(area.LandingSpots[0].position == ship.transform.position);
		Assert.True(TestGame.Shown<UIScreen_StationInteraction>());
		Assert.Equal(area.GetComponent<SSPieceComponent>().SpaceStation.StationName, UIService.Instance.GetScreen<UIScreen_StationInteraction>().Title.text);

		// A further L starts the landing ascent, which ends in manual flight on the y = 0 plane
		// with the station screen closed.
		TestGame.Do("tap L");
		Assert.Equal(typeof(MovementState_Ship_LandingAscent), State(ship));
		Assert.True(TestGame.Until(() => State(ship) == typeof(MovementState_Ship_Normal_Manual), 8f));
		Assert.True(ship.transform.position.y == 0f && !TestGame.Shown<UIScreen_StationInteraction>());
	}

	[Fact]
	public void PingMakesTheShipRelevantToEveryPlayerForItsDuration()
	{
		PlayerControllerComponent ship = TestGame.Hosted();
		RelevancyComponent relevancy = ship.GetComponent<RelevancyComponent>();
		TestGame.Do("tap P");
		// Ping sets the override at once, and it must clear again within three seconds.
		Assert.True(relevancy.IsRelevantOverride);
		Assert.True(TestGame.Until(() => !relevancy.IsRelevantOverride, 3f));
	}

	[Fact]
	public void TheMapRadarAndHudShowStationsBeltsNebulaeAndThePlayer()
	{
		PlayerControllerComponent ship = TestGame.Hosted();
		// The ship is placed 100 units along +x from the landing spot, so the city is on the
		// screen and within radar range.
		LandingAreaComponent area = NearCity(ship, 100f);
		SSManagerComponent city = area.GetComponent<SSPieceComponent>().SpaceStation;
		TestGame.Do("tap M", "wait 0.1");
		UIScreen_Map map = UIService.Instance.GetScreen<UIScreen_Map>();
		UIMapIndicator[] marks = map.MapDisplayArea.GetComponentsInChildren<UIMapIndicator>();
		// The station marker must carry the city's name and sit exactly at WorldToMapPosition of
		// the city.
		Assert.Contains(marks.OfType<UIMapIndicator_Station>(), m => m.Label.text == city.StationName && m.transform.localPosition == map.WorldToMapPosition(city.transform.position));
		Assert.Contains(marks.OfType<UIMapIndicator_Player>(), m => m.Label.text == "Alice" && m.Source.GetObject() == ship.gameObject);
		Assert.True(marks.OfType<UIMapIndicator_AsteroidBelt>().Any() && marks.OfType<UIMapIndicator_Nebula>().Any());

		UIScreen_HUD hud = UIService.Instance.GetScreen<UIScreen_HUD>();
		Func<Vector3[]> blips = () => hud.Radar.GetComponentsInChildren<Transform>().Where(t => t.name == "RadarBlip(Clone)").Select(t => t.localPosition).ToArray();
		// A blip must sit at -5 on x now and at -55 after the ship moves 1000 units further along
		// +x. That is 50 radar units for 1000 world units.
		Assert.Contains(blips(), b => (b - new Vector3(-5f, 0f, 0f)).magnitude < 0.01f);
		// Exactly one faction indicator is expected. It must be attached to a hull parented to the
		// landing area, and be placed at that hull's screen point measured from the screen centre,
		// more than 100 pixels left of it.
		Transform indicator = hud.GetComponentsInChildren<UIHUDIndicator_Faction>().Single().transform, hull = indicator.GetComponent<UIAttachToWorldObject>().AttachedTo.GetObject().transform;
		Vector3 onScreen = Camera.main.WorldToScreenPoint(hull.position) - new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
		Assert.Equal(area.gameObject, hull.parent.gameObject);
		Assert.True((indicator.localPosition - new Vector3(onScreen.x, onScreen.y, 0f)).magnitude < 0.1f && onScreen.x < -100f);

		// After moving 1000 units further, no faction indicator may remain on the HUD.
		ship.transform.position += new Vector3(1000f, 0f, 0f);
		TestGame.Do("wait 1.5");
		Assert.Empty(hud.GetComponentsInChildren<UIHUDIndicator_Faction>());
		Assert.Contains(blips(), b => (b - new Vector3(-55f, 0f, 0f)).magnitude < 0.01f);
	}

	[Fact]
	public void AnIrrelevantObjectShowsNoMapMarkerAndIsRecycledOnceAfterItsDelay()
	{
		PlayerControllerComponent ship = TestGame.Hosted();
		// The cutter is spawned under the pointer, and the last child of the spawned-object
		// container is taken to be it.
		TestGame.Do("mouse 640 500", "console SPAWNATCURSOR cutter", "wait 1.1");
		GameObject cutter = GameManager.Instance.SpawnedObjectContainer.transform.Cast<Transform>().Last().gameObject;
		MapComponent map = cutter.GetComponent<MapComponent>();
		RelevancyComponent relevancy = cutter.GetComponent<RelevancyComponent>();
		// With DeactivateInPlayerRelevancyRange on, the map marker must stay inactive far away,
		// back at home and far away again.
		map.DeactivateInPlayerRelevancyRange = true;
		Vector3 home = ship.transform.position, away = home + new Vector3(5000f, 0f, 0f);
		foreach (Vector3 at in new[] { away, home, away })
		{
			ship.transform.position = at;
			TestGame.Do("wait 2");
			Assert.False(map.IsActive());
		}
		Assert.False(relevancy.IsRelevant);

		// With a 2.5 second delay, after 5 seconds the cutter must still exist (the null check
		// passes) but be inactive, so it was recycled rather than destroyed.
		relevancy.DestroyIfNotRelevant = true;
		relevancy.NotRelevantDestroyDelay = 2.5f;
		TestGame.Do("wait 5");
		Assert.True(cutter && !cutter.activeInHierarchy);
	}

	[Fact]
	public void HoveringAnAbilityButtonACityOrAShipOnTheMapShowsItsInfoPanelUntilThePointerLeaves()
	{
		PlayerControllerComponent ship = TestGame.Hosted();
		// Captures what the host prints for the texts line of a panel type.
		Func<string, string> texts = type => TestGame.Output(() => TestGame.Do("texts " + type));
		TestGame.Do("wait 0.1", "hover UIAbilityButton Q");
		// The expected strings are the panel's labels as the texts line prints them.
		Assert.Contains("LASER |  |  | Target Aim: launches towards your current target. | Cooldown: | 1 sec |  | Energy Cost: | 10 |", texts("UIInfoPanel_Ability"));
		Assert.Contains("Damage Per Shot: | 10 |", texts("UIInfoPanel_Ability"));

		SSManagerComponent city = Object.FindObjectsOfType<SSManagerComponent>().OrderBy(c => (c.transform.position - ship.transform.position).sqrMagnitude).First();
		// A DestroyShip reputation event is recorded for the nearest city before its map marker is
		// hovered.
		city.GetPlayerRelationship(PlayerService.Instance.LocalPlayer).OnReputationEvent(ECityRelationshipCategory.DestroyShip);
		TestGame.Do("tap M", "wait 0.1", "hover UIMapIndicator_Station " + city.StationName);
		Assert.Contains(city.StationName.ToUpper() + " | Ship repair, commodity market, ship vendor | Neutral (10) | 3 | Came to our aid (10)", texts("UIInfoPanel_City"));
		TestGame.Do("hover UIMapIndicator_Player Alice");
		Assert.Contains("SHUTTLE |  |  | Cost: | 0 |  | Hull: | 100 |  | Shields: | 50 |", texts("UIInfoPanel_Ship"));
		// Half a second after the pointer leaves, no info panel may remain anywhere.
		TestGame.Do("hover off", "wait 0.5");
		Assert.Empty(Object.FindObjectsOfType<UIInfoPanel>());
	}

	[Fact]
	public void AnInfoPanelTooBigToFitBesideThePointerIsKeptOnTheScreen()
	{
		TestGame.Hosted();
		// The loaded prefab's frame is enlarged in place, so the finally block puts back 100 by
		// 100 for any later use of the same asset.
		UISprite frame = Resources.Load<GameObject>("UIInfoPanel_Ability").GetComponent<UIInfoPanel>().Frame;
		frame.SetDimensions(700, 500);
		try
		{
			TestGame.Do("wait 0.1", "mouse 640 300", "hover UIAbilityButton Q", "wait 0.1");
			// With the pointer at (640, 300), the oversized panel must be placed at (-290, -110)
			// instead of beside the pointer.
			Assert.Equal(new Vector3(-290f, -110f, 0f), Object.FindObjectOfType<UIInfoPanel_Ability>().transform.localPosition);
		}
		finally { frame.SetDimensions(100, 100); }
	}
}

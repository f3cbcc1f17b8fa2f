// The start: what flying, landing, the map, the radar and the HUD indicators need on the ship, the world's
// objects and the screens (blank art: sprites and labels only hold their values).
using System;
using System.Linq;
using UnityEngine;

public static partial class HostScene
{
	static partial void MakeFlightAssets()
	{
		GameObject blip = Root("RadarBlip");
		blip.AddComponent<UISprite>();

		GameObject ship = world.PlayerPrefab;
		ship.GetComponent<MovementComponent_Complex_Ship>().MovementStates.States.OfType<MovementState_Ship_FastTravelChargeDown>().First().EnergyAndShieldRestorePercent = 0.5f;
		MapComponent_Player map = ship.GetComponent<MapComponent_Player>();
		map.LocalPlayerIndicator = UIPrefab(typeof(UIMapIndicator_Player), "MapIndicator_Player").gameObject;
		map.LocalPlayerDeadIndicator = map.DefaultIndicator = Marker(typeof(UIMapIndicator), "MapIndicator");
		ship.GetComponent<RadarComponent>().DefaultIndicator = blip;
		HUDIndicator(Child(ship, "Hull"), UIPrefab(typeof(UIHUDIndicator_PlayerNameplate), "HUDIndicator_Nameplate"));

		// Cities sit on the station plane, so a ship on the ship plane above a landing spot is within its angle.
		SSManagerComponent city = world.CityPrefabs[0];
		city.transform.position = new Vector3(0f, MovementComponent.SpaceStationPlane, 0f);
		city.GetComponent<MapComponent>().DefaultIndicator = UIPrefab(typeof(UIMapIndicator_Station), "MapIndicator_Station").gameObject;
		city.gameObject.AddComponent<RadarComponent>().DefaultIndicator = blip;
		GameObject piece = city.ControlCenterPrefab.gameObject;
		Interaction_Land land = Asset<Interaction_Land>("Land");
		land.KeyboardShortcut = KeyCode.L;
		land.DisplayName = "Land";
		Landing(piece, land, 45f, 20f);
		HUDIndicator(Child(piece, "Hull"), UIPrefab(typeof(UIHUDIndicator_Faction), "HUDIndicator_Faction"));

		GameObject belt = Marker(typeof(UIMapIndicator_AsteroidBelt), "MapIndicator_AsteroidBelt");
		GameObject texture = Child(belt, "Belt");
		texture.AddComponent<UISprite>();
		belt.GetComponent<UIMapIndicator_AsteroidBelt>().BeltTextures.Add(new UIMapIndicator_AsteroidBelt.BeltTexture { TextureObject = texture, DefaultDisplayWidth = 100f });
		world.AsteroidBeltPrefab.GetComponent<MapComponent>().DefaultIndicator = belt;
		world.NebulaPrefabs[0].GetComponent<MapComponent>().DefaultIndicator = Marker(typeof(UIMapIndicator_Nebula), "MapIndicator_Nebula");

		screens.OfType<UIScreen_Map>().First().MapDisplayArea.SetDimensions(800, 800);
		screens.OfType<UIScreen_HUD>().First().Radar.DisplayRadius = 100;
	}

	/// <summary>A piece to land at (L): a spot at that height over it, reached within the angle.</summary>
	static void Landing(GameObject piece, Interaction_Land land, float angle, float height)
	{
		LandingAreaComponent area = piece.AddComponent<LandingAreaComponent>();
		Defaults(area);
		area.ValidLandingAngle = angle;
		area.LandingSpots.Add(Child(piece, "LandingSpot").transform);
		area.LandingSpots[0].localPosition = new Vector3(0f, height, 0f);
		piece.GetComponent<InteractionComponent>().InteractionAssets.Add(land);
	}

	/// <summary>A map indicator prefab: the component and its widgets, on a sprite.</summary>
	static GameObject Marker(Type type, string name)
	{
		GameObject go = UIPrefab(type, name).gameObject;
		go.AddComponent<UISprite>();
		return go;
	}

	/// <summary>A drawn part that shows a HUD indicator over its object while the main camera sees it.</summary>
	static void HUDIndicator(GameObject hull, Component indicator)
	{
		indicator.gameObject.AddComponent<UIAttachToWorldObject>();
		hull.AddComponent<MeshRenderer>();
		hull.AddComponent<DisplayHUDIndicator>().IndicatorPrefab = (UIHUDIndicator)indicator;
	}
}

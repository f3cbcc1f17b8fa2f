// The start: the info panels shown while the pointer is over a UI object (blank art: the widgets the
// panels fill, a stat row prefab, a fade to close by), and the display components on the UI objects that open them.
using System;
using System.Linq;
using UnityEngine;

public static partial class HostScene
{
	static partial void MakePanelAssets()
	{
		// An ability button shows its ability's panel.
		screens.OfType<UIScreen_HUD>().First().AbilityButtonPrefab.gameObject.AddComponent<UIDisplayInfoPanel_Custom>().PanelPrefab = Panel(typeof(UIInfoPanel_Ability));

		// Map indicators show their object's panel: a ship's, the player's station's first piece's, a world
		// event's notification's; a city's indicator shows the city with the local player's reputation there.
		MapComponent_Player map = world.PlayerPrefab.GetComponent<MapComponent_Player>();
		UIInfoPanel ship = Panel(typeof(UIInfoPanel_Ship));
		map.LocalPlayerIndicator.AddComponent<UIDisplayInfoPanel_Custom>().PanelPrefab = ship;
		map.DefaultIndicator.AddComponent<UIDisplayInfoPanel_Custom>().PanelPrefab = ship;
		GameObject station = Marker(typeof(UIMapIndicator), "MapIndicator_PlayerStation");
		station.AddComponent<UIDisplayInfoPanel_Custom>().PanelPrefab = Panel(typeof(UIInfoPanel_BuildItem));
		playerPrefab.SpaceStationPrefab.GetComponent<MapComponent>().DefaultIndicator = station;
		GameObject mission = Resources.Load<GameObject>("Mission");
		MapComponent onMap = mission.AddComponent<MapComponent>();
		Defaults(onMap);
		onMap.DefaultIndicator = Marker(typeof(UIMapIndicator), "MapIndicator_Event");
		onMap.DefaultIndicator.AddComponent<UIDisplayInfoPanel_Custom>().PanelPrefab = Panel(typeof(UIInfoPanel_Basic_Icon));
		foreach (EventHandlerComponent_Notification notification in mission.GetComponentsInChildren<EventHandlerComponent_Notification>(true))
			notification.gameObject.AddComponent<UIPopulateInfoPanel_EventNotification>();
		world.CityPrefabs[0].GetComponent<MapComponent>().DefaultIndicator.AddComponent<UIDisplayInfoPanel_City>().PanelPrefab = Panel(typeof(UIInfoPanel_City));
	}

	/// <summary>A panel: its widgets and stat row prefab, and the fade it closes by.</summary>
	static UIInfoPanel Panel(Type type) { return (UIInfoPanel)PopupPrefab(type, type.Name); }
}

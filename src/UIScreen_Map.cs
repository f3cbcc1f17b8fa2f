using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// World map: while shown, every spawned object whose MapComponent is active gets the indicator
/// that component names, placed on MapDisplayArea by its world position. The world is a square
/// WorldWidth wide centred on the origin, stretched over the display area. A right click on the
/// map sends the local ship to the clicked point.
/// </summary>
public class UIScreen_Map : UIScreen
{
	public UIWidget MapDisplayArea;

	private class MapIndicator
	{
		public GameObject Prefab;
		public GameObject Widget;
	}

	// Keyed by the instance ID of the object shown.
	private Dictionary<int, MapIndicator> indicators;

	protected override void Awake()
	{
		base.Awake();

		this.indicators = new Dictionary<int, MapIndicator>();
	}

	/// <summary>
	/// Position in the display area's local space, in pixels from its centre: world x to the
	/// right, world z up.
	/// </summary>
	public Vector3 WorldToMapPosition(Vector3 worldPosition)
	{
		float worldWidth = GameWorldService.Instance.WorldWidth;
		return new Vector3(worldPosition.x / worldWidth * this.MapDisplayArea.width, worldPosition.z / worldWidth * this.MapDisplayArea.height, 0);
	}

	/// <summary>
	/// The mouse position is taken into the display area's space the way the info panels do it:
	/// mouse coordinates start at the bottom-left, while the UI is centred on the screen.
	/// </summary>
	public void OnClickedMap()
	{
		Player localPlayer = PlayerService.Instance.LocalPlayer;
		if (localPlayer != null && localPlayer.Controlled != null)
		{
			Vector3 mapPosition = Input.mousePosition - new Vector3(Screen.width, Screen.height, 0) * 0.5f - this.MapDisplayArea.transform.localPosition;
			float worldWidth = GameWorldService.Instance.WorldWidth;
			Vector3 worldPosition = new Vector3(mapPosition.x / this.MapDisplayArea.width * worldWidth, 0, mapPosition.y / this.MapDisplayArea.height * worldWidth);

			localPlayer.Controlled.OnMoveToPosition(worldPosition);

			UIScreen_HUD hud = UIService.Instance.GetScreen<UIScreen_HUD>();
			if (hud != null)
			{
				hud.OnLocalPlayerMoveToPosition(worldPosition);
			}
		}
	}

	/// <summary>
	/// Indicators are made for new objects, remade when their component flags a change or names
	/// another indicator, moved every step, and removed once their object is gone or inactive.
	/// </summary>
	private void FixedUpdate()
	{
		HashSet<int> shown = new HashSet<int>();

		foreach (MapComponent mapComponent in GameManager.Instance.SpawnedObjectContainer.GetComponentsInChildren<MapComponent>())
		{
			GameObject prefab = mapComponent.GetMapIndicator();
			if (prefab == null || !mapComponent.IsActive())
			{
				continue;
			}

			int instanceID = mapComponent.gameObject.GetInstanceID();
			MapIndicator indicator;
			if (this.indicators.TryGetValue(instanceID, out indicator) && (indicator.Prefab != prefab || mapComponent.IndicatorChanged))
			{
				RemoveIndicator(instanceID);
				indicator = null;
			}
			mapComponent.IndicatorChanged = false;

			if (indicator == null)
			{
				indicator = new MapIndicator();
				indicator.Prefab = prefab;
				indicator.Widget = NGUITools.AddChild(this.MapDisplayArea.gameObject, prefab);
				this.indicators.Add(instanceID, indicator);

				UIMapIndicator mapIndicator = indicator.Widget.GetComponent<UIMapIndicator>();
				if (mapIndicator != null)
				{
					mapIndicator.SetSource(mapComponent.gameObject);
				}
			}

			indicator.Widget.transform.localPosition = WorldToMapPosition(mapComponent.transform.position);
			shown.Add(instanceID);
		}

		foreach (int instanceID in new List<int>(this.indicators.Keys))
		{
			if (!shown.Contains(instanceID))
			{
				RemoveIndicator(instanceID);
			}
		}
	}

	private void RemoveIndicator(int instanceID)
	{
		GameManager.Instance.DestroyOrRecycleObject(this.indicators[instanceID].Widget);
		this.indicators.Remove(instanceID);
	}
}

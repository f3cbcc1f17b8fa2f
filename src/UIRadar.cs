using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mirrors nearby objects as child widgets, keyed by instance ID, scaled so the radar range maps to
/// DisplayRadius pixels.
/// </summary>
public class UIRadar : MonoBehaviour
{
	/// <summary>
	/// Per-object record; IsValid is reset each frame and set again only if the object is still
	/// seen and in range.
	/// </summary>
	private class RadarObject
	{
		public int InstanceID;
		public bool IsValid = false;
		public GameObject RadarWidget;
	}

	private Dictionary<int, RadarObject> radarObjects;

	[Tooltip("The radius of the radar on screen in pixels.")]
	public int DisplayRadius;
	public UISprite EnabledBackground;
	public UISprite DisabledBackground;

	private bool radarEnabled;

	private void Awake()
	{
		this.radarObjects = new Dictionary<int, RadarObject>();
		// Also sets which background is shown, so both backgrounds must be assigned before Awake.
		this.SetRadarEnabled(true);
	}

	private void Update()
	{
		if (radarEnabled)
		{
			bool visibleRadarObjects = false;

			Player localPlayer = PlayerService.Instance.LocalPlayer;
			if ((localPlayer != null) && (localPlayer.Controlled != null) && (localPlayer.Controlled.gameObject != null) )
			{
				float radarRange = localPlayer.Controlled.RadarRange.CurrentValue;
				// A zero or negative range counts as no visible objects, and every widget is
				// removed below.
				if (radarRange > 0)
				{
					visibleRadarObjects = true;

					// Mark all objects as invalid, in case they have been deleted since the last check.
					foreach (RadarObject radarObject in this.radarObjects.Values)
					{
						radarObject.IsValid = false;
					}

					// Get all of the relevant objects for the player.
					foreach (GameObject relevantObject in localPlayer.GetRelevantGameObjects())
					{
						// The controlled ship itself is skipped, so it never marks itself.
						if ((relevantObject != null) && (relevantObject != localPlayer.Controlled.gameObject))
						{
							RadarComponent radarComponent = relevantObject.GetComponent<RadarComponent>();
							if (radarComponent != null)
							{
								// Because the camera is zoomed in, sometimes objects that are deleted don't disappear until a few frames after, and at a location outside of the playfield.
								// So we ignore those objects until they disappear completely.
								if (relevantObject.transform.position.y > -1000)
								{
									// Objects without an active indicator get no widget and are
									// pruned as invalid.
									GameObject radarWidget = radarComponent.GetActiveIndicator();
									if (radarWidget != null)
									{
										Vector3 offsetPos = relevantObject.transform.position - localPlayer.Controlled.gameObject.transform.position;

										float distanceFromPlayer = offsetPos.magnitude;
										// Out-of-range objects stay unmarked, so their widgets are
										// freed in the cleanup pass.
										if (distanceFromPlayer < radarRange)
										{
											RadarObject radarObject = null;

											int instanceID = relevantObject.GetInstanceID();
											if (!this.radarObjects.ContainsKey(instanceID))
											{
												radarObject = new RadarObject();
												radarObject.InstanceID = instanceID;

												// Instantiate the sprite.
												radarObject.RadarWidget = NGUITools.AddChild(this.gameObject, radarWidget);

												this.radarObjects.Add(instanceID, radarObject);
											}
											else
											{
												radarObject = this.radarObjects[instanceID];

												// If the object needs updated destroy the existing object and create a new one.
												if (radarComponent.NeedsUpdate == true)
												{
													// The flag is cleared before rebuilding so the
													// widget is recreated just once per change.
													radarComponent.NeedsUpdate = false;
													GameManager.Instance.DestroyOrRecycleObject(radarObject.RadarWidget);

													// Instantiate the sprite.
													radarObject.RadarWidget = NGUITools.AddChild(this.gameObject, radarWidget);
												}
											}

											radarObject.IsValid = true;

											// Now figure out where in the UI the representative widget should be.
											Vector3 normalizedOffsetPos = new Vector3(offsetPos.x, offsetPos.z, 0) / radarRange;
											radarObject.RadarWidget.transform.localPosition = normalizedOffsetPos * this.DisplayRadius;
										}
									}
								}
							}
						}
					}
				}
			}

			// Remove all the objects that have been removed from the scene since the last frame, or are now out of range.
			if (!visibleRadarObjects)
			{
				foreach (RadarObject radarObject in this.radarObjects.Values)
				{
					GameManager.Instance.DestroyOrRecycleObject(radarObject.RadarWidget);
				}
				this.radarObjects.Clear();
			}
			else
			{
				// Invalid entries are gathered first because the dictionary cannot be changed
				// while it is enumerated.
				List<RadarObject> invalidRadarObjects = new List<RadarObject>();
				foreach (RadarObject radarObject in this.radarObjects.Values)
				{
					if (radarObject.IsValid == false)
					{
						invalidRadarObjects.Add(radarObject);
					}
				}

				// Free up any that are no longer valid.
				foreach (RadarObject invalidRadarObject in invalidRadarObjects)
				{
					GameManager.Instance.DestroyOrRecycleObject(invalidRadarObject.RadarWidget);
					this.radarObjects.Remove(invalidRadarObject.InstanceID);
				}
			}
		}
	}

	/// <summary>
	/// Disabling frees every widget at once; they are rebuilt on later updates after re-enabling.
	/// </summary>
	public void SetRadarEnabled(bool enabled)
	{
		this.radarEnabled = enabled;
		if (enabled)
		{
			this.EnabledBackground.gameObject.SetActive(true);
			this.DisabledBackground.gameObject.SetActive(false);
		}
		else
		{
			this.EnabledBackground.gameObject.SetActive(false);
			this.DisabledBackground.gameObject.SetActive(true);

			// Remove all the radar widgets while the radar is disabled.
			foreach (RadarObject radarObject in this.radarObjects.Values)
			{
				GameManager.Instance.DestroyOrRecycleObject(radarObject.RadarWidget);
			}
			this.radarObjects.Clear();
		}
	}
}

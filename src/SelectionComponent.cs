/*
 * Holds per-object click selection settings: an extra pick distance around the collider and the
 * name the HUD shows.
 */
using UnityEngine;

public class SelectionComponent : GameComponent
{
	[Tooltip("When the player is clicking to select objects, consider this object selected when clicked within this range of my collider.")]
	public float SelectionDistance;

	[Tooltip("The name to display on the HUD when the target is selected.")]
	public string DisplayName;
}

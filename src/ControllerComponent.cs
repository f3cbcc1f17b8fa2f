using UnityEngine;

/// <summary>
/// Base of whatever drives a ship or turret, a player or an AI: what it is targeting and how far
/// its radar reaches.
/// </summary>
public class ControllerComponent : GameComponent
{
	/// <summary>
	/// A field, not a property, so Target.Clear() clears this reference itself.
	/// </summary>
	[HideInInspector]
	public SoftReference<GameObject> Target;

	/// <summary>
	/// Game effects scale this with modifiers; read CurrentValue.
	/// </summary>
	public DynamicFloat RadarRange = new DynamicFloat();
}

using System;
using System.Collections.Generic;

/// <summary>
/// A base value scaled by every modifier currently added: CurrentValue is BaseValue times the
/// product of the modifiers, so a modifier of 1.5 raises it by half and 0.5 halves it. A modifier is
/// removed by passing the same value that was added.
/// </summary>
[Serializable]
public class DynamicFloat
{
	public float BaseValue;

	// Made on the first AddModifier, so copies of a prefab never share one list.
	private List<float> modifiers;

	public float CurrentValue
	{
		get
		{
			float value = BaseValue;
			if (modifiers != null)
			{
				foreach (float modifier in modifiers)
				{
					value *= modifier;
				}
			}
			return value;
		}
	}

	public void AddModifier(float modifier)
	{
		if (modifiers == null)
		{
			modifiers = new List<float>();
		}
		modifiers.Add(modifier);
	}

	/// <summary>
	/// Removes one modifier equal to the given value; a value never added changes nothing.
	/// </summary>
	public void RemoveModifier(float modifier)
	{
		if (modifiers != null)
		{
			modifiers.Remove(modifier);
		}
	}
}

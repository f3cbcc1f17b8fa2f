using System;
using System.Collections.Generic;

/// <summary>
/// A base value that any number of systems can switch on at once: CurrentValue is true while the
/// base value is true or at least one added modifier is true. Each system removes the modifier it
/// added, so one system ending does not switch off another's.
/// </summary>
[Serializable]
public class DynamicBool
{
	public bool BaseValue;

	// Made on the first AddModifier, so copies of a prefab never share one list.
	private List<bool> modifiers;

	public bool CurrentValue
	{
		get { return BaseValue || (modifiers != null && modifiers.Contains(true)); }
	}

	public void AddModifier(bool modifier)
	{
		if (modifiers == null)
		{
			modifiers = new List<bool>();
		}
		modifiers.Add(modifier);
	}

	/// <summary>
	/// Removes one modifier equal to the given value; a value never added changes nothing.
	/// </summary>
	public void RemoveModifier(bool modifier)
	{
		if (modifiers != null)
		{
			modifiers.Remove(modifier);
		}
	}

	public void ClearModifiers()
	{
		if (modifiers != null)
		{
			modifiers.Clear();
		}
	}
}

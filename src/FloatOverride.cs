using System;

/// <summary>
/// A float that only counts when UseOverride is set.
/// </summary>
[Serializable]
public struct FloatOverride
{
	public bool UseOverride;
	public float Value;
}

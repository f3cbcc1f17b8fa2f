using System;

/// <summary>
/// An inclusive range of floats, set in the inspector or in code.
/// </summary>
[Serializable]
public struct FloatRange
{
	public float Minimum;
	public float Maximum;

	public FloatRange(float minimum, float maximum)
	{
		Minimum = minimum;
		Maximum = maximum;
	}
}

using System;

/// <summary>
/// A range of ints, set in the inspector or in code.
/// </summary>
[Serializable]
public struct IntRange
{
	public int Minimum;
	public int Maximum;

	public IntRange(int minimum, int maximum)
	{
		Minimum = minimum;
		Maximum = maximum;
	}
}

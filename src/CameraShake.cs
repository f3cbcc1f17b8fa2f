using UnityEngine;

/// <summary>
/// A camera shake asset: the shake moves the camera by up to Magnitude units, Frequency times a
/// second, dying away over Duration seconds. It is felt fully at its source and not at all Range
/// units away (a Range of 0 is felt everywhere).
/// </summary>
public class CameraShake : ScriptableObject
{
	public float Magnitude = 1.0f;
	public float Frequency = 10.0f;
	public float Duration = 0.5f;
	public float Range = 500.0f;
}

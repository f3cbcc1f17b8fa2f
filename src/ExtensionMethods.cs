using System;
using UnityEngine;

/// <summary>
/// The game's own extension helpers. Angles are in radians and turn the same way as the engine's
/// rotations (Quaternion.Euler), so RotateY(π/2) takes Vector3.right to -Vector3.forward.
/// </summary>
public static class ExtensionMethods
{
	public static Vector3 RotateX(this Vector3 v, float radians)
	{
		float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
		return new Vector3(v.x, v.y * cos - v.z * sin, v.y * sin + v.z * cos);
	}

	public static Vector3 RotateY(this Vector3 v, float radians)
	{
		float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
		return new Vector3(v.x * cos + v.z * sin, v.y, v.z * cos - v.x * sin);
	}

	public static Vector3 RotateZ(this Vector3 v, float radians)
	{
		float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
		return new Vector3(v.x * cos - v.y * sin, v.x * sin + v.y * cos, v.z);
	}

	/// <summary>
	/// A float from min (inclusive) to max (exclusive), taken from this generator so a seeded
	/// generator gives the same sequence every time.
	/// </summary>
	public static float NextFloatBetween(this System.Random random, float min, float max)
	{
		return min + (float)random.NextDouble() * (max - min);
	}

	/// <summary>
	/// A prefab's components of this type in it and its children, the inactive ones too.
	/// </summary>
	public static T[] GetPrefabComponentsInChildren<T>(this GameObject prefab) where T : Component
	{
		return prefab.GetComponentsInChildren<T>(true);
	}
}

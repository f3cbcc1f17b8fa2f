// Stand-in for the Unity engine's maths types (UnityEngine): written for this project, not the engine's code.
// Mathf, the seeded Random, Ray, Plane, Bounds and AnimationCurve.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		public const float Infinity = float.PositiveInfinity;
		public static readonly float Epsilon = float.Epsilon;

		public static float Abs(float f) => Math.Abs(f);
		public static int Abs(int i) => Math.Abs(i);
		public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
		public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
		public static float Clamp01(float v) => Clamp(v, 0f, 1f);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float Min(float a, float b) => a < b ? a : b;
		public static int Min(int a, int b) => a < b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static float Sqrt(float f) => (float)Math.Sqrt(f);
		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Cos(float f) => (float)Math.Cos(f);
		public static float Tan(float f) => (float)Math.Tan(f);
	}

	/// <summary>The engine's shared random numbers: one deterministic generator, reseeded by setting seed.</summary>
	public static class Random
	{
		static int seedValue = Environment.TickCount;
		static System.Random generator = new System.Random(seedValue);

		public static int seed { get => seedValue; set { seedValue = value; generator = new System.Random(value); } }

		/// <summary>A number in 0..1, both ends included.</summary>
		public static float value => Math.Min(1f, (float)(generator.Next() / (double)(int.MaxValue - 1)));
		/// <summary>Float in min..max, both ends included.</summary>
		public static float Range(float min, float max) => min + (max - min) * value;
		/// <summary>Int in min..max-1; min when the range is empty.</summary>
		public static int Range(int min, int max) => max > min ? generator.Next(min, max) : min;

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}
	}

	public struct Ray
	{
		public Vector3 origin { get; }
		public Vector3 direction { get; }
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
		public Vector3 GetPoint(float distance) => origin + direction * distance;
	}

	/// <summary>The points p with Dot(normal, p) + distance == 0.</summary>
	public struct Plane
	{
		Vector3 n;
		float distance;
		public Plane(Vector3 inNormal, Vector3 inPoint) { n = inNormal.normalized; distance = -Vector3.Dot(n, inPoint); }

		float GetDistanceToPoint(Vector3 p) => Vector3.Dot(n, p) + distance;

		/// <summary>True when the ray meets the plane ahead of its origin; enter is the distance along the ray.</summary>
		public bool Raycast(Ray ray, out float enter)
		{
			float along = Vector3.Dot(ray.direction, n);
			if (Math.Abs(along) < 1e-7f) { enter = 0f; return false; }
			enter = -GetDistanceToPoint(ray.origin) / along;
			return enter > 0f;
		}
	}

	/// <summary>An axis-aligned box.</summary>
	public struct Bounds
	{
		public Vector3 center { get; }
		public Vector3 extents { get; }
		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

		public Vector3 min => center - extents;
		public Vector3 max => center + extents;

		public bool Intersects(Bounds b) { Vector3 lo = min, hi = max, blo = b.min, bhi = b.max; return lo.x <= bhi.x && hi.x >= blo.x && lo.y <= bhi.y && hi.y >= blo.y && lo.z <= bhi.z && hi.z >= blo.z; }

		/// <summary>True when the ray meets the box; distance is where it enters (negative when the origin is inside).</summary>
		public bool IntersectRay(Ray ray, out float distance)
		{
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			Vector3 lo = min, hi = max, o = ray.origin, d = ray.direction;
			distance = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-8f)
				{
					if (o[i] < lo[i] || o[i] > hi[i]) return false;
					continue;
				}
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				tmin = Math.Max(tmin, t1); tmax = Math.Min(tmax, t2);
				if (tmin > tmax || tmax < 0f) return false;
			}
			distance = float.IsNegativeInfinity(tmin) ? 0f : tmin;
			return true;
		}
	}

	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	/// <summary>A curve through keyframes, Hermite-interpolated with their tangents; held flat outside the first and last key.</summary>
	public class AnimationCurve
	{
		public Keyframe[] keys;
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; Array.Sort(this.keys, (p, q) => p.time.CompareTo(q.time)); }

		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			Keyframe last = keys[keys.Length - 1];
			if (time >= last.time) return last.value;
			int i = 1;
			while (keys[i].time < time) i++;
			Keyframe a = keys[i - 1], b = keys[i];
			float dt = b.time - a.time;
			if (dt <= 0f) return b.value;
			float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
		}
	}
}

// Stand-in for the Unity engine (UnityEngine.Random): a deterministic xorshift128 generator with the
// engine's seeding; Range(int) excludes max, Range(float) and value include both ends; state can be saved
// and restored.
using System;

namespace UnityEngine
{
	public static class Random
	{
		[Serializable]
		public struct State
		{
			[SerializeField] internal int s0;
			[SerializeField] internal int s1;
			[SerializeField] internal int s2;
			[SerializeField] internal int s3;
		}

		static uint x, y, z, w;

		static Random()
		{
			// The generator starts from seed 0 in this stub, so every run gives the same sequence;
			// Unity seeds it from an arbitrary value at startup unless InitState is called.
			InitState(0);
		}

		public static void InitState(int seed)
		{
			x = (uint)seed;
			y = x * 1812433253u + 1u;
			z = y * 1812433253u + 1u;
			w = z * 1812433253u + 1u;
		}

		public static State state
		{
			get { return new State { s0 = (int)x, s1 = (int)y, s2 = (int)z, s3 = (int)w }; }
			set { x = (uint)value.s0; y = (uint)value.s1; z = (uint)value.s2; w = (uint)value.s3; }
		}

		static uint Next()
		{
			uint t = x ^ (x << 11);
			x = y; y = z; z = w;
			w = w ^ (w >> 19) ^ t ^ (t >> 8);
			return w;
		}

		// In [0, 1], both ends included.
		public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }

		public static float Range(float minInclusive, float maxInclusive)
		{
			float t = value;
			return minInclusive + (maxInclusive - minInclusive) * t;
		}

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive == maxExclusive) return minInclusive;
			if (maxExclusive > minInclusive)
				return (int)(minInclusive + (long)(Next() % (uint)((long)maxExclusive - minInclusive)));
			return (int)(minInclusive - (long)(Next() % (uint)((long)minInclusive - maxExclusive)));
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = value * 2f * (float)Math.PI;
				float r = (float)Math.Sqrt(value);
				return new Vector2(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle));
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float zc = Range(-1f, 1f);
				float angle = value * 2f * (float)Math.PI;
				float r = (float)Math.Sqrt(Math.Max(0f, 1f - zc * zc));
				return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), zc);
			}
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 d = onUnitSphere;
				float r = (float)Math.Pow(value, 1.0 / 3.0);
				return new Vector3(d.x * r, d.y * r, d.z * r);
			}
		}
	}
}

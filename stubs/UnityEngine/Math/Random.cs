// Stand-in for the Unity engine's Random: one shared generator for random numbers and points.
using System;

namespace UnityEngine
{
	public static class Random
	{
		private static System.Random generator = new System.Random();

		// EngineLoop.Reset starts the sequence again, so a test's rolls do not depend on the tests before it.
		internal static void Reseed(int seed)
		{
			generator = new System.Random(seed);
		}

		// 0..1, both ends included.
		public static float value
		{
			get { return (float)(generator.Next(0, 16777217) / 16777216.0); }
		}

		// min inclusive, max inclusive.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// min inclusive, max exclusive; min when both are equal.
		public static int Range(int min, int max)
		{
			if (min < max)
				return min + generator.Next(max - min);
			if (min > max)
				return min - generator.Next(min - max);
			return min;
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 p;
				do
				{
					p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
				}
				while (p.sqrMagnitude > 1f);
				return p;
			}
		}
	}
}

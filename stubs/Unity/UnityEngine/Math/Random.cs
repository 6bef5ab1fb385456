// Stand-in for Unity: UnityEngine.Random (one shared seeded generator).
using System;

namespace UnityEngine
{
	public static class Random
	{
		private static System.Random generator = new System.Random();
		private static readonly object gate = new object();

		private static double next() { lock (gate) return generator.NextDouble(); }

		public static float value => (float)next();

		/// <summary>Float in [minInclusive, maxInclusive].</summary>
		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

		/// <summary>Int in [minInclusive, maxExclusive); returns min when max &lt;= min (max is then inclusive when it is below min, as Unity).</summary>
		public static int Range(int minInclusive, int maxExclusive)
		{
			if (maxExclusive == minInclusive) return minInclusive;
			if (maxExclusive > minInclusive) { lock (gate) return generator.Next(minInclusive, maxExclusive); }
			lock (gate) return minInclusive - generator.Next(0, minInclusive - maxExclusive);
		}
	}
}

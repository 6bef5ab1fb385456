// Stand-in for Unity: UnityEngine.Random (one shared seeded generator).
using System;

namespace UnityEngine
{
	public static class Random
	{
		private static System.Random generator = new System.Random();
		private static readonly object gate = new object();

		public static void InitState(int seed) { lock (gate) generator = new System.Random(seed); }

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

		public static Vector2 insideUnitCircle
		{
			get
			{
				double angle = next() * Math.PI * 2.0, radius = Math.Sqrt(next());
				return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
			}
		}
		public static Vector3 onUnitSphere
		{
			get
			{
				double zc = next() * 2.0 - 1.0, angle = next() * Math.PI * 2.0, r = Math.Sqrt(1.0 - zc * zc);
				return new Vector3((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)), (float)zc);
			}
		}
		public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(next(), 1.0 / 3.0);
	}
}

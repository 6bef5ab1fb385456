/*
 * Produces values in a range in one of two ways. Normally a random draw is scaled by a bias factor
 * and clamped back into range. An instance made through force instead returns its fixed outcome,
 * clamped, and ignores randomness.
 */
using UnityEngine;

namespace SELTAVEL
{
	public class RNG
	{
		private bool forceOutcome;
		private float forcedOutcome;
		private float bias;

		public RNG(float bias = 1f)
		{
			this.bias = bias;
		}
		
		public static RNG force(float forcedOutcome) => new RNG{forceOutcome = true, forcedOutcome = forcedOutcome };

		public float Get_Value(float minValue, float maxValue)
		{
			if (forceOutcome)
			{
				return Mathf.Clamp(forcedOutcome, minValue, maxValue);
			}
			
			return Mathf.Clamp(Random.Range(minValue,maxValue) * bias, minValue, maxValue);
		}
		
		/// <summary>
		/// The int overload treats its max as exclusive. For (0, 5) with bias 2, a draw of 3.0
		/// becomes 6 and is clamped to 4.
		/// </summary>
		public int Get_Value(int minValue, int exclusiveMaxValue)
		{
			int maxValue = exclusiveMaxValue - 1;
			if (forceOutcome)
			{
				return Mathf.Clamp(Mathf.RoundToInt(forcedOutcome), minValue, maxValue);
			}
			
			return Mathf.Clamp(Mathf.RoundToInt(Random.Range((float)minValue, (float)maxValue) * bias), minValue, maxValue);
		}
	}
}

/*
 * Provides global looping beat timers from frame time: OneCount cycles from 0 to 1 and FourCount
 * from 0 to 4. The first read of either creates a hidden manager whose coroutine advances both
 * counters each frame. Destroying that manager clears the flag, so the next read creates a new
 * one.
 */
using MiriNor;
using System.Collections;
using UnityEngine;

namespace SELTAVEL
{
	public class RhythmManager : MonoBehaviour
	{
		public static float OneCount { get { if (!hasInstance) do_CreateInstance(); return instance.oneCount; } }
		public static float FourCount { get { if (!hasInstance) do_CreateInstance(); return instance.fourCount; } }
		/// <summary>
		/// Eases up over the first two seconds and back down over the last two. FourCount 1 and 3
		/// both map to easeInOutCubic(0.5).
		/// </summary>
		public static float BounceCount { get { return FourCount < 2f ? FrankMath.easeInOutCubic(FourCount * 0.5f) : FrankMath.easeInOutCubic(1f - (FourCount - 2f) * 0.5f); } }

		private static bool hasInstance = false;
		private static RhythmManager instance;
		private float oneCount;
		private float fourCount;

		private static void do_CreateInstance()
		{
			instance = new GameObject("<<RhythmManager>>").AddComponent<RhythmManager>();
			instance.Do_StartRoutine();
			hasInstance = true;
		}

		private void OnDestroy() { if (instance == this) hasInstance = false; }

		private void Do_StartRoutine() => StartCoroutine(Routine());

		private IEnumerator Routine()
		{
			oneCount = 0f;
			fourCount = 0f;
			while (true)
			{
				oneCount += Time.deltaTime;
				// Subtracting keeps the overshoot instead of resetting to zero, so timing doesn't
				// drift.
				if (oneCount > 1f) oneCount--;

				fourCount += Time.deltaTime;
				if (fourCount > 4f) fourCount -= 4f;
				yield return null;
			}
		}
	}
}

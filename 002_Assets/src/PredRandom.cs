/*
 * Gives random numbers that repeat for a given in-game day. Each generator is seeded with the
 * TimeManager's current day, so the same calls on the same day yield the same values. The int
 * Range excludes max, and the float Range lerps between the bounds.
 */
using MiriNor;
using System;
using UnityEngine;

namespace SELTAVEL
{
    public static class PredRandom
    {
        private static System.Random random;
        private static TimeManager randomTimeManager;
        private static int randomDay = -1;

        public static int Range(int min, int max) => get_Random().Next(min, max);
        public static float Range(float min, float max)
        {
            float factor = (float)get_Random().NextDouble();
            return Mathf.Lerp(min, max, factor);
        }

        private static System.Random get_Random()
        {
            TimeManager timeManager = Singleton<TimeManager>.Instance;
            // The generator is rebuilt when the day or the TimeManager instance changes, which
            // restarts its sequence from the first value.
            if (random == null || randomDay != timeManager.CurrentDay || randomTimeManager != timeManager)
            {
                random = new System.Random(timeManager.CurrentDay);
                randomDay = timeManager.CurrentDay;
                randomTimeManager = timeManager;
            }
            return random;
        }
    }
}

using MiriNor;
using System;
using UnityEngine;

namespace SELTAVEL
{
    public static class PredRandom
    {
        public static int Range(int min, int max) => new System.Random(Singleton<TimeManager>.Instance.CurrentDay).Next(min, max);
        public static float Range(float min, float max)
        {
            float factor = (float)new System.Random(Singleton<TimeManager>.Instance.CurrentDay).NextDouble();
            return Mathf.Lerp(min, max, factor);
        }
    }
}

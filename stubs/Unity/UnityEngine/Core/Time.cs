// Stand-in for Unity: Time, read from the player loop's simulated clock.
namespace UnityEngine
{
	public static class Time
	{
		internal static float timeValue, unscaledTimeValue, deltaValue, unscaledDeltaValue, fixedTimeValue, levelLoadTime;
		internal static bool inFixedStep;
		internal static int frames;
		static float scale = 1f;

		public static float time => inFixedStep ? fixedTimeValue : timeValue;
		public static float deltaTime => inFixedStep ? fixedDeltaTime : deltaValue;
		public static float unscaledTime => unscaledTimeValue;
		public static float unscaledDeltaTime => unscaledDeltaValue;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get => scale; set => scale = value < 0f ? 0f : value; }
		public static int frameCount => frames;

		internal static void Reset()
		{
			timeValue = unscaledTimeValue = deltaValue = unscaledDeltaValue = fixedTimeValue = levelLoadTime = 0f;
			frames = 0;
			scale = 1f;
			fixedDeltaTime = 0.02f;
			inFixedStep = false;
		}
	}
}

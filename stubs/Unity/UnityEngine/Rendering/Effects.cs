// Stand-in for Unity's ParticleSystem and Light: they keep their play state and settings; nothing is emitted or lit.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		private bool playing;
		private bool paused;

		public bool isPlaying => playing && !paused;
		public bool isPaused => paused;
		public bool isStopped => !playing;
		public bool isEmitting => isPlaying;
		public int particleCount { get; private set; }

		public void Play() => Play(true);

		public void Play(bool withChildren)
		{
			playing = true;
			paused = false;
			if (withChildren)
				foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>())
					if (child != this)
						child.Play(false);
		}

		public void Pause() => paused = true;

		public void Stop()
		{
			playing = false;
			paused = false;
		}

		public void Clear() => particleCount = 0;

		public void Emit(int count)
		{
			playing = true;
			particleCount += count;
		}
	}

	public enum LightType
	{
		Spot = 0,
		Directional = 1,
		Point = 2,
		Area = 3
	}

	public class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Directional;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float colorTemperature { get; set; } = 6570f;
		public bool useColorTemperature { get; set; }
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
		public float shadowStrength { get; set; } = 1f;
	}
}

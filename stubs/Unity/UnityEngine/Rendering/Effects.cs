// Stand-in for Unity's ParticleSystem and Light: they keep their play state and settings; nothing is emitted or lit.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		private bool playing;
		private bool paused;

		public bool isPlaying => playing && !paused;
		public bool isPaused => paused;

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
	}

	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
		public float colorTemperature { get; set; } = 6570f;
	}
}

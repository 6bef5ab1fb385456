// Stand-in for Unity: AudioClip and AudioSource. Nothing is heard: a source keeps its settings and plays its clip on the
// simulated unscaled clock (as Unity's audio clock ignores timeScale), so isPlaying turns false when the clip's length
// (divided by pitch) has passed. A clip's length comes from its samples and frequency (AudioClip.Create); a blank scene
// placeholder clip has length 0.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, this clip has no GetData or SetData, so its samples can't be read or written.
	/// </summary>
	public class AudioClip : Object
	{
		private float[] data = new float[0];

		/// <summary>Blank clip (scene placeholder).</summary>
		private AudioClip() { }

		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;
		public float length => frequency > 0 ? (float)samples / frequency : 0f;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) { Debug.LogError("AudioClip.Create: length, channels and frequency must be greater than zero."); return null; }
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
		}
	}

	/// <summary>
	/// Unity's AudioSource also has PlayOneShot, PlayDelayed and UnPause; this stub has none. Only
	/// Stop sets oneShotsEnd, so it never keeps isPlaying true.
	/// </summary>
	public class AudioSource : Behaviour
	{
		private AudioClip clipValue;
		private float pitchValue = 1f;
		private bool playing;
		private bool paused;
		private float positionAtStart;   // clip position (seconds) when the clock was last taken
		private float clockAtStart;      // Time.unscaledTime when the clock was last taken
		private float oneShotsEnd = float.NegativeInfinity;

		public float volume { get; set; } = 1f;
		public bool mute { get; set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public float panStereo { get; set; }
		public int priority { get; set; } = 128;

		public AudioClip clip
		{
			get => clipValue;
			set { if (!ReferenceEquals(clipValue, value)) { clipValue = value; playing = false; paused = false; positionAtStart = 0f; } }
		}

		public float pitch
		{
			get => pitchValue;
			set { float t = position(); pitchValue = value; rebase(t); }
		}

		private float clipLength => clipValue != null ? clipValue.length : 0f;

		/// <summary>Where the clip is now; ends playback when a non-looping clip has run out.</summary>
		private float position()
		{
			if (!playing) return positionAtStart;
			if (paused) return positionAtStart;
			float t = positionAtStart + (Time.unscaledTime - clockAtStart) * pitchValue;
			float len = clipLength;
			if (loop && len > 0f) return t % len;
			if (t >= len) { playing = false; positionAtStart = 0f; return 0f; }
			return t;
		}
		private void rebase(float t) { positionAtStart = t; clockAtStart = Time.unscaledTime; }

		public float time
		{
			get => position();
			set => rebase(Mathf.Clamp(value, 0f, clipLength));
		}

		public bool isPlaying
		{
			get
			{
				position();
				return (playing && !paused) || Time.unscaledTime < oneShotsEnd;
			}
		}

		public void Play()
		{
			if (clipValue == null) return;
			position();
			float start = playing ? 0f : positionAtStart;
			playing = true;
			paused = false;
			rebase(start);
		}
		public void Stop()
		{
			playing = false;
			paused = false;
			positionAtStart = 0f;
			oneShotsEnd = float.NegativeInfinity;
		}
		public void Pause()
		{
			if (!playing || paused) return;
			float t = position();
			if (!playing) return;  // ran out just now
			paused = true;
			positionAtStart = t;
		}
	}
}

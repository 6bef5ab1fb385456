// Stand-in for Unity: UnityEngine.Video.VideoPlayer. Nothing is decoded or shown: Prepare reads the movie's real header
// (an MP4/MOV file from a local path, file:// URL or loopback http URL, or a VideoClip made from such a file) for its size,
// length, frame count and frame rate, and playback then runs on the simulated unscaled clock, raising frameReady and
// loopPointReached as the time passes. Audio is not played: mute and volume are kept per track.
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace UnityEngine.Video
{
	public enum VideoSource { VideoClip = 0, Url = 1 }
	public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }
	public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }
	public enum VideoTimeReference { Freerun = 0, InternalTime = 1, ExternalTime = 2 }
	public enum VideoAspectRatio { NoScaling = 0, FitVertically = 1, FitHorizontally = 2, FitInside = 3, FitOutside = 4, Stretch = 5 }

	public sealed class VideoPlayer : MonoBehaviour
	{
		public delegate void EventHandler(VideoPlayer source);
		public delegate void ErrorEventHandler(VideoPlayer source, string message);
		public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);
		public delegate void TimeEventHandler(VideoPlayer source, double seconds);

		public event EventHandler prepareCompleted;
		public event EventHandler started;
		public event EventHandler loopPointReached;
		/// <summary>
		/// frameDropped and clockResyncOccurred are never raised in this stub, while Unity raises
		/// them when playback drops frames or resynchronises its clock.
		/// </summary>
		public event EventHandler frameDropped;
		public event ErrorEventHandler errorReceived;
		public event FrameReadyEventHandler frameReady;
		public event TimeEventHandler clockResyncOccurred;

		private MovieInfo movie;
		private UnityWebRequest loading;
		private bool playing;
		private bool playWhenPrepared;
		private bool seekPending;
		private double timeValue;
		private long lastReadyFrame = -1;
		private readonly Dictionary<ushort, bool> trackMute = new Dictionary<ushort, bool>();
		private readonly Dictionary<ushort, bool> trackEnabled = new Dictionary<ushort, bool>();
		private readonly Dictionary<ushort, AudioSource> trackSource = new Dictionary<ushort, AudioSource>();
		private string urlValue = "";
		private VideoClip clipValue;

		public VideoSource source { get; set; } = VideoSource.VideoClip;
		public string url { get => urlValue; set { if (urlValue != value) { urlValue = value ?? ""; unload(); } } }
		public VideoClip clip { get => clipValue; set { if (!ReferenceEquals(clipValue, value)) { clipValue = value; unload(); } } }
		/// <summary>
		/// Render mode, audio output, time reference, aspect ratio, target texture and camera,
		/// skipOnDrop and waitForFirstFrame are only stored here and nothing reads them, whereas
		/// Unity uses them to draw frames and drive its clock.
		/// </summary>
		public VideoRenderMode renderMode { get; set; } = VideoRenderMode.CameraFarPlane;
		public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
		public VideoTimeReference timeReference { get; set; } = VideoTimeReference.Freerun;
		public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;
		public RenderTexture targetTexture { get; set; }
		public Camera targetCamera { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool waitForFirstFrame { get; set; } = true;
		public bool skipOnDrop { get; set; } = true;
		public bool sendFrameReadyEvents { get; set; }
		public bool isLooping { get; set; }
		public float playbackSpeed { get; set; } = 1f;
		public ushort controlledAudioTrackCount { get; set; }

		public bool isPrepared => movie != null;
		public bool isPlaying => playing;
		public bool isPaused => movie != null && !playing;
		public uint width => movie?.width ?? 0;
		public uint height => movie?.height ?? 0;
		public float frameRate => movie?.frameRate ?? 0f;
		public ulong frameCount => movie?.frameCount ?? 0;
		public double length => movie?.length ?? 0.0;

		public double time
		{
			get => timeValue;
			set
			{
				if (movie == null) return;
				timeValue = Math.Clamp(value, 0.0, movie.length);
				seekPending = true;
			}
		}
		public long frame
		{
			get => movie == null ? -1 : (long)Math.Min(Math.Floor(timeValue * movie.frameRate + 1e-6), (double)movie.frameCount);
			set { if (movie != null) time = value / (double)movie.frameRate; }
		}

		#region Audio tracks

		public void SetDirectAudioMute(ushort trackIndex, bool mute) => trackMute[trackIndex] = mute;
		public bool GetDirectAudioMute(ushort trackIndex) => trackMute.TryGetValue(trackIndex, out bool m) && m;
		public void EnableAudioTrack(ushort trackIndex, bool enabled) => trackEnabled[trackIndex] = enabled;
		public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => trackSource[trackIndex] = source;

		#endregion

		#region Control

		/// <summary>Reads the movie's header (in a later frame); raises prepareCompleted, or errorReceived when it can't be played.</summary>
		public void Prepare()
		{
			if (movie != null || loading != null) return;
			string location;
			if (source == VideoSource.Url) location = urlValue;
			else location = clipValue != null ? clipValue.originalPath : null;
			if (string.IsNullOrEmpty(location))
			{
				MainThreadContext.Post(() => fail(source == VideoSource.Url ? "VideoPlayer cannot play url: no url given" : "VideoPlayer cannot play clip: no clip data"));
				return;
			}
			UnityWebRequest request = UnityWebRequest.Get(location);
			loading = request;
			request.SendWebRequest().completed += _ =>
			{
				if (!ReferenceEquals(loading, request)) { request.Dispose(); return; }
				loading = null;
				if (request.result != UnityWebRequest.Result.Success)
				{
					string why = request.error;
					request.Dispose();
					fail("Can't play movie [" + location + "]: " + why);
					return;
				}
				byte[] bytes = request.downloadHandler.data;
				request.Dispose();
				MovieInfo info = MovieInfo.Read(bytes);
				if (info == null) { fail("Can't play movie [" + location + "]: unsupported or damaged video file"); return; }
				if (clipValue != null && source == VideoSource.VideoClip) clipValue.info = info;
				onPrepared(info);
			};
		}

		private void onPrepared(MovieInfo info)
		{
			if (this == null) return;
			movie = info;
			timeValue = 0;
			lastReadyFrame = -1;
			prepareCompleted?.Invoke(this);
			if (playWhenPrepared) { playWhenPrepared = false; startPlaying(); }
		}

		private void fail(string message)
		{
			playWhenPrepared = false;
			if (this == null) return;
			Debug.LogError(message);
			errorReceived?.Invoke(this, message);
		}

		private void unload()
		{
			if (loading != null) { loading.Abort(); loading = null; }
			movie = null;
			playing = false;
			playWhenPrepared = false;
			timeValue = 0;
			lastReadyFrame = -1;
		}

		/// <summary>Plays; prepares first when not prepared.</summary>
		public void Play()
		{
			if (movie == null) { playWhenPrepared = true; Prepare(); return; }
			startPlaying();
		}
		private void startPlaying()
		{
			if (playing) return;
			if (timeValue >= movie.length && !isLooping) timeValue = 0;
			playing = true;
			started?.Invoke(this);
			emitFrame();
		}

		public void Pause()
		{
			if (movie == null) { Prepare(); return; }
			playing = false;
		}

		/// <summary>Stops and releases the movie: isPrepared is false and time is back at 0.</summary>
		public void Stop() => unload();

		/// <summary>Pauses and moves one frame on.</summary>
		public void StepForward()
		{
			if (movie == null) return;
			playing = false;
			timeValue = Math.Min(movie.length, (frame + 1) / (double)movie.frameRate);
			seekPending = true;
			emitFrame();
		}

		#endregion

		private void emitFrame()
		{
			long f = frame;
			if (f == lastReadyFrame || f >= (long)movie.frameCount) return;
			lastReadyFrame = f;
			if (sendFrameReadyEvents) frameReady?.Invoke(this, f);
		}

		private void Start()
		{
			if (playOnAwake && (source == VideoSource.Url ? !string.IsNullOrEmpty(urlValue) : clipValue != null)) Play();
		}

		private void Update()
		{
			if (movie == null) return;
			if (seekPending)
			{
				seekPending = false;
				lastReadyFrame = -1;
				emitFrame();
			}
			if (!playing) return;
			timeValue += Time.unscaledDeltaTime * playbackSpeed;
			if (timeValue >= movie.length)
			{
				if (isLooping)
				{
					timeValue = movie.length > 0 ? timeValue % movie.length : 0;
					lastReadyFrame = -1;
					loopPointReached?.Invoke(this);
				}
				else
				{
					timeValue = movie.length;
					playing = false;
					loopPointReached?.Invoke(this);
					return;
				}
			}
			emitFrame();
		}

		private void OnDisable()
		{
			playing = false;
		}
	}

	/// <summary>A movie asset. Made from a movie file (its path), whose header gives the length, frames and size.</summary>
	public sealed class VideoClip : Object
	{
		internal MovieInfo info;

		/// <summary>Blank clip (scene placeholder): no data, so it cannot be played.</summary>
		private VideoClip() { originalPath = ""; }

		/// <summary>Host: a clip of the movie file at path (read now for its header).</summary>
		public VideoClip(string path)
		{
			originalPath = path ?? "";
			name = System.IO.Path.GetFileNameWithoutExtension(originalPath);
			try { info = System.IO.File.Exists(path) ? MovieInfo.Read(System.IO.File.ReadAllBytes(path)) : null; }
			catch (System.IO.IOException) { info = null; }
		}

		public string originalPath { get; private set; }
		public double length => info?.length ?? 0.0;
		public ulong frameCount => info?.frameCount ?? 0;
		public double frameRate => info?.frameRate ?? 0.0;
		public uint width => info?.width ?? 0;
		public uint height => info?.height ?? 0;
	}
}

/*
 * Wraps a Unity VideoPlayer with a UI made of a time slider, time text, a loading indicator, and
 * play/pause and mute buttons. Start configures the player and subscribes to its events. A Load
 * method then calls Prepare, and prepareCompleted sizes the render target, sets the slider range
 * and end time, and raises OnLoadComplete; the listener is expected to call Play. While playing,
 * frameReady drives the slider and time text. Update watches for stalled frames and the end of the
 * clip. Slider moves pause, seek, and resume playback one second after the last move.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace MiriNor.FilmPlayer
{
	public class MHVideoPlayer : MonoBehaviour
	{
		// Events
		public delegate void OnLoadCompleteEvent(VideoPlayer source);

		public delegate void OnPlayCompleteEvent();

		public delegate void OnBackClickEvent();

		public delegate void OnFrameStuckEvent();

		public event OnBackClickEvent OnBackClick;

		public event OnLoadCompleteEvent OnLoadComplete;

		public event OnPlayCompleteEvent OnPlayComplete;

		public event OnFrameStuckEvent OnStuckFrame;

		[SerializeField]
		private bool useBufferImage = false;

		[SerializeField]
		private bool forceHideBar = false;

		[SerializeField]
		private bool showErrors = true;

		[SerializeField]
		private bool decodeAudio = true;

		[SerializeField]
		private VideoAudioOutputMode videoAudioOutputMode = VideoAudioOutputMode.AudioSource;

		[SerializeField]
		private Slider timeSlider;

		[SerializeField]
		private TextMeshProUGUI timeText;

		[SerializeField]
		private TextMeshProUGUI errorText;

		[SerializeField]
		private GameObject loadingObject;

		[SerializeField]
		private Button playPauseButton;

		[SerializeField]
		private Button muteButton;

		[SerializeField]
		private Sprite muteSprite;

		[SerializeField]
		private Sprite unMuteSprite;

		[SerializeField]
		private Sprite pauseSprite;

		[SerializeField]
		private Sprite playSprite;

		[SerializeField]
		private Image bufferImage;

		[SerializeField]
		private AudioSource audioSource;

		[SerializeField]
		private VideoPlayer videoPlayer;

		[SerializeField]
		private BottomBar bottomBar;

		[SerializeField]
		private bool noUI;

		[SerializeField]
		private Canvas videoPlayerCanvas = null;

		[SerializeField]
		private RawImage rawImage = null;

		/// <summary>
		/// Rounds the player's rate up, e.g. 29.97 becomes 30; returns 30 when no player is set.
		/// </summary>
		public int VideoFrameRate
		{
			get
			{
				if (videoPlayer != null)
				{
					return Mathf.CeilToInt(videoPlayer.frameRate);
				}
				return 30;
			}
		}

		/// <summary>
		/// Formatted total duration shown after the slash in the time text; set in
		/// prepareCompleted.
		/// </summary>
		private string endTime = "0:00:00";
		private string currentTime = "0:00:00";
		/// <summary>
		/// Counts consecutive Update checks in which the last reported ready frame trailed the
		/// player's frame by more than one.
		/// </summary>
		private int frameStuckCount = 0;
		/// <summary>
		/// Stays -1 until the first frameReady arrives during playback.
		/// </summary>
		private long lastReadyFrame = -1;
		private float timer;
		/// <summary>
		/// Length of one video frame in seconds, set in prepareCompleted; Update counts timer down
		/// from it and checks for stalls about once per frame period.
		/// </summary>
		private float nextFrameTime;
		/// <summary>
		/// The pending CheckAfterSliderChanged coroutine, kept so that a new slider move restarts
		/// its one-second wait.
		/// </summary>
		private Coroutine routine;
		/// <summary>
		/// Whether playback was running when a slider drag began; it is restored once the drag
		/// settles.
		/// </summary>
		private bool isPlaying = false;
		/// <summary>
		/// True from the first seek of a drag until the delayed check ends, so isPlaying is
		/// captured only before the player has been paused by the drag.
		/// </summary>
		private bool isSliding = false;

		public void Start()
		{
			// OnDestroy sets this back to false.
			Application.runInBackground = true;
			videoPlayer.waitForFirstFrame = true;
			videoPlayer.timeReference = VideoTimeReference.Freerun;

			// Without a RawImage the video is drawn on the main camera's far plane; with one, it
			// goes into a RenderTexture created in prepareCompleted.
			if (rawImage == null)
			{
				videoPlayer.renderMode = VideoRenderMode.CameraFarPlane;
			}
			else
			{
				videoPlayer.renderMode = VideoRenderMode.RenderTexture;
			}

			videoPlayer.targetCamera = Camera.main;
			videoPlayer.playOnAwake = false;
			videoPlayer.skipOnDrop = true;
			// Frame-ready events drive the slider, the time text and the stall detection in
			// Update.
			videoPlayer.sendFrameReadyEvents = true;
			videoPlayer.playbackSpeed = 1;

			videoPlayer.loopPointReached += VideoPlayer_loopPointReached;
			videoPlayer.frameReady += VideoPlayer_frameReady;
			videoPlayer.errorReceived += VideoPlayer_errorReceived;
			videoPlayer.prepareCompleted += VideoPlayer_prepareCompleted;
			videoPlayer.clockResyncOccurred += VideoPlayer_clockResyncOccurred;
			videoPlayer.frameDropped += VideoPlayer_frameDropped;

			timeText.text = "0:00:00 / 0:00:00";

			UpdateSprites();

			// The loading indicator stays visible until prepareCompleted or the first frame hides
			// it.
			loadingObject.SetActive(true);

			if (useBufferImage == false)
			{
				bufferImage.gameObject.SetActive(false);
			}

			errorText.text = "";

			// When set here, this wins over the Load methods' own forceHideBar argument, which
			// they pass on only while this is false.
			if (forceHideBar)
			{
				bottomBar.ForceHide = true;
			}

			if (noUI)
			{
				if (videoPlayerCanvas != null)
				{
					videoPlayerCanvas.enabled = false;
				}
			}
		}

		private void VideoPlayer_loopPointReached(VideoPlayer source)
		{
			if (OnPlayComplete != null)
			{
				OnPlayComplete();
			}
		}

		private void VideoPlayer_clockResyncOccurred(VideoPlayer source, double seconds)
		{
			if (showErrors)
			{
				// Reports a resync only when the resync time is more than one second from the
				// current playback time.
				if (Mathf.Abs((float)seconds - (float)videoPlayer.time) > 1)
				{
					errorText.text = "Resync occured :" + seconds;
				}
			}
		}

		private void VideoPlayer_seekCompleted(VideoPlayer source)
		{
			Debug.Log("VideoPlayer_seekCompleted");
			loadingObject.SetActive(false);
			playPauseButton.interactable = true;
			if (routine != null)
			{
				StopCoroutine(routine);
				routine = null;
			}

			StartCoroutine(CheatPlay());
		}

		private System.Collections.IEnumerator CheatPlay()
		{
			for (int i = 0; i < 10; i++)
			{
				yield return new WaitForEndOfFrame();
			}
			videoPlayer.Play();
		}

		private void VideoPlayer_frameDropped(VideoPlayer source)
		{
		}

		private void VideoPlayer_frameReady(VideoPlayer source, long frameIdx)
		{
			// Frames arriving while paused are ignored, so the StepForward used during slider
			// seeks does not overwrite the value the user dragged to.
			if (source.isPrepared == false ||
					source.isPaused ||
					source.isPlaying == false)
			{
				return;
			}

			lastReadyFrame = frameIdx;

			// The slider works in seconds: frame 450 at 30 fps gives 15, shown as 00:00:15.
			timeSlider.value = frameIdx / source.frameRate;

			System.TimeSpan time = System.TimeSpan.FromSeconds(timeSlider.value);
			// Each of hours, minutes and seconds takes two digits, e.g. 3725 seconds becomes
			// 01:02:05.
			currentTime = string.Format("{0:D2}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds);

			timeText.text = currentTime + " / " + endTime;

			if (loadingObject.activeSelf)
			{
				loadingObject.SetActive(false);
			}

			if (useBufferImage)
			{
				RectTransform rectTransform = bufferImage.GetComponent<RectTransform>();
				// Example: frame 300 of 1200 on a slider 400 wide gives 25 percent and a width of
				// 100.
				float percentage = ((float)frameIdx / (float)videoPlayer.frameCount) * 100;
				float widthChange = ((timeSlider.GetComponent<RectTransform>().rect.width / 100) * percentage);
				rectTransform.sizeDelta = new Vector2(widthChange, rectTransform.sizeDelta.y);
			}
		}

		/// <summary>
		/// Any previous render texture is destroyed before one sized to the new video replaces it.
		/// The AspectRatioFitter on the RawImage then gets width over height, e.g. 1920/1080 ≈
		/// 1.78.
		/// </summary>
		private void VideoPlayer_prepareCompleted(VideoPlayer source)
		{
			if (rawImage != null)
			{
				if (videoPlayer.targetTexture != null)
				{
					Destroy(videoPlayer.targetTexture);
				}
				videoPlayer.targetTexture = new RenderTexture((int)source.width, (int)source.height, 32);
				rawImage.texture = videoPlayer.targetTexture;
				rawImage.GetComponent<AspectRatioFitter>().aspectRatio = (float)source.width / (float)source.height;
			}

			// Total duration in seconds, e.g. 1800 frames at 30 fps gives 60.
			timeSlider.maxValue = (float)videoPlayer.frameCount / (float)videoPlayer.frameRate;

			System.TimeSpan time = System.TimeSpan.FromSeconds(timeSlider.maxValue);
			endTime = string.Format("{0:D2}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds);

			loadingObject.SetActive(false);
			videoPlayer.EnableAudioTrack(0, decodeAudio);

			if (OnLoadComplete != null)
			{
				OnLoadComplete(source);
			}

			// Example: at 30 fps, nextFrameTime is about 0.033 seconds.
			nextFrameTime = 1f / videoPlayer.frameRate;
			timer = nextFrameTime;
		}

		public void PlayPause()
		{
			if (videoPlayer.isPlaying)
			{
				Pause();
			}
			else
			{
				Play();
			}
		}

		private void VideoPlayer_errorReceived(VideoPlayer source, string message)
		{
			if (showErrors)
			{
				errorText.text = message;
			}
			Debug.Log("Player Error " + message);
		}

		/// <summary>
		/// Reads mute state from the AudioSource or from direct track 0, depending on the output
		/// mode; any other mode counts as unmuted.
		/// </summary>
		private void UpdateSprites()
		{
			if (videoPlayer.isPlaying)
			{
				playPauseButton.GetComponent<Image>().sprite = pauseSprite;
			}
			else
			{
				playPauseButton.GetComponent<Image>().sprite = playSprite;
			}

			bool isMuted = false;
			if (videoPlayer.audioOutputMode == VideoAudioOutputMode.AudioSource)
			{
				isMuted = audioSource.mute;
			}
			else if (videoPlayer.audioOutputMode == VideoAudioOutputMode.Direct)
			{
				isMuted = videoPlayer.GetDirectAudioMute(0);
			}

			if (isMuted)
			{
				muteButton.GetComponent<Image>().sprite = muteSprite;
			}
			else
			{
				muteButton.GetComponent<Image>().sprite = unMuteSprite;
			}
		}

		public void Play()
		{
			// Reassigns the current main camera before playing, so far-plane rendering uses
			// whichever camera is main at that moment.
			videoPlayer.targetCamera = Camera.main;
			videoPlayer.Play();
			UpdateSprites();
		}

		/// <summary>
		/// Unlike LoadVideoUrl, this does not set the audio output mode or the target AudioSource.
		/// </summary>
		public void Loadvideo(VideoClip videoClip, bool forceHideBar = false)
		{
			if (this.forceHideBar == false)
			{
				bottomBar.ForceHide = forceHideBar;
			}

			videoPlayer.source = VideoSource.VideoClip;
			videoPlayer.clip = videoClip;
			videoPlayer.Prepare();
		}

		public void LoadVideoUrl(string url, bool forceHideBar = false)
		{
			if (this.forceHideBar == false)
			{
				bottomBar.ForceHide = forceHideBar;
			}

			videoPlayer.source = VideoSource.Url;
			videoPlayer.url = url;
			videoPlayer.audioOutputMode = videoAudioOutputMode;

			if (videoAudioOutputMode == VideoAudioOutputMode.AudioSource)
			{
				// ushort.MinValue is 0, so audio track 0 is routed to audioSource.
				videoPlayer.SetTargetAudioSource(ushort.MinValue, audioSource);
			}
			videoPlayer.controlledAudioTrackCount = 1;
			videoPlayer.Prepare();
		}

		public void Pause()
		{
			videoPlayer.Pause();
			UpdateSprites();
		}

		public void Stop()
		{
			videoPlayer.Stop();
			UpdateSprites();
		}

		public void Update()
		{
			if (videoPlayer.isPlaying)
			{
				timer -= Time.deltaTime;

				// The check fires once the timer is within one deltaTime of zero. After more than
				// five consecutive lagging checks, the loading indicator appears and OnStuckFrame
				// is raised, but only when the indicator was hidden. The next frameReady during
				// playback hides it again.
				if (timer <= Time.deltaTime)
				{
					if (lastReadyFrame < videoPlayer.frame - 1)
					{
						frameStuckCount++;
						if (frameStuckCount > 5)
						{
							if (loadingObject.activeSelf == false)
							{
								loadingObject.SetActive(true);
								if (OnStuckFrame != null)
								{
									OnStuckFrame();
								}
							}
						}
					}
					else
					{
						frameStuckCount = 0;
					}

					timer = nextFrameTime;
				}

				// Check for loop at end
				long currentFrame = videoPlayer.frame;
				// Raises OnPlayComplete in addition to loopPointReached, on each Update in which
				// playback is on and the frame has reached the frame count.
				long framecount = System.Convert.ToInt64(videoPlayer.frameCount);

				if (currentFrame >= framecount)
				{
					if (OnPlayComplete != null)
					{
						OnPlayComplete();
					}
				}
			}
			else
			{
				// Resetting the timer while stopped or paused makes each resume start a full frame
				// period before the first check.
				timer = nextFrameTime;
			}
		}

		public void MuteUnMute()
		{
			if (videoPlayer.audioOutputMode == VideoAudioOutputMode.AudioSource)
			{
				audioSource.mute = !audioSource.mute;
			}
			else if (videoPlayer.audioOutputMode == VideoAudioOutputMode.Direct)
			{
				bool mute = videoPlayer.GetDirectAudioMute(0);
				videoPlayer.SetDirectAudioMute(0, !mute);
			}
			UpdateSprites();
		}

		public void Mute(bool mute)
		{
			if (videoPlayer.audioOutputMode == VideoAudioOutputMode.AudioSource)
			{
				audioSource.mute = mute;
			}
			else if (videoPlayer.audioOutputMode == VideoAudioOutputMode.Direct)
			{
				videoPlayer.SetDirectAudioMute(0, mute);
			}
			UpdateSprites();
		}

		/// <summary>
		/// Changes within one second of the playback time are ignored, which keeps the slider
		/// updates made by frameReady from triggering seeks. A real move pauses and jumps to the
		/// new time, then steps one frame so it is displayed. It then blocks the play button and
		/// restarts the one-second settle wait.
		/// </summary>
		public void OnFrameSliderChange()
		{
			if (Mathf.Abs(timeSlider.value - (float)videoPlayer.time) >= 1)
			{
				if (isSliding == false)
				{
					isPlaying = videoPlayer.isPlaying;
				}

				isSliding = true;

				videoPlayer.Pause();
				videoPlayer.time = timeSlider.value;
				videoPlayer.StepForward();
				CheckRoutine();
				loadingObject.SetActive(true);
				playPauseButton.interactable = false;
			}
		}

		private void CheckRoutine()
		{
			if (routine != null)
			{
				StopCoroutine(routine);
				routine = null;
			}
			routine = StartCoroutine(CheckAfterSliderChanged());
		}

		/// <summary>
		/// Runs one second after the latest slider move: it clears the loading state and resumes
		/// playback if it was running when the drag began.
		/// </summary>
		private System.Collections.IEnumerator CheckAfterSliderChanged()
		{
			yield return new WaitForSeconds(1);
			loadingObject.SetActive(false);
			playPauseButton.interactable = true;
			routine = null;
			isSliding = false;

			if (isPlaying)
			{
				videoPlayer.Play();
			}

			UpdateSprites();
		}

		public void UserBackClick()
		{
			if (OnBackClick != null)
			{
				OnBackClick();
			}
		}

		public void OnDestroy()
		{
			Application.runInBackground = false;
		}
	}
}

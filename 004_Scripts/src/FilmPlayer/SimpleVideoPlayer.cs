/*
 * Puts MHVideoPlayer behind a play-by-URL call. PlayVideo saves the frame rate and resolution,
 * activates the object (which subscribes to events in OnEnable) and loads the URL. When loading
 * completes, it can resize the screen to the video's width while keeping the screen's aspect
 * ratio, match the target frame rate to the video, and play. Stop restores the saved settings,
 * deactivates the object, stops playback and runs the stopped callback.
 */
using UnityEngine;

namespace MiriNor.FilmPlayer
{
	public class SimpleVideoPlayer : MonoBehaviour
	{
		[SerializeField]
		private MHVideoPlayer mhVideoPlayer;

		[SerializeField]
		private bool setResolutionWhenPlaying = false;

		[SerializeField]
		private RuntimePlatform[] runtimePlatformsToApplySetResolution;

		private Resolution beforePlayResolution;

		private System.Action onVideoPlayCompleted;
		private System.Action onVideoPlayStopped;

		/// <summary>
		/// Resolution changes apply only when enabled and the current platform is in the configured
		/// list.
		/// </summary>
		private bool CanSetResolution
		{
			get
			{
				return setResolutionWhenPlaying && IsPlatformToApplySetResolution(Application.platform);
			}
		}

		private int oldTargetFrameRate = 60;

		/// <summary>
		/// The setResolutionWhenPlaying argument replaces the inspector value only when
		/// forceSetResolution is true, and the replacement stays for later calls.
		/// </summary>
		public void PlayVideo(string url, System.Action onVideoPlayCompleted = null, System.Action onVideoPlayStopped = null, bool forceSetResolution = false, bool setResolutionWhenPlaying = true)
		{
			// If no setResolutionWhen playing is provided, use the default one
			if (forceSetResolution)
			{
				this.setResolutionWhenPlaying = setResolutionWhenPlaying;
			}


			this.onVideoPlayCompleted = onVideoPlayCompleted;
			this.onVideoPlayStopped = onVideoPlayStopped;

			oldTargetFrameRate = Application.targetFrameRate;
			beforePlayResolution = Screen.currentResolution;

			// Activating first runs OnEnable, so the load-complete handler is subscribed before
			// loading starts.
			gameObject.SetActive(true);
			mhVideoPlayer.LoadVideoUrl(url);
		}

		public void Stop()
		{
			if (CanSetResolution)
			{
				Screen.SetResolution(beforePlayResolution.width, beforePlayResolution.height, true);
			}

			Application.targetFrameRate = oldTargetFrameRate;

			// Deactivating runs OnDisable, which unsubscribes from the player's events before the
			// player is stopped.
			gameObject.SetActive(false);

			mhVideoPlayer.Stop();

			onVideoPlayStopped?.Invoke();
		}

		private void OnEnable()
		{
			mhVideoPlayer.OnLoadComplete += MhVideoPlayer_OnLoadComplete;
			mhVideoPlayer.OnPlayComplete += MhVideoPlayer_OnPlayComplete;
			mhVideoPlayer.OnBackClick += MhVideoPlayer_OnBackClick;
		}

		private void OnDisable()
		{
			mhVideoPlayer.OnLoadComplete -= MhVideoPlayer_OnLoadComplete;
			mhVideoPlayer.OnPlayComplete -= MhVideoPlayer_OnPlayComplete;
			mhVideoPlayer.OnBackClick -= MhVideoPlayer_OnBackClick;
		}

		private void MhVideoPlayer_OnBackClick()
		{
			Stop();
		}

		private void MhVideoPlayer_OnPlayComplete()
		{
			onVideoPlayCompleted?.Invoke();
		}

		private void MhVideoPlayer_OnLoadComplete(UnityEngine.Video.VideoPlayer source)
		{
			if (CanSetResolution)
			{
				// Re-reads the resolution at this point, replacing the value saved in PlayVideo.
				beforePlayResolution = Screen.currentResolution;
				Debug.Log(string.Format("Videoplayer old res {0} {1}", beforePlayResolution.width, beforePlayResolution.height));

				// Same aspect ratio as before
				var beforeRatio = (float)beforePlayResolution.width / (float)beforePlayResolution.height;

				// Width is always the movie resolution of the video
				var newWidth = (float)source.width;

				// New height is calculated by width divided by original aspect ratio
				var newHeight = source.width / beforeRatio;

				Debug.Log(string.Format("Videoplayer setting new res {0} {1}", newWidth, newHeight));

				// Example: a 1920×1080 screen and a 1280-wide video give 1280×720; the height is
				// truncated to an integer.
				Screen.SetResolution((int)newWidth, (int)newHeight, true);

				Debug.Log(string.Format("Videoplayer new res {0} {1}", Screen.currentResolution.width, Screen.currentResolution.height));
			}

			// Matches the frame rate to the video's rate rounded up; Stop restores the saved rate.
			Application.targetFrameRate = mhVideoPlayer.VideoFrameRate;

			mhVideoPlayer.Play();
		}

		// Returns true if runtime platform (e.g. Android) belongs to list
		// of the platforms on which resolution can be set
		private bool IsPlatformToApplySetResolution(RuntimePlatform runtimePlatform)
		{
			// Parse the list of platforms
			for (int i = 0; i < runtimePlatformsToApplySetResolution.Length; i++)
			{
				// This is platform
				if (runtimePlatformsToApplySetResolution[i] == runtimePlatform)
				{
					return true;
				}
			}

			return false;
		}
	}
}

/*
 * Caps the frame rate at 15 on Awake, then plays a fixed URL with empty completion and stop
 * callbacks. Once the video loads, SimpleVideoPlayer replaces that frame rate with the video's.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MiriNor.FilmPlayer
{
	public class VideoPlayerExample : MonoBehaviour
	{
		[SerializeField]
		private SimpleVideoPlayer simpleVideoPlayer;

		private void Awake()
		{
			Application.targetFrameRate = 15;
		}

		private void Start()
		{
			if (simpleVideoPlayer != null)
			{
				simpleVideoPlayer.PlayVideo("http://media.example/appdata/assets/video/frl/dt_dat_is_sun.mp4", OnComplete, OnStopped);
			}
		}

		private void OnComplete()
		{
		}

		private void OnStopped()
		{
		}
	}
}

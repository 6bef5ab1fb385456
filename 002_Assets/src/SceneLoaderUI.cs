/*
 * Shows one persistent loading bar driven by SceneLoader's events. It appears at load start,
 * records the latest progress and hides when loading finishes. Update moves the fill toward the
 * recorded progress by at most 0.02 per frame, so going from 0 to 0.9 takes 45 frames.
 */
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SELTAVEL
{
	public class SceneLoaderUI : MonoBehaviour
	{
		[SerializeField] private Image fillImage;
		
		private static SceneLoaderUI instance;
		private float progress;

		private void Awake()
		{
			// A copy in a later scene destroys itself, leaving the first instance as the only
			// listener.
			if (instance != null) { Destroy(gameObject); return; }
			instance = this;

			DontDestroyOnLoad(gameObject);
			gameObject.SetActive(false);
			SceneLoader.onStartLoadingScene.AddListener(on_StartLoading);
			SceneLoader.onLoadingProgress.AddListener(on_LoadingProgress);
			SceneLoader.onFinishedLoadingScene.AddListener(on_FinishedLoading);
		}

		private void on_StartLoading()
		{
			gameObject.SetActive(true);
			progress = 0f;
			fillImage.fillAmount = progress;
		}

		private void on_LoadingProgress(float progress)
		{
			this.progress = progress;
		}

		private void on_FinishedLoading()
		{
			gameObject.SetActive(false);
		}

		private void Update()
		{
			fillImage.fillAmount = Mathf.MoveTowards(fillImage.fillAmount,progress, 0.02f);
		}
	}
}

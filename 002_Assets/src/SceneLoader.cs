/*
 * Loads scenes by build index asynchronously and reports through static events. A load raises
 * start, then progress polled every 100 ms, then finished and scene change once the operation
 * completes. A load can activate at once or be held back. When held, the caller gets an action
 * that raises start and lets the scene activate.
 */
using System;
using System.Threading.Tasks;
using MiriNor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace SELTAVEL
{
	public static class SceneLoader
	{
		public static int menuScene = 0;
		public static int gameScene = 1;
		public static int simulationScene = 2;
		
		public static UnityEvent onStartLoadingScene { get; private set; } = new UnityEvent();
		public static UnityEvent<float> onLoadingProgress { get; private set; } = new UnityEvent<float>();
		public static UnityEvent onFinishedLoadingScene { get; private set; } = new UnityEvent();
		public static UnityEvent onSceneChange { get; private set; } = new UnityEvent();
		public static int activeScene => SceneManager.GetActiveScene().buildIndex;

		private static AsyncOperation sceneLoadOperation;

		public static void Do_LoadScene(int sceneIndex) => do_LoadScene(sceneIndex, true);
		
		public static Action Do_LoadSceneWithActivator(int sceneIndex)
		{
			do_LoadScene(sceneIndex, false);
			// While activation is held, Unity's progress stops at 0.9 and isDone stays false until
			// this action runs.
			return delegate
			{
				onStartLoadingScene?.Invoke();
				onLoadingProgress?.Invoke(sceneLoadOperation.progress);
				sceneLoadOperation.allowSceneActivation = true;
			};
		}

		/// <summary>
		/// Only the latest operation is kept in the shared field, so a second load replaces what an
		/// earlier activator acts on.
		/// </summary>
		private static async void do_LoadScene(int sceneIndex, bool allowActivation)
		{
			if (allowActivation)
				onStartLoadingScene?.Invoke();
			sceneLoadOperation = SceneManager.LoadSceneAsync(sceneIndex);
			sceneLoadOperation.allowSceneActivation = allowActivation;

			while (!sceneLoadOperation.isDone)
			{
				onLoadingProgress?.Invoke(sceneLoadOperation.progress);
				await Task.Delay(100);
			}

			onFinishedLoadingScene?.Invoke();
			onSceneChange?.Invoke();
		}
	}
}

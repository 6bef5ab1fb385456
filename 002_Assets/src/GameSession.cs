/*
 * Holds the static state of the running session: its save file, game mode and start time. Starting
 * records these, logs analytics and loads the game scene. Stopping clears them, logs the duration
 * and loads the menu scene. A mode of NONE means there is no session, and both isInGame and
 * Get_SaveFile key off it.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SELTAVEL
{
	public static class GameSession
	{
		public static bool isInGame => sessionGameMode != GameMode.NONE;
		public static bool isInDemo => sessionGameMode == GameMode.Demo;

		/// <summary>
		/// Set by Do_ReloadSession and cleared by both Do_StartSession and Do_StopSession.
		/// </summary>
		public static bool isSceneReload { get; private set; }
		private static DateTime sessionStartTime;
		
		private static SaveFile sessionSaveFile;
		private static GameMode sessionGameMode;
		public static GameMode Get_GameMode()=> sessionGameMode;
		public static bool Get_SaveFile(out SaveFile saveFile, out GameMode gameMode)
		{
			saveFile = sessionSaveFile;
			gameMode = sessionGameMode;
			return gameMode != GameMode.NONE;
		}

		public static void Do_StartSession(SaveFile saveFile, GameMode gameMode)
		{
			// A NONE mode is ignored entirely: no state changes and no scene loads.
			if (gameMode == GameMode.NONE)
				return;
			
			sessionStartTime = DateTime.UtcNow;
			sessionSaveFile = saveFile;
			sessionGameMode = gameMode;

			Analytics.Do_LogGameSessionStart(sessionStartTime, gameMode);
			Analytics.Do_PushLogs();

			isSceneReload = false;
			SceneLoader.Do_LoadScene(SceneLoader.gameScene);
		}

		public static void Do_Save(SaveFile saveFile)
		{
			sessionSaveFile = saveFile;
		}

		public static void Do_StopSession()
		{
			// The duration and mode are captured before the reset below, so the end log still gets
			// them.
			var sessionEndTime = DateTime.UtcNow;
			var sessionDuration = sessionEndTime - sessionStartTime;
			var gameMode = sessionGameMode;
			
			sessionStartTime = new DateTime();
			sessionSaveFile = null;
			sessionGameMode = GameMode.NONE;
			
			Analytics.Do_ClearLogs();
			Analytics.Do_LogGameSessionEnd(sessionDuration, gameMode);
			Analytics.Do_PushLogs();

			isSceneReload = false;
			SceneLoader.Do_LoadScene(SceneLoader.menuScene);
		}
		
		/// <summary>
		/// Starts reloading the active scene without activating it. The returned action decides
		/// when the switch happens.
		/// </summary>
		public static Action Do_ReloadSession()
		{
			isSceneReload = true;
			return SceneLoader.Do_LoadSceneWithActivator(SceneManager.GetActiveScene().buildIndex);
		}
	}
}

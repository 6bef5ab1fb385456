using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
	/// <summary>The start of the game: reads the settings, registers the scenes and runs the player loop until the game quits.</summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			PlayerSettings settings = PlayerSettings.Load(args);
			Start(settings);
			Console.WriteLine($"Stable Success: backend {settings.Backend}, data {settings.DataFolder}, scene {settings.Scene}, platform {settings.Platform}");
			Console.WriteLine("Type 'buttons' to list the buttons on screen, 'texts' to read it, 'press <number>' to click one, 'quit' to quit.");
			ConsoleInput.Do_StartReading();
			UnityHost.FrameSleepMilliseconds = (int)(UnityHost.FrameDeltaTime * 1000);   // a played game runs in real time
			while (!UnityHost.HasQuit)
			{
				UnityHost.RunFrames(1);
				ConsoleInput.Do_RunCommands();
			}
			return 0;
		}

		/// <summary>A fresh world with the settings' data folder and platform, the scenes registered and the first scene loading.</summary>
		public static void Start(PlayerSettings settings)
		{
			Directory.CreateDirectory(settings.DataFolder);
			UnityHost.Reset(settings.DataFolder, Path.Combine(AppContext.BaseDirectory, "StreamingAssets"));
			UnityHost.Platform = settings.Platform;
			UnityHost.Version = "1.0.0";
			UnityHost.Hosts["downloads.example"] = settings.Downloads ?? settings.Backend;
			Scenes.Register(settings);
			SceneManager.LoadScene(settings.Scene);
		}
	}
}

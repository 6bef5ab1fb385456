using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Backend;
using MiriNor;
using SELTAVEL;
using Tests.Support;
using UnityEngine;
using Xunit;
using ConsoleInput = Player.ConsoleInput;
using PlayerProgram = Player.Program;
using PlayerSettings = Player.PlayerSettings;

namespace Tests.Player
{
	/// <summary>The Player started as a player starts it: the menu, a device login approved on the sign-in stand-in, a new game from the
	/// template and the first day begun. Commands then go through the console as typed.</summary>
	internal static class PlayedGame
	{
		public static string Start(string backendUrl, string username = "lotte", string password = "paard123", string data = null)
		{
			data = LogIn(backendUrl, username, password, data);
			Type("press loadButton");
			Require(UnityHost.RunUntil(() => UnityEngine.Object.FindAnyObjectByType<GameManager>() != null, 2000), "the game scene");
			UnityHost.RunFrames(120);
			Type("press continueButton");
			// The input leaves DISABLED once the start-of-day screen has given way to play.
			Require(UnityHost.RunUntil(() => InputManager.Instance.Get_CurrentInputPhase() != InputManager.InputPhase.DISABLED, 1200), "the start of the day");
			return data;
		}

		/// <summary>A new run of the Player up to the save games window, logged in through the device flow (approved on the sign-in stand-in).</summary>
		public static string LogIn(string backendUrl, string username = "lotte", string password = "paard123", string data = null)
		{
			// A fresh temp folder gives a first start with no stored refresh token, unless a
			// caller passes a folder to reuse.
			data ??= Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));
			PlayerProgram.Start(new PlayerSettings { Backend = backendUrl, Data = data });
			NewProcess();
			Require(UnityHost.RunUntil(() => Shown<Window_Menu_Login_Choose>() != null, 20000), "the login window");
			UnityHost.RunFrames(60);
			Type("press defaultButton");
			Require(UnityHost.RunUntil(() => Shown<Window_Menu_Login_DeviceFlow>() != null, 20000), "the device login");
			Approve(backendUrl, username, password);
			Require(UnityHost.RunUntil(() => Shown<Window_MainMenu_SaveGames>() != null, 20000), "the save games");
			UnityHost.RunFrames(120);
			return data;
		}

		/// <summary>The game's static state as a new run of the program has it (the tests share one process): nobody logged in, the splash,
		/// logo and dev-access flags, the news cache and the localization state.</summary>
		public static void NewProcess()
		{
			// The tests share one process, so statics must be cleared by hand between starts.
			SessionManager.Do_LogOut();
			foreach ((Type type, string field) in new[] { (typeof(MainMenuManager), "hasPlayedSplashes"), (typeof(LogoScreen), "hasSeenLogos"), (typeof(Window_Dev_Access), "hasAccess"), (typeof(NewsManager), "newsNodes"), (typeof(NewsManager), "fetchTime") })
				type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			// NONE makes the next start load localization again, which the boot test expects in
			// the log.
			typeof(LocalizationManager).GetProperty(nameof(LocalizationManager.currentState)).SetValue(null, LocalizationManager.LocalizationState.NONE);
		}

		/// <summary>Approves the device code the console printed last, as a user does on the sign-in page.</summary>
		public static void Approve(string backendUrl, string username, string password, string action = "approve")
		{
			// Last takes the newest code, so a second device flow approves its own code, not an
			// earlier one.
			string code = UnityHost.Log.Select(l => l.message).Last(m => m.Length == 9 && m[4] == '-');
			using var http = new HttpClient();
			// The status is not checked, so wrong passwords and denies can be sent on purpose.
			http.PostAsync(backendUrl + "/realms/telrevia/device", new FormUrlEncodedContent(new Dictionary<string, string>
			{ ["user_code"] = code, ["username"] = username, ["password"] = password, ["action"] = action })).GetAwaiter().GetResult();
		}

		/// <summary>Drags the camera (and so the placer's point) onto a horse area, a few drags as a player corrects the aim, looking north.</summary>
		public static void DragCameraOnto(HorseArea area)
		{
			LookNorth();
			GridManager grid = Singleton<GridManager>.Instance;
			Transform camera = Singleton<CameraControls>.Instance.transform;
			Vector2 perCell = Vector2.one;
			// At most five drags. The loop ends early once the camera is inside the area's
			// collider bounds.
			for (int i = 0; i < 5 && !area.GetComponent<Collider>().bounds.Contains(camera.position); i++)
			{
				Vector3 miss = area.transform.position - camera.position, before = camera.position;
				Vector2Int cells = new Vector2Int(Mathf.RoundToInt(miss.x / perCell.x), Mathf.RoundToInt(miss.z / perCell.y)), at = grid.Get_WorldPositionToGridPosition(camera.position);
				// The drag runs from the target cell back to the camera's cell.
				Type($"drag {at.x + cells.x} {at.y + cells.y} {at.x} {at.y}");
				UnityHost.RunFrames(30);
				Vector3 moved = camera.position - before;
				// Learns world units per cell from the last drag. If 4 cells moved x by 8,
				// perCell.x becomes 2, and a 6-unit miss then asks for 3 cells. A zero cell count
				// or zero movement keeps the old estimate and avoids dividing by zero.
				perCell = new Vector2(cells.x != 0 && moved.x != 0 ? moved.x / cells.x : perCell.x, cells.y != 0 && moved.z != 0 ? moved.z / cells.y : perCell.y);
			}
		}

		/// <summary>Presses the speech's continue button until the player's answers show.</summary>
		public static void Answer(string response)
		{
			Require(UnityHost.RunUntil(() =>
			{
				if (ConsoleInput.Get_Button(response) != null) return true;
				// Pressing only every 20th frame avoids sending a click each frame while the
				// speech advances.
				if (Time.frameCount % 20 == 0 && ConsoleInput.Get_Button("continueButton") != null) Type("press continueButton");
				return false;
			}, 2000), "the answer " + response);
			Type("press " + response);
		}

		/// <summary>Presses the speech's continue button until the speech is done.</summary>
		public static void FinishSpeech()
		{
			// Gives the speech time to show its continue button; otherwise the null check could
			// pass at once.
			UnityHost.RunFrames(30);
			Require(UnityHost.RunUntil(() =>
			{
				if (ConsoleInput.Get_Button("continueButton") == null) return true;
				if (Time.frameCount % 20 == 0) Type("press continueButton");
				return false;
			}, 2000), "the end of the speech");
		}

		/// <summary>The character of that key, once it has walked in past the gate it came by (a tap at the gate is the gate's).</summary>
		public static bool PastTheGate(string key) => UnityEngine.Object.FindObjectsByType<CharacterModel>(FindObjectsSortMode.None).FirstOrDefault(m => m.Get_PrefabKey() == key) is CharacterModel model
			&& model.IsInteractable && Vector3.Distance(model.transform.position, UnityEngine.Object.FindAnyObjectByType<Env_Gate>().transform.position) > 4;

		/// <summary>Turns the camera (key r) until a tap on the character of that key meets him, not someone who waits in front of him.</summary>
		public static void TurnToSee(string key)
		{
			CharacterModel model = UnityEngine.Object.FindObjectsByType<CharacterModel>(FindObjectsSortMode.None).First(m => m.Get_PrefabKey() == key);
			// At most three turns. The loop also stops when the ray hits nothing.
			for (int turn = 0; turn < 3 && Physics.Raycast(Camera.main.ScreenPointToRay(UnityEngine.EventSystems.PointerHost.Get_ScreenPosition(model.gameObject)), out RaycastHit hit)
				&& hit.collider.GetComponentInParent<CharacterModel>() != model; turn++)
			{
				Type("key r");
				UnityHost.RunFrames(60);
			}
		}

		/// <summary>Turns the camera (key r) until it looks north again.</summary>
		public static void LookNorth()
		{
			// At most three presses of r.
			for (int turn = 0; turn < 3 && CameraControls.Instance.Get_CameraRotation() != 0; turn++)
			{
				Type("key r");
				UnityHost.RunFrames(60);
			}
		}

		/// <summary>Types a command as a player does it: a press, a text typed or a value set waits (two seconds at most) until the screen shows
		/// the control and lets the pointer reach it, as a window opening fades in.</summary>
		public static void Type(string line)
		{
			string[] words = line.Split(' ');
			// A numeric second word is not looked up as a control name.
			if (words[0] is "press" or "type" or "set" && words.Length > 1 && !int.TryParse(words[1], out _))
				UnityHost.RunUntil(() => ConsoleInput.Get_Control(words[1]) != null, (int)(2 / UnityHost.FrameDeltaTime));
			ConsoleInput.Do_Run(line);
		}

		/// <summary>What the console prints for a typed command.</summary>
		public static string Printed(string line)
		{
			TextWriter console = Console.Out;
			var printed = new StringWriter();
			Console.SetOut(printed);
			// Console.Out is restored even if the command throws.
			try { Type(line); }
			finally { Console.SetOut(console); }
			return printed.ToString();
		}

		public static T Shown<T>() where T : UnityEngine.Behaviour => UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None).LastOrDefault(c => c.isActiveAndEnabled);

		static void Require(bool done, string what)
		{
			// The last 30 log lines are attached to show where the Player stopped.
			if (!done) throw new InvalidOperationException("The Player did not reach " + what + ":\n" + string.Join("\n", UnityHost.Log.TakeLast(30).Select(l => l.type + " " + l.message)));
		}
	}

	/// <summary>A test class that plays the Player on the backend stand-in: a fresh world before and after each test.</summary>
	public abstract class PlayedGameTests : IClassFixture<BackendFixture>, IDisposable
	{
		/// <summary>The seed's student: her user node's app id.</summary>
		protected const string lotte = "6f1c2a4e-1b7d-4c1e-9a3b-0a1e5c7d9b01";
		/// <summary>
		/// One BackendFixture serves every test of a class, so its store and realm keep changes
		/// between tests.
		/// </summary>
		protected readonly BackendFixture backend;

		protected PlayedGameTests(BackendFixture backend)
		{
			this.backend = backend;
			// Reset before each test and again in Dispose, so no test sees another's frames, log
			// or quit state.
			UnityHost.Reset();
		}

		public virtual void Dispose() => UnityHost.Reset();

		/// <summary>Removes lotte's online save: her next start is a new game.</summary>
		protected void RemoveTheSave()
		{
			DataCraftStore store = DataCraftServer.StoreOf(backend.Url);
			// Keys are matched case-insensitively. A missing user node leaves the store unchanged.
			lock (store) store.Find("User", lotte)?.Fields.RemoveAll(f => string.Equals(f.Key, "Save", StringComparison.OrdinalIgnoreCase));
		}
	}
}

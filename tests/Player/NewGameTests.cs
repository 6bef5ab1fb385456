/*
 * Plays one whole first session of the Player on a new data folder: the menu, a device login
 * approved over HTTP, a new game from the template, day 1 run to its end, and day 2. After the
 * scene reloads, the test reads the online save back from the backend's data store and checks it
 * against what the Player shows. Its own Shown and Press helpers act at once, with no wait for the
 * control to appear, so every press comes after an explicit wait for its window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Backend;
using MiriNor;
using SELTAVEL;
using Tests.Support;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using ConsoleInput = Player.ConsoleInput;
using PlayerProgram = Player.Program;
using PlayerSettings = Player.PlayerSettings;

namespace Tests.Player
{
	/// <summary>The Player's whole path: menu, device login, a new game from the template, the first day to 20:00, the online save and day 2.</summary>
	public class NewGameTests : PlayedGameTests
	{
		/// <summary>
		/// The base constructor has reset UnityHost by now, and NewProcess then clears the game's
		/// statics left by earlier tests in the same process.
		/// </summary>
		public NewGameTests(BackendFixture backend) : base(backend)
		{
			PlayedGame.NewProcess();
		}

		/// <summary>
		/// This gives the first active and enabled match, where PlayedGame.Shown gives the last.
		/// </summary>
		static T Shown<T>() where T : UnityEngine.Behaviour => Object.FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault(c => c.isActiveAndEnabled);

		/// <summary>
		/// The button is pressed at once: unlike PlayedGame.Type, there is no wait for it to
		/// appear.
		/// </summary>
		static void Press(string buttonName) => ConsoleInput.Do_Press(ConsoleInput.Get_Button(buttonName));

		[Fact]
		public void NewGame_FirstDayEnds_SavedOnlineAndDayTwoStarts()
		{
			PlayerProgram.Start(new PlayerSettings { Backend = backend.Url, Data = Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N")) });

			Assert.True(UnityHost.RunUntil(() => Shown<Window_Menu_Login_Choose>() != null, 20000));
			UnityHost.RunFrames(60);
			Press("defaultButton");
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Menu_Login_DeviceFlow>() != null, 20000));
			// The device code is taken from the log as the last message of nine characters with a
			// dash at index 4.
			string code = UnityHost.Log.Select(l => l.message).Last(m => m.Length == 9 && m[4] == '-');
			// EnsureSuccessStatusCode throws on a status outside 2xx, so a refused approval fails
			// the test here.
			using (var http = new HttpClient())
				http.PostAsync(backend.Url + "/realms/telrevia/device", new FormUrlEncodedContent(new Dictionary<string, string>
				{ ["user_code"] = code, ["username"] = "lotte", ["password"] = "paard123", ["action"] = "approve" })).GetAwaiter().GetResult().EnsureSuccessStatusCode();

			Assert.True(UnityHost.RunUntil(() => Shown<Window_MainMenu_SaveGames>() != null, 20000));
			// A started group is needed for the load button to be offered.
			Assert.Contains(SessionManager.groups, g => g.Started);
			UnityHost.RunFrames(120);
			Press("loadButton");                                                        // the new slot

			Assert.True(UnityHost.RunUntil(() => Object.FindAnyObjectByType<GameManager>() != null, 2000));
			UnityHost.RunFrames(120);
			// The new game holds just these five buildings from the template, listed in this
			// order.
			Assert.Equal(new[] { "house", "shed_0", "board", "mailbox", "stable_small_0" }, Singleton<BuildingManager>.Instance.Get_Instances().Select(b => b.TypeID));
			Assert.True(Singleton<QuestManager>.Instance.Get_IsQuestTriggerable(Quest.tutorialStartQuestID));
			Press("continueButton");                                                    // start of day 1
			Assert.True(UnityHost.RunUntil(() => Object.FindObjectsByType<CharacterModel>(FindObjectsSortMode.None).Any(m => m.Get_PrefabKey() == "boss"), 600));   // the quest giver comes
			UnityHost.FrameDeltaTime = 0.1f;
			GameManager dayOne = Object.FindAnyObjectByType<GameManager>();
			// Each frame is a tenth of a second, so the day ends within the wait, and the scene
			// reload destroys the day's GameManager.
			Assert.True(UnityHost.RunUntil(() => dayOne == null, 20000));              // the scene reloads
			UnityHost.RunFrames(120);
			Assert.NotNull(Shown<EndOfDayScreen>());                                    // the start of day screen

			Assert.Equal(1, Singleton<TimeManager>.Instance.CurrentDay);                // day 2 (days count from 0)
			DataCraftStore store = DataCraftServer.StoreOf(backend.Url);
			string save;
			lock (store)
			{
				// Single requires exactly one Save field on the user node; its value names the
				// stored file.
				string value = store.Find("User", lotte).FieldsOf("Save").Single().Value;
				// The file's bytes are UTF-8 JSON, which JsonUtility reads back into a SaveFile
				// below.
				save = Encoding.UTF8.GetString(store.DataOf(store.FileOf(value)));
			}
			SaveFile online = JsonUtility.FromJson<SaveFile>(save);
			Assert.True(online.Get_FirstSaveData("timemanager", out SaveFileData time));
			// The saved day matches CurrentDay above, and the five building entries match the five
			// instances placed at the start.
			Assert.Equal("1", time.Get_Value("day", ""));
			Assert.Equal(5, online.Get_AllSaveData("building").Count());
		}
	}
}

/*
 * Plays the game through text commands sent with Type (press, type, set, hold, touch, send, scene)
 * and checks the tools around it against the backend fixture. These tools are the bug reporter and
 * its upload, the bug report viewer, the observer view driven by a teacher's token, the editor's
 * simulation and prototype scenes, the blueprint screenshotter, the cheat menu, and music and
 * volume. Tests start a game with Start or LogIn, or launch a separate Player run on a fixed scene
 * with Open. Time moves through UnityHost.RunFrames and RunUntil; FrameDeltaTime is raised to 0.1
 * s while a whole day must play out and is set back to 1/60 s afterwards. Uploaded reports are
 * read straight from the DataCraft store while it is locked.
 */
using System;
using System.Linq;
using System.Text;
using Backend;
using MiriNor;
using SELTAVEL;
using Tests.Support;
using UnityEngine;
using Xunit;
using static Tests.Player.PlayedGame;
using AudioManager = SELTAVEL.AudioManager;

namespace Tests.Player
{
	/// <summary>The tools around a played game: the bug reporter and viewer, the cheats, music and volume.</summary>
	public class ToolsTests : PlayedGameTests
	{
		public ToolsTests(BackendFixture backend) : base(backend) { }

		/// <summary>
		/// Opens the options, then the bug report window, types the report, runs any extra commands
		/// and submits, with 30 frames after each step; the thanks popup must appear within 600
		/// frames.
		/// </summary>
		static void ReportABug(string report = "Het hek gaat niet open", params string[] choices)
		{
			// Extra choices run between typing and submitting; the second bug test uses this to
			// switch the save toggle off.
			foreach (string command in new[] { "press optionsButton", "press bugReportButton", "type inputField " + report }.Concat(choices).Append("press submitButton"))
			{
				Type(command);
				UnityHost.RunFrames(30);
			}
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Popup>() != null, 600));   // the thanks
		}

		[Fact]
		public void BugReporter_FromTheOptions_UploadsTheReportWithTheSave()
		{
			Start(backend.Url);

			ReportABug();

			// The store object itself serves as the lock, held while the nodes and the attached
			// file are read.
			DataCraftStore store = DataCraftServer.StoreOf(backend.Url);
			lock (store)
			{
				// The last BugReport node is the one just sent; its Save field names a file whose
				// bytes are UTF-8 JSON for a SaveFile holding 5 buildings.
				DcNode report = store.Nodes.Last(n => n.NodeDefinitionName == "BugReport");
				Assert.Equal("Het hek gaat niet open", report.FieldsOf("Report").Single().Value);
				SaveFile save = JsonUtility.FromJson<SaveFile>(Encoding.UTF8.GetString(store.DataOf(store.FileOf(report.FieldsOf("Save").Single().Value))));
				Assert.Equal(5, save.Get_AllSaveData("building").Count());
			}

			// Dismisses the thanks popup before the second report.
			Type("press okayButton");
			ReportABug("Zonder save", "press button");                          // the include-save toggle switched off: no save goes with it
			lock (store)
			{
				DcNode report = store.Nodes.Last(n => n.NodeDefinitionName == "BugReport");
				// The second report carries only its text, with no Save field at all.
				Assert.Equal(("Zonder save", 0), (report.FieldsOf("Report").Single().Value, report.FieldsOf("Save").Count()));
			}
		}
	

		[Fact]
		public void BugReportViewer_ListsTheReports_AndRunsTheReportedSave()
		{
			Start(backend.Url);
			ReportABug();

			LogIn(backend.Url, "beheer", "zadel");                                 // the GlobalAdmin, a new run
			// Scene 3 opens the viewer's listing of reports.
			Type("scene 3");
			Assert.True(UnityHost.RunUntil(() => Shown<Window_BugReportViewer_Listing>() != null, 600));
			// Opening the save closes the viewer and loads the reported game, whose 5 buildings
			// appear in this order.
			Type("press openSaveFileButton");
			Assert.True(UnityHost.RunUntil(() => Shown<Window_BugReportViewer>() == null && Singleton<BuildingManager>.Instance.Get_Instances().Count() == 5, 600));
			Assert.Equal(new[] { "house", "shed_0", "board", "mailbox", "stable_small_0" }, Singleton<BuildingManager>.Instance.Get_Instances().Select(b => b.TypeID));
		}

		/// <summary>
		/// Gets an access token by a direct password grant to the backend's token endpoint,
		/// blocking on each HTTP call; Observe passes the token on as the host page would.
		/// </summary>
		static string TeacherToken(string backendUrl)
		{
			using var http = new System.Net.Http.HttpClient();
			var form = new System.Net.Http.FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>
			{ ["grant_type"] = "password", ["client_id"] = "stable-success", ["scope"] = "openid", ["username"] = "docent", ["password"] = "hoefijzer" });
			string json = http.PostAsync(backendUrl + "/realms/telrevia/protocol/openid-connect/token", form).GetAwaiter().GetResult().Content.ReadAsStringAsync().GetAwaiter().GetResult();
			return Newtonsoft.Json.Linq.JObject.Parse(json)["access_token"].ToString();
		}

		/// <summary>The observer view as its web page drives it: the scene, the teacher's token, then the student to view.</summary>
		static void Observe(string token, string student = "[\"User\",\"6f1c2a4e-1b7d-4c1e-9a3b-0a1e5c7d9b01\"]")
		{
			// Only log lines written after this point count, so a well-known message left by an
			// earlier Observe cannot end the wait.
			int from = UnityHost.Log.Count;
			Type("scene 4");
			Assert.True(UnityHost.RunUntil(() => UnityHost.Log.Skip(from).Any(l => l.message == "succesfully retrieved wellknown info"), 600));
			// The token goes to the loginHandler object as the page's script would send it, and 60
			// frames pass before a student is chosen; a null student skips the selection.
			Type("send loginHandler OnNewJavascriptTokenReceived " + token);
			UnityHost.RunFrames(60);
			if (student != null) Type("send ObserverManager OnSelectedNode " + student);
		}

		[Fact]
		public void Observer_TheTeacherSeesTheStudentsLatestSave_NoSaveShowsANewGame_ABadTokenFails()
		{
			Start(backend.Url);                                                    // lotte has logged in, not saved yet
			Observe(TeacherToken(backend.Url));
			// With no save yet, the observer loads statically and shows day 0.
			Assert.True(UnityHost.RunUntil(() => ObserverManager.ObserverInstance.CurrentLoadType == GameManagerBase.LoadType.Static, 600));
			Assert.Equal(0, Singleton<TimeManager>.Instance.CurrentDay);          // the new-game template

			Start(backend.Url);                                                    // her first day, saved online at 20:00
			// Faster frames let the first day run to its end: the day's GameManager is destroyed
			// and the upload is logged; the rate goes back to 60 fps afterwards.
			UnityHost.FrameDeltaTime = 0.1f;
			GameManager dayOne = UnityEngine.Object.FindAnyObjectByType<GameManager>();
			Assert.True(UnityHost.RunUntil(() => dayOne == null && UnityHost.Log.Any(l => l.message == "SaveFile uploaded"), 20000));
			UnityHost.FrameDeltaTime = 1f / 60f;
			Observe(TeacherToken(backend.Url));
			Assert.True(UnityHost.RunUntil(() => ObserverManager.ObserverInstance.CurrentLoadType == GameManagerBase.LoadType.Static, 600));
			Assert.Equal(1, Singleton<TimeManager>.Instance.CurrentDay);
			Assert.Equal(5, Singleton<BuildingManager>.Instance.Get_Instances().Count());

			// A bad token and no student: the last error in the log reads NetworkError.
			Observe("not-a-token", null);
			Assert.Equal("NetworkError", UnityHost.Log.Last(l => l.type == LogType.Error).message);
		}

		/// <summary>A new run of the Player opened on a scene of its own (the editor's scenes), as `--scene` does.</summary>
		static void Open(string backendUrl, int scene)
		{
			// Each run gets its own temporary data folder, named by a new GUID.
			global::Player.Program.Start(new global::Player.PlayerSettings { Backend = backendUrl, Data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N")), Scene = scene });
			NewProcess();
		}

		/// <summary>The start-of-day screen's continue, then the day running to its end and the scene's reload.</summary>
		static void PlayADay<T>() where T : GameManagerBase
		{
			// Waits up to 1200 frames for the scene's manager to load as Simulated, then 120 more
			// frames before pressing continue on the start screen.
			Assert.True(UnityHost.RunUntil(() => UnityEngine.Object.FindAnyObjectByType<T>()?.CurrentLoadType == GameManagerBase.LoadType.Simulated, 1200));
			UnityHost.RunFrames(120);
			Type("press continueButton");
			// The manager is captured so the wait below ends once it is destroyed, when the day
			// ends.
			T today = UnityEngine.Object.FindAnyObjectByType<T>();
			UnityHost.FrameDeltaTime = 0.1f;
			Assert.True(UnityHost.RunUntil(() => today == null, 20000));
			UnityHost.FrameDeltaTime = 1f / 60f;
		}

		[Fact]
		public void Simulation_TheEditorsSaveRunsDayAfterDay_ThePrototypesInItsSaveFile()
		{
			Open(backend.Url, 2);
			PlayADay<GameManager_GameSimulation>();
			PlayADay<GameManager_GameSimulation>();
			// After two played days, the next load must again reach Simulated before its state is
			// read.
			Assert.True(UnityHost.RunUntil(() => UnityEngine.Object.FindAnyObjectByType<GameManager_GameSimulation>()?.CurrentLoadType == GameManagerBase.LoadType.Simulated, 1200));
			Assert.Equal(2, Singleton<TimeManager>.Instance.CurrentDay);          // read back from the autosaved asset
			Assert.Equal(5, Singleton<BuildingManager>.Instance.Get_Instances().Count());

			// Scene 6 runs the prototype manager; after one day its save file exists.
			Open(backend.Url, 6);
			PlayADay<GameManagerPrototype>();
			Assert.True(UnityHost.RunUntil(() => UnityEngine.Object.FindAnyObjectByType<GameManagerPrototype>()?.CurrentLoadType == GameManagerBase.LoadType.Simulated, 1200));
			Assert.Equal(1, Singleton<TimeManager>.Instance.CurrentDay);          // read back from prototypesave.MH
			Assert.True(SaveManager.Get_HasSaveFile("prototypesave"));
		}

		[Fact]
		public void EditorTools_TheSimulationSavesToItsEditorSaveFileAndLoadsItBack_TheScreenshotterWritesBlueprints()
		{
			Open(backend.Url, 2);
			// Reused for both loads of scene 2.
			Func<bool> loaded = () => UnityEngine.Object.FindAnyObjectByType<GameManager_GameSimulation>()?.CurrentLoadType == GameManagerBase.LoadType.Simulated;
			Assert.True(UnityHost.RunUntil(loaded, 1200));
			int money = Singleton<FinanceManager>.Instance.Money;
			// do_AddMoney adds 100000 and do_EditorSave stores the result; reloading scene 2 must
			// bring the raised amount back.
			Type("send GameManager_GameSimulation do_AddMoney");                   // the inspector's buttons
			Type("send GameManager_GameSimulation do_EditorSave");
			Type("scene 2");
			// Two frames let the old scene go, so the wait does not match the manager that is
			// being replaced.
			UnityHost.RunFrames(2);
			Assert.True(UnityHost.RunUntil(loaded, 1200));
			Assert.Equal(money + 100000, Singleton<FinanceManager>.Instance.Money);

			Type("scene 5");
			UnityHost.RunFrames(30);
			// Two snaps write blueprints for the first two buildings in the database, named by
			// type id; the names are compared in sorted order.
			Type("send BlueprintScreenshotter do_Snap");
			Type("send BlueprintScreenshotter do_Snap");
			string[] blueprints = System.IO.Directory.GetFiles(Application.persistentDataPath, "blueprint_*.png").Select(System.IO.Path.GetFileName).Order().ToArray();
			Assert.Equal(BuildingDatabase.Get_AllEntries().Take(2).Select(b => "blueprint_" + b.typeID + ".png").Order(), blueprints);
			// LoadImage sets the texture's size from the file, so the initial 2×2 does not matter;
			// the first blueprint must be 256 wide.
			var png = new Texture2D(2, 2);
			Assert.True(png.LoadImage(System.IO.File.ReadAllBytes(System.IO.Path.Combine(Application.persistentDataPath, blueprints[0]))));
			Assert.Equal(256, png.width);
		}

		/// <summary>
		/// Each press gets 10 frames to take effect.
		/// </summary>
		static void Press(string button)
		{
			Type("press " + button);
			UnityHost.RunFrames(10);
		}

		[Fact]
		public void Cheats_FromTheCheatTreeAndKeypad_GiveMoneyTalentAndFinishTheTutorial()
		{
			Start(backend.Url);
			// Holding the cheat tree opens the dev access keypad; the digits below, pressed as
			// keys and followed by enter, open the cheat window.
			Type("hold cheatTree 2");
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Dev_Access>() != null, 300));
			foreach (string key in "201180".Select(digit => "key_" + digit).Append("enterKey"))
				Press(key);
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Dev_Cheats>() != null, 300));
			// Starting values, so each cheat is checked by its increase: 10000 money, one talent
			// point.
			int money = Singleton<FinanceManager>.Instance.Money, talent = Singleton<UnlockManager>.Instance.UnclaimedTalentPoints;

			Press("giveMoneyButton");
			Assert.Equal(money + 10000, Singleton<FinanceManager>.Instance.Money);
			Press("giveTalentPointButton");
			Assert.Equal(talent + 1, Singleton<UnlockManager>.Instance.UnclaimedTalentPoints);
			Press("finishTutorialButton");
			Assert.True(Singleton<QuestManager>.Instance.Get_IsTutorialFinished());
		}

		[Fact]
		public void Music_TheRadioChangesTracks_VolumeAndMuteSetTheMasterVolume()
		{
			Start(backend.Url);
			AudioSource music = Singleton<MusicManager>.Instance.GetComponentInChildren<AudioSource>();
			string[] tracks = { "country", "pop", "classic" };
			Assert.True(UnityHost.RunUntil(() => music.isPlaying, 60));                           // the day fades the radio in
			// Index of the current track; touching the radio moves to the next one, and after the
			// last one the music stops.
			int track = Array.IndexOf(tracks, music.clip.name);
			Type("touch radio");
			// For example, from pop (index 1) it must switch to classic; from classic (index 2), 2
			// + 1 equals the 3 tracks, so it must stop.
			Assert.True(UnityHost.RunUntil(() => track + 1 == tracks.Length ? !music.isPlaying : music.clip.name == tracks[track + 1], 60));

			foreach (string command in new[] { "press optionsButton", "set volumeSlider 0.4" })
			{
				Type(command);
				UnityHost.RunFrames(30);
			}
			// The master volume and the music source both follow the slider, to 2 decimals.
			Assert.Equal(0.4f, AudioManager.Get_Volume(AudioManager.Channel.Master), 2);
			Assert.Equal(0.4f, music.volume, 2);
			// Mute sets the master volume to 0; pressing it again restores 1, not the 0.4 set
			// before.
			Press("muteButton");
			Assert.Equal(0f, AudioManager.Get_Volume(AudioManager.Channel.Master));
			Assert.Equal(0f, music.volume);
			Press("muteButton");
			Assert.Equal(1f, AudioManager.Get_Volume(AudioManager.Channel.Master));
		}
	}
}

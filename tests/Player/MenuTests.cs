/*
 * Drives the Player through its menu scene, one test per job, each on a new data folder or on one
 * kept to model the next start of the program. Each test resets the game's static state with
 * NewProcess, starts the program against the backend fixture's URL, and then steps frames with
 * UnityHost.RunUntil or RunFrames, pressing controls through the console as a player would.
 * Sign-in and stored data are set up or checked straight in the realm and the store the fixture
 * serves, always under a lock on that object. Waits are counted in frames, so their length in game
 * time follows FrameDeltaTime.
 */
using System;
using System.IO;
using System.Linq;
using MiriNor;
using SELTAVEL;
using Backend;
using Tests.Support;
using UnityEngine;
using Xunit;
using static Tests.Player.PlayedGame;
using ConsoleInput = Player.ConsoleInput;
using PlayerProgram = Player.Program;
using PlayerSettings = Player.PlayerSettings;

namespace Tests.Player
{
	/// <summary>The menu scene's jobs as a player does them from the Player: boot, login, session, save slots, log out, news, options,
	/// the camera tour and the developer keypad.</summary>
	public class MenuTests : PlayedGameTests
	{
		public MenuTests(BackendFixture backend) : base(backend)
		{
			// The realm is found by the fixture's URL, so this setting holds for every test of the
			// class that shares the fixture.
			SignInServer.RealmOf(backend.Url).Settings.DevicePollInterval = 1;                             // the realm polled every second: shorter tests
		}

		/// <summary>The next start of the Player with the same data folder: logged in with the stored refresh token, up to the save games.</summary>
		void Restart(string data)
		{
			// Statics are reset before Start, because the tests share one process and a login or
			// splash flag left over would skip steps of the boot.
			NewProcess();
			PlayerProgram.Start(new PlayerSettings { Backend = backend.Url, Data = data });
			// RunUntil gives false once 2000 frames pass without the window, which fails the
			// assert rather than hanging.
			Assert.True(UnityHost.RunUntil(() => Shown<Window_MainMenu_SaveGames>() != null, 2000));
			UnityHost.RunFrames(120);
		}

		/// <summary>
		/// A new GUID in "N" form (32 hex digits, no dashes) gives each call an unused folder, so
		/// no stored refresh token exists and the login must be done again.
		/// </summary>
		static string NewData() => Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));

		/// <summary>
		/// Inactive objects are included because the splashes start hidden; it gives null when no
		/// object has that name.
		/// </summary>
		static T Named<T>(string name) where T : Component => UnityEngine.Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None).FirstOrDefault(c => c.name == name);

		[Fact]
		public void Boot_LogoSplashPlays_LocalizationLoads_VersionGateOpensTheLogin()
		{
			NewProcess();
			int logged = UnityHost.Log.Count;
			PlayerProgram.Start(new PlayerSettings { Backend = backend.Url, Data = NewData() });
			// One frame lets the scene create its objects, so the lookups below find them.
			UnityHost.RunFrames(1);
			Splash logo = Named<Splash>("LogoSplash");
			SplashPlayer splashes = Named<SplashPlayer>("SplashPlayer");

			Assert.True(UnityHost.RunUntil(() => logo.gameObject.activeSelf, 600));                  // the logo splash plays
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Menu_Login_Choose>() != null, 2000));  // then the version gate lets the login start

			Assert.False(logo.gameObject.activeSelf);
			// Unity's == counts a destroyed object as null, which Assert.Null would not, since it
			// checks the plain reference.
			Assert.True(splashes == null);                                                              // the splashes are done with
			Assert.False(Named<Splash>("StakeholderSplash").gameObject.activeSelf);                     // its image can't be had offline
			string[] log = UnityHost.Log.Skip(logged).Select(l => l.message).ToArray();
			// The filter keeps only the index and localization messages, in the order they were
			// logged, so this checks both indexes are reported missing before localization loads.
			Assert.Equal(new[] { "Online index is null", "Saved index is null", "Loading localization from streaming assets", "LocalizationManager: Loaded" },
				log.Where(m => m.EndsWith("index is null") || m.StartsWith("Loading localization") || m.StartsWith("LocalizationManager")));
			Assert.Equal("Nieuw spel", LocalizationManager.Get_Text("Localization_Menu", "[MENU_SAVE_NEW]"));
		}

		[Fact]
		public void VersionGate_OlderVersionThanTheDownloadHostsLatest_ShowsTheUpdateNoticeAndNoLogin()
		{
			NewProcess();
			PlayerProgram.Start(new PlayerSettings { Backend = backend.Url, Data = NewData() });
			// The version is set after Start but before the test runs any frame, so the gate sees
			// 0.9.0 when it checks.
			UnityHost.Version = "0.9.0";                                                              // the download host's latest is 1.0.0
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Popup>() != null, 2000));

			Assert.Contains(Shown<Window_Popup>().GetComponentsInChildren<TMPro.TextMeshProUGUI>(true), t => t.text.StartsWith("Versie 1.0.0 is uit"));
			// Another 120 frames give the login a chance to appear, so its absence shows that the
			// notice blocks it.
			UnityHost.RunFrames(120);
			Assert.Null(Shown<Window_Menu_Login_Choose>());
		}

		[Fact]
		public void Login_WrongPasswordThenDenied_ReturnsToChooseWithItsError_RetryLogsIn()
		{
			NewProcess();
			PlayerProgram.Start(new PlayerSettings { Backend = backend.Url, Data = NewData() });
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Menu_Login_Choose>() != null, 2000));
			UnityHost.RunFrames(60);

			Type("press defaultButton");                                                               // the preferred flow: device code
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Menu_Login_DeviceFlow>() != null, 2000));
			// Approve posts for the device code logged last, so both calls target the code this
			// window printed.
			Approve(backend.Url, "lotte", "wrong");                                                     // refused on the sign-in page: the code stays open
			Approve(backend.Url, "lotte", "paard123", "deny");
			// The wait allows 20000 frames because the Player only learns the outcome when it next
			// polls the realm.
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Menu_Login_DeviceFlow>() == null, 20000));
			UnityHost.RunFrames(60);
			Window_Menu_Login_Choose choose = Shown<Window_Menu_Login_Choose>();
			// A denial counts as the other error, not the network one, so only that message is
			// shown.
			Assert.True(choose.transform.Find("otherErrorMessage").gameObject.activeSelf);
			Assert.False(choose.transform.Find("networkErrorMessage").gameObject.activeSelf);

			Type("press backupButton");                                                                // the device flow again
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Menu_Login_DeviceFlow>() != null, 2000));
			Approve(backend.Url, "lotte", "paard123");
			Assert.True(UnityHost.RunUntil(() => Shown<Window_MainMenu_SaveGames>() != null, 20000));
			// The user name is read from the login info, which shows that the retry logged in as
			// this user.
			Assert.Equal("lotte", Singleton<LoginStarter>.Instance.loginInfo.UserInfo.Username);
		}

		[Fact]
		public void SilentLogin_NextStartUsesTheStoredRefreshToken_RevokedFallsBackToChoose()
		{
			string data = LogIn(backend.Url);

			NewProcess();                                                                               // the next start, same data folder
			PlayerProgram.Start(new PlayerSettings { Backend = backend.Url, Data = data });
			bool asked = false;
			// asked is set once either login window is seen and stays set; the wait ends on that
			// or on the save games, so the false below proves the silent login never asked.
			Assert.True(UnityHost.RunUntil(() => (asked |= Shown<Window_Menu_Login_Choose>() != null || Shown<Window_Menu_Login_DeviceFlow>() != null) || Shown<Window_MainMenu_SaveGames>() != null, 2000));
			Assert.False(asked);
			Assert.Equal("lotte", Singleton<LoginStarter>.Instance.loginInfo.UserInfo.Username);

			SignInRealm realm = SignInServer.RealmOf(backend.Url);
			// With the stored refresh tokens gone, the next start's silent refresh is refused and
			// the Player has to ask again.
			lock (realm) realm.RefreshTokens.Clear();                                                   // the sign-in server ends the sessions
			NewProcess();
			PlayerProgram.Start(new PlayerSettings { Backend = backend.Url, Data = data });
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Menu_Login_Choose>() != null, 2000));
			Assert.False(Singleton<LoginStarter>.Instance.isLoggedIn);
		}

		[Fact]
		public void Session_GroupAndUserNodeFetched_ShownOnTheSaveGames()
		{
			LogIn(backend.Url);

			Assert.Equal("Klas 1A", SessionManager.mainGroup.Name);
			Assert.True(SessionManager.mainGroup.Started);
			Assert.Equal(lotte, SessionManager.user.AppIdentifier);
			Window_MainMenu_SaveGames window = Shown<Window_MainMenu_SaveGames>();
			Assert.Equal("Klas 1A", window.transform.Find("groupNameText").GetComponent<TMPro.TextMeshProUGUI>().text);
			Assert.Equal("Manege College", window.transform.Find("organisationNameText").GetComponent<TMPro.TextMeshProUGUI>().text);
			// The hint stays hidden because the group has started, and the load button below is
			// offered for the same reason.
			Assert.False(window.transform.Find("cantStartYet").gameObject.activeSelf);
			Assert.NotNull(ConsoleInput.Get_Button("loadButton"));
		}

		[Fact]
		public void SaveSlots_NewGame_PlayedSlotContinues_DeleteEmptiesIt()
		{
			string data = Start(backend.Url);                                                           // a new game from the new slot, day 1 begun
			// A tenth of a second per frame lets the 20000-frame wait below cover up to 2000
			// seconds of game time, enough to reach the end of the day.
			UnityHost.FrameDeltaTime = 0.1f;
			GameManager dayOne = UnityEngine.Object.FindAnyObjectByType<GameManager>();
			// The day's GameManager is destroyed when the scene reloads after the online save;
			// Unity's == then treats it as null.
			Assert.True(UnityHost.RunUntil(() => dayOne == null, 20000));                              // 20:00: saved online
			UnityHost.RunFrames(120);
			// The frame time is set back so the later waits, counted in frames, keep their usual
			// length.
			UnityHost.FrameDeltaTime = 1f / 60f;

			Restart(data);                                                                              // the next start: the slot shows as played
			SaveFileListing listing = UnityEngine.Object.FindAnyObjectByType<SaveFileListing>();
			Assert.True(listing.transform.Find("notEmptyObject").gameObject.activeSelf);
			Assert.False(listing.transform.Find("isEmptyObject").gameObject.activeSelf);
			Assert.NotNull(ConsoleInput.Get_Button("deleteButton"));
			// The text shows day 02 while CurrentDay below is 1: the slot counts days from one,
			// the TimeManager from zero.
			Assert.Equal("02 Lente jaar 1", listing.transform.Find("saveText").GetComponent<TMPro.TextMeshProUGUI>().text);   // its level and day
			Assert.Equal("1", listing.transform.Find("levelText").GetComponent<TMPro.TextMeshProUGUI>().text);
			Type("press loadButton");                                                                   // continue
			Assert.True(UnityHost.RunUntil(() => UnityEngine.Object.FindAnyObjectByType<GameManager>() != null, 2000));
			UnityHost.RunFrames(120);
			Assert.Equal(1, Singleton<TimeManager>.Instance.CurrentDay);

			Restart(data);
			listing = UnityEngine.Object.FindAnyObjectByType<SaveFileListing>();
			// The listing is looked up again, since Restart loaded a new scene and the old
			// reference points to a destroyed object.
			Type("press deleteButton");
			UnityHost.RunFrames(60);
			Type("press yesButton");                                                                    // the confirm popup
			Assert.True(UnityHost.RunUntil(() => listing.transform.Find("isEmptyObject").gameObject.activeSelf, 600));
			Assert.Null(ConsoleInput.Get_Button("deleteButton"));
			Assert.Null(SessionManager.Get_PlayerSaveFile());
			DataCraftStore store = DataCraftServer.StoreOf(backend.Url);
			// The online side is checked in a loop because the removal can land after the slot
			// shows as empty; every Save field has to be empty or name a file that no longer
			// exists.
			Assert.True(UnityHost.RunUntil(() => { lock (store) return store.Find("User", lotte).FieldsOf("Save").All(f => string.IsNullOrEmpty(f.Value) || store.FileOf(f.Value) == null); }, 600));
		}

		[Fact]
		public void LogOut_BackToChoose_NextLoginAnotherUserWithoutAGroupCantStart()
		{
			LogIn(backend.Url);

			Type("press logoutButton");
			Assert.True(UnityHost.RunUntil(() => Shown<Window_MainMenu_SaveGames>() == null && Shown<Window_Menu_Login_Choose>() != null, 2000));   // the menu again
			// Logging out clears the user and the group list, so the next login starts from
			// nothing.
			Assert.Null(SessionManager.user);
			Assert.Empty(SessionManager.groups);
			UnityHost.RunFrames(60);
			Type("press defaultButton");
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Menu_Login_DeviceFlow>() != null, 2000));
			Approve(backend.Url, "beheer", "zadel");                                                    // a user in no group
			Assert.True(UnityHost.RunUntil(() => Shown<Window_MainMenu_SaveGames>() != null, 20000));
			UnityHost.RunFrames(60);

			Assert.Equal("9d0a1b2c-3e4f-4a5b-9c6d-7e8f9a0b1c03", SessionManager.user.AppIdentifier);
			Assert.Empty(SessionManager.groups);
			// With no group the hint is shown and no load button is offered, so no game can be
			// started.
			Assert.True(Shown<Window_MainMenu_SaveGames>().transform.Find("cantStartYet").gameObject.activeSelf);   // can't start yet
			Assert.Null(ConsoleInput.Get_Button("loadButton"));
		}

		[Fact]
		public void News_FilteredByPlatformAndVersion_AFailedFetchDoesNotHoldBackLaterOnes()
		{
			DataCraftStore store = DataCraftServer.StoreOf(backend.Url);
			lock (store)                                                                                // published by the editors
				foreach ((string id, string title, string mac, string windows, string minimum) in new[] { ("news-mac", "Alleen voor Mac", "true", "false", ""),
					("news-windows", "Alleen voor Windows", "false", "true", ""), ("news-v9", "Voor versie 9", "true", "true", "9.0.0") })
				{
					// Existing nodes are reused and their fields cleared, so a test run again on
					// the same store gets exactly these fields.
					DcNode node = store.Find("News", id) ?? store.Create("News", id, "global", null);
					node.Fields.Clear();
					foreach ((string key, string value) in new[] { ("IsPublished", "true"), ("Title", title), ("ShowForMac", mac), ("ShowForWindows", windows),
						("MinimumGameVersion", minimum), ("Date", "2026-10-01T08:00:00Z"), ("Text", "Nieuws"), ("Type", "1") })
						node.Fields.Add(new DcField { Key = key, Value = value, ValueType = "String" });
				}
			// Of the three items, only the Windows one suits this Player: the Mac one is filtered
			// by platform and the version-9 one by MinimumGameVersion.
			LogIn(backend.Url);                                                                         // on Windows, version 1.0.0

			Type("press newsButton");
			Assert.True(UnityHost.RunUntil(() => Titles().Length > 0, 600));
			// The second title is not among the three added here, so it comes from what the store
			// held before.
			Assert.Equal(new[] { "Alleen voor Windows", "Welkom bij Stable Success" }, Titles());
			UnityHost.RunFrames(60);
			ConsoleInput.Do_Press(Shown<Window_News>().transform.Find("closeButton").GetComponent<MH_Button>());

			string token = Singleton<LoginStarter>.Instance.loginInfo.AccessToken;
			// A single step of 3601 seconds moves the clock past an hour at once; the one frame
			// after it is all the jump needs, and both times are set back straight away.
			UnityHost.FrameDeltaTime = Time.fixedDeltaTime = 3601f;                                     // an hour on, in one step: the news is fetched again
			UnityHost.RunFrames(1);
			UnityHost.FrameDeltaTime = 1f / 60f;
			Time.fixedDeltaTime = 0.02f;
			// The wait for a new token makes the revocation below hit the token in use now, not
			// the one replaced.
			Assert.True(UnityHost.RunUntil(() => Singleton<LoginStarter>.Instance.loginInfo.AccessToken != token, 600));   // (the token was refreshed meanwhile)
			SignInRealm realm = SignInServer.RealmOf(backend.Url);
			// The jti claim of the current access token is marked revoked, so the next authorised
			// call is refused.
			lock (realm) realm.RevokedAccessTokens.Add((string)realm.ReadAccessToken(Singleton<LoginStarter>.Instance.loginInfo.AccessToken)["jti"]);   // signed out elsewhere
			UnityHost.RunFrames(60);
			int logged = UnityHost.Log.Count;
			Type("press newsButton");                                                                   // the fetch fails
			// Only messages logged after this point count, so a 401 from earlier cannot end the
			// wait.
			Assert.True(UnityHost.RunUntil(() => UnityHost.Log.Skip(logged).Any(l => l.message.Contains("Api returned 401")), 600));
			Assert.Empty(Titles());
			UnityHost.RunFrames(60);
			ConsoleInput.Do_Press(Shown<Window_News>().transform.Find("closeButton").GetComponent<MH_Button>());
			UnityHost.RunFrames(60);
			// After the failed fetch, a new press has to fetch and list the news again.
			Type("press newsButton");                                                                   // a later one is not held back
			Assert.True(UnityHost.RunUntil(() => Titles().Length > 0, 600));
		}

		[Fact]
		public void Options_Volume_BugReport_BackToTheMenu_Quit()
		{
			Start(backend.Url);                                                                         // in a played day
			Type("press optionsButton");
			Assert.True(UnityHost.RunUntil(() => Shown<Window_OptionsPopup>() != null, 120));
			UnityHost.RunFrames(60);
			Type("set volumeSlider 0.5");
			// The last argument compares to two decimal places, allowing for float rounding in the
			// volume.
			Assert.Equal(0.5f, SELTAVEL.AudioManager.Get_Volume(SELTAVEL.AudioManager.Channel.Master), 2);
			Type("press bugReportButton");
			Assert.True(UnityHost.RunUntil(() => Shown<Window_BugReporter>() != null, 120));
			UnityHost.RunFrames(60);
			ConsoleInput.Do_Press(Shown<Window_BugReporter>().transform.Find("closeButton").GetComponent<MH_Button>());
			UnityHost.RunFrames(60);

			Type("press optionsButton");
			UnityHost.RunFrames(60);
			Type("press mainMenuButton");
			UnityHost.RunFrames(60);
			Type("press yesButton");                                                                    // back to the menu? yes
			// Both the manager and the save games window must be present before the menu counts as
			// back.
			Assert.True(UnityHost.RunUntil(() => UnityEngine.Object.FindAnyObjectByType<MainMenuManager>() != null && Shown<Window_MainMenu_SaveGames>() != null, 2000));
			Assert.False(GameSession.isInGame);
			UnityHost.RunFrames(60);

			Type("press optionsButton");
			UnityHost.RunFrames(60);
			// In the menu the options popup offers no way back to the menu, so the button is
			// absent.
			Assert.Null(ConsoleInput.Get_Button("mainMenuButton"));                                     // already in the menu
			Type("press quitButton");                                                                   // quits at once from the menu
			Assert.True(UnityHost.RunUntil(() => UnityHost.HasQuit, 120));
		}

		[Fact]
		public void CameraTour_RunsBehindTheMenu()
		{
			LogIn(backend.Url);
			Transform focus = Singleton<CameraControls>.Instance.transform;
			bool front = false, back = false;
			UnityHost.FrameDeltaTime = 0.1f;
			// The single & evaluates both sides every frame, so each flag is set whenever the
			// focus passes its point, in either order; 600 frames of 0.1 seconds is 60 seconds of
			// tour.
			Assert.True(UnityHost.RunUntil(() => (front |= along(-20)) & (back |= along(20)), 600));    // along one tour and on to the other, within a minute

			// A point counts as reached when z is within 1 unit of it and x is within 5 units of
			// zero.
			bool along(float z) => Mathf.Abs(focus.position.z - z) < 1 && Mathf.Abs(focus.position.x) < 5;
		}

		[Fact]
		public void DevAccess_KeypadRefusesAWrongCode_DeleteRemovesOneDigit_TestBackendUsedNextStart()
		{
			string data = LogIn(backend.Url);
			// The taps are typed one after another with no frames run between them.
			for (int i = 0; i < 5; i++) Type("press backendButton");                                     // five quick taps
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Dev_Access>() != null, 120));
			UnityHost.RunFrames(60);
			// Three digits, fewer than the six slots shown, so the code is refused.
			TypeCode("123");
			Type("press enterKey");
			UnityHost.RunFrames(60);
			Assert.NotNull(Shown<Window_Dev_Access>());                                                 // refused
			Assert.Null(Shown<Window_Dev_Backends>());
			Type("press deleteKey");
			UnityHost.RunFrames(10);
			// After one delete, the typed digits stay in the first slots and the empty slots show
			// a dash.
			Assert.Equal(new[] { "1", "2", "-", "-", "-", "-" }, Enumerable.Range(0, 6).Select(i => Named<TMPro.TextMeshProUGUI>("input_" + i).text));   // one digit less
			Type("press deleteKey");
			UnityHost.RunFrames(10);
			Type("press deleteKey");
			// Three deletes in all clear the three digits, so the six below start again from the
			// first slot.
			UnityHost.RunFrames(10);
			TypeCode("201180");
			Type("press enterKey");
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Dev_Backends>() != null, 120));
			UnityHost.RunFrames(60);
			Type("press selectTestButton");
			UnityHost.RunFrames(30);
			// Choosing the test backend opens a popup about restarting; the restart below models
			// it with the same data folder.
			Assert.NotNull(Shown<Window_Popup>());                                                      // start the app again

			NewProcess();
			PlayerProgram.Start(new PlayerSettings { Backend = backend.Url, Data = data });
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Menu_Login_Choose>() != null, 2000));    // a new login, with the test backend's starter
			// The next start picks up the choice from the data folder, so the login runs against
			// the test backend.
			Assert.Equal(BackendManager.BackendType.Test, Singleton<LoginStarter>.Instance.BackendType);
			Assert.Equal("MHDataCraftClient_Test", Telrevia.DataCraft.Unity.MHDataCraftClient.Instance.name);
			UnityHost.RunFrames(60);
			Type("press defaultButton");                                                                // (the device's refresh token still holds)
			Assert.True(UnityHost.RunUntil(() => Shown<Window_MainMenu_SaveGames>() != null, 2000));
			Assert.Equal(lotte, SessionManager.user.AppIdentifier);
		}

		/// <summary>Presses the keypad's keys one by one, as fingers do.</summary>
		static void TypeCode(string code)
		{
			// Ten frames after each press give the keypad time to show the digit before the next
			// one.
			foreach (char digit in code)
			{
				Type("press key_" + digit);
				UnityHost.RunFrames(10);
			}
		}

		/// <summary>
		/// Only listings that are active and enabled count, so an emptied or closed news window
		/// gives an empty array.
		/// </summary>
		static string[] Titles() => UnityEngine.Object.FindObjectsByType<NewsListing>(FindObjectsSortMode.None).Where(l => l.isActiveAndEnabled)
			.Select(l => l.transform.Find("titleText").GetComponent<TMPro.TextMeshProUGUI>().text).ToArray();
	}
}

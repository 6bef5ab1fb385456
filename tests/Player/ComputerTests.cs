/*
 * These tests play the house computer's programs through text commands sent with Type, such as
 * touch, press and type. They advance frames with UnityHost and read the screen through Shown and
 * the text of named TextMeshPro children. Each test calls Start with the backend's URL first.
 * Tests that involve the backend read its DataCraftStore to check the nodes the game wrote:
 * screenshots, portfolio items and social media posts. Every such read is taken under a lock on
 * the store. A step whose frame count isn't fixed waits with RunUntil, capped at 600 frames, and
 * asserts its result so that a timeout fails the test.
 */
using System;
using System.Linq;
using SELTAVEL;
using Backend;
using MiriNor;
using Tests.Support;
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.Player.PlayedGame;

namespace Tests.Player
{
	/// <summary>The house's computer and its programs, as a player opens them.</summary>
	public class ComputerTests : PlayedGameTests
	{
		public ComputerTests(BackendFixture backend) : base(backend) { }

		/// <summary>
		/// Inactive children are searched too, because the true argument is passed. The first child
		/// whose object name matches exactly wins, and First throws if there is none, which fails
		/// the test.
		/// </summary>
		static string Text(Component screen, string name) => screen.GetComponentsInChildren<TextMeshProUGUI>(true).First(t => t.name == name).text;

		[Fact]
		public void Computer_OpensFromTheHouse_SwitchesProgramsAndCloses()
		{
			Start(backend.Url);

			Type("touch computer");
			// Thirty frames let the window open before Shown is checked; the later steps use the
			// same wait after each command.
			UnityHost.RunFrames(30);
			Assert.NotNull(Shown<Window_Computer>());
			Assert.Null(Shown<GameHud>());                           // the HUD hides while the computer is open
			Type("press startButton");
			UnityHost.RunFrames(30);
			Type("press openInfo");                                  // the start menu's icon
			UnityHost.RunFrames(30);
			Computer_Info info = Shown<Computer_Info>();
			Assert.Equal("1", Text(info, "stableBuildingsText"));   // the template's small stable
			Type("press openTest");
			UnityHost.RunFrames(30);
			Assert.NotNull(Shown<Computer_Test>());
			// Only Computer_Info is checked afterwards; nothing here asserts on Computer_Test
			// after the close.
			Type("press closeInfo");
			UnityHost.RunFrames(30);
			Assert.Null(Shown<Computer_Info>());

			Type("press screenPowerButton");
			UnityHost.RunFrames(60);
			Assert.Null(Shown<Window_Computer>());
			Assert.NotNull(Shown<GameHud>());                        // and comes back
			Type("press tabletButton");                              // the HUD's tablet opens it too
			UnityHost.RunFrames(30);
			Assert.NotNull(Shown<Window_Computer>());
		}
	

		[Fact]
		public void Portfolio_ShowsTheGroupsRouteWithItsPeriodsAndLessons()
		{
			Start(backend.Url);

			Type("touch computer");
			UnityHost.RunFrames(30);
			Type("press startButton");
			UnityHost.RunFrames(30);
			Type("press openPortfolio");
			// The lesson cards are polled rather than given a fixed frame count, and the wait ends
			// as soon as one card exists.
			Assert.True(UnityHost.RunUntil(() => UnityEngine.Object.FindObjectsByType<SELTAVEL.PortfolioApp.LessonCardView>(FindObjectsSortMode.None).Length > 0, 600));

			var columns = UnityEngine.Object.FindObjectsByType<SELTAVEL.PortfolioApp.PeriodeColumnView>(FindObjectsSortMode.None);
			// FindObjectsSortMode.None gives no order, so the labels are sorted before they are
			// compared; the expected arrays are written in that sorted order.
			Assert.Equal(new[] { "Periode 1", "Periode 2" }, columns.Select(c => Text(c, "labelText1")).OrderBy(t => t));
			Assert.Equal(new[] { "Een paard verzorgen", "Stalbeheer", "Voer en water" },
				columns.SelectMany(c => c.Cards).Select(card => Text(card, "titleText")).OrderBy(t => t));
		}
	

		[Fact]
		public void CameraRoll_TakesAPhoto_UploadsItWithItsName_AndDeletesIt()
		{
			Start(backend.Url);
			DataCraftStore store = DataCraftServer.StoreOf(backend.Url);
			// The count takes the store's lock before it reads Nodes, and it is re-evaluated on
			// each poll of RunUntil.
			int Photos() { lock (store) return store.Nodes.Count(n => n.NodeDefinitionName == "Screenshot"); }

			foreach (string command in new[] { "touch computer", "press startButton", "press openCameraRoll", "press openCameraButtonPrefab(Clone)", "press takeScreenshotButton", "press acceptButton" })
			{
				Type(command);
				UnityHost.RunFrames(30);
			}
			Assert.NotNull(Shown<Computer_CameraRoll>());                                   // back on the roll, with the edit popup
			Type("type nameInputField Mijn stal");
			Type("type descriptionInputField De stal in de ochtend");
			Type("press saveButton");
			// The wait ends only when both are true: the node is stored and the PhotoEntry is on
			// screen.
			Assert.True(UnityHost.RunUntil(() => Photos() == 1 && Shown<PhotoEntry>() != null, 600));
			lock (store)
			{
				// Single also asserts there is exactly one Screenshot node. The File field's value
				// is looked up as a file in the store, so a non-null result means the upload
				// arrived.
				DcNode photo = store.Nodes.Single(n => n.NodeDefinitionName == "Screenshot");
				Assert.Equal("Mijn stal", photo.FieldsOf("Name").Single().Value);
				Assert.NotNull(store.FileOf(photo.FieldsOf("File").Single().Value));
			}

			Assert.Single(Shown<PhotoEntry>().GetComponentsInChildren<MH_InteractableUI>());   // one photo, one button
			Type("press photoEntry(Clone)");                                               // the photo's edit popup, then delete
			UnityHost.RunFrames(30);
			Type("press deleteButton");
			// Deleting the photo removes its node, so the count drops back to 0.
			Assert.True(UnityHost.RunUntil(() => Photos() == 0, 600));
		}
	

		[Fact]
		public void SmallPrograms_ClockBrowserTabsAndCertificates()
		{
			Start(backend.Url);

			Type("touch computer");
			UnityHost.RunFrames(30);
			Computer_Clock clock = Shown<Computer_Clock>();
			UnityHost.RunFrames(60);
			// The hour is padded to two digits for the comparison, so 7 becomes "07"; the minute
			// on the next line is padded the same way.
			Assert.Equal(Singleton<TimeManager>.Instance.CurrentTime.Hour.ToString("00"), Text(clock, "timeHourText"));
			Assert.Equal(Singleton<TimeManager>.Instance.CurrentTime.Minute.ToString("00"), Text(clock, "timeMinuteText"));

			Type("press startButton");
			UnityHost.RunFrames(30);
			Type("press openBrowser");
			UnityHost.RunFrames(30);
			Type("press tab_2");
			UnityHost.RunFrames(10);
			// EndsWith accepts any prefix before the host name.
			Assert.EndsWith("pinchirp.com", Text(Shown<Computer_Browser>(), "urlText"));
			Type("press openCertificates");
			UnityHost.RunFrames(30);
			// The program counts as open when any Computer_Screen for Certificates is active and
			// enabled.
			Assert.Contains(UnityEngine.Object.FindObjectsByType<Computer_Screen>(FindObjectsSortMode.None), c => c.Program == ComputerProgram.Certificates && c.isActiveAndEnabled);
		}

		[Fact]
		public void Portfolio_StartsALesson_AddsAPhotoAndANote_AndTurnsItIn()
		{
			Start(backend.Url);
			DataCraftStore store = DataCraftServer.StoreOf(backend.Url);
			lock (store) store.Create("PortfolioItem", "item-zonder-les", "user", lotte);     // an item whose lesson is gone
			// The filter on Les = "les-verzorging" keeps the item created above out of the result.
			// LastOrDefault picks the newest matching node, and the result is null until one
			// exists.
			DcNode Item() { lock (store) return store.Nodes.LastOrDefault(n => n.NodeDefinitionName == "PortfolioItem" && n.FieldsOf("Les").Any(f => f.Value == "les-verzorging")); }

			foreach (string command in new[] { "touch computer", "press startButton", "press openPortfolio" })
			{
				Type(command);
				UnityHost.RunFrames(30);
			}
			SELTAVEL.PortfolioApp.PortfolioController portfolio = UnityEngine.Object.FindAnyObjectByType<SELTAVEL.PortfolioApp.PortfolioController>();
			// The wait covers both the three lessons being loaded and the title of the selected
			// lesson.
			Assert.True(UnityHost.RunUntil(() => portfolio.Lessons.Count == 3 && Text(portfolio, "title") == "Een paard verzorgen", 600));
			Assert.Contains("https://lessen.example/verzorging", portfolio.bijlagenView.GetComponentsInChildren<TextMeshProUGUI>(true).Select(t => t.text));

			Type("press startLessonButton");
			// The new item node and the screenshot button must both exist before the test goes on.
			Assert.True(UnityHost.RunUntil(() => Item() != null && global::Player.ConsoleInput.Get_Button("addScreenshotButton") != null, 600));
			lock (store) Assert.Contains(store.Find("User", lotte).FieldsOf("StartedLessons"), f => f.Value == "les-verzorging");

			foreach (string command in new[] { "press addScreenshotButton", "press takeScreenshotButton", "press acceptButton" })
			{
				Type(command);
				UnityHost.RunFrames(30);
			}
			Assert.True(UnityHost.RunUntil(() => Shown<PortfolioPopup_EditScreenshot>() != null, 600));
			Type("type TitleField Poetsen");
			Type("press saveButton");
			// Item() is known to be non-null here because of the wait above; the BewijsBestanden
			// field gains a value once the screenshot is saved.
			Assert.True(UnityHost.RunUntil(() => Item().FieldsOf("BewijsBestanden").Any(), 600));
			Type("type NotesTextField Gepoetst en de hoeven gecontroleerd");
			Type("press TurnInButton");
			// The turn-in button is followed by a confirmation, answered with okButton.
			UnityHost.RunFrames(10);
			Type("press okButton");
			Assert.True(UnityHost.RunUntil(() => Item().FieldsOf("Sent").Any(f => f.Value == "true"), 600));
			// Single also asserts that the note was written once.
			Assert.Equal("Gepoetst en de hoeven gecontroleerd", Item().FieldsOf("Bewijslast").Single().Value);
		}

		[Fact]
		public void SocialMedia_PostsASquareScreenshot_PopularityRises_AndThePostIsSaved()
		{
			Start(backend.Url);
			DataCraftStore store = DataCraftServer.StoreOf(backend.Url);
			DcNode Post() { lock (store) return store.Nodes.LastOrDefault(n => n.NodeDefinitionName == "SocialMediaPost"); }
			Singleton<UnlockManager>.Instance.Do_AddUnlock(UnlockType.SocialMedia);          // the tier-2 unlock, as Window_Unlocks adds it
			// This is the baseline for the rise checked after the post is sent.
			int popularity = CustomerManager.Instance.Get_Popularity().PointsValue;

			foreach (string command in new[] { "touch computer", "press startButton", "press openSocialMedia", "press createPostButton", "press takeScreenshotButton", "press takeScreenshotButton", "press acceptButton" })
			{
				if (command == "press createPostButton") Assert.Null(global::Player.ConsoleInput.Get_Control("sendPostButton"));   // the post's form opens with that button
				Type(command);
				UnityHost.RunFrames(30);
			}
			Assert.NotNull(Shown<Computer_SocialMedia>());                                    // back on the program, the photo in the new post
			Type("press sendPostButton");
			// The null-conditional turns a missing post into null, which is not equal to true, so
			// the poll keeps waiting.
			Assert.True(UnityHost.RunUntil(() => Post()?.FieldsOf("Image").Any(f => !string.IsNullOrEmpty(f.Value)) == true, 600));
			// The rise is measured against the baseline and must lie between 6 and 9 inclusive.
			Assert.InRange(CustomerManager.Instance.Get_Popularity().PointsValue - popularity, 6, 9);
			lock (store)
			{
				Assert.Equal("grp-1a", Post().FieldsOf("Group").Single().Value);
				// The 2×2 size is only a starting value, because LoadImage resizes the texture to
				// the decoded image.
				Texture2D photo = new Texture2D(2, 2);
				photo.LoadImage(store.DataOf(store.FileOf(Post().FieldsOf("Image").Single().Value)));
				Assert.Equal(photo.width, photo.height);                                      // square
			}
		}
	}
}

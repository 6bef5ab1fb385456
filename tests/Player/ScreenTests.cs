using SELTAVEL;
using Tests.Support;
using UnityEngine;
using Xunit;
using static Tests.Player.PlayedGame;
using ConsoleInput = Player.ConsoleInput;

namespace Tests.Player
{
	/// <summary>The console as the player's screen: the texts shown, the buttons' labels, and no control that the screen hides.</summary>
	public class ScreenTests : PlayedGameTests
	{
		public ScreenTests(BackendFixture backend) : base(backend)
		{
			// Each test starts a new game, with no save left from another.
			RemoveTheSave();
		}

		[Fact]
		public void Texts_TheBossesFirstLine_AndTheLabelsOfTheAnswersAndTheShedsListings()
		{
			Start(backend.Url);
			Type("touch shed_0");
			UnityHost.RunFrames(60);
			Type("press openWindowButton");
			UnityHost.RunFrames(60);
			string shed = Printed("buttons");
			Assert.Contains("listingPrefab(Clone)/button \"Kleine stal\"", shed);       // a listing's button shows the building beside it
			Assert.Contains("listingPrefab(Clone)/button \"Opslag\"", shed);
			Type("press closeButton");
			UnityHost.RunFrames(60);

			Assert.True(UnityHost.RunUntil(() => PastTheGate("boss"), 3000));     // he walks in
			TurnToSee("boss");
			Type("touch boss");
			UnityHost.RunFrames(120);
			Assert.Contains("AvatarSpeech/speechText: Welkom op je nieuwe manege! Zal ik je helpen?", Printed("texts"));
			// Carriage returns are dropped so the check holds on either line ending; the two
			// spaces are the printed indent.
			Assert.Equal("  AvatarSpeech/nameText: Claire\n", Printed("texts AvatarSpeech/nameText").Replace("\r", ""));
			Assert.True(UnityHost.RunUntil(() => ConsoleInput.Get_Control("response_0") != null, 300));
			Assert.Contains("AvatarSpeech/response_0 \"Ja, graag.\"", Printed("buttons"));   // an answer shows its own text
		}

		[Fact]
		public void Buttons_AfterTheLogin_TheHiddenLoginWindowIsNotListed()
		{
			LogIn(backend.Url);
			Window_Menu_Login_Choose login = UnityEngine.Object.FindAnyObjectByType<Window_Menu_Login_Choose>();
			// The login window stays active in the hierarchy; the checks below are that the
			// console neither lists nor presses it.
			Assert.True(login != null && login.gameObject.activeInHierarchy);                   // hidden under the save games, faded out
			string buttons = Printed("buttons");
			Assert.Contains("Window_MainMenu_SaveGames(Clone)/saveFileListing/loadButton", buttons);
			Assert.DoesNotContain("Window_Menu_Login", buttons);
			// A press on the hidden window's button is refused as unknown.
			Assert.Contains("No such button", Printed("press defaultButton"));
			Assert.DoesNotContain("Window_Menu_Login", Printed("texts"));
		}
	}
}

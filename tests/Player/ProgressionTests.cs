using System;
using System.Linq;
using Backend;
using SELTAVEL;
using MiriNor;
using Tests.Support;
using UnityEngine;
using Xunit;
using static Tests.Player.PlayedGame;
using ConsoleInput = Player.ConsoleInput;

namespace Tests.Player
{
	/// <summary>Progression from the Player: quests and the tutorial, unlocks and talent points, buffs, the trophy case, lessons, special and game events.</summary>
	public class ProgressionTests : PlayedGameTests
	{
		public ProgressionTests(BackendFixture backend) : base(backend) { }

		/// <summary>Goes through a dialogue as a player does: the first answer where answers are shown, else on.</summary>
		static void Talk()
		{
			// At most 30 presses, so a dialogue that never drops its continue button ends the loop
			// instead of hanging the test; it stops as soon as the speech or its continue button
			// is gone.
			for (int i = 0; i < 30 && Shown<AvatarSpeech>() != null && ConsoleInput.Get_Button("continueButton") != null; i++)
			{
				// The first answer is chosen whenever answers are shown; continue only moves on
				// through lines that have none.
				Type(ConsoleInput.Get_Button("response_0") != null ? "press response_0" : "press continueButton");
				// The frames between presses let the next line or its answers appear before they
				// are checked again.
				UnityHost.RunFrames(30);
			}
		}

		/// <summary>
		/// Reads a private instance field by name through reflection; a wrong name or type fails
		/// the test here, not later.
		/// </summary>
		static T Field<T>(object target, string name) => (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);

		/// <summary>The developer cheats, opened as a player does (cheat tree, keypad): the tutorial finished and talent points given.</summary>
		static void Cheat(int talentPoints)
		{
			// Holding the cheat tree opens the access window; its code is then typed on the keypad
			// one digit at a time.
			Type("hold cheatTree 2");
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Dev_Access>() != null, 300));
			// Each digit is its own key press, then enter, with 10 frames between presses so the
			// keypad takes each one.
			foreach (string command in "201180".Select(digit => "press key_" + digit).Append("press enterKey"))
			{
				Type(command);
				UnityHost.RunFrames(10);
			}
			// The cheats window must be up and the access window gone before its buttons are
			// pressed.
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Dev_Cheats>() != null && Shown<Window_Dev_Access>() == null, 300));
			// The tutorial is finished first, then one press per talent point, then close; with 0
			// points only finish and close are pressed.
			foreach (string command in Enumerable.Repeat("press giveTalentPointButton", talentPoints).Prepend("press finishTutorialButton").Append("press closeButton"))
			{
				Type(command);
				UnityHost.RunFrames(10);
			}
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Dev_Cheats>() == null, 300));
		}

		/// <summary>Presses the unlock's button in the unlocks window, then the popup's okay (buy, or too few points).</summary>
		static void PressUnlock(UnlockType unlockType)
		{
			// Exactly one button in the window must hold that unlock type; both "unlock" and
			// "button" are private fields.
			Window_Unlocks_Button button = Shown<Window_Unlocks>().GetComponentsInChildren<Window_Unlocks_Button>().Single(b => Field<Unlock>(b, "unlock").unlockType == unlockType);
			ConsoleInput.Do_Press((MH_InteractableUI)Field<MH_Interactable>(button, "button"));
			UnityHost.RunFrames(30);
			// Every press opens a popup, whether the unlock is bought or refused, and okay closes
			// it either way.
			Assert.NotNull(Shown<Window_Popup>());
			Type("press okayButton");
			UnityHost.RunFrames(30);
		}

		static UnlockManager Unlocks => Singleton<UnlockManager>.Instance;

		/// <summary>
		/// The first tier in the window is taken as the one it shows.
		/// </summary>
		static int ShownTier() => Shown<Window_Unlocks>().GetComponentsInChildren<Window_Unlocks_Tier>().First().MinimumLevel;

		/// <summary>Plays on (game time fast) until the next day has begun, pressing continue on the morning's screen.</summary>
		static void NextDay()
		{
			// The target day is read before time is sped up: the day after the current one.
			int day = Singleton<TimeManager>.Instance.CurrentDay + 1;
			// A larger frame time makes the day pass in few frames; it is set back to 0.1 at the
			// end.
			UnityHost.FrameDeltaTime = 1f;
			// Runs until the new day has begun and input is no longer disabled; TimeManager may be
			// null while the day changes, and at most 10 passes are allowed.
			for (int i = 0; Singleton<TimeManager>.Instance == null || Singleton<TimeManager>.Instance.CurrentDay < day || InputManager.Instance.Get_CurrentInputPhase() == InputManager.InputPhase.DISABLED; i++)
			{
				Assert.True(i < 10, "the next morning");
				// Each pass waits for either a continue button to press or the finished day
				// change.
				Assert.True(UnityHost.RunUntil(() => ConsoleInput.Get_Button("continueButton") != null || (Singleton<TimeManager>.Instance?.CurrentDay >= day && InputManager.Instance.Get_CurrentInputPhase() != InputManager.InputPhase.DISABLED), 4000));
				if (ConsoleInput.Get_Button("continueButton") != null) { Type("press continueButton"); UnityHost.RunFrames(30); }
			}
			UnityHost.FrameDeltaTime = 0.1f;
		}

		[Fact]
		public void Tutorial_TheBossGivesAQuest_ShownInThePanel_PlacingHisHorsesFinishesIt_TheNextOneFollows()
		{
			Start(backend.Url);
			QuestManager quests = Singleton<QuestManager>.Instance;
			UnityHost.FrameDeltaTime = 0.1f;
			UnityHost.RunFrames(200);                                           // the boss walks in

			Type("touch boss");
			UnityHost.RunFrames(60);
			Talk();

			Assert.True(quests.Get_IsQuestActive(Quest.tutorialStartQuestID));
			Assert.NotNull(ConsoleInput.Get_Button("placeButton"));                                 // the boss's horse is to be placed
			QuestListing listing = Shown<QuestListing>();
			Assert.Equal(Quest.tutorialStartQuestID, listing.quest.identifier);
			Assert.Equal(2, listing.GetComponentsInChildren<QuestStepListing>().Length);
			UnityHost.RunFrames(100);
			Assert.False(quests.Get_IsQuestFinished(Quest.tutorialStartQuestID));                  // no horse placed yet

			Type("press hideButton");
			UnityHost.RunFrames(30);
			// isShowingObject is the panel's private object: hide deactivates it, show activates
			// it again.
			Assert.False(Field<GameObject>(quests, "isShowingObject").activeSelf);
			Assert.DoesNotContain("hideButton", Printed("buttons"));                // it sits on the quests it hides
			Type("press showButton");
			UnityHost.RunFrames(30);
			Assert.True(Field<GameObject>(quests, "isShowingObject").activeSelf);

			for (int i = 0; i < 2; i++)                                          // each horse into a free box of the stable: the camera's middle picks it
			{
				// Stables are ordered by name so the same free box is chosen every run; the box
				// the first horse took has no room for the second.
				DragCameraOnto(UnityEngine.Object.FindObjectsByType<HorseArea_Stable>(FindObjectsSortMode.None).OrderBy(b => b.name).First(b => b.Get_HasRoom()));
				Type("press placeButton");
				UnityHost.RunFrames(60);
			}
			Assert.Equal(2, Singleton<HorseManager>.Instance.Get_HorseCount());
			// The quest finishes a few frames after the second horse is placed, so it is polled.
			Assert.True(UnityHost.RunUntil(() => quests.Get_IsQuestFinished(Quest.tutorialStartQuestID), 300));
			Assert.Null(Shown<QuestListing>());

			UnityHost.RunFrames(100);
			Type("touch boss");                                                  // the next quest
			UnityHost.RunFrames(60);
			Talk();
			Assert.True(quests.Get_IsQuestActive("quest_tutorial2"));
			Assert.True(Singleton<UnlockManager>.Instance.Get_HasUnlock(UnlockType.Service_Manure));
			Assert.True(quests.Get_IsQuestTriggerable("quest_tutorial3"));
		}

		[Fact]
		public void Unlocks_TheBossOpensThem_TalentPointsBuyThem_ATiersRequiredOnesLevelUp_TooFewPointsRefused()
		{
			Start(backend.Url);
			UnlockManager unlocks = Singleton<UnlockManager>.Instance;
			LevelManager level = Singleton<LevelManager>.Instance;
			UnityHost.FrameDeltaTime = 0.1f;
			Cheat(4);
			UnityHost.RunFrames(200);                                           // the boss walks in

			Type("touch boss");                                                  // he hands over the points, and yes: the unlocks
			UnityHost.RunFrames(60);
			Talk();
			Assert.NotNull(Shown<Window_Unlocks>());
			// The boss claims all four cheat points: 4 to spend, none unclaimed, level 2.
			Assert.Equal((4, 0, 2), (unlocks.TalentPoints, unlocks.UnclaimedTalentPoints, level.Get_Level()));
			Assert.Equal(2, ShownTier());

			PressUnlock(UnlockType.Employees_Caregivers);
			// One point per unlock here, 4 to 3; the level stays 2 until the tier's required
			// unlocks are all bought.
			Assert.Equal((3, 2), (unlocks.TalentPoints, level.Get_Level()));
			PressUnlock(UnlockType.SocialMedia);                                  // the tier's required ones all bought
			Assert.True(unlocks.Get_HasUnlock(UnlockType.Employees_Caregivers) && unlocks.Get_HasUnlock(UnlockType.SocialMedia));
			Assert.Equal((2, 3), (unlocks.TalentPoints, level.Get_Level()));
			PressUnlock(UnlockType.Buildings_Storage);
			PressUnlock(UnlockType.Decoration_Tiles);                            // costs 2, 1 left: refused
			Assert.False(unlocks.Get_HasUnlock(UnlockType.Decoration_Tiles));
			// Storage took one point, 2 to 1, and the refused Tiles left that 1.
			Assert.Equal(1, unlocks.TalentPoints);

			Type("press closeButton");                                           // again from the boss's menu: at the new tier
			UnityHost.RunFrames(30);
			// Up to five talks, since each may hand over a quest first; the menu shows
			// upgradesButton only after that.
			for (int i = 0; i < 5 && ConsoleInput.Get_Button("upgradesButton") == null; i++)
			{
				Type("touch boss");                                              // his new quests come first
				UnityHost.RunFrames(60);
				Talk();
				UnityHost.RunFrames(30);
			}
			Type("press upgradesButton");
			UnityHost.RunFrames(60);
			Talk();
			Assert.Equal(3, ShownTier());
			Type("press showBigButton");
			UnityHost.RunFrames(10);
			// The big view lists all six tiers.
			Assert.Equal(6, Shown<Window_Unlocks>().GetComponentsInChildren<Window_Unlocks_Tier>().Length);
		}

		[Fact]
		public void Lessons_AJudgedLessonGivesItsTalentPointsAtTheStartOfTheDay_Once()
		{
			// A fresh backend, so the portfolio below is seen by this test only.
			string url = new BackendFixture().Url;                                 // a save of its own
			DataCraftStore store = DataCraftServer.StoreOf(url);
			lock (store)                                                         // lotte's portfolio: "verzorging" judged 80 (2 points), "voeding" 30 of 100
				foreach ((string les, string score) in new[] { ("verzorging", "80"), ("voeding", "30") })
				{
					// The judgement points at its portfolio item by id, and the item at its
					// lesson.
					store.Create("PortfolioItem", "item-" + les, "user", lotte).Fields.Add(new DcField { Key = "Les", ValueType = "NodeRelation", Relation = "Les", Value = "les-" + les });
					store.Create("PortfolioItemJudgement", "judgement-" + les, "user", lotte).Fields.AddRange(new[] {
						new DcField { Key = "PortfolioItem", ValueType = "NodeRelation", Relation = "PortfolioItem", Value = "item-" + les },
						new DcField { Key = "OverallScore", ValueType = "String", Value = score } });
				}
			Start(url);
			Cheat(0);
			// Nothing is given before a day begins.
			Assert.Equal(0, Unlocks.UnclaimedTalentPoints);

			NextDay();
			Assert.True(UnityHost.RunUntil(() => Unlocks.UnclaimedTalentPoints > 0, 600));
			UnityHost.RunFrames(100);
			Assert.Equal(2, Unlocks.UnclaimedTalentPoints);
			// Only the lesson judged 80 counts; the one at 30 gives nothing and is not listed.
			Assert.Equal(new[] { "les-verzorging" }, Field<SavableList_String>(Unlocks, "completedLessons").value);

			NextDay();                                                           // counted once
			UnityHost.RunFrames(300);
			Assert.Equal(2, Unlocks.UnclaimedTalentPoints);
			Assert.Single(Field<SavableList_String>(Unlocks, "completedLessons").value);
		}

		static string[] Characters() => UnityEngine.Object.FindObjectsByType<CharacterModel>(FindObjectsSortMode.None).Where(m => m.gameObject.activeInHierarchy).Select(m => m.Get_PrefabKey()).ToArray();

		/// <summary>Plays the night before that day (days count from 0): the days before it are skipped by the game's own day change.</summary>
		static void NightBefore(int day)
		{
			while (Singleton<TimeManager>.Instance.CurrentDay < day - 1) Singleton<TimeManager>.Instance.Do_SetToNextDay();
			// The last day change is played, so that morning's events start as in play.
			NextDay();
			Assert.Equal(day, Singleton<TimeManager>.Instance.CurrentDay);
		}

		[Fact]
		public void SpecialEvents_OnDayFiveTheVetBringsTheDog_YesPlacesTheDoghouse_SheLeavesAndTheDogStays()
		{
			Start(new BackendFixture().Url);                                       // a save of its own
			Cheat(0);                                                            // the boss's tutorial done
			NightBefore(5);
			// The vet has up to 1500 frames to pass the gate.
			Assert.True(UnityHost.RunUntil(() => PastTheGate("doctor"), 1500));   // the vet walks up with the dog
			Assert.Contains("dog", Characters());

			TurnToSee("doctor");
			Type("touch doctor");
			Assert.True(UnityHost.RunUntil(() =>                                 // her question: yes or no
			{
				// Continue is pressed only every 20th frame, giving each line time to show before
				// the next press.
				if (Time.frameCount % 20 == 0 && ConsoleInput.Get_Button("continueButton") != null) Type("press continueButton");
				return ConsoleInput.Get_Button("response_1") != null;
			}, 1000));
			Assert.NotNull(ConsoleInput.Get_Button("response_0"));
			Type("press response_0");                                            // yes: the dog stays, a doghouse to place
			Assert.True(UnityHost.RunUntil(() =>
			{
				if (Time.frameCount % 20 == 0 && ConsoleInput.Get_Button("continueButton") != null) Type("press continueButton");
				return ConsoleInput.Get_Button("placeButton") != null;
			}, 1000));
			Type("drag 8 -4 0 0");                                               // the doghouse onto free ground, free of cost
			Type("press placeButton");
			Assert.True(UnityHost.RunUntil(() => Singleton<BuildingManager>.Instance.Get_Buildings<Instance_Doghouse>().Any(), 600));
			Assert.True(UnityHost.RunUntil(() => !Characters().Contains("doctor"), 3000));   // she leaves, once; the dog stays
			Assert.Contains("dog", Characters());
			// Nothing in the whole event may log an error or an exception.
			Assert.DoesNotContain(UnityHost.Log, l => l.type == LogType.Exception || l.type == LogType.Error);
		}
	}
}

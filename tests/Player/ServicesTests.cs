/*
 * Plays the stable's services through the console as a player reaches them: each test starts a new
 * game on the test backend, books or triggers a service by phone, computer or the mail queue, lets
 * game time run past the day change, then checks that the visitor comes, does the work and leaves.
 * The manager singletons' counters, schedules and money confirm each effect. The day change is
 * detected by holding the current GameManager and waiting until Unity reports it as null. Tests
 * run game time fast with a frame step of 0.1 to reach the next day, then drop to 0.02 for taps.
 * Call, TapAtTheHouse and the character lookups at the end share this flow.
 */
using System;
using System.Linq;
using MiriNor;
using SELTAVEL;
using Backend;
using Tests.Support;
using UnityEngine;
using Xunit;
using static Tests.Player.PlayedGame;
using ConsoleInput = Player.ConsoleInput;

namespace Tests.Player
{
	/// <summary>The services of the stable as a player reaches them: the phone in the house, hay and straw orders, mail and dev messages.</summary>
	public class ServicesTests : PlayedGameTests
	{
		/// <summary>
		/// xUnit builds a new instance of the class for every test, so this constructor's removal
		/// runs before each test.
		/// </summary>
		public ServicesTests(BackendFixture backend) : base(backend)
		{
			RemoveTheSave();   // each test plays a new game
		}

		/// <summary>
		/// Opens the house's phone window and presses one of its buttons. It waits 60 frames before
		/// the touch, up to 120 frames for the window and 30 more before the press, but not after
		/// the press: callers follow with Answer and FinishSpeech or their own waits.
		/// </summary>
		static void Call(string button)
		{
			UnityHost.RunFrames(60);
			Type("touch phone");
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Phone>() != null, 120));
			UnityHost.RunFrames(30);
			Type("press " + button);
		}

		[Fact]
		public void Phone_BooksGrandma_SheComesWithTheBailout_NothingToDoAndTwiceAreRefused()
		{
			Start(backend.Url);
			// Taken before any time runs, so every schedule check below asks about the day after
			// the start.
			int tomorrow = Singleton<TimeManager>.Instance.CurrentDay + 1;

			Call("realtorButton");                                 // the realtor needs the first ring of land
			UnityHost.RunFrames(30);
			// The window still open and no continue button show that no dialogue started for the
			// realtor.
			Assert.NotNull(Shown<Window_Phone>());
			Assert.Null(ConsoleInput.Get_Button("continueButton"));
			Type("press closeButton");

			Call("hoofSmithButton");                               // no horses: nothing to do
			Answer("response_0");
			FinishSpeech();
			// The selection window still opens with no horses; accepting with nothing chosen and
			// closing books nothing for tomorrow.
			Assert.True(UnityHost.RunUntil(() => Shown<Window_HorseCareSelection>() != null, 300));
			Type("press acceptButton");
			Type("press closeButton");
			FinishSpeech();
			Assert.False(Singleton<ScheduleManager_Hoofsmith>.Instance.Get_HasVisitScheduled(tomorrow));

			Call("grandmaButton");                                 // money in the bank: no bailout
			Answer("response_2");
			FinishSpeech();
			Assert.False(Singleton<ScheduleManager_Grandma>.Instance.Get_HasVisitScheduled(tomorrow));

			// Takes 30000 from the balance as a construction expense, so that the same grandma
			// answer as before now books a visit.
			Singleton<FinanceManager>.Instance.Do_ForceSubtractMoney(30000, FinancialHistoryType.Exp_Construction);
			Call("grandmaButton");
			Answer("response_2");
			FinishSpeech();
			Assert.True(Singleton<ScheduleManager_Grandma>.Instance.Get_HasVisitScheduled(tomorrow));
			Call("grandmaButton");                                 // booked: the bailout is not offered twice
			Answer("response_0");
			// With a visit already booked, the dialogue offers no fourth answer.
			Assert.Null(ConsoleInput.Get_Button("response_3"));
			FinishSpeech();

			UnityHost.FrameDeltaTime = 0.1f;
			// Unity's equality against null turns true once this object is destroyed, which marks
			// the end of the first day.
			GameManager dayOne = UnityEngine.Object.FindAnyObjectByType<GameManager>();
			Assert.True(UnityHost.RunUntil(() => dayOne == null, 20000));
			UnityHost.RunFrames(120);
			Type("press continueButton");
			Assert.True(UnityHost.RunUntil(() => Touchable("grandma"), 20000));       // she walks in and waits for a tap
			UnityHost.FrameDeltaTime = 0.02f;
			// Read just before the tap, so the later comparison counts only the bailout of 20000.
			int money = Singleton<FinanceManager>.Instance.Money;
			TapAtTheHouse("grandma");
			Answer("response_0");
			FinishSpeech();
			Assert.Equal(1, Singleton<ScheduleManager_Grandma>.Instance.TotalBailouts);
			Assert.Equal(money + 20000, Singleton<FinanceManager>.Instance.Money);
		}

		[Fact]
		public void Phone_BooksTheVetHoofsmithAndManureRemoval_TheyComeTomorrow_DoTheirWorkAndLeave_ABookedDayIsNotBookedTwice()
		{
			// Saves a manure storage holding 60 before the game starts; after the manure removal
			// its stored amount must drop from at least 60 to 0.
			HorseTests.SaveOnline(backend.Url, HorseTests.Data("building", ("id", "50"), ("type", "manure_0"), ("buildtime", "-1"), ("buildtype", ""), ("x", "2"), ("y", "-2"), ("r", "0"), ("storedamount", "60")));
			Start(backend.Url);
			HorseTests.BoardOpen();
			HorseData_Stabled horse = HorseTests.BuyHorse().Get_Horse().Get_HorseData();
			int tomorrow = Singleton<TimeManager>.Instance.CurrentDay + 1;

			Call("doctorButton");
			Answer("response_1");                                  // the dentist
			FinishSpeech();
			Assert.True(UnityHost.RunUntil(() => Shown<Window_HorseCareSelection>() != null, 300));
			Type("press toggleButton");                            // the horse: its teeth are not due yet, so not chosen
			UnityHost.RunFrames(10);
			// The window must list the price of a dentist visit for one horse, formatted as the
			// finance manager formats money.
			Assert.Contains(Shown<Window_HorseCareSelection>().GetComponentsInChildren<TMPro.TextMeshProUGUI>(true), t => t.text == FinanceManager.Do_FormatMoney(ScheduleManager_Doctor.Get_CostForVisit(HorseCareType.Dentist, 1)));
			Type("press acceptButton");
			FinishSpeech();
			Assert.Equal(HorseCareType.Dentist, Singleton<ScheduleManager_Doctor>.Instance.Get_VisitType(tomorrow));

			Call("hoofSmithButton");
			Answer("response_0");
			FinishSpeech();
			Assert.True(UnityHost.RunUntil(() => Shown<Window_HorseCareSelection>() != null, 300));
			Type("press toggleButton");
			UnityHost.RunFrames(10);
			Type("press acceptButton");
			FinishSpeech();
			// Only the bought horse's ID is scheduled for the hoofsmith tomorrow.
			Assert.Equal(new[] { horse.Get_ID() }, Singleton<ScheduleManager_Hoofsmith>.Instance.Get_HorsesToVisit(tomorrow));
			Call("hoofSmithButton");                               // booked for tomorrow: no second visit, only keep, change or cancel
			Answer("response_0");
			FinishSpeech();
			Assert.Null(Shown<Window_HorseCareSelection>());
			Assert.Equal(new[] { horse.Get_ID() }, Singleton<ScheduleManager_Hoofsmith>.Instance.Get_HorsesToVisit(tomorrow));

			Call("manuremanButton");
			Answer("response_0");
			FinishSpeech();
			Assert.True(UnityHost.RunUntil(() => Shown<Window_ManureStorageSelection>() != null, 300));
			UnityHost.RunFrames(10);
			Type("press acceptButton");                            // the storage more than half full is chosen
			FinishSpeech();
			Assert.True(Singleton<ScheduleManager_Manure>.Instance.Get_HasVisitScheduled(tomorrow));

			UnityHost.FrameDeltaTime = 0.1f;
			GameManager dayOne = UnityEngine.Object.FindAnyObjectByType<GameManager>();
			Assert.True(UnityHost.RunUntil(() => dayOne == null, 20000));
			UnityHost.RunFrames(120);
			// Reads the stabled horse again from HorseManager after the day change; Single
			// requires exactly one. The local functions below capture this variable, so they read
			// this object.
			horse = Singleton<HorseManager>.Instance.Get_StabledHorseData().Single();
			// Total minute steps of the care timer, or -1 when Get_TimerState returns false; a
			// larger value after the visits shows the timer moved on.
			int dentist() => horse.Get_TimerState(HorseCareType.Dentist, out _, out GameTime t) ? t.Get_TotalMinuteSteps() : -1;
			int hoofs() => horse.Get_TimerState(HorseCareType.HoofSmith, out _, out GameTime t) ? t.Get_TotalMinuteSteps() : -1;
			int dentistBefore = dentist(), hoofsBefore = hoofs();
			Instance_ManureStorage manure = Singleton<BuildingManager>.Instance.Get_Buildings<Instance_ManureStorage>().Single();
			Assert.True(manure.StoredAmount >= 60);
			Type("press continueButton");
			string[] visitors = { "doctor", "hoofsmith", CharacterIdentity.Manureman.Get_PrefabKey() };
			Assert.True(UnityHost.RunUntil(() => visitors.All(Touchable), 3000));                   // they come at six
			Assert.True(UnityHost.RunUntil(() => !visitors.Any(Touchable), 20000));                  // do their work and leave
			Assert.True(dentist() > dentistBefore);
			Assert.True(hoofs() > hoofsBefore);
			Assert.Equal(0, manure.StoredAmount);
			Assert.Equal(1, Singleton<ScheduleManager_Manure>.Instance.TotalVisits);
			Assert.Equal(1, Singleton<ScheduleManager_Doctor>.Instance.TotalHorsesHandledDentist);
			Assert.Equal(1, Singleton<ScheduleManager_Hoofsmith>.Instance.TotalHorsesHandled);
			// The manure removal record is compared by absolute value, so its sign does not
			// matter: 25 for the one visit.
			Assert.Equal(25, Math.Abs(Singleton<FinanceManager>.Instance.Get_FinancialHistory().Single(h => h.Type == FinancialHistoryType.Exp_Rec_ManureRemoval).Amount));
		}

		[Fact]
		public void HayOrder_OnTheComputer_TheDeliverymanComesTomorrowAndUnloadsIntoTheChosenStorage()
		{
			Start(backend.Url);
			Singleton<UnlockManager>.Instance.Do_AddUnlock(UnlockType.Service_Delivery);          // the third tutorial quest's reward
			// Starts building a storage that is only under construction today; the place button
			// then puts it down.
			Window_Shed.Do_Build(BuildingDatabase.Get_Entry("storage_0"), null, null, true);     // a storage, ready tomorrow
			UnityHost.RunFrames(120);
			Type("press placeButton");
			UnityHost.RunFrames(30);
			Assert.Single(Singleton<BuildingManager>.Instance.Get_Buildings<Instance_UnderConstruction>());

			int money = Singleton<FinanceManager>.Instance.Money, tomorrow = Singleton<TimeManager>.Instance.CurrentDay + 1;
			Type("touch computer");
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Computer>() != null, 120));
			UnityHost.RunFrames(30);
			Type("press startButton");
			UnityHost.RunFrames(30);
			Type("press openDeliveries");
			UnityHost.RunFrames(30);
			Type("press hay_30");                                                    // 30 kg x 0.142 x 0.95 bulk = 4
			Assert.DoesNotContain("cart_buyButton", Printed("buttons"));             // the cart screen's controls show once it opens
			Type("press buy_continueButton");
			UnityHost.RunFrames(30);
			Type("press cart_buyButton");
			UnityHost.RunFrames(30);
			Type("press yesButton");                                                 // no finished storage yet: order all the same
			UnityHost.RunFrames(30);
			// The 4 deducted matches the price worked out for the 30 kg of hay.
			Assert.Equal(money - 4, Singleton<FinanceManager>.Instance.Money);
			Assert.True(Singleton<ScheduleManager_Delivery>.Instance.Get_HasVisitScheduled(tomorrow));
			Type("press closeButton");

			UnityHost.FrameDeltaTime = 0.1f;
			GameManager dayOne = UnityEngine.Object.FindAnyObjectByType<GameManager>();
			Assert.True(UnityHost.RunUntil(() => dayOne == null, 20000));
			UnityHost.RunFrames(120);
			Type("press continueButton");
			Assert.True(UnityHost.RunUntil(() => Deliveryman() != null, 20000));
			UnityHost.FrameDeltaTime = 0.02f;
			TapAtTheHouse(CharacterIdentity.Deliveryman.Get_PrefabKey());
			FinishSpeech();
			// After the deliveryman's speech the delivery selector becomes active; touching the
			// storage by its name without the clone suffix picks it as the target.
			Assert.True(UnityHost.RunUntil(() => Singleton<DeliverySelector>.Instance.gameObject.activeSelf, 300));
			LookNorth();
			Instance_Storage storage = Singleton<BuildingManager>.Instance.Get_Buildings<Instance_Storage>().Single();
			Type("touch " + storage.name.Replace("(Clone)", ""));
			UnityHost.RunFrames(30);
			Assert.Equal(StorageType.Hay, storage.StoredType);
			// The 30 unloaded matches the 30 kg ordered.
			Assert.Equal(30, storage.StoredAmount);
			Assert.Equal(1, Singleton<ScheduleManager_Delivery>.Instance.TotalDeliveries);
			UnityHost.FrameDeltaTime = 0.1f;
			Assert.True(UnityHost.RunUntil(() => Deliveryman() == null, 20000));     // and he leaves
		}

		[Fact]
		public void DevMessage_ArrivesOnceAsALetter_ThePostmanBringsIt_TheMailboxReadsAndClaimsIt()
		{
			const string message = "devmessage-lotte-1";
			DataCraftStore store = DataCraftServer.StoreOf(backend.Url);
			// Creates the message with a reward of 1000 only if no node with this key is in the
			// store; the lock guards each access to the shared store.
			lock (store)
				if (store.Find("DevMessage", message) == null)                       // an earlier test's day took the seed's one
				{
					DcNode node = store.Create("DevMessage", message, "user", lotte);
					node.Fields.Add(new DcField { Key = "Message", Value = "Bedankt voor je foutmelding! Hier is een beloning." });
					node.Fields.Add(new DcField { Key = "Reward", Value = "1000" });
				}
			Start(backend.Url);

			UnityHost.FrameDeltaTime = 0.1f;                                       // the day ends: the message becomes tomorrow's letter
			GameManager dayOne = UnityEngine.Object.FindAnyObjectByType<GameManager>();
			Assert.True(UnityHost.RunUntil(() => dayOne == null, 20000));
			UnityHost.RunFrames(120);
			// After the day change the node is gone from the store, so the message has been taken
			// into the game.
			lock (store) Assert.Null(store.Find("DevMessage", message));
			int today = Singleton<TimeManager>.Instance.CurrentDay;
			// The letter is scheduled for today but not yet delivered, so nothing is unread.
			Assert.True(Singleton<ScheduleManager_Mail>.Instance.Get_HasVisitScheduled(today));
			Assert.False(Singleton<ScheduleManager_Mail>.Instance.Get_HasUnreadMail());

			Type("press continueButton");                                          // the postman brings it at 9-10
			Assert.True(UnityHost.RunUntil(() => Singleton<ScheduleManager_Mail>.Instance.Get_HasUnreadMail(), 20000));
			Instance_Mailbox mailbox = Singleton<BuildingManager>.Instance.Get_Buildings<Instance_Mailbox>().Single();
			Assert.True(mailbox.ExcIcon.gameObject.activeSelf);
			UnityHost.FrameDeltaTime = 0.02f;
			UnityHost.RunFrames(60);

			int money = Singleton<FinanceManager>.Instance.Money;
			Type("touch mailbox");
			UnityHost.RunFrames(60);
			Type("press openWindowButton");
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Mailbox>() != null, 120));
			UnityHost.RunFrames(30);
			// Presses the first button in the mailbox listing directly, the one that opens the
			// letter.
			ConsoleInput.Do_Press(Shown<Window_Mailbox_Listing>().GetComponentInChildren<MH_Button>());   // the letter
			UnityHost.RunFrames(30);
			// Reading the letter pays its reward of 1000 and clears the mailbox's exclamation
			// icon.
			Assert.Equal(money + 1000, Singleton<FinanceManager>.Instance.Money);
			Assert.Equal(LetterStatus.Read, Singleton<ScheduleManager_Mail>.Instance.Get_DeliveredMail().Single().Status);
			Assert.False(mailbox.ExcIcon.gameObject.activeSelf);
			Assert.Null(ConsoleInput.Get_Control("cleanUpButton"));                      // the letter's view hides the overview
			Type("press backButton");
			Type("press cleanUpButton");
			UnityHost.RunFrames(30);
			Type("press yesButton");
			UnityHost.RunFrames(30);
			// Cleaning up, confirmed with yes, empties the delivered mail.
			Assert.Empty(Singleton<ScheduleManager_Mail>.Instance.Get_DeliveredMail());
		}

		[Fact]
		public void Postman_WithoutAMailbox_WaitsMarkedAndLeavesWithAWarning()
		{
			Start(backend.Url);
			int today = Singleton<TimeManager>.Instance.CurrentDay;
			// Destroys the one mailbox of a new game; Single requires exactly one.
			Singleton<BuildingManager>.Instance.Do_DestroyInstance(Singleton<BuildingManager>.Instance.Get_Buildings<Instance_Mailbox>().Single());
			var letter = new Letter(today, "Klant", LocString.SKIP("Een brief"));
			// Dated today, so the postman's visit falls on this day.
			Singleton<ScheduleManager_Mail>.Instance.Do_SendLetterToDeliver(letter);
			Assert.True(Singleton<ScheduleManager_Mail>.Instance.Get_IsVisitingToday());    // planned for 9-10

			UnityHost.FrameDeltaTime = 0.1f;
			CharacterModel postman = null;
			// Keeps the found postman from inside the lambda; the icon search includes inactive
			// children, so the check can see it switch on.
			Assert.True(UnityHost.RunUntil(() => (postman = Postman()) != null && postman.GetComponentInChildren<ExclemationIcon>(true).gameObject.activeSelf, 20000));
			Assert.True(UnityHost.RunUntil(() => GameObject.Find("warningPopup") != null, 20000));   // two hours later: the warning
			UnityHost.FrameDeltaTime = 0.02f;
			UnityHost.RunFrames(150);
			Type("press closeWarningButton");
			Assert.True(UnityHost.RunUntil(() => Postman() == null, 3000));           // and he leaves
			// The letter ends up not delivered when no mailbox exists.
			Assert.Equal(LetterStatus.NotDelivered, letter.Status);

			Type("press historyButton");
			Assert.True(UnityHost.RunUntil(() => Shown<Window_NotificationHistory>() != null, 120));
			UnityHost.RunFrames(30);
			Assert.NotNull(Shown<NotificationHistoryListing>());
		}

		/// <summary>Taps a visitor who waits at the house until the speech opens, turning the camera so that the tap meets the visitor, not the boss beside him.</summary>
		static void TapAtTheHouse(string key) => Assert.True(UnityHost.RunUntil(() =>
		{
			// Tries only on every 100th frame, so each attempt has 99 frames to turn the camera
			// and open the speech; within 5000 frames that gives about 50 attempts, and a continue
			// button ends the wait.
			if (UnityEngine.Time.frameCount % 100 != 0) return false;
			TurnToSee(key);
			Type("touch " + key);
			return ConsoleInput.Get_Button("continueButton") != null;
		}, 5000));

		static CharacterModel Deliveryman() => UnityEngine.Object.FindObjectsByType<CharacterModel>(FindObjectsSortMode.None).FirstOrDefault(m => m.Get_PrefabKey() == CharacterIdentity.Deliveryman.Get_PrefabKey());

		static CharacterModel Postman() => UnityEngine.Object.FindObjectsByType<CharacterModel>(FindObjectsSortMode.None).FirstOrDefault(m => m.Get_PrefabKey() == "postman");

		/// <summary>
		/// True when any character model with this prefab key exists, active or not.
		/// </summary>
		static bool Touchable(string name) => UnityEngine.Object.FindObjectsByType<CharacterModel>(FindObjectsSortMode.None).Any(m => m.Get_PrefabKey() == name);
	}
}

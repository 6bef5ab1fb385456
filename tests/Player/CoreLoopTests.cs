using System;
using System.Linq;
using System.Reflection;
using MiriNor;
using SELTAVEL;
using Tests.Support;
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.Player.PlayedGame;
using ConsoleInput = Player.ConsoleInput;

namespace Tests.Player
{
	/// <summary>The core loop of a played day, driven through the Player's console: clock and fast forward, the end of the day,
	/// the resource bar, notifications, markers, analytics and loading a save.</summary>
	public class CoreLoopTests : PlayedGameTests
	{
		public CoreLoopTests(BackendFixture backend) : base(backend) { }

		/// <summary>
		/// GetField with DeclaredOnly does not return a base class's private fields, so every type
		/// up the chain is asked in turn. MissingFieldException names the runtime type when none
		/// declares the field. A wrong T throws InvalidCastException.
		/// </summary>
		static T Field<T>(object target, string name)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
				if (t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly) is FieldInfo f) return (T)f.GetValue(target);
			throw new MissingFieldException(target.GetType().Name, name);
		}

		/// <summary>
		/// Minute steps since midnight. With 4 steps per hour, step 2 of hour 7 gives 7 * 4 + 2 =
		/// 30. A difference of two readings counts the steps that passed, as long as midnight lies
		/// between neither.
		/// </summary>
		static int Steps(TimeManager time) => time.CurrentTime.Hour * TimeManager.minuteStepsPerHour + time.CurrentTime.MinuteStep;

		/// <summary>Listeners of the game's static events whose object was destroyed with the last day's scene.</summary>
		static string[] DestroyedListeners()
		{
			// These events are static and outlive the scene. A listener added by an object of the
			// last day stays on them unless that object took it off.
			var events = new (string name, UnityEngine.Events.UnityEventBase e)[] { ("onTimePauseChange", TimeManager.onTimePauseChange), ("onTimeMultiplierChange", TimeManager.onTimeMultiplierChange),
				("onNewMinuteStep", TimeManager.onNewMinuteStep), ("onNewHourStep", TimeManager.onNewHourStep), ("onStartOfDay", TimeManager.onStartOfDay), ("onEndOfDay", TimeManager.onEndOfDay),
				("onMoneyChange", FinanceManager.onMoneyChange), ("onSeasonSet", EnvironmentManager.onSeasonSet), ("onWindowAdded", SELTAVEL.WindowManager.onWindowAdded),
				("onLocalizationLoaded", LocalizationManager.onLocalizationLoaded), ("onStateChange", WallState.onStateChange) };
			// This reads UnityEventBase's private "listeners" field by reflection. The cast below
			// expects it to be a List<Delegate>.
			FieldInfo listeners = typeof(UnityEngine.Events.UnityEventBase).GetField("listeners", BindingFlags.Instance | BindingFlags.NonPublic);
			return events.SelectMany(e => ((System.Collections.Generic.List<Delegate>)listeners.GetValue(e.e))
				.Where(d => d.Target is UnityEngine.Object o && o == null).Select(d => e.name + ": " + d.Method.DeclaringType.Name + "." + d.Method.Name)).ToArray();
		}

		/// <summary>The errors logged since then, but the ground plane's missing LOD material ("lod, season": its materials are the world's part).</summary>
		static string[] Errors(int from) => UnityHost.Log.Skip(from).Where(l => (l.type == LogType.Error || l.type == LogType.Exception)
			&& !System.Text.RegularExpressions.Regex.IsMatch(l.message, @"^\d+, -?\d+$")).Select(l => l.message).ToArray();

		[Fact]
		public void ThreeDays_EachEndsSavedOnlineAndTheNextStartsWithoutStaleListeners()
		{
			Start(backend.Url);
			// Taking the count after Start keeps the start's own logs out of the counts below.
			int logFrom = UnityHost.Log.Count;
			// Longer frames bring 20:00 within the frame budget.
			UnityHost.FrameDeltaTime = 0.1f;
			for (int day = 1; day <= 3; day++)
			{
				GameManager today = UnityEngine.Object.FindAnyObjectByType<GameManager>();
				// The captured GameManager is destroyed with the day's scene, so Unity's == null
				// ends the wait. The next loop finds the new one.
				Assert.True(UnityHost.RunUntil(() => today == null, 20000));       // 20:00, the end-of-day screen, the save, the reload
				UnityHost.RunFrames(120);
				Assert.NotNull(Shown<EndOfDayScreen>());                            // the start-of-day screen
				// Days count from 0, as the template's CurrentDay of 0 shows, so after the first
				// end the day is 1.
				Assert.Equal(day, Singleton<TimeManager>.Instance.CurrentDay);
				Assert.Empty(DestroyedListeners());
				Type("press continueButton");
				// Input comes back only once the new day runs. Until then a press or a search
				// could hit the screen that is closing.
				Assert.True(UnityHost.RunUntil(() => InputManager.Instance.Get_CurrentInputPhase() != InputManager.InputPhase.DISABLED, 1200));
			}
			// One upload per ended day, three in all.
			Assert.Equal(3, UnityHost.Log.Skip(logFrom).Count(l => l.message == "SaveFile uploaded"));
			Assert.Equal(3, Events(backend.Url, "game_endofday").Length);       // the day's figures, pushed at each end of day
			Assert.Empty(Errors(logFrom));
		}

		/// <summary>What a save brings back: day, money, buildings where they stand, horses and the tutorial quest's state.</summary>
		static string Saved()
		{
			QuestManager quests = Singleton<QuestManager>.Instance;
			return string.Join("; ", new object[] { Singleton<TimeManager>.Instance.CurrentDay, Singleton<FinanceManager>.Instance.Money,
				string.Join(",", Singleton<BuildingManager>.Instance.Get_Instances().Select(b => b.TypeID + b.transform.position)), Singleton<HorseManager>.Instance.Get_HorseCount(),
				quests.Get_IsQuestTriggerable(Quest.tutorialStartQuestID), quests.Get_IsQuestActive(Quest.tutorialStartQuestID), quests.Get_IsQuestFinished(Quest.tutorialStartQuestID) });
		}

		[Fact]
		public void Save_NewGameFromTheTemplateThenTheOnlineSaveLoadsBackInANewRun()
		{
			var fresh = new BackendFixture();                                  // lotte without a save (it stays up: stopping it waits on the Player's open requests)
			Start(fresh.Url);
			Assert.Equal(new[] { "house", "shed_0", "board", "mailbox", "stable_small_0" }, Singleton<BuildingManager>.Instance.Get_Instances().Select(b => b.TypeID));
			Assert.Equal(25000, Singleton<FinanceManager>.Instance.Money);
			Assert.Equal(0, Singleton<TimeManager>.Instance.CurrentDay);
			Assert.False(global::Player.Prefabs.NewSaveFile().Get().Get_FirstSaveData(EventManager.dataKey, out _));   // the template has no event record
			Assert.DoesNotContain(UnityHost.Log, l => l.type == LogType.Exception);                                    // and loads without a crash

			UnityHost.FrameDeltaTime = 0.1f;
			GameManager dayOne = UnityEngine.Object.FindAnyObjectByType<GameManager>();
			Assert.True(UnityHost.RunUntil(() => dayOne == null, 20000));
			UnityHost.RunFrames(120);
			Type("press continueButton");
			Assert.True(UnityHost.RunUntil(() => InputManager.Instance.Get_CurrentInputPhase() != InputManager.InputPhase.DISABLED, 1200));
			// Saved() is read after the first night, with day two running, so it is what the
			// online save should bring back.
			string dayTwo = Saved();

			Start(fresh.Url);                                                  // a new run: the save games window loads the online save
			Assert.Equal(dayTwo, Saved());
			// CurrentDay comes first in the joined string, so "1; " shows that the loaded save is
			// the one after the first night.
			Assert.StartsWith("1; ", dayTwo);
		}

		/// <summary>The analytics events of that type the DataCraft replacement stored.</summary>
		static System.Text.Json.Nodes.JsonObject[] Events(string url, string type)
		{
			Backend.DataCraftStore store = Backend.DataCraftServer.StoreOf(url);
			// The key is matched without regard to case. The value is compared as text.
			lock (store) return store.Events.Where(e => e.Any(p => p.Key.Equals("type", StringComparison.OrdinalIgnoreCase) && p.Value?.ToString() == type)).ToArray();
		}

		[Fact]
		public void Analytics_TheSessionsEventsArePushedAndStored()
		{
			// The shared backend keeps events from earlier tests, so only a rise above this count
			// proves that this run pushed one.
			int before = Events(backend.Url, "gamesession_start").Length;
			Start(backend.Url);
			Assert.True(UnityHost.RunUntil(() => Events(backend.Url, "gamesession_start").Length > before, 600));
			Assert.NotEmpty(Events(backend.Url, "logged_in"));
		}

		[Fact]
		public void AWeek_TheWeeklyCostsShowAsNotificationsListedInTheHistoryAndTheCashChangesWithAPopup()
		{
			Start(new BackendFixture().Url);                                       // a save of its own (the backend stays up, see above)
			UnityHost.FrameDeltaTime = 0.5f;
			// On day 7 the loop stops without pressing continue, so the money is read just before
			// the press that starts day 8.
			while (Singleton<TimeManager>.Instance.CurrentDay < 7)                 // the week's costs are paid the morning of day 8
			{
				GameManager today = UnityEngine.Object.FindAnyObjectByType<GameManager>();
				Assert.True(UnityHost.RunUntil(() => today == null, 5000));
				UnityHost.RunFrames(60);
				if (Singleton<TimeManager>.Instance.CurrentDay < 7) Type("press continueButton");
			}
			// Shorter frames again, so the popups can be counted in frames before they close.
			UnityHost.FrameDeltaTime = 0.1f;
			ResourceDisplay cash = Field<ResourceDisplay>(Singleton<ResourceUI>.Instance, "cashDisplay");
			int money = Singleton<FinanceManager>.Instance.Money;
			Type("press continueButton");
			// It waits for the costs to be charged, which happens only after the press.
			Assert.True(UnityHost.RunUntil(() => Singleton<FinanceManager>.Instance.Money < money, 600));

			Assert.NotEmpty(UnityEngine.Object.FindObjectsByType<NotificationPopup>(FindObjectsSortMode.None).Where(p => p.isActiveAndEnabled));   // the costs' toasts
			Assert.NotNull(cash.GetComponentInChildren<MoneyPopup>());                 // the change's popup
			Assert.Equal(FinanceManager.Do_FormatMoney(Singleton<FinanceManager>.Instance.Money), Field<TextMeshProUGUI>(cash, "amountText").text);
			Assert.Equal(Singleton<LevelManager>.Instance.Get_Level().ToString(), Field<TextMeshProUGUI>(Field<ResourceDisplay>(Singleton<ResourceUI>.Instance, "levelDisplay"), "amountText").text);
			Assert.False(Field<ResourceDisplay>(Singleton<ResourceUI>.Instance, "strawDisplay").gameObject.activeSelf);   // no horses: no straw warning
			UnityHost.RunFrames(100);                                               // 5 s: they close
			Assert.Empty(UnityEngine.Object.FindObjectsByType<NotificationPopup>(FindObjectsSortMode.None).Where(p => p.isActiveAndEnabled));

			Type("press historyButton");
			UnityHost.RunFrames(10);
			Assert.Equal(2, Shown<Window_NotificationHistory>().GetComponentsInChildren<NotificationHistoryListing>().Length);   // energy and insurance
		}

		[Fact]
		public void Markers_TheBossShowsOneAndTakesATap()
		{
			Start(backend.Url);
			CharacterModel boss = null;
			// The assignment inside the condition keeps the found model, so the icon check and the
			// tap use the same boss.
			Assert.True(UnityHost.RunUntil(() => (boss = UnityEngine.Object.FindObjectsByType<CharacterModel>(FindObjectsSortMode.None).FirstOrDefault(m => m.Get_PrefabKey() == "boss")) != null
				&& Field<ExclemationIcon>(boss, "exclemationIcon").gameObject.activeSelf, 3000));   // he comes with a quest to give
			// This is checked before the tap, so the pause below can only come from the dialogue.
			Assert.False(Singleton<TimeManager>.Instance.IsTimePaused);

			Type("touch boss");
			UnityHost.RunFrames(120);

			Assert.True(Singleton<TimeManager>.Instance.IsTimePaused);          // his quest dialogue holds the time
		}

		[Fact]
		public void Time_ClockRunsFastForwardsWhileHeldAndPausesUnderTheNotificationHistory()
		{
			Start(backend.Url);
			TimeManager time = Singleton<TimeManager>.Instance;
			UnityHost.FrameDeltaTime = 0.1f;
			Assert.True(UnityHost.RunUntil(() => time.CurrentTime.Hour >= 7, 2000));
			TimeUI clock = Singleton<TimeUI>.Instance;
			Assert.Equal(time.CurrentTime.Hour.ToString("00"), Field<TextMeshProUGUI>(clock, "timeHourText").text);
			Assert.Equal(time.CurrentTime.Minute.ToString("00"), Field<TextMeshProUGUI>(clock, "timeMinuteText").text);

			int before = Steps(time);
			Type("hold timesFiveButton 3");                        // 30 frames of 0.1 s at x5: a step each 3 frames and the step's own frame
			Assert.InRange(Steps(time) - before, 6, 8);
			// The multiplier holds only while the button is held. It is back at 1 once the hold
			// ends.
			Assert.Equal(1f, time.TimeMultiplier);
			before = Steps(time);
			Type("hold timesTwoButton 3");
			Assert.InRange(Steps(time) - before, 3, 4);         // x1 would make 2
			Assert.Equal(1f, time.TimeMultiplier);

			Type("press historyButton");                            // the notification history, a window that pauses time
			UnityHost.RunFrames(10);
			Assert.NotNull(Shown<Window_NotificationHistory>());
			Assert.True(time.IsTimePaused);
			before = Steps(time);
			UnityHost.RunFrames(100);
			// No step passes during the 100 paused frames.
			Assert.Equal(before, Steps(time));
			Type("press closeButton");
			UnityHost.RunFrames(30);
			Assert.False(time.IsTimePaused);
			Assert.Null(ConsoleInput.Get_Control("timesFiveButton"));              // the pause hid fast forward
			Type("press fastForwardButton");                                    // the HUD's button shows it again
			UnityHost.RunFrames(5);
			before = Steps(time);
			Type("hold timesFiveButton 3");
			Assert.InRange(Steps(time) - before, 6, 8);
		}

		/// <summary>Ends the played day at 20:00 and starts the next one from the start-of-day screen.</summary>
		static void NextDay()
		{
			GameManager today = UnityEngine.Object.FindAnyObjectByType<GameManager>();
			Assert.True(UnityHost.RunUntil(() => today == null, 20000));
			UnityHost.RunFrames(120);
			Type("press continueButton");
		}

		[Fact]
		public void Notifications_ACustomerWhoLeavesInTheMorningRaisesAWarningThatHoldsTheDayClosesAndIsListed()
		{
			Start(new BackendFixture().Url);
			var rider = new CustomerData(CustomerType.Rider, 0);                  // a rider who complained more than allowed (days of complaints in play, so game calls)
			Singleton<CustomerManager>.Instance.Do_AcceptNewCustomer(rider, null);
			rider.Do_Complain(ComplaintType.Unaffordable, LocString.SKIP("Te duur"), 11, false);
			Singleton<UnlockManager>.Instance.Do_AddUnlock(UnlockType.Customers_Pension);
			UnityHost.FrameDeltaTime = 0.1f;
			NextDay();                                                             // the next morning the rider leaves
			// At 0.02 s a frame, the first close comes 0.2 s after the 10 frames and is refused.
			// After 100 more, 2.2 s have passed and the close is taken.
			UnityHost.FrameDeltaTime = 0.02f;

			GameObject popup = Field<GameObject>(Singleton<NotificationManager>.Instance, "warningPopup");
			Assert.True(UnityHost.RunUntil(() => popup.activeSelf, 120));
			Assert.Empty(Singleton<CustomerManager>.Instance.Get_Customers(CustomerType.Rider));
			Assert.True(Singleton<TimeManager>.Instance.IsTimePaused);
			Type("press closeWarningButton");                                      // not yet: it takes a close after 2 s
			UnityHost.RunFrames(10);
			Assert.True(popup.activeSelf);
			UnityHost.RunFrames(100);
			Type("press closeWarningButton");
			UnityHost.RunFrames(10);
			Assert.False(popup.activeSelf);
			Assert.False(Singleton<TimeManager>.Instance.IsTimePaused);

			Type("press historyButton");
			UnityHost.RunFrames(10);
			// Single: the warning is the only entry in the history, and it must show as a warning,
			// not as an info.
			NotificationHistoryListing listing = Shown<Window_NotificationHistory>().GetComponentsInChildren<NotificationHistoryListing>().Single();
			Assert.True(Field<GameObject>(listing, "warningObject").activeSelf);
			Assert.False(Field<GameObject>(listing, "infoObject").activeSelf);
		}

		[Fact]
		public void HorsesOfTheTutorial_NextMorningTheStrawBarWarnsAndTheStableShowsAMarkerThatTakesATap()
		{
			Start(new BackendFixture().Url);
			UnityHost.FrameDeltaTime = 0.1f;
			UnityHost.RunFrames(200);                                              // the boss walks in with his two horses
			Type("touch boss");
			UnityHost.RunFrames(60);
			// At most 30 presses. A response is chosen whenever the dialogue offers one, otherwise
			// it goes on.
			for (int i = 0; i < 30 && global::Player.ConsoleInput.Get_Button("continueButton") != null; i++)
			{
				Type(global::Player.ConsoleInput.Get_Button("response_0") != null ? "press response_0" : "press continueButton");
				UnityHost.RunFrames(30);
			}
			for (int i = 0; i < 2; i++)
			{
				// Sorting by name makes the pick repeatable. Taking the first stable with room
				// sends the second horse to the next free one.
				DragCameraOnto(UnityEngine.Object.FindObjectsByType<HorseArea_Stable>(FindObjectsSortMode.None).OrderBy(b => b.name).First(b => b.Get_HasRoom()));
				Type("press placeButton");
				UnityHost.RunFrames(60);
			}
			Assert.Equal(2, Singleton<HorseManager>.Instance.Get_HorseCount());
			ResourceDisplay straw = Field<ResourceDisplay>(Singleton<ResourceUI>.Instance, "strawDisplay");
			Assert.False(Field<bool>(straw, "isGivingWarning"));                   // no straw, but no check before the next session

			NextDay();
			Assert.True(UnityHost.RunUntil(() => InputManager.Instance.Get_CurrentInputPhase() != InputManager.InputPhase.DISABLED, 1200));
			// The day's scene was reloaded, so the display is fetched again rather than read from
			// the old scene's object.
			straw = Field<ResourceDisplay>(Singleton<ResourceUI>.Instance, "strawDisplay");
			Assert.True(Field<bool>(straw, "isGivingWarning"));                    // 0 straw below two horses' 24
			Assert.True(straw.gameObject.activeSelf);
			Assert.Equal("0", Field<TextMeshProUGUI>(straw, "amountText").text);

			Instance_Stable stable = Singleton<BuildingManager>.Instance.Get_Buildings<Instance_Stable>().Single();
			Assert.True(UnityHost.RunUntil(() => stable.ExcIcon.gameObject.activeSelf, 3000));   // the horses' care runs out: the stable's marker
			Assert.Contains(Singleton<HorseManager>.Instance.Get_StabledHorseData(), h => h.Get_ExclemationState() != ExclemationState.NONE);
			Type("touch stable_small_0");
			UnityHost.RunFrames(30);
			Assert.NotNull(global::Player.ConsoleInput.Get_Button("openWindowButton"));           // the tap opens the stable's radial menu
		}
	}
}

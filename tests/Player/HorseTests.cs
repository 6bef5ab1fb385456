using System;
using System.IO;
using System.Linq;
using Backend;
using MiriNor;
using SELTAVEL;
using Tests.Support;
using UnityEngine;
using Xunit;
using static Tests.Player.PlayedGame;
using ConsoleInput = Player.ConsoleInput;

namespace Tests.Player
{
	/// <summary>The horse jobs as a player does them: buying from the board, care, paddock, the horse window, rent and the lost-horse repair.</summary>
	public class HorseTests : PlayedGameTests
	{
		public HorseTests(BackendFixture backend) : base(backend)
		{
			RemoveTheSave();   // a new game unless the test saves one
		}

		static HorseManager Horses => Singleton<HorseManager>.Instance;
		static int Money => Singleton<FinanceManager>.Instance.Money;

		/// <summary>Lotte's online save before she logs in: the new game's template with the data a stable further on holds.</summary>
		internal static void SaveOnline(string backendUrl, params SaveFileData[] data)
		{
			// Every save starts from the new game's template copied beside the test binaries.
			SaveFile save = JsonUtility.FromJson<SaveFile>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "NewGame", "newSaveFile.json")));
			// New ids start at 100, above the ids 50 to 71 that these tests give their buildings
			// and horses, so nothing the game creates takes one of them.
			save.Do_PutData(Data("idgenerator", ("nextid", "100")));
			// Stable contents are not saved as an entry of their own: their value is written into
			// the template's one stable_small_0 building, and Single throws if the template holds
			// none or several.
			save.Do_AddData(data.Where(d => d.Get_Key() != "stabled_horses"));
			// Only entries keyed stabled_horses are handled here.
			foreach (SaveFileData boxes in data.Where(d => d.Get_Key() == "stabled_horses"))          // the template's stable holds these horses
				save.Get_AllSaveData("building").Single(b => b.Get_Value("type") == "stable_small_0").Do_PutValue(new SaveFileValue("stabled_horses", boxes.Get_Value("value")));
			DataCraftStore store = DataCraftServer.StoreOf(backendUrl);
			// The user and its file are changed only under the store's lock.
			lock (store)
			{
				DcNode user = store.Find("User", lotte) ?? store.Create("User", lotte, "user", lotte);
				// The old Save field is dropped first, so the user holds exactly one save, and a
				// second call replaces the first rather than adding to it.
				user.Fields.RemoveAll(f => f.Key == "Save");
				user.Fields.Add(new DcField { Key = "Save", ValueType = "File", Value = store.AddFile(SaveFile.saveFileName, "application/json", SaveFile.Do_SerializeToBytes(save)).Value });
			}
		}

		internal static SaveFileData Data(string key, params (string key, string value)[] values) => new SaveFileData(key, values.Select(v => new SaveFileValue(v.key, v.value)));

		static SaveFileData Paddock() => Data("building", ("id", "50"), ("type", "paddock_small_0"), ("buildtime", "-1"), ("buildtype", ""), ("x", "2"), ("y", "-2"), ("r", "0"));

		/// <summary>A horse of the stable as saved (its care timers as a new horse's).</summary>
		static SaveFileData Horse(int id, HorseType type, int variant, int unclaimedRent = 0, string key = HorseData_Stabled.dataKey) => Data(key, ("id", id.ToString()), ("variant", variant.ToString()),
			("gender", "1"), ("name", "Bella"), ("type", ((int)type).ToString()), ("productivity", "2"), ("joined_since", "0"), ("unclaimed_money", unclaimedRent.ToString()));

		/// <summary>The stable further on: horses bought on the board (an unlock of level 5) and the board filled as the day's end fills it.</summary>
		internal static void BoardOpen()
		{
			Singleton<UnlockManager>.Instance.Do_AddUnlock(UnlockType.Horses_Buy);
			// Ending the current day fills the board with horses for sale.
			Horses.On_EndOfDay(Singleton<TimeManager>.Instance.CurrentDay);
		}

		/// <summary>Picks the board's first horse and says yes to its price: the placer holds it over the stable.</summary>
		static void PickFromTheBoard()
		{
			Type("touch board");
			UnityHost.RunFrames(60);
			Type("press openWindowButton");
			UnityHost.RunFrames(30);
			Type("press selectButton");
			UnityHost.RunFrames(30);
			Type("press okayButton");
			UnityHost.RunFrames(120);
		}

		/// <summary>Buys the board's first horse and places it in the stable's first free box; returns that box.</summary>
		internal static HorseArea_Stable BuyHorse()
		{
			// The box is chosen before the placer opens, in name order so every run takes the same
			// one; First throws if no box has room.
			HorseArea_Stable box = UnityEngine.Object.FindObjectsByType<HorseArea_Stable>(FindObjectsSortMode.None).OrderBy(b => b.name).First(b => b.Get_HasRoom());
			PickFromTheBoard();
			DragCameraOnto(box);
			Type("press placeButton");
			UnityHost.RunFrames(60);
			return box;
		}

		/// <summary>Taps a horse by its name in "objects": its radial menu opens.</summary>
		static void TapHorse(Instance_Horse horse)
		{
			// Instantiated horses carry "(Clone)" in their object name, and the name typed must
			// not.
			Type("touch " + horse.name.Replace("(Clone)", ""));
			UnityHost.RunFrames(60);
		}

		[Fact]
		public void BoardBuy_PlacesTheHorseInAFreeBox_AndChargesTheShownPrice()
		{
			Start(backend.Url);
			BoardOpen();
			UnityHost.RunFrames(30);
			Type("touch board");
			UnityHost.RunFrames(60);
			Type("press openWindowButton");
			UnityHost.RunFrames(30);
			Window_Board_Listing[] listings = UnityEngine.Object.FindObjectsByType<Window_Board_Listing>(FindObjectsSortMode.None);
			// There is one listing for each horse for sale.
			Assert.Equal(Horses.Get_AvailableHorseData().Count(), listings.Length);
			// The price is read now, because the bought horse leaves the list.
			HorseData_Available shown = Horses.Get_AvailableHorseData().First();
			int money = Money, listed = listings.Length;
			Type("press selectButton");                            // the first listing: a popup asks to buy it for its price
			UnityHost.RunFrames(30);
			Type("press okayButton");                              // the placer holds the horse over the stable
			UnityHost.RunFrames(120);
			Type("press cancelButton");                            // cancelled: nothing bought
			UnityHost.RunFrames(30);
			Assert.Equal(money, Money);
			Assert.Equal(listed, Horses.Get_AvailableHorseData().Count());

			PickFromTheBoard();
			Vector2Int at = Singleton<GridManager>.Instance.Get_WorldPositionToGridPosition(Singleton<CameraControls>.Instance.transform.position);
			// This moves the camera, and with it the placer, three cells off the stable.
			Type($"drag {at.x + 3} {at.y} {at.x} {at.y}");         // the placer beside the stable
			UnityHost.RunFrames(30);
			Type("press placeButton");                             // no box under the placer: refused
			UnityHost.RunFrames(30);
			Assert.Equal(0, Horses.Get_HorseCount());
			Instance_Stable stable = Singleton<BuildingManager>.Instance.Get_Buildings<Instance_Stable>().Single();
			HorseArea_Stable box = stable.GetComponentInChildren<HorseArea_Stable>();
			DragCameraOnto(box);
			Type("press placeButton");
			UnityHost.RunFrames(60);
			Assert.Equal(1, Horses.Get_HorseCount());
			Assert.Equal(box.Get_Horse().Get_HorseData(), Horses.Get_StabledHorseData().Single());
			Assert.Equal(money - shown.Price, Money);            // the price the board showed
			Assert.Equal(listed - 1, Horses.Get_AvailableHorseData().Count());

			PickFromTheBoard();                                    // a second horse over the taken box: refused
			DragCameraOnto(box);
			Type("press placeButton");
			UnityHost.RunFrames(30);
			Assert.Equal(1, Horses.Get_HorseCount());
		}
	
		[Fact]
		public void Care_FromTheRadialMenu_ResetsTheTimers_ThatCountDownAndAreSaved()
		{
			SaveOnline(backend.Url, Data("building", ("id", "50"), ("type", "storage_0"), ("buildtime", "-1"), ("buildtype", ""), ("x", "2"), ("y", "-2"), ("r", "0"), ("storagetype", "1"), ("storedamount", "30")),
				Data("building", ("id", "51"), ("type", "manure_0"), ("buildtime", "-1"), ("buildtype", ""), ("x", "8"), ("y", "-2"), ("r", "0"), ("storedamount", "0")));
			Start(backend.Url);
			BoardOpen();
			Instance_Horse horse = BuyHorse().Get_Horse();
			HorseData_Stabled data = horse.Get_HorseData();
			// This gives -1 when the horse has no brush timer.
			int brushTimer() => data.Get_TimerState(HorseCareType.Brush, out _, out GameTime t) ? t.Get_TotalMinuteSteps() : -1;
			Assert.Equal(0, Horses.Get_CaredForHorsesByPlayer());

			Assert.True(data.Get_TimerState(HorseCareType.Brush, out HorseCarePhase phase, out _));
			Assert.Equal(HorseCarePhase.Satisfied, phase);                         // a bought horse comes brushed, until the next day
			// For example, at hour 8 this gives (20 - 2 - 8 + 10) * 6 + 1 = 121 steps; the range
			// allows 2 fewer and 6 more.
			int untilTomorrow = (20 - 2 - Singleton<TimeManager>.Instance.CurrentTime.Hour + 10) * 6 + 1;
			Assert.InRange(brushTimer(), untilTomorrow - 2, untilTomorrow + 6);
			TapHorse(horse);
			Assert.Contains("brushContextButton/brushContextButton (disabled)", Printed("buttons"));
			Type("press brushContextButton");                                      // satisfied care is switched off in the menu
			UnityHost.RunFrames(30);
			Assert.Equal(0, Horses.Get_CaredForHorsesByPlayer());
			int brushed = brushTimer();
			UnityHost.FrameDeltaTime = 0.1f;
			// A larger frame step moves game time faster, so the timer ticks within the frame
			// limit; it is set back after the day ends.
			Assert.True(UnityHost.RunUntil(() => brushTimer() < brushed, 3000));        // counts down by the minute steps

			var save = new SaveFile();
			Horses.Do_WriteData(save);
			Assert.True(save.Get_FirstSaveData(HorseData_Stabled.dataKey, out SaveFileData saved));
			// The timer is read with no frame run since the write, so the saved steps must match
			// exactly.
			Assert.EndsWith($"&&{(int)HorseCarePhase.Satisfied}&&{brushTimer()}", saved.Get_Value("care_Brush", ""));

			GameManager dayOne = UnityEngine.Object.FindAnyObjectByType<GameManager>();      // the next day food and manure are due
			// The day's GameManager is destroyed when the day ends, which Unity's null check sees.
			Assert.True(UnityHost.RunUntil(() => dayOne == null, 20000));
			UnityHost.RunFrames(120);
			Type("press continueButton");
			UnityHost.FrameDeltaTime = 1f / 60f;
			data = Horses.Get_StabledHorseData().Single();
			Assert.True(Horses.Get_Instance(data.Get_ID(), out horse));
			HorseCarePhase phaseOf(HorseCareType care) => data.Get_TimerState(care, out HorseCarePhase p, out _) ? p : HorseCarePhase.NONE;
			Assert.True(UnityHost.RunUntil(() => phaseOf(HorseCareType.PrimaryFood) == HorseCarePhase.NeedsAttention, 600));
			Assert.Equal(HorseCarePhase.NeedsAttention, phaseOf(HorseCareType.PrimaryFood));
			Assert.Equal(HorseCarePhase.NeedsAttention, phaseOf(HorseCareType.RemoveManure));
			Instance_Storage hay = Singleton<BuildingManager>.Instance.Get_Buildings<Instance_Storage>().Single();
			Instance_ManureStorage manure = Singleton<BuildingManager>.Instance.Get_Buildings<Instance_ManureStorage>().Single();
			int bales = hay.StoredAmount, dung = manure.StoredAmount;
			// This leaves 5 bales, fewer than the 10 that one feed takes.
			hay.Do_SubtractResource(bales - 5);                    // too little hay for a feed: refused, and none is taken
			TapHorse(horse);
			Type("press foodContextButton");
			UnityHost.RunFrames(30);
			Assert.Equal(HorseCarePhase.NeedsAttention, phaseOf(HorseCareType.PrimaryFood));
			Assert.Equal(5, hay.StoredAmount);
			// The refusal is dismissed before the hay is put back, so the next feed finds enough.
			Type("press okayButton");
			hay.Do_AddResource(bales - 5);
			UnityHost.RunFrames(30);
			TapHorse(horse);
			Type("press foodContextButton");                       // fed from the hay storage
			UnityHost.RunFrames(30);
			Type("press manureContextButton");                     // mucked out into the manure storage
			UnityHost.RunFrames(30);
			Assert.Equal(HorseCarePhase.Satisfied, phaseOf(HorseCareType.PrimaryFood));
			Assert.Equal(HorseCarePhase.Satisfied, phaseOf(HorseCareType.RemoveManure));
			Assert.Equal(1, Horses.Get_CaredForHorsesByPlayer());
			Type("press foodContextButton");                       // fed once: not again that day
			UnityHost.RunFrames(30);
			// The one feed took 10 bales, and the refused and repeated feeds took none; mucking
			// out added 8.
			Assert.Equal(bales - 10, hay.StoredAmount);
			Assert.Equal(dung + 8, manure.StoredAmount);

			Singleton<HorseContextMenu>.Instance.Do_CloseUI();
			UnityHost.RunFrames(60);
			Type("touch phone");                                   // the hoofsmith's care window lists the horse and its state
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Phone>() != null, 120));
			UnityHost.RunFrames(30);
			Type("press hoofSmithButton");
			Assert.True(UnityHost.RunUntil(() =>
			{
				if (Shown<Window_HorseCareSelection>() != null) return true;
				// Every 20 frames it answers the first response if one is offered, else moves the
				// speech on, until the care window shows.
				if (UnityEngine.Time.frameCount % 20 == 0) Type(ConsoleInput.Get_Button("response_0") != null ? "press response_0" : "press continueButton");
				return false;
			}, 2000));
			UnityHost.RunFrames(30);
			Window_HorseCareSelection_Listing listing = Shown<Window_HorseCareSelection_Listing>();
			Assert.Equal(data.Get_ID(), listing.HorseID);
			Assert.False(listing.IsSelected);                      // shod a day ago: not due
			Assert.Contains(listing.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true), t => t.text == data.Name);
		}
	
		[Fact]
		public void Paddock_HorseGoesOutAndComesBackIn()
		{
			SaveOnline(backend.Url, Paddock());
			Start(backend.Url);
			BoardOpen();
			HorseArea_Stable box = BuyHorse();
			Instance_Horse horse = box.Get_Horse();
			Instance_Paddock paddock = Singleton<BuildingManager>.Instance.Get_Buildings<Instance_Paddock>().Single();

			TapHorse(horse);
			Type("press outsideContextButton");                    // the placer takes the horse to a paddock
			UnityHost.RunFrames(120);
			DragCameraOnto(paddock.GetComponentInChildren<HorseArea_Outside>());
			Type("press placeButton");
			UnityHost.RunFrames(60);
			Assert.True(horse.Get_IsOutside(out HorseArea_Outside outside));
			Assert.Equal(1, paddock.Get_HorseCount());
			Type("touch paddock_small_0");
			UnityHost.RunFrames(60);
			Type("press openWindowButton");
			UnityHost.RunFrames(30);
			Assert.NotNull(Shown<Window_Paddock>());
			UnityHost.RunFrames(30);
			Type("press closeButton");
			UnityHost.RunFrames(30);

			TapHorse(horse);
			Type("press outsideContextButton");                    // and back in its box
			UnityHost.RunFrames(60);
			Assert.False(horse.Get_IsOutside(out _));
			Assert.Equal(0, paddock.Get_HorseCount());
			// Back in, the horse is parented to its box again.
			Assert.Equal(box.transform, horse.transform.parent);
		}
	
		[Fact]
		public void HorseWindow_ShowsTheHorse_AndSellsIt()
		{
			Start(backend.Url);
			BoardOpen();
			HorseArea_Stable box = BuyHorse();
			HorseData_Stabled data = box.Get_Horse().Get_HorseData();

			TapHorse(box.Get_Horse());
			Type("press infoContextButton");
			UnityHost.RunFrames(60);
			Window_Horse window = Shown<Window_Horse>();
			Assert.NotNull(window);
			string[] texts = window.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).Select(t => t.text).ToArray();
			Assert.Contains(data.Name, texts);
			Assert.Contains(data.Get_RideProductivity().ToString(), texts);
			Assert.Null(ConsoleInput.Get_Control("cancelContractButton"));               // her own horse: the pension info is hidden

			int money = Money, price = Horses.Get_HorseSellPrice(data);
			// For example, a base productivity of 2 sells for 600.
			Assert.Equal(data.BaseProductivity * 300, price);
			Type("press sellHorseButton");                         // a popup asks to sell it for its price
			UnityHost.RunFrames(30);
			Type("press okayButton");
			UnityHost.RunFrames(60);
			Assert.Equal(money + price, Money);
			Assert.Equal(0, Horses.Get_HorseCount());
			Assert.True(box.Get_HasRoom());
			Assert.Null(Shown<Window_Horse>());
		}
	
		[Fact]
		public void StableRent_SetInTheStableWindow_AndTheMoneyBagCollectedByATap()
		{
			// Horse 60 is saved with 50 unclaimed rent, and the stable reports it as its own
			// unclaimed money.
			SaveOnline(backend.Url, Horse(60, HorseType.Pension, 2, unclaimedRent: 50), Data("stabled_horses", ("value", "4;;60&&0&&0&&0")));
			Start(backend.Url);
			Instance_Stable stable = Singleton<BuildingManager>.Instance.Get_Buildings<Instance_Stable>().Single();
			Assert.Equal(50, stable.Get_UnclaimedMoney());

			Type("touch stable_small_0");
			UnityHost.RunFrames(60);
			Type("press openWindowButton");
			UnityHost.RunFrames(30);
			Assert.NotNull(Shown<Window_Stable>());
			Type("set rentSlider 0.5");                            // the box rent: half of the slider's €60
			UnityHost.RunFrames(30);
			Assert.Equal(30, stable.BoxDailyRent);
			// The window shows the rent both with and without VAT.
			int vat = VAT.Get_VAT(30, VAT.Get_Type(FinancialHistoryType.Inc_Rec_Pension), true, out int excVat);
			string[] texts = Shown<Window_Stable>().GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).Select(t => t.text).ToArray();
			Assert.Contains(FinanceManager.Do_FormatMoney(vat), texts);
			Assert.Contains(FinanceManager.Do_FormatMoney(excVat), texts);
			Type("press closeButton");
			UnityHost.RunFrames(30);

			int money = Money;
			Type("touch moneyBag");                                // the bag over the box holds the rent
			UnityHost.RunFrames(30);
			Assert.Equal(money + 50, Money);
			Assert.Equal(0, stable.Get_UnclaimedMoney());
			// The inactive bag is found only because inactive children are included.
			Assert.False(stable.GetComponentInChildren<MoneyBag>(true).gameObject.activeSelf);
		}
	
		[Fact]
		public void GhostHorses_AtTheStartOfDay_AreLost_ShownAndPlacedAgain_AndKeptAsLostWhenNotPlaced()
		{
			SaveOnline(backend.Url, Horse(70, HorseType.Personal, 3), Horse(71, HorseType.Personal, 4, key: "horses_lost"));
			// Start throws while the lost-horse popup holds the day, and the test goes on from
			// that popup.
			Assert.Throws<InvalidOperationException>(() => Start(backend.Url));     // horse 70 has no box: lost with 71, and a popup holds the day
			Assert.NotNull(Shown<Window_Popup>());
			Assert.Equal(0, Horses.Get_HorseCount());
			UnityHost.RunFrames(30);
			Type("press okayButton");
			UnityHost.RunFrames(120);
			// No box holds a horse yet, so the first box by name has room.
			HorseArea_Stable box = UnityEngine.Object.FindObjectsByType<HorseArea_Stable>(FindObjectsSortMode.None).OrderBy(b => b.name).First();
			DragCameraOnto(box);
			Type("press placeButton");                             // the first is placed again
			UnityHost.RunFrames(120);
			Assert.Equal(1, Horses.Get_HorseCount());
			Assert.Equal(box.Get_Horse().Get_HorseData(), Horses.Get_StabledHorseData().Single());
			Type("press cancelButton");                            // the second is not
			UnityHost.RunFrames(30);

			var save = new SaveFile();
			Horses.Do_WriteData(save);
			Assert.Equal(new[] { box.Get_HorseID().Get_IntValue().ToString() }, save.Get_AllSaveData(HorseData_Stabled.dataKey).Select(d => d.Get_Value("id")));
			Assert.Single(save.Get_AllSaveData("horses_lost"));
			// The horse left in the lost list is the one not placed.
			Assert.NotEqual(box.Get_HorseID().Get_IntValue().ToString(), save.Get_AllSaveData("horses_lost").Single().Get_Value("id"));
		}
	
		[Fact]
		public void Unicorn_TheUnlockPutsItOnTheBoard_AndItsQuestCountsIt()
		{
			Start(backend.Url);
			Singleton<UnlockManager>.Instance.Do_AddUnlock(UnlockType.Horses_Buy);
			Singleton<UnlockManager>.Instance.Do_AddUnlock(UnlockType.Horses_Unicorn);   // as the unlock (level 7) gives it
			// Without the day's end filling the board, the unicorn is its only horse.
			HorseData_Available unicorn = Horses.Get_AvailableHorseData().Single();
			Assert.Equal(0, unicorn.Variant);
			Assert.True(Singleton<QuestManager>.Instance.Get_IsQuestTriggerable("quest_horses_unicorn"));
			QuestObjective counted = Quest.Get_Quest("quest_horses_unicorn").objectives.Single();
			// The quest objective completes only once the unicorn is bought.
			Assert.False(counted.Get_IsComplete());

			int money = Money;
			Instance_Horse horse = BuyHorse().Get_Horse();
			Assert.Equal("horse_0", horse.Get_PrefabKey());
			Assert.Equal(money - unicorn.Price, Money);
			// This counts horses of variant 0, the unicorn's.
			Assert.Equal(1, Horses.Get_HorseCount(0));
			Assert.True(counted.Get_IsComplete());
		}
	}
}

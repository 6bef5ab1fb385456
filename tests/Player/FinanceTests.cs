using System;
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
	/// <summary>The finance jobs played from the Player: money and VAT, the week's costs, the income statement and the bank on the computer, charts.</summary>
	public class FinanceTests : PlayedGameTests
	{
		public FinanceTests(BackendFixture backend) : base(backend) { }

		/// <summary>A day played to its end leaves lotte's save online: each test starts a new game.</summary>
		public override void Dispose()
		{
			base.Dispose();
			RemoveTheSave();
		}

		static FinanceManager finance => Singleton<FinanceManager>.Instance;

		/// <summary>Plays on (game time fast) until that day has begun, pressing continue on each morning's screen.</summary>
		static void PlayUntilDay(int day)
		{
			UnityHost.FrameDeltaTime = 1f;
			// While a day reloads there is no TimeManager instance, and input stays disabled until
			// the day runs. Both keep the loop going.
			while (Singleton<TimeManager>.Instance == null || Singleton<TimeManager>.Instance.CurrentDay < day || InputManager.Instance.Get_CurrentInputPhase() == InputManager.InputPhase.DISABLED)
			{
				// On a timeout, the message lists the buttons that were active, to show where the
				// game got stuck.
				Assert.True(UnityHost.RunUntil(() => ConsoleInput.Get_Button("continueButton") != null || (Singleton<TimeManager>.Instance?.CurrentDay >= day && InputManager.Instance.Get_CurrentInputPhase() != InputManager.InputPhase.DISABLED), 4000), "the next morning: " + string.Join(", ", UnityEngine.Object.FindObjectsByType<MH_Button>(FindObjectsSortMode.None).Where(b => b.isActiveAndEnabled).Select(b => b.name)));
				if (ConsoleInput.Get_Button("continueButton") != null) { Type("press continueButton"); UnityHost.RunFrames(30); }
			}
		}

		/// <summary>One played run of a week (lotte's save on one backend): on day 1 a mortgage from the bank, taken with the slider and kept over
		/// the night while the offered interest drifts, and a storage built on it (job 4); a pension customer's horse in a box, its rent collected
		/// from the money bag the next morning with its 13.6% VAT, on the resource bar (job 1); at the week's end the buildings' energy and insurance
		/// and the mortgage's interest charged with their 21% VAT (job 2); the income statement on the computer shows the full week before (job 3).</summary>
		[Fact]
		public void Bank_WeekEnd_IncomeStatement_Played()
		{
			Start(backend.Url);
			UnlockManager.Instance.Do_AddUnlock(UnlockType.Financial_Mortgage);   // earned with talent points
			UnlockManager.Instance.Do_AddUnlock(UnlockType.Buildings_Storage);
			int before = finance.Money;

			Type("press tabletButton");
			UnityHost.RunFrames(30);
			Type("press startButton");
			UnityHost.RunFrames(30);
			Type("press openFinancials");
			UnityHost.RunFrames(30);
			Assert.True(Shown<Computer_IncomeStatement>().transform.Find("noStatementObject").gameObject.activeSelf);   // no full week yet
			string interestDay1 = TakeMortgage("0.5");                         // 20 steps of €10.000 over €100.000
			Assert.Equal(FinanceManager.Do_FormatMoney(300000), Text("newMortgageAmountText"));
			Assert.Equal(300000, finance.Get_Mortgages().Single().AmountTotal);
			Assert.Equal(FinanceManager.Do_FormatMoney(300000), Text("openTotalText"));
			Assert.Equal(FinanceManager.Do_FormatMoney(300000), Text("mortgageDisplay", "amountText"));
			Assert.False(finance.Get_CanGetNewMortgage());                      // a week between two mortgages
			Type("press screenPowerButton");
			UnityHost.RunFrames(30);
			BuildOnTheMortgage("storage_0", 4, 6);                              // €10.000, all of it on the mortgage
			Assert.Equal(290000, finance.Get_Mortgages().Single().AmountLeft);
			// The storage was paid entirely from the mortgage, so the cash has not changed.
			Assert.Equal(before, finance.Money);

			var customer = new CustomerData(CustomerType.Pension, 1);
			Singleton<CustomerManager>.Instance.Do_AcceptNewCustomer(customer, null);   // a walk-in said yes to
			UnityHost.RunFrames(120);
			HorseArea_Stable box = UnityEngine.Object.FindObjectsByType<HorseArea_Stable>(FindObjectsSortMode.None).OrderBy(b => b.name).First(b => b.Get_HasRoom());
			DragCameraOnto(box);
			Type("press placeButton");
			UnityHost.RunFrames(30);
			Assert.NotNull(box.Get_Horse());

			// Playing until day 1 takes the game through a night with its save and load.
			PlayUntilDay(1);
			Assert.Equal(290000, finance.Get_Mortgages().Single().AmountLeft);  // written and read back with the day
			// The next mortgage's offered interest has moved overnight.
			Assert.NotEqual(interestDay1, finance.Get_NewMortgageInterest().Get_PercentageString(true));
			int rent = Singleton<HorseManager>.Instance.Get_StabledHorseData().Single().UnclaimedRent;   // the night's rent, in the bag over the box
			Assert.True(rent > 0);
			Type("touch moneyBag");
			UnityHost.RunFrames(30);
			Assert.Equal(before + rent, finance.Money);
			Assert.Equal(FinanceManager.Do_FormatMoney(before + rent), Text("cashDisplay", "amountText"));
			// Only the rent has collected VAT so far, so the total equals the VAT on that amount
			// alone.
			Assert.Equal(VAT.Get_VAT(rent, VatType.TwentyOneTwoThirds, true, out _), finance.CollectedVAT);
			Assert.Contains(finance.Get_FinancialHistory(), f => (f.Day, f.Type, f.Amount) == (1, FinancialHistoryType.Inc_Rec_Pension, rent));

			PlayUntilDay(7);
			// The sums cover every building standing, the new storage included.
			int energy = BuildingManager.Instance.Get_Instances().Sum(b => BuildingDatabase.Get_Entry(b.TypeID).energyCosts);
			int insurance = BuildingManager.Instance.Get_Instances().Sum(b => BuildingDatabase.Get_Entry(b.TypeID).insuranceCosts);
			Mortgage mortgage = finance.Get_Mortgages().Single();
			// The interest is charged on the 10.000 used, not on the 300.000 total.
			int interest = Mortgage.Get_WeeklyInterest(Mortgage.Get_WeeklyInterest(mortgage.InterestPerYear), 10000);   // the open mortgage's used part
			var week = finance.Get_FinancialHistory().Where(f => f.Day == 7).ToArray();
			Assert.Equal(energy, week.Single(f => f.Type == FinancialHistoryType.Exp_Rec_Energy).Amount);
			Assert.Equal(insurance, week.Single(f => f.Type == FinancialHistoryType.Exp_Rec_Insurance).Amount);
			Assert.Equal(interest, week.Single(f => f.Type == FinancialHistoryType.Exp_Rec_MortgageInterest).Amount);
			Assert.Equal(before + rent - energy - insurance - interest, finance.Money);
			Assert.Equal(FinanceManager.Do_FormatMoney(finance.Money), Text("cashDisplay", "amountText"));
			// The VAT is worked out for each cost on its own and then summed, the way the three
			// charges were booked.
			Assert.Equal(new[] { energy, insurance, interest }.Sum(a => VAT.Get_VAT(a, VatType.TwentyOne, true, out _)), finance.PayedVAT);

			Type("press tabletButton");                                         // the statement of the week before: days 1 to 7
			UnityHost.RunFrames(30);
			Type("press startButton");
			UnityHost.RunFrames(30);
			Type("press openFinancials");
			UnityHost.RunFrames(30);
			// GameDate(0) to GameDate(6) are the seven days of the first week.
			Assert.Equal($"Van {new GameDate(0).Get_String()} t/m {new GameDate(6).Get_String()}", Text("incomeStatement", "dateText"));
			Assert.False(Shown<Computer_IncomeStatement>().transform.Find("noStatementObject").gameObject.activeSelf);
			Assert.Equal(FinanceManager.Do_FormatMoney(rent), Text(nameof(FinancialHistoryType.Inc_Rec_Pension), "valueText"));
			Assert.Equal(FinanceManager.Do_FormatMoney(10000), Text(nameof(FinancialHistoryType.Exp_Construction), "valueText"));
			Assert.Equal(FinanceManager.Do_FormatMoney(0), Text(nameof(FinancialHistoryType.Exp_Rec_Energy), "valueText"));   // charged on day 8: next week's
			Assert.Equal(FinanceManager.Do_FormatMoney(rent), Text("incomeRecuringTotal", "valueText"));
		}

		/// <summary>A mortgage taken at the bank and used for a storage is paid off by the weeks after its open weeks, the annuity each week, within
		/// its term; the paid-off mortgage is kept as an old one in the game's save and read back when a new run of the Player continues it (job 4).
		/// Some 400 weeks are too many to play: the weeks go by through the finance manager's start of each day (in one scene its notifications
		/// would pile up as a thousand popups, so the save is continued rather than the night played).</summary>
		[Fact]
		public void Mortgage_PaidOffByTheWeeks_KeptAsAnOldOneInTheContinuedSave()
		{
			Start(backend.Url);
			UnlockManager.Instance.Do_AddUnlock(UnlockType.Financial_Mortgage);
			UnlockManager.Instance.Do_AddUnlock(UnlockType.Buildings_Storage);
			Type("press tabletButton");
			UnityHost.RunFrames(30);
			Type("press startButton");
			UnityHost.RunFrames(30);
			TakeMortgage("0");                                                  // €100.000
			Type("press screenPowerButton");
			UnityHost.RunFrames(30);
			BuildOnTheMortgage("storage_0", 4, 6);
			Mortgage mortgage = finance.Get_Mortgages().Single();
			Assert.Equal(10000, mortgage.AmountUsed);

			TimeManager time = Singleton<TimeManager>.Instance;
			// This is a guard of (16 + 480 + 1) * 7 = 3479 days: the open weeks, the 480-week term
			// and one spare week.
			while (finance.Get_Mortgages().Any() && time.CurrentDay <= (16 + 480 + 1) * 7)
			{
				time.Do_SetToNextDay();
				// The start of each day is called directly instead of playing the night.
				finance.On_StartOfDay(time.CurrentDay);
			}
			Assert.Empty(finance.Get_Mortgages());
			Assert.Equal(MortgagePhase.Closed, mortgage.MortgagePhase);
			Assert.Equal(Mortgage.Get_WeekAnnuity(Mortgage.Get_WeeklyInterest(mortgage.InterestPerYear), 480, 10000), mortgage.Get_WeekAnnuity());
			// 16 open weeks of 7 days, so repayment starts on day 112.
			Assert.Equal(16 * 7, mortgage.PaymentStartDay);                    // after the open weeks
			Assert.InRange(mortgage.PayedOffOnDay, mortgage.PaymentStartDay, mortgage.PaymentStartDay + mortgage.PaymentPeriodInWeeks * 7);   // within its term
			var history = finance.Get_FinancialHistory().ToArray();
			var payments = history.Where(f => f.Type == FinancialHistoryType.Exp_Rec_MortgagePayment).OrderBy(f => f.Day).ToArray();
			Assert.Equal(10000, payments.Sum(f => f.Amount));
			// The last payment is only what was left. Every earlier week, the repayment plus that
			// day's interest equals the annuity.
			Assert.All(payments.SkipLast(1), f => Assert.Equal(mortgage.Get_WeekAnnuity(), f.Amount + history.Single(i => i.Day == f.Day && i.Type == FinancialHistoryType.Exp_Rec_MortgageInterest).Amount));
			Assert.All(payments, f => Assert.Equal(0, f.Day % 7));               // on the weekday it started repaying

			SaveFile saved = Singleton<GameManagerBase>.Instance.Get_Save();       // the game's save, kept online; a new run of the Player continues it
			Assert.Single(saved.Get_AllSaveData("mortgage_old"));
			DataCraftStore store = DataCraftServer.StoreOf(backend.Url);
			lock (store)
			{
				DcNode user = store.Find("User", lotte);
				// The old Save field is taken out first, so the user holds just this one save.
				user.Fields.RemoveAll(f => f.Key == "Save");
				user.Fields.Add(new DcField { Key = "Save", ValueType = "File", Value = store.AddFile(SaveFile.saveFileName, "application/json", SaveFile.Do_SerializeToBytes(saved)).Value });
			}
			UnityHost.Reset();
			Start(backend.Url);
			var save = new SaveFile();
			// Writing the loaded finance data into an empty SaveFile shows what the new run read
			// back.
			finance.Do_WriteData(save);
			SaveFileData old = save.Get_AllSaveData("mortgage_old").Single();
			Assert.Equal((mortgage.AmountTotal.ToString(), mortgage.PayedOffOnDay.ToString()), (old.Get_Value("amount_total"), old.Get_Value("day_payedoff")));
			// No open mortgage is left, only the old one.
			Assert.Empty(save.Get_AllSaveData(Mortgage.dataKey));
		}

		/// <summary>Takes a mortgage at the bank on the computer with the amount slider and confirms it; gives the interest it was offered at.</summary>
		static string TakeMortgage(string slider)
		{
			Type("press openBank");
			UnityHost.RunFrames(30);
			Type("press newMortgageButton");
			UnityHost.RunFrames(5);
			// The interest is read before the slider moves, as the rate that was offered.
			string interest = Text("newMortgageInterestText");
			Type("set newMortgageAmountSlider " + slider);
			UnityHost.RunFrames(5);
			Type("press newMortgageAcceptButton");
			UnityHost.RunFrames(30);
			Type("press yesButton");
			UnityHost.RunFrames(30);
			return interest;
		}

		/// <summary>Builds from the shed at that cell, the building paid all on the mortgage (the slider's default).</summary>
		static void BuildOnTheMortgage(string typeID, int x, int z)
		{
			Type("touch shed_0");
			UnityHost.RunFrames(60);
			Type("press openWindowButton");
			UnityHost.RunFrames(60);
			Type("press " + (2 + BuildingDatabase.Get_ViewableEntries(0).ToList().FindIndex(e => e.typeID == typeID)));   // 0: buildButton, 1: closeButton, then the listings
			UnityHost.RunFrames(30);
			Type("press buildButton");
			UnityHost.RunFrames(120);
			// This is read again on each pass, and it takes the newest building of that type.
			Func<Vector2Int> at = () => BuildingManager.Instance.Get_Instances().Last(b => b.TypeID == typeID).Movement.Get_Position();
			// Up to five drags, each from the target cell to where the building stands now, until
			// it sits on the target.
			for (int i = 0; i < 5 && at() != new Vector2Int(x, z); i++)
			{
				Type($"drag {x} {z} {at().x} {at().y}");
				UnityHost.RunFrames(30);
			}
			Type("press placeButton");
			UnityHost.RunFrames(30);
			Type("press acceptButton");
			UnityHost.RunFrames(30);
		}

		/// <summary>
		/// Single throws unless exactly one active label matches.
		/// </summary>
		static string Text(string parent, string name) => Texts(parent, name).Single();

		/// <summary>
		/// Without a name, it takes every active label anywhere under an object named parent. With
		/// a name, only a label of that name directly under parent counts.
		/// </summary>
		static string[] Texts(string parent, string name = null) => UnityEngine.Object.FindObjectsByType<TMPro.TextMeshProUGUI>(FindObjectsSortMode.None)
			.Where(t => t.gameObject.activeInHierarchy && (name == null ? get_Path(t.transform).Contains("/" + parent + "/") : t.transform.parent.name == parent && t.name == name)).Select(t => t.text).ToArray();

		static string get_Path(Transform t) => t.parent == null ? t.name : get_Path(t.parent) + "/" + t.name;

		/// <summary>
		/// Last picks the most recent match when several active labels share the name.
		/// </summary>
		static string Text(string name) => UnityEngine.Object.FindObjectsByType<TMPro.TextMeshProUGUI>(FindObjectsSortMode.None).Last(t => t.name == name && t.gameObject.activeInHierarchy).text;
	}
}

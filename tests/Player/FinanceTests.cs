using System;
using System.Linq;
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
	public class FinanceTests : IClassFixture<BackendFixture>, IDisposable
	{
		private readonly BackendFixture backend;

		public FinanceTests(BackendFixture backend)
		{
			this.backend = backend;
			UnityHost.Reset();
		}

		public void Dispose() => UnityHost.Reset();

		static FinanceManager finance => Singleton<FinanceManager>.Instance;

		/// <summary>Plays on (game time fast) until that day has begun, pressing continue on each morning's screen.</summary>
		static void PlayUntilDay(int day)
		{
			UnityHost.FrameDeltaTime = 1f;
			while (Singleton<TimeManager>.Instance == null || Singleton<TimeManager>.Instance.CurrentDay < day || InputManager.Instance.Get_CurrentInputPhase() == InputManager.InputPhase.DISABLED)
			{
				Assert.True(UnityHost.RunUntil(() => ConsoleInput.Get_Button("continueButton") != null || (Singleton<TimeManager>.Instance?.CurrentDay >= day && InputManager.Instance.Get_CurrentInputPhase() != InputManager.InputPhase.DISABLED), 4000), "the next morning: " + string.Join(", ", UnityEngine.Object.FindObjectsByType<MH_Button>(FindObjectsSortMode.None).Where(b => b.isActiveAndEnabled).Select(b => b.name)));
				if (ConsoleInput.Get_Button("continueButton") != null) { Type("press continueButton"); UnityHost.RunFrames(30); }
			}
		}

		/// <summary>One played run of two weeks (the tests share lotte's save on one backend): on day 1 a mortgage from the bank, taken with the
		/// slider and kept over the night while the offered interest drifts (job 4); at the week's end the buildings' energy and insurance
		/// charged with their VAT, on the resource bar (jobs 2 and 1); the income statement on the computer has no full week to show yet (job 3).</summary>
		[Fact]
		public void Bank_WeekEnd_IncomeStatement_Played()
		{
			Start(backend.Url);
			UnlockManager.Instance.Do_AddUnlock(UnlockType.Financial_Mortgage);   // earned with talent points
			int before = finance.Money;

			Type("press tabletButton");
			UnityHost.RunFrames(30);
			Type("press startButton");
			UnityHost.RunFrames(30);
			Type("press openFinancials");
			UnityHost.RunFrames(30);
			Assert.True(Shown<Computer_IncomeStatement>().transform.Find("noStatementObject").gameObject.activeSelf);   // no full week yet
			Type("press openBank");
			UnityHost.RunFrames(30);
			Type("press newMortgageButton");
			UnityHost.RunFrames(5);
			string interestDay1 = Text("newMortgageInterestText");
			Type("set newMortgageAmountSlider 0.5");                          // 20 steps of €10.000 over €100.000
			UnityHost.RunFrames(5);
			Assert.Equal(FinanceManager.Do_FormatMoney(300000), Text("newMortgageAmountText"));
			Type("press newMortgageAcceptButton");
			UnityHost.RunFrames(30);
			Type("press yesButton");
			UnityHost.RunFrames(30);
			Assert.Equal(300000, finance.Get_Mortgages().Single().AmountTotal);
			Assert.Equal(FinanceManager.Do_FormatMoney(300000), Text("openTotalText"));
			Assert.Equal(FinanceManager.Do_FormatMoney(300000), Text("mortgageDisplay", "amountText"));
			Assert.False(finance.Get_CanGetNewMortgage());                      // a week between two mortgages
			Type("press screenPowerButton");

			PlayUntilDay(1);
			Assert.Equal(300000, finance.Get_Mortgages().Single().AmountLeft);  // written and read back with the day
			Assert.NotEqual(interestDay1, finance.Get_NewMortgageInterest().Get_PercentageString(true));

			PlayUntilDay(7);
			int energy = BuildingManager.Instance.Get_Instances().Sum(b => BuildingDatabase.Get_Entry(b.TypeID).energyCosts);
			int insurance = BuildingManager.Instance.Get_Instances().Sum(b => BuildingDatabase.Get_Entry(b.TypeID).insuranceCosts);
			var week = finance.Get_FinancialHistory().Where(f => f.Day == 7).ToArray();
			Assert.Equal(energy, week.Single(f => f.Type == FinancialHistoryType.Exp_Rec_Energy).Amount);
			Assert.Equal(insurance, week.Single(f => f.Type == FinancialHistoryType.Exp_Rec_Insurance).Amount);
			Assert.Equal(before - energy - insurance, finance.Money);
			Assert.Equal(FinanceManager.Do_FormatMoney(finance.Money), Text("cashDisplay", "amountText"));
			Assert.Equal(VAT.Get_VAT(energy, VatType.TwentyOne, true, out _) + VAT.Get_VAT(insurance, VatType.TwentyOne, true, out _), finance.PayedVAT);
		}

		static string Text(string parent, string name) => Texts(parent, name).Single();

		static string[] Texts(string parent, string name = null) => UnityEngine.Object.FindObjectsByType<TMPro.TextMeshProUGUI>(FindObjectsSortMode.None)
			.Where(t => t.gameObject.activeInHierarchy && (name == null ? get_Path(t.transform).Contains("/" + parent + "/") : t.transform.parent.name == parent && t.name == name)).Select(t => t.text).ToArray();

		static string get_Path(Transform t) => t.parent == null ? t.name : get_Path(t.parent) + "/" + t.name;

		static string Text(string name) => UnityEngine.Object.FindObjectsByType<TMPro.TextMeshProUGUI>(FindObjectsSortMode.None).Last(t => t.name == name && t.gameObject.activeInHierarchy).text;
	}
}

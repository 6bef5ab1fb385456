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
	/// <summary>Buying land as a player does it: the realtor booked by phone comes the next day, stays for his visit and opens the sub-grid selector.</summary>
	public class LandTests : PlayedGameTests
	{
		public LandTests(BackendFixture backend) : base(backend)
		{
			RemoveTheSave();   // each test plays a new game
		}

		/// <summary>
		/// Inactive plots are included, since a plot with no owned neighbour is inactive.
		/// </summary>
		static GridSubPlane Plot(string name) => UnityEngine.Object.FindObjectsByType<GridSubPlane>(FindObjectsInactive.Include, FindObjectsSortMode.None).Single(p => p.name == name);

		static FinanceManager finance => Singleton<FinanceManager>.Instance;

		[Fact]
		public void Realtor_BookedByPhone_StaysForHisVisit_SellsAPlotNextToOwnedLand_NotOneWithNoOwnedNeighbour()
		{
			Start(backend.Url);
			Singleton<UnlockManager>.Instance.Do_AddUnlock(UnlockType.BuyLand_FirstRing);         // the first ring of land, earned with talent points
			Singleton<UnlockManager>.Instance.Do_AddBuff(BuffType.Discount_Land);                 // a quest's reward: land 20 % off
			// This mortgage gives the slider enough debt to put half the land price on it.
			finance.Do_AddNewMortgage(new Mortgage(100000, new Percentage(0.05f), MortgageType.Annuity, 0, 16, 480));   // taken at the bank
			int tomorrow = Singleton<TimeManager>.Instance.CurrentDay + 1;

			UnityHost.RunFrames(60);
			Type("touch phone");
			Assert.True(UnityHost.RunUntil(() => Shown<Window_Phone>() != null, 120));
			UnityHost.RunFrames(30);
			Type("press realtorButton");
			Answer("response_0");                                                                 // yes, come tomorrow
			FinishSpeech();
			Assert.True(Singleton<ScheduleManager_Realtor>.Instance.Get_HasVisitScheduled(tomorrow));

			UnityHost.FrameDeltaTime = 0.1f;
			GameManager dayOne = UnityEngine.Object.FindAnyObjectByType<GameManager>();
			Assert.True(UnityHost.RunUntil(() => dayOne == null, 20000));
			UnityHost.RunFrames(120);
			Type("press continueButton");
			Assert.True(UnityHost.RunUntil(() => PastTheGate("salesman"), 20000));                // he walks in and waits for a tap
			Assert.True(UnityHost.RunUntil(() => Singleton<TimeManager>.Instance.CurrentTime.Hour >= 16, 20000));
			Assert.True(PastTheGate("salesman"));                                                  // still waiting in the afternoon
			UnityHost.FrameDeltaTime = 0.02f;
			// A small frame step keeps him in reach of the taps.
			Assert.True(UnityHost.RunUntil(() =>
			{
				if (Shown<SubGridSelector>() != null) return true;
				if (ConsoleInput.Get_Button("continueButton") != null) { if (Time.frameCount % 20 == 0) Type("press continueButton"); }
				else if (Time.frameCount % 100 == 0) { TurnToSee("salesman"); Type("touch salesman"); }   // the boss waits beside him at the house
				return false;
			}, 8000));
			LookNorth();

			GridSubPlane north = Plot("land_north"), north2 = Plot("land_north2");
			// Half of this shown price, 8000, is paid in cash and the other 8000 goes on the
			// mortgage.
			Assert.Equal(FinanceManager.Do_FormatMoney(16000, true), north.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
			Assert.False(north2.isActiveAndEnabled);                                               // no owned neighbour: not offered
			Type("touch land_north2");
			UnityHost.RunFrames(30);
			Assert.Null(Shown<Window_MortgageSlider>());

			int money = finance.Money, mortgageLeft = finance.Get_TotalMortgageValueLeft();
			// The point lies on the north plot, which cannot be built on until the plot is bought.
			Assert.False(GridMask.Construct().Get_HasRequiredPermission(new Vector2Int(0, 25), GridAreaPermission.Buildable));
			Type("touch land_north");
			Assert.True(UnityHost.RunUntil(() => Shown<Window_MortgageSlider>() != null, 120));
			Type("set slider 0.5");                                                               // half on the mortgage
			Type("press acceptButton");
			UnityHost.RunFrames(30);
			Assert.Equal(money - 8000, finance.Money);
			Assert.Equal(mortgageLeft - 8000, finance.Get_TotalMortgageValueLeft());
			Assert.True(north.IsUnlocked);
			Assert.True(GridMask.Construct().Get_HasRequiredPermission(new Vector2Int(0, 25), GridAreaPermission.Buildable));
			Assert.True(north2.isActiveAndEnabled);                                                // now next to owned land
			Assert.Equal(FinanceManager.Do_FormatMoney(24000, true), north2.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);

			Type("press cancelButton");
			FinishSpeech();
			// A visit counts only once he has left.
			Assert.True(UnityHost.RunUntil(() => Singleton<ScheduleManager_Realtor>.Instance.RealtorVisits == 1, 300));
			Assert.Equal(1, Singleton<GridManager>.Instance.UnlockedSubGrids);

			UnityHost.FrameDeltaTime = 0.1f;                                                       // saved with the day: still ours tomorrow
			GameManager dayTwo = UnityEngine.Object.FindAnyObjectByType<GameManager>();
			Assert.True(UnityHost.RunUntil(() => dayTwo == null, 20000));
			UnityHost.RunFrames(120);
			Type("press continueButton");
			// This waits for the day after the visit before checking the plots.
			Assert.True(UnityHost.RunUntil(() => Singleton<TimeManager>.Instance.CurrentDay == tomorrow + 1, 1200));
			Assert.True(Plot("land_north").IsUnlocked);
			// The plot that was not bought stays locked.
			Assert.False(Plot("land_west").IsUnlocked);
			Assert.True(Singleton<GridManager>.Instance.Get_IsPointWithinGrid(new Vector2Int(0, 25)));
		}
	}
}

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
	/// <summary>Customer and staff jobs of a played day, driven through the console as a player does them.</summary>
	public class StaffAndCustomerTests : PlayedGameTests
	{
		public StaffAndCustomerTests(BackendFixture backend) : base(backend) { }

		/// <summary>
		/// The first model found whose key starts with male_ or female_ is taken as the customer.
		/// </summary>
		static CharacterModel customerModel() => UnityEngine.Object.FindObjectsByType<CharacterModel>(FindObjectsSortMode.None).FirstOrDefault(m => m.Get_PrefabKey().StartsWith("male_") || m.Get_PrefabKey().StartsWith("female_"));

		[Fact]
		public void WalkInPensionCustomer_Accepted_HorseTakesABox()
		{
			Start(backend.Url);
			UnityHost.FrameDeltaTime = 0.1f;
			Singleton<CustomerManager>.Instance.Do_AddPendingPensionCustomer(1);         // what the start of a day does when pension customers are accepted

			Assert.True(UnityHost.RunUntil(() => customerModel() != null, 6000));      // the customer comes in by the entrance
			// Retried until the answers show, turning the camera each time, as the customer may
			// still be walking.
			Assert.True(UnityHost.RunUntil(() => { TurnToSee(customerModel().Get_PrefabKey()); Type("touch " + customerModel().Get_PrefabKey()); UnityHost.RunFrames(20); return shown("response_0"); }, 3000));   // the boss waits beside the house
			Type("press response_0");                                                   // yes
			UnityHost.RunFrames(60);
			Type("press continueButton");
			HorseArea_Stable box = place();
			UnityHost.RunFrames(30);

			Assert.Equal(1, Singleton<CustomerManager>.Instance.Get_CustomerCount(CustomerType.Pension));
			Assert.Equal(1, Singleton<HorseManager>.Instance.Get_HorseCount(HorseType.Pension));
			Assert.NotNull(box.Get_Horse());
		}

		[Fact]
		public void Riders_RideInBlocksOnTheField_PayOnlyForRides_ComplainWhenTooExpensive()
		{
			Start(backend.Url);
			UnityHost.FrameDeltaTime = 0.1f;
			// what the save of a player with a field, a trainer, a riding horse and two riders holds
			Singleton<BuildingManager>.Instance.Get_NewBuilding(new SaveFileData("building", new SaveFileValue("id", SingletonCreator<IDGenerator>.Instance.Get_NewID()),
				new SaveFileValue("type", "field_0"), new SaveFileValue("buildtime", -1), new SaveFileValue("buildtype", ""), new SaveFileValue("x", 0), new SaveFileValue("y", 2), new SaveFileValue("r", 0)));
			Singleton<EmployeeManager>.Instance.Do_HireEmployee(new EmployeeData_Available(EmployeeType.Trainer, 0, 7), 400);
			Singleton<HorseManager>.Instance.Do_BuyHorse(Singleton<HorseManager>.Instance.get_NewAvailableHorse(), null, null);
			place();
			// Five riders for one horse: more than the day's four blocks can take.
			CustomerData[] riders = Enumerable.Range(0, 5).Select(i => new CustomerData(CustomerType.Rider, 0)).ToArray();
			foreach (CustomerData rider in riders) Singleton<CustomerManager>.Instance.Do_AcceptNewCustomer(rider, null);
			Instance_Field field = Singleton<BuildingManager>.Instance.Get_Buildings<Instance_Field>().Single();

			Type("touch field_0");                                                       // the field's price
			UnityHost.RunFrames(30);
			Type("press openWindowButton");
			UnityHost.RunFrames(30);
			// 0.3 on the slider is a price of 30.
			Type("set costsSlider 0.3");
			Assert.Equal(30, field.RideCosts);
			Type("press closeButton");
			CustomerManager_Riders.Do_SimRiders();                                       // the start of the day's rides
			RideBlock[] blocks = field.Get_RideBlocks().ToArray();                       // one horse: a rider a block, at 8, 11, 14, 17 h
			// Block i starts at 8 + 3 x i h, so 8, 11, 14, 17, each with one rider.
			Assert.All(blocks, b => Assert.Equal((8 + 3 * Array.IndexOf(blocks, b), 1), (b.time.Hour, b.riders.Length)));
			RideBlock block = blocks[0];

			Assert.True(UnityHost.RunUntil(() => Singleton<TimeManager>.Instance.CurrentTime.Hour >= 8 && objectNamed(block.riders[0].Get_PrefabKey()), 3000));
			Type("touch " + block.riders[0].Get_PrefabKey());                            // the rider on the field
			UnityHost.RunFrames(30);
			Assert.NotNull(Shown<Window_Customer_Rider>());
			Type("press closeButton");
			Assert.True(UnityHost.RunUntil(() => field.Get_UnclaimedMoney() > 0, 3000));
			// One ride at 30 pays 30; riders without a ride pay nothing.
			Assert.Equal(30, field.Get_UnclaimedMoney());                                // paid for the one ride there was

			Type("touch field_0");                                                       // too dear: nobody rides the next day
			UnityHost.RunFrames(30);
			Type("press openWindowButton");
			UnityHost.RunFrames(30);
			// The slider at 1 is the highest price.
			Type("set costsSlider 1");
			Type("press closeButton");
			for (int day = 0; day < 5; day++) CustomerManager_Riders.Do_SimRiders();     // five more days' rides
			// While too dear the field keeps the blocks it had.
			Assert.Equal(blocks.Length, field.Get_RideBlocks().Count());
			Singleton<UnlockManager>.Instance.Do_AddUnlock(UnlockType.Customers_Pension);
			// Riders without a block in the first day's rides; the test needs at least one.
			CustomerData[] withoutRide = riders.Where(r => !blocks.Any(b => b.riders.Contains(r))).ToArray();
			Assert.NotEmpty(withoutRide);
			Assert.All(withoutRide, rider => Assert.True(rider.Get_WantsToLeave()));     // no ride, then too dear: more strikes than they allow (3..10)
		}

		[Fact]
		public void PensionCustomer_PaysWhileThePriceSuits_ComplainsAndLeavesWhenUnhappy()
		{
			Start(backend.Url);
			UnityHost.FrameDeltaTime = 0.1f;
			var customer = new CustomerData(CustomerType.Pension, 1);
			Singleton<CustomerManager>.Instance.Do_AcceptNewCustomer(customer, null);    // a walk-in said yes to
			Instance_Horse horse = place().Get_Horse();
			float satisfaction = Singleton<CustomerManager>.Instance.Get_CustomerSatisfaction().PercentageValue;

			CustomerManager_Pension.Do_SimPensionRent();                                 // the end of the day: care, rent
			// One day's rent at the starting price is 25.
			Assert.Equal(25, horse.Get_HorseData().UnclaimedRent);

			Type("touch stable_small_0");                                                // the box rent too dear
			UnityHost.RunFrames(30);
			Type("press openWindowButton");
			UnityHost.RunFrames(30);
			Type("set rentSlider 1");
			Type("press closeButton");
			for (int day = 0; day < 11; day++) CustomerManager_Pension.Do_SimPensionRent(); // eleven days too dear: more strikes than allowed (3..10)
			// The rent stays at 25: nothing is added while too dear.
			Assert.Equal(25, horse.Get_HorseData().UnclaimedRent);                       // no more rent paid
			// allMail is private, read by reflection to find the complaint.
			var mail = (System.Collections.Generic.List<Letter>)typeof(ScheduleManager_Mail).GetField("allMail", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Singleton<ScheduleManager_Mail>.Instance);
			Letter complaint = mail.Last(l => l.SenderName == customer.CharacterName);  // a letter that says so
			// The complaint's text is resolved, not left as a raw CUSTOMER_ key.
			Assert.DoesNotContain("CUSTOMER_", complaint.Get_LocString().Get_String());
			Singleton<UnlockManager>.Instance.Do_AddUnlock(UnlockType.Customers_Pension);
			Singleton<CustomerManager>.Instance.On_StartOfDay(1);                        // the next morning the customer leaves with the horse
			Assert.Empty(Singleton<CustomerManager>.Instance.Get_Customers(CustomerType.Pension));
			Assert.Equal(0, Singleton<HorseManager>.Instance.Get_HorseCount(HorseType.Pension));
			// The customer leaving lowers the satisfaction read before.
			Assert.True(Singleton<CustomerManager>.Instance.Get_CustomerSatisfaction().PercentageValue < satisfaction);
		}

		[Fact]
		public void CustomersProgram_AcceptToggles_Counts_ListWithRemove()
		{
			Start(backend.Url);
			CustomerData rider = new CustomerData(CustomerType.Rider, 0);
			Singleton<CustomerManager>.Instance.Do_AcceptNewCustomer(rider, null);       // a rider a walk-in brought
			Singleton<UnlockManager>.Instance.Do_AddUnlock(UnlockType.Customers_Pension);

			Computer_Customers program = open<Computer_Customers>("openCustomers");
			// The counter shows the one accepted rider.
			Assert.Equal("1", program.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).First(t => t.name == "riderCustomersText").text);
			Type("press allowNewPensionCustomersToggle");
			UnityHost.RunFrames(10);
			Assert.Contains("covered by a blocker", Printed("press allowNewRiderCustomersToggle"));   // no riders unlock: the toggle's blocker is over it
			Assert.True(Singleton<CustomerManager>.Instance.Get_IsAcceptingCustomers(CustomerType.Pension));
			Assert.False(Singleton<CustomerManager>.Instance.Get_IsAcceptingCustomers(CustomerType.Rider));
			Singleton<UnlockManager>.Instance.Do_AddUnlock(UnlockType.Customers_Riders);
			Type("press closeCustomers");
			UnityHost.RunFrames(30);
			Type("press openCustomers");                                                  // shown again: the blocker lifted
			Type("press allowNewRiderCustomersToggle");
			UnityHost.RunFrames(10);
			Assert.True(Singleton<CustomerManager>.Instance.Get_IsAcceptingCustomers(CustomerType.Rider));

			// The rider is the one listing.
			Assert.Single(listings());
			Type("press removeCustomerButton");                                          // remove, confirmed
			UnityHost.RunFrames(30);
			Assert.Contains("yesButton \"Ja\"", Printed("buttons"));                     // the popup's buttons show their texts
			Type("press yesButton");
			UnityHost.RunFrames(30);
			Assert.Empty(Singleton<CustomerManager>.Instance.Get_Customers());
			Assert.Empty(listings());                                                     // the list shows the customers there are now
		}

		static Computer_Customers_CustomerListing[] listings() => UnityEngine.Object.FindObjectsByType<Computer_Customers_CustomerListing>(FindObjectsSortMode.None).Where(l => l.gameObject.activeInHierarchy).ToArray();

		[Fact]
		public void Vacancy_ApplicantsRespond_HireOne()
		{
			Start(backend.Url);
			UnityHost.FrameDeltaTime = 0.1f;
			int money = Singleton<FinanceManager>.Instance.Money;

			open<Computer_Employees>("openEmployees");
			Type("press showVacanciesButton");
			UnityHost.RunFrames(10);
			Assert.Contains("covered by a blocker", Printed("press createVacancyButton"));   // no staff unlock: the vacancy's blocker is over it
			Singleton<UnlockManager>.Instance.Do_AddUnlock(UnlockType.Employees_Caregivers);
			// Switching to hired and back shows the vacancies again, now with the staff unlock.
			Type("press showHiredButton");
			Type("press showVacanciesButton");
			UnityHost.RunFrames(10);
			Assert.Null(ConsoleInput.Get_Control("showVacanciesButton"));                 // the hired view is hidden with its controls
			Type("set salarySlider 1");                                                  // 600 a week
			Type("press createVacancyButton");
			UnityHost.RunFrames(30);
			Type("press okayButton");                                                    // it costs 20
			UnityHost.RunFrames(30);
			EmployeeVacancy vacancy = Singleton<EmployeeManager>.Instance.Get_Vacancies().Single();
			Assert.Equal((EmployeeType.Caregiver, 600), (vacancy.Type, vacancy.WeekSalary));
			// The 20 for the vacancy is taken from the money.
			Assert.Equal(money - 20, Singleton<FinanceManager>.Instance.Money);

			Type("press screenPowerButton");                                             // the computer off: the day runs on
			Assert.True(UnityHost.RunUntil(() => vacancy.Get_CurrentApplicantCount() > 0, 3000));   // applicants respond
			open<Computer_Employees>("openEmployees");
			Type("press showVacanciesButton");
			UnityHost.RunFrames(10);
			// The first applicant is the one hireButton hires.
			EmployeeData_Available applicant = vacancy.Get_CurrentApplicants().First();
			Type("press hireButton");
			UnityHost.RunFrames(30);
			EmployeeData_Hired hired = Singleton<EmployeeManager>.Instance.Get_EmployeesHired().Single();
			Assert.Equal((applicant.CharacterName, 600), (hired.CharacterName, hired.WeeklySalary));
			// Hiring fills the vacancy, which is removed.
			Assert.Empty(Singleton<EmployeeManager>.Instance.Get_Vacancies());
			Type("press okayButton");
			UnityHost.RunFrames(30);
			Assert.NotNull(Shown<Computer_Employees_HiredListing>());                    // the hired list shows the new caregiver
		}

		[Fact]
		public void FireCaregiver_FromTheEmployeeWindow_LeavesTheYard()
		{
			Start(backend.Url);
			UnityHost.FrameDeltaTime = 0.1f;
			Singleton<EmployeeManager>.Instance.Do_HireEmployee(new EmployeeData_Available(EmployeeType.Caregiver, 0, 7), 400);   // hired on the computer
			Singleton<HorseManager>.Instance.Do_BuyHorse(Singleton<HorseManager>.Instance.get_NewAvailableHorse(), null, null);
			place();
			EmployeeData_Hired caregiver = Singleton<EmployeeManager>.Instance.Get_EmployeesHired().Single();
			int money = Singleton<FinanceManager>.Instance.Money;
			Singleton<EmployeeManager>.Instance.On_StartOfDay(1);                          // the morning's care round

			Assert.True(UnityHost.RunUntil(() => PastTheGate(caregiver.Get_PrefabKey()), 3000));
			Type("touch " + caregiver.Get_PrefabKey());                                  // the caregiver's radial menu, its info
			UnityHost.RunFrames(30);
			Type("press infoButton");
			UnityHost.RunFrames(30);
			Assert.NotNull(Shown<Window_Employee>());
			Type("press fireButton");
			UnityHost.RunFrames(30);
			Type("press yesButton");
			UnityHost.RunFrames(30);

			Assert.Empty(Singleton<EmployeeManager>.Instance.Get_EmployeesHired());      // no more salary
			// 400 a week, two weeks: 800.
			Assert.Equal(money - 800, Singleton<FinanceManager>.Instance.Money);         // two weeks' salary to part
			Assert.Null(model(caregiver.Get_PrefabKey()));                               // gone from the yard
		}

		[Fact]
		public void CaregiverRound_HayStorageStableManure_ThenTrainerBlocks()
		{
			Start(backend.Url);
			UnityHost.FrameDeltaTime = 0.1f;
			// what the save of a player with a hay storage, a manure storage, a field, a caregiver and a trainer holds
			build("storage_0", 6, -6, new SaveFileValue(Instance_Storage.storageTypeKey, (int)StorageType.Hay), new SaveFileValue(Instance_Storage.storedAmountKey, 20));
			build("manure_0", -4, 6);
			build("field_0", 0, 2);
			Singleton<EmployeeManager>.Instance.Do_HireEmployee(new EmployeeData_Available(EmployeeType.Caregiver, 0, 7), 400);
			Singleton<EmployeeManager>.Instance.Do_HireEmployee(new EmployeeData_Available(EmployeeType.Trainer, 0, 7), 400);
			Singleton<HorseManager>.Instance.Do_BuyHorse(Singleton<HorseManager>.Instance.get_NewAvailableHorse(), null, null);
			place();
			EmployeeData_Hired caregiver = Singleton<EmployeeManager>.Instance.Get_EmployeesHired(EmployeeType.Caregiver).Single();
			Singleton<EmployeeManager>.Instance.On_StartOfDay(1);                          // the morning's care round

			var visited = new System.Collections.Generic.List<string>();
			Assert.True(UnityHost.RunUntil(() =>
			{
				// Once the caregiver's model is gone, the round counts as done only if something
				// was visited; before he appears the wait goes on.
				if (model(caregiver.Get_PrefabKey()) is not CharacterModel m) return visited.Count > 0;
				// The building whose entrance holds the caregiver's grid point.
				string at = Singleton<BuildingManager>.Instance.Get_Instances().Where(b => b.Get_EntranceGridPoints(out var e) && e.Contains(m.Get_GridPosition())).Select(b => b.TypeID).FirstOrDefault();
				// Only a change of building is recorded, so standing at one entrance for many
				// frames counts once.
				if (at != null && (visited.Count == 0 || visited[^1] != at)) visited.Add(at);
				return false;
			}, 6000));                                                                    // the round done, the caregiver leaves
			// Hay from the storage, the stable, the manure storage, then the stable again.
			Assert.Equal(new[] { "storage_0", "stable_small_0", "manure_0", "stable_small_0" }, visited.Take(4));

			Singleton<CustomerManager>.Instance.Do_AcceptNewCustomer(new CustomerData(CustomerType.Rider, 0), null);
			CustomerManager_Riders.Do_SimRiders();                                       // the trainer gives the day's rides
			EmployeeData_Hired trainer = Singleton<EmployeeManager>.Instance.Get_EmployeesHired(EmployeeType.Trainer).Single();
			Assert.True(UnityHost.RunUntil(() => model(trainer.Get_PrefabKey()) != null, 3000));
			Type("touch " + trainer.Get_PrefabKey());
			UnityHost.RunFrames(30);
			Type("press infoButton");
			UnityHost.RunFrames(30);
			int blocks = Singleton<BuildingManager>.Instance.Get_Buildings<Instance_Field>().Single().Get_RideBlocks().Count();   // the one trainer gives every block
			Assert.InRange(blocks, 1, 4);
			// The productivity shows the blocks given out of the day's 4.
			Assert.Equal($"{blocks} / 4", Shown<Window_Employee>().GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).First(t => t.name == "productivityText").text);
		}

		[Fact]
		public void Dog_WalksTheYard_TapForItsMenu()
		{
			Start(backend.Url);
			UnityHost.FrameDeltaTime = 0.1f;
			build("doghouse", 6, -6);                                                    // what the save of a player with a doghouse holds
			Singleton<BuildingManager>.Instance.Get_Buildings<Instance_Doghouse>().Single().On_StartOfDay(1);   // the dog comes out in the morning

			Assert.True(UnityHost.RunUntil(() => model("dog") != null, 600));
			Vector2Int start = model("dog").Get_GridPosition();
			// It must leave the spot it came out on.
			Assert.True(UnityHost.RunUntil(() => model("dog").Get_GridPosition() != start, 3000));   // it walks the yard
			Type("touch dog");
			UnityHost.RunFrames(30);
			Assert.NotNull(global::Player.ConsoleInput.Get_Button("petButton"));
			Type("press petButton");                                                    // it begs, hearts over it
			UnityHost.RunFrames(30);
			Type("press closeButton");
			// Only exceptions are checked here, not errors.
			Assert.DoesNotContain(UnityHost.Log, l => l.type == LogType.Exception);
		}

		/// <summary>
		/// The values a saved building holds: a new id, the type, buildtime -1, an empty buildtype,
		/// x, y and rotation 0; extra values are appended after them.
		/// </summary>
		static void build(string type, int x, int y, params SaveFileValue[] values) => Singleton<BuildingManager>.Instance.Get_NewBuilding(new SaveFileData("building", new[] { new SaveFileValue("id", SingletonCreator<IDGenerator>.Instance.Get_NewID()),
			new SaveFileValue("type", type), new SaveFileValue("buildtime", -1), new SaveFileValue("buildtype", ""), new SaveFileValue("x", x), new SaveFileValue("y", y), new SaveFileValue("r", 0) }.Concat(values).ToArray()));

		/// <summary>
		/// Only active and enabled models count, so a disabled model reads as gone.
		/// </summary>
		static CharacterModel model(string key) => UnityEngine.Object.FindObjectsByType<CharacterModel>(FindObjectsSortMode.None).FirstOrDefault(m => m.Get_PrefabKey() == key && m.isActiveAndEnabled);

		/// <summary>Opens a program of the house's computer from its start menu.</summary>
		static T open<T>(string button) where T : Computer_Screen
		{
			Type("touch computer");
			UnityHost.RunFrames(30);
			Type("press startButton");
			UnityHost.RunFrames(30);
			Type("press " + button);
			UnityHost.RunFrames(30);
			return Shown<T>();
		}

		static bool objectNamed(string name) => UnityEngine.Object.FindObjectsByType<CharacterModel>(FindObjectsSortMode.None).Any(m => m.Get_PrefabKey() == name && m.isActiveAndEnabled);

		/// <summary>Places the horse the horse placer holds into the first stable box, as a player does: the camera dragged over the box, then Place.</summary>
		static HorseArea_Stable place()
		{
			UnityHost.RunFrames(120);
			// Ordered by name so the box chosen is the same every run.
			HorseArea_Stable box = UnityEngine.Object.FindObjectsByType<HorseArea_Stable>(FindObjectsSortMode.None).OrderBy(b => b.name).First(b => b.Get_HasRoom());
			DragCameraOnto(box);
			Type("press placeButton");
			UnityHost.RunFrames(30);
			return box;
		}

		static bool shown(string button) => global::Player.ConsoleInput.Get_Button(button) != null;
	}
}

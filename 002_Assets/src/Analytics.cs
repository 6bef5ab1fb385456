/*
 * Builds analytics events for login, app sessions and gameplay actions and hands them to the
 * shared MHDataCraftClient. Each public Do_Log method creates an event through get_NewEvent or
 * get_NewGameEvent, sets named values on it and passes it to do_SendLog, which commits it to the
 * client. get_NewEvent stamps the UTC time and links the current session user and main group.
 * get_NewGameEvent also adds the player level and game day, so it reads the LevelManager and
 * TimeManager singletons. Do_PushLogs and Do_ClearLogs act on the client apart from committing,
 * and every client call is skipped when no client instance exists.
 */
using System;
using UnityEngine;

using Telrevia.Unity.Auth;
using Telrevia.DataCraft.Unity;
using Telrevia.DataCraft.NodeModels;
using Telrevia.DataCraft.Api.Models;
using Telrevia.DataCraft.Lib.Models;
using Telrevia.DataCraft.Lib.Interfaces;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace SELTAVEL
{
	public static class Analytics
	{
		static DateTime sessionStartDateTime;
		static int sessionStartGameDay;

		// REQUEST LOGGING
		public static void Do_PushLogs()
		{
			// Without a client instance the push is skipped silently, so callers need no null
			// check of their own.
			if (MHDataCraftClient.Instance == null) return;

			// Push is a separate client call from the Commit in do_SendLog, so whoever calls this
			// method decides when committed events are pushed.
			MHDataCraftClient.Instance.Push();
		}

		public static void Do_ClearLogs()
		{
			if (MHDataCraftClient.Instance == null) return;

			// Clear is forwarded as is and, like Push, does nothing when no client exists.
			MHDataCraftClient.Instance.Clear();
		}

		// LOGIN / LOGOUT
		public static void Do_LogLoggedIn()
		{
			// Login, logout and news events use get_NewEvent rather than get_NewGameEvent, so they
			// carry no level or game day and never read the LevelManager or TimeManager
			// singletons.
			DataCraftEvent log = get_NewEvent("logged_in", "De speler is ingelogd.");
			do_SendLog(log, false);
		}

		public static void Do_LogLoggedOut()
		{
			DataCraftEvent log = get_NewEvent("logged_out", "De speler is uitgelogd.");
			do_SendLog(log, false);
		}

		public static void Do_LogNewsOpened(string newsID)
		{
			DataCraftEvent log = get_NewEvent("news_opened", "De speler heeft een nieuws link geopend.");
			log.SetValue("news_id", newsID);
			do_SendLog(log, false);
		}


		// APP/GAME
		public static void Do_LogGameSessionStart(DateTime time, GameMode gameMode)
		{
			DataCraftEvent log = get_NewEvent("gamesession_start", "De speler is een speel sessie begonnen.");
			// start_time is the caller's value and is kept apart from the timestamp that
			// get_NewEvent already sets from DateTime.UtcNow.
			log.SetValue("start_time", time);
			// Enums are logged by their ToString() name, so renaming a GameMode member changes the
			// value stored in analytics.
			log.SetValue("game_mode", gameMode.ToString());
			// Version and platform are read from Unity's Application when the event is built, so
			// sessions can be split by build and device platform.
			log.SetValue("app_version", Application.version);
			log.SetValue("platform", Application.platform.ToString());
			do_SendLog(log, false);
		}

		public static void Do_LogGameSessionEnd(TimeSpan time, GameMode gameMode)
		{
			DataCraftEvent log = get_NewEvent("session_end", "De speler heeft een speel sessie beëindigd.");
			// Play time is logged in seconds as a double; a TimeSpan of 1 minute 30 seconds gives
			// 90.
			log.SetValue("play_time", time.TotalSeconds);
			log.SetValue("game_mode", gameMode.ToString());
			log.SetValue("app_version", Application.version);
			log.SetValue("platform", Application.platform.ToString());
			do_SendLog(log, false);
		}

		// SAVE DATA
		public static void Do_LogStartOfDay()
		{
			// Game events get level and game day from get_NewGameEvent, so LevelManager and
			// TimeManager must exist whenever these methods run.
			DataCraftEvent log = get_NewGameEvent("game_startofday", "De speler is een nieuwe dag begonnen.");
			do_SendLog(log);
		}

		public static void Do_LogEndOfDay()
		{
			// extract stored stats
			int haysInBuildings = 0;
			int strawsInBuildings = 0;
			int totalHayStorage = 0;
			int totalStrawStorage = 0;
			// The call must assign all four counters through their out parameters, so the zeros
			// set above are always overwritten.
			MiriNor.Singleton<BuildingManager>.Instance.Get_StorageNumbers(
				out haysInBuildings,
				out totalHayStorage,
				out strawsInBuildings,
				out totalStrawStorage);

			int mortgageLeft;
			MiriNor.Singleton<FinanceManager>.Instance.Get_HasMortgage(out mortgageLeft);

			// Company value is the sum of the building and horse totals; buildings worth 40000 and
			// horses worth 15000 give a money_companyvalue of 55000.
			var companyValue =
				MiriNor.Singleton<BuildingManager>.Instance.Get_TotalValue() +
				MiriNor.Singleton<HorseManager>.Instance.Get_TotalValue();

			DataCraftEvent log = get_NewGameEvent("game_endofday", "De speler heeft een dag afgerond.");
			// Every value below is read from the managers when this call runs, so the event is a
			// snapshot of the state at the moment end of day is logged.
			log.SetValue("money_currentbalance", MiriNor.Singleton<FinanceManager>.Instance.Money);
			log.SetValue("money_companyvalue", companyValue);
			log.SetValue("money_mortgageleft", mortgageLeft);

			// Popularity, satisfaction and appeal are logged as the PointsValue of whatever each
			// getter returns.
			log.SetValue("value_popularity", MiriNor.Singleton<CustomerManager>.Instance.Get_Popularity().PointsValue);
			log.SetValue("value_customersatisfaction", MiriNor.Singleton<CustomerManager>.Instance.Get_CustomerSatisfaction().PointsValue);
			log.SetValue("value_appeal", MiriNor.Singleton<CustomerManager>.Instance.Get_Appeal().PointsValue);

			log.SetValue("customers_pension", MiriNor.Singleton<CustomerManager>.Instance.Get_CustomerCount(CustomerType.Pension));
			log.SetValue("customers_riders", MiriNor.Singleton<CustomerManager>.Instance.Get_CustomerCount(CustomerType.Rider));

			log.SetValue("employees_caregivers", MiriNor.Singleton<EmployeeManager>.Instance.Get_EmployeeHiredCount(EmployeeType.Caregiver));
			log.SetValue("employees_caregiverproductivity", MiriNor.Singleton<EmployeeManager>.Instance.Get_Productivity(EmployeeType.Caregiver));

			log.SetValue("employees_trainers", MiriNor.Singleton<EmployeeManager>.Instance.Get_EmployeeHiredCount(EmployeeType.Trainer));
			log.SetValue("employees_trainerproductivity", MiriNor.Singleton<EmployeeManager>.Instance.Get_Productivity(EmployeeType.Trainer));

			log.SetValue("horses_pension", MiriNor.Singleton<HorseManager>.Instance.Get_HorseCount(HorseType.Pension));
			log.SetValue("horses_personal", MiriNor.Singleton<HorseManager>.Instance.Get_HorseCount(HorseType.Personal));
			log.SetValue("horses_personalproductivity", MiriNor.Singleton<HorseManager>.Instance.Get_PersonalHorseProductivity(true));

			log.SetValue("buildings_totalcount", MiriNor.Singleton<BuildingManager>.Instance.Get_InstanceCount());
			log.SetValue("buildings_haycount", haysInBuildings);
			log.SetValue("buildings_strawcount", strawsInBuildings);

			do_SendLog(log);
		}

		public static void Do_LogReceivedExperience(int amount, bool isLevelUp)
		{
			DataCraftEvent log = get_NewGameEvent("game_receivedexperience", "De speler heeft experience ontvangen richting het volgende level.");
			log.SetValue("experience_received", amount);
			// Booleans are logged as strings through ToString(), which gives "True" or "False" in
			// C#, so queries on these fields must match that exact capitalisation.
			log.SetValue("level_islevelup", isLevelUp.ToString());

			do_SendLog(log);
		}

		public static void Do_LogQuestStarted(Quest quest)
		{
			DataCraftEvent log = get_NewGameEvent("game_queststarted", "De speler is een quest begonnen.");
			// quest.identifier is read directly, so a null quest throws before any event is
			// committed.
			log.SetValue("quest_id", quest.identifier);

			do_SendLog(log);
		}

		public static void Do_LogQuestFinished(Quest quest)
		{
			DataCraftEvent log = get_NewGameEvent("game_questfinished", "De speler heeft een quest afgerond.");
			log.SetValue("quest_id", quest.identifier);

			do_SendLog(log);
		}

		// Employees
		public static void Do_LogEmployeeHired(EmployeeType type, int availableSince, int productivity, int salary)
		{
			DataCraftEvent log = get_NewGameEvent("game_employeehired", "De speler heeft een werknemer aangenomen.");
			log.SetValue("employee_type", type.ToString());
			// Duration in game days is the current day minus the day the employee became
			// available; on day 12 with availableSince 9 this logs 3.
			log.SetValue("employee_availabilityduration", MiriNor.Singleton<TimeManager>.Instance.CurrentDay - availableSince);
			log.SetValue("employee_productivity", productivity);
			log.SetValue("employee_weeksalary", salary);

			do_SendLog(log);
		}

		public static void Do_LogEmployeeFired(EmployeeType type, int hiredSince, int productivity, int salary)
		{
			DataCraftEvent log = get_NewGameEvent("game_employeefired", "De speler heeft een werknemer ontslagen.");
			log.SetValue("employee_type", type.ToString());
			// Employment length uses the same day arithmetic, so hiring and firing on the same day
			// logs 0.
			log.SetValue("employee_employmentduration", MiriNor.Singleton<TimeManager>.Instance.CurrentDay - hiredSince);
			log.SetValue("employee_productivity", productivity);
			log.SetValue("employee_weeksalary", salary);

			do_SendLog(log);
		}

		// Horses
		public static void Do_LogHorseBought(int price, int availableSince, int variant, int productivity)
		{
			DataCraftEvent log = get_NewGameEvent("game_horsebought", "De speler heeft een paard gekocht.");
			log.SetValue("horse_buyprice", price);
			// Days the horse was on offer before purchase, worked out like the employee durations.
			log.SetValue("horse_availabilityduration", MiriNor.Singleton<TimeManager>.Instance.CurrentDay - availableSince);
			log.SetValue("horse_variant", variant);
			log.SetValue("horse_productivity", productivity);

			do_SendLog(log);
		}

		public static void Do_LogHorseSold(int sellPrice, int stabledSince, int productivity)
		{
			DataCraftEvent log = get_NewGameEvent("game_horsesold", "De speler heeft een paard verkocht.");
			log.SetValue("horse_sellprice", sellPrice);
			// Days the horse was stabled; with stabledSince 20 on day 27 this logs 7.
			log.SetValue("horse_stabledduration", MiriNor.Singleton<TimeManager>.Instance.CurrentDay - stabledSince);
			log.SetValue("horse_productivity", productivity);

			do_SendLog(log);
		}

		// Customers
		public static void Do_LogPensionGained(int variant)
		{
			DataCraftEvent log = get_NewGameEvent("game_pensiongained", "De speler heeft er een pensionklant bij.");
			log.SetValue("horse_variant", variant);

			do_SendLog(log);
		}

		public static void Do_LogPensionLost(bool playerChoice)
		{
			DataCraftEvent log = get_NewGameEvent("game_pensionlost", "De speler is een pensionklant verloren.");
			log.SetValue("lostcustomer_playerchoice", playerChoice.ToString());

			do_SendLog(log);
		}

		public static void Do_LogRidersGained(int amount)
		{
			DataCraftEvent log = get_NewGameEvent("game_ridergained", "De speler heeft er een lesklant bij.");
			log.SetValue("customers_amountgained", amount);

			do_SendLog(log);
		}

		public static void Do_LogRidersLost(int amount, bool playerChoice)
		{
			DataCraftEvent log = get_NewGameEvent("game_riderlost", "De speler is een lesklant verloren.");
			log.SetValue("customers_amountlost", amount);
			log.SetValue("lostcustomer_playerchoice", playerChoice.ToString());

			do_SendLog(log);
		}

		// Map
		public static void Do_LogNewBuilding(string typeID)
		{
			DataCraftEvent log = get_NewGameEvent("game_buildingnew", "De speler heeft een nieuw gebouw geplaatst.");
			log.SetValue("building_type", typeID);

			do_SendLog(log);
		}

		public static void Do_LogUpgradeBuilding(string fromType, string toType)
		{
			DataCraftEvent log = get_NewGameEvent("game_buildingupgrade", "De speler heeft een gebouw geüpgraded.");
			// The old and new type IDs are both kept, so an upgrade is stored as a pair under
			// building_type and building_newtype.
			log.SetValue("building_type", fromType);
			log.SetValue("building_newtype", toType);

			do_SendLog(log);
		}

		public static void Do_LogDestroyBuilding(string typeID)
		{
			DataCraftEvent log = get_NewGameEvent("game_buildingdestroyed", "De speler heeft een gebouw gesloopt.");
			log.SetValue("building_type", typeID);

			do_SendLog(log);
		}

		public static void Do_LogTilesChanged(int tilesDestroyed, int tilesCreated, int moneySpent)
		{
			DataCraftEvent log = get_NewGameEvent("game_tileschanged", "De speler heeft paden aangelegd of gesloopt.");
			log.SetValue("tiles_destroyed", tilesDestroyed);
			log.SetValue("tiles_created", tilesCreated);
			log.SetValue("money_spent", moneySpent);

			do_SendLog(log);
		}

		// Finance
		public static void Do_LogPayWages(int totalWages, int employeesCount)
		{
			DataCraftEvent log = get_NewGameEvent("game_weeklywagespaid", "De speler heeft de wekelijkse loonkosten betaald.");
			log.SetValue("money_wagescost", totalWages);
			log.SetValue("employees_count", employeesCount);

			do_SendLog(log);
		}

		public static void Do_LogPayEnergyCosts(int energyCosts)
		{
			DataCraftEvent log = get_NewGameEvent("game_weeklyenergycostspaid", "De speler heeft de wekelijkse energiekosten betaald.");
			log.SetValue("money_energycosts", energyCosts);

			do_SendLog(log);
		}

		public static void Do_LogPayInsuranceCosts(int insuranceCosts)
		{
			DataCraftEvent log = get_NewGameEvent("game_weeklyinsurancecostspaid", "De speler heeft de wekelijkse verzekeringskosten betaald.");
			log.SetValue("money_insurancecosts", insuranceCosts);

			do_SendLog(log);
		}

		public static void Do_LogIncomeStatementReceived(int incRecurringTotal, int incTotal, int expRecurringTotal, int expTotal)
		{
			DataCraftEvent log = get_NewGameEvent("game_incomestatementreceived", "De speler heeft de wekelijkse resultatenrekening ontvangen.");

			log.SetValue("money_recurringincome", incRecurringTotal);
			log.SetValue("money_totalincome", incTotal);
			log.SetValue("money_recurringexpenses", expRecurringTotal);
			log.SetValue("money_totalexpenses", expTotal);
			// The flag is "True" when recurring income is at least recurring expenses. Equal
			// totals such as 500 and 500 give "True", and 499 against 500 gives "False".
			log.SetValue("money_isrecurringpositive", (incRecurringTotal >= expRecurringTotal).ToString());
			do_SendLog(log);
		}

		public static void Do_LogOpenedIncomeStatement()
		{
			DataCraftEvent log = get_NewGameEvent("game_openedincomestatement", "De speler heeft de resultatenrekening bekeken.");
			do_SendLog(log);
		}

		public static void Do_LogNewMortgage(int mortgageAmount, int mortgageInterest)
		{
			DataCraftEvent log = get_NewGameEvent("game_mortgagenew", "De speler heeft een hypotheek afgesloten.");
			log.SetValue("money_newmortgageamount", mortgageAmount);
			log.SetValue("time_newmortgageinterest", mortgageInterest);
			do_SendLog(log);
		}

		public static void Do_LogCanRenewMortgage(int oldMortgageLeft, int daysSinceMortgageStart, int canIncreaseBy)
		{
			DataCraftEvent log = get_NewGameEvent("game_mortgagecanrenew", "De speler kan een nieuwe hypotheek afsluiten.");
			log.SetValue("money_oldmortgageleft", oldMortgageLeft);
			log.SetValue("time_dayssincemortgagestart", daysSinceMortgageStart);
			log.SetValue("money_mortgagecanincreaseby", canIncreaseBy);
			do_SendLog(log);
		}

		public static void Do_LogMortgagePayment(int mortgagePayment, int interestPayment, int mortgageDebtLeft)
		{
			DataCraftEvent log = get_NewGameEvent("game_mortgagepayment", "De speler heeft een hypotheek betaling gedaan.");
			log.SetValue("money_mortgagepayment", mortgagePayment);
			log.SetValue("money_interestpayment", interestPayment);
			log.SetValue("money_mortgageleft", mortgageDebtLeft);
			do_SendLog(log);
		}

		public static void Do_LogMortgagePaidOff(int originalDebt)
		{
			DataCraftEvent log = get_NewGameEvent("game_mortgagepaidoff", "De speler heeft de hele hypotheek afgelost!");
			log.SetValue("money_mortgagepayedoff", originalDebt);
			do_SendLog(log);
		}

		// Resource
		public static void Do_LogBoughtStrawOrHay(StorageType storageType, int amount, int price)
		{
			DataCraftEvent log = get_NewGameEvent("game_boughtstraworhay", "De speler heeft hooi of stro gekocht.");
			log.SetValue("resource_type", storageType.ToString());
			log.SetValue("resource_amount", amount);
			log.SetValue("money_spent", price);
			do_SendLog(log);
		}

		// Social media
		public static void Do_LogSocialMediaPost(string platform)
		{
			DataCraftEvent log = get_NewGameEvent("game_socialmediapost", "De speler heeft een post geplaatst op social media.");
			log.SetValue("socialmedia_platform", platform);
			do_SendLog(log);
		}

		// CHEAT
		public static void Do_LogCheating(int totalAmount)
		{
			DataCraftEvent log = get_NewGameEvent("game_playercheated", "De speler heeft vals gespeeld!");
			// The caller's value is logged unchanged; this class keeps no cheat count of its own.
			log.SetValue("times_cheated", totalAmount);
			do_SendLog(log);
		}

		// private helper functions
		static DataCraftEvent get_NewEvent(string eventName, string description)
		{
			// Every event starts here. The timestamp is taken in UTC, so events from devices in
			// different time zones sort on one scale.
			DataCraftEvent log = new DataCraftEvent(eventName, description);
			log.SetValue("timestamp", DateTime.UtcNow);

			// The user and group relations are attached only when SessionManager holds them, so
			// events logged before login go out without these links instead of failing.
			if (SessionManager.user != null)
				log.SetRelation("user", SessionManager.user);

			if (SessionManager.mainGroup != null)
				log.SetRelation("group", SessionManager.mainGroup);

			return log;
		}

		static DataCraftEvent get_NewGameEvent(string eventName, string description)
		{
			// Builds on get_NewEvent, so game events also carry the timestamp and session
			// relations before level and day are added.
			DataCraftEvent log = get_NewEvent(eventName, description);
			log.SetValue("level", MiriNor.Singleton<LevelManager>.Instance.Get_Level());
			log.SetValue("time_day", MiriNor.Singleton<TimeManager>.Instance.CurrentDay);
			return log;
		}

		static void do_SendLog(DataCraftEvent log, bool isSaveGameLog = true)
		{
			// With no client the event is built but never committed, and nothing is kept for
			// later.
			if (MHDataCraftClient.Instance == null) return;

			// This method only commits; pushing is the separate step in Do_PushLogs.
			MHDataCraftClient.Instance.Commit(log);
		}
	}
}

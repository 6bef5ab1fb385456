/*
 * Holds the saved state of a horse kept in the stable (join day, care profile, health, happiness,
 * unclaimed rent) along with one care timer per care type. Player, employee, specialist and
 * outside care all go through do_CareForHorse, which checks the profile, spends resources and
 * marks the matching timer satisfied. Timers are created in every constructor, and their data is
 * read and written after the base horse data. The day and minute hooks pass through to each timer;
 * the day hooks also reset the player-care flag and clear the paddock and ride schedules, which
 * are not saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL
{
	public class HorseData_Stabled : HorseData
	{
		//-------------------------------------------------------------------------//
		public const string dataKey = "horse_stabled";
		public override string Get_DataKey()
		{
			return dataKey;
		}
		//-------------------------------------------------------------------------//
		protected SavableInt stabledSince = new SavableInt("joined_since");		// Day this horse joined the stable
		/// <summary>
		/// Int array keyed by HorseCareType; its bool view decides in do_CareForHorse whether a
		/// care type applies to this horse at all.
		/// </summary>
		protected SavableArray_Int careProfile = new SavableArray_Int("careprofile", typeof(HorseCareType));
		protected SavablePercentage health = new SavablePercentage("health");
		protected SavablePercentage happiness = new SavablePercentage("happiness");
		/// <summary>
		/// Grows through Do_PayRent until Do_ClaimRent pays it out and zeroes it.
		/// </summary>
		protected SavableInt unclaimedRent = new SavableInt("unclaimed_money");
		//-------------------------------------------------------------------------//
		private bool isInstantiated;
		/// <summary>
		/// Not saved; set by Do_PlayerCareForHorse and reset by On_StartOfDay.
		/// </summary>
		private bool caredForByPlayer;

		/// <summary>
		/// Empty until do_CreateCareTimers runs, so every timer loop is a no-op before then.
		/// </summary>
		private HorseCareTimer[] careTimers = new HorseCareTimer[] { };

		private GameTime scheduledPaddockTime = GameTime.Null;
		private List<GameTime> scheduledRideTimes = new List<GameTime>();

		public bool IsInstantiated { get { return isInstantiated; } }
		public int StabledSinceDay { get { return stabledSince.value; } }
		public int UnclaimedRent { get { return unclaimedRent.value; } }

		/// <summary>
		/// Creates the timers but, unlike the other constructors, does not set their default state.
		/// </summary>
		public HorseData_Stabled() : base()
		{
			do_CreateCareTimers();
		}
		public HorseData_Stabled(HorseType type, int stabledSince, HorseCareProfile careProfile) : base(type, new Vector2Int(1, 8))
		{
			this.stabledSince.value = stabledSince;
			careProfile.Do_Save(this.careProfile);
			// New horses start with health between 0.7 and 0.9 and happiness between 0.6 and 0.9.
			this.health.PercentageValue = UnityEngine.Random.Range(0.7f, 0.9f);
			this.happiness.PercentageValue = UnityEngine.Random.Range(0.6f, 0.9f);

			do_CreateCareTimers();
			do_SetDefaultCareState();
		}
		/// <summary>
		/// Copies identity, variant, gender, name, type and productivity from an existing horse
		/// record.
		/// </summary>
		public HorseData_Stabled(HorseData horseData, int stabledSince, HorseCareProfile careProfile) : base(horseData.Get_ID(), horseData.Variant, horseData.Gender, horseData.Name, horseData.Type, horseData.BaseProductivity)
		{
			this.stabledSince.value = stabledSince;
			careProfile.Do_Save(this.careProfile);
			this.health.PercentageValue = UnityEngine.Random.Range(0.7f, 0.9f);
			this.happiness.PercentageValue = UnityEngine.Random.Range(0.6f, 0.9f);

			do_CreateCareTimers();
			do_SetDefaultCareState();
		}

		public override bool Do_ReadData(SaveFileData saveData)
		{
			// Base data is read first and its result is ignored; this always returns true.
			base.Do_ReadData(saveData);

			foreach(HorseCareTimer careTimer in careTimers) 
				careTimer.Do_ReadData(saveData);

			return true;
		}
		public override bool Do_WriteData(out SaveFileData saveData)
		{
			base.Do_WriteData(out saveData);

			foreach(HorseCareTimer careTimer in careTimers)
				careTimer.Do_SaveData(saveData);

			return true;
		}

		//-------------------------------------------------------------------------//

		public Percentage Get_Health()
		{
			Percentage p = health.Percentage;
			// Each owned buff adds 100 points to the returned value; the stored field is not
			// assigned here, so boosts are not saved.
			if(MiriNor.Singleton<UnlockManager>.Instance.Get_HasBuff(BuffType.Boost_HorseHealth1))
				p.PointsValue += 100;
			if(MiriNor.Singleton<UnlockManager>.Instance.Get_HasBuff(BuffType.Boost_HorseHealth2))
				p.PointsValue += 100;
			return p;
		}
		public Percentage Get_Happiness()
		{
			Percentage p = happiness.Percentage;
			if(MiriNor.Singleton<UnlockManager>.Instance.Get_HasBuff(BuffType.Boost_HorseHappiness1))
				p.PointsValue += 100;
			if(MiriNor.Singleton<UnlockManager>.Instance.Get_HasBuff(BuffType.Boost_HorseHappiness2))
				p.PointsValue += 100;
			return p;
		}

		public int Get_CaregiverBurden()
		{
			// Rebuilds a HorseCareProfile from the saved array on every call.
			HorseCareProfile careProfile = new HorseCareProfile(this.careProfile);
			return careProfile.Get_CaregiverBurden();
		}
		public int Get_RideProductivity()
		{
			// Productivity rises from BaseProductivity to double over 112 days and is capped at 4;
			// for example base 2 after 56 days gives t = 0.5 and Lerp(2, 4, 0.5) = 3, while a day
			// before the join day clamps t to 0.
			float t = Mathf.Clamp01((MiriNor.Singleton<TimeManager>.Instance.CurrentDay - this.StabledSinceDay) / 112f);
			return Mathf.Min(Mathf.RoundToInt(Mathf.Lerp(BaseProductivity, BaseProductivity * 2, t)), 4);
		}
		public int Get_CareProfileValue(HorseCareType careType)
		{
			return careProfile.Get_Value(careType);
		}

		public bool Get_HasBeenCaredFor()
		{
			bool hasBeenCaredFor = true;
			// Only NONE, Satisfied and NeedsAttention count as cared for; any other phase on any
			// timer gives false, and an empty timer array gives true.
			foreach(HorseCareTimer careTimer in careTimers)
				if(careTimer.carePhase != HorseCarePhase.NONE && careTimer.carePhase != HorseCarePhase.Satisfied && careTimer.carePhase != HorseCarePhase.NeedsAttention)
				{
					hasBeenCaredFor = false;
					break;
				}
			return hasBeenCaredFor;
		}
		public bool Get_HasBeenCaredForByPlayer()
		{
			return this.caredForByPlayer;
		}
		public bool Get_TimerState(HorseCareType careType, out HorseCarePhase carePhase, out GameTime timeSpan)
		{
			foreach(HorseCareTimer careTimer in careTimers)
				if(careTimer.CareType == careType)
				{
					carePhase = careTimer.carePhase;
					timeSpan = careTimer.Get_Timespan();
					return true;
				}
			// No timer for this type: phase NONE, a zero span and false.
			carePhase = HorseCarePhase.NONE;
			timeSpan = new GameTime(0);
			return false;
		}

		public ExclemationState Get_ExclemationState()
		{
			ExclemationState[] states = new ExclemationState[this.careTimers.Length];
			for(int i = 0; i < states.Length; i++)
			{
				states[i] = careTimers[i].Get_ExclemationState();
				// An OutsideTime alert is hidden once a paddock time has been scheduled for today.
				if(careTimers[i].CareType == HorseCareType.OutsideTime && states[i] != ExclemationState.NONE && this.scheduledPaddockTime != null && !this.scheduledPaddockTime.Get_IsNull())
				{
					states[i] = ExclemationState.NONE;
				}
			}
			return ExclemationIcon.Get_HighestState(states);
		}

		public GameTime Get_ScheduledPaddockTime()
		{
			return scheduledPaddockTime;
		}
		public GameTime Get_NextScheduledRideTime()
		{
			GameTime currentTime = MiriNor.Singleton<TimeManager>.Instance.CurrentTime;

			GameTime soonestTime = GameTime.Null;
			// Times the current time is already after are skipped; the earliest remaining one
			// wins, and a copy of GameTime.Null is returned when none remain.
			foreach(GameTime time in scheduledRideTimes)
				if(currentTime.Get_IsAfter(time))
				{
					// Do Nothing
				}
				else if(soonestTime.Get_IsNull())
				{
					soonestTime = time;
				}
				else if(time.Get_IsBefore(soonestTime))
				{
					soonestTime = time;
				}
			return new GameTime(soonestTime);
		}

		//-------------------------------------------------------------------------//

		public void Do_MarkAsInstantiated()
		{
			this.isInstantiated = true;
		}
		public void Do_MarkInstanceDestroyed()
		{
			this.isInstantiated = false;
		}

		public void Do_ModifyHealth(int value)
		{
			// Adds raw points to the stored value; negative values lower it.
			this.health.PointsValue += value;
		}
		public void Do_ModifyHappiness(int value)
		{
			this.happiness.PointsValue += value;
		}

		public bool Do_EmployeeCare(List<Instance_Paddock> paddocks, int careCapacity, out int careBurden)
		{// Non-Player care goes through each care task in turn, within the given care capacity
			int totalCareBurden = 0;

			// `&=` on bools evaluates both sides, so a task that does not fit the capacity marks
			// the result false but later, cheaper tasks are still tried in this order.
			bool allTasksDone = true;
			// Food
			allTasksDone &= do_CareTask(HorseCareType.PrimaryFood);
			allTasksDone &= do_CareTask(HorseCareType.PowerFood);
			// Water
			allTasksDone &= do_CareTask(HorseCareType.Water);
			// Clean Stable
			allTasksDone &= do_CareTask(HorseCareType.RemoveManure);
			allTasksDone &= do_CareTask(HorseCareType.PlaceStraw);
			allTasksDone &= do_CareTask(HorseCareType.Brush);
			// Check Outside
			allTasksDone &= do_OutsideTask();

			careBurden = totalCareBurden;
			return allTasksDone;

			bool do_CareTask(HorseCareType type)
			{
				HorseCareTimer timer = this.get_CareTimer(type);
				// Timers already NONE or Satisfied need no work and count as done.
				if(timer.carePhase == HorseCarePhase.NONE || timer.carePhase == HorseCarePhase.Satisfied)
					return true;

				int careBurden = HorseCareProfile.Get_CareBurdenInfo(type);
				// A task costing more than the remaining capacity is left undone.
				if(careBurden > careCapacity)
					return false;

				// A refusal from do_CareForHorse (disabled in the profile, missing resources)
				// still counts as done and uses no capacity.
				if(do_CareForHorse(type, false, out careBurden) == false)// Not enough Resources
					return true;

				// careCapacity is the captured parameter, so each finished task shrinks what the
				// tasks after it can use.
				careCapacity -= careBurden;
				totalCareBurden += careBurden;
				return true;
			}
			bool do_OutsideTask()
			{
				// Any ride scheduled today counts as outside time.
				if(scheduledRideTimes.Count > 0)
					return true;

				// Look for reservable paddock
				HorseCareType type = HorseCareType.OutsideTime;
				HorseCareTimer timer = this.get_CareTimer(type);
				// Only NeedsAttention, Overdue and Neglected lead to a paddock search.
				if(timer.carePhase != HorseCarePhase.NeedsAttention 
				&& timer.carePhase != HorseCarePhase.Overdue 
				&& timer.carePhase != HorseCarePhase.Neglected)
					return true;

				int careBurden = HorseCareProfile.Get_CareBurdenInfo(type);
				if(careBurden > careCapacity)
					return false;

				// Get horse instance
				if(MiriNor.Singleton<HorseManager>.Instance.Get_Instance(Get_ID(), out Instance_Horse horse) == false)
					return false;

				// Find paddock
				MiriNor.FrankRandom.Do_ShuffleList(ref paddocks);
				// Paddocks are tried in shuffled order; the first one that accepts a reservation
				// uses up the burden.
				foreach(Instance_Paddock paddock in paddocks)
					if(paddock.Do_ReserveSpot(horse))
					{
						careCapacity -= careBurden;
						totalCareBurden += careBurden;
						return true;
					}
					
				return false;
			}
		}
		public bool Do_SpecialistCare(HorseCareType careType)
		{
			// Only Dentist, HoofSmith and Deworming are accepted; other types are logged and
			// return false.
			if(careType != HorseCareType.Dentist
			&& careType != HorseCareType.HoofSmith
			&& careType != HorseCareType.Deworming)
			{
				Debug.LogError(careType);
				return false;
			}
			// The care result is discarded, so an accepted type returns true even if the profile
			// disables it.
			this.do_CareForHorse(careType, true, out _);
			return true;
		}
		public bool Do_PlayerCareForHorse(HorseCareType careType)
		{
			// The flag is set before the attempt, so a failed attempt still counts as player care
			// for the day.
			this.caredForByPlayer = true;
			return this.do_CareForHorse(careType, true, out _);
		}

		public bool Do_OutsideCare()
		{
			// The timer is satisfied before the shared routine runs, so it stays satisfied even
			// when the profile disables outside time.
			this.get_CareTimer(HorseCareType.OutsideTime).Do_SetSatisfied(false);
            return this.do_CareForHorse(HorseCareType.OutsideTime, true, out _);
		}

		public bool Do_ForceCaredFor()
		{
			void do_Care(HorseCareType careType)
			{
				if(careType == HorseCareType.NONE)
					return;

				HorseCareTimer timer = this.get_CareTimer(careType);
				if(timer == null)
					return;
				
				timer.Do_SetSatisfied(false);
			}

			// Walks the enum by ordinal 0 to count-1, so it relies on HorseCareType values being
			// contiguous from 0; types without a timer are skipped.
			int careTypeCount = Enum.GetNames(typeof(SELTAVEL.HorseCareType)).Length;
			for(int i = 0; i < careTypeCount; i++)
				do_Care((SELTAVEL.HorseCareType)i);
				
			this.health.PercentageValue = 1f;
			this.happiness.PercentageValue = 1f;
			return true;
		}

		public bool Do_ClaimRent()
		{
			// Nothing to pay out: finances are untouched and false is returned.
			if(this.unclaimedRent.value == 0)
				return false;

			MiriNor.Singleton<FinanceManager>.Instance.Do_AddMoney(this.unclaimedRent.value, FinancialHistoryType.Inc_Rec_Pension);
			this.unclaimedRent.value = 0;
			return true;
		}
		public bool Do_PayRent(int rent)
		{
			this.unclaimedRent.value += rent;
			return true;
		}

		public void Do_SchedulePaddockTime(GameTime time)
		{
			// Replaces any earlier paddock slot; only one is held per day.
			this.scheduledPaddockTime = new GameTime(time);
		}
		public void Do_ScheduleRideTime(GameTime time)
		{
			scheduledRideTimes.Add(new GameTime(time));
		}

		public void On_StartOfDay(int day)
		{
			this.caredForByPlayer = false;
			foreach(HorseCareTimer careTimer in careTimers)
				careTimer.On_StartOfDay(day);
		}
		public void On_EndOfDay(int day)
		{
			// Schedules are cleared before the timers run their end-of-day step.
			scheduledPaddockTime = GameTime.Null;
            scheduledRideTimes.Clear();
			foreach(HorseCareTimer careTimer in careTimers)
				careTimer.On_EndOfDay(day);
		}
		public void On_MinuteStep()
		{
			foreach(HorseCareTimer careTimer in careTimers)
				careTimer.On_MinuteStep();
		}

		//-------------------------------------------------------------------------//

		private HorseCareTimer get_CareTimer(HorseCareType careType)
		{
			foreach(HorseCareTimer timer in careTimers)
				if(timer.CareType == careType)
					return timer;
			// Types with no timer give null.
			return null;
		}
		private void do_CreateCareTimers()
		{
			// One timer per care type listed: six daily timers and four long-period timers,
			// including OutsideTime.
			careTimers = new HorseCareTimer[]
			{
				new HorseCareTimer_Daily(this, HorseCareType.PrimaryFood, 5, 5),
				new HorseCareTimer_Daily(this, HorseCareType.PowerFood, 3, 3),
				new HorseCareTimer_Daily(this, HorseCareType.Water, 5, 5),
				new HorseCareTimer_Daily(this, HorseCareType.RemoveManure, 5, 5),
				new HorseCareTimer_Daily(this, HorseCareType.PlaceStraw, 5, 5),
				new HorseCareTimer_Daily(this, HorseCareType.Brush, 0, 10),

				new HorseCareTimer_Long(this, HorseCareType.Dentist, 56, 5, 20, 20),
				new HorseCareTimer_Long(this, HorseCareType.HoofSmith, 56, 5, 20, 20),
				new HorseCareTimer_Long(this, HorseCareType.Deworming, 56, 5, 20, 20),

				new HorseCareTimer_Long(this, HorseCareType.OutsideTime, 1, 2, 0, 10),
			};
		}
		private void do_SetDefaultCareState()
		{
			foreach(HorseCareTimer timer in careTimers)
				timer.Do_SetDefaultState();
		}
		
		private bool do_CareForHorse(HorseCareType type, bool logErrors, out int careBurden)
		{
			// Shows a popup only when logErrors is set, then reports failure.
			bool on_Fail(string message)
			{
				if(logErrors)
					Window_Popup.Show(new LocString("Localization_Employees", message), false);
				return false;
			}

			// careBurden stays 0 on every failure path.
			careBurden = 0;
			// Checks run in order: profile flag, timer phase, then the resource cost of the type.
			if(careProfile.Get_BoolValue(type) == false)
				return false;
			
			HorseCareTimer careTimer = get_CareTimer(type);
			if(careTimer.carePhase == HorseCarePhase.NONE)
				return false;

			if(type == HorseCareType.PrimaryFood)
			{
				// Feeding takes 10 hay, and placing straw takes 12 straw; if storage cannot supply
				// it, nothing is spent and the timer stays unsatisfied.
				if(MiriNor.Singleton<BuildingManager>.Instance.Do_SubtractResources(10, StorageType.Hay) == false)
					return on_Fail("[EMPLOYEE_HORSECARE_ERROR_FOOD]");
			}
			else if(type == HorseCareType.PowerFood)
			{
				return on_Fail("[EMPLOYEE_HORSECARE_ERROR_POWERFOOD]");
			}
			else if(type == HorseCareType.RemoveManure)
			{
				// Removing manure adds 8 manure to storage and fails if that add is refused.
				if(MiriNor.Singleton<BuildingManager>.Instance.Do_AddManure(8) == false)
					return on_Fail("[EMPLOYEE_HORSECARE_ERROR_MANURE]");
			}
			else if(type == HorseCareType.PlaceStraw)
			{
				if(MiriNor.Singleton<BuildingManager>.Instance.Do_SubtractResources(12, StorageType.Straw) == false)
					return on_Fail("[EMPLOYEE_HORSECARE_ERROR_STRAW]");
			}

			// Success marks the timer satisfied and reports the type's care burden.
			careTimer.Do_SetSatisfied(false);
			careBurden = HorseCareProfile.Get_CareBurdenInfo(type);
			return true;
		}
	}
}

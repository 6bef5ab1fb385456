/*
 * Keeps the list of scheduled game events and saves it together with the last trigger day. Each
 * start of day drops expired events, plays those starting that day, then runs random planning; end
 * of day hands back the pause token. Active events of one type add their percentage points into a
 * price multiplier used for storage goods.
 */
namespace SELTAVEL
{
	using MiriNor;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public class EventManager : Singleton<EventManager>, IStartOfDay, IEndOfDay
	{
		public const string dataKey = "eventmanager";
		public const string lastTriggerKey = "last_trigger_day";
		private List<GameEvent> events = new();

		private PauseActionToken pauseAction;

		/// <summary>
		/// Saved under lastTriggerKey inside this manager's own record; set to the day of each
		/// event that is planned.
		/// </summary>
		private SavableInt lastEventTriggerDay = new(lastTriggerKey);

		#region Read/Write
		public void Do_ReadData(SaveFile saveFile)
		{
			// Replaces the in-memory list with the events read from the save.
			events = ReadWriteUtility.Do_ReadData<GameEvent>("event", saveFile).ToList();

			// Loaded only when a record with dataKey exists; otherwise the current value stays.
			if (saveFile.Get_FirstSaveData(dataKey, out var data))
				lastEventTriggerDay.Do_Load(data);
		}

		public void Do_WriteData(SaveFile saveFile)
		{
			// Save the events
			ReadWriteUtility.Do_WriteData(events, saveFile);

			// Create and save Eventmanger data
			var data = new SaveFileData(dataKey);
			lastEventTriggerDay.Do_Save(data);
			saveFile.Do_AddData(data);
		}
		#endregion

		public void Test_PlayEvent(SaveEvent saveEvent)
		{
			do_PlanEvent(Singleton<TimeManager>.Instance.CurrentDay + 1, saveEvent);

			Debug.Log("Het event is voor morgen ingepland.");
		}

		/// <summary>
		/// Sums Percentage over events of this type whose start day has come, skipping any without
		/// a cached SaveEvent; e.g. active hay events of 10 and -5 give 5.
		/// </summary>
		public int Get_ActiveEventPercentagePoints(EventType type)
		{
			int currentDay = Singleton<TimeManager>.Instance.CurrentDay;
			
			int result = 0;
			foreach (var ev in events)
			{
				if (ev.StartDay.value <= currentDay && ev.Type.EnumValue == type)
				{
					if (ev.Get_SaveEvent(out var saveEvent))
						result += saveEvent.Percentage;
				}
			}

			return result;
		}
		
		public float Get_ActiveEventMultiplier(EventType type)
		{
			int percentagePoints = Get_ActiveEventPercentagePoints(type);
			// Example: 25 points give 1 + 0.25 = 1.25; -10 give 0.9.
			return 1f + GameEvent.Get_Percentage(percentagePoints);
		}

		/// <summary>
		/// Only hay and straw map to price events; any other storage type logs an error and returns
		/// a neutral 1.
		/// </summary>
		public float Get_ActiveEventMultiplier(StorageType type)
		{
			if (type == StorageType.Hay)
				return Get_ActiveEventMultiplier(EventType.PriceChange_Hay);
			else if (type == StorageType.Straw)
				return Get_ActiveEventMultiplier(EventType.PriceChange_Straw);

			Debug.LogError(type);
			return 1f;
		}

		/// <summary>
		/// Expired events are dropped before today's are played, so an event with duration 0 is
		/// removed on its start day and never plays.
		/// </summary>
		public void On_StartOfDay(int day)
		{
			do_CheckExpiredEvents(day);
			do_PlayNextEvent();
			do_PlanRandomEvent(day);
		}

		public void On_EndOfDay(int day)
		{
			PauseActionToken.Do_Return(ref pauseAction);
		}

		private bool do_PlanRandomEvent(int currentDay)
		{
			return false;
		}

		/// <summary>
		/// Events whose type is NONE are rejected and leave lastEventTriggerDay unchanged.
		/// </summary>
		private bool do_PlanEvent(int day, SaveEvent saveEvent)
		{
			var newEvent = new GameEvent(day, saveEvent);

			if (newEvent.Type.EnumValue == EventType.NONE)
				return false;

			events.Add(newEvent);
			lastEventTriggerDay.value = day;

			if (newEvent.Type.EnumValue == EventType.EmployeeAbsent_Caregiver)
			{
				Debug.LogError("What to do here..");
			}

			return true;
		}

		private void do_PlayNextEvent()
		{
			int currentDay = Singleton<TimeManager>.Instance.CurrentDay;

			foreach (var ev in events)
			{
				// Plays only events that start exactly today and are not flagged as triggered.
				if (ev.HasBeenTriggered.BoolValue || ev.StartDay.value != currentDay)
					continue;

				do_PlayEvent(ev);
			}
		}

		/// <summary>
		/// Removes events without a cached SaveEvent or whose run is over: start 5 with duration 3
		/// stays on days 5 to 7 and is removed at the start of day 8.
		/// </summary>
		private void do_CheckExpiredEvents(int currentDay)
		{
			SaveEvent saveEvent;
			
			for (int i = 0; i < events.Count; i++)
			{
				if (!events[i].Get_SaveEvent(out saveEvent)
					|| events[i].StartDay.value + saveEvent.Duration <= currentDay)
				{
					events.RemoveAt(i);
					// Step back after RemoveAt so the element that moved into slot i is checked
					// too.
					i--;
				}
			}
		}

		private void do_PlayEvent(GameEvent gameEvent)
		{
			// Types not listed here do nothing.
			switch (gameEvent.Type.EnumValue)
			{
				case EventType.PriceChange_Hay:
				case EventType.PriceChange_Straw:
				case EventType.PriceChange_Construction:
				case EventType.PriceChange_Horses:
					do_PlayEvent_PriceChange(gameEvent);
					break;

				case EventType.EmployeeAbsent_Caregiver:
					do_PlayEvent_EmployeeAbsent(gameEvent);
					break;

				case EventType.Cost_Doctor:
				case EventType.Cost_Permit:
					do_PlayEvent_Cost(gameEvent);
					break;
			}
		}

		private void do_PlayEvent_PriceChange(GameEvent gameEvent)
		{
			Debug.LogError("TODO");
		}
		
		private void do_PlayEvent_EmployeeAbsent(GameEvent gameEvent)
		{
			Debug.LogError("TODO");
		}
		
		private void do_PlayEvent_Cost(GameEvent gameEvent)
		{
			Debug.LogError("TODO");
		}
	}
}

using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    /// <summary>
    /// A timer for activating timed effects over short periods of time.
    /// </summary>
    public class MinuteTimer : SavableInt
    {
        /// <summary>
        /// 84 steps is 14 hours (6:00 to 20:00); 60 steps is the 10-hour night, 144 in total.
        /// </summary>
        const int minuteStepsPerDay = 84;
        const int minuteStepsPerNight = 60;
        
        public MinuteTimer(string key) : base(key, -1)
        {
        }

        #region Methods
        /// <summary>
        /// Returns true if trigger time is before end of day
        /// </summary>
        public bool Get_WillBeTriggeredToday()
        {
            return value < minuteStepsPerDay;
        }

        /// <summary>
        /// Returns true if trigger time has passed last night and hasn't been triggered yet
        /// </summary>
        public bool Get_WasTriggeredLastNight(out int overTime)
        {
            // If positive, later than day but earlier than next day
            if (value > 0)
            {
                overTime = 0;
                return false;
            }
            // Zero and below count as passed, e.g. value -4 gives overTime 4.
            overTime = -value;
            return true;
        }

        /// <summary>
        /// Returns true if the trigger will happen during the normal day time.
        ///     Outputs the time of trigger.
        /// </summary>
        public bool Get_TriggerTime(out int hour, out int minuteStep)
        {
            if (value >= 0 == false || Get_WillBeTriggeredToday() == false)
            {
                hour = 0;
                minuteStep = 0;
                return false;
            }

            // e.g. value 20 gives 3 h 2 steps, then +6 makes 9:20.
            hour = Mathf.FloorToInt(value / 6);
            minuteStep = value - (hour * 6);
            hour += 6;
            return true;
        }

        /// <summary>
        /// Returns true if the trigger will not happen during the normal day time.
        ///     Outputs the time of trigger.
        /// </summary>
        public bool Get_TriggerTime(out GameTime triggerTime)
        {
            // triggerTime is set even when this returns false. The result is the inverse of the
            // other overload's.
            triggerTime = GameTime.Combine(GameTime.DayStartTime, new GameTime(value));
            return (value >= 0 == false || Get_WillBeTriggeredToday() == false);
        }

        public GameTime Get_TimeSpanLeft(GameTime currentTime)
        {
            // The result is ignored; the span uses triggerTime either way.
            Get_TriggerTime(out GameTime triggerTime);
            return triggerTime.Get_TimeSpan(currentTime);
        }

        public void Do_DayStep()
        {
            // After a day, the trigger sits 84 steps closer to the next day's start.
            value -= minuteStepsPerDay;
        }

        public void Do_NightStep()
        {
            value -= minuteStepsPerNight;
        }
        #endregion
    }
}

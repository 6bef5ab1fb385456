/*
 * Models a time of day as whole hours plus minute steps of ten minutes, six steps per hour.
 * Constructors and the Add and Remove methods carry overflow into Hour. Get_TotalMinuteSteps
 * flattens a time into one count, which Combine and Get_TimeSpan rebuild from. Day start is 6:00
 * and day end is 20:00, and FromNow reads the current time from TimeManager. An hour of -1 marks
 * the Null time, and comparisons and formatting work on the two fields.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class GameTime
    {
        public int Hour { get; private set; }
        public int MinuteStep { get; private set; }
        /// <summary>
        /// Derived rather than stored: step 3 reads as 30 minutes.
        /// </summary>
        public int Minute { get => MinuteStep * 10; }

        public static GameTime Null { get => new GameTime(-1, 0); }
        public static GameTime DayStartTime { get => new GameTime(6, 0); }
        public static GameTime DayEndTime { get => new GameTime(20, 0); }

        public GameTime()
        {
            Hour = 0;
            MinuteStep = 0;
        }

        public GameTime(int minuteSteps)
        {
            // FloorToInt rounds toward negative infinity, so 14 steps gives 2:20 and -1 step gives
            // hour -1 with step 5.
            Hour = Mathf.FloorToInt((minuteSteps) / 6f);
            MinuteStep = minuteSteps - (Hour * 6);
        }

        public GameTime(int hour, int minuteSteps)
        {
            Hour = hour;
            MinuteStep = minuteSteps;
            // Only overflow is normalized: (6, 14) becomes 8 hours and 2 steps, while a negative
            // step count is kept as given.
            if (minuteSteps >= 6)
            {
                int minuteOffset = Mathf.FloorToInt((minuteSteps) / 6f);
                Hour += minuteOffset;
                MinuteStep -= minuteOffset * 6;
            }
        }

        public GameTime(GameTime toCopy)
        {
            Hour = toCopy.Hour;
            MinuteStep = toCopy.MinuteStep;
        }

        public static GameTime Combine(GameTime a, GameTime b)
        {
            return new GameTime(a.Get_TotalMinuteSteps() + b.Get_TotalMinuteSteps());
        }

        public static GameTime FromStart(int minuteSteps)
        {
            // Starts at 6:00, the same value as DayStartTime, and carries the added steps into
            // hours.
            GameTime result = new GameTime(6, 0);
            result.Do_AddMinuteSteps(minuteSteps);
            return result;
        }

        public static GameTime FromEnd(int minuteSteps)
        {
            GameTime result = new GameTime(20, 0);
            // Counts back from 20:00, borrowing hours, so FromEnd(3) gives 19:30.
            result.Do_RemoveMinuteSteps(minuteSteps);
            return result;
        }

        public static GameTime FromNow(int minuteSteps)
        {
            // Copies the fields so the added steps do not change TimeManager's own CurrentTime.
            GameTime result = new GameTime(TimeManager.Instance.CurrentTime.Hour, TimeManager.Instance.CurrentTime.MinuteStep);
            result.Do_AddMinuteSteps(minuteSteps);
            return result;
        }

        public static GameTime Random(int minHour, int maxHour)
        {
            // The integer Range excludes its upper bound, so hour stays below maxHour and the step
            // is 0 to 5.
            int hour = UnityEngine.Random.Range(minHour, maxHour);
            int minute = UnityEngine.Random.Range(0, 6);
            return new GameTime(hour, minute);
        }

        #region Methods
        /// <summary>
        /// Returns the total time added to this as minutes
        /// </summary>
        public int Get_TotalMinutes()
        {
            return Get_TotalMinuteSteps() * 10;
        }

        /// <summary>
        /// Returns the total time added to this as minute steps
        /// </summary>
        public int Get_TotalMinuteSteps()
        {
            return (Hour * 6) + MinuteStep;
        }

        public bool Get_IsNull()
        {
            return Hour == -1;
        }

        /// <summary>
        /// Returns true if hour and minutes are zero or less
        /// </summary>
        public bool Get_IsZeroOrNegative()
        {
            // Checks Hour first, so the step decides only when Hour is exactly 0; this relies on
            // MinuteStep being 0 to 5.
            if (Hour > 0)
            {
                return false;
            }
            if (Hour < 0)
            {
                return true;
            }
            if (MinuteStep > 0)
            {
                return false;
            }
            return true;
        }

        public bool Get_IsSameTime(GameTime other)
        {
            return Hour == other.Hour && MinuteStep == other.MinuteStep;
        }

        /// <summary>
        /// Returns 1 if this time is after other time, -1 if it's before other time or 0 if it's the same time.
        /// </summary>
        public int Get_DeltaSign(GameTime other)
        {
            // Same ordering as comparing Get_TotalMinuteSteps, as long as both steps are
            // normalized to 0 to 5.
            if (Hour > other.Hour)
            {
                return 1;
            }
            if (Hour < other.Hour)
            {
                return -1;
            }
            if (MinuteStep > other.MinuteStep)
            {
                return 1;
            }
            if (MinuteStep < other.MinuteStep)
            {
                return -1;
            }

            return 0;
        }

        public bool Get_IsBefore(GameTime other)
        {
            return Get_DeltaSign(other) < 0;
        }
        public bool Get_IsBeforeOrSame(GameTime other)
        {
            return Get_DeltaSign(other) <= 0;
        }
        public bool Get_IsAfter(GameTime other)
        {
            return Get_DeltaSign(other) > 0;
        }
        public bool Get_IsAfterOrSame(GameTime other)
        {
            return Get_DeltaSign(other) >= 0;
        }

        public GameTime Get_TimeSpan(GameTime otherTime)
        {
            // Absolute difference, so argument order does not matter: 8:20 against 6:50 is 50
            // minus 41 steps, giving 1:30.
            return new GameTime(Mathf.Abs(Get_TotalMinuteSteps() - otherTime.Get_TotalMinuteSteps()));
        }
        #endregion
        #region String Methods
        // 2 digits spacing modifier in positive and negative hours
        public string Get_StringClockStyle()
        {
            return string.Format("{0:00}:{1:00}", Hour, Minute);
        }

        public string Get_StringTimeSpanStyle()
        {
            // The key starts empty and is chosen below; only the plural keys get a number
            // parameter.
            LocString locstring = new LocString("Localization", "");
            // With Hour 0 this is just MinuteStep times ten.
            int minutes = Get_TotalMinutes();
            int hours = Hour;
            if (hours == 0)
            {
                if (minutes == 1)
                {
                    locstring.key = "[TIME_MINUTE]";
                }
                else
                {
                    locstring.key = "[TIME_MINUTES]";
                    locstring.parameters = new string[] { minutes.ToString()
            };
                }
                return locstring.Get_String();
            }
            // Picks the largest unit that reaches one, truncating each step: 50 hours gives 2 days
            // and 0 weeks, so [TIME_DAYS] with 2. Weeks become months at 4 and months become years
            // at 4, matching GameDate.
            int days = Mathf.FloorToInt(hours / 24.0f);
            if (days == 0)
            {
                if (hours == 1)
                {
                    locstring.key = "[TIME_HOUR]";
                }
                else
                {
                    locstring.key = "[TIME_HOURS]";
                    locstring.parameters = new string[] { Hour.ToString() };
                }
                return locstring.Get_String();
            }
            int weeks = Mathf.FloorToInt(days / 7.0f);
            if (weeks == 0)
            {
                if (days == 1)
                {
                    locstring.key = "[TIME_DAY]";
                }
                else
                {
                    locstring.key = "[TIME_DAYS]";
                    locstring.parameters = new string[] { days.ToString() };
                }
                return locstring.Get_String();
            }
            int months = Mathf.FloorToInt(weeks / 4.0f);
            if (months == 0)
            {
                if (weeks == 1)
                {
                    locstring.key = "[TIME_WEEK]";
                }
                else
                {
                    locstring.key = "[TIME_WEEKS]";
                    locstring.parameters = new string[] { weeks.ToString() };
                }
                return locstring.Get_String();
            }
            int years = Mathf.FloorToInt(months / 4.0f);
            if (years == 0)
            {
                if (months == 1)
                {
                    locstring.key = "[TIME_MONTH]";
                }
                else
                {
                    locstring.key = "[TIME_MONTHS]";
                    locstring.parameters = new string[] { months.ToString() };
                }
                return locstring.Get_String();
            }
            if (years == 1)
            {
                locstring.key = "[TIME_YEAR]";
            }
            else
            {
                locstring.key = "[TIME_YEARS]";
                locstring.parameters = new string[] { years.ToString() };
            }
            return locstring.Get_String();
        }
        #endregion
        #region Alter Methods
        /// <summary>
        /// Borrows one hour when stepping below 0, so 7:00 becomes 6:50.
        /// </summary>
        public void Do_DecreaseMinuteStep()
        {
            MinuteStep--;
            if (MinuteStep < 0)
            {
                MinuteStep += 6;
                Hour--;
            }
        }
        public void Do_IncreaseMinuteStep()
        {
            MinuteStep++;
            if (MinuteStep >= 6)
            {
                MinuteStep -= 6;
                Hour++;
            }
        }
        /// <summary>
        /// Only carries upward; a negative amount that drops MinuteStep below 0 is not borrowed
        /// back.
        /// </summary>
        public void Do_AddMinuteSteps(int amount)
        {
            MinuteStep += amount;
            while (MinuteStep >= 6)
            {
                MinuteStep -= 6;
                Hour++;
            }
        }
        /// <summary>
        /// Mirror of Do_AddMinuteSteps: it borrows hours while the step is negative, so Hour may go
        /// below 0.
        /// </summary>
        public void Do_RemoveMinuteSteps(int amount)
        {
            MinuteStep -= amount;
            while (MinuteStep < 0)
            {
                MinuteStep += 6;
                Hour--;
            }
        }
        /// <summary>
        /// Leaves MinuteStep untouched and does no bounds check, so hours past 24 are kept.
        /// </summary>
        public void Do_AddHours(int amount)
        {
            Hour += amount;
        }
        #endregion
    }
}

/*
 * Represents a calendar date with zero-based year, month and day fields, where a year has 4 months
 * of 4 seven-day weeks, giving 28 days per month and 112 per year. Dates convert to and from a
 * single day count, and the arithmetic operators work through that count. Do_AddDay instead steps
 * the fields in place, rolling over into month and year. A day of -1 marks the Null date, and
 * Get_Text builds a localized string that shows day and year one-based.
 */
using MiriNor;
using System;
using UnityEngine;

namespace SELTAVEL
{
    [System.Serializable]
    public class GameDate : IComparable<GameDate>, IEquatable<GameDate>
    {
        public const string yearKey = "[YEAR]";
        public const int monthsInYear = 4;
        public const int weeksInMonth = 4;
        public const int daysInWeek = 7;
        public const int weeksInYear = weeksInMonth * monthsInYear;
        public const int daysInMonth = daysInWeek * weeksInMonth;
        /// <summary>
        /// 112 days, since weeksInYear is 16.
        /// </summary>
        public const int daysInYear = daysInWeek * weeksInYear;
        /// <summary>
        /// Indexed by the zero-based month field, so month must be 0 to 3 when the date is
        /// formatted.
        /// </summary>
        public static readonly string[] monthNameKeys = new string[] { "[MONTH_1]", "[MONTH_2]", "[MONTH_3]", "[MONTH_4]" };

        public int year;
        public int month;
        public int day;

        public GameDate()
        {
        }

        public GameDate(int year, int month, int day)
        {
            this.year = year;
            this.month = month;
            this.day = day;
        }

        public GameDate(GameDate toCopy)
        {
            if(toCopy == null)
            {
                return;
            }
            this.year = toCopy.year;
            this.month = toCopy.month;
            this.day = toCopy.day;
        }

        /// <summary>
        /// Splits a day count into year, month and day: 150 gives year 1 and leaves 38, then month
        /// 1 and day 10. A negative count skips both loops and lands wholly in day.
        /// </summary>
        public GameDate(int totalDays)
        {
            while (totalDays >= daysInYear)
            {
                year++;
                totalDays -= daysInYear;
            }

            while (totalDays >= daysInMonth)
            {
                month++;
                totalDays -= daysInMonth;
            }

            day = totalDays;
        }
        public int Get_TotalDays()
        {
            // Inverse of the day-count constructor: (1*4+1)*28+10 gives 150 back.
            return (((year * monthsInYear) + month) * daysInMonth) + day;
        }

        public int Get_DayOfWeek()
        {
            return day % daysInWeek;
        }

        public int Get_DayOfMonth()
        {
            return day % daysInMonth;
        }

        public int Get_DaysSince(GameDate sinceDate)
        {
            return Get_TotalDays() - sinceDate.Get_TotalDays();
        }

        public LocString Get_Text()
        {
            return new LocString("Localization", "[DATE]", (day + 1).ToString("00"), monthNameKeys[month], yearKey, (year + 1).ToString());
        }

        public string Get_String()
        {
            return Get_Text().Get_String();
        }

        /// <summary>
        /// Compares field by field, so only the sign of the result is meaningful; a null other
        /// throws.
        /// </summary>
        public int CompareTo(GameDate other)
        {
            if(year != other.year)
            {
                return year - other.year;
            }
            if(month != other.month)
            {
                return month - other.month;
            }
            return day - other.day;
        }

        public bool Equals(GameDate other)
        {
            if(other == null)
            {
                return false;
            }

            return (year == other.year)
                && (month == other.month)
                && (day == other.day);
        }

        public static GameDate Null
        {
            // A fresh instance on each call, so changing one Null never alters another.
            get => new GameDate(0, 0, -1);
        }

        public bool IsNull
        {
            get { return day == -1; }
        }

        public static GameDate operator +(GameDate a, GameDate b)
        {
            return new GameDate(a.Get_TotalDays() + b.Get_TotalDays());
        }

        public static GameDate operator +(GameDate a, int days)
        {
            return new GameDate(a.Get_TotalDays() + days);
        }

        /// <summary>
        /// Subtracting to a negative total leaves a negative day, because the constructor does not
        /// borrow from month or year.
        /// </summary>
        public static GameDate operator -(GameDate a, GameDate b)
        {
            return new GameDate(a.Get_TotalDays() - b.Get_TotalDays());
        }

        public static GameDate operator -(GameDate a, int days)
        {
            return new GameDate(a.Get_TotalDays() - days);
        }

        public override string ToString()
        {
            return Get_String();
        }

        public void Do_AddDay()
        {
            day += 1;
            if (day >= daysInMonth)
            {
                day = 0;
                Do_AddMonth();
            }
        }

        public void Do_AddMonth()
        {
            month += 1;
            if (month >= monthsInYear)
            {
                month = 0;
                Do_AddYear();
            }
        }

        public void Do_AddYear()
        {
            year += 1;
        }
    }
}

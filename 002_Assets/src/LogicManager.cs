/*
 * Keeps string-keyed dates, stored as day numbers, and boolean flags for game logic, and moves
 * both to and from a save file. Do_ReadData replaces both lists with what the file holds, and
 * Do_WriteData writes them back. Getters and setters scan linearly and act on the first entry
 * whose key matches; setters update a matching entry in place and append only when none exists.
 */
using System.Collections.Generic;
using System.Linq;
using MiriNor;

namespace SELTAVEL
{
    public class LogicManager : Singleton<LogicManager>
    {
        /// <summary>
        /// Each entry pairs a key with a day count; a GameDate passed to Do_SaveDate is reduced to
        /// total days first.
        /// </summary>
        private List<SaveDate>  savedDates = new List<SaveDate>();
        private List<SaveFlag>  savedFlags = new List<SaveFlag>();

        //------------------------------------------------------------------------/
        // Read / Write
        //------------------------------------------------------------------------/
        public void Do_ReadData(SaveFile saveFile)
        {
            // [ LOAD LOGIC DATA ]
            savedDates = ReadWriteUtility.Do_ReadData<SaveDate>("savedate", saveFile).ToList();
            savedFlags = ReadWriteUtility.Do_ReadData<SaveFlag>("saveflag", saveFile).ToList();
        }

        public void Do_WriteData(SaveFile saveFile)
        {
            // [ SAVE LOGIC DATA ]
            savedDates.Do_WriteData(saveFile);
            savedFlags.Do_WriteData(saveFile);
        }

        //------------------------------------------------------------------------/
        // Logic Checks
        //------------------------------------------------------------------------/
        public bool Get_SavedDate(string key, out GameDate date)
        {
            foreach (SaveDate saveDate in savedDates)
            {
                if (saveDate.Key != key)
                {
                    continue;
                }

                date = saveDate.Date;
                return true;
            }

            date = GameDate.Null;
            return false;
        }

        public bool Get_SavedDay(string key, out int day)
        {
            foreach (SaveDate saveDate in savedDates)
            {
                if (saveDate.Key != key)
                {
                    continue;
                }

                day = saveDate.Day;
                return true;
            }

            // With no entry for the key, day is -1 and the result is false, so callers must check
            // the return before using day.
            day = -1;
            return false;
        }

        /// <summary>
        /// Returns the flag itself rather than a found/not-found result, so with defaultValue false
        /// a stored false and a missing key look the same.
        /// </summary>
        public bool Get_SavedFlag(string key, bool defaultValue = false)
        {
            foreach (SaveFlag saveFlag in savedFlags)
            {
                if (saveFlag.Key == key)
                {
                    return saveFlag.Flag;
                }
            }

            return defaultValue;
        }

        //------------------------------------------------------------------------/
        // Setters
        //------------------------------------------------------------------------/
        public void Do_SaveDate(string key, GameDate value)
        {
            // Stores the date as its total day count and drops the int overload's result, which is
            // always true.
            Do_SaveDate(key, value.Get_TotalDays());
        }

        public bool Do_SaveDate(string key, int day)
        {
            foreach (SaveDate saveDate in savedDates)
            {
                if (saveDate.Key != key)
                {
                    continue;
                }

                saveDate.Set_Day(day);
                return true;
            }

            // Appended only when no existing key matched, so keys added through this setter stay
            // unique.
            savedDates.Add(new SaveDate(key, day));
            return true;
        }

        public bool Do_SaveFlag(string key, bool flag)
        {
            foreach (SaveFlag saveFlag in savedFlags)
            {
                if (saveFlag.Key != key)
                {
                    continue;
                }

                saveFlag.Set_Flag(flag);
                return true;
            }

            savedFlags.Add(new SaveFlag(key, flag));
            return true;
        }

        public bool Do_RemoveFlag(string key)
        {
            foreach (SaveFlag saveFlag in savedFlags)
            {
                if (saveFlag.Key != key)
                {
                    continue;
                }

                // Returning straight after Remove ends the foreach before its enumerator advances,
                // which would throw once the list has changed; only the first matching entry is
                // removed.
                savedFlags.Remove(saveFlag);
                return true;
            }

            return false;
        }
    }
}

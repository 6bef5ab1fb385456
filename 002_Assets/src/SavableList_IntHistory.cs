/*
 * Keeps a history of daily values as Vector2Int pairs, with the day in x and the amount in y, and
 * sums them or looks them up by day. Nothing prevents two entries for the same day.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SELTAVEL{
    public class SavableList_IntHistory : SavableList_Vector2Int {
        public SavableList_IntHistory(string key) : base(key){}

        public int Get_TotalValue(){
            int result = 0;
            foreach(Vector2Int entry in value){
                result += entry.y;
            }
            return result;
        }
        /// <summary>
        /// Both ends are inclusive: with entries on days 3, 5 and 8, the range 3..5 sums the first
        /// two.
        /// </summary>
        public int Get_TotalValue(int fromDay, int toDay){
            int result = 0;
            foreach(Vector2Int entry in value){
                if(entry.x < fromDay || entry.x > toDay) continue;
                result += entry.y;
            }
            return result;
        }
        /// <summary>
        /// Gives the first entry for that day, or 0 and false if there is none.
        /// </summary>
        public bool Get_ValueFromDay(int day, out int value){
            foreach(Vector2Int entry in this.value){
                if(entry.x != day) continue;
                value = entry.y;
                return true;
            }
            value = 0;
            return false;
        }
        public bool Do_AddValue(int day,int value){
            return Do_AddValue(new Vector2Int(day,value));
        }
        /// <summary>
        /// Keeps entries on or after the given day, so trimming at 5 drops day 3 but keeps days 5
        /// and 8; the list object is replaced.
        /// </summary>
        public bool Do_TrimHistory(int lowestAllowedDay){
            List<Vector2Int> history = new List<Vector2Int>();
            foreach(Vector2Int entry in value){
                if(entry.x < lowestAllowedDay) continue;
                history.Add(entry);
            }
            value = history;
            return true;
        }
    }
}

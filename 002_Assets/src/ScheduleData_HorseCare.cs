/*
 * Shared base for horse-care visits: it stores a care type and a list of horse IDs, and it cannot
 * merge.
 */
using System.Collections.Generic;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public abstract class ScheduleData_HorseCare<T> : ScheduleData<T> where T : ScheduleData<T>
    {
        protected SavableEnum<HorseCareType> careType = new SavableEnum<HorseCareType>("caretype");
        protected SavableList_Int horseIDs = new SavableList_Int("horse_ids");

        //--------------------------------------------------

        public ScheduleData_HorseCare()
        { }

        public ScheduleData_HorseCare(int day, HorseCareType careType, IEnumerable<ID> horseIDs) : base(day)
        {
            this.careType.EnumValue = careType;
            foreach (var horseID in horseIDs)
                this.horseIDs.Do_AddValueID(horseID);
        }

        /// <summary>
        /// Returns a new list on each call, so callers can change it without touching the saved
        /// IDs.
        /// </summary>
        public IEnumerable<ID> Get_HorseIDs()
        {
            var ids = new List<ID>();
            horseIDs.Do_IterateIDs(id => ids.Add(id));
            return ids;
        }

        /// <summary>
        /// Merging only logs an error. When ScheduleManager books a second visit on a taken day,
        /// the first record stays unchanged and the call still returns true.
        /// </summary>
        public override void Do_Combine(T other)
        {
            Debug.LogError($"Cannot be combined");
        }
    }
}

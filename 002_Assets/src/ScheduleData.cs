/*
 * Base type for a dated visit record: it stores the day under "day" and requires a way to merge
 * another record of the same type.
 */
using UnityEngine;

namespace SELTAVEL
{
    public abstract class ScheduleData<T> : ReadWriteSaveData where T : ScheduleData<T>
    {
        /// <summary>
        /// ScheduleManager calls this when a second visit is booked for a day that already has one,
        /// so the existing record absorbs the new one.
        /// </summary>
        public abstract void Do_Combine(T other);

        public int Day => day.value;
        protected SavableInt day = new SavableInt("day");

        //--------------------------------------------------

        public ScheduleData()
        { }

        public ScheduleData(int day)
        {
            this.day.value = day;
        }
    }
}

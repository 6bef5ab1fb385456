/*
 * Doctor visit record: a horse-care booking whose care type is chosen by the caller and exposed
 * through Get_CareType.
 */
using System.Collections.Generic;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class ScheduleData_Doctor : ScheduleData_HorseCare<ScheduleData_Doctor>
    {
        public ScheduleData_Doctor()
        { }

        public ScheduleData_Doctor(int day, HorseCareType careType, IEnumerable<ID> horseIDs) : base(day, careType, horseIDs)
        {
        }

        public override string Get_DataKey()
        {
            return "scheduledata_doctor";
        }

        /// <summary>
        /// Exposes the protected care type from the base class; ScheduleManager_Doctor reads it for
        /// both lookups and the actual visit.
        /// </summary>
        public HorseCareType Get_CareType()
        {
            return careType.EnumValue;
        }
    }
}

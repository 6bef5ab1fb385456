/*
 * Hoofsmith visit record: a horse-care booking whose care type is always fixed to HoofSmith.
 */
using System.Collections.Generic;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class ScheduleData_Hoofsmith : ScheduleData_HorseCare<ScheduleData_Hoofsmith>
    {
        public ScheduleData_Hoofsmith()
        { }

        public ScheduleData_Hoofsmith(int day, IEnumerable<ID> horseIDs) : base(day, HorseCareType.HoofSmith, horseIDs)
        {
        }

        public override string Get_DataKey()
        {
            return "scheduledata_hoofsmith";
        }
    }
}

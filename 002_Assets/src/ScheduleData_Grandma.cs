/*
 * Grandma visit record: a day plus a visit reason. When two visits land on the same day, the
 * reason with the higher enum value is kept.
 */
using System;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class ScheduleData_Grandma : ScheduleData<ScheduleData_Grandma>
    {
        public GrandmaVisitReason VisitReason => visitReason.EnumValue;
        private SavableEnum<GrandmaVisitReason> visitReason = new SavableEnum<GrandmaVisitReason>("visit_reason");

        //--------------------------------------------------

        public ScheduleData_Grandma()
        { }

        public ScheduleData_Grandma(int day, GrandmaVisitReason visitReason) : base(day)
        {
            this.visitReason.EnumValue = visitReason;
        }

        public override string Get_DataKey()
        {
            return "scheduledata_grandma";
        }

        public override void Do_Combine(ScheduleData_Grandma other)
        {
            //always higher priority takes effect
            var aValue = Convert.ToInt32(this.VisitReason);
            var bValue = Convert.ToInt32(other.VisitReason);
            // Writes the raw integer back to the savable enum, which updates VisitReason.
            visitReason.value = Mathf.Max(aValue, bValue);
        }
    }
}

/*
 * Realtor visit record: just a day, so a second booking on the same day changes nothing.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class ScheduleData_Realtor : ScheduleData<ScheduleData_Realtor>
    {
        public ScheduleData_Realtor()
        { }

        public ScheduleData_Realtor(int day) : base(day)
        {
        }

        public override string Get_DataKey()
        {
            return "scheduledata_realtor";
        }

        public override void Do_Combine(ScheduleData_Realtor other)
        {
            //aint a thing to combine
        }
    }
}

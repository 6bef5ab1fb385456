/*
 * Grandma service: it schedules her visits with a reason, counts visits and bailouts, and pays a
 * fixed bailout sum into finances.
 */
using System;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class ScheduleManager_Grandma : ScheduleManager<ScheduleManager_Grandma, ScheduleData_Grandma>
    {
        public int TotalVisits => totalVisits.value;
        private SavableInt totalVisits = new SavableInt("stats_visits");

        public int TotalBailouts => totalBailouts.value;
        private SavableInt totalBailouts = new SavableInt("stats_bailouts");

        /// <summary>
        /// Amount added to money for each bailout.
        /// </summary>
        private const int bailoutNumber = 20000;

        private CharacterInstance_Grandma grandma;

        //--------------------------------------------------

        public override string Get_DataKey()
        {
            return "schedulemanager_grandma";
        }

        public void Do_LogVisit()
        {
            this.totalVisits.value++;
        }

        public void Do_Bailout()
        {
            this.totalBailouts.value++;
            // Booked as Inc_Grandma, a type that VAT.Get_Type maps to no VAT.
            Singleton<FinanceManager>.Instance.Do_AddMoney(bailoutNumber, FinancialHistoryType.Inc_Grandma);
        }

        //--------------------------------------------------

        public override void On_EndOfDay(int day)
        {
            base.On_EndOfDay(day);
            grandma = null;
        }

        protected override GameTime get_LatestVisitTime()
        {
            // The latest time is a new random draw on each call, so the cutoff for same-day
            // requests varies within the range.
            return get_PreferredVisitTime();
        }

        protected override GameTime get_PreferredVisitTime()
        {
            return GameTime.Random(6, 7);
        }

        protected override void do_Visit(ScheduleData_Grandma visit)
        {
            // Reuses today's grandma unless she is leaving; otherwise she is spawned and her
            // behaviour started before the reason is set.
            if (grandma == null || grandma.IsLeaving)
                grandma = Singleton<CharacterManager>.Instance.Get_Character<CharacterInstance_Grandma>(CharacterIdentity.Grandma, (character) => character.Do_StartBehaviour());
            grandma.Do_SetVisitReason(visit.VisitReason);
        }
    }
}

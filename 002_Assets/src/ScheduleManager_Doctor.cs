/*
 * Doctor service: it prices visits, schedules the doctor for deworming or dentist care on listed
 * horses, and keeps saved visit and per-care horse counts.
 */
using System;
using System.Collections.Generic;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class ScheduleManager_Doctor : ScheduleManager<ScheduleManager_Doctor, ScheduleData_Doctor>
    {
        public int TotalVisits => totalVisits.value;
        private SavableInt totalVisits = new SavableInt("stats_visits");

        public int TotalHorsesHandledDeworming => totalHorsesHandled_Deworming.value;
        private SavableInt totalHorsesHandled_Deworming = new SavableInt("stats_horses_deworming");

        public int TotalHorsesHandledDentist => totalHorsesHandled_Dentist.value;
        private SavableInt totalHorsesHandled_Dentist = new SavableInt("stats_horses_dentist");

        private const float costPerVisit = 100f;
        private const float costPerHorse_Deworming = 10f;
        private const float costPerHorse_Dentist = 20f;

        private CharacterInstance_Doctor doctor;

        //--------------------------------------------------

        public override string Get_DataKey()
        {
            return "schedulemanager_doctor";
        }

        /// <summary>
        /// The cost is 100 plus a per-horse rate: 10 for deworming and 20 for dentist care. With
        /// the doctor discount buff, the total is multiplied by 0.8 and rounded. For example,
        /// dentist care for 3 horses costs 160, or 128 with the buff, and deworming for 5 horses
        /// costs 150, or 120.
        /// </summary>
        public static int Get_CostForVisit(HorseCareType horseCareType, int horseCount)
        {
            if (horseCareType != HorseCareType.Deworming && horseCareType != HorseCareType.Dentist)
            {
                Debug.LogError("Invalid caretype for doctor: " + horseCareType.ToString());
                // An invalid care type returns int.MaxValue, a price no caller could pay.
                return int.MaxValue;
            }

            // Zero horses cost nothing, and the base visit fee is waived.
            if (horseCount == 0) return 0;

            float costPerHorse = horseCareType == HorseCareType.Deworming
                ? costPerHorse_Deworming : costPerHorse_Dentist;

            var cost = costPerVisit + costPerHorse * horseCount;

            if (Singleton<UnlockManager>.Instance.Get_HasBuff(BuffType.Discount_Doctor))
                cost = Mathf.RoundToInt(cost * 0.8f);

            return Mathf.CeilToInt(cost);
        }

        /// <summary>
        /// Only searches pending visits; On_StartOfDay removes today's visit once it starts, so
        /// after that this returns NONE for today.
        /// </summary>
        public HorseCareType Get_VisitType(int day)
        {
            foreach (var visitData in scheduledVisits)
            {
                if (visitData.Day == day) return visitData.Get_CareType();
            }
            return HorseCareType.NONE;
        }

        /// <summary>
        /// Returns null, not an empty sequence, when no pending visit is on that day.
        /// </summary>
        public IEnumerable<ID> Get_HorsesToVisit(int day)
        {
            foreach (var visitData in scheduledVisits)
            {
                if (visitData.Day == day) return visitData.Get_HorseIDs();
            }
            return null;
        }

        public void Do_LogVisit()
        {
            this.totalVisits.value++;
        }

        public void Do_LogHorse(HorseCareType careType)
        {
            if (careType == HorseCareType.Deworming) totalHorsesHandled_Deworming.value++;
            else if (careType == HorseCareType.Dentist) totalHorsesHandled_Dentist.value++;
        }

        //--------------------------------------------------

        public override void On_EndOfDay(int day)
        {
            base.On_EndOfDay(day);

            if (this.doctor != null)
            {
                // Tells a doctor still on site to finish its horse queue before the reference is
                // cleared for the next day.
                this.doctor.Do_FinishQueue();
                this.doctor = null;
            }
        }

        protected override GameTime get_LatestVisitTime()
        {
            // The latest time is a new random draw on each call, so a same-day request is checked
            // against a different time in the same range than the one used for the visit.
            return get_PreferredVisitTime();
        }

        protected override GameTime get_PreferredVisitTime()
        {
            return GameTime.Random(6, 7);
        }

        protected override void do_Visit(ScheduleData_Doctor visit)
        {
            // Reuses the doctor already on site today unless it is leaving; otherwise the doctor
            // is spawned and its behaviour started.
            if (doctor == null || doctor.IsLeaving)
                doctor = Singleton<CharacterManager>.Instance.Get_Character<CharacterInstance_Doctor>(CharacterIdentity.Doctor, (character) => character.Do_StartBehaviour());
            doctor.Do_SetHorses(visit.Get_CareType(), visit.Get_HorseIDs());
        }
    }
}

/*
 * Handles the hoofsmith service: it prices visits, counts visits and handled horses in saved
 * stats, and spawns or reuses one hoofsmith character that receives each visit's horses. A visit
 * arriving while the current hoofsmith is still active hands its horses to that same character. At
 * day end the hoofsmith's queue is finished and the reference dropped, so the next day starts
 * fresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SELTAVEL
{
    public class ScheduleManager_Hoofsmith : ScheduleManager<ScheduleManager_Hoofsmith, ScheduleData_Hoofsmith>
    {
        public int TotalVisits { get { return totalVisits.value; } }
        public int TotalHorsesHandled { get { return totalHorsesHandled.value; } }

        private const float costPerVisit = 50f;
        private const float costPerHorse = 12.5f;

        private SavableInt totalVisits = new SavableInt("stats_visits");
        private SavableInt totalHorsesHandled = new SavableInt("stats_horses");

        private CharacterInstance_Hoofsmith hoofsmith;

        public override string Get_DataKey()
        {
            return "schedulemanager_hoofsmith";
        }

        #region Public Methods
        /// <summary>
        /// Base fee plus a per-horse fee, 20% off with the discount buff, rounded up. For example,
        /// 3 horses give 50 + 37.5 = 87.5, so 88, or 70 with the discount; zero horses cost
        /// nothing.
        /// </summary>
        public static int Get_CostForVisit(int horseCount)
        {
            if (horseCount == 0)
                return 0;

            float cost = costPerVisit + costPerHorse * horseCount;

            if (UnlockManager.Instance.Get_HasBuff(BuffType.Discount_Hoofsmith))
                cost *= 0.8f;

            return Mathf.CeilToInt(cost);
        }

        /// <summary>
        /// Returns the horse IDs of the first scheduled visit on the given day, or null when none
        /// matches.
        /// </summary>
        public IEnumerable<ID> Get_HorsesToVisit(int day)
        {
            foreach (ScheduleData_Hoofsmith data in scheduledVisits)
            {
                if (data.Day == day)
                    return data.Get_HorseIDs();
            }
            return null;
        }

        public void Do_LogVisit()
        {
            totalVisits.value++;
        }

        public void Do_LogHorse()
        {
            totalHorsesHandled.value++;
        }

        public override void On_EndOfDay(int day)
        {
            base.On_EndOfDay(day);

            if (hoofsmith != null)
            {
                hoofsmith.Do_FinishQueue();
                hoofsmith = null;
            }
        }

        #endregion

        #region Protected Methods
        /// <summary>
        /// The latest time is a new random draw, not a fixed deadline, so it can differ from the
        /// preferred time drawn for the same visit.
        /// </summary>
        protected override GameTime get_LatestVisitTime()
        {
            return get_PreferredVisitTime();
        }

        protected override GameTime get_PreferredVisitTime()
        {
            return GameTime.Random(6, 7);
        }

        protected override void do_Visit(ScheduleData_Hoofsmith visit)
        {
            // A new character is requested only when none exists or the current one is leaving;
            // otherwise the horses go to the one already on site.
            if(hoofsmith == null || hoofsmith.IsLeaving)
            {
                hoofsmith = CharacterManager.Instance.Get_Character<CharacterInstance_Hoofsmith>(CharacterIdentity.Hoofsmith, (character) =>
                {
                    character.Do_StartBehaviour();
                });
            }

            hoofsmith.Do_SetHorses(visit.Get_HorseIDs());
        } 
        #endregion
    }
}

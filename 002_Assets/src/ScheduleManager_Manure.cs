/*
 * Handles manure collection: it prices emptying, keeps saved stats for visits, speed visits,
 * storages and manure amounts, and turns each scheduled visit into a stop for a single manureman
 * character. Questions about today's visit are answered from the day's visit data until the
 * manureman exists, and from his queue afterwards. At day end the manureman reference is cleared,
 * so the next visit spawns a new one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SELTAVEL
{
    public class ScheduleManager_Manure : ScheduleManager<ScheduleManager_Manure, ScheduleData_Manure>
    {
        public int TotalVisits { get { return totalVisits.value; } }
        public int TotalSpeedVisits { get { return totalSpeedVisits.value; } }
        public int TotalStoragesEmptied { get { return totalStoragesEmptied.value; } }
        public int TotalManureEmptied { get { return totalManureEmptied.value; } }

        private const int costPerStorage = 25;
        private const int speedRemovalCost = 20;

        private SavableInt totalVisits = new SavableInt("stats_visits");
        private SavableInt totalSpeedVisits = new SavableInt("stats_speedvisits");
        private SavableInt totalStoragesEmptied = new SavableInt("stats_storages_emptied");
        private SavableInt totalManureEmptied = new SavableInt("stats_manure_emptied");

        private CharacterInstance_Manureman manureman;

        public override string Get_DataKey()
        {
            return "service_manure";
        }

        #region Public Methods
        /// <summary>
        /// True when any scheduled visit, on any day, includes this storage's ID.
        /// </summary>
        public bool Get_IsStorageScheduled(Instance_ManureStorage storage)
        {
            ID id = storage.Get_ID();

            foreach (ScheduleData_Manure data in scheduledVisits)
            {
                if (data.Get_ContainsID(id))
                    return true;
            }
            return false;
        }

        public bool Get_IsStorageScheduledToday(Instance_ManureStorage storage)
        {
            // Before the manureman is spawned only today's schedule data knows the storages; once
            // he exists, his queue is the current record.
            if (manureman == null)
            {
                if (visitDataToday == null)
                    return false;

                return visitDataToday.Get_ContainsID(storage.Get_ID());
            }
            else
            {
                return manureman.Get_HasStorageInQueue(storage);
            }
        }

        public bool Get_IsDoingSpeedVisit()
        {
            if (manureman == null)
            {
                if (visitDataToday == null)
                    return false;
                else
                    return visitDataToday.IsSpeedVisit;
            }
            else
            {
                return manureman.Get_IsSpeedVisit();
            }
        }

        /// <summary>
        /// The storage fee is rounded after the 20% discount, then the speed fee is added
        /// undiscounted. For example, 3 storages give 75, or 60 with the discount, and 80 as a
        /// speed visit; zero storages cost nothing, even for a speed visit.
        /// </summary>
        public int Get_CostToEmpty(int storages, bool isSpeedVisit)
        {
            if (storages == 0)
                return 0;
           
            int multi = costPerStorage * storages;

            if (UnlockManager.Instance.Get_HasBuff(BuffType.Discount_Manure))
                multi = Mathf.RoundToInt(multi * 0.8f);

            if (isSpeedVisit)
                multi += speedRemovalCost;

            return multi;
        }

        public void Do_SaveVisit(bool isSpeedVisit)
        {
            totalVisits.value++;

            if (isSpeedVisit)
                totalSpeedVisits.value++;
        }

        public void Do_SaveEmptying(int amount)
        {
            // Each call records one emptied storage and adds its manure amount to the running
            // total.
            totalStoragesEmptied.value += 1;
            totalManureEmptied.value += amount;
        }

        public override void On_EndOfDay(int day)
        {
            base.On_EndOfDay(day);
            manureman = null;
        }
        #endregion

        #region Protected Methods
        protected override GameTime get_PreferredVisitTime()
        {
            return GameTime.Random(6, 8);
        }

        protected override GameTime get_LatestVisitTime()
        {
            return new GameTime(15, 00);
        }

        /// <summary>
        /// Besides the base checks, the player must hold at least the speed fee of 20, whether or
        /// not the visit is a speed visit. With showPopup set, a no-money popup is shown on
        /// failure.
        /// </summary>
        protected override bool get_CanVisitToday(bool showPopup)
        {
            if (!base.get_CanVisitToday(showPopup))
                return false;

            if (FinanceManager.Instance.Get_HasEnoughMoney(speedRemovalCost))
                return true;

            if (showPopup)
                Window_Popup.Show(new LocString("Localization", "[NOMONEY]"), false);

            return false;
        }

        protected override void do_Visit(ScheduleData_Manure serviceData)
        {
            HashSet<Instance_ManureStorage> storageList = new HashSet<Instance_ManureStorage>();

            // IDs with no matching manure storage are logged and left out of the set.
            serviceData.Do_IterateIDs((id) =>
            {
                if (BuildingManager.Instance.Get_Instance<Instance_ManureStorage>(id, out var storage))
                {
                    storageList.Add(storage);
                }
                else
                {
                    Debug.LogError(id.Get_IntValue());
                }
            });

            // A new manureman is requested only when none exists or the current one is leaving, so
            // further visits become extra stops for the same character.
            if (manureman == null || manureman.IsLeaving)
            {
                Debug.Log("Creating manureman");

                manureman = CharacterManager.Instance.Get_Character<CharacterInstance_Manureman>
                    (CharacterIdentity.Manureman, (character) =>
                    {
                        character.Do_StartBehaviour();
                    });
            }

            manureman.Do_AddStop(serviceData);
        } 
        #endregion
    }
}

/*
 * Delivery service: it sends the deliveryman with each day's deliveries and keeps saved counts of
 * deliveries, speed deliveries and goods delivered per storage type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class ScheduleManager_Delivery : ScheduleManager<ScheduleManager_Delivery, ScheduleData_Delivery>
    {
        public int TotalDeliveries => totalDeliveries.value;
        private SavableInt totalDeliveries = new SavableInt("stats_deliveries");

        public int TotalSpeedDeliveries => totalSpeedDeliveries.value;
        private SavableInt totalSpeedDeliveries = new SavableInt("stats_speedrequests");

        /// <summary>
        /// Indexed by the integer value of StorageType; each slot holds the total amount delivered
        /// for that type.
        /// </summary>
        private SavableList_Int totalDeliveredGoods = new SavableList_Int("stats_deliveredgoods");

        private CharacterInstance_Deliveryman deliveryman;

        //--------------------------------------------------

        public override void Do_ReadData(SaveFile saveFile)
        {
            base.Do_ReadData(saveFile);
            //make sure the deliveries list has the needed length to store all storage types
            var totalStorageTypesCount = Enum.GetValues(typeof(StorageType)).Length;
            // Pads the list with zeros so every StorageType index has a slot; for example, a save
            // with 3 entries and 5 types gains two zeros.
            while (totalDeliveredGoods.length < totalStorageTypesCount)
                totalDeliveredGoods.Do_AddValue(0);
        }

        public override string Get_DataKey()
        {
            return "service_delivery";
        }

        public bool Get_IsDoingSpeedVisit()
        {
            if (deliveryman == null) return false;
            return deliveryman.Get_IsSpeedDelivery();
        }

        public int Get_DeliveredGoodsCount(StorageType type)
        {
            // The enum's integer value is used as the list index.
            var typeIndex = Convert.ToInt32(type);
            return totalDeliveredGoods.value[typeIndex];
        }

        /// <summary>
        /// Records one finished delivery run: the run count, the speed count when flagged, and each
        /// delivery's amount added to its type's slot.
        /// </summary>
        public void Do_SaveDelivery(bool isSpeedDelivery, IEnumerable<Delivery> deliveries)
        {
            totalDeliveries.value++;
            if (isSpeedDelivery)
                totalSpeedDeliveries.value++;
            foreach (var delivery in deliveries)
            {
                var typeIndex = Convert.ToInt32(delivery.type);
                this.totalDeliveredGoods.value[typeIndex] += delivery.amount;
            }
        }

        //--------------------------------------------------

        public override void On_EndOfDay(int day)
        {
            base.On_EndOfDay(day);
            // Drops the reference so that the next day spawns a fresh deliveryman.
            deliveryman = null;
        }

        protected override GameTime get_PreferredVisitTime()
        {
            // A random time from GameTime.Random(6, 10) for each visit.
            return GameTime.Random(6, 10);
        }

        protected override GameTime get_LatestVisitTime()
        {
            // Same-day requests are refused after this time.
            return new GameTime(18, 0);
        }

        protected override void do_Visit(ScheduleData_Delivery serviceData)
        {
            // Reuses today's deliveryman unless it is already leaving, so several visits on one
            // day add to the same character.
            if (deliveryman == null || deliveryman.IsLeaving)
                deliveryman = Singleton<CharacterManager>.Instance.Get_Character<CharacterInstance_Deliveryman>(CharacterIdentity.Deliveryman, (character) => character.Do_StartBehaviour());
            deliveryman.Do_AddDeliveries(serviceData.IsSpeedDelivery, serviceData.Get_Deliveries());
        }
    }
}

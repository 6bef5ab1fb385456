/*
 * Holds one day's delivery booking: a speed flag plus a savable list of deliveries, each stored as
 * a Vector2Int and rebuilt into a Delivery when read.
 */
using System.Collections.Generic;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class ScheduleData_Delivery : ScheduleData<ScheduleData_Delivery>
    {
        public bool IsSpeedDelivery => isSpeedDelivery.BoolValue;
        private SavableBool isSpeedDelivery = new SavableBool("speed", false);

        //--------------------------------------------------

        private SavableList_Vector2Int deliveries = new SavableList_Vector2Int("deliveries");

        //--------------------------------------------------

        public ScheduleData_Delivery()
        { }

        public ScheduleData_Delivery(bool isSpeedDelivery, int deliveryDay, Delivery delivery)
        {
            this.isSpeedDelivery.BoolValue = isSpeedDelivery;
            this.day.value = deliveryDay;
            // Each delivery is saved through its Vector2Int form, and Get_Deliveries converts it
            // back.
            this.deliveries.Do_AddValue(delivery.vector2Int);
        }

        /// <summary>
        /// Sets the day field directly instead of chaining to the base constructor; the result is
        /// the same.
        /// </summary>
        public ScheduleData_Delivery(bool isSpeedDelivery, int deliveryDay, IEnumerable<Delivery> deliveries)
        {
            this.isSpeedDelivery.BoolValue = isSpeedDelivery;
            this.day.value = deliveryDay;
            foreach (var delivery in deliveries)
                this.deliveries.Do_AddValue(delivery.vector2Int);
        }

        public override string Get_DataKey()
        {
            return "scheduledata_delivery";
        }

        public IEnumerable<Delivery> Get_Deliveries()
        {
            // Rebuilt deliveries are collected in a HashSet, so entries that Delivery equality
            // treats as equal come out once, and order is not kept.
            HashSet<Delivery> deliveries = new HashSet<Delivery>();
            this.deliveries.Do_Iterate(v2 => deliveries.Add(new Delivery(v2)));
            return deliveries;
        }

        public override void Do_Combine(ScheduleData_Delivery other)
        {
            // Appends every delivery from the other record; the speed flag of this record is kept
            // and the other's is ignored.
            other.deliveries.Do_Iterate(v2 => deliveries.Do_AddValue(v2));
        }
    }
}

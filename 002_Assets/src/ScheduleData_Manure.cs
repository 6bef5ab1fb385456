/*
 * Manure pickup booking: a speed flag, a cost and a set of storage IDs. Same-day bookings merge by
 * adding storages not yet listed.
 */
using System;
using System.Collections.Generic;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class ScheduleData_Manure : ScheduleData<ScheduleData_Manure>
    {
        public bool IsSpeedVisit => isSpeedVisit.BoolValue;
        public int Cost => cost.value;

        //--------------------------------------------------

        private SavableBool isSpeedVisit = new SavableBool("speed", false);

        //--------------------------------------------------

        private SavableList_Int storageIDs = new SavableList_Int("storage_ids");
        private SavableInt cost = new SavableInt("cost");

        //--------------------------------------------------

        public ScheduleData_Manure()
        { }

        /// <summary>
        /// Single-storage form: the ID is taken from the storage instance.
        /// </summary>
        public ScheduleData_Manure(bool isSpeedVisit, int visitOnDay, Instance_ManureStorage storage, int cost)
        {
            this.isSpeedVisit.BoolValue = isSpeedVisit;
            this.day.value = visitOnDay;
            this.storageIDs.Do_AddValueID(storage.Get_ID());
            this.cost.value = cost;
        }

        /// <summary>
        /// Accepts any number of storage IDs; duplicates in the input are added as given.
        /// </summary>
        public ScheduleData_Manure(bool isSpeedVisit, int visitOnDay, IEnumerable<ID> storages, int cost)
        {
            this.isSpeedVisit.BoolValue = isSpeedVisit;
            this.day.value = visitOnDay;
            foreach (var id in storages)
                this.storageIDs.Do_AddValueID(id);
            this.cost.value = cost;
        }

        public override string Get_DataKey()
        {
            return "scheduledata_manure";
        }

        public bool Get_ContainsID(ID idValue)
        {
            return this.storageIDs.Get_ContainsIDValue(idValue);
        }

        public int Get_IDsCount()
        {
            return this.storageIDs.length;
        }

        /// <summary>
        /// Reads index 0 of the stored IDs, so the list must not be empty.
        /// </summary>
        public ID Get_FirstID()
        {
            return this.storageIDs.Get_ValueID(0);
        }

        public IEnumerable<ID> Get_IDs()
        {
            // Collected in a HashSet, so each ID appears once and order is not kept.
            HashSet<ID> ids = new HashSet<ID>();
            Do_IterateIDs(id => ids.Add(id));
            return ids;
        }

        /// <summary>
        /// Removes an ID after the booking is made, for example when a storage no longer needs a
        /// pickup.
        /// </summary>
        public void Do_RemoveID(ID id)
        {
            this.storageIDs.Do_RemoveValueID(id);
        }

        public void Do_IterateIDs(Action<ID> onIteration)
        {
            this.storageIDs.Do_IterateIDs(onIteration);
        }

        /// <summary>
        /// Adds only IDs not already present; the other booking's cost and speed flag are dropped,
        /// so this record's cost stands.
        /// </summary>
        public override void Do_Combine(ScheduleData_Manure other)
        {
            other.storageIDs.Do_Iterate(id =>
            {
                if (!this.storageIDs.Get_ContainsValue(id))
                {
                    this.storageIDs.Do_AddValue(id);
                }
            });
        }
    }
}

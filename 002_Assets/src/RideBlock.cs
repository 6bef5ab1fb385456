/*
 * Holds one riding lesson block: its cost, start time, trainer, riders and horses. Static helpers
 * count riders and one trainer's blocks across a set of blocks. A day has 4 blocks of 6 riders, so
 * 24 riders in all.
 */
using MiriNor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL
{
    public class RideBlock
    {
        public const int blocksPerDay = 4;
        public const int ridersPerBlock = 6;
        public const int ridersPerDay = blocksPerDay * ridersPerBlock;

        public int rideCosts;
        public GameTime time;
        public EmployeeData_Hired trainer;
        public CustomerData[] riders;
        public HorseData_Stabled[] horses;

        // METHODS - CONSTRUCTORS
        public RideBlock() { }
        public RideBlock(int rideCosts, int blockIndex, EmployeeData_Hired trainer, IEnumerable<CustomerData> riders, IEnumerable<HorseData_Stabled> horses)
        {
            this.rideCosts = rideCosts;
            this.trainer = trainer;
            this.riders = riders.ToArray();
            this.horses = horses.ToArray();

            // The time must be set before the loop below, which schedules each horse with it.
            Do_SetTime(blockIndex);

            //Directly set the first ride time so it isn't set when the block was hours before
            foreach (var horse in horses)
                horse.Do_ScheduleRideTime(time);
        }

        public void Do_SetTime(int blockIndex)
        {
            // Blocks start 3 hours apart from 8:00: index 0 gives 8:00, 1 gives 11:00, 2 gives
            // 14:00 and 3 gives 17:00.
            int hour = 8 + blockIndex * 3;
            time = new GameTime(hour, 0);
        }


        // METHODS - EXTERNAL
        public static int Get_RiderCount(IEnumerable<RideBlock> rideBlocks)
        {
            int length = 0;

            // An empty collection returns 0 right away.
            if (rideBlocks.Get_IsEmptyCollection())
                return length;

            // Sums the rider arrays: blocks with 6, 6 and 4 riders give 16.
            foreach (var rb in rideBlocks)
                length += rb.riders.Length;

            return length;
        }

        public static int Get_TrainerBlocks(EmployeeData_Hired trainer, IEnumerable<RideBlock> rideBlocks)
        {
            int length = 0;

            if (rideBlocks.Get_IsEmptyCollection())
                return length;

            // Blocks are matched by ID with Equals, not by reference; if the trainer has two of
            // three blocks, the count is 2.
            var trainerID = trainer.Get_ID();
            foreach (var rb in rideBlocks)
            {
                var id = rb.trainer.Get_ID();
                if (trainerID.Equals(id))
                    length++;
            }

            return length;
        }
    }
}

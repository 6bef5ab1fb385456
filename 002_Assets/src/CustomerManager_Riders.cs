/*
 * Assigns rider customers to ride blocks on fields once per day. There are up to 4 block indexes.
 * In each block the fields are shuffled, and every field reserves one trainer plus up to 6 pairs
 * of horse and rider. Trainers and horses are wrapped in RideBlockEntry, whose capacity is their
 * productivity and whose block set makes sure none is used twice in the same block. Riders are
 * removed from a shared shuffled list as they are placed. Riders who refused a price and were
 * never placed get that price complaint, and all other unplaced riders get a no-ride complaint.
 */
using System.Collections.Generic;
using System.Linq;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public static class CustomerManager_Riders
    {
        public static void Do_SimRiders()
        {
            Instance_Field[] fields = Singleton<BuildingManager>.Instance.Get_Buildings<Instance_Field>().ToArray();

            // The trainer capacity comes from EmployeeData_Hired.Get_Productivity, which is capped
            // at 4, so a trainer can take every block. A horse's capacity is its ride
            // productivity.
            get_RideTrainers(out IEnumerable<RideBlockEntry<EmployeeData_Hired>> rideTrainers);
            get_RideHorses(out IEnumerable<RideBlockEntry<HorseData_Stabled>> rideHorses);
            get_Riders(out List<CustomerData> riders);

            const int rideBlocks = 4;
            const int maxHorses = 6;
            List<HorseData_Stabled> blockHorses = new();
            List<CustomerData> blockCustomers = new();
            List<CustomerComplaint> priceComplaints = new();
            for (int b = 0; b < rideBlocks; b++)
            {
                if (riders.Count == 0) break;

                // The fields are reshuffled for every block, so a fixed field does not always get
                // first pick of trainers, horses and riders.
                FrankRandom.Do_ShuffleArray(ref fields);
                int fieldCount = fields.Count();

                for (int f = 0; f < fieldCount; f++)
                {
                    Instance_Field field = fields.ElementAt(f);

                    // With no trainer left for this block, the remaining fields stay empty in this
                    // block, but the next block index still runs.
                    if (!get_RideBlockEntry(b, rideTrainers, out EmployeeData_Hired employee)) break;
                    blockHorses.Clear();
                    blockCustomers.Clear();

                    for (int h = 0; h < maxHorses; h++)
                    {
                        if (!get_RideBlockEntry(b, rideHorses, out HorseData_Stabled horse)) break;
                        // No rider will take this field, so the horse just reserved is freed for
                        // the same block on another field.
                        if (!get_Rider(field, ref riders, ref priceComplaints, out CustomerData rider))
                        {
                            do_ReleaseRideBlockEntry(b, rideHorses, horse);
                            break;
                        }

                        blockHorses.Add(horse);
                        blockCustomers.Add(rider);
                    }

                    // The horse and rider lists grow together, so either check means this field
                    // got no pairs. The trainer is released, and the remaining fields in this
                    // block are skipped.
                    if (blockHorses.Count == 0 || blockCustomers.Count == 0)
                    {
                        do_ReleaseRideBlockEntry(b, rideTrainers, employee);
                        break;
                    }

                    field.Do_AddRideBlock(new RideBlock(field.RideCosts, b, employee, blockCustomers, blockHorses));
                }

                if (riders.Count == 0) break;
            }

            // A complaint remains here only for riders who refused every field offered and never
            // got a ride, because get_Rider deletes the complaint when a rider is placed. Removing
            // them from the list spares them the no-ride complaint below.
            foreach (CustomerComplaint priceComplaint in priceComplaints)
            {
                riders.Remove(priceComplaint.customer);

                priceComplaint.customer.Do_Complain(priceComplaint.complaintType, priceComplaint.complaint, priceComplaint.strikes, true);
            }

            // One variant (0, 1 or 2) is picked per day and shared by every unplaced rider.
            int complaintType = Random.Range(0, 3);
            LocString complaint = new LocString("Localization_Customers", $"[CUSTOMER_NOSERVICE_RIDER_{complaintType}]");

            foreach (CustomerData rider in riders)
            {
                rider.Do_Complain(ComplaintType.NoRideAvailable, complaint, 3, true);
            }
        }

        private static void get_RideTrainers(out IEnumerable<RideBlockEntry<EmployeeData_Hired>> rideTrainers)
        {
            List<EmployeeData_Hired> shuffledTrainers = Singleton<EmployeeManager>.Instance.Get_EmployeesHired(EmployeeType.Trainer).ToList();
            FrankRandom.Do_ShuffleList(ref shuffledTrainers);

            RideBlockEntry<EmployeeData_Hired>[] rideTrainer = new RideBlockEntry<EmployeeData_Hired>[shuffledTrainers.Count()];
            for (int i = 0; i < shuffledTrainers.Count(); i++)
                rideTrainer[i] = new RideBlockEntry<EmployeeData_Hired>(shuffledTrainers[i], shuffledTrainers[i].Get_Productivity());

            rideTrainers = rideTrainer;
        }

        private static void get_RideHorses(out IEnumerable<RideBlockEntry<HorseData_Stabled>> rideHorses)
        {
            List<HorseData_Stabled> horses = Singleton<HorseManager>.Instance.Get_StabledHorseData(HorseType.Personal).ToList();
            FrankRandom.Do_ShuffleList(ref horses);

            RideBlockEntry<HorseData_Stabled>[] rideHorsesEntries = new RideBlockEntry<HorseData_Stabled>[horses.Count];
            for (int i = 0; i < horses.Count; i++)
            {
                rideHorsesEntries[i] = new RideBlockEntry<HorseData_Stabled>(horses[i], horses[i].Get_RideProductivity());
            }

            rideHorses = rideHorsesEntries;
        }

        private static void get_Riders(out List<CustomerData> riders)
        {
            riders = Singleton<CustomerManager>.Instance.Get_Customers(CustomerType.Rider).ToList();
            FrankRandom.Do_ShuffleList(ref riders);
        }

        /// <summary>
        /// Reserves the first entry that has spare capacity and is not yet used in this block. For
        /// example, an entry with capacity 2 that already has blocks 0 and 1 is skipped for block
        /// 2. The out value is default when no entry qualifies.
        /// </summary>
        private static bool get_RideBlockEntry<T>(int blockIndex, IEnumerable<RideBlockEntry<T>> rideHorses, out T entry)
        {
            foreach (RideBlockEntry<T> horseEntry in rideHorses)
            {
                if (horseEntry.blocks.Count >= horseEntry.blockCapacity) continue;
                if (horseEntry.blocks.Contains(blockIndex)) continue;

                horseEntry.blocks.Add(blockIndex);
                entry = horseEntry.entry;

                return true;
            }

            entry = default;

            return false;
        }

        /// <summary>
        /// Undoes a reservation: finds the matching item that holds this block index and removes
        /// only that index, so its other blocks stay booked.
        /// </summary>
        private static void do_ReleaseRideBlockEntry<T>(int blockIndex, IEnumerable<RideBlockEntry<T>> entries, T entry)
        {
            foreach (RideBlockEntry<T> blockEntry in entries)
            {
                if (!EqualityComparer<T>.Default.Equals(blockEntry.entry, entry) || !blockEntry.blocks.Contains(blockIndex)) continue;

                blockEntry.blocks.Remove(blockIndex);
                return;
            }
        }

        /// <summary>
        /// Scans the shuffled riders and takes the first one willing to pay this field's stage and
        /// price. That rider leaves the list, loses any pending price complaint and gets a NONE
        /// complaint that resets their state. Each rider who refuses gets their complaint entry
        /// updated through Do_CheckReplace and stays in the list for later fields.
        /// </summary>
        private static bool get_Rider(Instance_Field field, ref List<CustomerData> riders, ref List<CustomerComplaint> priceComplaints, out CustomerData rider)
        {
            if (riders.Count == 0)
            {
                rider = null;

                return false;
            }

            int fieldStage = field.Get_DataEntry().stage;
            int fieldCost = field.RideCosts;
            for (int i = 0; i < riders.Count; i++)
            {
                if (!riders[i].Do_CheckWillPayForRide(fieldStage, fieldCost, out ComplaintType complaintType, out LocString complaint, out int strikes))
                {
                    int complaintIndex = get_RiderComplaintIndex(riders[i], ref priceComplaints);
                    priceComplaints[complaintIndex].Do_CheckReplace(complaintType, complaint, strikes, false);
                    continue;
                }

                do_RemoveComplaint(riders[i], ref priceComplaints);
                riders[i].Do_Complain(ComplaintType.NONE, null, 0, true);
                rider = riders[i];
                riders.RemoveAt(i);

                return true;
            }

            rider = null;

            return false;
        }

        /// <summary>
        /// Returns the index of the customer's existing complaint, or appends an empty NONE entry
        /// and returns its index, so each customer has at most one entry.
        /// </summary>
        private static int get_RiderComplaintIndex(CustomerData customer, ref List<CustomerComplaint> priceComplaints)
        {
            for (int i = 0; i < priceComplaints.Count; i++) if (priceComplaints[i].customer == customer) return i;

            priceComplaints.Add(new CustomerComplaint(customer, ComplaintType.NONE, null, 0));

            return priceComplaints.Count - 1;
        }

        /// <summary>
        /// Removes only the first entry for the customer and reports whether one was found.
        /// </summary>
        private static bool do_RemoveComplaint(CustomerData customer, ref List<CustomerComplaint> priceComplaints)
        {
            for (int i = 0; i < priceComplaints.Count; i++)
            {
                if (priceComplaints[i].customer != customer) continue;

                priceComplaints.RemoveAt(i);
                return true;
            }

            return false;
        }
    }
}

/*
 * Describes one quest step as a comparison between a live game number and a stored target.
 * Get_IsComplete picks the number by objectiveType, reading counts from the building, delivery,
 * finance, customer, horse, employee, level, time, grass, tile, land and service managers. It then
 * tests that number against the target with the operator in valueCheck. Integer and boolean
 * targets are compared through intValue, and the string form of the target is kept in
 * valueToCheckAgainst.
 */
using UnityEngine;

namespace SELTAVEL
{
    public class QuestObjective
    {
        /// <summary>
        /// Text shown in the step row, with "- " in front and " (optioneel)" after it for optional
        /// steps.
        /// </summary>
        public LocString objectiveText;
        /// <summary>
        /// Picks which game number Get_IsComplete reads.
        /// </summary>
        public QuestObjectiveType objectiveType;
        /// <summary>
        /// The comparison operator applied as (current value) op (target).
        /// </summary>
        public QuestValueCheck valueCheck;
        /// <summary>
        /// Text form of the target: "5" for an int, "True" or "False" for a bool.
        /// </summary>
        public string valueToCheckAgainst;
        /// <summary>
        /// When true, an incomplete step doesn't keep its quest from finishing.
        /// </summary>
        public bool isOptional;
        /// <summary>
        /// Numeric target used by the int and bool checks; the string constructor and the empty
        /// constructor leave it at 0.
        /// </summary>
        private int intValue;

        /// <summary>
        /// Leaves every field at its default, including intValue at 0.
        /// </summary>
        public QuestObjective() { }

        /// <summary>
        /// Stores only the string target, so intValue stays 0 for any int or bool check on this
        /// objective.
        /// </summary>
        public QuestObjective(LocString objectiveText, QuestObjectiveType objectiveType, QuestValueCheck valueCheck, string valueToCheckAgainst, bool isOptional = false)
        {
            this.objectiveText = objectiveText;
            this.objectiveType = objectiveType;
            this.valueCheck = valueCheck;
            this.valueToCheckAgainst = valueToCheckAgainst;
            this.isOptional = isOptional;
        }

        public QuestObjective(LocString objectiveText, QuestObjectiveType objectiveType, QuestValueCheck valueCheck, int valueToCheckAgainst, bool isOptional = false)
        {
            this.objectiveText = objectiveText;
            this.objectiveType = objectiveType;
            this.valueCheck = valueCheck;
            // The int is kept in both forms, so a target of 5 gives "5" and 5.
            this.valueToCheckAgainst = valueToCheckAgainst.ToString();
            intValue = valueToCheckAgainst;
            this.isOptional = isOptional;
        }

        public QuestObjective(LocString objectiveText, QuestObjectiveType objectiveType, QuestValueCheck valueCheck, bool valueToCheckAgainst, bool isOptional = false)
        {
            this.objectiveText = objectiveText;
            this.objectiveType = objectiveType;
            this.valueCheck = valueCheck;
            this.valueToCheckAgainst = valueToCheckAgainst.ToString();
            // true is stored as 1 and false as 0, and do_BoolCheck reads 1 back as true.
            intValue = valueToCheckAgainst ? 1 : 0;
            this.isOptional = isOptional;
        }

        public bool Get_IsComplete()
        {
            // Every case reads a current value when called; nothing is cached between polls.
            switch (objectiveType)
            {
                // With no argument the count covers all buildings; 0, 1 and 2 restrict it to that
                // stage.
                case QuestObjectiveType.Building_Count_Total:
                    return do_IntCheck(BuildingManager.Instance.Get_BuildingCount());
                case QuestObjectiveType.Building_Count_Stage0:
                    return do_IntCheck(BuildingManager.Instance.Get_BuildingCount(0));
                case QuestObjectiveType.Building_Count_Stage1:
                    return do_IntCheck(BuildingManager.Instance.Get_BuildingCount(1));
                case QuestObjectiveType.Building_Count_Stage2:
                    return do_IntCheck(BuildingManager.Instance.Get_BuildingCount(2));
                // Upgraded means stage 1 plus stage 2: with 3 and 2 such buildings the value
                // checked is 5.
                case QuestObjectiveType.Building_Count_Upgraded:
                    return do_IntCheck(BuildingManager.Instance.Get_BuildingCount(1) + BuildingManager.Instance.Get_BuildingCount(2));
                // The type argument limits the count to buildings of that instance class.
                case QuestObjectiveType.Building_Count_Storage:
                    return do_IntCheck(BuildingManager.Instance.Get_BuildingCount<Instance_Storage>());
                case QuestObjectiveType.Building_Count_ManureStorage:
                    return do_IntCheck(BuildingManager.Instance.Get_BuildingCount<Instance_ManureStorage>());
                case QuestObjectiveType.Building_Count_Stable:
                    return do_IntCheck(BuildingManager.Instance.Get_BuildingCount<Instance_Stable>());
                // Small and big stables and paddocks are counted by their three building IDs
                // rather than by type.
                case QuestObjectiveType.Building_Count_StableSmall:
                    return do_IntCheck(BuildingManager.Instance.Get_BuildingCount("stable_small_0", "stable_small_1", "stable_small_2"));
                case QuestObjectiveType.Building_Count_StableBig:
                    return do_IntCheck(BuildingManager.Instance.Get_BuildingCount("stable_big_0", "stable_big_1", "stable_big_2"));
                case QuestObjectiveType.Building_Count_Paddock:
                    return do_IntCheck(BuildingManager.Instance.Get_BuildingCount<Instance_Paddock>());
                case QuestObjectiveType.Building_Count_PaddockSmall:
                    return do_IntCheck(BuildingManager.Instance.Get_BuildingCount("paddock_small_0", "paddock_small_1", "paddock_small_2"));
                case QuestObjectiveType.Building_Count_PaddockBig:
                    return do_IntCheck(BuildingManager.Instance.Get_BuildingCount("paddock_big_0", "paddock_big_1", "paddock_big_2"));
                case QuestObjectiveType.Building_Count_Field:
                    return do_IntCheck(BuildingManager.Instance.Get_BuildingCount<Instance_Field>());
                case QuestObjectiveType.Building_Count_Decoration:
                    return do_IntCheck(BuildingManager.Instance.Get_BuildingCount<Instance_Decoration>());
                case QuestObjectiveType.Building_Count_DogHouse:
                    return do_IntCheck(BuildingManager.Instance.Get_BuildingCount<Instance_Doghouse>());
                case QuestObjectiveType.Building_Count_Lawnmower:
                    return do_IntCheck(BuildingManager.Instance.Get_BuildingCount<Instance_LawnmowerBase>());
                case QuestObjectiveType.Building_Count_Windmill:
                    return do_IntCheck(BuildingManager.Instance.Get_BuildingCount<Instance_Decoration_Windmill>());

                // Only the first value returned for the storage type is compared; the second is
                // discarded.
                case QuestObjectiveType.Resource_Hay:
                    BuildingManager.Instance.Get_StorageNumbers(StorageType.Hay, out int haymax, out _);
                    return do_IntCheck(haymax);
                case QuestObjectiveType.Resource_Straw:
                    BuildingManager.Instance.Get_StorageNumbers(StorageType.Straw, out int strawmax, out _);
                    return do_IntCheck(strawmax);
                // These counters come from the delivery schedule.
                case QuestObjectiveType.Resource_TotalDeliveries:
                    return do_IntCheck(ScheduleManager_Delivery.Instance.TotalDeliveries);
                case QuestObjectiveType.Resource_TotalSpeedDeliveries:
                    return do_IntCheck(ScheduleManager_Delivery.Instance.TotalSpeedDeliveries);
                case QuestObjectiveType.Resource_HayDelivered:
                    return do_IntCheck(ScheduleManager_Delivery.Instance.Get_DeliveredGoodsCount(StorageType.Hay));
                case QuestObjectiveType.Resource_StrawDelivered:
                    return do_IntCheck(ScheduleManager_Delivery.Instance.Get_DeliveredGoodsCount(StorageType.Straw));
                // Money cases read the finance manager's current balances and totals.
                case QuestObjectiveType.Resource_Money:
                    return do_IntCheck(FinanceManager.Instance.Money);
                case QuestObjectiveType.Resource_MoneyUnclaimed:
                    return do_IntCheck(FinanceManager.Instance.Get_UnclaimedMoney());
                case QuestObjectiveType.Resource_MortgageTotal:
                    return do_IntCheck(FinanceManager.Instance.Get_TotalMortgageValue());
                case QuestObjectiveType.Resource_MortgageLeft:
                    return do_IntCheck(FinanceManager.Instance.Get_TotalMortgageValueLeft());

                // Customer counts use the int check; the Enable cases test whether that customer
                // type is accepted, using the bool check.
                case QuestObjectiveType.Customers_Pension:
                    return do_IntCheck(CustomerManager.Instance.Get_CustomerCount(CustomerType.Pension));
                case QuestObjectiveType.Customers_Riders:
                    return do_IntCheck(CustomerManager.Instance.Get_CustomerCount(CustomerType.Rider));
                case QuestObjectiveType.Customers_Enable_Pension:
                    return do_BoolCheck(CustomerManager.Instance.Get_IsAcceptingCustomers(CustomerType.Pension));
                case QuestObjectiveType.Customers_Enable_Riders:
                    return do_BoolCheck(CustomerManager.Instance.Get_IsAcceptingCustomers(CustomerType.Rider));

                // Each case passes its own argument to Get_HorseCount; with no argument the count
                // covers every horse.
                case QuestObjectiveType.Horses_Pension:
                    return do_IntCheck(HorseManager.Instance.Get_HorseCount(HorseType.Pension));
                case QuestObjectiveType.Horses_Personal:
                    return do_IntCheck(HorseManager.Instance.Get_HorseCount(HorseType.Personal));
                case QuestObjectiveType.Horses_Unicorns:
                    return do_IntCheck(HorseManager.Instance.Get_HorseCount(0));
                case QuestObjectiveType.Horses_Total:
                    return do_IntCheck(HorseManager.Instance.Get_HorseCount());

                // Hire counts per employee type, or in total when no type is given.
                case QuestObjectiveType.Employees_Caregivers:
                    return do_IntCheck(EmployeeManager.Instance.Get_EmployeeHiredCount(EmployeeType.Caregiver));
                case QuestObjectiveType.Employees_Trainers:
                    return do_IntCheck(EmployeeManager.Instance.Get_EmployeeHiredCount(EmployeeType.Trainer));
                case QuestObjectiveType.Employees_Total:
                    return do_IntCheck(EmployeeManager.Instance.Get_EmployeeHiredCount());

                case QuestObjectiveType.Player_Level:
                    return do_IntCheck(LevelManager.Instance.Get_Level());

                // Month, day and hour of the current game time, so a Greater or Equal check can
                // wait for a point in time.
                case QuestObjectiveType.Time_Month:
                    return do_IntCheck(TimeManager.Instance.CurrentDate.month);
                case QuestObjectiveType.Time_Day:
                    return do_IntCheck(TimeManager.Instance.CurrentDay);
                case QuestObjectiveType.Time_Hour:
                    return do_IntCheck(TimeManager.Instance.CurrentTime.Hour);

                case QuestObjectiveType.Grass:
                    return do_IntCheck(GrassManager.Instance.GrassCount);

                // Get_TileCount and the two placed-tile counters are separate values.
                case QuestObjectiveType.Tiles:
                    return do_IntCheck(TileManager.Instance.Get_TileCount());
                case QuestObjectiveType.Tiles_Fancy_Placed:
                    return do_IntCheck(TileManager.Instance.Get_TilesPlaced(TileType.Fancy));
                case QuestObjectiveType.Tiles_Total_Placed:
                    return do_IntCheck(TileManager.Instance.Get_TilesPlaced());

                // Stored manure is read from buildings; the other manure cases read counters from
                // the manure schedule.
                case QuestObjectiveType.Manure_StoredAmount:
                    return do_IntCheck(BuildingManager.Instance.Get_ManureCount());
                case QuestObjectiveType.Manure_EmptyingVisits:
                    return do_IntCheck(ScheduleManager_Manure.Instance.TotalVisits);
                case QuestObjectiveType.Manure_EmptyingSpeedVisits:
                    return do_IntCheck(ScheduleManager_Manure.Instance.TotalSpeedVisits);
                case QuestObjectiveType.Manure_EmptiedStorages:
                    return do_IntCheck(ScheduleManager_Manure.Instance.TotalStoragesEmptied);
                case QuestObjectiveType.Manure_EmptiedManure:
                    return do_IntCheck(ScheduleManager_Manure.Instance.TotalManureEmptied);

                case QuestObjectiveType.Horses_CaredFor:
                    return do_IntCheck(HorseManager.Instance.Get_CaredForHorses());
                case QuestObjectiveType.Horses_CaredFor_ByPlayer:
                    return do_IntCheck(HorseManager.Instance.Get_CaredForHorsesByPlayer());

                case QuestObjectiveType.SocialMedia_Posts:
                    return do_IntCheck(CustomerManager.Instance.Get_TotalSocialMediaPosts());

                case QuestObjectiveType.Employees_TotalVacancies:
                    return do_IntCheck(EmployeeManager.Instance.Get_TotalVacanciesCount());

                // Land purchased is measured by the number of unlocked sub-grids.
                case QuestObjectiveType.Land_RealtorVisits:
                    return do_IntCheck(ScheduleManager_Realtor.Instance.RealtorVisits);
                case QuestObjectiveType.Land_Purchased:
                    return do_IntCheck(GridManager.Instance.UnlockedSubGrids);

                // Visit and handled-horse totals from the doctor and hoofsmith schedules.
                case QuestObjectiveType.Service_DoctorVisits:
                    return do_IntCheck(ScheduleManager_Doctor.Instance.TotalVisits);
                case QuestObjectiveType.Service_HorsesDewormed:
                    return do_IntCheck(ScheduleManager_Doctor.Instance.TotalHorsesHandledDeworming);
                case QuestObjectiveType.Service_HorsesDentaled:
                    return do_IntCheck(ScheduleManager_Doctor.Instance.TotalHorsesHandledDentist);

                case QuestObjectiveType.Service_HoofsmithVisits:
                    return do_IntCheck(ScheduleManager_Hoofsmith.Instance.TotalVisits);
                case QuestObjectiveType.Service_HorsesHoofsmithed:
                    return do_IntCheck(ScheduleManager_Hoofsmith.Instance.TotalHorsesHandled);

                // An unknown type logs its value and never completes, which blocks the quest
                // unless the step is optional.
                default:
                    Debug.LogError(objectiveType);
                    return false;
            }
        }

        /// <summary>
        /// Strings have no order here: a match passes Equal, EqualOrLess and EqualOrGreater, a
        /// mismatch passes only NotEqual, and Less or Greater never pass.
        /// </summary>
        private bool do_StringCheck(string value)
        {
            if (value == valueToCheckAgainst)
                return valueCheck == QuestValueCheck.Equal || valueCheck == QuestValueCheck.EqualOrLess || valueCheck == QuestValueCheck.EqualOrGreater;

            return valueCheck == QuestValueCheck.NotEqual;
        }

        /// <summary>
        /// Compares value with intValue and accepts each operator that allows that outcome. For a
        /// target of 5 with EqualOrGreater, 3 fails while 5 and 7 pass; with NotEqual, 3 and 7 pass
        /// and 5 fails.
        /// </summary>
        private bool do_IntCheck(int value)
        {
            //Case, value is lower
            if (value < intValue)
                return valueCheck == QuestValueCheck.Less || valueCheck == QuestValueCheck.EqualOrLess || valueCheck == QuestValueCheck.NotEqual;

            //Case, value is higher
            if (value > intValue)
                return valueCheck == QuestValueCheck.Greater || valueCheck == QuestValueCheck.EqualOrGreater || valueCheck == QuestValueCheck.NotEqual;

            //Value must be equal
            return valueCheck == QuestValueCheck.Equal || valueCheck == QuestValueCheck.EqualOrLess || valueCheck == QuestValueCheck.EqualOrGreater;
        }

        private bool do_BoolCheck(bool value)
        {
            // Any intValue other than 1 counts as an expected false.
            bool boolVal = intValue == 1;

            //If value is as expected
            if (value == boolVal)
                return valueCheck == QuestValueCheck.Equal || valueCheck == QuestValueCheck.EqualOrLess || valueCheck == QuestValueCheck.EqualOrGreater;

            //Value isn't expected
            return valueCheck == QuestValueCheck.NotEqual;
        }
    }
}

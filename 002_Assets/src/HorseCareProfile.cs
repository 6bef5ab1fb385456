/*
 * Maps each care type to a value and stores only non-zero values, so a missing type reads as 0 and
 * false. A profile is built from saved values or from explicit options, written back with Do_Save,
 * and summed into a caregiver burden from fixed per-type weights.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SELTAVEL {
    public class HorseCareProfile {
        private Dictionary<HorseCareType, int> careDict = new Dictionary<HorseCareType, int>();

        public HorseCareProfile(SavableArray_Int intArray) {
            // Zero values are skipped, keeping the rule that an absent type means no care.
            foreach (var item in this.get_AllCareTypes()) {
                int value = intArray.Get_Value(item);
                if (value == 0) {
                    continue;
                }
                this.careDict.Add(item, value);
            }
        }

        public HorseCareProfile(int primaryFoodType, int powerFoodType, bool giveWater, bool removeManure, bool placeStraw,
            bool brush, bool dentistCare, bool hoofSmithCare, bool doctorCare, bool outsideTime) {
            
            // Food types keep their number, while each yes/no option is stored as 1.
            if (primaryFoodType != 0) {
                this.careDict.Add(HorseCareType.PrimaryFood, primaryFoodType);
            }
            if (powerFoodType != 0) {
                this.careDict.Add(HorseCareType.PowerFood, powerFoodType);
            }
            if (giveWater) {
                this.careDict.Add(HorseCareType.Water, 1);
            }
            if (removeManure) {
                this.careDict.Add(HorseCareType.RemoveManure, 1);
            }
            if (placeStraw) {
                this.careDict.Add(HorseCareType.PlaceStraw, 1);
            }
            if (brush) {
                this.careDict.Add(HorseCareType.Brush, 1);
            }
            if (dentistCare) {
                this.careDict.Add(HorseCareType.Dentist, 1);
            }
            if (hoofSmithCare) {
                this.careDict.Add(HorseCareType.HoofSmith, 1);
            }
            // doctorCare is stored under Deworming.
            if (doctorCare) {
                this.careDict.Add(HorseCareType.Deworming, 1);
            }
            if (outsideTime) {
                this.careDict.Add(HorseCareType.OutsideTime, 1);
            }
        }
        #region DATA
        /// <summary>
        /// Both preset profiles use primary food 1, no power food, and every other option on.
        /// </summary>
        public static HorseCareProfile Get_PensionCareProfile() {
            return new HorseCareProfile(1, 0, true, true, true, true, true, true, true, true);
        }

        public static HorseCareProfile Get_PersonalCareProfile() {
            return new HorseCareProfile(1, 0, true, true, true, true, true, true, true, true);
        }
        #endregion

        /// <summary>
        /// Dentist, HoofSmith and Deworming are left out of the sum; they weigh 0 anyway. For the
        /// preset profiles the total is 2 + 0 + 1 + 2 + 2 + 1 + 1 = 9.
        /// </summary>
        public int Get_CaregiverBurden() {
            return this.Get_CareBurden(HorseCareType.PrimaryFood) + 
                this.Get_CareBurden(HorseCareType.PowerFood) + 
                this.Get_CareBurden(HorseCareType.Water) + 
                this.Get_CareBurden(HorseCareType.RemoveManure) + 
                this.Get_CareBurden(HorseCareType.PlaceStraw) + 
                this.Get_CareBurden(HorseCareType.Brush) + 
                this.Get_CareBurden(HorseCareType.OutsideTime);
        }

        /// <summary>
        /// Uses the bool value, so any non-zero food number gives the same weight: primary food 1
        /// and primary food 3 both count 2.
        /// </summary>
        public int Get_CareBurden(HorseCareType careType) {
            if (!this.Get_BoolValue(careType)) {
                return 0;
            }

            return HorseCareProfile.Get_CareBurdenInfo(careType);
        }

        public static int Get_CareBurdenInfo(HorseCareType careType) {
            switch (careType) {
                case HorseCareType.PrimaryFood:
                    return 2;
                case HorseCareType.PowerFood:
                    return 1;
                case HorseCareType.Water:
                    return 1;
                case HorseCareType.RemoveManure:
                    return 2;
                case HorseCareType.PlaceStraw:
                    return 2;
                case HorseCareType.Brush:
                    return 1;
                case HorseCareType.Dentist:
                case HorseCareType.HoofSmith:
                case HorseCareType.Deworming:
                    return 0;
                case HorseCareType.OutsideTime:
                    return 1;
                default:
                    // An unknown type is logged and weighs 0.
                    Debug.LogError(careType);
                    break;
            }
            return 0;
        }

        public int Get_IntValue(HorseCareType careType) {
            if (this.careDict.TryGetValue(careType, out int value)) {
                return value;
            }
            return 0;
        }

        public bool Get_BoolValue(HorseCareType careType) {
            if (this.careDict.TryGetValue(careType, out int value)) {
                return value != 0;
            }
            return false;
        }

        /// <summary>
        /// Only types present in the dictionary are written, so the array keeps whatever it held
        /// for absent types.
        /// </summary>
        public void Do_Save(SavableArray_Int intArray) {
            foreach (var item in this.careDict) {
                intArray.Do_SetValue(item.Key, item.Value);
            }
        }

        private IEnumerable<HorseCareType> get_AllCareTypes() {
            // Types are made by casting 0 through count minus 1, which matches the enum only when
            // its members are numbered consecutively from zero.
            int length = System.Enum.GetValues(typeof(HorseCareType)).Length;
            HashSet<HorseCareType> types = new HashSet<HorseCareType>();
            for (int i = 0; i < length; i++) {
                types.Add((HorseCareType)i);
            }

            return types;
        }
    }
}

/*
 * Specialises the saved list to ints and adds ID and enum views. IDs are converted with
 * Get_IntValue and enums with their numeric value before they reach the base add, remove, search
 * and iterate methods.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace SELTAVEL{
    public class SavableList_Int : SavableList<int> {
        public SavableList_Int(string key) : base(key){}
        public SavableList_Int(string key, List<int> defaultValue) : base(key,defaultValue){}

        public ID Get_ValueID(int index){
            int gameValue = Get_Value(index);
            return new ID(gameValue);
        }
        /// <summary>
        /// Unboxes the stored int straight to E, so E's underlying type must be int; an
        /// out-of-range index yields 0 first.
        /// </summary>
        public E Get_ValueEnum<E>(int index) where E : Enum{
            int gameValue = Get_Value(index);
            return (E)(object)gameValue;
        }
        public bool Get_ContainsIDValue(ID value){
            int intValue = value.Get_IntValue();
            return Get_ContainsValue(intValue);
        }
        public bool Get_ContainsEnumValue<E>(E value) where E : Enum{
            int intValue = Convert.ToInt32(value);
            return Get_ContainsValue(intValue);
        }
        /// <summary>
        /// Sums every entry; an empty list gives 0.
        /// </summary>
        public int Get_TotalValue(){
            int value = 0;
            foreach(int entry in this.value){
                value += entry;
            }
            return value;
        }


        public void Do_AddValueID(ID value){
            Do_AddValue(value.Get_IntValue());
        }
        public void Do_AddValueEnum<T>(T value) where T : Enum{
            Do_AddValue(Convert.ToInt32(value));
        }
        public void Do_IterateIDs(Action<ID> onIteration){
            Do_Iterate((i) => onIteration?.Invoke(new ID(i)));
        }
        public void Do_IterateEnums<E>(Action<E> onIteration) where E : Enum{
            Do_Iterate((i) => onIteration?.Invoke((E)(object)i));
        }
        /// <summary>
        /// Removes only the first entry equal to the enum's numeric value.
        /// </summary>
        public bool Do_RemoveValueEnum<T>(T value) where T : Enum{
            return Do_RemoveValue(Convert.ToInt32(value));
        }
        public bool Do_RemoveValueID(ID value){
            return Do_RemoveValue(value.Get_IntValue());
        }
        /// <summary>
        /// Returning false on unparsable text makes the base loader skip that entry instead of
        /// adding a 0.
        /// </summary>
        protected override bool do_ConvertFromString(string stringValue, out int value){
            if(int.TryParse(stringValue, out value)) return true;
            value = 0;
            return false;
        }
    }
}

/*
 * Specialises the saved array to ints and adds views of each slot as an ID, an enum value or a
 * bool, plus conversions that let enum members serve as indexes. Every accessor goes through the
 * base bounds-checked Get_Value and Do_SetValue, so out-of-range indexes yield 0 or false rather
 * than exceptions.
 */
using System;
using UnityEngine;

namespace SELTAVEL{
    public class SavableArray_Int : SavableArray<int> {
        public SavableArray_Int(string key) : base(key){}
        public SavableArray_Int(string key, int length) : base(key,length){}
        public SavableArray_Int(string key, int[] defaultValue) :  base(key, defaultValue){}

        /// <summary>
        /// Makes one slot per member of the given enum type, all starting at 0.
        /// </summary>
        public SavableArray_Int(string key,Type enumType) : base(key,enumType.GetEnumValues().Length){}        

        public ID Get_IDValue(int index){
            int intValue = Get_Value(index);
            return new ID(intValue);
        }
        public ID Get_IDValue<I>(I index) where I : Enum{
            int indexValue = Convert.ToInt32(index);
            int gameValue = Get_Value(indexValue);
            return new ID(gameValue);
        }
        /// <summary>
        /// The boxed int is unboxed straight to E, which requires E's underlying type to be int.
        /// </summary>
        public E Get_EnumValue<E>(int index) where E : Enum{
            return (E)(object)Get_Value(index);
        }
        public E Get_EnumValue<E,I>(I index) where E : Enum where I : Enum{
            int indexValue = Convert.ToInt32(index);
            return Get_EnumValue<E>(indexValue);
        }
        /// <summary>
        /// Any nonzero value reads as true; only 0 is false.
        /// </summary>
        public bool Get_BoolValue(int index){
            return Get_Value(index) == 0 ? false : true;
        }
        public bool Get_BoolValue<I>(I index) where I : Enum{
            int indexValue = Convert.ToInt32(index);
            return Get_BoolValue(indexValue);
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
        /// Wraps each stored int in a new ID before passing it on; a null callback makes the loop
        /// do nothing.
        /// </summary>
        public void Do_IterateIDs(Action<ID> onIteration){
            Do_Iterate((i) => onIteration?.Invoke(new ID(i)));
        }
        public void Do_IterateEnums<E>(Action<E> onIteration) where E : Enum{
            Do_Iterate((i) => onIteration?.Invoke((E)(object)i));
        }
        public bool Do_SetIDValue(int index, ID value){
            int intValue = value.Get_IntValue();
            return Do_SetValue(index,intValue);
        }
        public bool Do_SetIDValue<I>(I index, ID value) where I : Enum{
            int indexValue = Convert.ToInt32(index);
            return Do_SetIDValue(indexValue,value);
        }
        public bool Do_SetEnumValue<E>(int index,E value){
            int intValue = Convert.ToInt32(value);
            return Do_SetValue(index,intValue);
        }
        public bool Do_SetEnumValue<E,I>(I index, E value) where E : Enum where I : Enum{
            int indexValue = Convert.ToInt32(index);
            return Do_SetEnumValue(indexValue,value);
        }
        /// <summary>
        /// Entries that are not valid integers load as 0 instead of failing the whole array.
        /// </summary>
        protected override int do_ConvertFromString(string value){
            int result;
            if(int.TryParse(value,out result)) return result;
            return 0;
        }
    }
}

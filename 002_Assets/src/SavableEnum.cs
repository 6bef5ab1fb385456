/*
 * Keeps an enum as its integer value in the int save format; reading unboxes that int to T, so T's
 * underlying type must be int.
 */
using System;

namespace SELTAVEL{
    public class SavableEnum<T> : SavableInt where T : Enum {
        public T EnumValue{
            get{return (T)(object)value;}
            set{this.value = Convert.ToInt32(value);}
        }

        public SavableEnum(string key) : base(key){}
        public SavableEnum(string key,T defaultValue) : base(key,Convert.ToInt32(defaultValue)){}
        
    }
}

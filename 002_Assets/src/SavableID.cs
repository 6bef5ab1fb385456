/*
 * Wraps an int identifier in which 0 means "no id". Every match and Equals check returns false
 * when this id is 0, so two empty ids never count as equal even though their values are the same.
 */
using System;

namespace SELTAVEL{
    public class SavableID : SavableInt, IEquatable<SavableID>, IEquatable<int>, IEquatable<ID> {
        public ID IdValue{
            get{return new ID(value);}
            set{this.value = value.Get_IntValue();}
        }
        /// <summary>
        /// The parameterless form saves under the key "id".
        /// </summary>
        public SavableID() : base("id",0){}
        public SavableID(string key) : base(key,0){}

        public bool Get_IsNull(){
            return value == 0;
        }
        public bool Get_IsMatch(SavableID other){
            return Get_IsNull() == false && value == other.value;
        }
        public bool Get_IsMatch(int other){
            return Get_IsNull() == false && value == other;
        }
        public bool Get_IsMatch(ID other){
            return Get_IsNull() == false && value == other.Get_IntValue();
        }

        public bool Equals(SavableID other) => Get_IsMatch(other);
        public bool Equals(int other) => Get_IsMatch(other);
        public bool Equals(ID other) => Get_IsMatch(other);
    }
}

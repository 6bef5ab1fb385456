/*
 * Holds the current value, starting from the given default, and turns it into a key/text pair on
 * save.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace SELTAVEL{
    public abstract class SavableValueT<T> : SavableValue {
        public T value;
        public abstract string Get_SaveValue();
        public abstract T Get_Value(string saveValue);
        public SavableValueT(string key, T defaultValue) : base(key){
            this.key = key;
            value = defaultValue;
        }
        /// <summary>
        /// When the save data has no entry for this key, the value is left as it was, so the
        /// default or an earlier value survives.
        /// </summary>
        public override void Do_Load(SaveFileData saveData){
            string saveValue;
            if(saveData.Get_Value(key,out saveValue)){
                value = Get_Value(saveValue);
            }
        }
        public override void Do_Save(SaveFileData saveData){
            SaveFileValue data = Do_Save();
            saveData.Do_AddValue(data);
        }
        public override SaveFileValue Do_Save(){
            string saveValue = Get_SaveValue();
            return new SaveFileValue(key,saveValue);
        }
    }
}

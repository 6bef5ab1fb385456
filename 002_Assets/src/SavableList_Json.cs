/*
 * Stores objects as Unity JsonUtility text in a string list and deserialises them on each indexed
 * read.
 */
using UnityEngine;
using JsonUtility = UnityEngine.JsonUtility;

namespace SELTAVEL{
    public class SavableList_Json<T> : SavableList_String {
        /// <summary>
        /// Filled only by Do_Cache, so it goes stale after loads, removals or adds made with
        /// autoCache false, until Do_Cache runs again.
        /// </summary>
        public T[] cache;
        public SavableList_Json(string key) : base(key){}

        public T Get_Value(int index){
            return JsonUtility.FromJson<T>(base.Get_Value(index));
        }
        public bool Do_AddValue(T value,bool autoCache = true){
            string stringValue = JsonUtility.ToJson(value);
            base.Do_AddValue(stringValue);
            if(autoCache) Do_Cache();
            return true;
        }
        public void Do_Cache(){
            cache = new T[this.value.Count];
            for(int i = 0; i < this.value.Count; i++){
                cache[i] = JsonUtility.FromJson<T>(this.value[i]);
            }
        }
    }
}

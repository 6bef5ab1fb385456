/*
 * Saves a variable-length list as its entries' text joined with "&&", with no count, so the list's
 * size comes only from what parses back. Subclasses supply both conversions, and the conversion
 * back to T can reject an entry, which is then dropped. Helpers for indexing, searching, iterating
 * and removing work on the live value list.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace SELTAVEL{
    public abstract class SavableList<T> : SavableValueT<List<T>> {
        protected const string entrySeperator = "&&";
        protected const string subEntrySeperator = "??";
        public bool isNull {get{return value==null;}}
        public int length {get{return isNull==false ? value.Count : 0;}}
        public SavableList(string key) : base(key, new List<T>()){}
        public SavableList(string key, List<T> defaultValue) : base(key, defaultValue){}

        protected abstract bool do_ConvertFromString(string stringValue, out T value);
        public override string Get_SaveValue(){
            return get_SaveString();
        }
        public override List<T> Get_Value(string saveValue){
            List<T> result = new List<T>();
            // Blank entries are skipped, so an element whose text is empty or whitespace, such as
            // an empty string, does not survive a save and load.
            if(string.IsNullOrWhiteSpace(saveValue)) return result;
            string[] split = saveValue.Split(entrySeperator);
            T value;
            foreach(string entry in split){
                if(string.IsNullOrWhiteSpace(entry)) continue;
                if(do_ConvertFromString(entry,out value) == false) continue;
                result.Add(value);
            }
            return result;
        }
        public bool Get_ContainsValue(T value){
            return this.value.Contains(value);
        }
        public T Get_Value(int index){
            if(index < 0 || index >= length){
                Debug.LogError(index);
                return default(T);
            }
            return value[index];
        }
        public void Do_Iterate(Action<T> onIteration){
            // Iterates a copy, so the callback may add or remove entries without breaking the
            // loop.
            foreach(T entry in value.ToArray()){
                onIteration?.Invoke(entry);
            }
        }
        public bool Do_AddValue(T value){
            this.value.Add(value);
            return true;
        }
        /// <summary>
        /// Removes only the first equal entry and reports whether one was found.
        /// </summary>
        public bool Do_RemoveValue(T value){
            return this.value.Remove(value);
        }
        public bool Do_RemoveAt(int index){
            if(index < 0 | index >= length) return false;
            value.RemoveAt(index);
            return true;
        }
        public bool Do_RemoveAt<E>(E index) where E : Enum{
            int intValue = Convert.ToInt32(index);
            return Do_RemoveAt(intValue);
        }
        /// <summary>
        /// Builds a new list without the matching entries and assigns it, so any code still holding
        /// the old list object keeps the unfiltered entries.
        /// </summary>
        public bool Do_RemoveAll(T value){
            List<T> values = new List<T>();
            foreach(T entry in this.value){
                if(entry.Equals(value)) continue;
                values.Add(entry);
            }            
            this.value = values;
            return true;
        }
        public bool Do_Clear(){
            value.Clear();
            return true;
        }
        private string get_SaveString(){
            string[] value = new string[length];
            for(int i = 0 ; i < length ; i++){
                value[i] = do_ConvertToString(this.value[i]);
            }
            return string.Join(entrySeperator,value);
        }
        protected virtual string do_ConvertToString(T value){            
            return value.ToString();
        }
    }
}

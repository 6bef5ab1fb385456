/*
 * Saves a fixed-length array as one string: a count, the ";;" marker, then each entry's text
 * joined by "&&", so {3,5} becomes "2;;3&&5". Loading reads the count first, then splits the rest
 * and rebuilds an array of exactly that size. Missing entries are padded with default values and
 * extra ones are ignored. Subclasses supply only the per-entry text conversion; indexed reads,
 * enum-index overloads and bounds-checked writes are shared here.
 */
using System;
using UnityEngine;

namespace SELTAVEL{
    public abstract class SavableArray<T> : SavableValueT<T[]> {
        protected const string lengthSeperator = ";;";
        protected const string entrySeperator = "&&";
        protected const string subEntrySeperator = "??";
        public bool isNull {get{return value==null;}}
        /// <summary>
        /// Zero when the array is null, so the bounds checks below reject every index in that case.
        /// </summary>
        public int length {get{return isNull==false ? value.Length : 0;}}

        public SavableArray(string key) : base(key,new T[0]){}
        public SavableArray(string key, int length) : base(key,new T[length]){}
        public SavableArray(string key, T[] defaultValue) : base(key, defaultValue){}

        /// <summary>
        /// Turns one entry's text back into a T; called once per saved entry, in order.
        /// </summary>
        protected abstract T do_ConvertFromString(string value);
        public override string Get_SaveValue(){
            return get_LengthString()+get_SaveString();
        }
        public override T[] Get_Value(string saveValue){
            int length;
            saveValue = get_Length(saveValue,out length);
            string[] split = saveValue.Split(entrySeperator);
            // An empty array saves as "0;;", which leaves "" after the prefix; Split still yields
            // one element, so that single mismatch is expected and not logged.
            if(split.Length != length) {
                if(split.Length == 1 && length == 0){
                    //suppress debug log
                }
                else{
                    Debug.LogError(saveValue);
                    Debug.LogError(split.Length);
                }
            }
            // The saved count, not the number of pieces, decides the size: for "3;;4&&9" the
            // result is {4,9,default}.
            T[] result = new T[length];
            for(int i = 0; i < length ; i++){
                if(i >= split.Length) {
                    result[i] = default(T);
                    continue;
                }
                result[i] = do_ConvertFromString(split[i]);;
            }
            return result;
        }

        /// <summary>
        /// Out-of-range indexes, including any index while the array is null, log the index and
        /// return default(T) instead of throwing.
        /// </summary>
        public T Get_Value(int index){
            if(index < 0 || index >= length){
                Debug.LogError(index);
                return default(T);
            }
            return value[index];
        }
        /// <summary>
        /// Uses the enum member's numeric value as the index, so an enum whose members are numbered
        /// 0..n-1 addresses the slots directly.
        /// </summary>
        public T Get_Value<E>(E index) where E : Enum{
            int intValue = Convert.ToInt32(index);
            return Get_Value(intValue);
        }
        public bool Get_ContainsValue(T value){
            foreach(T entry in this.value){
                if(entry.Equals(value)) return true;
            }
            return false;
        }
        public void Do_Iterate(Action<T> onIteration){
            foreach(T entry in value){
                onIteration?.Invoke(entry);
            }
        }
        /// <summary>
        /// Returns false and leaves the array unchanged when the index is outside 0..length-1; the
        /// array is never resized here.
        /// </summary>
        public bool Do_SetValue(int index, T value){
            if(index < 0 || index >= length){
                Debug.LogError(index);
                return false;
            }
            this.value[index] = value;
            return true;
        }
        public bool Do_SetValue<E>(E index, T value) where E : Enum{
            int intValue = Convert.ToInt32(index);
            return Do_SetValue(intValue,value);
        }

        private string get_LengthString(){
            return string.Format("{0}{1}",length,lengthSeperator);
        }
        /// <summary>
        /// Returns the text after the first ";;" and passes the parsed count out through length.
        /// Blank input, a missing marker or a non-numeric count give length 0 and hand back the
        /// input unchanged, so no entries are read. Example: "2;;a&amp;&amp;b" yields 2 and
        /// "a&amp;&amp;b".
        /// </summary>
        private string get_Length(string saveString, out int length){
            if(string.IsNullOrWhiteSpace(saveString)){
                length = 0;
                return saveString;
            }
            if(saveString.Contains(lengthSeperator)==false){
                Debug.LogError(saveString);
                length = 0;
                return saveString;
            }
            int seperatorIndex = saveString.IndexOf(lengthSeperator);
            string lengthString = saveString.Substring(0,seperatorIndex);
            if(int.TryParse(lengthString,out length)==false){
                Debug.LogError(saveString);
                Debug.LogError(lengthString);
                length = 0;
                return saveString;
            }
            saveString = saveString.Substring(seperatorIndex+lengthSeperator.Length);            
            return saveString;
        }
        private string get_SaveString(){
            string[] strings = new string[length];
            for(int i = 0; i < strings.Length; i++){
                strings[i] = do_ConvertToString(value[i]);
            }
            return string.Join(entrySeperator,strings);
        }
        protected virtual string do_ConvertToString(T value){
            return value.ToString();
        }
    }
}

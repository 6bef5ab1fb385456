/*
 * Stores each string array as its items joined with "??", so {"a","b"} becomes "a??b"; an empty
 * array saves as blank text and is dropped on load.
 */
using System.Collections.Generic;

namespace SELTAVEL{
    public class SavableList_StringArray : SavableList<string[]> {
        public SavableList_StringArray(string key) : base(key){}
        public SavableList_StringArray(string key, List<string[]> defaultValue) : base(key,defaultValue){}

        protected override bool do_ConvertFromString(string stringValue, out string[] value){
            value = stringValue.Split(subEntrySeperator);
            return true;
        }
        protected override string do_ConvertToString(string[] value){            
            return string.Join(subEntrySeperator,value);
        }
    }
}

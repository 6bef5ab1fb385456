/*
 * Stores strings as they are. Every entry is accepted on load, but the base loader still drops
 * blank ones, and any string containing "&&" splits into several entries.
 */
using System.Collections.Generic;

namespace SELTAVEL{
    public class SavableList_String : SavableList<string> {
        public SavableList_String(string key) : base(key){}
        public SavableList_String(string key, List<string> defaultValue) : base(key,defaultValue){}

        protected override bool do_ConvertFromString(string stringValue, out string value){
            value = stringValue;
            return true;
        }
        protected override string do_ConvertToString(string value){            
            return value;
        }
    }
}

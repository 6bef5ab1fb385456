/*
 * Stores one LocString as a string list laid out as file name, key, then any parameters, so it
 * saves as, for example, "ui&&title&&3". The static converters are shared with
 * SavableList_LocString.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

namespace SELTAVEL{
    public class SavableLocString : SavableList_String{
        public LocString locStringValue{
            get{return Do_Convert(value);}
            set{this.value = Do_Convert(value);}
        }

        public SavableLocString(string key) : base(key){}
        public SavableLocString(string key, LocString defaultValue) : base(key,Do_Convert(defaultValue)){}

        public static List<string> Do_Convert(LocString locString){
            List<string> result = new List<string>(){
                locString.localizationFileName,
                locString.key,
            };
            // Parameters are added only when present, so a LocString without them saves as exactly
            // two items.
            if(FrankUtility.Get_IsEmptyCollection(locString.parameters)==false){
                result.AddRange(locString.parameters);
            }
            return result;
        }
        /// <summary>
        /// A null list or one shorter than two items is logged with its items and gives
        /// LocString.Null. Every item after the first two becomes a parameter, and parameters stay
        /// unset when there are none.
        /// </summary>
        public static LocString Do_Convert(IEnumerable<string> list){
            if(list == null) list = new List<string>();
            int listLength = list.Count();
            if(listLength < 2) {
                string debugLog = "Invalid string list for locstring";
                for(int i = 0; i < listLength; i++){
                    debugLog += string.Format(", {0}: {1}",i,list.ElementAt(i));
                }
                Debug.LogError(debugLog);
                return LocString.Null;
            }
            LocString result = new LocString(list.ElementAt(0),list.ElementAt(1));
            if(listLength > 2){
                result.parameters = new string[listLength-2];
                for(int i = 0 ; i < result.parameters.Length; i++){
                    result.parameters[i] = list.ElementAt(i+2);
                }
            }
            return result;
        }
    }
}

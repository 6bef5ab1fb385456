/*
 * Saves a list of LocStrings, each turned into a string array by SavableLocString's conversion
 * (file name, key, then parameters). Each array is stored with its parts joined by "??", and the
 * arrays are joined by "&&". The property and the converters build new lists each time, so edits
 * to returned LocStrings must be assigned back.
 */
using System.Linq;
using System.Collections.Generic;

namespace SELTAVEL{
    public class SavableList_LocString : SavableList_StringArray {
        public IEnumerable<LocString> locStringsValue{
            get{return Do_Convert(value);}
            set{this.value = Do_Convert(value);}
        }
        public SavableList_LocString(string key) : base(key){}
        public SavableList_LocString(string key, List<LocString> defaultValue) : base(key, Do_Convert(defaultValue)){}

        public void Do_Add(LocString locString){
            value.Add(SavableLocString.Do_Convert(locString).ToArray());
        }

        public static List<string[]> Do_Convert(IEnumerable<LocString> locStrings){
            List<string[]> result = new List<string[]>();
            foreach(LocString locString in locStrings) {
                result.Add(SavableLocString.Do_Convert(locString).ToArray());
            }
            return result;
        }
        public static IEnumerable<LocString> Do_Convert(IEnumerable<string[]> arrays){
            List<LocString> result = new List<LocString>();
            foreach(string[] array in arrays) {
                result.Add(SavableLocString.Do_Convert(array));
            }
            return result;
        }
    }
}

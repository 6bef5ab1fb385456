/*
 * Stores a bool in a string value as "1" or "0", reusing the plain string save format.
 */
namespace SELTAVEL{
    public class SavableBool : SavableString {
        public bool BoolValue{
            get{return Get_Bool(value);}
            set{this.value = Get_String(value);}
        }
        public SavableBool(string key, bool defaultValue = false) : base(key,Get_String(defaultValue)){}
        public const string trueString = "1";
        public const string falseString = "0";
        public static string Get_String(bool value){
            return value == true ? trueString : falseString;
        }
        /// <summary>
        /// Only the exact text "1" reads as true; "0", blank text, "true" or any other text reads
        /// as false.
        /// </summary>
        public static bool Get_Bool(string value){
            return value == trueString;
        }
    }
}

/*
 * Saves a string exactly as it is; loading returns the saved text unchanged.
 */
namespace SELTAVEL{
    public class SavableString : SavableValueT<string> {
        public SavableString(string key, string defaultValue = "") : base(key,defaultValue){}

        public override string Get_SaveValue(){
            return value;
        }
        public override string Get_Value(string saveValue){
            return saveValue;
        }
    }
}

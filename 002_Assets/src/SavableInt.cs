/*
 * Saves an int as its decimal text; loading text that does not parse gives 0 rather than keeping
 * the previous value.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace SELTAVEL{
    public class SavableInt : SavableValueT<int> {
        public SavableInt(string key) : base(key,0){}
        public SavableInt(string key,int defaultValue) : base(key,defaultValue){}

        public override string Get_SaveValue(){
            return value.ToString();
        }
        public override int Get_Value(string saveValue){
            int result;
            if(int.TryParse(saveValue, out result)) return result;
            return 0;
        }
    }
}

/*
 * Saves a float as its ToString text and parses it back, giving 0 for unparsable text; neither
 * call passes a culture, so both follow the current culture's number format.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace SELTAVEL{
    public class SavableFloat : SavableValueT<float> {
        public SavableFloat(string key, float defaultValue = 0f) : base(key, defaultValue){}

        public override string Get_SaveValue(){
            return value.ToString();
        }
        public override float Get_Value(string saveValue){
            float result;
            if(float.TryParse(saveValue, out result)) return result;
            return 0f;
        }
    }
}

/*
 * Saves a percentage as an int count of points. The int constructor and the PointsValue setter
 * clamp points to 0..1000, while the float and Percentage setters store whatever Percentage's
 * conversion gives, without clamping here.
 */
using UnityEngine;

namespace SELTAVEL{
    public class SavablePercentage : SavableInt {
        public int PointsValue{
            get{return value;}
            set{this.value = Mathf.Clamp(value,0,1000);}
        }
        /// <summary>
        /// Float conversions in both directions are left to Percentage.
        /// </summary>
        public float PercentageValue{
            get{return  Percentage.Get_PointsToFloat(value);}
            set{this.value = Percentage.Get_FloatToPoints(value);}
        }
        public Percentage Percentage{
            get{return new Percentage(value);}
            set{this.value = value.PointsValue;}
        }
        public string Get_PercentageString(bool includeDecimals) {
            return Percentage.Get_PercentageString(includeDecimals);
        }
        public SavablePercentage(string key) : base(key,0){}
        public SavablePercentage(string key,float percentage) : base(key,Percentage.Get_FloatToPoints(percentage)){}
        public SavablePercentage(string key,int points) : base(key,Mathf.Clamp(points,0,1000)){}
    }
}

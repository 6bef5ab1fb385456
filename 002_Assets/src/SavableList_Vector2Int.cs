/*
 * Saves each Vector2Int as "x??y", so (3,-7) becomes "3??-7".
 */
using UnityEngine;

namespace SELTAVEL{
    public class SavableList_Vector2Int : SavableList<Vector2Int> {
        public SavableList_Vector2Int(string key) : base(key){}

        protected override bool do_ConvertFromString(string stringValue, out Vector2Int value){
            string[] split = stringValue.Split(subEntrySeperator);
            // Text without exactly two parts is logged and rejected, which makes the base loader
            // skip it.
            if(split.Length != 2){
                Debug.LogError(stringValue);
                value = Vector2Int.zero;
                return false;
            }
            // A part that is not a number becomes 0, since TryParse sets its output to 0 on
            // failure, and the entry is still accepted.
            int x; int.TryParse(split[0],out x);
            int y; int.TryParse(split[1],out y);
            value = new Vector2Int(x,y);
            return true;
        }

        protected override string do_ConvertToString(Vector2Int value){            
            return string.Join(subEntrySeperator,new string[]{value.x.ToString(),value.y.ToString()});
        }
    }
}

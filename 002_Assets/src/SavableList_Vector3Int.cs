/*
 * Saves each Vector3Int as "x??y??z". On load, entries without exactly three parts are logged with
 * the list's key and skipped, while non-numeric parts load as 0.
 */
using UnityEngine;

namespace SELTAVEL{
    public class SavableList_Vector3Int : SavableList<Vector3Int> {
        public SavableList_Vector3Int(string key) : base(key){}

        protected override bool do_ConvertFromString(string stringValue, out Vector3Int value){
            string[] split = stringValue.Split(subEntrySeperator);
            if(split.Length != 3){
                Debug.LogError(key);
                Debug.LogError(stringValue);
                value = Vector3Int.zero;
                return false;
            }
            int x; int.TryParse(split[0],out x);
            int y; int.TryParse(split[1],out y);
            int z; int.TryParse(split[2],out z);
            value = new Vector3Int(x,y,z);
            return true;
        }

        /// <summary>
        /// (1,2,3) becomes "1??2??3".
        /// </summary>
        protected override string do_ConvertToString(Vector3Int value){            
            return string.Join(subEntrySeperator,new string[]{value.x.ToString(),value.y.ToString(),value.z.ToString()});
        }
    }
}

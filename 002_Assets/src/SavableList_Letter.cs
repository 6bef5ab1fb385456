/*
 * Keeps Letter objects as JSON strings. Each letter writes its data into a SaveFileData, which
 * JsonUtility turns into text; reading builds a new Letter and feeds it the parsed data.
 */
using SELTAVEL;
using System.Collections.Generic;
using JsonUtility = UnityEngine.JsonUtility;

namespace SELTAVEL{
    public class SavableList_Letter : SavableList_String {
        /// <summary>
        /// The getter builds fresh Letter objects every time, so changes to them are kept only by
        /// assigning the sequence back.
        /// </summary>
        public IEnumerable<Letter> lettersValue{
            get{return Do_Convert(value);}
            set{this.value = new List<string>(Do_Convert(value));}
        }
        public SavableList_Letter(string key) : base(key){}
        public SavableList_Letter(string key, params Letter[] defaultValue) : base(key,new List<string>(Do_Convert(defaultValue))){}

        /// <summary>
        /// Indexes the list directly, so an invalid index throws instead of logging as the base
        /// Get_Value does.
        /// </summary>
        public Letter Get_ValueLetter(int index){
            return Do_Convert(value[index]);
        }
        public bool Do_AddValue(Letter letter){
            string stringValue = Do_Convert(letter);
            value.Add(stringValue);
            return true;
        }
        public bool Do_AddValue(IEnumerable<Letter> letters){
            foreach(Letter entry in letters) {
                Do_AddValue(entry);
            }
            return true;
        }

        public static Letter Do_Convert(string json){
            SaveFileData data = JsonUtility.FromJson<SaveFileData>(json);
            Letter result = new Letter();
            result.Do_ReadData(data);
            return result;
        }
        public static string Do_Convert(Letter letter){
            SaveFileData data;
            letter.Do_WriteData(out data);
            return JsonUtility.ToJson(data);
        }
        /// <summary>
        /// Returns a filled List, so the result can be enumerated more than once without converting
        /// again.
        /// </summary>
        public static IEnumerable<Letter> Do_Convert(IEnumerable<string> jsons){
            List<Letter> result = new List<Letter>();
            foreach(string json in jsons){
                result.Add(Do_Convert(json));
            }
            return result;
        }
        public static IEnumerable<string> Do_Convert(IEnumerable<Letter> letters){
            List<string> result = new List<string>();
            foreach(Letter letter in letters){
                result.Add(Do_Convert(letter));
            }
            return result;
        }
    }
}

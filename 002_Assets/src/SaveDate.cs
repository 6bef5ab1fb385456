/*
 * Records a save's identifying text and its game day as two saved values, the text under "id" and
 * the day count under "day", and rebuilds a GameDate from that count on demand. The parameterless
 * constructor leaves an empty id and day 0.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace SELTAVEL{
    [System.Serializable]
    public class SaveDate : ReadWriteSaveData {
        public const string dataKey = "savedate";
        private SavableString key = new SavableString("id");
        private SavableInt day = new SavableInt("day");
        public string Key{get{return key.value;}}
        public int Day{get{return day.value;}}
        public GameDate Date{get{return new GameDate(day.value);}}

        public SaveDate() : base(){}
        public SaveDate(string key, int day){
            this.key.value = key;
            this.day.value = day;
        }
        public SaveDate(string key, GameDate date){
            this.key.value = key;
            day.value = date.Get_TotalDays();
        }

        public override string Get_DataKey(){
            return dataKey;
        }
        public void Set_Day(int day){
            this.day.value = day;
        }
        public void Do_SetDate(string key,GameDate date){
            this.key.value = key;
            day.value = date.Get_TotalDays();
        }
    }
}

/*
 * Base for saved values: it fixes the key under which a value is stored and declares loading from
 * and saving into save data.
 */
using Newtonsoft.Json;

namespace SELTAVEL{
    public abstract class SavableValue {
        public string key{get;protected set;}
        public abstract void Do_Load(SaveFileData saveData);
        public abstract void Do_Save(SaveFileData saveData);
        public abstract SaveFileValue Do_Save();
        public SavableValue(string key){
            this.key = key;
        }
    }
}

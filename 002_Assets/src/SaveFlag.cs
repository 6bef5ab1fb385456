/*
 * A named boolean flag stored under the data key "saveflag". Its name is kept in the "id" value
 * and its state in the "flag" value. The parameterless constructor keeps the defaults of an empty
 * name and false. The other constructors set the name, and the flag when given.
 */
using System;
using UnityEngine;

namespace SELTAVEL
{
    [Serializable]
    public class SaveFlag : ReadWriteSaveData
    {
        #region Constants

        public const string dataKey = "saveflag";

        #endregion

        #region Properties

        public string Key => key.value;
        public bool Flag => flag.BoolValue;

        #endregion

        #region Savable Variables

        private SavableString key = new("id", "");
        private SavableBool flag = new("flag", false);

        #endregion
        
        #region Constructor

        public SaveFlag(){}

        public SaveFlag(string key, bool flag)
        {
            this.key.value = key;
            this.flag.BoolValue = flag;
        }

        public SaveFlag(string key)
        {
            this.key.value = key;
            this.flag.BoolValue = false;
        }

        #endregion

        #region Functions: override

        public override string Get_DataKey()
        {
            return dataKey;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Changes only the in-memory value. It reaches a save file only when the data is written.
        /// </summary>
        public void Set_Flag(bool flag)
        {
            this.flag.BoolValue = flag;
        }

        #endregion
    }
}

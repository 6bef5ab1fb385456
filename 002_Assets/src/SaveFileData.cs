/*
 * A keyed record of SaveFileValue key/value pairs, stored as one entry of a SaveFileCategory.
 * Lookups run in list order and use the first value whose key matches. The Add methods append even
 * when the key is already present. The Put methods update a matching value or append a new one,
 * and Do_ModifyValue only updates. SavableValue objects write into a temporary record whose values
 * are then merged in with put.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL
{
    [Serializable]
    public class SaveFileData : IKeyCompare
    {
        #region Variables

        [SerializeField] private string key;
        [SerializeField] private List<SaveFileValue> values;
        #endregion
        #region Constructor

        public SaveFileData()
        {
            values = new List<SaveFileValue>();
        }

        public SaveFileData(string key)
        {
            this.key = key;
            values = new List<SaveFileValue>();
        }

        public SaveFileData(string key, params SaveFileValue[] values)
        {
            this.key = key;
            this.values = values.ToList();
        }

        public SaveFileData(string key, IEnumerable<SaveFileValue> values)
        {
            this.key = key;
            this.values = values.ToList();
        }

        #endregion

        #region Functions

        public string Get_Key()
        {
            return key;
        }

        public bool Get_IsKeyMatch(string key)
        {
            return this.key == key;
        }

        /// <summary>
        /// Reads the other instance's private key directly, since both share the class.
        /// </summary>
        public bool Get_IsKeyMatch(SaveFileData data)
        {
            return data.key == key;
        }

        public int Get_ValueCount()
        {
            return values.Count;
        }

        public bool Get_IsEmpty()
        {
            return values.Count == 0;
        }

        public bool Get_HasValue(string valueKey)
        {
            foreach (var value in values)
            {
                if (value.Get_IsKeyMatch(valueKey))
                {
                    return true;
                }
            }

            return false;
        }

        public bool Get_SaveValue(string valueKey, out SaveFileValue saveValue)
        {
            foreach (var value in values)
            {
                if (value.Get_IsKeyMatch(valueKey))
                {
                    saveValue = value;
                    return true;
                }
            }

            saveValue = null;
            return false;
        }
        
        /// <summary>
        /// A missing key returns defaultValue, which is "" unless given. A stored empty value looks
        /// the same to the caller.
        /// </summary>
        public string Get_Value(string key, string defaultValue = "")
        {
            if (Get_SaveValue(key, out var saveValue))
            {
                return saveValue.Get_Value();
            }

            return defaultValue;
        }

        /// <summary>
        /// Unlike the default overload, a missing key gives null and false, so callers can tell it
        /// apart from an empty stored value.
        /// </summary>
        public bool Get_Value(string key, out string value)
        {
            if (Get_SaveValue(key, out var saveValue))
            {
                value = saveValue.Get_Value();
                return true;
            }

            value = null;
            return false;
        }

        public void Do_AddValue(SaveFileValue value)
        {
            values.Add(value);
        }

        public void Do_AddValues(params SaveFileValue[] values)
        {
            this.values.AddRange(values);
        }

        public void Do_PutValues(SaveFileData saveData)
        {
            Do_PutValues(saveData.values);
        }

        public void Do_PutValues(IEnumerable<SaveFileValue> saveValues)
        {
            foreach (var value in saveValues)
            {
                Do_PutValue(value);
            }
        }

        /// <summary>
        /// Each SavableValue writes itself into a new record through Do_Save. That record is merged
        /// with put, so existing keys are overwritten and new ones appended.
        /// </summary>
        public void Do_PutValues(params SavableValue[] savableValues)
        {
            var saveData = new SaveFileData();
            foreach (var savableValue in savableValues)
            {
                savableValue.Do_Save(saveData);
            }
            Do_PutValues(saveData);
        }

        /// <summary>
        /// Updates only the first value with the same key. For example, with values {x:1, y:2},
        /// putting x:5 gives {x:5, y:2}, and putting z:3 appends z.
        /// </summary>
        public void Do_PutValue(SaveFileValue saveValue)
        {
            foreach (var value in values)
            {
                if (value.Get_IsKeyMatch(saveValue))
                {
                    value.Do_UpdateValue(saveValue);
                    return;
                }
            }
            values.Add(saveValue);
        }

        /// <summary>
        /// Stops at the first value whose key matches. When no key matches, nothing is added,
        /// unlike Do_PutValue.
        /// </summary>
        public void Do_ModifyValue(SaveFileValue newValue)
        {
            foreach (var value in values)
            {
                if (value.Do_UpdateValue(newValue))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The key check of a category that already holds this record happened when it was added,
        /// so after a rename the record stays there under its old category key.
        /// </summary>
        public void Do_ModifyKey(string newKey)
        {
            key = newKey;
        }

        public void Do_LoopThroughData(Action<SaveFileValue> data)
        {
            foreach (var value in values)
            {
                data(value);
            }
        }

        public void Do_ResetData()
        {
            values.Clear();
        }

        #endregion
    }
}

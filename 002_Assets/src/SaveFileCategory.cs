/*
 * A named group of SaveFileData entries in a SaveFile. Do_Add and Do_Put only accept data whose
 * key matches the category's key. Get_FirstSaveData and Do_Put both work on index 0, so a category
 * can act as one value or as a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL
{
    [Serializable]
    public class SaveFileCategory : IKeyCompare
    {
        #region Variables

        [SerializeField] private string key;
        [SerializeField] private List<SaveFileData> data;

        #endregion
        #region Constructor

        public SaveFileCategory()
        {
            data = new List<SaveFileData>();
        }

        public SaveFileCategory(string key)
        {
            this.key = key;
            data = new List<SaveFileData>();
        }

        public SaveFileCategory(string key, IEnumerable<SaveFileData> data)
        {
            this.key = key;
            this.data = data.ToList();
        }

        /// <summary>
        /// The key is taken from the first item. With empty input the key stays null.
        /// </summary>
        public SaveFileCategory(IEnumerable<SaveFileData> data)
        {
            if (data != null && data.Count() != 0)
            {
                key = data.First().Get_Key();
            }

            this.data = data.ToList();
        }
        #endregion

        #region Functions

        public bool Get_IsKeyMatch(string key)
        {
            return this.key == key;
        }

        /// <summary>
        /// Passes the check to the data's own key comparison.
        /// </summary>
        public bool Get_IsKeyMatch(SaveFileData saveData)
        {
            return saveData.Get_IsKeyMatch(key);
        }

        public IEnumerable<SaveFileData> Get_AllSaveData()
        {
            return data;
        }

        public bool Get_FirstSaveData(out SaveFileData saveData)
        {
            if (data.Count != 0)
            {
                saveData = data.First();
                return true;
            }

            saveData = null;
            return false;
        }

        public void Do_Log()
        {
            Debug.Log($"{key}: {data.Count()}");
        }

        public bool Do_Add(SaveFileData saveData)
        {
            if (!Get_IsKeyMatch(saveData))
            {
                Debug.LogError("Wont add because keys dont match");
                return false;
            }
            
            data.Add(saveData);
            return true;
        }

        /// <summary>
        /// Adds every item whose key matches and skips the others without logging. It returns false
        /// if any were skipped, but the matching items are still added.
        /// </summary>
        public bool Do_Add(IEnumerable<SaveFileData> saveData)
        {
            bool noError = true;
            foreach (var newData in saveData)
            {
                if (newData.Get_IsKeyMatch(key))
                {
                    data.Add(newData);
                }
                else
                {
                    noError = false;
                }
            }

            return noError;
        }

        /// <summary>
        /// Overwrites only the entry at index 0, so any further entries added by Do_Add stay in
        /// place.
        /// </summary>
        public bool Do_Put(SaveFileData saveData)
        {
            if (!Get_IsKeyMatch(saveData))
            {
                Debug.LogError("Wont add because keys dont match");
                return false;
            }

            if (data.Count == 0)
            {
                data.Add(saveData);
                return true;
            }

            data[0] = saveData;
            return true;
        }

        /// <summary>
        /// The parameter shadows the field, so the loop reads this.data.
        /// </summary>
        public void Do_LoopThroughData(Action<SaveFileData> data)
        {
            foreach (var saveData in this.data)
            {
                data(saveData);
            }
        }

        /// <summary>
        /// Removes the entries but keeps the key, so the category stays in its SaveFile and can
        /// still be found.
        /// </summary>
        public void Do_ResetData()
        {
            data.Clear();
        }

        #endregion
    }
}

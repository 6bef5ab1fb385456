/*
 * Keeps a save as a list of keyed categories, each holding SaveFileData entries that share that
 * key. Adding or putting data finds the category by the data's key and creates it at the end of
 * the list if none exists. Do_SerializeToBytes and Do_DeserializeFromBytes convert the whole tree
 * to UTF-8 JSON with JsonUtility and back. Reads return false, or an empty list, when the category
 * is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace SELTAVEL
{
    [Serializable]
    public class SaveFile
    {
        #region Constants

        public const string saveFileName = "stable_success_savefile.json";

        #endregion

        #region Variables

        [SerializeField] private List<SaveFileCategory> categories;

        #endregion

        #region Constructor

        public SaveFile()
        {
            categories = new List<SaveFileCategory>();
        }

        public SaveFile(IEnumerable<SaveFileCategory> categories)
        {
            this.categories = categories.ToList();
        }

        #endregion

        #region Functions: Get

        /// <summary>
        /// Also checks for null, so a file whose categories list is null counts as empty.
        /// </summary>
        public bool Get_IsEmpty()
        {
            return categories == null || categories.Count == 0;
        }

        /// <summary>
        /// Returns only the first entry of the category, which is the one Do_PutData replaces.
        /// </summary>
        public bool Get_FirstSaveData(string dataKey, out SaveFileData saveData)
        {
            if (!get_SaveCategory(dataKey, out var category))
            {
                saveData = null;
                return false;
            }

            return category.Get_FirstSaveData(out saveData);
        }

        /// <summary>
        /// A missing category gives a new empty list, while an existing one gives its live
        /// collection.
        /// </summary>
        public IEnumerable<SaveFileData> Get_AllSaveData(string dataKey)
        {
            if (!get_SaveCategory(dataKey, out var category))
            {
                return new List<SaveFileData>();
            }

            return category.Get_AllSaveData();
        }

        /// <summary>
        /// Returns the live list, so callers can change the file's contents through it.
        /// </summary>
        public IEnumerable<SaveFileCategory> Get_Categories()
        {
            return categories;
        }

        #endregion

        #region Functions: Do

        public void Do_Log()
        {
            Debug.Log("Categories: " + categories.Count());

            foreach (var category in categories)
            {
                category.Do_Log();
            }
        }

        /// <summary>
        /// Appends without checking for duplicates, so repeated calls build up several entries
        /// under one key.
        /// </summary>
        public void Do_AddData(SaveFileData saveData)
        {
            do_GetOrCreateCategory(saveData.Get_Key()).Do_Add(saveData);
        }

        /// <summary>
        /// The category is chosen by key, and any item whose own key differs is left out by
        /// SaveFileCategory.Do_Add.
        /// </summary>
        public void Do_AddData(string key, IEnumerable<SaveFileData> saveData)
        {
            do_GetOrCreateCategory(key).Do_Add(saveData);
        }

        public void Do_AddData(IEnumerable<SaveFileData> data)
        {
            foreach (var saveData in data)
            {
                Do_AddData(saveData);
            }
        }

        /// <summary>
        /// Replaces the category's first entry, or adds one if the category is empty, so repeated
        /// puts keep a single entry.
        /// </summary>
        public void Do_PutData(SaveFileData saveData)
        {
            do_GetOrCreateCategory(saveData.Get_Key()).Do_Put(saveData);
        }

        public void Do_LoopThroughData(Action<SaveFileCategory> data)
        {
            foreach (var category in categories)
            {
                data(category);
            }
        }

        #endregion

        #region Functions: static

        /// <summary>
        /// JsonUtility writes the private [SerializeField] categories field, so the whole category
        /// tree goes into the JSON.
        /// </summary>
        public static byte[] Do_SerializeToBytes(SaveFile saveFile)
        {
            var jsonString = JsonUtility.ToJson(saveFile);
            return System.Text.Encoding.UTF8.GetBytes(jsonString);
        }

        public static SaveFile Do_DeserializeFromBytes(byte[] bytes)
        {
            var jsonString = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            return JsonUtility.FromJson<SaveFile>(jsonString);
        }

        #endregion

        #region Functions: private

        /// <summary>
        /// Linear search that returns the first category whose key matches.
        /// </summary>
        private bool get_SaveCategory(string key, out SaveFileCategory savecategory)
        {
            foreach (var category in categories)
            {
                if (category.Get_IsKeyMatch(key))
                {
                    savecategory = category;
                    return true;
                }
            }

            savecategory = null;
            return false;
        }

        private SaveFileCategory do_GetOrCreateCategory(string key)
        {
            if (get_SaveCategory(key, out var category))
            {
                return category;
            }

            category = new SaveFileCategory(key);
            categories.Add(category);
            return category;
        }

        #endregion
    }
}

/*
 * Saves and loads objects by reflection: each instance field and property whose current value is a
 * SavableValue writes itself into, or reads itself from, one SaveFileData. The other overloads
 * build on this core. They look up the first entry for a key in a SaveFile, build one new object
 * per entry under a key, add a written entry to a SaveFile only when it is non-empty, and write a
 * collection of IReadWriteSaveData instances as a list under one key. Do_WriteJsonArray separately
 * joins the JSON of its items with the entry separator.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace SELTAVEL
{
    public static class ReadWriteUtility
    {
        #region Data

        /// <summary>
        /// Placed between entries by Do_WriteJsonArray.
        /// </summary>
        public const char entrySeperator = '%';
        public const char propertySeperator = '#';

        #endregion

        #region Load

        /// <summary>
        /// Returns false for a null file or when no entry carries dataKey; otherwise it reads only
        /// the first matching entry into instance.
        /// </summary>
        public static bool Do_ReadData( string dataKey, object instance, SaveFile saveFile )
        {
            if (saveFile == null)
            {
                return false;
            }

            if (saveFile.Get_FirstSaveData(dataKey, out SaveFileData saveFileData) == false)
            {
                return false;
            }

            return Do_ReadData(instance, saveFileData);
        }

        public static bool Do_ReadData( object instance, SaveFileData saveData )
        {
            if (saveData == null)
            {
                Debug.LogError("SaveData is null");
                return false;
            }

            // The runtime type is reflected, so subclass members count. GetFields with NonPublic
            // does not return private fields declared in base classes, so a private savable in a
            // base type is not visited.
            System.Type objectType = instance.GetType( );

            //Get all instance fields
            BindingFlags bindingFlags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

            FieldInfo[] fieldInfos = objectType.GetFields(bindingFlags);

            PropertyInfo[] propertyInfos = objectType.GetProperties(bindingFlags);

            object childValue;
            //load all savable values
            foreach (var item in fieldInfos)
            {
                // A field whose value cannot be read is skipped instead of aborting the whole
                // load.
                try
                {
                    childValue = item.GetValue(instance);
                }
                catch (System.Exception)
                {
                    continue;
                }

                // Members holding null or anything other than a SavableValue are ignored.
                if ((childValue is SavableValue savableValue) == false)
                {
                    continue;
                }

                // found savable raw data in the field
                savableValue.Do_Load(saveData);
            }

            foreach (var item in propertyInfos)
            {
                // Indexed properties throw when GetValue is called without index arguments and
                // land here, as do getters that throw.
                try
                {
                    childValue = item.GetValue(instance);
                }
                catch (System.Exception)
                {
                    continue;
                }

                if ((childValue is SavableValue savableValue) == false)
                {
                    continue;
                }

                // found savable raw data in the property
                savableValue.Do_Load(saveData);
            }

            // True whenever saveData is non-null, even if no savable member was found.
            return true;
        }

        /// <summary>
        /// Creates one T per entry stored under dataKey and keeps those whose read succeeds,
        /// returning them as a set; a null file logs an error and gives an empty array.
        /// </summary>
        public static IEnumerable<T> Do_ReadData<T>( string dataKey, SaveFile saveFile ) where T : ReadWriteSaveData, new()
        {
            if (saveFile == null)
            {
                Debug.LogError("SaveFile is null");
                return new T[ ] { };
            }

            IEnumerable<SaveFileData> rawDatas = saveFile.Get_AllSaveData(dataKey);

            HashSet<T> set = new( );
            T item;

            foreach (var rawData in rawDatas)
            {
                // A new instance per entry, since each read fills that instance's own
                // SavableValues.
                item = new( );
                rawData.Do_ModifyKey(item.Get_DataKey( )); // records kept under another key (e.g. old mortgages) read as their own kind

                if (item.Do_ReadData(rawData))
                {
                    set.Add(item);
                }
            }

            return set;
        }

        #endregion

        #region Save

        /// <returns>Returns <see langword="true"/> if added, <see langword="false"/> if empty.</returns>
        public static bool Do_WriteData( string dataKey, object instance, SaveFile saveFile )
        {
            if (saveFile == null)
            {
                Debug.LogError("SaveFile is null");
                return false;
            }

            if (Do_WriteData(dataKey, instance, out SaveFileData saveData) == false )
            {
                return false;
            }

            // An entry with nothing written is dropped, so this path adds no empty entries to the
            // file.
            if (saveData.Get_IsEmpty( ))
            {
                return false;
            }

            saveFile.Do_AddData(saveData);
            return true;
        }

        public static bool Do_WriteData( string dataKey, object instance, out SaveFileData saveData )
        {
            if (string.IsNullOrWhiteSpace(dataKey))
            {
                Debug.LogError("Empty dataKey");
                // The out value is still a non-null SaveFileData, built with the parameterless
                // constructor.
                saveData = new( );
                return false;
            }

            saveData = new SaveFileData(dataKey);

            return Do_WriteData(instance, saveData);
        }

        public static bool Do_WriteData( object instance, SaveFileData saveData )
        {
            if (saveData == null)
            {
                Debug.LogError("SaveData is null");
                return false;
            }

            System.Type objectType = instance.GetType( );

            //Get all instance fields
            BindingFlags bindingFlags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

            FieldInfo[] fieldInfos = objectType.GetFields(bindingFlags);

            PropertyInfo[] propertyInfos = objectType.GetProperties(bindingFlags);

            object childValue;
            //save all savable values
            foreach (var item in fieldInfos)
            {
                try
                {
                    childValue = item.GetValue(instance);
                }
                catch (System.Exception)
                {
                    continue;
                }

                if ((childValue is SavableValue savableValue) == false)
                {
                    continue;
                }

                // found savable raw data in the field
                savableValue.Do_Save(saveData);
            }

            foreach (var item in propertyInfos)
            {
                try
                {
                    childValue = item.GetValue(instance);
                }
                catch (System.Exception)
                {
                    continue;
                }

                if ((childValue is SavableValue savableValue) == false)
                {
                    continue;
                }

                // found savable raw data in the property
                savableValue.Do_Save(saveData);
            }

            return true;
        }

        /// <summary>
        /// Writes each instance through its own Do_WriteData and stores the non-empty results as
        /// one list under the first instance's data key. Failed or empty writes are skipped, and an
        /// empty collection adds nothing.
        /// </summary>
        public static void Do_WriteData<T>( this IEnumerable<T> instances, SaveFile saveFile ) where T : IReadWriteSaveData
        {
            if (saveFile == null)
            {
                Debug.LogError("SaveFile is null");
                return;
            }

            if (instances.Get_IsEmptyCollection( ))
            {
                return;
            }

            string dataKey;

            {
                // Only the first item's key names the list, so instances with different keys are
                // all filed under it.
                T first = instances.First();
                dataKey = first.Get_DataKey( );
            }

            List<SaveFileData> saveDatas = new( );

            foreach (var instance in instances)
            {
                if (instance.Do_WriteData(out SaveFileData saveFileData) == false)
                {
                    continue;
                }

                if (saveFileData.Get_IsEmpty( ))
                {
                    continue;
                }

                saveDatas.Add(saveFileData);
            }

            // Still called when every write was skipped, and then the list is empty.
            saveFile.Do_AddData(dataKey, saveDatas);
        }

        /// <summary>
        /// Like the overload above, but the caller names the key and each entry is re-keyed to
        /// dataKey before the empty check.
        /// </summary>
        public static void Do_WriteData<T>( IEnumerable<T> instances, string dataKey, SaveFile saveFile ) where T : IReadWriteSaveData
        {
            if (saveFile == null)
            {
                Debug.LogError("SaveFile is null");
                return;
            }

            if (instances.Get_IsEmptyCollection( ))
            {
                return;
            }

            List<SaveFileData> saveDatas = new( );

            foreach (var instance in instances)
            {
                if (instance.Do_WriteData(out SaveFileData saveFileData ) == false)
                {
                    continue;
                }
                saveFileData.Do_ModifyKey(dataKey);

                if (saveFileData.Get_IsEmpty( ))
                {
                    continue;
                }

                saveDatas.Add(saveFileData);
            }

            saveFile.Do_AddData(dataKey, saveDatas);
        }

        /// <summary>
        /// Serializes each item with JsonUtility and joins the strings with '%'. The HashSet
        /// collapses identical JSON, so two distinct items give one string with a single '%'
        /// between them, and a repeated item adds nothing. Null or empty input gives an empty
        /// string.
        /// </summary>
        public static string Do_WriteJsonArray<T>( IEnumerable<T> array )
        {
            if (array == default || array.Count() == 0)
            {
                return string.Empty;
            }

            HashSet<string> data = new HashSet<string>( );

            foreach (var item in array)
            {
                data.Add(JsonUtility.ToJson(item));
            }

            return string.Join(entrySeperator, data);
        }

        #endregion
    }
}

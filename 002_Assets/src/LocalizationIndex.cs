/*
 * Describes which localization CSV files exist, along with a version number. It can be loaded from
 * a download, from StreamingAssets, or from text saved through SaveManager and parsed with
 * JsonUtility. Each loader swaps a missing result for Null, which has version -1 and an empty
 * list, so callers always get an instance. Get_Path and Get_LocalizationPaths map file names to
 * CSV paths under StreamingAssets.
 */
using System;
using System.Collections.Generic;
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    [System.Serializable]
    public class LocalizationIndex
    {
        #region Constants

        public const string indexFileName = "LocalizationIndex.txt";

        #endregion

        #region Variables

        [SerializeField] private int version;
        [SerializeField] private List<string> localizationFileNames;

        #endregion
        #region Properties

        public int Version => version;
        /// <summary>
        /// A new instance is built on each read, so adding files to it never changes later Null
        /// values.
        /// </summary>
        public static LocalizationIndex Null => new LocalizationIndex() { version = -1, localizationFileNames = new List<string>() };

        #endregion
        #region Functions: Get

        /// <summary>
        /// Returns a copy, so changing the array leaves the index untouched.
        /// </summary>
        public string[] Get_FileNames()
        {
            return localizationFileNames.ToArray();
        }

        /// <summary>
        /// Keeps list order. For example, the names "en" and "de" map to ".../en.csv" and
        /// ".../de.csv" under StreamingAssets.
        /// </summary>
        public string[] Get_LocalizationPaths()
        {
            var paths = new string[localizationFileNames.Count];

            for (int i = 0; i < paths.Length; i++)
            {
                paths[i] = Get_Path(localizationFileNames[i]);
            }

            return paths;
        }
        #endregion

        #region Functions: Do

        public void Do_AddLocalizationFile(string localizationFileName)
        {
            localizationFileNames.Add(localizationFileName);
        }

        #endregion

        #region Functions: Static

        public static string Get_Path(string fileName)
        {
            return Application.streamingAssetsPath + "/" + fileName + ".csv";
        }

        /// <summary>
        /// A failed download is replaced by Null, so callers can compare versions without a null
        /// check.
        /// </summary>
        public static async Awaitable<LocalizationIndex> Get_Index_Online()
        {
            LocalizationIndex onlineIndex = await Awaitables.Do_Download<LocalizationIndex>(
                "https://downloads.example/stable-success/localization/LocalizationIndex.txt", 5f, null);

            if (onlineIndex == null)
            {
                Debug.Log("Online index is null");
                onlineIndex = LocalizationIndex.Null;
            }

            return onlineIndex;
        }

        /// <summary>
        /// A missing StreamingAssets index is logged as an error, while missing online or saved
        /// indices are only logged as info.
        /// </summary>
        public static async Awaitable<LocalizationIndex> Get_Index_StreamingAssets()
        {
            LocalizationIndex indexInStreamingAssets = await Awaitables.Do_DownloadFromStreamingAssets<LocalizationIndex>(indexFileName, null);

            if (indexInStreamingAssets == null)
            {
                Debug.LogError("StreamingAssets index is null");
                indexInStreamingAssets = LocalizationIndex.Null;
            }

            return indexInStreamingAssets;
        }

        /// <summary>
        /// Text that is null or empty after loading is not parsed, and the result falls back to
        /// Null.
        /// </summary>
        public static LocalizationIndex Get_Index_Saved()
        {
            LocalizationIndex localSavedIndex = null;

            SaveManager.Do_Load(indexFileName, out var localSavedIndexRaw, string.Empty);
            if (!string.IsNullOrEmpty(localSavedIndexRaw))
            {
                localSavedIndex = JsonUtility.FromJson<LocalizationIndex>(localSavedIndexRaw);
            }

            if (localSavedIndex == null)
            {
                Debug.Log("Saved index is null");
                localSavedIndex = LocalizationIndex.Null;
            }

            return localSavedIndex;
        }

        private static string get_Path()
        {
            return get_StreamingAssetsPath(indexFileName);
        }

        /// <summary>
        /// Unlike Get_Path, this adds no ".csv" extension, so fileName must already include one.
        /// </summary>
        private static string get_StreamingAssetsPath(string fileName)
        {
            return Application.streamingAssetsPath + "/" + fileName;
        }

        #endregion
    }
}

/*
 * Loads keyed, per-language text tables and answers text lookups from them. Do_LoadLocalization
 * compares the Version of an online, a saved and a streaming-assets index, then loads every file
 * the chosen index names, with one LocalizationLoader per file, polling once per frame until all
 * are done. Do_ReadLocalization parses each file's content into a column-by-row grid. The grids go
 * into the shared static localization set, after which the state, the loaded flag and
 * onLocalizationLoaded are updated. Get_Text answers only once the state is Loaded: it finds the
 * key, picks one of several ' || '-separated variants and fills string.Format placeholders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;

namespace SELTAVEL
{
    public static class LocalizationManager
    {
        #region enums

        public enum Language
        {
            NONE,
            NL,
            EN_UK
        }

        public enum LocalizationState
        {
            NONE,
            Loading,
            Loaded,
            Error
        }

        #endregion enums

        #region classes

        /// <summary>
        /// do_LoadLocalization starts one of the three Do_Load methods on each loader and polls
        /// isDone, which each method sets only after fileContent has been assigned.
        /// </summary>
        class LocalizationLoader
        {
            public string fileName { get; private set; }
            public string fileContent { get; private set; }
            public bool isDone { get; private set; }
            public LocalizationLoader(string fileName)
            {
                this.fileName = fileName;
            }

            /// <summary>
            /// Being async void, this returns to its caller at the await, so finishing can only be
            /// observed through isDone.
            /// </summary>
            public async void Do_LoadOnline()
            {
                this.fileContent = await MiriNor.Awaitables.Do_Download("https://downloads.example/stable-success/localization/" + fileName + csvExtension, 5, null);
                isDone = true;
            }

            public void Do_LoadSaved()
            {
                MiriNor.SaveManager.Do_Load(fileName, out string content, csvExtension);
                fileContent = content;
                isDone = true;
            }

            public async void Do_LoadStreamingAssets()
            {
                this.fileContent = await MiriNor.Awaitables.Do_DownloadFromStreamingAssets(fileName + csvExtension, null);
                isDone = true;
            }
        }
        #endregion classes

        #region properties
        /// <summary>
        /// Splits one cell into alternative phrasings, and it includes its surrounding spaces, so
        /// 'a||b' is not split.
        /// </summary>
        private const string randomOptionSeperator = " || ";
        private const string csvExtension = ".csv";

        /// <summary>
        /// Holds the parsed files of the last load; do_LoadLocalization replaces it as a whole, and
        /// lookups read it only once currentState is Loaded.
        /// </summary>
        static IEnumerable<LocalizationFile> localization;

        public static UnityEvent onLocalizationLoaded { get; private set; } = new UnityEvent();
        public static bool isLocalizationLoaded { get; private set; } = false;
        public static Language currentLanguage { get; private set; } = Language.NL;
        public static LocalizationState currentState { get; private set; } = LocalizationState.NONE;

        /// <summary>
        /// The enum ordinal is used as the grid column: NONE is 0, NL 1 and EN_UK 2, matching the
        /// saved header row NONE;NL;EN_UK, so Dutch text is read from column 1.
        /// </summary>
        public static int Get_LanguageColumn(Language language)
        {
            return Convert.ToInt32(language);
        }

        #endregion properties

        #region get text methods
        public static string Editor_GetText(string localizationFileName, string key, string[] parameters)
        {
            return string.Empty;
        }

        public static string Get_Text(string key, string[] parameters = null)
        {
            // Returns an empty string while loading, before any load, and after a failed load, so
            // callers must handle an empty result.
            if (currentState != LocalizationState.Loaded)
            {
                return string.Empty;
            }
            return get_Text(null, key, parameters, localization);
        }

        public static string Get_Text(string localizationFileName, string key, string[] parameters = null)
        {
            if (currentState != LocalizationState.Loaded)
            {
                return string.Empty;
            }
            return get_Text(localizationFileName, key, parameters, localization);
        }

        /// <summary>
        /// Searches the files in the set's enumeration order, and the first file that holds the key
        /// wins. A non-empty localizationFileName limits the search to the file with that exact
        /// name. A miss logs an error and returns an empty string.
        /// </summary>
        static string get_Text(string localizationFileName, string key, string[] parameters, IEnumerable<LocalizationFile> localization)
        {
            int columnIndex = Get_LanguageColumn(currentLanguage);
            foreach (var file in localization)
            {
                if (!string.IsNullOrEmpty(localizationFileName) && file.FileName != localizationFileName)
                {
                    continue;
                }
                if (file.Get_Text(columnIndex, key, out var text))
                {
                    text = do_ChooseRandomOption(text);
                    text = do_InsertParameters(columnIndex, text, parameters);
                    return text;
                }
            }
            Debug.LogError($"Localization key \"{key}\" not found in file \"{localizationFileName}\"");
            return string.Empty;
        }

        /// <summary>
        /// For example, 'Hi || Hello' returns 'Hi' or 'Hello' with equal chance, while text without
        /// the separator is returned unchanged.
        /// </summary>
        static string do_ChooseRandomOption(string text)
        {
            if (!text.Contains(randomOptionSeperator))
            {
                return text;
            }
            var options = text.Split(randomOptionSeperator);
            if (options == null || options.Length <= 1)
            {
                return text;
            }
            List<string> validOptions = new List<string>();
            for (int i = 0; i < options.Length; i++)
            {
                if (string.IsNullOrEmpty(options[i]))
                {
                    continue;
                }
                validOptions.Add(options[i].Trim());
            }
            // With fewer than two non-empty pieces, as in 'Hi || ', the original text is returned
            // with its separator still in it, not 'Hi'.
            if (validOptions.Count <= 1)
            {
                return text;
            }
            // The integer overload of Range excludes its upper bound, so index runs from 0 to
            // Count - 1.
            int index = UnityEngine.Random.Range(0, validOptions.Count);
            return validOptions[index];
        }

        static string do_InsertParameters(int columnIndex, string text, string[] parameters)
        {
            // With no parameters the text is returned as is, so braces in it are never passed to
            // string.Format.
            if (parameters.Get_IsEmptyCollection())
            {
                return text;
            }
            var finalParameters = new string[parameters.Length];
            for (int p = 0; p < parameters.Length; p++)
            {
                // A parameter that starts with '[' is looked up as a key across all files, without
                // parameters of its own. For example, '[score]' is replaced by the
                // current-language text stored under '[score]', while '42' is passed through
                // unchanged.
                if (parameters[p] == null || parameters[p].Length == 0 || parameters[p][0] != '[')
                {
                    finalParameters[p] = parameters[p];
                    continue;
                }
                finalParameters[p] = get_Text(null, parameters[p], null, localization);
            }

            // Placeholders {0}, {1} and so on take finalParameters by position.
            return string.Format(text, finalParameters);
        }

        #endregion get text methods

        #region localization loading methods

        public static IEnumerable<LocalizationFile> Editor_Load()
        {
            return new LocalizationFile[0];
        }

        public static async Awaitable<bool> Do_LoadLocalization(bool logErrors = true)
        {
            // Only one load attempt runs per session, because a finished attempt leaves the state
            // at Loaded or Error and further calls return false without loading.
            if (currentState == LocalizationState.Loaded || currentState == LocalizationState.Error)
            {
                return false;
            }
            currentState = LocalizationState.Loading;

            LocalizationIndex onlineIndex = await LocalizationIndex.Get_Index_Online();
            LocalizationIndex savedIndex = LocalizationIndex.Get_Index_Saved();
            LocalizationIndex staticIndex = await LocalizationIndex.Get_Index_StreamingAssets();
            // The source with the highest Version wins, and ties fall to the later check. For
            // example, versions online 3, saved 3 and static 2 load the saved files, while online
            // 3, saved 2 and static 3 load streaming assets.
            if (onlineIndex.Version > savedIndex.Version)
            {
                if (onlineIndex.Version > staticIndex.Version)
                {
                    await do_LoadLocalization_Online(onlineIndex);
                }
                else
                {
                    await do_LoadLocalization_StreamingAssets(staticIndex);
                }
            }
            else
            {
                if (savedIndex.Version > staticIndex.Version)
                {
                    await do_LoadLocalization_Saved(savedIndex);
                }
                else
                {
                    await do_LoadLocalization_StreamingAssets(staticIndex);
                }
            }

            Debug.Log("LocalizationManager: " + currentState);
            return currentState == LocalizationState.Loaded;
        }

        /// <summary>
        /// Returns false with a null grid for blank content. Otherwise rows are split on '\n' and
        /// cells on ';', and the first row is skipped unless includeFirstRow is set. Rows with
        /// fewer than two cells are dropped.
        /// </summary>
        public static bool Do_ReadLocalization(string content, bool includeFirstRow, out string[,] localization)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                localization = null;
                return false;
            }

            int cols = Enum.GetNames(typeof(Language)).Length;
            List<string[]> listedNames = new List<string[]>();
            string[] splitNames = content.Split('\n');
            string[] splitName;
            int rows;
            int actualCols;
            for (int r = 0; r < splitNames.Length; r++)
            {
                if (r == 0 && !includeFirstRow)
                {
                    continue;
                }
                splitName = splitNames[r].Split(';');
                // Each row is cut or padded to as many columns as Language has names. For example,
                // 'a;b' becomes a, b and null, and a fourth cell is discarded.
                actualCols = Mathf.Min(cols, splitName.Length);
                if (actualCols > 1)
                {
                    rows = listedNames.Count;
                    listedNames.Add(new string[cols]);
                    for (int c = 0; c < actualCols; c++)
                    {
                        // '\r' becomes a space rather than being removed, so a CRLF line leaves a
                        // trailing space in the row's last cell.
                        listedNames[rows][c] = splitName[c].Replace('\r', ' ');
                    }
                }
            }

            // The grid is indexed [column, row], the reverse of the row list it is built from.
            localization = new string[cols, listedNames.Count];
            for (int r = 0; r < listedNames.Count; r++)
            {
                for (int c = 0; c < listedNames[r].Length; c++)
                {
                    localization[c, r] = listedNames[r][c];
                }
            }
            return true;
        }

        static async Awaitable do_LoadLocalization_Online(LocalizationIndex index)
        {
            Debug.Log("Loading localization from online data");
            await do_LoadLocalization(index, loader => loader.Do_LoadOnline());

            // After a successful online load, the index and every file are saved so that a later
            // session can pick the saved source. Each file gets the enum names as a header row,
            // which reading with includeFirstRow false skips again.
            if (currentState == LocalizationState.Loaded)
            {
                var indexContent = JsonUtility.ToJson(index, true);
                MiriNor.SaveManager.Do_Save("LocalizationIndex.txt", indexContent, string.Empty);
                foreach (var file in localization)
                {
                    var content = LocalizationFile.Get_RawText(file.Localization);
                    MiriNor.SaveManager.Do_Save(file.FileName, string.Join(";", Enum.GetNames(typeof(Language))) + "\n" + content, csvExtension);
                }
            }
        }

        static async Awaitable do_LoadLocalization_Saved(LocalizationIndex index)
        {
            Debug.Log("Loading localization from saved data");
            await do_LoadLocalization(index, loader => loader.Do_LoadSaved());
        }

        static async Awaitable do_LoadLocalization_StreamingAssets(LocalizationIndex index)
        {
            Debug.Log("Loading localization from streaming assets");
            await do_LoadLocalization(index, loader => loader.Do_LoadStreamingAssets());
        }

        static async Awaitable do_LoadLocalization(LocalizationIndex index, Action<LocalizationLoader> startLoader)
        {
            // All loaders are started before any is awaited, so the files are fetched side by
            // side.
            HashSet<LocalizationLoader> loaders = new HashSet<LocalizationLoader>();
            LocalizationLoader loader;
            foreach (var fileName in index.Get_FileNames())
            {
                loader = new LocalizationLoader(fileName);
                loaders.Add(loader);
                startLoader(loader);
            }
            bool done = false;
            // Yields one frame at a time until every loader reports isDone; a loader that never
            // sets it keeps this loop waiting.
            while (!done)
            {
                done = true;
                foreach (var l in loaders)
                {
                    if (!l.isDone)
                    {
                        done = false;
                        break;
                    }
                }
                if (!done)
                {
                    await Awaitable.NextFrameAsync();
                }
            }

            var read = new HashSet<LocalizationFile>();
            foreach (var l in loaders)
            {
                // Files with blank or unreadable content are left out silently, and the rest still
                // load.
                if (string.IsNullOrWhiteSpace(l.fileContent) || !Do_ReadLocalization(l.fileContent, false, out var col))
                {
                    continue;
                }
                read.Add(new LocalizationFile(l.fileName, col));
            }
            localization = read;
            // The state is Error only when no file was read. isLocalizationLoaded and the event
            // fire in both cases, so listeners must check currentState to tell success from
            // failure.
            currentState = read.Count() == 0 ? LocalizationState.Error : LocalizationState.Loaded;
            isLocalizationLoaded = true;
            onLocalizationLoaded?.Invoke();
        }


        #endregion localization loading methods
    }
}

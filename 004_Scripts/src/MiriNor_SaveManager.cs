/*
 * Saves, loads and deletes files in Application.persistentDataPath, either as raw text or as
 * objects turned into JSON with Unity's JsonUtility. The public Do_ and Get_ methods forward to
 * private lower-case helpers, which build the path, check the name and report the outcome as a
 * bool or a SaveState. The typed calls, the existence checks and deletion all use the default
 * extension; only the raw-text overloads accept another one.
 */
using System;
using System.IO;
using UnityEngine;

namespace MiriNor
{
    public static class SaveManager
    {
        public enum SaveState
        {
            NotFound,
            Error,
            Loaded
        }

        public const string defaultFileExtenstion = ".MH";

        public static bool Get_HasSaveFile(string fileName)
        {
            return get_DoesFileExist(fileName);
        }

        public static DateTime Get_LastSaveDate(string fileName)
        {
            // Returns the default DateTime when the file is missing; otherwise returns the write
            // time as local time, as reported by File.GetLastWriteTime.
            return get_DoesFileExist(fileName) ? File.GetLastWriteTime(get_FilePath(fileName)) : default;
        }

        public static SaveState Do_MakeSureIsLoaded<T>(string fileName, ref T reference)
        {
            // A reference that is already assigned counts as loaded and the disk is not read, so
            // the file is loaded only on the first call or after the reference is set back to
            // null.
            if (reference != null) return SaveState.Loaded;

            return Do_Load<T>(fileName, ref reference);
        }

        public static SaveState Do_Load<T>(string fileName, ref T reference)
        {
            return do_Load(fileName, out reference);
        }

        public static SaveState Do_Load(string fileName, out string content, string fileExtension = defaultFileExtenstion)
        {
            return do_Load(fileName, out content, fileExtension);
        }

        public static bool Do_Save<T>(string fileName, T data)
        {
            return do_Save<T>(fileName, data);
        }

        public static bool Do_Save(string fileName, string content, string fileExtension = defaultFileExtenstion)
        {
            return do_Save(fileName, content, fileExtension);
        }

        public static bool Do_DeleteFile(string fileName)
        {
            // A file that is already absent counts as a successful delete.
            if (!get_DoesFileExist(fileName)) return true;

            return do_Delete(fileName);
        }

        public static bool Do_CreateNewSaveGame<T>(string fileName, ref T reference)
        {
            // Replaces whatever the reference held with a fresh instance from T's parameterless
            // constructor and writes it out at once, overwriting any existing save with that name.
            reference = Activator.CreateInstance<T>();
            return Do_Save<T>(fileName, reference);
        }

        #region Private

        private static string get_FilePath(string fileName, string fileExtension = defaultFileExtenstion)
        {
            // For fileName "slot1" with the default extension, this gives the persistent data
            // folder followed by "/slot1.MH".
            return Application.persistentDataPath + "/" + fileName + fileExtension;
        }

        private static bool get_DoesFileExist(string fileName)
        {
            return File.Exists(get_FilePath(fileName));
        }

        /// <summary>
        /// Loads the file. Puts it in "file".
        /// </summary>
        private static SaveState do_Load<T>(string fileName, out T file)
        {
            // A null, empty or whitespace name is reported as Error rather than NotFound, and the
            // out value is the default of T.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                file = default;
                return SaveState.Error;
            }

            string path = get_FilePath(fileName);
            if (!File.Exists(path))
            {
                file = default;
                return SaveState.NotFound;
            }

            StreamReader sr = new StreamReader(path);
            try
            {
                // Any exception from reading or JSON parsing is caught below and reported as Error
                // with a default value, after the reader is closed.
                file = JsonUtility.FromJson<T>(sr.ReadToEnd());
                sr.Close();
                return SaveState.Loaded;
            }
            catch (Exception)
            {
                sr.Close();
                file = default;
                return SaveState.Error;
            }
        }

        /// <summary>
        /// Loads the file. Puts it in "file".
        /// </summary>
        private static SaveState do_Load(string fileName, out string content, string fileExtension = defaultFileExtenstion)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                content = string.Empty;
                return SaveState.Error;
            }

            string path = get_FilePath(fileName, fileExtension);
            if (!File.Exists(path))
            {
                content = string.Empty;
                // Unlike the typed load, a missing file here is reported as Error, not NotFound.
                return SaveState.Error;
            }

            StreamReader sr = new StreamReader(path);

            try
            {
                content = sr.ReadToEnd();
                sr.Close();
                return SaveState.Loaded;
            }
            catch (Exception)
            {
                sr.Close();
                content = string.Empty;
                return SaveState.Error;
            }
        }

        private static bool do_Save<T>(string fileName, T file)
        {
            if (string.IsNullOrWhiteSpace(fileName)) return false;

            // The false argument makes the writer overwrite an existing file instead of appending
            // to it; WriteLine adds a line terminator after the JSON.
            StreamWriter writer = new StreamWriter(get_FilePath(fileName), false);
            writer.WriteLine(JsonUtility.ToJson(file));
            writer.Close();

            return true;
        }

        private static bool do_Save(string fileName, string content, string fileExtension = defaultFileExtenstion)
        {
            if (string.IsNullOrWhiteSpace(fileName)) return false;

            StreamWriter writer = new StreamWriter(get_FilePath(fileName, fileExtension), false);
            writer.WriteLine(content);
            writer.Close();

            return true;
        }

        private static bool do_Delete(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName)) return false;

            string path = get_FilePath(fileName);
            if (!File.Exists(path)) return false;

            File.Delete(path);
            return true;
        }

        #endregion Private
    }
}

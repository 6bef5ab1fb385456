/*
 * Holds a reference to localized text as a file name, a key and optional parameters, and turns it
 * into text only when Get_String is called, through LocalizationManager.Get_Text. An empty or null
 * key counts as null and gives an empty string. When skipLoc is set, the key itself is returned as
 * literal text.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    [System.Serializable]
    public class LocString
    {
        public bool skipLoc;

        public string localizationFileName;
        public string key;
        public string[] parameters;

        /// <summary>
        /// Puts the literal text in key and sets skipLoc, so Get_String returns the text unchanged
        /// and never looks it up.
        /// </summary>
        public static LocString SKIP(string text)
        {
            return new LocString() { skipLoc = true, key = text };
        }

        /// <summary>
        /// Builds a new empty instance on every read, so callers never share one mutable object.
        /// </summary>
        public static LocString Null => new LocString();

        public LocString(string localizationFileName, string key, params string[] parameters)
        {
            this.localizationFileName = localizationFileName;
            this.key = key;
            this.parameters = parameters;
        }

        public LocString(string localizationFileName, string key)
        {
            this.localizationFileName = localizationFileName;
            this.key = key;
            parameters = null;    
        }
        
        public LocString()
        {
            key = string.Empty;
            parameters = null;
        }

        /// <summary>
        /// The null check runs before the skipLoc check, so SKIP("") still yields an empty string.
        /// </summary>
        public string Get_String()
        {
            if (Get_IsNull())
            {
                return string.Empty;
            }

            if (skipLoc)
            {
                return key;
            }
            return LocalizationManager.Get_Text(localizationFileName, key, parameters);
        }

        public bool Get_IsNull()
        {
            return string.IsNullOrEmpty(key);
        }
    }
}

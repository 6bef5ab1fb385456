/*
 * One key/value pair in a save, with the value always kept as a string. The constructors turn
 * ints, floats, IDs, bools and collections into that string. Collections are joined with "&&". The
 * key constants give callers shared names for common fields. Do_UpdateValue with another
 * SaveFileValue copies its value only when the keys match, which lets SaveFileData stop at the
 * first match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL
{
    [Serializable]
    public class SaveFileValue : IKeyCompare
    {
        private enum SaveType
        {
            NONE,
            String,
            Int,
            Float,
            IntCollection,
        }
        #region Constants

        public const string idKey = "id";
        public const string xKey = "x";
        public const string yKey = "y";
        public const string rotationKey = "r";
        public const string colorKey = "color";
        public const string nameKey = "name";
        public const string genderKey = "gender";
        public const string productivityKey = "productivity";
        public const string typeKey = "type";
        public const string variantKey = "variant";
        public const string priceKey = "price";
        public const string salaryKey = "salary";
        public const string availableSinceKey = "available_since";
        public const string availableForKey = "available_for";
        public const string joinedSinceKey = "joined_since";
        public const string dayKey = "day";
        public const string statusKey = "status";
        public const string valueKey = "value";
        public const string titleKey = "title";
        public const string descriptionKey = "description";
        public const string infoKey = "info";
        private const string collectionSeperator = "&&";

        #endregion
        #region Variables

        [SerializeField] private string key = "";
        [SerializeField] private string value = "";

        #endregion

        #region Constructor

        public SaveFileValue(string key, string value)
        {
            this.key = key;
            this.value = value;
        }

        public SaveFileValue(string key, int value)
        {
            this.key = key;
            this.value = value.ToString();
        }

        /// <summary>
        /// Stores the ID's integer value as decimal text.
        /// </summary>
        public SaveFileValue(string key, ID value)
        {
            this.key = key;
            this.value = value.Get_IntValue().ToString();
        }

        /// <summary>
        /// Uses float.ToString() with no format or culture argument, so the current culture decides
        /// the decimal separator.
        /// </summary>
        public SaveFileValue(string key, float value)
        {
            this.key = key;
            this.value = value.ToString();
        }

        /// <summary>
        /// Joins the elements with "&amp;&amp;". For example, {1, 2, 3} becomes
        /// "1&amp;&amp;2&amp;&amp;3" and {7} becomes "7". Null or empty input leaves the value as
        /// an empty string.
        /// </summary>
        public SaveFileValue(string key, IEnumerable<int> value)
        {
            this.key = key;
            this.value = string.Empty;

            if (value == null || value.Count() == 0)
            {
                return;
            }

            string stringValue = value.First().ToString();
            for (int i = 1; i < value.Count(); i++)
            {
                stringValue += collectionSeperator;
                stringValue += value.ElementAt(i).ToString();
            }

            this.value = stringValue;
        }
        
        /// <summary>
        /// Works like the int overload. A null element adds nothing between separators, so {"a",
        /// null, "b"} becomes "a&amp;&amp;&amp;&amp;b".
        /// </summary>
        public SaveFileValue(string key, IEnumerable<string> value)
        {
            this.key = key;
            this.value = string.Empty;

            if (value == null || value.Count() == 0)
            {
                return;
            }

            string stringValue = value.First();
            for (int i = 1; i < value.Count(); i++)
            {
                stringValue += collectionSeperator;
                stringValue += value.ElementAt(i);
            }

            this.value = stringValue;
        }

        /// <summary>
        /// The text form of the bool comes from SavableBool.Get_String.
        /// </summary>
        public SaveFileValue(string key, bool value)
        {
            this.key = key;
            this.value = SavableBool.Get_String(value);
        }

        #endregion

        #region Functions

        public bool Get_IsKeyMatch(string key)
        {
            return this.key == key;
        }

        public bool Get_IsKeyMatch(SaveFileValue value)
        {
            return value.key == key;
        }

        public string Get_Value()
        {
            return value;
        }

        /// <summary>
        /// Sets the value without any key check, unlike the overload below.
        /// </summary>
        public void Do_UpdateValue(string value)
        {
            this.value = value;
        }

        /// <summary>
        /// Returns false and leaves the value alone when the keys differ.
        /// SaveFileData.Do_ModifyValue relies on this to find the matching entry.
        /// </summary>
        public bool Do_UpdateValue(SaveFileValue saveValue)
        {
            if (!Get_IsKeyMatch(saveValue))
            {
                return false;
            }
            value = saveValue.value;
            return true;
        }

        #endregion
    }
}

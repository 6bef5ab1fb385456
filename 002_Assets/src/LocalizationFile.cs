/*
 * Wraps a two-dimensional table of localization strings. Index 0 of the first dimension holds the
 * keys, and higher indices hold the translated text for each key. Get_Text scans the key row and
 * reads the text at the matching position. The static Get_RawText overloads turn a table, or a
 * list of rows, into semicolon-separated lines.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL
{
    public class LocalizationFile
    {
        #region Variables

        private string fileName;
        private string[,] localization;
        
        #endregion

        #region Properties

        public string FileName => fileName;
        public string[,] Localization => localization;

        #endregion

        #region Constructor

        public LocalizationFile()
        {
            localization = new string[0,0];
        }
        
        public LocalizationFile(string fileName, string[,] localization)
        {
            this.fileName = fileName;
            this.localization = localization;
        }

        #endregion

        #region Functions: Get

        /// <summary>
        /// Scans localization[0, i] for the key and returns the cell at [columnIndex, i]. For
        /// example, a [3,2] table with keys "a" and "b" gives localization[2,1] for Get_Text(2,
        /// "b", ...). With columnIndex 3 it logs an error and returns false. A missing key returns
        /// false with null text.
        /// </summary>
        public bool Get_Text(int columnIndex, string key, out string text)
        {
            int rows = localization.GetLength(0);
            int columns = localization.GetLength(1);

            if (columnIndex >= rows) {
                Debug.LogError($"Column index is too high: {columnIndex} >= {rows}");
                text = null;
                return false;
            }

            for (int i = 0; i < columns; i++) {
                if (localization[0, i] != key) {
                    continue;
                }

                text = localization[columnIndex, i];
                return true;
            }

            text = null;

            return false;
        }

        #endregion

        #region Functions: static

        /// <summary>
        /// Writes each index of the second dimension as one line and joins the first-dimension
        /// cells with ';'. For a [2,2] table this gives "k0;t0\nk1;t1". A null array gives an empty
        /// string.
        /// </summary>
        public static string Get_RawText(string[,] array)
        {
            if(array == null) {
                return string.Empty;
            }
            int numRows = array.GetLength(1);
            int numCols = array.GetLength(0);

            string raw = "";

            for (int i = 0; i < numRows; i++) {
                for(int j =0; j < numCols; j++) {
                    raw += array[j, i];
                    if(j < numCols - 1) {
                        raw += @";";
                    }
                }
                if (i < numRows - 1) {
                    raw += "\n";
                }
            }
            return raw;
        }

        /// <summary>
        /// The column count comes from the first row. Shorter rows are padded with empty fields,
        /// and cells past that count are dropped. For example, rows {"a","b"} and {"c"} give
        /// "a;b\nc;".
        /// </summary>
        public static string Get_RawText(List<string[]> rows)
        {
            if (FrankUtility.Get_IsEmptyCollection(rows))
            {
                return string.Empty;
            }
            int numRows = rows.Count;
            int numCols = rows.First().Length;

            string raw = "";

            for (int i = 0; i < numRows; i++) {
                for(int j =0; j < numCols; j++) {
                    if (j < rows[i].Length)
                    {
                        raw += rows[i][j];
                    }
                    if(j < numCols - 1) {
                        raw += @";";
                    }
                }
                if (i < numRows - 1) {
                    raw += "\n";
                }
            }
            return raw;
        }
        #endregion
    }
}

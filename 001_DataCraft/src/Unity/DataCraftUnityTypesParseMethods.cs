/*
 * Parses Unity vector strings such as "(1.5, 2, 3)" into Vector2, Vector3 or Vector4 values, using
 * the invariant culture so "." is always the decimal separator.
 */
using System.Linq;
using UnityEngine;

namespace Telrevia.DataCraft.Unity
{
    public static partial class DataCraftUnityTypesParseMethods
    {
        public static Vector4 ParseVector4(string value)
        {
            // The steps strip the outer parentheses, remove spaces and split on commas, so "(1.5,
            // 2, 3)" becomes [1.5, 2, 3]. float.Parse throws on any empty or non-numeric part, so
            // "()" fails here rather than returning zero.
            float[] parts = value
                .TrimStart('(')
                .TrimEnd(')')
                .Replace(" ", "")
                .Split(',')
                .Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture))
                .ToArray();

            // A well-formed string with the wrong number of components yields a zero vector
            // instead of an exception.
            if (parts.Length != 4)
            {
                return Vector4.zero;
            }

            return new Vector4(parts[0], parts[1], parts[2], parts[3]);
        }

        public static Vector3 ParseVector3(string value)
        {
            float[] parts = value
                .TrimStart('(')
                .TrimEnd(')')
                .Replace(" ", "")
                .Split(',')
                .Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture))
                .ToArray();

            if (parts.Length != 3)
            {
                return Vector3.zero;
            }

            return new Vector3(parts[0], parts[1], parts[2]);
        }

        public static Vector2 ParseVector2(string value)
        {
            float[] parts = value
                .TrimStart('(')
                .TrimEnd(')')
                .Replace(" ", "")
                .Split(',')
                .Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture))
                .ToArray();

            if (parts.Length != 2)
            {
                // Vector3.zero converts implicitly to a zero Vector2.
                return Vector3.zero;
            }

            return new Vector2(parts[0], parts[1]);
        }
    }
}

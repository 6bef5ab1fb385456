/*
 * Contract for objects that answer whether a given string key matches them.
 */
using UnityEngine;

namespace SELTAVEL
{
    public interface IKeyCompare
    {
        // Key
        public bool Get_IsKeyMatch(string key);
    }
}

/*
 * Finds, by a linear scan, the first item whose prefab key equals the given key. On a miss it logs
 * the key as an error, returns false and outputs default.
 */
using System.Collections.Generic;
using UnityEngine;
using MiriNor;
using System;
using Object = UnityEngine.Object;

namespace SELTAVEL
{
    public static class AddressableUtility
    {
        public static bool Get_Prefab<T>(string key, IEnumerable<T> prefabs, out T prefab) where T : IAddressable
        {
            foreach (T prefabI in prefabs)
            {
                if (prefabI.Get_PrefabKey() != key) continue;

                prefab = prefabI;
                return true;
            }

            Debug.LogError(key);
            prefab = default;
            return false;
        }
    }
}

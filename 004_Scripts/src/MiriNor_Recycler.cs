using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MiriNor
{
    /// <summary>
    /// Class that is responsible for spawning and de-spawning objects using an object pool.
    /// </summary>
    public static class Recycler
    {
        /// <summary>
        /// A struct that holds the information related of a specific object type.
        /// </summary>
        private struct RecyclerData
        {
            /// <summary>
            /// useType decides which field matching reads, so a type entry never matches a key
            /// lookup and a key entry never matches a type lookup, even when both exist.
            /// </summary>
            private bool useType;
            private Type type;
            private string key;
            private int maxPoolSize;
            private Queue<GameObject> queue;

            public RecyclerData(Type type, int maxPoolSize)
            {
                this.useType = true;

                this.type = type;
                this.key = string.Empty;
                this.maxPoolSize = maxPoolSize;
                this.queue = new Queue<GameObject>();
            }

            public RecyclerData(string key, int maxPoolSize)
            {
                this.useType = false;

                this.type = null;
                this.key = key;
                this.maxPoolSize = maxPoolSize;
                this.queue = new Queue<GameObject>();
            }

            /// <summary>
            /// Updates the maximum size of the pool.
            /// </summary>
            public void UpdatePoolSize(int size) { maxPoolSize = size; }

            /// <summary>
            /// Determines if the recycler data matches the given type.
            /// </summary>
            public bool IsMatch(Type type)
            {
                return useType && this.type == type;
            }

            /// <summary>
            /// Determines if the recycler data matches the given key.
            /// </summary>
            public bool IsMatch(string key)
            {
                return !useType && this.key == key;
            }

            /// <summary>
            /// Stores the object in the pool for it to be used later.
            /// </summary>
            public void Store(GameObject go)
            {
                // A maxPoolSize of 0 means no limit. Otherwise, once the queue is full the object
                // is destroyed instead of kept. For example, with a limit of 20 and 20 queued, the
                // 21st stored object is destroyed.
                if (maxPoolSize == 0 || queue.Count < maxPoolSize)
                {
                    go.SetActive(false);
                    // The object is detached so that destroying its old parent does not also
                    // destroy the pooled object.
                    go.transform.SetParent(null);
                    queue.Enqueue(go);
                }
                else
                {
                    GameObject.Destroy(go);
                }
            }

            /// <summary>
            /// A pooled object comes back active under the given parent. A new instance is made
            /// only when the queue is empty. The result is null only when the queue is empty and
            /// there is no prefab.
            /// </summary>
            public GameObject Retrieve(GameObject prefab, Transform parent)
            {
                // Reuse an object from the pool if one is available
                if(queue.Count > 0)
                {
                    GameObject go = queue.Dequeue();
                    go.transform.SetParent(parent);
                    // SetParent keeps world scale by default, which changes localScale, so it is
                    // reset to one after reparenting.
                    go.transform.localScale = Vector3.one;
                    go.SetActive(true);

                    return go;
                }

                // Only create new object if there is a prefab associated.
                if (prefab != null)
                {
                    return GameObject.Instantiate(prefab, parent);
                }

                return null;
            }
        }

        /// <summary>
        /// This limit applies only when a pool is created implicitly. Later calls never change the
        /// limit of an existing pool.
        /// </summary>
        private const int defaultMaxPoolSize = 20;
        /// <summary>
        /// Entries are structs, so changing a value field such as maxPoolSize needs a copy, change
        /// and write-back. Store and Retrieve on an indexer copy still take effect because the
        /// queue is a shared reference.
        /// </summary>
        private static List<RecyclerData> recyclerData;

        static Recycler()
        {
            recyclerData = new List<RecyclerData>();
            // The static constructor runs once, so the handler is subscribed once. Every scene
            // load, additive or not, drops all pools.
            SceneManager.sceneLoaded += SceneLoaded;
        }

        private static void SceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Pooled objects are only forgotten here, not destroyed.
            recyclerData.Clear();
        }

        /// <summary>
        /// Creates a recycler data with a maximum pool size.
        /// If the pool size argument is 0, the recyler data will generate unlimited pool.
        /// </summary>
        public static void CreateRecyclerData(Type type, int maxPoolSize)
        {
            // The entry is a struct copy, so the new size must be written back to take effect.
            int index = GetRecyclerData(type, maxPoolSize);
            RecyclerData data = recyclerData[index];
            data.UpdatePoolSize(maxPoolSize);
            recyclerData[index] = data;
        }

        /// <summary>
        /// Creates a recycler data with a maximum pool size.
        /// If the pool size argument is 0, the recyler data will generate unlimited pool.
        /// </summary>
        public static void CreateRecyclerData(string key, int maxPoolSize)
        {
            int index = GetRecyclerData(key, maxPoolSize);
            RecyclerData data = recyclerData[index];
            data.UpdatePoolSize(maxPoolSize);
            recyclerData[index] = data;
        }

        /// <summary>
        /// Gets the index of the recycler data that matches the given type.
        /// </summary>
        private static int GetRecyclerData(Type type, int maxPoolSize)
        {
            // Find if recycler data exists, then return it's lower index.
            for(int i = 0; i < recyclerData.Count; i++)
            {
                if (recyclerData[i].IsMatch(type))
                    return i;
            }

            // If doesn't exists, create new recycler data and return it's lower index.
            recyclerData.Add(new RecyclerData(type, maxPoolSize));
            // maxPoolSize is used only for a newly added entry. An existing entry keeps its own
            // limit.
            return recyclerData.Count - 1;
        }

        /// <summary>
        /// Gets the index of the recycler data that matches the given key.
        /// </summary>
        private static int GetRecyclerData(string key, int maxPoolSize)
        {
            // Find if recycler data exists, then return it's lower index.
            for (int i = 0; i < recyclerData.Count; i++)
            {
                if (recyclerData[i].IsMatch(key))
                    return i;
            }

            // If doesn't exists, create new recycler data and return it's lower index.
            recyclerData.Add(new RecyclerData(key, maxPoolSize));
            return recyclerData.Count - 1;
        }

        /// <summary>
        /// Stores the object in the pool for it to be used later.
        /// </summary>
        public static void Store<T>(T o) where T: MonoBehaviour
        {
            // The pool is chosen by the static type argument. An instance stored through a
            // base-typed reference goes into the base type's pool.
            Private_Store<T>(GetRecyclerData(typeof(T), defaultMaxPoolSize), o);
        }

        /// <summary>
        /// Stores the object in the pool for it to be used later.
        /// </summary>
        public static void Store<T>(string key, T o) where T : MonoBehaviour
        {
            Private_Store<T>(GetRecyclerData(key, defaultMaxPoolSize), o);
        }

        /// <summary>
        /// Stores the game object in the pool for it to be used later.
        /// </summary>
        public static void Store(string key, GameObject go)
        {
            Private_Store(GetRecyclerData(key, defaultMaxPoolSize), go);
        }

        /// <summary>
        /// Stores the object in the pool for it to be used later.
        /// </summary>
        private static void Private_Store<T>(int dataIndex, T o) where T : MonoBehaviour
        {
            // T is constrained to MonoBehaviour, so this uses Unity's equality and also skips
            // objects that were already destroyed.
            if(o == null)
            {
                return;
            }

            IRecyclable recyclable = o as IRecyclable;
            if(recyclable != null)
            {
                // Recycle runs before the object is deactivated and detached in Store.
                recyclable.Recycle();
            }

            // The whole GameObject is pooled, together with all of its other components.
            recyclerData[dataIndex].Store(o.gameObject);
        }

        /// <summary>
        /// Stores the game object in the pool for it to be used later.
        /// </summary>
        private static void Private_Store(int dataIndex, GameObject go)
        {
            if (go == null)
            {
                return;
            }

            recyclerData[dataIndex].Store(go);
        }

        /// <summary>
        /// Stores all objects from a list and clear the list.
        /// </summary>
        public static void Store<T>(ref List<T> list) where T : MonoBehaviour
        {
            Private_Store<T>(GetRecyclerData(typeof(T), defaultMaxPoolSize), ref list);
        }

        /// <summary>
        /// Stores all objects from a list and clear the list.
        /// </summary>
        public static void Store<T>(string key, ref List<T> list) where T : MonoBehaviour
        {
            Private_Store<T>(GetRecyclerData(key, defaultMaxPoolSize), ref list);
        }

        /// <summary>
        /// Stores all objects from a list and clear the list.
        /// </summary>
        private static void Private_Store<T>(int dataIndex, ref List<T> list) where T : MonoBehaviour
        {
            if(list == null)
            {
                return;
            }

            for(int i = 0; i < list.Count; i++)
            {
                Private_Store<T>(dataIndex, list[i]);
            }
            // The list is cleared after storing so the caller holds no references to pooled
            // objects. Null entries are dropped too.
            list.Clear();
        }

        /// <summary>
        /// Stores all objects from an array and reassign to a new empty array.
        /// </summary>
        public static void Store<T>(ref T[] array) where T : MonoBehaviour
        {
            Private_Store<T>(GetRecyclerData(typeof(T), defaultMaxPoolSize), ref array);
        }

        /// <summary>
        /// Stores all objects from a array and reassign to a new empty array.
        /// </summary>
        public static void Store<T>(string key, ref T[] array) where T : MonoBehaviour
        {
            Private_Store<T>(GetRecyclerData(key, defaultMaxPoolSize), ref array);
        }

        /// <summary>
        /// Stores all objects from an array and reassign to a new empty array.
        /// </summary>
        private static void Private_Store<T>(int dataIndex, ref T[] array) where T : MonoBehaviour
        {
            if (array == null)
            {
                return;
            }

            for (int i = 0; i < array.Length; i++)
            {
                Private_Store<T>(dataIndex, array[i]);
            }
            // The caller's variable gets a new zero-length array. Other references to the old
            // array still see the now-pooled objects.
            array = new T[0];
        }

        /// <summary>
        /// Gets an object from the pool with a given components.
        /// </summary>
        /// <typeparam name="T">Component to get from the pool.</typeparam>
        /// <param name="prefab">The object that gets spawned in the pool if needed.</param>
        /// <param name="parent">The parent of the object in the scene.</param>
        /// <returns></returns>
        public static T Retrieve<T>(MonoBehaviour prefab, Transform parent = null) where T : MonoBehaviour
        {
            // prefab must not be null because .gameObject is read first. If the object taken from
            // the pool lacks a T, the result is null.
            return Private_Retrieve(GetRecyclerData(typeof(T), defaultMaxPoolSize), prefab.gameObject, parent).GetComponent<T>();
        }

        /// <summary>
        /// Gets an object from the pool with a given components.
        /// </summary>
        /// <typeparam name="T">Component to get from the pool.</typeparam>
        /// <param name="prefab">The object that gets spawned in the pool if needed.</param>
        /// <param name="parent">The parent of the object in the scene.</param>
        /// <returns></returns>
        public static T Retrieve<T>(T prefab, Transform parent = null) where T : MonoBehaviour
        {
            return Private_Retrieve(GetRecyclerData(typeof(T), defaultMaxPoolSize), prefab.gameObject, parent).GetComponent<T>();
        }

        /// <summary>
        /// Gets an object from the pool with a given components.
        /// </summary>
        /// <param name="prefab">The object that gets spawned in the pool if needed.</param>
        /// <param name="parent">The parent of the object in the scene.</param>
        /// <returns></returns>
        public static GameObject Retrieve(string key, GameObject prefab, Transform parent = null)
        {
            // On a GameObject, .gameObject returns the object itself. A null prefab throws here
            // instead of reaching the prefab check in Retrieve.
            return Private_Retrieve(GetRecyclerData(key, defaultMaxPoolSize), prefab.gameObject, parent);
        }

        /// <summary>
        /// Gets an object from the pool with a given components.
        /// </summary>
        /// <typeparam name="T">Component to get from the pool.</typeparam>
        /// <param name="prefab">The object that gets spawned in the pool if needed.</param>
        /// <param name="parent">The parent of the object in the scene.</param>
        /// <returns></returns>
        public static T Retrieve<T>(string key, T prefab, Transform parent = null) where T : MonoBehaviour
        {
            return Private_Retrieve(GetRecyclerData(key, defaultMaxPoolSize), prefab.gameObject, parent).GetComponent<T>();
        }

        /// <summary>
        /// Gets an object from the pool with a given components.
        /// </summary>
        /// <param name="prefab">The object that gets spawned in the pool if needed.</param>
        /// <param name="parent">The parent of the object in the scene.</param>
        /// <returns></returns>
        private static GameObject Private_Retrieve(int dataIndex, GameObject prefab, Transform parent)
        {
            return recyclerData[dataIndex].Retrieve(prefab, parent);
        }

        /// <summary>
        /// Retrieving multiple objects from pool and put in a list. If list is null, it instantiates a new one 
        /// and return with count objects in it.
        /// </summary>
        /// <typeparam name="T">The type of objects to instantiate</typeparam>
        /// <param name="count">The number of objects to have in the list</param>
        /// <param name="list">A list of objects, can be null</param>
        /// <param name="prefab">A prefab for instantiating</param>
        /// <param name="parent">The parent of the new objects</param>
        public static void MatchCount<T>(int count, ref List<T> list, T prefab, Transform parent = null) where T : MonoBehaviour
        {
            Private_MatchCount<T>(GetRecyclerData(typeof(T), defaultMaxPoolSize), count, ref list, prefab, parent);
        }

        /// <summary>
        /// Retrieving multiple objects from pool and put in a list. If list is null, it instantiates a new one 
        /// and return with count objects in it.
        /// </summary>
        /// <typeparam name="T">The type of objects to instantiate</typeparam>
        /// <param name="count">The number of objects to have in the list</param>
        /// <param name="list">A list of objects, can be null</param>
        /// <param name="prefab">A prefab for instantiating</param>
        /// <param name="parent">The parent of the new objects</param>
        public static void MatchCount<T>(int count, ref List<T> list, string key, T prefab, Transform parent = null) where T : MonoBehaviour
        {
            Private_MatchCount<T>(GetRecyclerData(key, defaultMaxPoolSize), count, ref list, prefab, parent);
        }

        /// <summary>
        /// Retrieving multiple objects from pool and put in a list. If list is null, it instantiates a new one 
        /// and return with count objects in it.
        /// </summary>
        /// <typeparam name="T">The type of objects to instantiate</typeparam>
        /// <param name="count">The number of objects to have in the list</param>
        /// <param name="list">A list of objects, can be null</param>
        /// <param name="prefab">A prefab for instantiating</param>
        /// <param name="parent">The parent of the new objects</param>
        private static void Private_MatchCount<T>(int dataIndex, int count, ref List<T> list, T prefab, Transform parent = null) where T : MonoBehaviour
        {
            if (list == null)
            {
                list = new List<T>();
            }

            // A negative count is treated as zero, which empties the list.
            count = Mathf.Max(count, 0);
            // Surplus objects are removed from the end and stored in the pool.
            while (list.Count > count)
            {
                Private_Store(dataIndex, list[list.Count - 1]);
                list.RemoveAt(list.Count - 1);
            }
            // Without a prefab the list can only shrink, even when the pool holds usable objects.
            if (prefab != null)
            {
                while (list.Count < count)
                {
                    // Each added item comes from the pool first and is instantiated only when the
                    // queue is empty.
                    list.Add(recyclerData[dataIndex].Retrieve(prefab.gameObject, parent).GetComponent<T>());
                }
            }
        }
    }
}

/*
 * Keeps one static list per subclass T of its components, adding each in OnEnable and removing it
 * in OnDisable and OnDestroy, so other code can count, index or pick them at random. Overriding
 * trackDisabledInstances keeps disabled ones listed; ignoreTrackInstance opts a single object out.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MiriNor
{
    /// <summary>
    /// Adds tracking instances of the current script to a generic
    /// List.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class TrackInstances<T> : MonoBehaviour where T : TrackInstances<T>
    {
        [Header("TrackInstances")]
        [SerializeField] private bool ignoreTrackInstance = false;
        
        /// <summary>
        /// A static field in a generic class, so each closed type T has its own separate list.
        /// </summary>
        protected static List<T> _instanceList = new List<T>();
        protected virtual bool trackDisabledInstances => false;

        public static int Get_InstanceCount() => _instanceList.Count;
        public static T Get_Instance(int index) => _instanceList[index];
        /// <summary>
        /// Random.Range with ints excludes the upper bound, so every index can come back; the list
        /// must not be empty.
        /// </summary>
        public static T Get_RandomInstance() => _instanceList[Random.Range(0, _instanceList.Count)];

        public void Do_SetIgnoreTrackInstances(bool ignoreInstance)
        {
            ignoreTrackInstance = ignoreInstance;
            if(ignoreInstance) _removeInstance(this as T);
            else _addInstance(this as T);
        }

        protected static void _addInstance(T instance)
        {
            // Flagged objects are never added, and Contains keeps each object listed at most once.
            if(((TrackInstances<T>)instance).ignoreTrackInstance) return;
            if (!_instanceList.Contains(instance))
                _instanceList.Add(instance);
        }

        protected static void _removeInstance(T instance)
        {
            _instanceList.Remove(instance);
        }

        protected virtual void OnEnable()
        {
            _addInstance(this as T);
        }

        protected virtual void OnDisable()
        {
            if (!trackDisabledInstances)
                _removeInstance(this as T);
        }

        protected virtual void OnDestroy()
        {
            _removeInstance(this as T);
        }
    }
}

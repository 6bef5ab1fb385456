using UnityEngine;
using UnityEngine.Serialization;
using NaughtyAttributes;

namespace SELTAVEL
{
    /// <summary>
    /// Awake destroys the whole GameObject of a duplicate, not just this component, so other
    /// components on it go too.
    /// </summary>
    public class SingletonMonoBehaviour<T> : MonoBehaviour where T : Component
    {
        private static T instance;
        private static readonly object Lock = new object();
        
        [BoxGroup("SingletonMonoBehaviour Configuration")]
        [FormerlySerializedAs("_persistAcrossScenes")]
        [SerializeField, InfoBox("When enabled, the singleton will persist across scene changes by using DontDestroyOnLoad")]
        protected bool persistAcrossScenes;
        
        [BoxGroup("SingletonMonoBehaviour Configuration")]
        [FormerlySerializedAs("_autoCreateInstance")]
        [SerializeField, InfoBox("When enabled, a singleton instance will be automatically created when Instance is accessed if one doesn't exist")]
        protected bool autoCreateInstance = true;
        
        /// <summary>
        /// Gets the singleton instance of type T.
        /// Creates a new instance if one doesn't exist (when autoCreateInstance = true).
        /// </summary>
        public static T Instance
        {
            get
            {
                // Lock-free fast path. Unity's bool conversion treats a destroyed object as
                // missing, so a stale reference falls through.
                if (instance)
                {
                    return instance;
                }

                // Rechecked under the lock so two first-time callers cannot both create an
                // instance.
                lock (Lock)
                {
                    if (instance)
                    {
                        return instance;
                    }
                    
                    instance = FindFirstObjectByType<T>();


                    if (instance == null)
                    {
                        // If no existing component is found to read autoCreateInstance from,
                        // auto-creation applies.
                        var instanceWithAutoCreate = FindFirstObjectByType<SingletonMonoBehaviour<T>>();
                        if (instanceWithAutoCreate == null || instanceWithAutoCreate.autoCreateInstance)
                        {
                            GameObject singletonObject = new GameObject(typeof(T).Name);
                            // AddComponent runs Awake immediately, which registers this same
                            // component as instance.
                            instance = singletonObject.AddComponent<T>();
                            Debug.Log($"[SingletonMonoBehaviour] Created singleton instance of {typeof(T).Name}");
                        }
                        else
                        {
                            Debug.LogWarning($"[SingletonMonoBehaviour] An instance of {typeof(T).Name} is needed but none exists in the scene and auto-creation is disabled.");
                            return null;
                        }
                    }

                    // Set both when an instance was found and when one was created.
                    IsInitialized = true;
                }

                return instance;
            }
        }
        
        /// <summary>
        /// Checks if a singleton instance currently exists without creating one.
        /// </summary>
        public static bool Exists => instance != null;
        
        /// <summary>
        /// Returns true if the singleton has been initialized (Instance getter was called).
        /// </summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Handles singleton duplicate prevention and optional cross-scene persistence.
        /// </summary>
        protected virtual void Awake()
        {
            // Check for duplicate instances
            if (instance != null && instance != this)
            {
                Debug.LogWarning($"[SingletonMonoBehaviour] Instance of {typeof(T).Name} already exists.");
                Destroy(gameObject);
                return;
            }
            
            instance = this as T;

            // Configure persistence
            if (persistAcrossScenes)
            {
                // DontDestroyOnLoad only applies to root objects, hence detaching from the parent
                // first.
                transform.SetParent(null);
                DontDestroyOnLoad(gameObject);
            }

            IsInitialized = true;
            
            // Runs only for the surviving instance; put setup here rather than in Awake so that
            // destroyed duplicates skip it.
            SingletonAwake();
        }
        
        protected virtual void SingletonAwake()
        {
            
        }

        /// <summary>
        /// Resets the singleton instance. Useful for testing or reinitialization.
        /// </summary>
        public static void ResetInstance()
        {
            instance = null;
            IsInitialized = false;
        }

        /// <summary>
        /// Handles cleanup when the singleton is destroyed.
        /// </summary>
        protected void OnDestroy()
        {
            // Only the registered instance clears the static state, so destroying a duplicate
            // leaves it intact.
            if (instance == this)
            {
                ResetInstance();
            }
        }

        /// <summary>
        /// Handles cleanup when the application quits.
        /// </summary>
        protected virtual void OnApplicationQuit()
        {
            // After this, accessing Instance searches again and may create a new object.
            ResetInstance();
        }
    }
}

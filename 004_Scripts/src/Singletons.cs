/*
 * Two base classes that expose a static Instance of a MonoBehaviour subclass. Singleton<T>
 * registers an object already placed in the scene during Awake, while SingletonCreator<T> builds a
 * new GameObject on first access. Both clear the static reference on destroy only when the
 * destroyed object is the registered one.
 */
using UnityEngine;


namespace MiriNor
{
    /// <summary>
    /// Generic singleton. Attach it to an existing game object
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [DefaultExecutionOrder(-1)]
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        public static T Instance { get; private set; }

        protected virtual void Awake()
        {
            // A second copy logs an error and stays alive, but it does not replace the registered
            // instance.
            if (Instance != null && Instance != this)
            {
                Debug.LogError($"Double instances. This: {this}. Instance: {Instance}");
                return;
            }

            Instance = GetComponent<T>();
        }

        protected virtual void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = default;
            }
        }
    }

    /// <summary>
    /// Generic version that adds the script to a new game object and make it persistant
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [DefaultExecutionOrder(-1)]
    public abstract class SingletonCreator<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;
        public static T Instance
        {
            get
            {
                if (instance != null)
                    return instance;

                GameObject newGameObject = new GameObject($"<<{typeof(T)}>>");
                // Unity does not call on_Awake; this getter calls it right after AddComponent, so
                // a subclass runs its setup on first access.
                instance = newGameObject.AddComponent<T>();
                (instance as SingletonCreator<T>).on_Awake();

                return instance;
            }
        }

        /// <summary>
        /// Reads the field without creating an object.
        /// </summary>
        public static bool HasInstance => instance != null;

        protected virtual void on_Awake() { }

        protected virtual void OnDestroy()
        {
            if (instance == this)
            {
                instance = default;
            }
        }
    }
}

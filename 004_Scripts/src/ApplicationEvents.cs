/*
 * Exposes Unity's application quit and pause callbacks as UnityEvents on one component, which is
 * created on a new GameObject the first time Instance is read.
 */
using UnityEngine;
using UnityEngine.Events;

namespace MiriNor
{
    public class ApplicationEvents : MonoBehaviour
    {
        public UnityEvent onPause = new UnityEvent();
        public UnityEvent onFocus = new UnityEvent();
        public UnityEvent onQuit = new UnityEvent();
        
        
        private static ApplicationEvents instance;
        public static ApplicationEvents Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject("<<ApplicationEvents>>")
                        .AddComponent<ApplicationEvents>();
                }
                
                return instance;
            }
        }
        

        void OnApplicationQuit()
        {
            onQuit?.Invoke();
        }
        
        /// <summary>
        /// Unity passes true when the application pauses and false when it resumes, so resuming
        /// raises onFocus instead of a separate event.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if(pause)
                onPause?.Invoke();
            else
                onFocus?.Invoke();
        }
    }
}

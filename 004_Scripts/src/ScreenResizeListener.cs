/*
 * Keeps one persistent listener that checks the screen size every frame and raises the static
 * ScreenSizeChangedEvent with the new width and height when either differs from the last recorded
 * size. Because the event is static, subscribers need no reference to the instance.
 */
using UnityEngine;

namespace MiriNor
{
    public class ScreenResizeListener : MonoBehaviour
    {
        public static ScreenResizeListener Instance { get; private set; }
        
        public static event ScreenSizeChangedDelegate ScreenSizeChangedEvent;

        
        void Awake()
        {
            if (Instance != null)
            {
                if (Instance != this)
                    Destroy(gameObject);
            }
            else
            {
                Instance = this;
                DontDestroyOnLoad(this.gameObject);
            }

            // Recording the starting size here means the first Update only fires the event if the
            // screen really changed.
            lastScreenSize = new Vector2(Screen.width, Screen.height);
        }

        
        protected virtual void OnScreenSizeChange(int width, int height)
        {
            ScreenSizeChangedEvent?.Invoke(width, height);
        }

        Vector2 lastScreenSize;

        // Update is called once per frame
        void Update()
        {
            if (lastScreenSize.x != Screen.width || lastScreenSize.y != Screen.height)
            {
                lastScreenSize = new Vector2(Screen.width, Screen.height);
                OnScreenSizeChange(Screen.width, Screen.height);
            }
        }
    }
}

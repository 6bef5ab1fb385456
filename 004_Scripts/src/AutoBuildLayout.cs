/*
 * Rebuilds the assigned SimpleLayout once in Start and again on each screen size change reported
 * by ScreenResizeListener, with a flag gating each trigger; a null layout is skipped.
 */
using UnityEngine;

namespace MiriNor
{
    public class AutoBuildLayout : MonoBehaviour
    {
        public SimpleLayout layout;
        public bool buildOnStart;
        public bool rebuildOnScreenResize;
        

        // Start is called before the first frame update
        protected virtual void Start()
        {
            if (buildOnStart)
            {
                layout?.BuildLayout();
            }
        }
        
        
        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable means a disabled component never
            // rebuilds on resize.
            ScreenResizeListener.ScreenSizeChangedEvent += ScreenResized;
        }
        
        private void OnDisable()
        {
            ScreenResizeListener.ScreenSizeChangedEvent -= ScreenResized;
        }
        
        private void ScreenResized(int width, int height)
        {
            if (rebuildOnScreenResize)
            {
                layout?.BuildLayout();
            }
        }
    }
}

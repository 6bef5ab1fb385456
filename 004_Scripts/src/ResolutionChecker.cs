/*
 * Polls Screen.width and Screen.height every frame and raises onResolutionChange once for each
 * frame in which either differs from the last recorded size.
 */
using UnityEngine;
using UnityEngine.Events;

namespace MiriNor
{
    /// <summary>
    /// Monobehaviour that checks if the resolution changes.
    /// </summary>
    public class ResolutionChecker : MonoBehaviour
    {
        public UnityEvent onResolutionChange = new UnityEvent();

        private int width;
        private int height;

        private void Start()
        {
            // Recording the size in Start keeps the first Update from firing for the starting
            // resolution.
            width = Screen.width;
            height = Screen.height;
        }

        private void Update()
        {
            if (width == Screen.width && height == Screen.height) return;
            
            width = Screen.width;
            height = Screen.height;

            onResolutionChange?.Invoke();
        }
    }
}

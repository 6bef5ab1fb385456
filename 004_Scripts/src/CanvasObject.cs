/*
 * Wraps a Canvas so it can be shown, hidden or deactivated. One instance with the mainCanvas flag
 * set puts itself in the static MainCanvas during Awake and clears it again in OnDestroy.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MiriNor
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasObject : MonoBehaviour
    {
        [SerializeField]
        private bool mainCanvas;

        public static CanvasObject MainCanvas { get; private set; }
        public RectTransform RectT { get; private set; }

        private Canvas canvas;

        private void Awake()
        {
            canvas = GetComponent<Canvas>();
            RectT = GetComponent<RectTransform>();

            if (mainCanvas)
            {
                if (MainCanvas == null)
                {
                    MainCanvas = this;
                }
                else
                {
                    // Clearing the flag means this duplicate's OnDestroy will not set the
                    // registered MainCanvas to null.
                    mainCanvas = false;
                    Debug.LogError("MainCanvas is already filled in");
                }
            }
        }

        private void OnDestroy()
        {
            if (mainCanvas)
            {
                MainCanvas = null;
            }
        }

        public void CanvasShow()
        {
            SetBools(true, true);
        }

        /// <summary>
        /// Keeps the GameObject and its scripts active but stops the Canvas drawing. CanvasInactive
        /// turns off both.
        /// </summary>
        public void CanvasHide()
        {
            SetBools(true, false);
        }

        public void CanvasInactive()
        {
            SetBools(false, false);
        }

        private void SetBools(bool gameObjectActive, bool canvasRendering)
        {
            // Each setter is called only when its value differs from the current state.
            if (gameObject.activeSelf != gameObjectActive)
            {
                gameObject.SetActive(gameObjectActive);
            }
            
            if (canvas.enabled != canvasRendering)
            {
                canvas.enabled = canvasRendering;
            }
        }
    }
}

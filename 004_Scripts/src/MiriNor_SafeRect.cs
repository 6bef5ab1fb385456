/*
 * Sizes and places a RectTransform so that it covers the device's safe area, converting
 * Screen.safeArea from pixels into the units of a reference canvas. Build can be run by hand or
 * once from the Unity callback chosen in executeMode. It also runs again on every screen-size
 * event while the component is enabled.
 */
using UnityEngine;
using NaughtyAttributes;

namespace MiriNor
{
    public class SafeRect : MonoBehaviour
    {
        [SerializeField] RectTransform canvasRectTransform = null;
        [SerializeField] RectTransform thisRectTransform = null;

        [SerializeField] private ExecuteMode executeMode = ExecuteMode.Manual;
        private enum ExecuteMode
        {
            Manual,
            Awake,
            Start,
            OnEnable
        }

        [Space]
        [SerializeField] protected bool testMode = false;
        [ShowIf(nameof(testMode))]
        [SerializeField] Vector2 testSafeAreaPosition;
        [ShowIf(nameof(testMode))]
        [SerializeField] Vector2 testSafeAreaRelativeSize;

        void Awake()
        {
            if (executeMode == ExecuteMode.Awake)
            {
                Build();
            }
        }

        void Start()
        {
            if (executeMode == ExecuteMode.Start)
            {
                Build();
            }
        }

        private void OnEnable()
        {
            ScreenResizeListener.ScreenSizeChangedEvent += ScreenSizeChanged;

            if (executeMode == ExecuteMode.OnEnable)
            {
                Build();
            }
        }

        private void OnDisable()
        {
            ScreenResizeListener.ScreenSizeChangedEvent -= ScreenSizeChanged;
        }

        void ScreenSizeChanged(int width, int height)
        {
            Build();
        }

        public void Build()
        {
            Rect safeRect = Screen.safeArea;
            // Pixels per canvas unit on each axis; with a 2000-pixel-wide screen and a 1000-unit
            // canvas, divisor.x is 2, so a safe area starting at x 100 and 1800 wide becomes
            // position 50 and width 900.
            Vector2 divisor = new Vector2(Screen.width / canvasRectTransform.rect.width, Screen.height / canvasRectTransform.rect.height);

            thisRectTransform.sizeDelta = new Vector2(safeRect.width / divisor.x, safeRect.height / divisor.y);
            // Anchors and pivot sit at the lower-left corner, so anchoredPosition is measured from
            // the same origin as Screen.safeArea.
            thisRectTransform.anchorMin = Vector3.zero;
            thisRectTransform.anchorMax = Vector3.zero;
            thisRectTransform.pivot = Vector3.zero;
            thisRectTransform.anchoredPosition = new Vector2(safeRect.x / divisor.x, safeRect.y / divisor.y);
        }
    }
}

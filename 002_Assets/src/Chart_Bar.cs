/*
 * A clickable bar whose caller sets its anchored position, size and color directly. A press on its
 * button is forwarded to the one callback given through Do_Subscribe, and Recycle drops that
 * callback so a reused bar fires nothing until it is subscribed again.
 */
using MiriNor;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Chart_Bar : MonoBehaviour, IRecyclable
    {
        [SerializeField] private RectTransform thisRectT;
        [SerializeField] private Image image;
        [SerializeField] private MH_Button button;

        private System.Action onPressed;

        private void Awake()
        {
            button.onInteracted.AddListener(on_ButtonPressed);
        }

        /// <summary>
        /// Reports the anchored position raised by the bar's height, e.g. anchored (40, 16) with
        /// size (10, 100) gives (40, 116).
        /// </summary>
        public Vector2 Get_Position()
        {
            Vector2 position = thisRectT.anchoredPosition;
            position.y += thisRectT.sizeDelta.y;

            return position;
        }

        public void Do_SetPosition(Vector2 position)
        {
            thisRectT.anchoredPosition = position;
        }

        public void Do_SetSize(Vector2 size)
        {
            thisRectT.sizeDelta = size;
        }

        public void Do_SetColor(Color color)
        {
            image.color = color;
        }

        public void Do_Subscribe(System.Action onPressed)
        {
            this.onPressed = onPressed;
        }

        public void Recycle()
        {
            onPressed = null;
        }

        private void on_ButtonPressed()
        {
            onPressed?.Invoke();
        }
    }
}

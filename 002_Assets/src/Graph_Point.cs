/*
 * A clickable graph point. Do_SetPoint places it, colours its button and stores its press
 * callback; when a start y is given, the point begins there and Do_Animate moves it toward its
 * final y.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class Graph_Point : MonoBehaviour, IRecyclable
    {
        [SerializeField] private RectTransform thisRectT;
        [SerializeField] private MH_Button button;

        private bool animate;
        private float animateFromY;
        private float animateToY;
        private System.Action onPressed;

        private void Awake()
        {
            button.onInteracted.AddListener(on_ButtonPressed);
        }

        public Vector2 Get_Position()
        {
            return thisRectT.anchoredPosition;
        }

        public void Do_SetPoint(float xPos, float yPos, Color color, System.Action onPressed, float? animateFromY = null)
        {
            animate = animateFromY.HasValue;
            // Without a start y both ends equal yPos and animate is false, so the point sits at
            // its final place and Do_Animate leaves it alone.
            this.animateFromY = animateFromY.HasValue ? animateFromY.Value : yPos;
            animateToY = yPos;
            this.onPressed = onPressed;
            thisRectT.anchoredPosition = new Vector2(xPos, this.animateFromY);
            button.Do_SetDefaultColor(color);
        }

        public void Do_Animate(float lerpValue)
        {
            if (!animate)
            {
                return;
            }

            thisRectT.anchoredPosition = new Vector2(
                thisRectT.anchoredPosition.x, 
                Mathf.LerpUnclamped(animateFromY, animateToY, lerpValue));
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

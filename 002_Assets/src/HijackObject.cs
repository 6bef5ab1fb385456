/*
 * Touch target that turns a press into a plain callback and ignores start, end and hold events. It
 * builds a token group over itself and exposes it as tokenGroup.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class HijackObject : ITouchable
    {
        public HijackTokenGroup<ITouchable> tokenGroup { get; private set; }
        private System.Action onPressed;

        public HijackObject(System.Action onPressed)
        {
            this.onPressed = onPressed;
            this.tokenGroup = new HijackTokenGroup<ITouchable>(this);
        }

        public void Input_OnPressed()
        {
            onPressed?.Invoke();
        }

        public void Input_OnStartTouch(Vector3 worldPosition) { }

        public void Input_OnEndTouch() { }

        public void Input_OnHolding() { }
    }
}

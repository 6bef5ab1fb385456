/*
 * Tints a pressable UI button's content, highlight, base and shadow graphics from a ButtonColors
 * set, blending between rest and pressed colors. A single pressedLerp value, 0 at rest and 1 fully
 * down, is animated by a coroutine when the button goes down or back to default, and each step
 * repaints through do_ApplyColors. Input toggles, resets, disable updates and color swaps also
 * repaint at once, so the graphics follow the current enabled state as well as the press amount.
 */
using MiriNor;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace MiriNor
{
    public class MH_ButtonColored : MH_InteractableUI
    {
        // --- INSPECTOR

        [SerializeField, OnValueChanged("Editor_ApplyColors")] protected ButtonColors buttonColors;

        [SerializeField] protected Graphic[] contentGraphics;
        [SerializeField] protected Graphic[] highlightGraphics;
        [SerializeField] protected Graphic[] baseGraphics;
        [SerializeField] protected Graphic[] shadowGraphics;

        // --- FIELDS

        protected float pressedLerp;
        /// <summary>
        /// Holds the running lerp so a new press or release can stop it first; otherwise two
        /// coroutines would both write pressedLerp.
        /// </summary>
        protected Coroutine colorRoutine;

        // --- UNITY FUNCTIONS

        protected virtual void Awake()
        {
            do_ApplyColors();
        }

        // --- DO FUNCTIONS

        public override void Do_SetInputEnabled(bool enableInput)
        {
            base.Do_SetInputEnabled(enableInput);

            do_ApplyColors();
        }

        /// <summary>
        /// Apply new button colors
        /// </summary>
        public virtual void Do_SetButtonColors(ButtonColors buttonColors)
        {
            this.buttonColors = buttonColors;
            do_ApplyColors();
        }

        // --- MH_Interactable OVERRIDE

        public override void Do_ResetButton()
        {
            base.Do_ResetButton();

            do_ApplyColors();
        }
        
        // --- COLOR FUNCTIONS

        protected virtual void do_PlayColorRoutine(float toPressedState, float time)
        {
            // Reset coroutine
            if (colorRoutine != null)
            {
                // Stopping first lets the new lerp start from the current pressedLerp, e.g.
                // releasing at 0.4 blends 0.4 to 0 over toDefaultTime instead of jumping.
                StopCoroutine(colorRoutine);
            }

            // Color-change
            colorRoutine = StartCoroutine
                (
                Coroutines.FloatLerp
                (
                on_ColorLerp,
                pressedLerp,
                toPressedState,
                time,
                EaseType.EaseInOut,
                CalculateType.Cubic)
                );
        }
        protected virtual void on_ColorLerp(float lerpValue)
        {
            pressedLerp = lerpValue;
            do_ApplyColors();
        }
        protected virtual void do_ApplyColors()
        {
            // Repaints all four graphic groups from the stored pressedLerp and current input
            // state; runs once per lerp frame.
            buttonColors.Do_ApplyColors(contentGraphics, highlightGraphics, baseGraphics, shadowGraphics, pressedLerp, Get_IsInputEnabled(true));
        }

        // --- MH_INTERACTABLE_UI OVERRIDE

        protected override void do_GoDown(System.Action onComplete)
        {
            do_PlayColorRoutine(1, toDownTime);
            base.do_GoDown(onComplete);
        }
        protected override void do_GoToDefault(System.Action onComplete)
        {
            do_PlayColorRoutine(0, toDefaultTime);
            base.do_GoToDefault(onComplete);
        }
        protected override void on_DisableUpdate(bool isDisabled)
        {
            base.on_DisableUpdate(isDisabled);

            do_ApplyColors();
        }
    }
}

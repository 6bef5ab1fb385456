/*
 * Tints one Graphic to show default, pressed and disabled states on top of the scale animation
 * from MH_InteractableUI. The default color is read once from the graphic, or given explicitly,
 * and the down and disabled colors are derived from it. Pressing and releasing start a coroutine
 * that drives a 0–1 blend, which do_ColorLerp maps between the default and down colors.
 * Disable-token updates switch the graphic to a disabled color when showDisabled is set.
 * hasSetColor guards the capture so that a color already tinted by this class is not read back as
 * the default.
 */
using MiriNor;
using NaughtyAttributes;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MiriNor
{
    public class MH_Button : MH_InteractableUI
    {
        // --- CONSTANTS

        protected bool showDisabled = true;

        // --- INSPECTOR

        [Header("Consider using MH_ButtonColored instead")]
        [SerializeField] protected Graphic buttonGraphic;
        /// <summary>
        /// When true, customDisabledColor replaces the derived disabledColor in both
        /// Do_SetInputEnabled and on_DisableUpdate.
        /// </summary>
        [SerializeField] protected bool useCustomDisabledColor;
        [ShowIf("useCustomDisabledColor"), SerializeField] protected Color customDisabledColor;

        [Header("onButtonPressed is deprecated. Use onInteracted instead.")]
        [Tooltip("onButtonPressed is deprecated. Use onInteracted instead.")]
        [Obsolete("onButtonPressed is deprecated. Use onInteracted instead.")] public UnityEvent onButtonPressed;

        // --- FIELDS

        protected bool hasSetColor;
        /// <summary>
        /// Captured from the graphic or given explicitly; downColor and disabledColor are always
        /// recalculated from it.
        /// </summary>
        protected Color defaultColor;
        protected Color downColor;
        protected Color disabledColor;

        /// <summary>
        /// Last blend passed to do_ColorLerp (0 = default, 1 = down), kept so it can be reapplied
        /// after a disabled state.
        /// </summary>
        protected float colorLerpValue;
        protected Coroutine colorRoutine;

        // --- UNITY FUNCTIONS

        protected virtual void Awake()
        {
            // Captures the graphic's color before any state change can tint it.
            do_SetColor();
        }

        // --- ADMIN FUNCTIONS

        public virtual void Do_SetInputEnabled(bool isInputEnabled, bool showDisabled)
        {
            // Stored first so on_DisableUpdate, which reads it, sees the new value if it runs
            // during the call below.
            this.showDisabled = showDisabled; // MH_Button override
            
            // Makes sure the colors exist even if this runs before Awake.
            do_SetColor();

            // The inherited single-argument overload, which takes or returns this object's disable
            // token.
            Do_SetInputEnabled(isInputEnabled);

            if (buttonGraphic == null)
            {
                return;
            }

            // Enabling snaps to the default color instead of restoring the stored blend.
            if (isInputEnabled)
            {
                buttonGraphic.color = defaultColor;
                return;
            }

            // When disabled without showDisabled, the graphic keeps whatever color it currently
            // has.
            if (!showDisabled)
            {
                return;
            }

            if (useCustomDisabledColor)
            {
                buttonGraphic.color = customDisabledColor;
            }
            else
            {
                buttonGraphic.color = disabledColor;
            }
        }

        /// <summary>
        /// Set disabled color
        /// </summary>
        public virtual void Do_SetDisabledColor(Color disabledColor)
        {
            customDisabledColor = disabledColor;
            useCustomDisabledColor = true;
            // Reruns the disable update with the current token state, so the new color shows at
            // once if the button is already disabled; with no token keeper this counts as enabled.
            on_DisableUpdate(disableInputTokens != null && disableInputTokens.Get_HasTokens());
        }
        /// <summary>
        /// Set default color as the graphic's assigned color
        /// </summary>
        public virtual void Do_SetDefaultColor()
        {
            // Has no effect once a color has been captured or set, because do_SetColor returns
            // early in that case.
            do_SetColor();
        }
        /// <summary>
        /// Set default coor
        /// </summary>
        public virtual void Do_SetDefaultColor(Color defaultColor)
        {
            // Marking the color as set stops a later do_SetColor, such as the one in Awake, from
            // overwriting it with the graphic's color.
            hasSetColor = true;
            this.defaultColor = defaultColor;
            do_CalculateColors();

            if (Get_IsInputEnabled())
            {
                // Reapplies the current pressed blend using the newly derived colors.
                do_ColorLerp(colorLerpValue);
            }
            else
            {
                // A custom disabled color is left alone, because it does not depend on the default
                // color.
                if (!useCustomDisabledColor)
                {
                    buttonGraphic.color = disabledColor;
                }
            }
        }

        #region MH_Interactable override

        /// <summary>
        /// Reset button state
        /// </summary>
        public override void Do_ResetButton()
        {
            base.Do_ResetButton();

            // Reset coroutine
            if (colorRoutine != null)
            {
                StopCoroutine(colorRoutine);
            }

            // Reset graphic
            if (buttonGraphic != null && hasSetColor)
            {
                // The hasSetColor check avoids writing a default-initialized color that was never
                // captured.
                buttonGraphic.color = defaultColor;
            }
        }

        #endregion

        // --- COLOR FUNCTIONS

        /// <summary>
        /// Set default button colors from graphic
        /// </summary>
        protected virtual void do_SetColor()
        {
            if (hasSetColor)
            {
                return;
            }

            if (buttonGraphic == null)
            {
                return;
            }

            hasSetColor = true;
            defaultColor = buttonGraphic.color;
            do_CalculateColors();
        }
        /// <summary>
        /// Calculate button colors
        /// </summary>
        protected virtual void do_CalculateColors()
        {
            // Every channel, alpha included, is scaled to 90%, and alpha is then forced to 1; for
            // example, (1, 0.5, 0.2, 1) becomes (0.9, 0.45, 0.18, 1).
            downColor = defaultColor * .9f;
            downColor.a = 1;

            Color.RGBToHSV(defaultColor, out float hue, out float saturation, out float value);
            // Halves the saturation and raises the brightness by 30%, clamped to 1; for example, a
            // value of 0.8 becomes 1.04, which is clamped to 1.
            disabledColor = Color.HSVToRGB(hue, saturation * .5f, Mathf.Clamp01(value * 1.3f)); // Half saturation, 1.3x value
        }

        /// <summary>
        /// Play color-change routine
        /// </summary>
        protected virtual void do_PlayColorRoutine(bool toDown, float time)
        {
            // Reset coroutine
            if (colorRoutine != null)
            {
                // Only one color coroutine may write to the graphic at a time.
                StopCoroutine(colorRoutine);
            }

            // Color-change
            colorRoutine = StartCoroutine
                (
                Coroutines.FloatLerp
                (
                do_ColorLerp,
                toDown ? 0 : 1,
                toDown ? 1 : 0,
                time,
                EaseType.EaseInOut,
                CalculateType.Cubic)
                );
        }
        /// <summary>
        /// Color-change step
        /// </summary>
        protected virtual void do_ColorLerp(float lerpValue)
        {
            // Stored even while disabled, so the pressed blend can be restored once input returns.
            colorLerpValue = lerpValue;

            // While disabled, the disabled color set elsewhere is left in place.
            if (!Get_IsInputEnabled() || buttonGraphic == null)
            {
                return;
            }
            
            buttonGraphic.color = Color.Lerp(defaultColor, downColor, lerpValue);
        }

        // --- MH_InteractableUI OVERRIDE

        #region MH_InteractableUI override

        protected override void do_GoDown(Action onComplete)
        {
            // The color lerp runs alongside the base scale routine, which alone receives
            // onComplete.
            do_PlayColorRoutine(true, toDownTime);
            base.do_GoDown(onComplete);
        }
        protected override void do_GoToDefault(Action onComplete)
        {
            do_PlayColorRoutine(false, toDefaultTime);
            base.do_GoToDefault(onComplete);
        }
        protected override void on_DisableUpdate(bool isDisabled)
        {
            base.on_DisableUpdate(isDisabled);

            if (buttonGraphic == null)
            {
                return;
            }

            if (isDisabled && showDisabled)
            {
                // MH_Button override
                if (useCustomDisabledColor)
                {
                    buttonGraphic.color = customDisabledColor;
                }
                else
                {
                    buttonGraphic.color = disabledColor;
                }
            }
            else
            {
                // Restores the blend; do_ColorLerp still skips it if input stays disabled through
                // secret input or the canvas group.
                do_ColorLerp(colorLerpValue);
            }
        }
        protected override void on_Interacted()
        {
            base.on_Interacted();

            if (!Get_IsInputEnabled())
            {
                return; // extra check because the event is processed after a short animation
            }

            // The legacy event fires only after the base has already invoked onInteracted.
            onButtonPressed?.Invoke(); // MH_Button override
        }

        /// <summary>
        /// Recycle the button
        /// </summary>
        public override void Recycle() // MH_Button override
        {
            base.Recycle();
            // Also clears the legacy event's listeners, since the base clears only onInteracted.
            onButtonPressed.RemoveAllListeners();
        }

        #endregion
    }
}

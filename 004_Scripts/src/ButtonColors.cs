/*
 * Holds a button's normal, pressed and disabled color variants and chooses or blends among them
 * when the button is painted. The first two constructors derive the pressed and disabled sets from
 * the default set. The two Do_Generate methods redo that derivation on demand, so the derived sets
 * follow edits to the default only after one of them is called. Do_ApplyColors picks one set by
 * enabled state and press amount, then passes the four graphic groups to it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MiriNor
{
    

    [System.Serializable]
    public class ButtonColors
    {
        public string name;

        public ButtonColorsSet defaultSet;
        public ButtonColorsSet pressedSet;
        public ButtonColorsSet disabledSet;

        public ButtonColors()
        {
            defaultSet = new ButtonColorsSet();
            pressedSet = new ButtonColorsSet();
            disabledSet = new ButtonColorsSet();

            // genreates pressed colors
            pressedSet.Do_GeneratePressed(defaultSet);

            // generates disabled colors
            disabledSet.Do_GenerateDisabled(defaultSet);
        }

        public ButtonColors(ButtonColorsSet defaultSet)
        {
            // The given set is kept by reference, not copied, so later edits the caller makes to
            // it change this button's default colors too.
            this.defaultSet = defaultSet;
            pressedSet = new ButtonColorsSet();
            disabledSet = new ButtonColorsSet();

            // genreates pressed colors
            pressedSet.Do_GeneratePressed(defaultSet);

            // generates disabled colors
            disabledSet.Do_GenerateDisabled(defaultSet);
        }

        public ButtonColors(ButtonColorsSet defaultSet, ButtonColorsSet pressedSet, ButtonColorsSet disabledSet)
        {
            // Each set is copied, so the caller's sets can change afterwards without affecting
            // this instance; name is left null.
            this.defaultSet = new ButtonColorsSet(defaultSet);
            this.pressedSet = new ButtonColorsSet(pressedSet);
            this.disabledSet = new ButtonColorsSet(disabledSet);
        }

        public ButtonColors(ButtonColors toCopy)
        {
            name = toCopy.name;

            defaultSet = new ButtonColorsSet(toCopy.defaultSet);
            pressedSet = new ButtonColorsSet(toCopy.pressedSet);
            disabledSet = new ButtonColorsSet(toCopy.disabledSet);
        }

        /// <summary>
        /// Regenerate pressed color set after changes
        /// </summary>
        public void Do_GeneratePressed()
        {
            pressedSet.Do_GeneratePressed(defaultSet);
        }

        /// <summary>
        /// Regenerate disabled color set after changes
        /// </summary>
        public void Do_GenerateDisabled()
        {
            disabledSet.Do_GenerateDisabled(defaultSet);
        }

        public void Do_ApplyColors(IEnumerable<Graphic> contentGraphics, IEnumerable<Graphic> highlightGraphics, IEnumerable<Graphic> baseGraphics, IEnumerable<Graphic> shadowGraphics, float pressedLerp, bool isEnabled)
        {
            ButtonColorsSet set;
            // Disabled wins over any press amount. A press amount of exactly 0 or 1 reuses a
            // stored set. Anything in between builds a new set on each call; for example, 0.25
            // gives three quarters default and one quarter pressed.
            if (!isEnabled)
            {
                set = disabledSet;
            }
            else if (pressedLerp == 0f)
            {
                set = defaultSet;
            }
            else if (pressedLerp == 1f)
            {
                set = pressedSet;
            }
            else
            {
                set = ButtonColorsSet.Do_Lerp(defaultSet, pressedSet, pressedLerp);
            }
            set.Do_ApplyColors(contentGraphics, highlightGraphics, baseGraphics, shadowGraphics);
        }
    }
}

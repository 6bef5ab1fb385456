/*
 * Stores the four colors a button is painted with (content, highlight, base and shadow) and
 * derives highlight and shadow from base by fixed brightness factors. The generator methods build
 * pressed and disabled variants from a default set, and Do_ApplyColors writes each color to its
 * own group of UI graphics.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MiriNor
{
    [System.Serializable]
    public class ButtonColorsSet
    {
        public Color contentColor;
        public Color highlightColor;
        public Color baseColor;
        public Color shadowColor;

        public ButtonColorsSet()
        {
            contentColor = Color.white;
            baseColor = Color.white;

            // generates other colors
            Do_GenerateHighlight();
            Do_GenerateShadow();
        }

        public ButtonColorsSet(Color contentColor, Color highlightColor, Color baseColor, Color shadowColor)
        {
            this.contentColor = contentColor;
            this.highlightColor = highlightColor;
            this.baseColor = baseColor;
            this.shadowColor = shadowColor;
        }

        public ButtonColorsSet(ButtonColorsSet toCopy)
        {
            contentColor = toCopy.contentColor;
            highlightColor = toCopy.highlightColor;
            baseColor = toCopy.baseColor;
            shadowColor = toCopy.shadowColor;
        }

        public static ButtonColorsSet Do_Lerp(ButtonColorsSet a, ButtonColorsSet b, float lerpValue)
        {
            return new ButtonColorsSet(
                Color.Lerp(a.contentColor, b.contentColor, lerpValue),
                Color.Lerp(a.highlightColor, b.highlightColor, lerpValue),
                Color.Lerp(a.baseColor, b.baseColor, lerpValue),
                Color.Lerp(a.shadowColor, b.shadowColor, lerpValue));
        }

        //TOOLS
        public void Do_GenerateHighlight()
        {
            // Color multiplication scales all four channels, alpha included, and is not clamped
            // here, so a white base gives highlight (1.2, 1.2, 1.2, 1.2).
            highlightColor = baseColor * 1.2f;
        }
        public void Do_GenerateShadow()
        {
            shadowColor = baseColor * 0.8f;
            // Alpha is reset to opaque after scaling so the shadow never fades; a white base gives
            // shadow (0.8, 0.8, 0.8, 1).
            shadowColor.a = 1;
        }
        public void Do_GeneratePressed(ButtonColorsSet defaultSet)
        {
            contentColor = defaultSet.contentColor;
            // Pressed keeps the default content color and darkens the base by 10 percent, so white
            // becomes (0.9, 0.9, 0.9) with alpha forced back to 1. Highlight and shadow are then
            // rebuilt from that darker base.
            baseColor = defaultSet.baseColor * 0.9f;
            baseColor.a = 1;
            Do_GenerateHighlight();
            Do_GenerateShadow();
        }
        public void Do_GenerateDisabled(ButtonColorsSet defaultSet)
        {
            // setting content color
            contentColor = defaultSet.contentColor;

            // generate base colors
            Color.RGBToHSV(defaultSet.baseColor, out float H, out float S, out float V);
            // Disabled keeps the hue, halves saturation and raises value by 30 percent, capped at
            // 1. Base (0.5, 0.25, 0.25) has S 0.5 and V 0.5, which gives S 0.25 and V 0.65, about
            // (0.65, 0.49, 0.49).
            baseColor = Color.HSVToRGB(H, S * 0.5f, Mathf.Clamp01(V * 1.3f));
            Do_GenerateHighlight();
            Do_GenerateShadow();
        }
        /// <summary>
        /// Apply colors on given graphics. If any of the lists is null color is not applied.
        /// </summary>
        public void Do_ApplyColors(IEnumerable<Graphic> contentGraphics, IEnumerable<Graphic> highlightGraphics, IEnumerable<Graphic> baseGraphics, IEnumerable<Graphic> shadowGraphics)
        {
            // Null entries inside a collection are skipped as well.
            void do_Apply(IEnumerable<Graphic> graphics, Color color)
            {
                if (graphics == null) return;
                foreach (Graphic graphic in graphics)
                {
                    if (graphic != null) graphic.color = color;
                }
            }

            do_Apply(contentGraphics, contentColor);
            do_Apply(highlightGraphics, highlightColor);
            do_Apply(baseGraphics, baseColor);
            do_Apply(shadowGraphics, shadowColor);
        }
    }
}

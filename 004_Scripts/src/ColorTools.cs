/*
 * Colour helpers for Unity's RGB Color. The RYB and CMYK overloads convert to Color and reuse the
 * RGB versions, and their Invert overloads convert back after inverting.
 */
using UnityEngine;

namespace MiriNor
{   
    public static class ColorTools
    {
        public static float GetLuminance(Color color)
        {
            // Rec. 709 luminance weights. Green weighs most, so pure green gives 0.7152.
            return 0.2126f * color.r + 0.7152f * color.g + 0.0722f * color.b;
        }

        public static float GetContrast(Color color)
        {
            // Rec. 601 luma weights, a different measure from GetLuminance.
            return 0.299f * color.r + 0.587f * color.g + 0.114f * color.b;
        }

        public static Color Invert(Color color)
        {
            // This Color constructor sets alpha to 1, so the input's alpha is lost.
            return new Color(1 - color.r, 1 - color.g, 1 - color.b);
        }

        public static Color DarkOrLight(Color color, Color dark, Color light)
        {
            // At exactly 0.5 the colour counts as dark and gets the light colour. Pure red
            // (0.2126) also gets light.
            if (GetLuminance(color) <= 0.5f)
            {
                return light;
            }
            else
            {
                return dark;
            }
        }

        public static float GetLuminance(RYB color)
        {
            return GetLuminance(RYB.RYBToColor(color));
        }

        public static float GetContrast(RYB color)
        {
            return GetContrast(RYB.RYBToColor(color));
        }

        public static RYB Invert(RYB color)
        {
            return RYB.ColorToRYB(Invert(RYB.RYBToColor(color)));
        }




        public static float GetLuminance(CMYK color)
        {
            return GetLuminance(CMYK.CMYKToRGB(color));
        }

        public static float GetContrast(CMYK color)
        {
            return GetContrast(CMYK.CMYKToRGB(color));
        }

        public static CMYK Invert(CMYK color)
        {
            // The CMYK result has alpha 1 because the RGB Invert drops alpha.
            return CMYK.RGBToCMYK(Invert(CMYK.CMYKToRGB(color)));
        }

    }
}

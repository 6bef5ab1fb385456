/*
 * Holds a colour as cyan, magenta, yellow, key (black) and alpha floats, and converts it to and
 * from Unity's Color. Luminance and contrast are worked out by ColorTools, which first turns the
 * value into RGB through CMYKToRGB. The + and / operators act on each channel, alpha included, so
 * summing n values and dividing by n gives their mean.
 */
using UnityEngine;

namespace MiriNor
{   
    public struct CMYK
    {
        public float c;
        public float m;
        public float y;
        public float k;
        public float a;

        public float luminance
        {
            get
            {
                return ColorTools.GetLuminance(this);
            }
        }

        public float contrast
        {
            get
            {
                return ColorTools.GetContrast(this);
            }
        }

        public Color rgbColor => CMYKToRGB(this);

        public Color Color => CMYKToRGB(this);

        public CMYK(float c, float m, float y, float k, float a = 1)
        {
            this.c = c;
            this.m = m;
            this.y = y;
            this.k = k;
            this.a = a;
        }

        public static Color CMYKToRGB(CMYK cmyk)
        {
            // Each RGB channel is what its ink leaves, scaled by what black leaves: c=0.5, k=0.2
            // gives R=0.5*0.8=0.4.
            var R = (1f - cmyk.c) * (1f - cmyk.k);
            var G = (1f - cmyk.m) * (1f - cmyk.k);
            var B = (1f - cmyk.y) * (1f - cmyk.k);
            return new Color(R, G, B, cmyk.a);
        }

        public static CMYK RGBToCMYK(Color color)
        {
            float C, M, Y, K;

            var R = color.r;
            var G = color.g;
            var B = color.b;

            // K comes from the brightest channel, and the other inks are scaled by 1-K. For RGB
            // (0.4, 0.2, 0.1): K=0.6, C=0, M=0.5, Y=0.75, and CMYKToRGB turns these back into the
            // same RGB.
            K = ClampCmyk(1 - Mathf.Max(Mathf.Max(R, G), B));
            // For pure black K is 1 and the division is 0/0, so the result is NaN and ClampCmyk
            // turns it into 0.
            C = ClampCmyk((1 - R - K) / (1 - K));
            M = ClampCmyk((1 - G - K) / (1 - K));
            Y = ClampCmyk((1 - B - K) / (1 - K));

            return new CMYK(C, M, Y, K, color.a);
        }

        /// <summary>
        /// Raises negatives and NaN to 0. Values above 1 are left unchanged.
        /// </summary>
        static float ClampCmyk(float value)
        {
            if (value < 0 || float.IsNaN(value))
            {
                value = 0;
            }

            return value;
        }

        public static CMYK operator +(CMYK current, CMYK other)
        {
            return new CMYK(
                current.c + other.c,
                current.m + other.m,
                current.y + other.y,
                current.k + other.k,
                current.a + other.a);
        }

        public static CMYK operator /(CMYK current, float number)
        {
            // Float division by zero gives infinity or NaN here, with no check.
            return new CMYK(
                current.c / number,
                current.m / number,
                current.y / number,
                current.k / number,
                current.a / number);
        }

        public override string ToString()
        {
            return $"CMYKA({c}, {m}, {y}, {k}, {a})";
        }
    }
}

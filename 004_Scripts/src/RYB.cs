using UnityEngine;

namespace MiriNor
{
    /// <summary>
    /// Red-yellow-blue paint model with alpha; luminance and contrast are measured on its RGB
    /// conversion.
    /// </summary>
    public struct RYB
    {
        public float r;
        public float y;
        public float b;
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

        public Color rgbColor => RYBToColor(this);

        public RYB(float r, float y, float b, float a = 1)
        {
            this.r = r;
            this.y = y;
            this.b = b;
            this.a = a;
        }

        #region RYB <-> RGB
        //https://www.swtestacademy.com/convert-rgb-to-ryb-color-code/
        //the real algorthythm to convert RGB to RYB

        public static RYB ColorToRYB(Color color)
        {
            // Strips the shared white, moves the red-green overlap into yellow, spreads the
            // leftover green, rescales, then adds the white back. Input alpha is not carried, so
            // the result always has a = 1. Green (0, 1, 0) becomes RYB (0, 1, 1).
            float red = color.r;
            float green = color.g;
            float blue = color.b;
            // Remove the white from the color.
            float white = Mathf.Min(new float[] { red, green, blue });
            red -= white;
            green -= white;
            blue -= white;
            // maxGreen holds the peak of the whitened RGB and is the target for the later rescale.
            float maxGreen = Mathf.Max(new float[] { red, green, blue });

            // Get the yellow out of the red and green.
            float yellow = Mathf.Min(red, green);

            red -= yellow;
            green -= yellow;

            if (blue > 0 && green > 0)
            {
                // If the blue and green both have some value,
                // transfer both equally to blue and green.
                // This step is skippable with the cost of causing
                // discontinuity between hues due to
                // non-uniformity of conversion rates throughout the hues.
                blue /= 2.0f;
                green /= 2.0f;
            }

            // Redistribute the remaining green.
            yellow += green;
            blue += green;

            // Normalize the values to match the maximum value of the input color.

            float maxYellow = Mathf.Max(new float[] { red, yellow, blue });

            // Grey and black leave all three parts at 0 once the white is removed, so this guard
            // skips a division by zero and they come back unchanged.
            if (maxYellow > 0)
            {
                //Not sure why orginal formula is like so, normalized value seem to be higher so should be divided

                float makeItLoweSinceTotalShouldntBeOver1 = maxGreen / maxYellow;

                // Scales so the largest RYB part equals maxGreen. For example, RGB (1, 0.5, 0)
                // gives red 0.5 and yellow 0.5, and the ratio 1 / 0.5 = 2 turns this into RYB (1,
                // 1, 0).
                red *= makeItLoweSinceTotalShouldntBeOver1;
                yellow *= makeItLoweSinceTotalShouldntBeOver1;
                blue *= makeItLoweSinceTotalShouldntBeOver1;
            }

            // Add the white back in.
            red += white;
            yellow += white;
            blue += white;

            return new RYB(red, yellow, blue);
        }


        //https://www.swtestacademy.com/convert-rgb-to-ryb-color-code/
        //the real algorthythm to convert RYB to RGB

        public static Color RYBToColor(RYB ryb)
        {
            // Mirrors ColorToRYB: green comes out of the yellow-blue overlap, and the doubling
            // undoes the earlier halving. RYB (0, 1, 1) returns to (0, 1, 0), and alpha is again
            // always 1.
            float red = ryb.r;
            float yellow = ryb.y;
            float blue = ryb.b;
            // Remove the whiteness from the color.
            float white = Mathf.Min(new float[] { red, yellow, blue });
            red -= white;
            yellow -= white;
            blue -= white;
            float maxYellow = Mathf.Max(new float[] { red, yellow, blue });

            // Get the green out of the yellow and blue
            float green = Mathf.Min(yellow, blue);

            yellow -= green;
            blue -= green;

            if (blue > 0 && green > 0)
            {
                // If the blue and green both have some value,
                // transfer both equally to blue and green.
                // This step is skippable with the cost of causing
                // discontinuity between hues due to
                // non-uniformity of conversion rates throughout the hues.
                blue *= 2.0f;
                green *= 2.0f;
            }

            // Redistribute the remaining yellow.
            red += yellow;
            green += yellow;

            // Normalize the values to match the maximum value of the input color.
            float maxGreen = Mathf.Max(new float[] { red, green, blue });

            // Same zero guard as in ColorToRYB, for grey and black.
            if (maxGreen > 0)
            {
                //Not sure why orginal formula is like so, normalized value seem to be higher so should be divided
                float makeItLoweSinceTotalShouldntBeOver1 = maxYellow / maxGreen;

                red *= makeItLoweSinceTotalShouldntBeOver1;
                green *= makeItLoweSinceTotalShouldntBeOver1;
                blue *= makeItLoweSinceTotalShouldntBeOver1;
            }

            // Add the white back in.
            red += white;
            green += white;
            blue += white;
            return new Color(red, green, blue);
        }
        #endregion

        public static RYB operator +(RYB current, RYB other)
        {
            return new RYB(
                current.r + other.r,
                current.y + other.y,
                current.b + other.b,
                current.a + other.a);
        }

        public static RYB operator /(RYB current, float number)
        {
            return new RYB(
                current.r / number,
                current.y / number,
                current.b / number,
                current.a / number);
        }

        public override string ToString()
        {
            return $"RYBA({r}, {y}, {b}, {a})";
        }
    }
}

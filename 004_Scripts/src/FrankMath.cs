/*
 * Stateless math helpers: easing curves chosen by direction and curve family, clamped range
 * remapping, bit flags addressed by bit index, and Bézier evaluation. CalcMethod turns an EaseType
 * and CalculateType into a delegate over one curve function, and Get_LerpValue applies it to one
 * progress value. On 0..1 input the curves start at 0 and end at 1, though Back and Elastic leave
 * 0..1 on the way. The flag helpers share one bit-index bounds check and log an error instead of
 * throwing.
 */
using static MiriNor.Coroutines;

using UnityEngine;

namespace MiriNor
{
    public static class FrankMath
    {
        /// <summary>
        /// Only the low two bits of the ease value pick the direction and only the low four bits of
        /// the calculate value pick the family; a linear direction or an unlisted family yields the
        /// linear curve whatever the other argument is.
        /// </summary>
        public static CalcMethod CalcMethod(EaseType easeType, CalculateType calculateType)
        {
            // An ease value above EaseInOut carries its family in bit four and up, offset by one,
            // overriding the calculateType argument; e.g. 0x32 gives family (0x32 >> 4) - 1 = 2,
            // and the next line leaves direction bits 0x32 & 3 = 2.
            if ((int)easeType > (int)EaseType.EaseInOut) calculateType = (CalculateType)(((int)easeType >> 4) - 1); // ease members naming their own curve
            easeType = (EaseType)((int)easeType & 3);
            calculateType = (CalculateType)((int)calculateType & 15); // time base bits are the tweens'
            if (easeType == EaseType.Linear)
            {
                return new CalcMethod(linear);
            }
            
            // In each family EaseOut and EaseIn map to their own curves and any other remaining
            // direction goes to the in-out curve.
            switch (calculateType)
            {
                case CalculateType.Sine:
                    return easeType switch
                    {
                        EaseType.EaseOut => new CalcMethod(easeOutSine),
                        EaseType.EaseIn => new CalcMethod(easeInSine),
                        _ => new CalcMethod(easeInOutSine)
                    };
                case CalculateType.Cubic:
                    return easeType switch
                    {
                        EaseType.EaseOut => new CalcMethod(easeOutCubic),
                        EaseType.EaseIn => new CalcMethod(easeInCubic),
                        _ => new CalcMethod(easeInOutCubic)
                    };
                case CalculateType.Quint:
                    return easeType switch
                    {
                        EaseType.EaseOut => new CalcMethod(easeOutQuint),
                        EaseType.EaseIn => new CalcMethod(easeInQuint),
                        _ => new CalcMethod(easeInOutQuint)
                    };
                case CalculateType.Circ:
                    return easeType switch
                    {
                        EaseType.EaseOut => new CalcMethod(easeOutCirc),
                        EaseType.EaseIn => new CalcMethod(easeInCirc),
                        _ => new CalcMethod(easeInOutCirc)
                    };
                case CalculateType.Elastic:
                    return easeType switch
                    {
                        EaseType.EaseOut => new CalcMethod(easeOutElastic),
                        EaseType.EaseIn => new CalcMethod(easeInElastic),
                        _ => new CalcMethod(easeInOutElastic)
                    };
                case CalculateType.Quad:
                    return easeType switch
                    {
                        EaseType.EaseOut => new CalcMethod(easeOutQuad),
                        EaseType.EaseIn => new CalcMethod(easeInQuad),
                        _ => new CalcMethod(easeInOutQuad)
                    };
                case CalculateType.Quart:
                    return easeType switch
                    {
                        EaseType.EaseOut => new CalcMethod(easeOutQuart),
                        EaseType.EaseIn => new CalcMethod(easeInQuart),
                        _ => new CalcMethod(easeInOutQuart)
                    };
                case CalculateType.Expo:
                    return easeType switch
                    {
                        EaseType.EaseOut => new CalcMethod(easeOutExpo),
                        EaseType.EaseIn => new CalcMethod(easeInExpo),
                        _ => new CalcMethod(easeInOutExpo)
                    };
                case CalculateType.Back:
                    return easeType switch
                    {
                        EaseType.EaseOut => new CalcMethod(easeOutBack),
                        EaseType.EaseIn => new CalcMethod(easeInBack),
                        _ => new CalcMethod(easeInOutBack)
                    };
                case CalculateType.Bounce:
                    return easeType switch
                    {
                        EaseType.EaseOut => new CalcMethod(easeOutBounce),
                        EaseType.EaseIn => new CalcMethod(easeInBounce),
                        _ => new CalcMethod(easeInOutBounce)
                    };
                default:
                    return new CalcMethod(linear);
            }
            
        }

        /// <summary>
        /// Looks up the curve afresh on every call and evaluates it once; e.g. 0.5 with an in-out
        /// cubic gives 0.5.
        /// </summary>
        public static float Get_LerpValue(float lerpValue, EaseType easeType, CalculateType calculateType)
        {
            CalcMethod calc = CalcMethod(easeType, calculateType);
            return calc(lerpValue);
        }

        public static float linear(float x)
        {
            return x;
        }

        /*
         * https://easings.net/
         */

        public static float easeInOutQuget(float x)
        {
            return Random.Range(0, x);
        }

        /// <summary>
        /// easeInSine(0.5) = 1 - cos(π/4) ≈ 0.293 and easeOutSine(0.5) = sin(π/4) ≈ 0.707, while
        /// the in-out form passes 0.5 at the midpoint.
        /// </summary>
        public static float easeInSine(float x)
        {
            return 1f - Mathf.Cos((x * Mathf.PI) / 2f);
        }

        public static float easeOutSine(float x)
        {
            return Mathf.Sin((x * Mathf.PI) / 2);
        }

        public static float easeInOutSine(float x)
        {
            return -(Mathf.Cos(Mathf.PI * x) - 1) / 2;
        }

        public static float easeInQuad(float x)
        {
            return x * x;
        }

        public static float easeOutQuad(float x)
        {
            return 1 - Mathf.Pow(1 - x, 2);
        }

        public static float easeInOutQuad(float x)
        {
            return x < 0.5 ? 2 * x * x : 1 - Mathf.Pow(-2 * x + 2, 2) / 2;
        }

        public static float easeInCubic(float x)
        {
            return x * x * x;
        }

        public static float easeOutCubic(float x)
        {
            return 1 - Mathf.Pow(1 - x, 3);
        }

        public static float easeInOutCubic(float x)
        {
            // In-out curves run the in curve on the first half and a mirrored out curve on the
            // second, meeting at 0.5; here 0.25 gives 4 × 0.25³ = 0.0625 and 0.75 gives 1 - 0.5³ /
            // 2 = 0.9375.
            return x < 0.5 ? 4 * x * x * x : 1 - Mathf.Pow(-2 * x + 2, 3) / 2;
        }

        public static float easeInQuart(float x)
        {
            return x * x * x * x;
        }

        public static float easeOutQuart(float x)
        {
            return 1 - Mathf.Pow(1 - x, 4);
        }

        public static float easeInOutQuart(float x)
        {
            return x < 0.5 ? 8 * x * x * x * x : 1 - Mathf.Pow(-2 * x + 2, 4) / 2;
        }

        public static float easeInQuint(float x)
        {
            return x * x * x * x * x;
        }

        public static float easeOutQuint(float x)
        {
            return 1 - Mathf.Pow(1 - x, 5);
        }

        public static float easeInOutQuint(float x)
        {
            return x < 0.5f ? 16 * x * x * x * x * x : 1 - Mathf.Pow(-2 * x + 2, 5) / 2;
        }

        public static float easeInExpo(float x)
        {
            // The 0 check is needed because 2^(10·0 - 10) is about 0.00098, not 0; the out and
            // in-out expo curves pin their ends the same way.
            return x == 0 ? 0 : Mathf.Pow(2, 10 * x - 10);
        }

        public static float easeOutExpo(float x)
        {
            return x == 1 ? 1 : 1 - Mathf.Pow(2, -10 * x);
        }

        public static float easeInOutExpo(float x)
        {
            if (x == 0)
            {
                return 0;
            }

            if (x == 1)
            {
                return 1;
            }
            return x < 0.5f ? Mathf.Pow(2, 20 * x - 10) / 2 : (2 - Mathf.Pow(2, -20 * x + 10)) / 2;
        }

        public static float easeInCirc(float x)
        {
            // For x outside 0..1 the square root gets a negative argument and Mathf.Sqrt returns
            // NaN, as in all three circ curves.
            return 1 - Mathf.Sqrt(1 - Mathf.Pow(x, 2));
        }

        public static float easeOutCirc(float x)
        {
            return Mathf.Sqrt(1 - Mathf.Pow(x - 1, 2));
        }

        public static float easeInOutCirc(float x)
        {
            return x < 0.5f ? (1 - Mathf.Sqrt(1 - Mathf.Pow(2 * x, 2))) / 2 : (Mathf.Sqrt(1 - Mathf.Pow(-2 * x + 2, 2)) + 1) / 2;
        }

        public static float easeInBack(float x)
        {
            // 2.70158 is the overshoot constant 1.70158 plus one; at x = 0.5 the result is 0.3377
            // - 0.4254 ≈ -0.088, so the curve dips below 0 before rising to 1.
            return 2.70158f * x * x * x - 1.70158f * x * x;
        }

        public static float easeOutBack(float x)
        {
            return 1 + 2.70158f * Mathf.Pow(x - 1, 3) + 1.70158f * Mathf.Pow(x - 1, 2);
        }

        public static float easeInOutBack(float x)
        {
            // 7.189819 is (2.5949094 + 1) × 2 written out, so the first half undershoots below 0
            // and the mirrored second half overshoots past 1.
            return x < 0.5 ? (Mathf.Pow(2 * x, 2) * (7.189819f * x - 2.5949094f)) / 2 : (Mathf.Pow(2 * x - 2, 2) * ((2.5949094f + 1) * (x * 2 - 2) + 2.5949094f) + 2) / 2;
        }

        public static float easeInElastic(float x)
        {
            if (x == 0)
            {
                return 0;
            }

            if (x == 1)
            {
                return 1;
            }

            // c4 = 2π/3 sets the wobble period; the guards above pin the ends exactly, since the
            // decaying 2^(10x - 10) factor is not 0 at x = 0.
            float c4 = (2 * Mathf.PI) / 3;

            return -Mathf.Pow(2, 10 * x - 10) * Mathf.Sin((x * 10 - 10.75f) * c4);
        }

        public static float easeOutElastic(float x)
        {
            if (x == 0)
            {
                return 0;
            }

            if (x == 1)
            {
                return 1;
            }

            float c4 = (2 * Mathf.PI) / 3;

            return Mathf.Pow(2, -10 * x) * Mathf.Sin((x * 10 - 0.75f) * c4) + 1;
        }

        public static float easeInOutElastic(float x)
        {
            if (x == 0)
            {
                return 0;
            }

            if (x == 1)
            {
                return 1;
            }

            // Uses period 2π/4.5 with a 20x time scale, running the in wobble on the first half
            // and the out wobble on the second, each at half height.
            float c5 = (2 * Mathf.PI) / 4.5f;

            return x < 0.5
                ? -(Mathf.Pow(2, 20 * x - 10) * Mathf.Sin((20 * x - 11.125f) * c5)) / 2
                : (Mathf.Pow(2, -20 * x + 10) * Mathf.Sin((20 * x - 11.125f) * c5)) / 2 + 1;
        }


        public static float easeInBounce(float x)
        {
            // Mirrors the out curve in both axes: easeInBounce(0.25) = 1 - easeOutBounce(0.75) ≈ 1
            // - 0.9727 ≈ 0.027.
            return 1 - easeOutBounce(1 - x);
        }

        public static float easeOutBounce(float x)
        {
            const float n1 = 7.5625f;
            const float d1 = 2.75f;

            // Four upward parabolas split at 1/2.75, 2/2.75 and 2.5/2.75; each later segment
            // starts and ends at 1 and dips to 0.75, 0.9375 and 0.984375 at its vertex, and the
            // first reaches 7.5625 / 7.5625 = 1 at x = 1/2.75.
            if (x < 1 / d1) {
                return n1 * x * x;
            } else if (x < 2 / d1) {
                // The assignment in (x -= k) runs before the right-hand x is read, so both factors
                // use the shifted x and the term is its square; e.g. x = 0.5 gives (0.5 - 0.5455)²
                // × 7.5625 + 0.75 ≈ 0.7656.
                return n1 * (x -= 1.5f / d1) * x + 0.75f;
            } else if (x < 2.5 / d1) {
                return n1 * (x -= 2.25f / d1) * x + 0.9375f;
            } else {
                return n1 * (x -= 2.625f / d1) * x + 0.984375f;
            }
        }

        public static float easeInOutBounce(float x)
        {
            // The first half is the in-bounce at half height and the second the out-bounce shifted
            // up by 0.5.
            return x < 0.5
                ? (1 - easeOutBounce(1 - 2 * x)) / 2
                : (1 + easeOutBounce(2 * x - 1)) / 2;
        }

        /// <summary>
        /// Mathf.InverseLerp clamps to 0..1 and returns 0 when valueMin equals valueMax, so the
        /// result stays between the result bounds; e.g. Remap(0, 10, 100, 200, 5) = 150 and a value
        /// of 15 gives 200.
        /// </summary>
        public static float Remap(float valueMin, float valueMax, float resultMin, float resultMax, float value)
        {
            float inverseLerp = Mathf.InverseLerp(valueMin, valueMax, value);
            return Mathf.Lerp(resultMin, resultMax, inverseLerp);
        }

        /// <summary>
        /// The same clamped mapping, lerping each color channel including alpha.
        /// </summary>
        public static Color Remap(float valueMin, float valueMax, Color resultMin, Color resultMax, float value)
        {
            float inverseLerp = Mathf.InverseLerp(valueMin, valueMax, value);
            return Color.Lerp(resultMin, resultMax, inverseLerp);
        }

        public static Vector2 Remap(float valueMin, float valueMax, Vector2 resultMin, Vector2 resultMax, float value)
        {
            float inverseLerp = Mathf.InverseLerp(valueMin, valueMax, value);
            return Vector2.Lerp(resultMin, resultMax, inverseLerp);
        }

        public static Vector3 Remap(float valueMin, float valueMax, Vector3 resultMin, Vector3 resultMax, float value)
        {
            float inverseLerp = Mathf.InverseLerp(valueMin, valueMax, value);
            return Vector3.Lerp(resultMin, resultMax, inverseLerp);
        }

        /// <summary>
        /// value is a bit index from 0 to 31, not a mask; e.g. IsFlagSet(5, 2) tests 5 &amp; 4,
        /// which is non-zero, so it returns true.
        /// </summary>
        public static bool IsFlagSet(int flags, int value)
        {
            // First check invalid values
            if (value < 0 || value >= 32)
            {
                Debug.LogError("Invalid value");
                return false;
            }

            // 1 == 0001, 2 == 0010, 4 == 0100, 8 == 1000

            // Convert to 2**value
            value = 1 << value;

            // Get the flags anded with value
            return (flags & value) != 0;
        }

        /// <summary>
        /// AddFlagValue(5, 1) returns 5 | 2 = 7; an index of 31 sets the sign bit, making the
        /// result negative.
        /// </summary>
        public static int AddFlagValue(int flags, int value)
        {
            // First check invalid values
            if (value < 0 || value >= 32)
            {
                Debug.LogError("Invalid value");
                return flags;
            }

            // 1 == 0001, 2 == 0010, 4 == 0100, 8 == 1000

            // Convert to 2**value
            value = 1 << value;

            // Get the flags ored with value
            return flags | value;
        }

        /// <summary>
        /// Indices are applied in turn, and an out-of-range one is logged and skipped while the
        /// rest still apply.
        /// </summary>
        public static int AddFlagValues(int flags, params int[] values)
        {
            foreach (int value in values)
            {
                flags = AddFlagValue(flags, value);
            }
            return flags;
        }

        /// <summary>
        /// RemoveFlagValue(7, 1) gives 7 &amp; ~2 = 5, and clearing a bit that is not set leaves
        /// flags unchanged.
        /// </summary>
        public static int RemoveFlagValue(int flags, int value)
        {
            // First check invalid values
            if (value < 0 || value >= 32)
            {
                Debug.LogError("Invalid value");
                return flags;
            }

            // 1 == 0001, 2 == 0010, 4 == 0100, 8 == 1000

            // Convert to 2**value
            value = 1 << value;

            // Flip
            value = ~value;

            // Get the flags anded with value
            return flags & value;
        }

        public static int RemoveFlagValues(int flags, params int[] values)
        {
            foreach (int value in values)
            {
                flags = RemoveFlagValue(flags, value);
            }

            return flags;
        }

        /// <summary>
        /// CreateFlags(0, 3) returns 1 | 8 = 9.
        /// </summary>
        public static int CreateFlags(params int[] values)
        {
            int flagValue = 0;
            foreach (int val in values)
            {
                flagValue = AddFlagValue(flagValue, val);
            }

            return flagValue;
        }

        /// <summary>
        /// Convert.ToInt32 gives the enum member's numeric value, which is used as a bit index, so
        /// a member valued 3 tests the bit worth 8.
        /// </summary>
        public static bool IsFlagSet<T>(int flags, T value) where T : System.Enum
        {
            return IsFlagSet(flags, System.Convert.ToInt32(value));
        }

        /// <summary>
        /// Without an Enum constraint this accepts any T that Convert.ToInt32 can convert, such as
        /// an int or an enum member.
        /// </summary>
        public static int AddFlagValue<T>(int flags, T value)
        {
            return AddFlagValue(flags, System.Convert.ToInt32(value));

        }

        public static int RemoveFlagValue<T>(int flags, T value)
        {
            return RemoveFlagValue(flags, System.Convert.ToInt32(value));
        }

        public static int CreateFlags<T>(params T[] values)
        {
            int flagValue = 0;
            foreach (T val in values)
            {
                flagValue = AddFlagValue(flagValue, System.Convert.ToInt32(val));
            }

            return flagValue;
        }


        /// <summary>
        /// De Casteljau's method: each call lerps neighbouring points at time, leaving one fewer
        /// point, and recurses until two remain; Vector3.Lerp clamps time to 0..1. With (0,0,0),
        /// (1,2,0), (2,0,0) at 0.5, the first pass gives (0.5,1,0) and (1.5,1,0), then (1,1,0).
        /// </summary>
        public static Vector3 BezierPoint(float time, params Vector3[] points)
        {
            if (points == null)
            {
                Debug.LogError("Cannot calculate bezier point when points are null");
                return Vector3.zero;
            }

            if (points.Length == 0)
            {
                Debug.LogError("Cannot calculate bezier point with no points");
                return Vector3.zero;
            }

            // The error is logged, but the lone point is still returned.
            if (points.Length == 1)
            {
                Debug.LogError("Cannot calculate bezier point with one point");
                return points[0];
            }

            if (points.Length == 2)
            {
                return Vector3.Lerp(points[0], points[1], time);
            }

            Vector3[] bezierPoints = new Vector3[points.Length - 1];
            for (int i = 0; i < bezierPoints.Length; ++i)
            {
                bezierPoints[i] = Vector3.Lerp(points[i], points[i + 1], time);
            }

            return BezierPoint(time, bezierPoints);
        }
    }
}

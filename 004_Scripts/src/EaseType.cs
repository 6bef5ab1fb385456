/*
 * Each value joins a direction (the low two bits, 0-3) with an optional curve tag, and aliases
 * share values: Smooth, InOut and EaseInOut are all 3.
 */
namespace MiriNor
{
    /// <summary>
    /// Direction of an ease (bits 0-1). Members that name their own curve carry it as (CalculateType + 1) in bits 4 and up;
    /// FrankMath.CalcMethod reads both.
    /// </summary>
    public enum EaseType
    {
        Linear = 0,
        None = Linear,

        EaseIn = 1,
        In = EaseIn,
        easeIn = EaseIn,

        EaseOut = 2,
        Out = EaseOut,
        easeOut = EaseOut,

        EaseInOut = 3,
        InOut = EaseInOut,
        easeInOut = EaseInOut,
        Smooth = EaseInOut,
        SmoothStep = EaseInOut,

        /// <summary>
        /// Quad is 5, so its tag is 6 &lt;&lt; 4 = 96 and EaseInQuad is 96 | 1 = 97.
        /// </summary>
        EaseInQuad = (((int)CalculateType.Quad + 1) << 4) | EaseIn,
        EaseOutQuad = (((int)CalculateType.Quad + 1) << 4) | EaseOut,

        /// <summary>
        /// The +1 keeps Cubic (0) apart from no curve: Cubic_Out is (1 &lt;&lt; 4) | 2 = 18, while
        /// plain EaseOut stays 2.
        /// </summary>
        Cubic_Out = (((int)CalculateType.Cubic + 1) << 4) | EaseOut,
        Cubic_InOut = (((int)CalculateType.Cubic + 1) << 4) | EaseInOut,
        easeInOutCubic = Cubic_InOut,
        ParamCurve_3 = Cubic_InOut,
        ParamCurve_4 = (((int)CalculateType.Quart + 1) << 4) | EaseInOut,
        ParamCurve_5 = (((int)CalculateType.Quint + 1) << 4) | EaseInOut,

        InSine = (((int)CalculateType.Sine + 1) << 4) | EaseIn,
        OutSine = (((int)CalculateType.Sine + 1) << 4) | EaseOut,
        easeOutSine = OutSine,
        InOutSine = (((int)CalculateType.Sine + 1) << 4) | EaseInOut,
        SinInOut = InOutSine,
        Mild = InOutSine,

        EaseInBack = (((int)CalculateType.Back + 1) << 4) | EaseIn,
        /// <summary>
        /// Back is 8, so (9 &lt;&lt; 4) | 2 = 146.
        /// </summary>
        EaseOutBack = (((int)CalculateType.Back + 1) << 4) | EaseOut,
        OutBack = EaseOutBack,
        BackOut = EaseOutBack,
        easeOutBack = EaseOutBack,
    }
}

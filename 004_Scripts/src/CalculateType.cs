namespace MiriNor
{
    /// <summary>
    /// Curve of an ease (bits 0-3, used by FrankMath.CalcMethod) and the time base of a tween (bits 4-6, used by
    /// Coroutines and Awaitables). Members without curve bits use the default curve (Cubic).
    /// </summary>
    public enum CalculateType
    {
        Cubic = 0,
        Sine = 1,
        Quint = 2,
        Circ = 3,
        Elastic = 4,
        Quad = 5,
        Quart = 6,
        Expo = 7,
        Exponential = Expo,
        Back = 8,
        Bounce = 9,
        Linear = 10,

        /// <summary>
        /// Time-base values are multiples of 16 so they can be OR-ed with a curve, e.g. Unscaled |
        /// Quint = 32 + 2 = 34.
        /// </summary>
        Scaled = 1 << 4,
        TimeDelta = Scaled,
        Deltatime = Scaled,
        Unscaled = 2 << 4,
        UnScaled = Unscaled,
        LateUpdate = 3 << 4,
        FixedUpdate = 4 << 4,
        Physics = FixedUpdate,

        /// <summary>
        /// These occupy bits 7-9 (128 to 896), clear of the curve and time-base bits.
        /// </summary>
        Local = 1 << 7,
        World = 2 << 7,
        Slope = 3 << 7,
        Smart = 4 << 7,
        Absolute = 5 << 7,
        Custom = 6 << 7,
        HeightPercentage = 7 << 7,
    }
}

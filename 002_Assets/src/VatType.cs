namespace SELTAVEL
{
    /// <summary>API-compatible enum for VatType_Enum.</summary>
    public enum VatType
    {
        /// <summary>
        /// NONE is zero, so an unset VatType field holds NONE.
        /// </summary>
        NONE = 0,
        Nine = 1,
        TwentyOne = 2,
        TwentyOneTwoThirds = 3
    }
}

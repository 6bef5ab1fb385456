namespace SELTAVEL
{
    /// <summary>API-compatible enum for MortgagePhase_Enum.</summary>
    public enum MortgagePhase
    {
        /// <summary>
        /// NONE is the zero default, so an unset phase reads as none rather than as Open.
        /// </summary>
        NONE = 0,
        Open = 1,
        Repaying = 2,
        Closed = 3
    }
}

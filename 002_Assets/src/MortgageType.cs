namespace SELTAVEL
{
    /// <summary>API-compatible enum for MortgageType_Enum.</summary>
    public enum MortgageType
    {
        /// <summary>
        /// NONE is the zero default; Annuity is the only real mortgage type.
        /// </summary>
        NONE = 0,
        Annuity = 1
    }
}

namespace SELTAVEL
{
    /// <summary>API-compatible enum for LetterStatus_Enum.</summary>
    public enum LetterStatus
    {
        NONE = 0,
        /// <summary>
        /// NotDelivered is another name for NONE, so both are 0 and compare equal. ToString of 0
        /// may return either name.
        /// </summary>
        NotDelivered = NONE,
        Delivered = 1,
        Read = 2
    }
}

namespace SELTAVEL
{
    /// <summary>API-compatible enum for StorageType_Enum.</summary>
    public enum StorageType
    {
        NONE = 0,
        /// <summary>
        /// Alias sharing value 0, so NONE and None are one member.
        /// </summary>
        None = NONE,
        Hay = 1,
        Straw = 2
    }
}

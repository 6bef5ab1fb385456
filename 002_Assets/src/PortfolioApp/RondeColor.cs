namespace SELTAVEL.PortfolioApp
{
    /// <summary>Result colour of one assessment round (White: not graded yet).</summary>
    public enum RondeColor
    {
        /// <summary>
        /// Zero value, so a default or unassigned RondeColor reads as White.
        /// </summary>
        White = 0,
        Red = 1,
        Yellow = 2,
        Green = 3
    }
}

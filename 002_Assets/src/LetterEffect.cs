namespace SELTAVEL
{
    /// <summary>API-compatible enum for LetterEffect_Enum.</summary>
    public enum LetterEffect
    {
        /// <summary>
        /// The numbers are set explicitly. Renumbering would change what any stored integer maps
        /// to.
        /// </summary>
        NONE = 0,
        Reward_Money = 1,
        Reward_TalentPoints = 2
    }
}

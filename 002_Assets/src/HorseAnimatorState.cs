namespace SELTAVEL
{
    /// <summary>Values of the horse Animator's "State" and "LastState" parameters.</summary>
    public enum HorseAnimatorState
    {
        /// <summary>
        /// The Animator reads these numbers, so existing values must stay fixed.
        /// </summary>
        Move = 0,
        MoveIn = 1,
        Fly = 2,
        Eat = 3,
        HeadShake = 4
    }
}

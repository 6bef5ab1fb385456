/*
 * Six comparison kinds: equality, inequality and the four ordering comparisons.
 */
namespace SELTAVEL
{
    public enum QuestValueCheck
    {
        Equal = 0,
        NotEqual = 1,
        Less = 2,
        EqualOrLess = 3,
        Greater = 4,
        EqualOrGreater = 5
    }
}

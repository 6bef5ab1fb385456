/*
 * One-row layout: IsHorizontal is true, so children are placed left to right.
 */
namespace MiriNor
{
    public class SimpleHorizontalLayoutGroup : SimpleOneDimensionalLayout
    {
        protected override bool IsHorizontal => true;
    }
}

/*
 * One-column layout: IsHorizontal is false, so children stack top to bottom.
 */
namespace MiriNor
{
    public class SimpleVerticalLayoutGroup : SimpleOneDimensionalLayout
    {
        protected override bool IsHorizontal => false;
    }
}

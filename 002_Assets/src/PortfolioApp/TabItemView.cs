/*
 * Declares TabItemView, a plain class with no members and no base type.
 */
namespace SELTAVEL.PortfolioApp
{
    public class TabItemView
    {
    }
}

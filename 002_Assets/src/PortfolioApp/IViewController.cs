namespace SELTAVEL.PortfolioApp
{
    /// <summary>Marks a component that drives one or more views.</summary>
    public interface IViewController
    {
    }
}

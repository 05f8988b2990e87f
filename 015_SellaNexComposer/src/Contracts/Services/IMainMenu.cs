namespace SellaNex.Composer.Contracts.Services
{
    /// <summary>
    /// The composer's main menu, whose items the main menu service fills.
    /// </summary>
    public interface IMainMenu
    {
    }
}

namespace SellaNex.Composer.Utilities
{
    /// <summary>
    /// An export that CompositionStarter.Compose tells, through Composed, that the container has
    /// been composed.
    /// </summary>
    public interface IComposable
    {
        void Composed();
    }
}

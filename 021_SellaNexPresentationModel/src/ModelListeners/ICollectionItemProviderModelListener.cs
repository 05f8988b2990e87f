namespace SellaNex.Presentation.Model.ModelListeners
{
    /// <summary>
    /// Listener on a collection item provider; providers of a given kind add their own changes.
    /// </summary>
    public interface ICollectionItemProviderModelListener
    {
    }
}

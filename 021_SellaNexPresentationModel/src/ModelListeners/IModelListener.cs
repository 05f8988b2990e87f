namespace SellaNex.Presentation.Model.ModelListeners
{
    /// <summary>
    /// Any listener a model notifies through its ModelListener property; the model casts it to the
    /// listener interface of its own kind (composite, visual, space...) before notifying.
    /// </summary>
    public interface IModelListener
    {
    }
}

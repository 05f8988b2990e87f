namespace SellaNex.Presentation.Model.ModelListeners
{
    /// <summary>
    /// Listener on a resource; resource changes reach it through the model tree events.
    /// </summary>
    public interface IResourceModelListener
    {
    }
}

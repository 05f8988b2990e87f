/*
 * Extends the collection-item-provider listener with a callback carrying the old and new
 * ContainableVisualModel.
 */
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Presentation.Model.ModelListeners
{
    public interface IVisualCollectionItemProviderModelListener : ICollectionItemProviderModelListener
    {
        void NotifyVisualChanged(ContainableVisualModel refOldValue, ContainableVisualModel refNewValue);
    }
}

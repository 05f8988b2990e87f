/*
 * Extends the containable-visual listener with callbacks for a provider added at an index and for
 * a provider removed.
 */
using SellaNex.Presentation.Model.CollectionItemProviders;

namespace SellaNex.Presentation.Model.ModelListeners
{
    public interface ICollectionModelListener : IContainableVisualModelListener
    {
        void NotifyProviderAdded(int nIndex, CollectionItemProviderModel refProviderModel);
        void NotifyProviderRemoved(CollectionItemProviderModel refAttachmentModel);
    }
}

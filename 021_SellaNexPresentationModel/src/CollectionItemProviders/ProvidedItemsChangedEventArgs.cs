/*
 * Event arguments for the directly routed ProvidedItemsChanged tree event. The provider whose
 * items changed is passed as the event source and is also exposed as Provider.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Presentation.Model.CollectionItemProviders
{
    public class ProvidedItemsChangedEventArgs : IFWTreeEventArgs
    {
        public static IFWTreeEvent ProvidedItemsChangedEvent = new IFWTreeEvent("ProvidedItemsChanged", IFWRoutingMode.Direct);

        public CollectionItemProviderModel Provider { get; protected set; }

        public ProvidedItemsChangedEventArgs(CollectionItemProviderModel refProvider)
            : base(ProvidedItemsChangedEvent, refProvider)
        {
            Provider = refProvider;
        }
    }
}

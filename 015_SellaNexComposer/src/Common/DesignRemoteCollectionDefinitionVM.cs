/*
 * Wraps a remote collection model as a containable visual; the base classes resolve its container
 * and its collection part view.
 */
using SellaNex.Presentation.Model.Remoting;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DesignRemoteCollectionDefinitionVM : DesignRemoteContainableVisualDefinitionVM
    {
        public DesignRemoteCollectionDefinitionVM(IIFWServicesLocator refServicesLocator, RemoteCollectionModel refRemoteCollection)
            : base(refServicesLocator, refRemoteCollection)
        {
        }
    }
}

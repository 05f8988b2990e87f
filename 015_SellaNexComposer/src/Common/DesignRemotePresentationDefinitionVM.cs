/*
 * Wraps a remote presentation model in a composite definition, so the base creates and releases
 * its temporary runtime instance.
 */
using SellaNex.Presentation.Model.Remoting;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DesignRemotePresentationDefinitionVM : DesignRemoteCompositeDefinitionVM
    {
        public DesignRemotePresentationDefinitionVM(IIFWServicesLocator refServicesLocator, RemotePresentationModel refRemotePresentation)
            : base(refServicesLocator, refRemotePresentation)
        {
        }
    }
}

/*
 * Wraps a remote space model as a visual definition; the base resolves its part view from the
 * screen view infos.
 */
using SellaNex.Presentation.Model.Remoting;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DesignRemoteSpaceDefinitionVM : DesignRemoteVisualDefinitionVM
    {
        public DesignRemoteSpaceDefinitionVM(IIFWServicesLocator refServicesLocator, RemoteSpaceModel refRemoteSpace)
            : base(refServicesLocator, refRemoteSpace)
        {
        }
    }
}

/*
 * Wraps a remote layer model as a visual definition; the base looks up its part view through the
 * collection view infos.
 */
using SellaNex.Presentation.Model.Remoting;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DesignRemoteLayerDefinitionVM : DesignRemoteVisualDefinitionVM
    {
        public DesignRemoteLayerDefinitionVM(IIFWServicesLocator refServicesLocator, RemoteLayerModel refRemoteLayer)
            : base(refServicesLocator, refRemoteLayer)
        {
        }
    }
}

/*
 * Registers the "MediaKitVideo" view name and inherits all behavior unchanged from
 * DesignDefaultVideoViewVM, passing the services locator straight through.
 */
namespace SellaNex.Composer.Extension.DotNet
{
    using SellaNex.Composer.Extensibility.Attributes;
    using SellaNex.ServicesLocator.Interfaces;

    [DesignPartAssetViewDefinition(View = "MediaKitVideo")]
    public class DesignMediaKitVideoViewVM : DesignDefaultVideoViewVM
    {
        public DesignMediaKitVideoViewVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        {
        }
    }
}

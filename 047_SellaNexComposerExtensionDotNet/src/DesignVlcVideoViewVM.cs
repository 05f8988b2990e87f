/*
 * Registers a design view model for the "VlcVideo" asset view. It adds no members, so everything,
 * including its panel layout and triggers, comes from DesignDefaultVideoViewVM.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.SystemCore.Reflection;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartAssetViewDefinition(View = "VlcVideo")]
    public class DesignVlcVideoViewVM : DesignDefaultVideoViewVM
    {
        #region constructors

        public DesignVlcVideoViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        #endregion
    }
}

using SellaNex.Assets.AssetViews.DotNet.ViewModels;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Macros.Common.Rational.Actions.VideoAction;
using SellaNex.Macros.Common.Rational.Parameters.Videos.DefaultVideo;
using SellaNex.Macros.Common.Rational.Parameters.Videos.VlcVideo;
using SellaNex.Macros.Common.Rational.Triggers;
using SellaNex.Macros.Common.Rational.Triggers.VideoEvents;
using SellaNex.SystemCore.Reflection;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Binds the "VlcWebcam" view name to the default video definition. Every property, trigger and
    /// layout is inherited unchanged from DesignDefaultVideoViewVM.
    /// </summary>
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

using System;
using SellaNex.Common;
using System.Windows;
using SellaNex.Assets.Common;

namespace SellaNex.Assets.Common
{
    #region Icons
    /// <summary>
    /// Icon definition repository.
    /// </summary>
    public static class IFWDeepZoomIcons
    {
        /// <summary>
        /// Deep zoom icon
        /// </summary>
        public static IFWIcon DeepZoom = new IFWIcon
        {
            Small = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_deepzoom_32_idle.png", UriKind.RelativeOrAbsolute),
            Large = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_deepzoom_96_idle.png", UriKind.RelativeOrAbsolute),
        };

    }
    #endregion Icons
}

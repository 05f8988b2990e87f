using System;
using SellaNex.Common;

namespace SellaNex.Assets.Web.Common
{
    #region Icons
    /// <summary>
    /// Icon definition repository.
    /// </summary>
    public static class IFWWebAssetsIcons
    {
        /// <summary>
        /// Flash icon
        /// </summary>
        public static IFWIcon Flash = new IFWIcon
        {
            Small = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_flash_32_idle.png", UriKind.RelativeOrAbsolute),
            Large = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_flash_96_idle.png", UriKind.RelativeOrAbsolute),
        };
        /// <summary>
        /// WebBrowser icon
        /// </summary>
        public static IFWIcon WebBrowser = new IFWIcon
        {
            Small = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_browser_32_idle.png", UriKind.RelativeOrAbsolute),
            Large = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_browser_96_idle.png", UriKind.RelativeOrAbsolute),
        };
    }
    #endregion Icons
}

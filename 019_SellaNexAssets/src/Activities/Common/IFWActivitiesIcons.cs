using System;
using SellaNex.Common;

namespace SellaNex.Assets.Activities.Common
{
    #region Icons
    /// <summary>
    /// Icon definition repository.
    /// </summary>
    public static class IFWActivitiesIcons
    {
        /// <summary>
        /// Usb export icon
        /// </summary>
        public static IFWIcon UsbExport = new IFWIcon
        {
            Small = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_usb_export_32_idle.png", UriKind.RelativeOrAbsolute),
            Large = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_usb_export_96_idle.png", UriKind.RelativeOrAbsolute),
        };

    }
    #endregion Icons

}

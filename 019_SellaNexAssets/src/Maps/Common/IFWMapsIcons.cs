using SellaNex.Common;
using SellaNex.Maps;
using System;

namespace SellaNex.Assets.Maps.Common
{
    #region Icons
    /// <summary>
    /// Icon definition repository.
    /// </summary>
    public static class IFWMapsIcons
    {
        /// <summary>
        /// Map icon
        /// </summary>
        public static IFWIcon Map = new IFWIcon
        {
            Small = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_map_32_idle.png", UriKind.RelativeOrAbsolute),
            Large = new Uri(@"pack://application:,,,/EvsaRa.Extensions;Component/Resources/Icons/ipc_ico_asset_map_96_idle.png", UriKind.RelativeOrAbsolute),
        };
    }
    #endregion Icons
}

/*
 * Icon set whose constructor assigns the USBExportIcon names at small, default and big sizes, plus
 * their Over names, to the IconsSetDefinition properties.
 */
using SellaNex.Composer.Common.Infos;

namespace SellaNex.Composer.Assets.AssetView
{
    public class ExportToUSBIconDefinition : IconsSetDefinition
    {
        public ExportToUSBIconDefinition()
        {
            base.SmallIcon = "SmallUSBExportIcon";
            base.SmallIconOver = "SmallUSBExportIconOver";
            base.Icon = "USBExportIcon";
            base.IconOver = "USBExportIcon";
            base.BigIcon = "BigUSBExportIcon";
            base.BigIconOver = "BigUSBExportIconOver";
        }
    }
}

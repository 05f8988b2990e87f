/*
 * Defines the "Asset Grid" icon set: the constructor assigns its small, big and default icon
 * strings and the "Over" counterpart of each.
 */
using SellaNex.Composer.Common.Infos;

namespace SellaNex.Composer.Extension.DotNet
{
    public class AssetGridIconDefinition : IconsSetDefinition
    {
        public AssetGridIconDefinition()
        {
            this.Name = "Asset Grid";
            this.SmallIcon = "SmallIFWPelliculeIcon";
            this.SmallIconOver = "SmallIFWPelliculeIconOver";
            this.BigIcon = "BigIFWPelliculeIcon";
            this.BigIconOver = "BigIFWPelliculeIconOver";
            this.Icon = "IFWPelliculeIcon";
            this.IconOver = "IFWPelliculeIconOver";
        }
    }
}

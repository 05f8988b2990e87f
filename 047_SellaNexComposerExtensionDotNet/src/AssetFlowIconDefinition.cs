/*
 * Defines the "Asset Flow" icon set: the constructor sets the inherited name and six icon strings,
 * one each for small, big and default size, each paired with an "Over" variant.
 */
using SellaNex.Composer.Common.Infos;

namespace SellaNex.Composer.Extension.DotNet
{
    public class AssetFlowIconDefinition : IconsSetDefinition
    {
        public AssetFlowIconDefinition()
        {
            this.Name = "Asset Flow";
            this.SmallIcon = "SmallIFWAssetConveyorIcon";
            this.SmallIconOver = "SmallIFWAssetConveyorIconOver";
            this.BigIcon = "BigIFWAssetConveyorIcon";
            this.BigIconOver = "BigIFWAssetConveyorIconOver";
            this.Icon = "IFWAssetConveyorIcon";
            this.IconOver = "IFWAssetConveyorIconOver";
        }
    }
}

/*
 * Icon set whose constructor assigns the six IFWHTML5GreyboxIcon names (small, default and big,
 * each with an Over variant) to the IconsSetDefinition properties.
 */
using SellaNex.Composer.Common.Infos;
using System.Windows;

namespace SellaNex.Composer.Assets.AssetView
{
    public class HTML5GreyboxIconDefinition : IconsSetDefinition
    {
        public HTML5GreyboxIconDefinition()
        {
            base.SmallIcon = "SmallIFWHTML5GreyboxIcon";
            base.SmallIconOver = "SmallIFWHTML5GreyboxIconOver";
            base.Icon = "IFWHTML5GreyboxIcon";
            base.IconOver = "IFWHTML5GreyboxIconOver";
            base.BigIcon = "BigIFWHTML5GreyboxIcon";
            base.BigIconOver = "BigIFWHTML5GreyboxIconOver";
        }
    }
}

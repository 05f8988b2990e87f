/*
 * Icon set whose constructor assigns the six IFWImageIcon names (small, default and big, each with
 * an Over variant) to the IconsSetDefinition properties.
 */
using SellaNex.Composer.Common.Infos;
using System.Windows;

namespace SellaNex.Composer.Extension.DotNet
{
    public class ImageIconDefinition : IconsSetDefinition
    {
        public ImageIconDefinition()
        {
            base.SmallIcon = "SmallIFWImageIcon";
            base.SmallIconOver = "SmallIFWImageIconOver";
            base.Icon = "IFWImageIcon";
            base.IconOver = "IFWImageIconOver";
            base.BigIcon = "BigIFWImageIcon";
            base.BigIconOver = "BigIFWImageIconOver";
        }
    }
}

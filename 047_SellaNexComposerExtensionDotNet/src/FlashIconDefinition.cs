/*
 * Icon set whose constructor assigns the six IFWFlashIcon names (small, default and big, each with
 * an Over variant) to the IconsSetDefinition properties.
 */
using SellaNex.Composer.Common.Infos;
using System.Windows;

namespace SellaNex.Composer.Extension.DotNet
{
    public class FlashIconDefinition : IconsSetDefinition
    {
        public FlashIconDefinition()
        {
            base.SmallIcon = "SmallIFWFlashIcon";
            base.SmallIconOver = "SmallIFWFlashIconOver";
            base.Icon = "IFWFlashIcon";
            base.IconOver = "IFWFlashIconOver";
            base.BigIcon = "BigIFWFlashIcon";
            base.BigIconOver = "BigIFWFlashIconOver";
        }

    }
}

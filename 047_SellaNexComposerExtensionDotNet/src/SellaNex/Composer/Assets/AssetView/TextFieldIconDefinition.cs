/*
 * Icon set whose constructor assigns the six IFWTextFieldIcon names (small, default and big, each
 * with an Over variant) to the IconsSetDefinition properties.
 */
using SellaNex.Composer.Common.Infos;
using System.Windows;

namespace SellaNex.Composer.Assets.AssetView
{
    public class TextFieldIconDefinition : IconsSetDefinition
    {
        public TextFieldIconDefinition()
        {
            base.SmallIcon = "SmallIFWTextFieldIcon";
            base.SmallIconOver = "SmallIFWTextFieldIconOver";
            base.Icon = "IFWTextFieldIcon";
            base.IconOver = "IFWTextFieldIconOver";
            base.BigIcon = "BigIFWTextFieldIcon";
            base.BigIconOver = "BigIFWTextFieldIconOver";
        }
    }
}

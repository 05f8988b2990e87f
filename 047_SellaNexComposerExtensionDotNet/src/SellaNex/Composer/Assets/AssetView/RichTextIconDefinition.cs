/*
 * Icon set whose constructor assigns the six IFWHtmlTextIcon names (small, default and big, each
 * with an Over variant) to the IconsSetDefinition properties.
 */
using SellaNex.Composer.Common.Infos;
using System.Windows;

namespace SellaNex.Composer.Assets.AssetView
{
    public class RichTextIconDefinition : IconsSetDefinition
    {
        public RichTextIconDefinition()
        {
            base.SmallIcon = "SmallIFWHtmlTextIcon";
            base.SmallIconOver = "SmallIFWHtmlTextIconOver";
            base.Icon = "IFWHtmlTextIcon";
            base.IconOver = "IFWHtmlTextIconOver";
            base.BigIcon = "BigIFWHtmlTextIcon";
            base.BigIconOver = "BigIFWHtmlTextIconOver";
        }
    }
}

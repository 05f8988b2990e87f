/*
 * Three icon sets for asset views: deep zoom, default text and document. Each constructor assigns
 * small, default and big icon names, each with its Over variant, to the IconsSetDefinition
 * properties.
 */
using SellaNex.Composer.Common.Infos;
using System.Windows;

namespace SellaNex.Composer.Assets.AssetView
{
    public class DeepZoomIconDefinition : IconsSetDefinition
    {
        public DeepZoomIconDefinition()
        {
            base.SmallIcon = "SmallIFWDeepZoomIcon";
            base.SmallIconOver = "SmallIFWDeepZoomIconOver";
            base.Icon = "IFWDeepZoomIcon";
            base.IconOver = "IFWDeepZoomIconOver";
            base.BigIcon = "BigIFWDeepZoomIcon";
            base.BigIconOver = "BigIFWDeepZoomIconOver";
        }
    }

    /// <summary>
    /// Uses the IFWTextIcon names, which differ from the IFWHtmlTextIcon names that
    /// RichTextIconDefinition sets.
    /// </summary>
    public class DefaultTextIconDefinition : IconsSetDefinition
    {
        public DefaultTextIconDefinition()
        {
            base.SmallIcon = "SmallIFWTextIcon";
            base.SmallIconOver = "SmallIFWTextIconOver";
            base.Icon = "IFWTextIcon";
            base.IconOver = "IFWTextIconOver";
            base.BigIcon = "BigIFWTextIcon";
            base.BigIconOver = "BigIFWTextIconOver";
        }
    }

    /// <summary>
    /// Sets exactly the same six IFWXpsDocumentIcon names as BookIconDefinition, so both show
    /// identical icons.
    /// </summary>
    public class DocumentIconDefinition : IconsSetDefinition
    {

        public DocumentIconDefinition()
        {
            base.SmallIcon = "SmallIFWXpsDocumentIcon";
            base.SmallIconOver = "SmallIFWXpsDocumentIconOver";
            base.Icon = "IFWXpsDocumentIcon";
            base.IconOver = "IFWXpsDocumentIconOver";
            base.BigIcon = "BigIFWXpsDocumentIcon";
            base.BigIconOver = "BigIFWXpsDocumentIconOver";
        }
    }
}

/*
 * Two browsable interaction modes: the content one is shown as map pan and zoom, the web control
 * one as page pan and zoom.
 */
using System.ComponentModel;
using SellaNex.Attributes;

namespace SellaNex.Assets.Web.AssetViews
{
    public enum InteractionMode
    {
        [Description("Map pan and zoom")]
        [IFWComposer(DisplayedName = "Map pan and zoom", IsBrowsable = true)]
        InteractWithContent,
        [Description("Page pan and zoom")]
        [IFWComposer(DisplayedName = "Page pan and zoom", IsBrowsable = true)]
        InteractWithWebControl
    }   
}

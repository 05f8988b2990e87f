/*
 * Two idle image sources for video; each value carries a ComponentModel Description and a
 * different IFWComposer display name.
 */
using SellaNex.Attributes;
using System.ComponentModel;

namespace SellaNex.Assets.Medias.AssetViews
{
    public enum IFWVideoIdleImageType
    {
        [Description("Video frame")]
        [IFWComposer(DisplayedName = "Time in video", IsBrowsable = true)]
        VideoFrame,

        [Description("Image")]
        [IFWComposer(DisplayedName = "External image", IsBrowsable = true)]
        Image,
    }
}

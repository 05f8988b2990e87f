/*
 * Icon sets for webcam and YouTube assets. Each constructor assigns small, default and big icon
 * names, each with its Over variant, to the IconsSetDefinition properties.
 */
using SellaNex.Composer.Common.Infos;
using System.Windows;

namespace SellaNex.Composer.Assets.AssetView
{
    public class WebcamIconDefinition : IconsSetDefinition
    {
        public WebcamIconDefinition()
        {
            base.SmallIcon = "SmallIFWWebcamIcon";
            base.SmallIconOver = "SmallIFWWebcamIconOver";
            base.Icon = "IFWWebcamIcon";
            base.IconOver = "IFWWebcamIconOver";
            base.BigIcon = "BigIFWWebcamIcon";
            base.BigIconOver = "BigIFWWebcamIconOver";
        }
    }
    /// <summary>
    /// Uses the IFWYoutubeIcon names for all six slots.
    /// </summary>
    public class YoutubeIconDefinition : IconsSetDefinition
    {
        public YoutubeIconDefinition()
        {
            base.SmallIcon = "SmallIFWYoutubeIcon";
            base.SmallIconOver = "SmallIFWYoutubeIconOver";
            base.Icon = "IFWYoutubeIcon";
            base.IconOver = "IFWYoutubeIconOver";
            base.BigIcon = "BigIFWYoutubeIcon";
            base.BigIconOver = "BigIFWYoutubeIconOver";
        }
    }
}

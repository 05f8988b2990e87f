/*
 * Three icon sets for video and webcam assets. Each constructor assigns small, default and big
 * icon names, each with its Over variant, to the IconsSetDefinition properties.
 */
using SellaNex.Composer.Common.Infos;

namespace SellaNex.Composer.Assets.AssetView
{
    public class VideoIconDefinition : IconsSetDefinition
    {
        public VideoIconDefinition()
        {
            base.SmallIcon = "SmallIFWVideoIcon";
            base.SmallIconOver = "SmallIFWVideoIconOver";
            base.Icon = "IFWVideoIcon";
            base.IconOver = "IFWVideoIconOver";
            base.BigIcon = "BigIFWVideoIcon";
            base.BigIconOver = "BigIFWVideoIconOver";
        }
    }

    /// <summary>
    /// Sets the same six IFWVideoIcon names as VideoIconDefinition, so both show identical icons.
    /// </summary>
    public class VlcVideoIconDefinition : IconsSetDefinition
    {
        public VlcVideoIconDefinition()
        {
            SmallIcon = "SmallIFWVideoIcon";
            SmallIconOver = "SmallIFWVideoIconOver";
            Icon = "IFWVideoIcon";
            IconOver = "IFWVideoIconOver";
            BigIcon = "BigIFWVideoIcon";
            BigIconOver = "BigIFWVideoIconOver";
        }
    }

    /// <summary>
    /// Sets the same six IFWWebcamIcon names as WebcamIconDefinition, so both show identical icons.
    /// </summary>
    public class VlcWebcamIconDefinition : IconsSetDefinition
    {

        public VlcWebcamIconDefinition()
        {
            SmallIcon = "SmallIFWWebcamIcon";
            SmallIconOver = "SmallIFWWebcamIconOver";
            Icon = "IFWWebcamIcon";
            IconOver = "IFWWebcamIconOver";
            BigIcon = "BigIFWWebcamIcon";
            BigIconOver = "BigIFWWebcamIconOver";
        }
    }
}

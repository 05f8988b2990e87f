/*
 * Icon set whose constructor assigns the six IFWAudioIcon names (small, default and big, each with
 * an Over variant) to the IconsSetDefinition properties.
 */
using SellaNex.Composer.Common.Infos;
using System.Windows;
namespace SellaNex.Composer.Assets.AssetView
{
    public class AudioIconDefinition : IconsSetDefinition
    {
        public AudioIconDefinition()
        {
            base.SmallIcon = "SmallIFWAudioIcon";
            base.SmallIconOver = "SmallIFWAudioIconOver";
            base.Icon = "IFWAudioIcon";
            base.IconOver = "IFWAudioIconOver";
            base.BigIcon = "BigIFWAudioIcon";
            base.BigIconOver = "BigIFWAudioIconOver";
        }
    }
}

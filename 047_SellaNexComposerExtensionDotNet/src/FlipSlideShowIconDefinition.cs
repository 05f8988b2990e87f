/*
 * Defines the icon set shown as "Flip Chart": the constructor assigns its name and the small, big
 * and default icon strings, each with an "Over" counterpart.
 */
using SellaNex.Composer.Common.Infos;

namespace SellaNex.Composer.Extension.DotNet
{
    public class FlipSlideShowIconDefinition : IconsSetDefinition
    {
        public FlipSlideShowIconDefinition()
        {
            this.Name = "Flip Chart";
            this.SmallIcon = "SmallIFWSlideshowIcon";
            this.SmallIconOver = "SmallIFWSlideshowIconOver";
            this.BigIcon = "BigIFWSlideshowIcon";
            this.BigIconOver = "BigIFWSlideshowIconOver";
            this.Icon = "IFWSlideshowIcon";
            this.IconOver = "IFWSlideshowIconOver";
        }
    }
}

/*
 * Defines the "Carousel" icon set: the constructor sets the display name and a small, big and
 * default icon string, each with a matching "Over" string.
 */
using SellaNex.Composer.Common.Infos;

namespace SellaNex.Composer.Extension.DotNet
{
    public class CarouselIconDefinition : IconsSetDefinition
    {
        public CarouselIconDefinition()
        {
            this.Name = "Carousel";
            this.SmallIcon = "SmallIFWCarouselIcon";
            this.SmallIconOver = "SmallIFWCarouselIconOver";
            this.BigIcon = "BigIFWCarouselIcon";
            this.BigIconOver = "BigIFWCarouselIconOver";
            this.Icon = "IFWCarouselIcon";
            this.IconOver = "IFWCarouselIconOver";
        }
    }
}

/*
 * Icon set whose display name is "Slide Show". Its six icon strings use the KenBurnsSlideshow
 * spelling, so a lookup must match that spelling and not the class name.
 */
using SellaNex.Composer.Common.Infos;

namespace SellaNex.Composer.Extension.DotNet {
    public class KenBurnsSlideShowIconDefinition : IconsSetDefinition {
        public KenBurnsSlideShowIconDefinition() {
            Name = "Slide Show";
            SmallIcon = "SmallIFWKenBurnsSlideshowIcon";
            SmallIconOver = "SmallIFWKenBurnsSlideshowIconOver";
            BigIcon = "BigIFWKenBurnsSlideshowIcon";
            BigIconOver = "BigIFWKenBurnsSlideshowIconOver";
            Icon = "IFWKenBurnsSlideshowIcon";
            IconOver = "IFWKenBurnsSlideshowIconOver";
        }
    }
}

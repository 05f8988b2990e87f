/*
 * Icon set named "Wheel List", with a space: the constructor sets the inherited Name and the
 * small, big and plain icon strings plus their Over variants.
 */
using SellaNex.Composer.Common.Infos;

namespace SellaNex.Composer.Extension.DotNet {
    public class WheelListIconDefinition : IconsSetDefinition {
        public WheelListIconDefinition() {
            Name = "Wheel List";
            SmallIcon = "SmallIFWWheelListIcon";
            SmallIconOver = "SmallIFWWheelListIconOver";
            BigIcon = "BigIFWWheelListIcon";
            BigIconOver = "BigIFWWheelListIconOver";
            Icon = "IFWWheelListIcon";
            IconOver = "IFWWheelListIconOver";
        }
    }
}

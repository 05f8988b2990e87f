/*
 * Icon set named "Map": the constructor assigns the inherited Name and the small, big and plain
 * icon strings along with their Over variants.
 */
using SellaNex.Composer.Common.Infos;

namespace SellaNex.Composer.Extension.DotNet
{
    public class MapCollectionIconDefinition : IconsSetDefinition
    {
        public MapCollectionIconDefinition()
        {
            Name = "Map";
            SmallIcon = "SmallIFWMapIcon";
            SmallIconOver = "SmallIFWMapIconOver";
            BigIcon = "BigIFWMapIcon";
            BigIconOver = "BigIFWMapIconOver";
            Icon = "IFWMapIcon";
            IconOver = "IFWMapIconOver";
        }
    }
}

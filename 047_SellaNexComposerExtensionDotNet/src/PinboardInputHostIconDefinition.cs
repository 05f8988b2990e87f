/*
 * Icon set named "PinboardInputHost". It assigns exactly the same six icon strings as
 * ScatterViewIconDefinition, so the two differ only in Name.
 */
using SellaNex.Composer.Common.Infos;

namespace SellaNex.Composer.Extension.DotNet
{
    public class PinboardInputHostIconDefinition : IconsSetDefinition
    {
        public PinboardInputHostIconDefinition()
        {
            Name = "PinboardInputHost";
            SmallIcon = "SmallIFWScatterViewIcon";
            SmallIconOver = "SmallIFWScatterViewIconOver";
            BigIcon = "BigIFWScatterViewIcon";
            BigIconOver = "BigIFWScatterViewIconOver";
            Icon = "IFWScatterViewIcon";
            IconOver = "IFWScatterViewIconOver";
        }
    }
}

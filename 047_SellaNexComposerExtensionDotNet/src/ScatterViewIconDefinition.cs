/*
 * Icon set named "Pinboard", not after the class. Its six ScatterView icon strings are also used
 * by PinboardInputHostIconDefinition, so renaming them affects both.
 */
using SellaNex.Composer.Common.Infos;

namespace SellaNex.Composer.Extension.DotNet {
    public class ScatterViewIconDefinition : IconsSetDefinition {
        public ScatterViewIconDefinition() {
            Name = "Pinboard";
            SmallIcon = "SmallIFWScatterViewIcon";
            SmallIconOver = "SmallIFWScatterViewIconOver";
            BigIcon = "BigIFWScatterViewIcon";
            BigIconOver = "BigIFWScatterViewIconOver";
            Icon = "IFWScatterViewIcon";
            IconOver = "IFWScatterViewIconOver";
        }
    }
}

/*
 * Icon set named "Helix": the constructor fills the inherited Name and six icon strings, namely
 * small, big and plain, each with an Over variant.
 */
using SellaNex.Composer.Common.Infos;

namespace SellaNex.Composer.Extension.DotNet {
    public class HelixIconDefinition : IconsSetDefinition {
        public HelixIconDefinition() {
            Name = "Helix";
            SmallIcon = "SmallIFWHelixIcon";
            SmallIconOver = "SmallIFWHelixIconOver";
            BigIcon = "BigIFWHelixIcon";
            BigIconOver = "BigIFWHelixIconOver";
            Icon = "IFWHelixIcon";
            IconOver = "IFWHelixIconOver";
        }
    }
}

/*
 * Sets up the icon set for a group layout: the constructor gives the inherited Name the value
 * "Group" and assigns three icon strings, each paired with an Over variant.
 */
using SellaNex.Composer.Common.Infos;

namespace SellaNex.Composer.Extension.DotNet {
    public class GroupLayoutIconDefinition : IconsSetDefinition {
        public GroupLayoutIconDefinition() {
            Name = "Group";
            SmallIcon = "SmallIFWGroupLayoutIcon";
            SmallIconOver = "SmallIFWGroupLayoutIconOver";
            BigIcon = "BigIFWGroupLayoutIcon";
            BigIconOver = "BigIFWGroupLayoutIconOver";
            Icon = "IFWGroupLayoutIcon";
            IconOver = "IFWGroupLayoutIconOver";
        }
    }
}

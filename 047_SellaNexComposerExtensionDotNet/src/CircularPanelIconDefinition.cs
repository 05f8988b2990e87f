/*
 * Defines the "Circular Panel" icon set: the constructor assigns the name and six icon strings,
 * small, big and default, each with an "Over" entry.
 */
using SellaNex.Composer.Common.Infos;

namespace SellaNex.Composer.Extension.DotNet
{
    public class CircularPanelIconDefinition : IconsSetDefinition
    {
        public CircularPanelIconDefinition()
        {
            this.Name = "Circular Panel";
            this.SmallIcon = "SmallCircularPanelIcon";
            this.SmallIconOver = "SmallCircularPanelIconOver";
            this.BigIcon = "BigCircularPanelIcon";
            this.BigIconOver = "BigCircularPanelIcon";
            this.Icon = "CircularPanelIcon";
            this.IconOver = "CircularPanelIconOver";
        }
    }
}

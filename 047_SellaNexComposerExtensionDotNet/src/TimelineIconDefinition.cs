/*
 * Icon set named "Timeline": the constructor fills the inherited Name and six icon strings, small,
 * big and plain, each with an Over variant.
 */
using SellaNex.Composer.Common.Infos;

namespace SellaNex.Composer.Extension.DotNet {
    public class TimelineIconDefinition : IconsSetDefinition {
        public TimelineIconDefinition() {
            Name = "Timeline";
            SmallIcon = "SmallIFWTimelineIcon";
            SmallIconOver = "SmallIFWTimelineIconOver";
            BigIcon = "BigIFWTimelineIcon";
            BigIconOver = "BigIFWTimelineIconOver";
            Icon = "IFWTimelineIcon";
            IconOver = "IFWTimelineIconOver";
        }
    }
}

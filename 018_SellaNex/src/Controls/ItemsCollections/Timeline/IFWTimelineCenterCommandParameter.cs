/*
 * Plain settable data holder that pairs a target date with an inertia flag.
 */
using System;

namespace SellaNex.Controls.ItemsCollections.Timeline
{
    public class IFWTimelineCenterCommandParameter
    {
        public DateTime TargetedDate { get; set; }

        public bool UseInertia { get; set; }
    }
}

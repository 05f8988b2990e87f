/*
 * Event arguments carrying one DateTime change as a pair of read-only old and new values, both
 * fixed at construction.
 */
using System;

namespace SellaNex.Controls.ItemsCollections.Timeline
{
    public class DateTimeEventArgs : EventArgs
    {
        public readonly DateTime OldValue;
        public readonly DateTime NewValue;

        public DateTimeEventArgs( DateTime oldValue, DateTime newValue )
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }
    }
}

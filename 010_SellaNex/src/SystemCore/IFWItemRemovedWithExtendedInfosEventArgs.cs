/*
 * Event data that reports a removed item and the position it was reported at in the collection.
 */
using System;

namespace SellaNex.SystemCore
{
    public class IFWItemRemovedWithExtendedInfosEventArgs : EventArgs
    {
        public object Item { get; set; }
        public int Position { get; set; }

        public IFWItemRemovedWithExtendedInfosEventArgs(object refItem, int nPosition)
        {
            Item = refItem;
            Position = nPosition;
        }
    }

}

/*
 * Event data that reports an added item and the position it was reported at in the collection.
 */
using System;

namespace SellaNex.SystemCore
{
    public class IFWItemAddedWithExtendedInfosEventArgs : EventArgs
    {
        public object Item { get; set; }
        public int Position { get; set; }

        public IFWItemAddedWithExtendedInfosEventArgs(object refItem, int nPosition)
        {
            Item = refItem;
            Position = nPosition;
        }
    }
}

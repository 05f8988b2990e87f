using System;

namespace SellaNex.SystemCore
{
    /// <summary>
    /// Carries an added item and the index it was reported at.
    /// </summary>
    public class CALTATIXItemAddedWithExtendedInfosEventArgs : EventArgs
    {
        public object Item { get; set; }
        public int Position { get; set; }

        public CALTATIXItemAddedWithExtendedInfosEventArgs(object refItem, int nPosition)
        {
            Item = refItem;
            Position = nPosition;
        }
    }
}

/*
 * Defines a bubbling tree event argument that reports a removal as a start index plus the count of
 * removed items.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Contracts.EventArgs
{
    public class IFWDataRemovedEventArgs : IFWTreeEventArgs
    {
        /// <summary>
        /// A single static event instance identifies every removal notification; handlers can match
        /// on it or on EventType.
        /// </summary>
        public static IFWTreeEvent Event = new IFWTreeEvent(EventType, IFWRoutingMode.Bubbling);

        #region Event Constants
        /// <summary>
        /// This event type string identifies data removed.
        /// </summary>
        public const string EventType = "DataRemoved";
        #endregion

        #region Event args properties
        public long StartIndex
        {
            get;
            protected set;
        }
        public long RemovedItemsCount
        {
            get;
            protected set;
        } 
        #endregion

        #region Constructor
        /// <summary>
        /// StartIndex and RemovedItemsCount are copied unchecked, so a zero count or an index past
        /// the end is passed on to handlers as is.
        /// </summary>
        public IFWDataRemovedEventArgs(IFWTreeViewModel refSource, long nStartIndex, long nRemovedItemsCount)
                : base(Event, refSource)
        {
            StartIndex = nStartIndex;
            RemovedItemsCount = nRemovedItemsCount;
        } 
        #endregion
    }
}

/*
 * Defines a bubbling tree event argument that reports an insertion as a start index plus the
 * number of items added from there.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Contracts.EventArgs
{
    public class IFWDataAddedEventArgs : IFWTreeEventArgs
    {
        public static IFWTreeEvent Event = new IFWTreeEvent(EventType, IFWRoutingMode.Bubbling);

        #region Event Constants
        public const string EventType = "DataAdded";
        #endregion

        #region Event args properties
        public long StartIndex
        {
            get;
            protected set;
        }
        public long AddedItemsCount
        {
            get;
            protected set;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Both values are stored as given, with no range or sign check; for example, (src, 10, 3)
        /// describes three items added starting at index 10.
        /// </summary>
        public IFWDataAddedEventArgs(IFWTreeViewModel refSource, long nStartIndex, long nAddedItemsCount)
                : base(Event, refSource)
        {
            StartIndex = nStartIndex;
            AddedItemsCount = nAddedItemsCount;
        } 
        #endregion
    }
}

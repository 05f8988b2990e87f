/*
 * Defines a bubbling tree event argument that reports value changes within a range bounded by a
 * start index and an end index.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Contracts.EventArgs
{
    public class IFWDataValuesChangedEventArgs : IFWTreeEventArgs
    {
        public static IFWTreeEvent Event = new IFWTreeEvent(EventType, IFWRoutingMode.Bubbling);

        #region Event Constants
        public const string EventType = "DataModified";
        #endregion

        #region Event args properties
        public long StartIndex
        {
            get;
            protected set;
        }
        public long EndIndex
        {
            get;
            protected set;
        } 
        #endregion

        #region Constructor
        /// <summary>
        /// The constructor stores both bounds exactly as given and does not check that nStartIndex
        /// is not greater than nEndIndex.
        /// </summary>
        public IFWDataValuesChangedEventArgs(IFWTreeViewModel refSource, long nStartIndex, long nEndIndex)
                : base(Event, refSource)
        {
            StartIndex = nStartIndex;
            EndIndex = nEndIndex;
        } 
        #endregion
    }
}

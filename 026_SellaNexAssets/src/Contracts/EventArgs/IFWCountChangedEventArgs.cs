/*
 * Defines the routed tree event argument that carries a new item count. It is raised from a tree
 * view model and bubbles upward.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Contracts.EventArgs
{
    public class IFWCountChangedEventArgs : IFWTreeEventArgs
    {
        /// <summary>
        /// Event is shared by every instance and passed to the base constructor, so all count
        /// notifications use the same bubbling event.
        /// </summary>
        public static IFWTreeEvent Event = new IFWTreeEvent(EventType, IFWRoutingMode.Bubbling);

        #region Event Constants
        public const string EventType = "CountChanged";
        #endregion

        #region Event args properties
        public long Count
        {
            get;
            protected set;
        }
        #endregion

        #region Constructor
        public IFWCountChangedEventArgs(IFWTreeViewModel refSource, long nCount)
                : base(Event, refSource)
        {
            Count = nCount;
        } 
        #endregion
    }
}

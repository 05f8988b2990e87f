namespace SellaNex.Assets.Activities.DomainComponents
{
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Activities.Contracts;
    using SellaNex.Assets.DomainComponents;
    using SellaNex.MVVM.ViewModel.Attributes;
    using SellaNex.MVVM.ViewModel.TreeViewModel;

    /// <summary>
    /// Represents a view model implementing the <see cref="IIFWMessageBoxActivity"/> interface.
    /// </summary>
    [IFWDomainComponentDefinition(Name = "MessageBoxActivity",
        DefaultContractType = typeof(IIFWMessageBoxActivity))]
    public class IFWMessageBoxActivityDCVM : IFWActivityVM, IIFWMessageBoxActivity
    {
        #region Constructors

        /// <summary>
        /// A new message box activity starts out stopped, the same as the confirm activity.
        /// </summary>
        public IFWMessageBoxActivityDCVM()
        {
            Stop();
        }
        #endregion Constructors

        #region Events

        /// <summary>
        /// Event corresponding to the <see cref="Closed"/> event.
        /// </summary>
        /// <remarks>In normal conditions, should never be used.</remarks>
        public static IFWTreeEvent ClosedTreeEvent = new IFWTreeEvent("Closed", IFWRoutingMode.Direct);

        /// <summary>
        /// Occurs when the message box activity is closed
        /// </summary>
        public event IFWTreeEventHandler Closed
        {
            add
            {
                AddTreeEventHandler(ClosedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(ClosedTreeEvent, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="Closed"/> event.
        /// </summary>
        protected void RaiseClosed()
        {
            // CriticalDirect routing sends Closed only to the handlers registered on this
            // activity.
            RaiseEvent(new IFWTreeEventArgs(ClosedTreeEvent, this));
        }

        #endregion Events

        #region Methods

        /// <summary>
        /// Close this activity.
        /// </summary>
        public void Close()
        {
            // Closed is raised before Stop, so handlers still see the activity as running.
            RaiseClosed();
            Stop();
        }

        #endregion Methods
    }
}

namespace SellaNex.Assets.Activities.DomainComponents
{
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Activities.Contracts;
    using SellaNex.Assets.DomainComponents;
    using SellaNex.MVVM.Contracts;
    using SellaNex.MVVM.ViewModel.Attributes;
    using SellaNex.MVVM.ViewModel.TreeViewModel;

    /// <summary>
    /// Represents a view model implementing the <see cref="IIFWConfirmActivity"/> interface.
    /// </summary>
    [IFWDomainComponentDefinition(Name = "ConfirmActivity",
        DefaultContractType = typeof(IIFWConfirmActivity))]
    public class IFWConfirmActivityDCVM : IFWActivityVM, IIFWConfirmActivity
    {
        #region Constructors

        /// <summary>
        /// A new confirm activity starts out stopped and only runs once its base starts it.
        /// </summary>
        public IFWConfirmActivityDCVM()
        {
            // Stop comes from IFWActivityVM, so the base state must already be set up when this
            // constructor runs.
            Stop();
        }
        #endregion Constructors

        #region Events

        /// <summary>
        /// Event corresponding to the <see cref="Cancelled"/> event.
        /// </summary>
        /// <remarks>In normal conditions, should never be used.</remarks>
        public static IFWTreeEvent CancelledTreeEvent = new IFWTreeEvent("Cancelled", IFWRoutingMode.Direct);
        
        /// <summary>
        /// Occurs when the confirm activity is cancelled
        /// </summary>
        public event IFWTreeEventHandler Cancelled
        {
            add
            {
                // Handlers are kept in the tree event store under CancelledTreeEvent, not in a
                // delegate field.
                AddTreeEventHandler(CancelledTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(CancelledTreeEvent, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="Cancelled"/> event.
        /// </summary>
        protected void RaiseCancelled()
        {
            // The event is routed as CriticalDirect, so it goes straight to the handlers
            // registered on this activity.
            RaiseEvent(new IFWTreeEventArgs(CancelledTreeEvent, this));
        }

        /// <summary>
        /// Event corresponding to the <see cref="Validated"/> event.
        /// </summary>
        /// <remarks>In normal conditions, should never be used.</remarks>
        public static IFWTreeEvent ValidatedTreeEvent = new IFWTreeEvent("Validated", IFWRoutingMode.Direct);

        /// <summary>
        /// Occurs when the confirm activity is validated
        /// </summary>
        public event IFWTreeEventHandler Validated
        {
            add
            {
                AddTreeEventHandler(ValidatedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(ValidatedTreeEvent, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="Validated"/> event.
        /// </summary>
        protected void RaiseValidated()
        {
            RaiseEvent(new IFWTreeEventArgs(ValidatedTreeEvent, this));
        }

        #endregion Events

        #region Methods

        /// <summary>
        /// Cancels this activity.
        /// </summary>
        public void Cancel()
        {
            // Handlers run while the activity is still active, so they can still read its running
            // state before Stop ends it.
            RaiseCancelled();
            Stop();
        }

        /// <summary>
        /// Validates this activity.
        /// </summary>
        public void Validate()
        {
            // Validated is raised before Stop for the same reason as in Cancel; swapping the two
            // would show handlers an activity that has already stopped.
            RaiseValidated();
            Stop();
        }
        #endregion Methods
    }
}

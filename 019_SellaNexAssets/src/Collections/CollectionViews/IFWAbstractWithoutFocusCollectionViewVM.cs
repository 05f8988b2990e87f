/*
 * Abstract collection view model that adds backward and forward navigation to the index-based
 * collection base. Backward and Forward do not move anything themselves; each raises a plain CLR
 * request event so a subscriber can perform the move. The result is reported separately through
 * the public RaiseMovedBackward and RaiseMovedForward methods, which fire bubbling tree events.
 * Those tree events are keyed on two static descriptors that every instance shares.
 */
using System;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Assets.Composites;

namespace SellaNex.Assets.Collections.CollectionViews
{
    public abstract class IFWAbstractWithoutFocusCollectionViewVM : IFWAbstractIndexCollectionViewVM
    {
        #region Static Members

        /// <summary>
        /// A single descriptor is shared by all instances, and the add, remove and raise paths for
        /// MovedBackward all pass this same object.
        /// </summary>
        public static IFWTreeEvent MovedBackwardTreeEvent = new IFWDispatchableTreeEvent("MovedBackward", IFWRoutingMode.Bubbling, IFWDispatchingModes.DispatchedByList);
        public static IFWTreeEvent MovedForwardTreeEvent = new IFWDispatchableTreeEvent("MovedForward", IFWRoutingMode.Bubbling, IFWDispatchingModes.DispatchedByList);
        #endregion

        #region Event MovedBackward

        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when this Collection is moved backward.")]
        [IFWComposer(Category = "Collection", SubCategory = " ", Family = " ", DisplayedName = "Is moved backward", Description = "Raised when this Collection is moved backward.", IsBrowsable = true)]
        public virtual event IFWTreeEventHandler MovedBackward
        {
            // Handlers are kept by the tree-event mechanism under MovedBackwardTreeEvent rather
            // than in a delegate field of this class.
            add { this.AddTreeEventHandler(MovedBackwardTreeEvent, value); }
            remove { this.RemoveTreeEventHandler(MovedBackwardTreeEvent, value); }
        }

        public void RaiseMovedBackward()
        {
            // The args carry the descriptor, which sets bubbling routing, and this instance as the
            // source.
            this.RaiseEvent(new IFWTreeEventArgs(MovedBackwardTreeEvent, this));
        }
        #endregion

        #region Event GoToBackwardRequested
        /// <summary>
        /// Backing delegate for GoToBackwardRequested; it stays null until the first handler
        /// subscribes.
        /// </summary>
        private EventHandler goToBackwardRequested;

        public event EventHandler GoToBackwardRequested
        {
            add { goToBackwardRequested += value; }
            remove { goToBackwardRequested -= value; }
        }

        protected void RaiseGoToBackwardRequested()
        {
            // Raising is skipped when there are no subscribers, and null is passed as the
            // EventArgs, so handlers must not read their second argument.
            if(goToBackwardRequested != null)
                goToBackwardRequested(this,  null);
        }
        #endregion

        #region Event MovedForward
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when this Collection is moved forward.")]
        [IFWComposer(Category = "Collection", SubCategory = " ", Family = " ", DisplayedName = "Is moved forward", Description = "Raised when this Collection is moved forward.", IsBrowsable = true)]
        public virtual event IFWTreeEventHandler MovedForward
        {
            add { this.AddTreeEventHandler(MovedForwardTreeEvent, value); }
            remove { this.RemoveTreeEventHandler(MovedForwardTreeEvent, value); }
        }

        public void RaiseMovedForward()
        {
            this.RaiseEvent(new IFWTreeEventArgs(MovedForwardTreeEvent, this));
        }
        #endregion

        #region Event GoToForwardRequested
        /// <summary>
        /// Backing delegate for GoToForwardRequested, kept apart from the MovedForward tree event.
        /// </summary>
        private EventHandler goToForwardRequested;

        public event EventHandler GoToForwardRequested
        {
            add { goToForwardRequested += value; }
            remove { goToForwardRequested -= value; }
        }

        protected void RaiseGoToForwardRequested()
        {
            // Same null-guarded raise as the backward request, also passing null EventArgs.
            if (goToForwardRequested != null)
                goToForwardRequested(this, null);
        }
        #endregion

        # region Forward/Backward

        [IFWViewModelInterfaceMethodAttribute(Description = "Move backward.")]
        [IFWComposer(Category = "Collection", SubCategory = " ", Family = " ", DisplayedName = "Backward", Description = "Move backward.", IsBrowsable = true)]
        public virtual void Backward()
        {
            // No index changes here: only GoToBackwardRequested subscribers can act, so with none
            // attached the call does nothing.
            RaiseGoToBackwardRequested();
        }

        [IFWViewModelInterfaceMethodAttribute(Description = "Move forward.")]
        [IFWComposer(Category = "Collection", SubCategory = " ", Family = " ", DisplayedName = "Forward", Description = "Move forward.", IsBrowsable = true)]
        public virtual void Forward()
        {
            // Forward mirrors Backward and only raises GoToForwardRequested, which derived classes
            // can replace by overriding.
            RaiseGoToForwardRequested();
        }

        #endregion
    }
}

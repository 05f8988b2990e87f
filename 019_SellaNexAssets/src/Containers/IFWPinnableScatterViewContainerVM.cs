/*
 * Defines the pinnable scatter-view container view model, which inherits manipulation support and
 * adds a pinned/unpinned state. Setting IsPinned runs ValidateIsPinnedChange, stores the value and
 * calls HandleIsPinnedChanged, which raises the routed Pinned or Unpinned tree event. It then
 * sends the property-change notification and IsPinnedChanged. Two Uri properties hold the pin and
 * unpin button icons and follow the same validate, handle, notify, raise pattern. TurnPinModeOn
 * and TurnPinModeOff are composer-exposed actions that only assign IsPinned. The routed events are
 * identified by two static tree-event descriptors shared by all instances.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Common;
using SellaNex.MVVM.ViewModel.Attributes;
using System;
using System.ComponentModel;
using SellaNex.Attributes;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Containers.ContainerVariations;
using SellaNex.Assets.Containers.Variations;
using SellaNex.SystemCore.Reflection;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel;
using TreeViewModel = SellaNex.MVVM.ViewModel.TreeViewModel;
namespace SellaNex.Assets.Containers
{
    #region Container definition
    [IFWContainerDefinition(
        Name = "Pinnable scatter view container",
        Family = typeof(IIFWScatterViewContainerFamily),
        Variation = typeof(IIFWPinContainerVariation))]
    #endregion
    [IFWComposer(DisplayedName = "Pinnable",IsBrowsable = true,Description = "Toggle between Static (pinned) and Free (unpinned)")]
    /// <summary>
    /// IFWPinnableScatterViewContainerVM allows developers to set the default pin display mode for assets.
    /// Assets in the container will be either Pinned (non-moveable, non-rotatable or resizable) or Unpinned (with move, rotate and resize capabilities).
    /// </summary>
    public class IFWPinnableScatterViewContainerVM : IFWAbstractManipulableScatterViewContainerVM,IIFWPinContainerVariation
    {
        #region Constructors

        public IFWPinnableScatterViewContainerVM()
        {
            // Marks the content relation as Compatible, the same value the free scatter container
            // uses and the opposite of the static one.
            ContainerContentRelation = ContainerContentRelations.Compatible;
        }

        #endregion Constructors

        #region Cached Properties

        /// <summary>
        /// Defaults to false, so a new container starts unpinned. No Pinned or Unpinned event is
        /// raised for this initial state.
        /// </summary>
        protected bool m_refIsPinned;

        #endregion

        #region IIFWPinContainerVariation

        #region Proprietes

        #region IsPinned

        /// <summary>
        /// Gets or sets a value indicating if the container is in Static (pinned) mode
        /// </summary>
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWViewModelInterfaceProperty]
        [System.ComponentModel.Browsable(true)]
        public virtual bool IsPinned
        {
            get { return m_refIsPinned; }

            set
            {
                bool refOldValue = m_refIsPinned;
                // The default validation accepts only a real change. Assigning true while already
                // pinned leaves everything untouched and raises nothing.
                if (ValidateIsPinnedChange(refOldValue, value))
                {
                    this.m_refIsPinned = value;
                    // The tree event fires from inside this hook, so Pinned or Unpinned reaches
                    // handlers before the IsPinned property notification and before
                    // IsPinnedChanged.
                    HandleIsPinnedChanged(refOldValue, this.m_refIsPinned);
                    NotifyPropertyChanged("IsPinned");
                    RaiseIsPinnedChanged(refOldValue, this.m_refIsPinned);
                }
            }
        }

        #region IsPinned change event

        public event IFWPropertyChangedEventHandler<bool> IsPinnedChanged;

        /// <summary>
        /// A plain CLR event raised only on this instance, separate from the routed Pinned and
        /// Unpinned tree events that bubble through the tree.
        /// </summary>
        protected void RaiseIsPinnedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsPinnedChanged != null)
            {
                IsPinnedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion IsPinned change event

        #endregion

        #endregion Proprietes

        #region Abilities

        #region Pin button icon ability

        #region Pin button icon property

        [IFWComposer(IsBrowsable = true, Description = "Indicates pin button icon", DisplayedName = "Pin", Category = "Display buttons", Role = IFWComposerResourceRole.Image)]
        [IFWViewModelInterfaceProperty]
        public Uri PinButtonIcon
        {
            get
            {
                return m_refPinButtonIcon;
            }
            set
            {
                Uri refOldValue = m_refPinButtonIcon;
                // Uri's != operator compares by value. Assigning a new Uri instance for the same
                // address counts as no change and is ignored. Null to null is also ignored.
                if (ValidatePinButtonIconChange(refOldValue, value))
                {
                    m_refPinButtonIcon = value;
                    HandlePinButtonIconChanged(refOldValue, m_refPinButtonIcon);
                    NotifyPropertyChanged("PinButtonIcon");
                    RaisePinButtonIconChanged(refOldValue, m_refPinButtonIcon);
                }
            }
        }

        protected Uri m_refPinButtonIcon;

        #region PinButtonIcon change event

        public event IFWPropertyChangedEventHandler<Uri> PinButtonIconChanged;

        protected void RaisePinButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (PinButtonIconChanged != null)
            {
                PinButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        #endregion PinButtonIcon change event

        /// <summary>
        /// Overridable gate for icon changes. Returning false keeps the old icon and suppresses the
        /// notification and the event.
        /// </summary>
        protected virtual bool ValidatePinButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandlePinButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        #endregion Pin button icon property

        #endregion Pin button icon ability

        #region Unpin button icon ability

        #region Unpin button icon property

        [IFWComposer(IsBrowsable = true, Description = "Indicates unpin button icon", DisplayedName = "Unpin", Category = "Display buttons", Role = IFWComposerResourceRole.Image)]
        [IFWViewModelInterfaceProperty]
        public Uri UnpinButtonIcon
        {
            get
            {
                return m_refUnpinButtonIcon;
            }
            set
            {
                Uri refOldValue = m_refUnpinButtonIcon;
                // Same rule as the pin icon: only a value-different Uri, or a switch to or from
                // null, is stored and announced.
                if (ValidateUnpinButtonIconChange(refOldValue, value))
                {
                    m_refUnpinButtonIcon = value;
                    HandleUnpinButtonIconChanged(refOldValue, m_refUnpinButtonIcon);
                    NotifyPropertyChanged("UnpinButtonIcon");
                    RaiseUnpinButtonIconChanged(refOldValue, m_refUnpinButtonIcon);
                }
            }
        }

        protected Uri m_refUnpinButtonIcon;

        #region UnpinButtonIcon change event

        public event IFWPropertyChangedEventHandler<Uri> UnpinButtonIconChanged;

        protected void RaiseUnpinButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (UnpinButtonIconChanged != null)
            {
                UnpinButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        #endregion UnpinButtonIcon change event

        protected virtual bool ValidateUnpinButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleUnpinButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        #endregion Unpin button icon property

        #endregion Unpin button icon ability

        #endregion Abilities

        #region Events

        /// <summary>
        /// Raised when this asset has been pinned
        /// </summary>
        [IFWComposer(IsBrowsable = true, Description = "Raised when this asset has been pinned.", DisplayedName = "Is pinned", Category = "Container", SubCategory = "Pin", Family = " ")]
        [IFWViewModelInterfaceEvent(Description = "Raised when this asset has been pinned.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = TreeViewModel.IFWRoutingMode.Bubbling)]
        public event TreeViewModel.IFWTreeEventHandler Pinned
        {
            // Handlers are kept by the tree-event machinery under PinnedTreeEvent rather than in a
            // delegate field. Removing must pass the same delegate that was added.
            add
            {
                AddTreeEventHandler(PinnedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(PinnedTreeEvent, value);
            }
        }

        protected void RaisePinned()
        {
            // Raised only from HandleIsPinnedChanged when the new value is true. The event args
            // carry this container as the source.
            RaiseEvent(new TreeViewModel.IFWTreeEventArgs(PinnedTreeEvent, this));
        }

        /// <summary>
        /// Raised when this asset has been unpinned
        /// </summary>
        [IFWComposer(IsBrowsable = true, Description = "Raised when this asset has been unpinned.", DisplayedName = "Is unpinned", Category = "Container", SubCategory = "Pin", Family = " ")]
        [IFWViewModelInterfaceEvent(Description = "Raised when this asset has been unpinned.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = TreeViewModel.IFWRoutingMode.Bubbling)]
        public event TreeViewModel.IFWTreeEventHandler Unpinned
        {
            add
            {
                // Registered under UnpinnedTreeEvent, which, unlike PinnedTreeEvent, is a plain
                // tree event without the dispatch mode set.
                AddTreeEventHandler(UnpinnedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(UnpinnedTreeEvent, value);
            }
        }

        protected void RaiseUnpinned()
        {
            RaiseEvent(new TreeViewModel.IFWTreeEventArgs(UnpinnedTreeEvent, this));
        }

        #endregion Events

        #region Handlers

        /// <summary>
        /// Chooses the routed event from the new value: false to true raises Pinned, true to false
        /// raises Unpinned. A subclass that overrides this without calling base stops both routed
        /// events.
        /// </summary>
        protected virtual void HandleIsPinnedChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue == true)
            {
                RaisePinned();
            }
            else
            {
                RaiseUnpinned();
            }
        }

        /// <summary>
        /// Returns true only when the requested value differs from the current one. This keeps
        /// Pinned and Unpinned from being raised twice in a row.
        /// </summary>
        protected virtual bool ValidateIsPinnedChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        #endregion Handlers

        #region Actions

        /// <summary>
        /// If mode is in Unpin mode, set it to Pin mode.
        /// </summary>
        [IFWComposer(IsBrowsable = true, Description = "Turn Pin mode on.", DisplayedName = "Turn Pin mode on", Category = "Container", SubCategory = "Pin", Family = " ")]
        [IFWViewModelInterfaceMethod(Description = "Turn Pin mode on.")]
        public void TurnPinModeOn()
        {
            // If the container is already pinned, validation rejects the change and no event
            // fires.
            IsPinned = true;
        }

        /// <summary>
        /// If mode is in Pin mode, set it to Unpin mode.
        /// </summary>
        [IFWComposer(IsBrowsable = true, Description = "Turn Pin mode off.", DisplayedName = "Turn Pin mode off", Category = "Container", SubCategory = "Pin", Family = " ")]
        [IFWViewModelInterfaceMethod(Description = "Turn Pin mode off.")]
        public void TurnPinModeOff()
        {
            // Calling this on an unpinned container is a no-op, because the value does not change.
            IsPinned = false;
        }

        #endregion Actions

        /// <summary>
        /// Created once per type and shared by every instance. The Pinned descriptor bubbles and
        /// also carries a TUNNELINGUp dispatching mode, while Unpinned only bubbles.
        /// </summary>
        public static TreeViewModel.IFWTreeEvent PinnedTreeEvent = new IFWDispatchableTreeEvent("Pinned", TreeViewModel.IFWRoutingMode.Bubbling, IFWDispatchingModes.TUNNELINGUp);
        public static TreeViewModel.IFWTreeEvent UnpinnedTreeEvent = new TreeViewModel.IFWTreeEvent("Unpinned", TreeViewModel.IFWRoutingMode.Bubbling);

        #endregion IIFWPinContainerVariation
    }
}

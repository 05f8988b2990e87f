/*
 * A flip-chart variant of the slide-show collection view model that adds a tap-to-flip switch and
 * re-exposes inherited events and commands with flip-chart composer metadata. Setting
 * IsTapToFlipEnabled runs validate, store, handle, notify and raise in that order, and the handler
 * copies the value to each current child whose container is a flip-chart container.
 * OnCollectionChildVisualAdded copies the same value to children added later, so old and new
 * children stay in step. While the switch is on, ManageTapRecognition stops taps before the base
 * class sees them. The event overrides store handlers under tree-event keys owned by the abstract
 * scroll, focus and index view models, and the command overrides only call the base class.
 */
using System;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Visuals;
using SellaNex.Attributes;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Collections.CollectionAssetViews.Events;
using SellaNex.MVVM.ViewModel.Attributes;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Assets.Containers.ContainerFamilies;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// Links this view model to the flip-chart container family; only children whose container is a
    /// flip-chart container are updated by the tap-to-flip code below.
    /// </summary>
    [IFWCollectionViewDefinition(Name = "FlipChart", ContainerFamilyType = typeof(IIFWFlipChartContainerFamily))]
    [IFWComposerAttribute(DisplayedName = "Flip Chart", IsBrowsable = true)]
    public class IFWFlipSlideShowCollectionViewVM : IFWSlideShowCollectionViewVM
    {
        /// <summary>
        /// Indicates if flipchart will do a previous/next on a tap
        /// </summary>
        protected bool m_refIsTapToFlipEnabled = true;

        /// <summary>
        /// Starts as true. The setter does nothing unless the validator accepts the change, which
        /// by default means the value really differs, so assigning the current value raises neither
        /// property notification nor the typed event.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(Description = "Indicates if flipchart will do a previous/next on a tap", DisplayedName = "Tap item to flip", Category = "Behavior", SubCategory = "Item behavior", IsBrowsable = true)]
        public bool IsTapToFlipEnabled
        {
            get { return m_refIsTapToFlipEnabled; }
            set
            {
                // The old value is kept before the field is written so the handler and the typed
                // event both receive the pair, e.g. true then false when switching off.
                bool refOldValue = m_refIsTapToFlipEnabled;
                if (ValidateIsTapToFlipEnabledChange(refOldValue, value))
                {
                    // The field is written before the handler runs because the handler reads
                    // IsTapToFlipEnabled, not its argument; children are updated before any
                    // listener is notified.
                    m_refIsTapToFlipEnabled = value;
                    HandleIsTapToFlipEnabledChanged(refOldValue, m_refIsTapToFlipEnabled);
                    NotifyPropertyChanged("IsTapToFlipEnabled");
                    RaiseIsTapToFlipEnabledChanged(refOldValue, m_refIsTapToFlipEnabled);
                }
            }
        }

        /// <summary>
        /// Backing delegate for the typed change event; it is null while nobody is subscribed.
        /// </summary>
        private IFWPropertyChangedEventHandler<bool> IFWIsTapToFlipEnabledChangedEvent;
        public event IFWPropertyChangedEventHandler<bool> IsTapToFlipEnabledChanged
        {
            // Lock-free subscribe: combine the new handler onto a snapshot, then swap it in only
            // if the field still holds that snapshot; otherwise retry with the newer value, so
            // concurrent subscriptions are not lost.
            add
            {
                IFWPropertyChangedEventHandler<bool> refCurrentHandler = this.IFWIsTapToFlipEnabledChangedEvent;
                IFWPropertyChangedEventHandler<bool> refOldHandler;
                do
                {
                    refOldHandler = refCurrentHandler;
                    IFWPropertyChangedEventHandler<bool> refNewHandler = (IFWPropertyChangedEventHandler<bool>)System.Delegate.Combine(refOldHandler, value);
                    // CompareExchange writes only when the field still equals refOldHandler and
                    // always returns what it found, so a reference mismatch in the loop test means
                    // another thread won and the combine must be redone.
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange(ref this.IFWIsTapToFlipEnabledChangedEvent, refNewHandler, refOldHandler);
                }
                while (refCurrentHandler != (object)refOldHandler);
            }
            // Same compare-and-swap loop as add. Delegate.Remove drops the last matching
            // occurrence; removing a handler that was never added leaves the delegate unchanged,
            // and removing the only handler sets the field back to null.
            remove
            {
                IFWPropertyChangedEventHandler<bool> refCurrentHandler = this.IFWIsTapToFlipEnabledChangedEvent;
                IFWPropertyChangedEventHandler<bool> refOldHandler;
                do
                {
                    refOldHandler = refCurrentHandler;
                    IFWPropertyChangedEventHandler<bool> refNewHandler = (IFWPropertyChangedEventHandler<bool>)System.Delegate.Remove(refOldHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange(ref this.IFWIsTapToFlipEnabledChangedEvent, refNewHandler, refOldHandler);
                }
                while (refCurrentHandler != (object)refOldHandler);
            }
        }

        /// <summary>
        /// Sends this view model as sender with the old and new values; with no subscribers nothing
        /// is raised.
        /// </summary>
        protected void RaiseIsTapToFlipEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IFWIsTapToFlipEnabledChangedEvent != null)
                this.IFWIsTapToFlipEnabledChangedEvent(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Default rule accepts only a real change; an override that returns false skips the write,
        /// the child update and every notification.
        /// </summary>
        protected virtual bool ValidateIsTapToFlipEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }

        /// <summary>
        /// Pushes the current flag to child flip-chart containers; the arguments go unused by this
        /// base version.
        /// </summary>
        protected virtual void HandleIsTapToFlipEnabledChanged(bool refOldValue, bool refNewValue)
        {
            // With no collection or no child list the children are left as they are; children that
            // appear later get the flag from OnCollectionChildVisualAdded.
            if (Collection == null) return;
            if (Collection.ChildrenVisuals == null) return;

            // ToList takes a copy, so the loop walks a fixed list even if setting a container
            // property alters the live children.
            List<IFWContainableVisualVM> lstCollectionItems = Collection.ChildrenVisuals.ToList();
            foreach (var itemVisual in lstCollectionItems)
            {
                // Children with another container type, or none, fail the cast and are skipped.
                IFWFlipChartContainerVM container = itemVisual.ContainerInterface as IFWFlipChartContainerVM;
                if (container != null)
                    container.IsTapToFlipEnabled = IsTapToFlipEnabled;
            }
        }

        /// <summary>
        /// Handlers are kept under the scroll view model's tree-event key and routed in cascading
        /// mode; the override only adds flip-chart composer metadata.
        /// </summary>
        [IFWViewModelInterfaceTreeEventAttribute(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = "Raised when this Collection has been scrolled.")]
        [IFWComposerAttribute(Category = "Flip Chart", SubCategory = " ", Family = " ", DisplayedName = "Is scrolled", Description = "Raised when this Collection has been scrolled.", IsBrowsable = true)]
        public override event IFWTreeEventHandler Scrolled
        {
            add
            {
                AddTreeEventHandler(IFWAbstractScrollCollectionViewVM.ScrolledTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWAbstractScrollCollectionViewVM.ScrolledTreeEvent, value);
            }

        }

        /// <summary>
        /// Stored under the focus view model's next-item key with cascading routing.
        /// </summary>
        [IFWViewModelInterfaceTreeEventAttribute(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = "Raised when this Collection is moved to the next item.")]
        [IFWComposerAttribute(Category = "Flip Chart", SubCategory = " ", Family = " ", DisplayedName = "Is moved to next item", Description = "Raised when this Collection is moved to the next item.", IsBrowsable = true)]
        public override event IFWTreeEventHandler MovedToNext
        {
            add
            {
                AddTreeEventHandler(IFWAbstractFocusCollectionViewVM.MovedToNextTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWAbstractFocusCollectionViewVM.MovedToNextTreeEvent, value);
            }
        }

        /// <summary>
        /// Stored under the focus view model's previous-item key with cascading routing.
        /// </summary>
        [IFWViewModelInterfaceTreeEventAttribute(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = "Raised when this Collection is moved to the previous item.")]
        [IFWComposerAttribute(Category = "Flip Chart", SubCategory = " ", Family = " ", DisplayedName = "Is moved to the previous item", Description = "Raised when this Collection is moved to the previous item.", IsBrowsable = true)]
        public override event IFWTreeEventHandler MovedToPrevious
        {
            add
            {
                AddTreeEventHandler(IFWAbstractFocusCollectionViewVM.MovedToPreviousTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWAbstractFocusCollectionViewVM.MovedToPreviousTreeEvent, value);
            }
        }

        /// <summary>
        /// Stored under the index view model's last-item key with cascading routing.
        /// </summary>
        [IFWViewModelInterfaceTreeEventAttribute(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the last item has been reached.")]
        [IFWComposerAttribute(Category = "Flip Chart", SubCategory = " ", Family = " ", DisplayedName = "Last item is reached", Description = "Raised when the last item has been reached.", IsBrowsable = true)]
        public override event IFWTreeEventHandler LastItemReached
        {
            add
            {
                AddTreeEventHandler(IFWAbstractIndexCollectionViewVM.LastItemReachedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWAbstractIndexCollectionViewVM.LastItemReachedTreeEvent, value);
            }
        }

        /// <summary>
        /// Uses the typed reached-index handler; its key comes from the event-args class rather
        /// than a view model.
        /// </summary>
        [IFWViewModelInterfaceTreeEventAttribute(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the index in parameter has been reached.")]
        [IFWComposerAttribute(Category = "Flip Chart", SubCategory = " ", Family = " ", DisplayedName = "Reaches index", Description = "Raised when the index in parameter has been reached.", IsBrowsable = true)]
        public override event IFWReachedIndexTreeEventHandler ReachedIndex
        {
            add
            {
                AddTreeEventHandler(IFWReachedIndexTreeEventArgs.REACHED_INDEX, value);
            }

            remove
            {
                RemoveTreeEventHandler(IFWReachedIndexTreeEventArgs.REACHED_INDEX, value);
            }
        }

        /// <summary>
        /// Marked as an animated action that changes SelectedIndex; the work is done by the base
        /// class.
        /// </summary>
        [IFWViewModelInterfaceMethodAttribute(Description = "Scroll to an asset using its Name property.")]
        [IFWComposerAttribute(Category = "Flip Chart", SubCategory = " ", Family = " ", DisplayedName = "Scroll to an asset", Description = "Scroll to an asset using its Name property.", IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "SelectedIndex" })]
        public override void ScrollToAsset([IFWComposer(DisplayedName = "Asset name"), IFWViewModelInterfaceMethodArgument(Description = "Asset name")] string strAssetName)
        {
            base.ScrollToAsset(strAssetName);
        }
        
        /// <summary>
        /// Index defaults to 1 in the composer; the base class handles range and movement.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Scroll to an item using its index.")]
        [IFWComposerAttribute(Category = "Flip Chart", SubCategory = " ", Family = " ", DisplayedName = "Scroll to", Description = "Scroll to an item using its index.", IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "SelectedIndex" })]
        public override void ScrollTo([IFWViewModelInterfaceMethodArgument(Description = "Item index", DefaultValue = 1), IFWComposerAttribute(DisplayedName = "Index")] int nIndex)
        {
            base.ScrollTo(nIndex);
        }

        /// <summary>
        /// Overridden only to publish flip-chart metadata; behaviour is the base class's.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Close all opened collection items.")]
        [IFWComposerAttribute(Category = "Flip Chart", SubCategory = " ", Family = " ", DisplayedName = "Close all opened collection items", Description = "Close all opened collection items.", IsBrowsable = true)]
        public override void CloseAllOpenedCollectionItems()
        {
            base.CloseAllOpenedCollectionItems();
        }

        /// <summary>
        /// The composer limits orientation to 0 through 360 in steps of 1; position and orientation
        /// go to the base class unchanged.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.")]
        [IFWComposerAttribute(Category = "Flip Chart", SubCategory = " ", Family = " ", DisplayedName = "Open item", Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.", IsBrowsable = true)]
        public override void OpenItem([IFWViewModelInterfaceMethodArgument(Description = "Item index", DefaultValue = 1), IFWComposerAttribute(DisplayedName = "Index")] int nIndex, [IFWViewModelInterfaceMethodArgument(Description = "X", DefaultValue = 0D), IFWComposerAttribute(DisplayedName = "X")] double dX, [IFWViewModelInterfaceMethodArgument(Description = "Y", DefaultValue = 0D), IFWComposerAttribute(DisplayedName = "Y")] double dY, [IFWComposerAttribute(DisplayedName = "Orientation"), IFWComposerRangeConstraint(Min = 0D, Max = 360D, Precision = 1D), IFWViewModelInterfaceMethodArgument(Description = "Orientation", DefaultValue = 0D)] double dOrientation)
        {
            base.OpenItem(nIndex, dX, dY, dOrientation);
        }

        /// <summary>
        /// Hidden from the composer by IsBrowsable false yet still exposed through the view-model
        /// interface attribute.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.")]
        [IFWComposerAttribute(Category = "Flip Chart", SubCategory = " ", Family = " ", DisplayedName = "Open asset", Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.", IsBrowsable = false)]
        public override void OpenAsset([IFWViewModelInterfaceMethodArgument(Description = "Asset name"), IFWComposerAttribute(DisplayedName = "Asset name")] string assetName, [IFWComposerAttribute(DisplayedName = "X")] [IFWViewModelInterfaceMethodArgument(Description = "X", DefaultValue = 0D)] double x, [IFWViewModelInterfaceMethodArgument(Description = "Y", DefaultValue = 0D), IFWComposerAttribute(DisplayedName = "Y")] double y, [IFWComposerAttribute(DisplayedName = "Orientation"), IFWComposerRangeConstraint(Min = 0D, Max = 360D, Precision = 1D), IFWViewModelInterfaceMethodArgument(Description = "Orientation", DefaultValue = 0D)] double orientation)
        {
            base.OpenAsset(assetName, x, y, orientation);
        }

        /// <summary>
        /// Animated action changing SelectedIndex; movement is done by the base class.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Go to the previous item.")]
        [IFWComposerAttribute(Category = "Flip Chart", SubCategory = " ", Family = " ", DisplayedName = "Previous", Description = "Go to the previous item.", IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "SelectedIndex" })]
        public override void Previous()
        {
            base.Previous();
        }

        /// <summary>
        /// Animated action changing SelectedIndex; movement is done by the base class.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Go to the next item.")]
        [IFWComposerAttribute(Category = "Flip Chart", SubCategory = " ", Family = " ", DisplayedName = "Next", Description = "Go to the next item.", IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "SelectedIndex" })]
        public override void Next()
        {
            base.Next();
        }

        /// <summary>
        /// While tap-to-flip is on, the base tap handling is skipped entirely; only when it is
        /// false does a tap at (x, y) reach the base class.
        /// </summary>
        public override void ManageTapRecognition(double x, double y)
        {
            if (IsTapToFlipEnabled) return;
            base.ManageTapRecognition(x, y);
        }

        /// <summary>
        /// The base handler runs first so its own work on the new child is done before the flag is
        /// copied.
        /// </summary>
        protected override void OnCollectionChildVisualAdded(object sender, IFWGenericEventArgs<IFWContainableVisualVM> args)
        {
            base.OnCollectionChildVisualAdded(sender, args);
            var childNode = args.Param;
            // Events without a child visual are ignored after the base handler has run.
            if (childNode == null) return;

            IFWFlipChartContainerVM container = childNode.ContainerInterface as IFWFlipChartContainerVM;
            // Non-flip-chart containers keep their own setting; flip-chart ones take this view
            // model's current value so they match the children set by
            // HandleIsTapToFlipEnabledChanged.
            if (container == null) return;
            container.IsTapToFlipEnabled = IsTapToFlipEnabled;
        }
    }
}

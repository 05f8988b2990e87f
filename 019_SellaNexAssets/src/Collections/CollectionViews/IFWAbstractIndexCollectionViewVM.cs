/*
 * Serves as the abstract view-model base for a scrollable collection whose items are addressed by
 * a 1-based index, adding layout, scrolling, selection and control-styling settings to the
 * inherited scroll collection. Most settings follow one pipeline in their setter: optional
 * coercion, a virtual validation that can cancel the change, storing the field, an optional
 * virtual handler, name-based change notification, and finally a typed old/new event. Item width
 * and height are pushed into the sized containers of child visuals whenever a size changes, a
 * child is added or a child's container is replaced, and they also drive the required ghosts
 * count. Changing SelectedIndex updates OldSelectedIndex and SelectedContainer before its own
 * notifications fire. ScrollTo only raises a request event for a subscriber to act on, while
 * OpenItem maps an index into the collection's realized window and asks that item's container to
 * open a copy.
 */
using System;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Assets.Visuals;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Maths;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// Represents the base asset view model for an element that contains a collection of element and has the ability to be indexed.
    /// </summary>
    public abstract class IFWAbstractIndexCollectionViewVM : IFWAbstractScrollCollectionViewVM,
                                                             IIFWControlsBarAssetView
    {   
        #region Constants

        /// <summary>
        /// Inclusive bounds for ScrollBy, shared by ValidateScrollByChange at run time and by the
        /// range attribute on the property, so the composer range and the runtime check always
        /// agree.
        /// </summary>
        private const int c_nSCROLL_BY_MINIMUM = 1;
        private const int c_nSCROLL_BY_MAXIMUM = 10;

        /// <summary>
        /// Inclusive bounds for Elasticity, read both by ValidateElasticityChange and by the
        /// Elasticity range attribute.
        /// </summary>
        private const double c_dELASTICITY_MINIMUM = 0.0;
        private const double c_dELASTICITY_MAXIMUM = 1.0;

        /// <summary>
        /// Inclusive bounds for SoftMoveSpeed, read both by ValidateSoftMoveSpeedChange and by the
        /// SoftMoveSpeed range attribute.
        /// </summary>
        private const double c_dSOFT_MOVE_SPEED_MINIMUM = 0.0;
        private const double c_dSOFT_MOVE_SPEED_MAXIMUM = 1.0;
        #endregion

        #region Members

        /// <summary>
        /// Visibility flags for the controls and the scroll indicator; both start visible, and
        /// their setters compare the raw booleans with no validation hook.
        /// </summary>
        protected bool m_refShowControls                = true;
        protected bool m_refShowScrollIndicator         = true;
        
        /// <summary>
        /// Default item size of 150 by 150; UpdateItemSize copies these values into sized
        /// containers and UpdateRequiredGhostsCount divides the actual size by them, and the public
        /// setters keep them at least 1.
        /// </summary>
        protected double m_refItemWidth                 = 150;
        protected double m_refItemHeight                = 150;
        /// <summary>
        /// Default scroll step of 1, which lies inside the inclusive range of 1 to 10 enforced by
        /// ValidateScrollByChange.
        /// </summary>
        protected int m_refScrollBy                     = 1;
        protected bool m_refInitialScrollEffect         = true;
        /// <summary>
        /// Defaults of 0.95 and 0.4 both sit inside the inclusive 0 to 1 ranges that the setters of
        /// SoftMoveSpeed and Elasticity enforce.
        /// </summary>
        protected double m_refSoftMoveSpeed             = 0.95;
        protected double m_refElasticity                = 0.4;

        /// <summary>
        /// One private delegate field backs each typed change event; the event accessors swap it
        /// atomically and the matching Raise method reads it, with null meaning no subscriber.
        /// </summary>
        private IFWPropertyChangedEventHandler<bool> m_eShowControlsChangedEventHandler;
        private IFWPropertyChangedEventHandler<bool> m_eShowScrollIndicatorChangedEventHandler;
        private IFWPropertyChangedEventHandler<double> m_eItemWidthChangedEventHandler;
        private IFWPropertyChangedEventHandler<double> m_eItemHeightChangedEventHandler;
        private IFWPropertyChangedEventHandler<int> m_eScrollByChangedValueEventHandler;
        private IFWPropertyChangedEventHandler<bool> m_eInitialScrollEffectChangedEventHandler;
        private IFWPropertyChangedEventHandler<double> m_eSoftMoveSpeedChangedEventHandler;
        private IFWPropertyChangedEventHandler<double> m_eElasticityChangedEventHandler;

        /// <summary>
        /// Selection indices are 1-based, as UpdateSelectedContainer subtracts 1 before indexing
        /// ChildrenVisuals; SelectedIndex starts at 1 and OldSelectedIndex at 0, and
        /// HandleSelectedIndexChanged copies only positive previous indices into OldSelectedIndex.
        /// </summary>
        protected int m_refOldSelectedIndex             = 0;
        protected int m_refSelectedIndex                = 1;

        private IFWPropertyChangedEventHandler<int> m_eOldSelectedIndexChangedEventHandler;
        private IFWPropertyChangedEventHandler<int> m_eSelectedIndexChangedEventHandler;


        /// <summary>
        /// Container of the selected child, written by UpdateSelectedContainer through the
        /// protected setter and null when there is no collection or the index lies outside the
        /// children.
        /// </summary>
        protected IFWContainerVM m_refSelectedContainer;

        private IFWPropertyChangedEventHandler<IFWContainerVM> m_eSelectedContainerChangedEventHandler;


        /// <summary>
        /// Flat style of the controls; starts false as the bool default, and its setter has no
        /// validation or handler hook.
        /// </summary>
        protected bool m_refControlsFlat;
        private IFWPropertyChangedEventHandler<bool> m_eControlsFlatChangedEventHandler;

        /// <summary>
        /// Shadow style of the controls; also starts false and is changed only through the plain
        /// compare-and-notify setter.
        /// </summary>
        protected bool m_refControlsShadow;
        private IFWPropertyChangedEventHandler<bool> m_eControlsShadowChangedEventHandler;

        /// <summary>
        /// Corner radius of the controls, starting at 10; the 0 to 60 range lives only in the
        /// composer attribute, since the setter itself checks nothing but equality.
        /// </summary>
        protected double m_refControlsRadius = 10;
        private IFWPropertyChangedEventHandler<double> m_eControlsRadiusChangedEventHandler;

        /// <summary>
        /// Default fill and outline colors are built from color strings by a field initializer, so
        /// each view model instance gets its own IFWColor objects.
        /// </summary>
        protected IFWColor m_refControlsFillColor = new IFWColor("#99000000");
        protected IFWColor m_refControlsOutlineColor = new IFWColor("#FF000000");
        
        private IFWPropertyChangedEventHandler<IFWColor> m_eControlsFillColorChangedEventHandler;
        private IFWPropertyChangedEventHandler<IFWColor> m_eControlsOutlineColorChangedEventHandler;
       

        /// <summary>
        /// Navigation icon address, null until assigned through NavigationIcon.
        /// </summary>
        protected Uri m_refNavigationIcon = null;
        private IFWPropertyChangedEventHandler<Uri> m_eNavigationIconChangedEventHandler;

        /// <summary>
        /// Event triggered to request to scroll collection to given item index.
        /// </summary>
        private EventHandler<IFWGenericEventArgs<int>> m_eScrollToRequestedEventHandler;

        #endregion

        #region Events

        #region ShowControlsChanged

        /// <summary>
        /// Gets or sets whether the asset controls are visible.
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Show controls", IsBrowsable = true, Category = "Controls")]
        [IFWViewModelInterfaceProperty]
        public virtual bool ShowControls
        {
            // Returns the stored flag directly with no computation.
            get { return this.m_refShowControls; }
            // The old value is captured before the write so the typed event can report both
            // values; name-based notification runs before the typed event, and an equal value
            // produces neither.
            set
            {
                bool refOldValue = this.m_refShowControls;
                
                if (this.m_refShowControls != value)
                {
                    this.m_refShowControls = value;
                    this.NotifyPropertyChanged("ShowControls");
                    this.RaiseShowControlsChanged(refOldValue, this.m_refShowControls);
                }
            }
        }

        /// <summary>
        /// Custom accessors make subscribe and unsubscribe atomic without a lock, so handlers added
        /// from several threads at once are not lost.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowControlsChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<bool> refHandler;
                IFWPropertyChangedEventHandler<bool> refChange = this.m_eShowControlsChangedEventHandler;

                // Reads the current list, builds a combined list, and installs it only if the
                // field still holds what was read; CompareExchange returns the value it found, so
                // a mismatch means another thread changed the field and the loop retries on the
                // fresh value.
                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<bool>)Delegate.Combine(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref this.m_eShowControlsChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }

            // Mirrors add with Delegate.Remove; removing a handler that was never added leaves the
            // list unchanged, and removing the last one leaves the field null.
            remove
            {
                IFWPropertyChangedEventHandler<bool> refHandler;
                IFWPropertyChangedEventHandler<bool> refChange = this.m_eShowControlsChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<bool>)Delegate.Remove(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref this.m_eShowControlsChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }
        }

        /// <summary>
        /// Protected so derived classes can raise the event themselves; does nothing when no
        /// handler is subscribed, and each handler receives this instance as sender with old and
        /// new flags.
        /// </summary>
        protected void RaiseShowControlsChanged(bool refOldValue, bool refNewValue)
        {
            if (this.m_eShowControlsChangedEventHandler != null)
            {
                this.m_eShowControlsChangedEventHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
       
        #endregion        

        #region ShowScrollIndicatorChanged

        /// <summary>
        /// Same plain boolean pattern as ShowControls: no coercion, no validation hook and no
        /// handler hook, so derived code reacts by subscribing to ShowScrollIndicatorChanged or by
        /// overriding the virtual property.
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Show scroll indicator", IsBrowsable = true, Category = "Controls")]
        [IFWViewModelInterfaceProperty]
        public virtual bool ShowScrollIndicator
        {
            get { return m_refShowScrollIndicator; }
            set
            {
                // Captures the previous flag before the comparison so the event can carry it;
                // setting the same value is silently ignored.
                var refOldValue = m_refShowScrollIndicator;
                if (m_refShowScrollIndicator != value)
                {
                    m_refShowScrollIndicator = value;
                    NotifyPropertyChanged("ShowScrollIndicator");

                    RaiseShowScrollIndicatorChanged(refOldValue, m_refShowScrollIndicator);
                }
            }
        }

        /// <summary>
        /// Accessors keep the delegate list consistent under concurrent subscription through the
        /// same compare-exchange retry loop.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowScrollIndicatorChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<bool> refHandler;
                IFWPropertyChangedEventHandler<bool> refChange = m_eShowScrollIndicatorChangedEventHandler;

                // Delegate.Combine treats a null current list as empty, so the first subscriber
                // simply becomes the whole list; subscribing the same handler twice makes it run
                // twice.
                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<bool>)Delegate.Combine(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eShowScrollIndicatorChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }

            remove
            {
                IFWPropertyChangedEventHandler<bool> refHandler;
                IFWPropertyChangedEventHandler<bool> refChange = m_eShowScrollIndicatorChangedEventHandler;

                // Delegate.Remove takes out the last matching occurrence only, so a handler added
                // twice must be removed twice.
                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<bool>)Delegate.Remove(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eShowScrollIndicatorChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }
        }

        /// <summary>
        /// Builds a fresh old/new argument object on each raise; with no subscribers nothing is
        /// allocated.
        /// </summary>
        protected void RaiseShowScrollIndicatorChanged(bool refOldValue, bool refNewValue)
        {
            if (m_eShowScrollIndicatorChangedEventHandler != null)
            {
                m_eShowScrollIndicatorChangedEventHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region ItemWidthChanged

        /// <summary>
        /// Gets or sets the width of items contained in the collection.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Item width", IsBrowsable = true, Category = "Appearance")]
        public virtual double ItemWidth
        {
            // Returns the stored width, which the public setter keeps at least 1.
            get { return m_refItemWidth; }
            // Runs coerce, validate, store, HandleItemWidthChanged, notify, raise in that order;
            // for example, setting 0 while the width is 150 coerces to 1, passes validation,
            // resizes every sized child container to width 1, then notifies.
            set
            {
                var refOldValue = m_refItemWidth;
                // Coercion happens before validation, so the validator sees the value that would
                // actually be stored rather than the raw input.
                var refRequestedValue = CoerceItemWidthValue(value);

                // A false result cancels everything: the field, the containers and both
                // notifications stay untouched.
                if (ValidateItemWidthChange(refOldValue, refRequestedValue))
                {
                    m_refItemWidth = refRequestedValue;

                    // Resizing runs before notification, so listeners of ItemWidth and
                    // ItemWidthChanged observe containers that already carry the new width.
                    HandleItemWidthChanged(refOldValue, m_refItemWidth);

                    NotifyPropertyChanged("ItemWidth");
                    RaiseItemWidthChanged(refOldValue, m_refItemWidth);
                }
            }
        }

        /// <summary>
        /// Same lock-free accessor pattern as the boolean events, typed for double old and new
        /// values.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ItemWidthChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<double> refHandler;
                IFWPropertyChangedEventHandler<double> refChange = m_eItemWidthChangedEventHandler;

                // Each pass rebuilds the combined list from the value last seen, so a concurrent
                // writer only causes another iteration, never a lost handler.
                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<double>) Delegate.Combine(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eItemWidthChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }

            // Unsubscription follows the same retry loop using Delegate.Remove instead of Combine.
            remove
            {
                IFWPropertyChangedEventHandler<double> refHandler;
                IFWPropertyChangedEventHandler<double> refChange = m_eItemWidthChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<double>)Delegate.Remove(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eItemWidthChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }
        }

        /// <summary>
        /// Invoked at the end of the ItemWidth setter with the previous and the stored width; a
        /// no-op without subscribers.
        /// </summary>
        protected void RaiseItemWidthChanged(double refOldValue, double refNewValue)
        {
            if (m_eItemWidthChangedEventHandler != null)
            {
                m_eItemWidthChangedEventHandler(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Resizes all child containers and recomputes the ghosts count through UpdateItemsSize; an
        /// override that skips the base call leaves containers at their old width.
        /// </summary>
        protected virtual void HandleItemWidthChanged(double refOldValue, double refNewValue)
        {
            this.UpdateItemsSize();
        }

        /// <remarks>
        /// Derived classes can override this method to cancel an <see cref="ItemWidthChanged"/> event.
        /// </remarks>
        protected virtual bool ValidateItemWidthChange(double refOldValue, double refRequestedValue)
        {
            // Uses IFWMathHelper.Equal instead of ==, so a requested width that helper considers
            // equal to the current one cancels the change and raises nothing.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Maps any requested width to a storable one before validation; overriding it changes what
        /// the setter stores without touching the rest of the pipeline.
        /// </summary>
        protected virtual double CoerceItemWidthValue(double refCandidateValue)
        {
            // Values that IFWMathHelper.IsValidNumeric rejects fall back to the current width,
            // which then fails ValidateItemWidthChange as an equal value, so such input changes
            // nothing.
            if (!IFWMathHelper.IsValidNumeric(refCandidateValue))
            {
                return this.ItemWidth;
            }

            // Clamps from below at 1 with no upper limit; for example 0.5 becomes 1, -20 becomes
            // 1, and 300 stays 300.
            return Math.Max(refCandidateValue, 1);
        }

        #endregion

        #region ItemHeightChanged

        /// <summary>
        /// Gets or sets the height of items contained in the collection.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Item height", IsBrowsable = true, Category = "Appearance")]
        public virtual double ItemHeight
        {
            // Returns the stored height, which the public setter keeps at least 1.
            get { return m_refItemHeight; }
            set
            {
                var refOldValue = m_refItemHeight;
                // Height runs through its own coercion first, so the rejected-input fallback and
                // the lower bound of 1 apply before validation.
                var refRequestedValue = CoerceItemHeightValue(value);

                // When validation fails the setter returns with no side effects at all.
                if (ValidateItemHeightChange(refOldValue, refRequestedValue))
                {
                    m_refItemHeight = refRequestedValue;

                    // HandleItemHeightChanged resizes containers before NotifyPropertyChanged,
                    // matching the width path, so observers see containers already at the new
                    // height.
                    HandleItemHeightChanged(refOldValue, m_refItemHeight);

                    NotifyPropertyChanged("ItemHeight");
                    RaiseItemHeightChanged(refOldValue, m_refItemHeight);
                }
            }
        }

        /// <summary>
        /// Lock-free accessors for the height event, retrying whenever another thread changed the
        /// list between read and swap.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ItemHeightChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<double> refHandler;
                IFWPropertyChangedEventHandler<double> refChange = m_eItemHeightChangedEventHandler;

                // Combine builds a new delegate list and never mutates the old one, which is what
                // allows comparing the field against the read snapshot.
                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<double>)Delegate.Combine(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eItemHeightChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }

            // Removal also swaps in a new list, so a raise already running with the old list still
            // reaches every handler that list held.
            remove
            {
                IFWPropertyChangedEventHandler<double> refHandler;
                IFWPropertyChangedEventHandler<double> refChange = m_eItemHeightChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<double>)Delegate.Remove(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eItemHeightChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }
        }

        /// <summary>
        /// Raised last in the ItemHeight setter with the previous and stored height.
        /// </summary>
        protected void RaiseItemHeightChanged(double refOldValue, double refNewValue)
        {
            if (m_eItemHeightChangedEventHandler != null)
            {
                m_eItemHeightChangedEventHandler(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Shares UpdateItemsSize with the width handler, so a height change also recomputes the
        /// ghosts count and resizes every sized container in both dimensions.
        /// </summary>
        protected virtual void HandleItemHeightChanged(double refOldValue, double refNewValue)
        {
            this.UpdateItemsSize();
        }

        /// <remarks>
        /// Derived classes can override this method to cancel an <see cref="ItemHeightChanged"/> event.
        /// </remarks>
        protected virtual bool ValidateItemHeightChange(double refOldValue, double refRequestedValue)
        {
            // Cancels the change when IFWMathHelper.Equal reports the old and coerced heights as
            // equal.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Height coercion mirrors width coercion, with the current height as fallback and 1 as the
        /// lower bound.
        /// </summary>
        protected virtual double CoerceItemHeightValue(double refCandidateValue)
        {
            if (!IFWMathHelper.IsValidNumeric(refCandidateValue))
            {
                // Returning the current height makes the validation step treat the request as
                // unchanged, so nothing is stored or raised.
                return this.ItemHeight;
            }

            // For example a request of 0 stores 1, and a request of 75 stores 75.
            return Math.Max(refCandidateValue, 1);
        }

        #endregion

        #region ScrollByChanged

        /// <summary>
        /// Gets or sets the next scroll position of the collection using a spacing between the index.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Scroll by", IsBrowsable = true, Category = "Collection behavior")]
        [IFWComposerRangeConstraintAttribute(Min = c_nSCROLL_BY_MINIMUM, Max = c_nSCROLL_BY_MAXIMUM, Precision = 1.0)]
        public virtual int ScrollBy
        {
            // Returns the scroll step, kept inside 1 to 10 by the setter.
            get { return m_refScrollBy; }
            // No coercion here: an out-of-range request is rejected rather than clamped, so
            // setting 12 while the step is 3 logs a debug entry and leaves 3 in place.
            set
            {
                var refOldValue = m_refScrollBy;

                // Validation does both the range check and the equality check, so a derived
                // override that skips the base call removes the range rule too.
                if (ValidateScrollByChange(refOldValue, value))
                {
                    m_refScrollBy = value;

                    // The default handler does nothing; derived classes hook here to react before
                    // notifications go out.
                    HandleScrollByChanged(refOldValue, m_refScrollBy);

                    NotifyPropertyChanged("ScrollBy");
                    RaiseScrollByChanged(refOldValue, m_refScrollBy);
                }
            }
        }

        /// <summary>
        /// Accessors for the scroll-step event use the shared compare-exchange pattern with int
        /// arguments.
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> ScrollByChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<int> refHandler;
                IFWPropertyChangedEventHandler<int> refChange = m_eScrollByChangedValueEventHandler;

                // Retries until the swap succeeds against an unchanged field, so concurrent
                // subscriptions are all kept.
                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<int>)Delegate.Combine(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eScrollByChangedValueEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }

            // Unsubscribing an absent handler leaves the list as it was and still completes in one
            // pass.
            remove
            {
                IFWPropertyChangedEventHandler<int> refHandler;
                IFWPropertyChangedEventHandler<int> refChange = m_eScrollByChangedValueEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<int>)Delegate.Remove(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eScrollByChangedValueEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }
        }

        /// <summary>
        /// Carries the previous and new step; a no-op when no handler is attached.
        /// </summary>
        protected void RaiseScrollByChanged(int refOldValue, int refNewValue)
        {
            if (m_eScrollByChangedValueEventHandler != null)
            {
                m_eScrollByChangedValueEventHandler(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <remarks>
        /// Derived classes can override this method to perform actions when <see cref="ScrollBy"/> has changed.
        /// </remarks>
        protected virtual void HandleScrollByChanged(int refOldValue, int refNewValue)
        {
        }

        /// <remarks>
        /// Derived classes can override this method to cancel an <see cref="ScrollByChanged"/> event.
        /// </remarks>
        protected virtual bool ValidateScrollByChange(int refOldValue, int refRequestedValue)
        {
            // Inclusive check: 1 and 10 pass, 0 and 11 fail.
            if (refRequestedValue < c_nSCROLL_BY_MINIMUM
             || refRequestedValue > c_nSCROLL_BY_MAXIMUM)
            {
                // An out-of-range request is only logged at medium priority with the interval in
                // the message; nothing is thrown, so callers learn of the rejection only by
                // reading ScrollBy back.
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Scroll by is not within the interval [" + c_nSCROLL_BY_MINIMUM + "," + c_nSCROLL_BY_MAXIMUM + "]",
                    IFWLogPriority.Medium);

                return false;
            }

            // An in-range value equal to the current one is ignored without logging.
            return refOldValue != refRequestedValue;
        }

        #endregion

        #region InitialScrollEffectChanged

        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Initial scroll effect", IsBrowsable = true, Category = "Collection behavior")]
        public virtual bool InitialScrollEffect
        {
            // Returns the stored flag; the default is true.
            get { return m_refInitialScrollEffect; }
            // Plain compare-and-notify setter without validation or handler hook; an equal value
            // raises nothing.
            set
            {
                var refOldValue = m_refInitialScrollEffect;
                if (m_refInitialScrollEffect != value)
                {
                    m_refInitialScrollEffect = value;
                    NotifyPropertyChanged("InitialScrollEffect");

                    RaiseInitialScrollEffectChanged(refOldValue, m_refInitialScrollEffect);
                }
            }
        }

        /// <summary>
        /// Accessors for InitialScrollEffectChanged, atomic through the retry loop.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> InitialScrollEffectChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<bool> refHandler;
                IFWPropertyChangedEventHandler<bool> refChange = m_eInitialScrollEffectChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    // The cast is needed because Delegate.Combine returns the base Delegate type.
                    var refChangedValue = (IFWPropertyChangedEventHandler<bool>)Delegate.Combine(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eInitialScrollEffectChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }

            remove
            {
                IFWPropertyChangedEventHandler<bool> refHandler;
                IFWPropertyChangedEventHandler<bool> refChange = m_eInitialScrollEffectChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    // Remove likewise returns Delegate, cast back to the concrete handler type
                    // before the swap.
                    var refChangedValue = (IFWPropertyChangedEventHandler<bool>)Delegate.Remove(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eInitialScrollEffectChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }
        }

        /// <summary>
        /// Reports the previous and new flag to each subscriber, with this instance as sender.
        /// </summary>
        protected void RaiseInitialScrollEffectChanged(bool refOldValue, bool refNewValue)
        {
            if (m_eInitialScrollEffectChangedEventHandler != null)
            {
                m_eInitialScrollEffectChangedEventHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region SoftMoveSpeedChanged

        /// <summary>
        /// Gets or sets the collection soft move speed.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Soft move speed", IsBrowsable = true, Category = "Collection behavior")]
        [IFWComposerRangeConstraintAttribute(Min = c_dSOFT_MOVE_SPEED_MINIMUM, Max = c_dSOFT_MOVE_SPEED_MAXIMUM, Precision = 0.05)]
        public virtual double SoftMoveSpeed
        {
            // Returns the stored speed, kept inside the inclusive 0 to 1 range by the setter.
            get { return m_refSoftMoveSpeed; }
            // Out-of-range values are rejected rather than clamped: 1.2 is logged and ignored,
            // while 0.5 is stored, handled, notified and raised.
            set
            {
                var refOldValue = m_refSoftMoveSpeed;

                // Both the range and the equality rule live in ValidateSoftMoveSpeedChange, so
                // overriding it changes what the setter accepts.
                if (ValidateSoftMoveSpeedChange(refOldValue, value))
                {
                    m_refSoftMoveSpeed = value;

                    // Empty by default; runs after the field is stored and before any
                    // notification.
                    HandleSoftMoveSpeedChanged(refOldValue, m_refSoftMoveSpeed);

                    NotifyPropertyChanged("SoftMoveSpeed");
                    RaiseSoftMoveSpeedChanged(refOldValue, m_refSoftMoveSpeed);
                }
            }
        }

        /// <summary>
        /// Accessors for the soft move speed event with double old and new values.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> SoftMoveSpeedChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<double> refHandler;
                IFWPropertyChangedEventHandler<double> refChange = m_eSoftMoveSpeedChangedEventHandler;

                // The loop ends only when the field still held the snapshot at swap time.
                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<double>)Delegate.Combine(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eSoftMoveSpeedChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }

            // Removal follows the same loop, so unsubscribing concurrently with a subscription
            // keeps the other change.
            remove
            {
                IFWPropertyChangedEventHandler<double> refHandler;
                IFWPropertyChangedEventHandler<double> refChange = m_eSoftMoveSpeedChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<double>)Delegate.Remove(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eSoftMoveSpeedChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }
        }

        /// <summary>
        /// Raised last in the setter, after name-based notification.
        /// </summary>
        protected void RaiseSoftMoveSpeedChanged(double refOldValue, double refNewValue)
        {
            if (m_eSoftMoveSpeedChangedEventHandler != null)
            {
                m_eSoftMoveSpeedChangedEventHandler(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <remarks>
        /// Derived classes can override this method to perform actions when <see cref="SoftMoveSpeed"/> has changed.
        /// </remarks>
        protected virtual void HandleSoftMoveSpeedChanged(double refOldValue, double refNewValue)
        {
        }

        /// <remarks>
        /// Derived classes can override this method to cancel an <see cref="SoftMoveSpeedChanged"/> event.
        /// </remarks>
        protected virtual bool ValidateSoftMoveSpeedChange(double refOldValue, double refRequestedValue)
        {
            // Inclusive bounds: exactly 0 and exactly 1 are accepted.
            if (refRequestedValue < c_dSOFT_MOVE_SPEED_MINIMUM
             || refRequestedValue > c_dSOFT_MOVE_SPEED_MAXIMUM)
            {
                // Logs at medium priority and rejects; nothing is thrown.
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Soft move speed is not within the interval [" + c_dSOFT_MOVE_SPEED_MINIMUM + "," + c_dSOFT_MOVE_SPEED_MAXIMUM + "]",
                    IFWLogPriority.Medium);

                return false;
            }

            // In-range values equal to the current speed by IFWMathHelper.Equal cancel the change
            // silently.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        #endregion

        #region ElasticityChanged

        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Elasticity", IsBrowsable = true, Category = "Collection behavior")]
        [IFWComposerRangeConstraintAttribute(Min = c_dELASTICITY_MINIMUM, Max = c_dELASTICITY_MAXIMUM, Precision = 0.1)]
        public virtual double Elasticity
        {
            // Returns the stored elasticity, kept inside 0 to 1 by the setter.
            get { return m_refElasticity; }
            // Same pipeline as SoftMoveSpeed with no coercion: 1.5 is logged and rejected, 0.7 is
            // stored, handled, notified and raised.
            set
            {
                var refOldValue = m_refElasticity;

                // A false validation result leaves the field and all listeners untouched.
                if (ValidateElasticityChange(refOldValue, value))
                {
                    m_refElasticity = value;

                    // Empty by default, letting derived classes act on the new elasticity before
                    // listeners hear of it.
                    HandleElasticityChanged(refOldValue, m_refElasticity);

                    NotifyPropertyChanged("Elasticity");
                    RaiseElasticityChanged(refOldValue, m_refElasticity);
                }
            }
        }

        /// <summary>
        /// Accessors for the elasticity event, using the shared lock-free pattern.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ElasticityChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<double> refHandler;
                IFWPropertyChangedEventHandler<double> refChange = m_eElasticityChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<double>)Delegate.Combine(refHandler, value);

                    // A failed compare leaves refChange holding the newer list, which the next
                    // pass combines with.
                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eElasticityChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }

            // Unsubscription mirrors subscription, swapping in the list returned by
            // Delegate.Remove.
            remove
            {
                IFWPropertyChangedEventHandler<double> refHandler;
                IFWPropertyChangedEventHandler<double> refChange = m_eElasticityChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<double>)Delegate.Remove(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eElasticityChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }
        }

        /// <summary>
        /// Reports old and new elasticity; no-op without subscribers.
        /// </summary>
        protected void RaiseElasticityChanged(double refOldValue, double refNewValue)
        {
            if (m_eElasticityChangedEventHandler != null)
            {
                m_eElasticityChangedEventHandler(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <remarks>
        /// Derived classes can override this method to perform actions when <see cref="Elasticity"/> has changed.
        /// </remarks>
        protected virtual void HandleElasticityChanged(double refOldValue, double refNewValue)
        {
        }

        /// <remarks>
        /// Derived classes can override this method to cancel an <see cref="ElasticityChanged"/> event.
        /// </remarks>
        protected virtual bool ValidateElasticityChange(double refOldValue, double refRequestedValue)
        {
            // Requests below 0 or above 1 fail; the bounds themselves pass.
            if (refRequestedValue < c_dELASTICITY_MINIMUM
             || refRequestedValue > c_dELASTICITY_MAXIMUM)
            {
                // The interval is written into the debug message from the same constants the check
                // uses.
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Elasticity is not within the interval [" + c_dELASTICITY_MINIMUM + "," + c_dELASTICITY_MAXIMUM + "]",
                    IFWLogPriority.Medium);

                return false;
            }

            // Equal values by IFWMathHelper.Equal cancel the change.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        #endregion
        
        #region OldSelectedIndexChanged

        /// <summary>
        /// Gets the index of the previous selected item.
        /// </summary>
        public int OldSelectedIndex
        {
            // Returns the previous selected index, which stays at 0 until a selection change from
            // a positive index has happened.
            get { return this.m_refOldSelectedIndex; }
            // Protected so that only this class and derived classes move it;
            // HandleSelectedIndexChanged is its writer here.
            protected set
            {
                int refOldValue = this.m_refOldSelectedIndex;
                var refRequestedValue = value;

                // Same validate, store, handle, notify, raise order as the public properties.
                if (this.ValidateOldSelectedIndexChange(refOldValue, refRequestedValue))
                {
                    this.m_refOldSelectedIndex = refRequestedValue;

                    // Runs while the SelectedIndex setter is still in progress, so this hook
                    // already sees the new SelectedIndex field value.
                    this.HandleOldSelectedIndexChanged(refOldValue, this.m_refOldSelectedIndex);

                    this.NotifyPropertyChanged("OldSelectedIndex");
                    this.RaiseOldSelectedIndexChanged(refOldValue, this.m_refOldSelectedIndex);
                }
            }
        }

        /// <summary>
        /// Occurs when the index of the previous selected item has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> OldSelectedIndexChanged
        {
            // Lock-free subscription for the previous-index event.
            add
            {
                IFWPropertyChangedEventHandler<int> refHandler;
                IFWPropertyChangedEventHandler<int> refChange = this.m_eOldSelectedIndexChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<int>) Delegate.Combine(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref this.m_eOldSelectedIndexChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }

            // Lock-free unsubscription for the previous-index event.
            remove
            {
                IFWPropertyChangedEventHandler<int> refHandler;
                IFWPropertyChangedEventHandler<int> refChange = this.m_eOldSelectedIndexChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<int>) Delegate.Remove(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref this.m_eOldSelectedIndexChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }
        }

        /// <summary>
        /// Raised from inside HandleSelectedIndexChanged, so it fires before the SelectedIndex
        /// notifications.
        /// </summary>
        protected void RaiseOldSelectedIndexChanged(int refOldValue, int refNewValue)
        {
            if (this.m_eOldSelectedIndexChangedEventHandler != null)
            {
                this.m_eOldSelectedIndexChangedEventHandler(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <remarks>
        /// Derived class can override this method to cancel an <see cref="OldSelectedIndexChanged"/> event.
        /// </remarks>
        protected virtual bool ValidateOldSelectedIndexChange(int refOldValue, int refRequestedValue)
        {
            // Accepts any different integer; no range check is applied to the previous index.
            return !(refOldValue == refRequestedValue);
        }

        /// <remarks>
        /// Derived class can override this method to perform actions when the index of the previous selected item has changed.
        /// </remarks>
        protected virtual void HandleOldSelectedIndexChanged(int refOldValue, int refNewValue)
        {
        }

        #endregion

        #region SelectedIndexChanged

        /// <summary>
        /// Gets the index of the currently selected item.
        /// </summary>
        [IFWComposerAttribute(Description = "Indicates current index", DisplayedName = "Current index", Category = "Apperance", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public virtual int SelectedIndex
        {
            // Returns the current 1-based selection.
            get { return m_refSelectedIndex; }
            // Accepts any integer different from the current one, with no range check; going from
            // 3 to 5 stores 5, sets OldSelectedIndex to 3, sets SelectedContainer to the container
            // of the fifth child, and only then notifies SelectedIndex.
            set
            {
                var refOldValue = m_refSelectedIndex;
                // The default validator only rejects equal values; negative or oversized indices
                // are stored and make SelectedContainer null.
                if (ValidateSelectedIndexChange(refOldValue, value))
                {
                    m_refSelectedIndex = value;

                    // Runs before NotifyPropertyChanged, so OldSelectedIndex and SelectedContainer
                    // and their events are already updated when SelectedIndex listeners run.
                    HandleSelectedIndexChanged(refOldValue, m_refSelectedIndex);

                    NotifyPropertyChanged("SelectedIndex");

                    RaiseSelectedIndexChanged(refOldValue, m_refSelectedIndex);
                }
            }
        }

        /// <summary>
        /// Accessors for the selection event, using the shared compare-exchange loop.
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> SelectedIndexChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<int> refHandler;
                IFWPropertyChangedEventHandler<int> refChange = m_eSelectedIndexChangedEventHandler;

                // Concurrent subscriptions each retry until their combined list lands.
                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<int>)Delegate.Combine(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eSelectedIndexChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }

            // Unsubscription swaps in the list without the handler, or keeps the list when the
            // handler was absent.
            remove
            {
                IFWPropertyChangedEventHandler<int> refHandler;
                IFWPropertyChangedEventHandler<int> refChange = m_eSelectedIndexChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<int>)Delegate.Remove(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eSelectedIndexChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }
        }

        /// <summary>
        /// Carries the previous and new index; fires last in the setter.
        /// </summary>
        protected void RaiseSelectedIndexChanged(int refOldValue, int refNewValue)
        {
            if (m_eSelectedIndexChangedEventHandler != null)
            {
                m_eSelectedIndexChangedEventHandler(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateSelectedIndexChange(int refOldValue, int refRequestedValue)
        {
            // Only identical indices are refused.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleSelectedIndexChanged(int refOldValue, int refNewValue)
        {
            // Logs every selection change at high priority before any state moves.
            IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "SelectedIndex: " + refNewValue, IFWLogPriority.High);

            // A previous index of 0 or below is not copied, so the first change away from an unset
            // selection leaves OldSelectedIndex as it was; a change from 2 to 4 stores 2.
            if (refOldValue > 0)
            {
                // Update the old selected index
                this.OldSelectedIndex = refOldValue;
            }

            // Recomputes the selected container from the new index, possibly to null.
            this.UpdateSelectedContainer();
        }

        #endregion

        #region SelectedContainerChanged

        /// <summary>
        /// Gets the container of the currently selected item.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        public IFWContainerVM SelectedContainer
        {
            // Returns the container chosen for the current selection, or null.
            get { return m_refSelectedContainer; }
            // Protected setter: outside code reads SelectedContainer but changes it only by
            // changing SelectedIndex.
            protected set
            {
                var refOldValue = this.m_refSelectedContainer;
                var refRequestedValue = value;

                // The default validator rejects the same value, so reselecting an index whose
                // container did not change raises nothing.
                if (this.ValidateSelectedContainerChange(refOldValue, refRequestedValue))
                {
                    this.m_refSelectedContainer = refRequestedValue;

                    // Empty by default; runs after storing and before notifications.
                    this.HandleSelectedContainerChanged(refOldValue, this.m_refSelectedContainer);

                    this.NotifyPropertyChanged("SelectedContainer");
                    this.RaiseSelectedContainerChanged(refOldValue, this.m_refSelectedContainer);
                }
            }
        }

        /// <summary>
        /// Accessors for the container event with IFWContainerVM old and new values.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWContainerVM> SelectedContainerChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<IFWContainerVM> refHandler;
                IFWPropertyChangedEventHandler<IFWContainerVM> refChange = m_eSelectedContainerChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<IFWContainerVM>)Delegate.Combine(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eSelectedContainerChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }

            // Unsubscription uses the same compare-exchange retry as subscription.
            remove
            {
                IFWPropertyChangedEventHandler<IFWContainerVM> refHandler;
                IFWPropertyChangedEventHandler<IFWContainerVM> refChange = m_eSelectedContainerChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<IFWContainerVM>)Delegate.Remove(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eSelectedContainerChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }
        }

        /// <summary>
        /// Either value may be null, for example when the selection leaves the range of children.
        /// </summary>
        protected void RaiseSelectedContainerChanged(IFWContainerVM refOldValue, IFWContainerVM refNewValue)
        {
            if (m_eSelectedContainerChangedEventHandler != null)
            {
                m_eSelectedContainerChangedEventHandler(this, new IFWPropertyChangedEventArgs<IFWContainerVM>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateSelectedContainerChange(IFWContainerVM refOldValue, IFWContainerVM refRequestedValue)
        {
            // Compares with the != operator, so the result follows whatever equality
            // IFWContainerVM defines for that operator.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Hook for derived classes; nothing happens here by default.
        /// </summary>
        protected virtual void HandleSelectedContainerChanged(IFWContainerVM refOldValue, IFWContainerVM refNewValue)
        {
        }

        #endregion
        
        #region ControlsFlatChanged

        [IFWComposerAttribute(DisplayedName = "Flat", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        [IFWViewModelInterfaceProperty]
        public virtual bool ControlsFlat
        {
            // Returns the flat style flag.
            get { return m_refControlsFlat; }
            // Plain compare-and-notify setter; equal values raise nothing.
            set
            {
                var refOldValue = m_refControlsFlat;
                if (m_refControlsFlat != value)
                {
                    m_refControlsFlat = value;
                    NotifyPropertyChanged("ControlsFlat");

                    RaiseControlsFlatChanged(refOldValue, m_refControlsFlat);
                }
            }
        }

        /// <summary>
        /// Atomic subscription to the flat style event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ControlsFlatChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<bool> refHandler;
                IFWPropertyChangedEventHandler<bool> refChange = m_eControlsFlatChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<bool>)Delegate.Combine(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eControlsFlatChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }

            // Atomic unsubscription from the flat style event.
            remove
            {
                IFWPropertyChangedEventHandler<bool> refHandler;
                IFWPropertyChangedEventHandler<bool> refChange = m_eControlsFlatChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<bool>)Delegate.Remove(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eControlsFlatChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }
        }

        /// <summary>
        /// Reports the previous and new flat flag.
        /// </summary>
        protected void RaiseControlsFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (m_eControlsFlatChangedEventHandler != null)
            {
                m_eControlsFlatChangedEventHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region ControlsShadowChanged

        [IFWComposerAttribute(DisplayedName = "Shadow", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        [IFWViewModelInterfaceProperty]
        public virtual bool ControlsShadow
        {
            // Returns the shadow flag; the setter raises events only on a real change.
            get { return m_refControlsShadow; }
            set
            {
                var refOldValue = m_refControlsShadow;
                if (m_refControlsShadow != value)
                {
                    m_refControlsShadow = value;
                    NotifyPropertyChanged("ControlsShadow");

                    RaiseControlsShadowChanged(refOldValue, m_refControlsShadow);
                }
            }
        }

        /// <summary>
        /// Atomic accessors for the shadow event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ControlsShadowChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<bool> refHandler;
                IFWPropertyChangedEventHandler<bool> refChange = m_eControlsShadowChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<bool>)Delegate.Combine(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eControlsShadowChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }

            remove
            {
                IFWPropertyChangedEventHandler<bool> refHandler;
                IFWPropertyChangedEventHandler<bool> refChange = m_eControlsShadowChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<bool>)Delegate.Remove(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eControlsShadowChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }
        }

        /// <summary>
        /// Reports the previous and new shadow flag.
        /// </summary>
        protected void RaiseControlsShadowChanged(bool refOldValue, bool refNewValue)
        {
            if (m_eControlsShadowChangedEventHandler != null)
            {
                m_eControlsShadowChangedEventHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region ControlsRadiusChanged

        [IFWComposerAttribute(DisplayedName = "Radius", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraintAttribute(Min = 0, Max = 60, Precision = 1)]
        public virtual double ControlsRadius
        {
            // Returns the radius; the setter accepts any value because the 0 to 60 range is only
            // declared for the composer.
            get { return this.m_refControlsRadius; }
            set
            {
                var refOldValue = this.m_refControlsRadius;
                // Uses IFWMathHelper.Equal, so a radius that helper considers equal to the current
                // one raises nothing.
                if (!IFWMathHelper.Equal(this.m_refControlsRadius,value))
                {
                    this.m_refControlsRadius = value;
                    this.NotifyPropertyChanged("ControlsRadius");

                    this.RaiseControlsRadiusChanged(refOldValue, this.m_refControlsRadius);
                }
            }
        }

        /// <summary>
        /// Atomic accessors for the radius event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ControlsRadiusChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<double> refHandler;
                IFWPropertyChangedEventHandler<double> refChange = m_eControlsRadiusChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<double>)Delegate.Combine(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eControlsRadiusChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }

            remove
            {
                IFWPropertyChangedEventHandler<double> refHandler;
                IFWPropertyChangedEventHandler<double> refChange = m_eControlsRadiusChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<double>)Delegate.Remove(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eControlsRadiusChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }
        }

        /// <summary>
        /// Reports the previous and new radius.
        /// </summary>
        protected void RaiseControlsRadiusChanged(double refOldValue, double refNewValue)
        {
            if (this.m_eControlsRadiusChangedEventHandler != null)
            {
                this.m_eControlsRadiusChangedEventHandler(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region ControlsFillColorChanged

        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Fill color", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        public virtual IFWColor ControlsFillColor
        {
            // Returns the current fill color object.
            get { return m_refControlsFillColor; }
            set
            {
                var refOldValue = m_refControlsFillColor;
                // Change is detected with the != operator on IFWColor, so whether two distinct
                // objects with the same color count as a change follows that operator; no
                // validation hook exists.
                if (m_refControlsFillColor != value)
                {
                    m_refControlsFillColor = value;
                    NotifyPropertyChanged("ControlsFillColor");

                    RaiseControlsFillColorChanged(refOldValue, m_refControlsFillColor);
                }
            }
        }

        /// <summary>
        /// Atomic accessors for the fill color event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ControlsFillColorChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<IFWColor> refHandler;
                IFWPropertyChangedEventHandler<IFWColor> refChange = m_eControlsFillColorChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<IFWColor>)Delegate.Combine(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eControlsFillColorChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }

            remove
            {
                IFWPropertyChangedEventHandler<IFWColor> refHandler;
                IFWPropertyChangedEventHandler<IFWColor> refChange = m_eControlsFillColorChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<IFWColor>)Delegate.Remove(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eControlsFillColorChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }
        }

        /// <summary>
        /// Reports the previous and new fill color objects.
        /// </summary>
        protected void RaiseControlsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (m_eControlsFillColorChangedEventHandler != null)
            {
                m_eControlsFillColorChangedEventHandler(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region ControlsOutlineColorChanged

        [IFWComposerAttribute(DisplayedName = "Outline color", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        [IFWViewModelInterfaceProperty]
        public virtual IFWColor ControlsOutlineColor
        {
            // Returns the outline color; the setter uses the same != check and notify order as the
            // fill color.
            get { return m_refControlsOutlineColor; }
            set
            {
                var refOldValue = m_refControlsOutlineColor;
                if (m_refControlsOutlineColor != value)
                {
                    m_refControlsOutlineColor = value;
                    NotifyPropertyChanged("ControlsOutlineColor");

                    RaiseControlsOutlineColorChanged(refOldValue, m_refControlsOutlineColor);
                }
            }
        }

        /// <summary>
        /// Atomic accessors for the outline color event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ControlsOutlineColorChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<IFWColor> refHandler;
                IFWPropertyChangedEventHandler<IFWColor> refChange = m_eControlsOutlineColorChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<IFWColor>)Delegate.Combine(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eControlsOutlineColorChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }

            remove
            {
                IFWPropertyChangedEventHandler<IFWColor> refHandler;
                IFWPropertyChangedEventHandler<IFWColor> refChange = m_eControlsOutlineColorChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<IFWColor>)Delegate.Remove(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eControlsOutlineColorChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }
        }

        /// <summary>
        /// Reports the previous and new outline color objects.
        /// </summary>
        protected void RaiseControlsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (m_eControlsOutlineColorChangedEventHandler != null)
            {
                m_eControlsOutlineColorChangedEventHandler(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region NavigationIconChanged

        /// <summary>
        /// Gets or sets the path to a navigation icon.
        /// </summary>
        [IFWComposerAttribute(Description = "Indicates navigation icon", DisplayedName = "Navigation", Category = "Controls", Role = IFWComposerResourceRole.Icon, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public Uri NavigationIcon
        {
            // Returns the navigation icon address, null by default.
            get { return m_refNavigationIcon; }
            set
            {
                var refOldValue = m_refNavigationIcon;
                var refRequestedValue = value;
                // Any change accepted by ValidateNavigationIconChange, including setting null, is
                // stored, handled, notified and raised in that order.
                if (ValidateNavigationIconChange(refOldValue, refRequestedValue))
                {
                    m_refNavigationIcon = refRequestedValue;
                    // Handler runs before notifications so overrides can prepare the new icon
                    // before listeners react.
                    HandleNavigationIconChanged(refOldValue, m_refNavigationIcon);

                    NotifyPropertyChanged("NavigationIcon");

                    RaiseNavigationIconChanged(refOldValue, m_refNavigationIcon);
                }
            }
        }

        /// <summary>
        /// Atomic accessors for the navigation icon event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> NavigationIconChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<Uri> refHandler;
                IFWPropertyChangedEventHandler<Uri> refChange = m_eNavigationIconChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<Uri>)Delegate.Combine(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eNavigationIconChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }

            remove
            {
                IFWPropertyChangedEventHandler<Uri> refHandler;
                IFWPropertyChangedEventHandler<Uri> refChange = m_eNavigationIconChangedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (IFWPropertyChangedEventHandler<Uri>) Delegate.Remove(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eNavigationIconChangedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }
        }

        /// <summary>
        /// Reports the previous and new Uri, either of which may be null.
        /// </summary>
        protected void RaiseNavigationIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (m_eNavigationIconChangedEventHandler != null)
            {
                m_eNavigationIconChangedEventHandler(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <remarks>
        /// Derived class can override this method to cancel an <see cref="NavigationIconChanged"/> event.
        /// </remarks>
        protected virtual bool ValidateNavigationIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            // System.Uri overloads != to compare addresses, so assigning a different Uri instance
            // for the same address is treated as no change.
            return refOldValue != refRequestedValue;
        }

        /// <remarks>
        /// Derived class can override this method to perform actions when the <see cref="NavigationIcon"/> has changed.
        /// </remarks>
        protected virtual void HandleNavigationIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        #endregion

        #region ScrollToRequested

        /// <summary>
        /// Occurs when <see cref="ScrollTo"/> has been requested.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<int>> ScrollToRequested
        {
            // Atomic subscription to scroll requests; this is how a view learns of ScrollTo calls.
            add
            {
                EventHandler<IFWGenericEventArgs<int>> refHandler;
                EventHandler<IFWGenericEventArgs<int>> refChange = m_eScrollToRequestedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (EventHandler<IFWGenericEventArgs<int>>)Delegate.Combine(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eScrollToRequestedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }

            // Atomic unsubscription from scroll requests.
            remove
            {
                EventHandler<IFWGenericEventArgs<int>> refHandler;
                EventHandler<IFWGenericEventArgs<int>> refChange = m_eScrollToRequestedEventHandler;

                do
                {
                    refHandler = refChange;
                    var refChangedValue = (EventHandler<IFWGenericEventArgs<int>>)Delegate.Remove(refHandler, value);

                    refChange = System.Threading.Interlocked.CompareExchange(ref m_eScrollToRequestedEventHandler, refChangedValue, refHandler);
                }
                while (refChange != refHandler);
            }
        }

        /// <summary>
        /// Raises the <see cref="ScrollToRequested"/> event.
        /// </summary>
        /// <param name="refArgument">Index of the item to scroll to.</param>
        protected void RaiseScrollToRequested(int refArgument)
        {
            // Wraps the requested index in generic event arguments; with no subscriber the request
            // is dropped.
            if (m_eScrollToRequestedEventHandler != null)
            {
                m_eScrollToRequestedEventHandler(this, new IFWGenericEventArgs<int>(refArgument));
            }
        }

        #endregion

        #endregion EventHandlers

        #region Composer events

        #region TreeEvents

        /// <summary>
        /// Shared static descriptor of the tree event, created once per type and used both by the
        /// event accessors and by RaiseLastItemReached, with cascading routing and single dispatch.
        /// </summary>
        public static IFWTreeEvent LastItemReachedTreeEvent = new IFWDispatchableTreeEvent("LastItemReached", IFWRoutingMode.Cascading, IFWDispatchingModes.eDispatchedOnce);

        /// <summary>
        /// Occurs when the last item has been reached.
        /// </summary>
        [IFWComposerAttribute(Category = "Collection", SubCategory = " ", Family = " ", DisplayedName = "Last item is reached", Description = "Raised when the last item has been reached.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the last item has been reached.")]
        [IFWViewModelInterfaceTreeEventAttribute(RoutingMode = IFWRoutingMode.Cascading)]
        public virtual event IFWTreeEventHandler LastItemReached
        {
            // Handlers are stored by the base class's tree-event machinery under
            // LastItemReachedTreeEvent rather than in a delegate field of this class.
            add { this.AddTreeEventHandler(LastItemReachedTreeEvent, value); }
            remove { this.RemoveTreeEventHandler(LastItemReachedTreeEvent, value); }
        }

        /// <summary>
        /// Raises the <see cref="LastItemReached"/> event.
        /// </summary>
        public void RaiseLastItemReached()
        {
            // Logs at high priority before routing the event.
            IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Last item reached !!", IFWLogPriority.High);

            // Routes the tree event with this instance as its source through the inherited
            // RaiseEvent.
            this.RaiseEvent(new IFWTreeEventArgs(LastItemReachedTreeEvent, this));
        }

        #endregion

        #region Methods
        /// <summary>
        /// Scroll to an item using its index.
        /// </summary>
        /// <param name="nIndex">Item index</param>
        [IFWViewModelInterfaceMethod(Description = "Scroll to an item using its index.")]
        [IFWComposerAttribute(Category = "Collection", SubCategory = " ", Family = " ", DisplayedName = "Scroll to", Description = "Scroll to an item using its index.", IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "SelectedIndex" })]
        public virtual void ScrollTo(
            [IFWViewModelInterfaceMethodArgument(Description = "Item index", DefaultValue = 1)]
            [IFWComposerAttribute(DisplayedName = "Index")]
            int nIndex)
        {
            // Does no scrolling itself: it forwards the 1-based index to ScrollToRequested
            // subscribers and leaves SelectedIndex unchanged here.
            this.RaiseScrollToRequested(nIndex);
        }

        /// <summary>
        /// Open a copy of the item outside its collection. 
        /// NOTE: To work, the item must first be visible onscreen inside its collection.
        /// </summary>
        /// <param name="nIndex">Item index</param>
        [IFWViewModelInterfaceMethod(Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.")]
        [IFWComposerAttribute(Category = "Collection", SubCategory = " ", Family = " ", DisplayedName = "Open item", Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.", IsBrowsable = true)]
        public virtual void OpenItem(
            [IFWViewModelInterfaceMethodArgument(Description = "Item index", DefaultValue = 1)]
            [IFWComposerAttribute(DisplayedName = "Index")]
            int nIndex,
            [IFWViewModelInterfaceMethodArgument(Description = "X", DefaultValue = 0.0)]
            [IFWComposerAttribute(DisplayedName = "X")]
            double dX,
            [IFWViewModelInterfaceMethodArgument(Description = "Y", DefaultValue = 0.0)]
            [IFWComposerAttribute(DisplayedName = "Y")]
            double dY, 
            [IFWViewModelInterfaceMethodArgument(Description = "Orientation", DefaultValue = 0.0)]
            [IFWComposerAttribute(DisplayedName = "Orientation"), IFWComposerRangeConstraint(Min = 0.0, Max = 360.0, Precision = 1.0)]
            double dOrientation)
        {
            // Without a collection there is nothing to open, and the call returns silently.
            if (this.Collection == null) { return; }

            // Converts the 1-based argument to the 0-based position the collection's realized
            // window uses.
            var nRelativeIndex = nIndex - 1;

            // Because && binds tighter than ||, this reads as no realized items, or outside the
            // realized window while MaxRealizedItemsCount is non-negative; with first index 4 and
            // max count 5 the window is positions 4 to 8, so index 7 (position 6) passes and index
            // 10 (position 9) fails.
            if (this.Collection.RealizedItems == null ||
                (nRelativeIndex < this.Collection.FirstRealizedItemIndex ||
                 nRelativeIndex >= this.Collection.FirstRealizedItemIndex + this.Collection.MaxRealizedItemsCount) &&
                this.Collection.MaxRealizedItemsCount >= 0)
            {
                // Visibility failures are logged at error level with the index and collection
                // name, then the call returns.
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "OpenItem: Can't perform this action because Index '" + nIndex + "' is not a visible item the collection '" + Collection.Name + "' !", IFWLogPriority.High);
                return;
            }

            // Position within the realized list; in the example above position 6 minus first index
            // 4 gives entry 2.
            int nIndexInRealizedItems = (int)(nRelativeIndex - this.Collection.FirstRealizedItemIndex);
            // Takes the realized entry at that offset.
            IFWCollectionRealizedItemVM refRealizedItem = this.Collection.RealizedItems[nIndexInRealizedItems];
            
            // A null realized entry ends the call silently, without logging.
            if (refRealizedItem != null)
            {
                IFWContainableVisualVM refItemVisual = refRealizedItem.Visual;

                // An entry without a visual is logged as an error, unlike the null entry case.
                if (refItemVisual == null)
                {
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "OpenItem: Can't perform this action because Index '" + nIndex + "' doesn't correspond to a visual in the collection '" + (this.Collection).Name + "' !", IFWLogPriority.High);
                    return;
                }
                
                // Only containers implementing IIFWScrolledContainerFamily can open a copy of
                // their item.
                var refDescModel = refItemVisual.ContainerInterface as Containers.ContainerFamilies.IIFWScrolledContainerFamily;

                // Containers of any other kind make the call end silently.
                if (refDescModel == null) { return; }

                // Passes position and orientation through unchanged, with a fixed true as the last
                // argument.
                refDescModel.OpenItem(dX, dY, dOrientation, true);
            }
        }

        #endregion

        #region OnCollectionChildVisualAdded
        /// <summary>
        /// Runs the base handling first, then sizes the new child's container so an item added
        /// after ItemWidth or ItemHeight changed still gets the current size.
        /// </summary>
        protected override void OnCollectionChildVisualAdded(object sender, IFWGenericEventArgs<IFWContainableVisualVM> args)
        {
            // The base call comes before resizing, so base bookkeeping of the new visual is done
            // when the size is applied.
            base.OnCollectionChildVisualAdded(sender, args);

            var refChildVisual = args.Param;
            
            // A missing visual in the arguments is ignored.
            if (refChildVisual == null)
            {
                return;
            }

            // A visual without a container has nothing to size yet; OnChildVisualContainerChanged
            // sizes it once its container arrives.
            if (refChildVisual.ContainerInterface == null)
            {
                return;
            }

            // Applies the current item size to this container only, not to all children.
            this.UpdateItemSize(refChildVisual.ContainerInterface);
        }
        #endregion OnCollectionChildVisualAdded
        
        /// <summary>
        /// Keeps item size in force when a child swaps its container, since the new container has
        /// not received the size yet.
        /// </summary>
        protected override void OnChildVisualContainerChanged(object sender, IFWPropertyChangedEventArgs<IFWContainerVM> args)
        {
            base.OnChildVisualContainerChanged(sender, args);

            // A container removed to null needs no sizing.
            if (args.NewValue == null)
            {
                return;
            }

            // Sizes only the new container; the old one is left as it is.
            this.UpdateItemSize(args.NewValue);
        }

        /// <summary>
        /// Lets the base apply the new size, then recomputes the ghosts count from whatever
        /// ActualWidth and ActualHeight that leaves.
        /// </summary>
        public override void UpdateSize(double dWidth, double dHeight)
        {
            base.UpdateSize(dWidth, dHeight);

            // Runs after the base call so the count uses the updated actual size.
            this.UpdateRequiredGhostsCount();
        }

        #endregion Methods

        #region Internal methods

        /// <summary>
        /// Resolves SelectedIndex to a container; called on each selection change.
        /// </summary>
        protected void UpdateSelectedContainer()
        {
            // Requires a collection, a children list and a 1-based index between 1 and the
            // children count; anything else clears the selection container.
            if (this.Collection != null && this.Collection.ChildrenVisuals != null
                && this.SelectedIndex >= 1 && this.SelectedIndex <= Collection.ChildrenVisuals.Count)
            {
                // Index 1 maps to the first child, so SelectedIndex 5 reads ChildrenVisuals[4].
                IFWContainableVisualVM visual = this.Collection.ChildrenVisuals[this.SelectedIndex - 1];
                this.SelectedContainer = visual.ContainerInterface;
            }
            else
            {
                // Null is assigned through the setter, so listeners hear about the selection
                // container going away.
                this.SelectedContainer = null;
            }
        }

        /// <summary>
        /// Applies the current item size everywhere: recomputes the ghosts count, then resizes
        /// every child's container.
        /// </summary>
        protected void UpdateItemsSize()
        {
            // The ghosts count is recomputed even when there is no collection, because it depends
            // only on actual and item sizes.
            this.UpdateRequiredGhostsCount();

            // Without a collection or children list only the ghosts count changes.
            if (this.Collection != null && this.Collection.ChildrenVisuals != null)
            {
                foreach (var containableVisual in this.Collection.ChildrenVisuals)
                {
                    // Each child's container goes through UpdateItemSize, which ignores containers
                    // that are not sized.
                    this.UpdateItemSize(containableVisual.ContainerInterface);
                }
            }
        }

        /// <summary>
        /// Virtual so derived classes can size containers differently; called for single containers
        /// on add or change and for all of them from UpdateItemsSize.
        /// </summary>
        protected virtual void UpdateItemSize(IFWContainerVM refContainerVM)
        {
            // Containers that are not IFWSizedContainerVM keep their own size.
            var sizedContainer = refContainerVM as IFWSizedContainerVM;

            if (sizedContainer != null)
            {
                // Each dimension is applied only if positive, and independently, so a usable width
                // is still applied when the height is not.
                if (IFWMathHelper.IsPositiveNumeric(this.ItemWidth))
                {
                    sizedContainer.Width = this.ItemWidth;
                }
                if (IFWMathHelper.IsPositiveNumeric(this.ItemHeight))
                {
                    sizedContainer.Height = this.ItemHeight;
                }
            }
        }

        /// <summary>
        /// Derives the ghosts count from how many items fit across the larger dimension, doubled;
        /// with zero or negative sizes it is 0.
        /// </summary>
        protected void UpdateRequiredGhostsCount()
        {
            // All four sizes must be positive, which also rules out dividing by zero.
            if (this.ActualWidth > 0 && this.ItemWidth > 0 && this.ActualHeight > 0 && this.ItemHeight > 0)
            {
                // With actual size 800 by 600 and items 150 by 150: ceiling of 800/150 is 6,
                // ceiling of 600/150 is 4, the larger is 6, doubled gives 12.
                this.RequiredGhostsCount = (int) (2 * Math.Max(Math.Ceiling(this.ActualWidth / this.ItemWidth), Math.Ceiling(this.ActualHeight / this.ItemHeight)));
            }
            else
            {
                // A collection with no measured size, or no item size, needs no ghosts.
                this.RequiredGhostsCount = 0;
            }
        }

        #endregion
    }
}

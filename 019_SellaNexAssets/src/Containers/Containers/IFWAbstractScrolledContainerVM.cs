using System;
using System.ComponentModel;

using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Common;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Events;
using SellaNex.Assets.Visuals;
using SellaNex.Attributes;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Containers.Containers
{
    /// <summary>
    /// Defines the base abstract class for scrolled containers
    /// </summary>
    public abstract class IFWAbstractScrolledContainerVM : IFWSizedContainerVM, IIFWScrolledContainerFamily
    {
        #region Static Properties

        /// <summary>
        /// Rooting event for MovedOnScreen event
        /// </summary>
        public static IFWTreeEvent MovedOnScreenTreeEvent = new IFWDispatchableTreeEvent("MovedOnScreen", IFWRoutingMode.Cascading, IFWDispatchingModes.DispatchToDisplayZones);

        /// <summary>
        /// Rooting event for MovedOffScreen event
        /// </summary>
        public static IFWTreeEvent MovedOffScreenTreeEvent = new IFWDispatchableTreeEvent("MovedOffScreen", IFWRoutingMode.Cascading, IFWDispatchingModes.DispatchToDisplayZones);

        #endregion

        #region Fields

        /// <summary>
        /// Defines the ShowIcon property's reference value
        /// </summary>
        protected bool m_refShowIcon = false;

        /// <summary>
        /// Defines the DisplayThumbnail property's reference value
        /// </summary>
        protected bool m_refDisplayThumbnail = false;

        /// <summary>
        /// Defines the IsInteractionEnabled property's reference value
        /// </summary>
        protected bool m_refIsInteractionEnabled = true;

        /// <summary>
        /// Defines the IsContainerControlSynchronized property's reference value
        /// </summary>
        protected bool m_refIsContainerControlSynchronized;

        /// <summary>
        /// Defines the ThumbView property's reference value
        /// </summary>
        protected IFWAssetViewVM m_refThumbView = null;

        /// <summary>
        /// Defines the ResizeRatioForOpenedItem property's reference value
        /// </summary>
        protected double m_refResizeRatioForOpenedItem = 1d;

        #endregion

        #region Properties

        /// <summary>
        /// Indicates whether to show the container bottom icon
        /// </summary>
        public bool ShowIcon
        {
            get { return m_refShowIcon; }
            set
            {
                // Unlike the other properties, ShowIcon has no Validate hook. Only a real change
                // of value reaches the handler and the notifications.
                var refOldValue = this.m_refShowIcon;

                if (this.m_refShowIcon != value)
                {
                    this.m_refShowIcon = value;
                    // Every setter in this class follows the same order: store the value, run the
                    // Handle hook, notify bindings, then raise the typed event. Handlers can
                    // therefore rely on the field already holding the new value.
                    this.HandleShowIconChanged(refOldValue, this.m_refShowIcon);
                    this.NotifyPropertyChanged("ShowIcon");
                    this.RaiseShowIconChanged(refOldValue, this.m_refShowIcon);
                }
            }
        }

        /// <summary>
        /// raised when the ShowIcon changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowIconChanged;

        /// <summary>
        /// Raises ShowIconChanged event
        /// </summary>
        /// <param name="refOldValue">The old ShowIcon value</param>
        /// <param name="refNewValue">The new ShowIcon value</param>
        protected void RaiseShowIconChanged(bool refOldValue, bool refNewValue)
        {
            // Raising the event only when handlers are attached avoids a null delegate invocation
            // when nobody is subscribed.
            if (this.ShowIconChanged != null)
            {
                this.ShowIconChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Runs before the raising of the ShowIconChanged event
        /// </summary>
        /// <param name="refOldValue">The old ShowIcon value</param>
        /// <param name="refNewValue">The new ShowIcon value</param>
        protected virtual void HandleShowIconChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets whether the container is displayed as thumbnail or not
        /// </summary>
        public bool DisplayThumbnail
        {
            // This getter reads the field directly, without validation or notification.
            get { return m_refDisplayThumbnail; }
            set
            {
                var refOldValue = this.m_refDisplayThumbnail;

                // The default validation only rejects an unchanged value. Overrides can veto a
                // change, in which case the field, the hooks and both notifications are all
                // skipped.
                if (this.ValidateDisplayThumbnailChange(refOldValue, value))
                {
                    this.m_refDisplayThumbnail = value;
                    this.HandleDisplayThumbnailChanged(refOldValue, this.m_refDisplayThumbnail);
                    this.NotifyPropertyChanged("DisplayThumbnail");
                    this.RaiseDisplayThumbnailChanged(refOldValue, this.m_refDisplayThumbnail);
                }
            }
        }

        /// <summary>
        /// Raised when the DisplayThumbnail has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> DisplayThumbnailChanged;

        /// <summary>
        /// Raises DisplayThumbnailChanged event
        /// </summary>
        /// <param name="refOldValue">The old DisplayThumbnail value</param>
        /// <param name="refNewValue">The new DisplayThumbnail value</param>
        protected void RaiseDisplayThumbnailChanged(bool refOldValue, bool refNewValue)
        {
            if (this.DisplayThumbnailChanged != null)
            {
                this.DisplayThumbnailChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Runs before the raising of the DisplayThumbnailChanged event
        /// </summary>
        /// <param name="refOldValue">The old refDisplayThumbnail value</param>
        /// <param name="refRequestedValue">The new requested value</param>
        /// <returns><c>true</c> : The new value is to be applied. <c>false</c> : The property is not changed.</returns>
        protected virtual bool ValidateDisplayThumbnailChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Runs before the raising of the DisplayThumbnailChanged event
        /// </summary>
        /// <param name="refOldValue">The old DisplayThumbnail value</param>
        /// <param name="refNewValue">The new DisplayThumbnail value</param>
        protected virtual void HandleDisplayThumbnailChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets whether interaction with the container is enabled
        /// </summary>
        public bool IsInteractionEnabled
        {
            get { return m_refIsInteractionEnabled; }
            set
            {
                var refOldValue = this.m_refIsInteractionEnabled;

                // A derived class that vetoes the change here also keeps the container content
                // relation from being recomputed, since that happens in the Handle hook.
                if (this.ValidateIsInteractionEnabledChange(refOldValue, value))
                {
                    this.m_refIsInteractionEnabled = value;
                    this.HandleIsInteractionEnabledChanged(refOldValue, this.m_refIsInteractionEnabled);
                    this.NotifyPropertyChanged("IsInteractionEnabled");
                    this.RaiseIsInteractionEnabledChanged(refOldValue, this.m_refIsInteractionEnabled);
                }
            }
        }

        /// <summary>
        /// Raised when the IsInteractionEnabled has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsInteractionEnabledChanged;

        /// <summary>
        /// Raises IsInteractionEnabledChanged event
        /// </summary>
        /// <param name="refOldValue">The old IsInteractionEnabled value</param>
        /// <param name="refNewValue">The new IsInteractionEnabled value</param>
        protected void RaiseIsInteractionEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsInteractionEnabledChanged != null)
            {
                this.IsInteractionEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Runs before the raising of the IsInteractionEnabledChanged event
        /// </summary>
        /// <param name="refOldValue">The old refIsInteractionEnabled value</param>
        /// <param name="refRequestedValue">The new requested value</param>
        /// <returns><c>true</c> : The new value is to be applied. <c>false</c> : The property is not changed.</returns>
        protected virtual bool ValidateIsInteractionEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Runs before the raising of the IsInteractionEnabledChanged event
        /// </summary>
        /// <param name="refOldValue">The old IsInteractionEnabled value</param>
        /// <param name="refNewValue">The new IsInteractionEnabled value</param>
        protected virtual void HandleIsInteractionEnabledChanged(bool refOldValue, bool refNewValue)
        {
            // Because this runs before NotifyPropertyChanged, listeners to IsInteractionEnabled
            // already see the updated ContainerContentRelation.
            UpdateContainerContentRelation();
        }

        /// <summary>
        /// Gets or sets whether container and content gestures are synchronized
        /// </summary>
        public bool IsContainerControlSynchronized
        {
            get { return m_refIsContainerControlSynchronized; }
            set
            {
                var refOldValue = this.m_refIsContainerControlSynchronized;

                // The shown code stores and announces this flag but does not act on it here. Any
                // effect is left to subclasses and to listeners.
                if (this.ValidateIsContainerControlSynchronizedChange(refOldValue, value))
                {
                    this.m_refIsContainerControlSynchronized = value;
                    this.HandleIsContainerControlSynchronizedChanged(refOldValue, this.m_refIsContainerControlSynchronized);
                    this.NotifyPropertyChanged("IsContainerControlSynchronized");
                    this.RaiseIsContainerControlSynchronizedChanged(refOldValue, this.m_refIsContainerControlSynchronized);
                }
            }
        }

        /// <summary>
        /// Raised when the IsContainerControlSynchronized has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsContainerControlSynchronizedChanged;

        /// <summary>
        /// Raises IsContainerControlSynchronizedChanged event
        /// </summary>
        /// <param name="refOldValue">The old IsContainerControlSynchronized value</param>
        /// <param name="refNewValue">The new IsContainerControlSynchronized value</param>
        protected void RaiseIsContainerControlSynchronizedChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsContainerControlSynchronizedChanged != null)
            {
                this.IsContainerControlSynchronizedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Runs before the raising of the IsContainerControlSynchronizedChanged event
        /// </summary>
        /// <param name="refOldValue">The old refIsContainerControlSynchronized value</param>
        /// <param name="refRequestedValue">The new requested value</param>
        /// <returns><c>true</c> : The new value is to be applied. <c>false</c> : The property is not changed.</returns>
        protected virtual bool ValidateIsContainerControlSynchronizedChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Runs before the raising of the IsContainerControlSynchronizedChanged event
        /// </summary>
        /// <param name="refOldValue">The old IsContainerControlSynchronized value</param>
        /// <param name="refNewValue">The new IsContainerControlSynchronized value</param>
        protected virtual void HandleIsContainerControlSynchronizedChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets thumb view
        /// </summary>
        public IFWAssetViewVM ThumbView
        {
            get { return m_refThumbView; }
            set
            {
                var refOldValue = this.m_refThumbView;

                // References are compared here, so assigning the same view again does nothing,
                // while a different instance always goes through, even if it looks equivalent.
                if (ValidateThumbViewChange(refOldValue, value))
                {
                    this.m_refThumbView = value;
                    // The Handle hook runs before listeners are notified, so the tap subscription
                    // is already moved when ThumbViewChanged fires.
                    this.HandleThumbViewChanged(refOldValue, this.m_refThumbView);
                    this.NotifyPropertyChanged("ThumbView");
                    this.RaiseThumbViewChanged(refOldValue, this.m_refThumbView);
                }
            }
        }

        /// <summary>
        /// Raised when the ThumbView has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWAssetViewVM> ThumbViewChanged;

        /// <summary>
        /// Raises ThumbViewChanged event
        /// </summary>
        /// <param name="refOldValue">The old ThumbView value</param>
        /// <param name="refNewValue">The new ThumbView value</param>
        protected void RaiseThumbViewChanged(IFWAssetViewVM refOldValue, IFWAssetViewVM refNewValue)
        {
            if (this.ThumbViewChanged != null)
            {
                this.ThumbViewChanged(this, new IFWPropertyChangedEventArgs<IFWAssetViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Runs before the raising of the ThumbViewChanged event
        /// </summary>
        /// <param name="refOldValue">The old refThumbView value</param>
        /// <param name="refRequestedValue">The new requested value</param>
        /// <returns><c>true</c> : The new value is to be applied. <c>false</c> : The property is not changed.</returns>
        protected virtual bool ValidateThumbViewChange(IFWAssetViewVM refOldValue, IFWAssetViewVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Runs before the raising of the ThumbViewChanged event
        /// </summary>
        /// <param name="refOldValue">The old ThumbView value</param>
        /// <param name="refNewValue">The new ThumbView value</param>
        protected virtual void HandleThumbViewChanged(IFWAssetViewVM refOldValue, IFWAssetViewVM refNewValue)
        {
            // The thumbnail view shares OnNestedViewTapDetected with the nested view, so a tap on
            // either reaches the same handler. The old view is unsubscribed first so that
            // replacing it never leaves a stale subscription behind.
            if(refOldValue != null)
            {
                refOldValue.TapDetected -= OnNestedViewTapDetected;
            }

            if (refNewValue != null)
            {
                refNewValue.TapDetected += OnNestedViewTapDetected;
            }
        }

        /// <summary>
        /// Gets or sets item resize ratio during open
        /// </summary>
        public double ResizeRatioForOpenedItem
        {
            get { return m_refResizeRatioForOpenedItem; }
            set
            {
                var refOldValue = this.m_refResizeRatioForOpenedItem;

                if (this.ValidateResizeRatioForOpenedItemChange(refOldValue, value))
                {
                    this.m_refResizeRatioForOpenedItem = value;
                    this.HandleResizeRatioForOpenedItemChanged(refOldValue, this.m_refResizeRatioForOpenedItem);
                    this.NotifyPropertyChanged("ResizeRatioForOpenedItem");
                    this.RaiseResizeRatioForOpenedItemChanged(refOldValue, this.m_refResizeRatioForOpenedItem);
                }
            }
        }

        /// <summary>
        /// Raised when the ResizeRatioForOpenedItem has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ResizeRatioForOpenedItemChanged;

        /// <summary>
        /// Raises ResizeRatioForOpenedItemChanged event
        /// </summary>
        /// <param name="refOldValue">The old ResizeRatioForOpenedItem value</param>
        /// <param name="refNewValue">The new ResizeRatioForOpenedItem value</param>
        protected void RaiseResizeRatioForOpenedItemChanged(double refOldValue, double refNewValue)
        {
            if (this.ResizeRatioForOpenedItemChanged != null)
            {
                this.ResizeRatioForOpenedItemChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Runs before the raising of the ResizeRatioForOpenedItemChanged event
        /// </summary>
        /// <param name="refOldValue">The old refResizeRatioForOpenedItem value</param>
        /// <param name="refRequestedValue">The new requested value</param>
        /// <returns><c>true</c> : The new value is to be applied. <c>false</c> : The property is not changed.</returns>
        protected virtual bool ValidateResizeRatioForOpenedItemChange(double refOldValue, double refRequestedValue)
        {
            return (!IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }

        /// <summary>
        /// Runs before the raising of the ResizeRatioForOpenedItemChanged event
        /// </summary>
        /// <param name="refOldValue">The old ResizeRatioForOpenedItem value</param>
        /// <param name="refNewValue">The new ResizeRatioForOpenedItem value</param>
        protected virtual void HandleResizeRatioForOpenedItemChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Occurs when the container should scroll on-screen to make item visible
        /// </summary>
        public event EventHandler ScrollOnScreenRequested;

        /// <summary>
        /// Raises the <c>ScrollOnScreenRequested</c> event
        /// </summary>
        protected void RaiseScrollOnScreenRequested()
        {
            if (ScrollOnScreenRequested != null)
            {
                // Listeners receive null rather than EventArgs.Empty as the event arguments, so
                // handlers must not dereference them.
                ScrollOnScreenRequested(this, null);
            }
        }

        #endregion

        #region Triggers

        /// <summary>
        /// Occurs when item is moved on-screen
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = "Raised when item is moved on-screen")]
        [IFWComposer(Category = "Triggers", DisplayedName = "Moved on-screen", Description = "Raised when item is moved on-screen", IsBrowsable = false)]
        public event IFWTreeEventHandler MovedOnScreen
        {
            // Handlers are stored against the shared static tree event rather than in a delegate
            // field, so they are added and removed through the tree-event routing machinery.
            add { AddTreeEventHandler(MovedOnScreenTreeEvent, value); }
            remove { RemoveTreeEventHandler(MovedOnScreenTreeEvent, value); }
        }

        /// <summary>
        /// Raises <see cref="MovedOnScreen"/> event 
        /// </summary>
        public void RaiseMovedOnScreen()
        {
            // The routed event is created with this container as its source, and it is routed by
            // the tunnel/dispatch mode declared on the static event.
            RaiseEvent(new IFWTreeEventArgs(MovedOnScreenTreeEvent, this));
        }

        /// <summary>
        /// Occurs when item is moved offscreen
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = "Raised when item is moved offscreen")]
        [IFWComposer(Category = "Triggers", DisplayedName = "Moved offscreen", Description = "Raised when item is moved offscreen", IsBrowsable = false)]
        public event IFWTreeEventHandler MovedOffScreen
        {
            add { AddTreeEventHandler(MovedOffScreenTreeEvent, value); }
            remove { RemoveTreeEventHandler(MovedOffScreenTreeEvent, value); }
        }

        /// <summary>
        /// Raises <see cref="MovedOffScreen"/> event 
        /// </summary>
        public void RaiseMovedOffScreen()
        {
            // This is the off-screen counterpart of RaiseMovedOnScreen and uses the same routing
            // and the same source.
            RaiseEvent(new IFWTreeEventArgs(MovedOffScreenTreeEvent, this));
        }

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="IFWAbstractScrolledContainerVM"/> class.
        /// </summary>
        protected IFWAbstractScrolledContainerVM()
            : base()
        {
            // The initial relation matches IsInteractionEnabled's default of true. If that default
            // changes, this line and ComputeContainerContentRelation need to stay consistent.
            ContainerContentRelation = ContainerContentRelations.Common;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Opens item outside of the collection
        /// </summary>
        /// <param name="x">X value</param>
        /// <param name="y">Y value</param>
        /// <param name="orientation">Orientation value</param>
        [IFWViewModelInterfaceMethod(Description = "Open copy outside of collection")]
        [IFWComposer(Category = "Actions", DisplayedName = "Open item", Description = "Open copy outside of collection. WARNING : this action only works if the asset is visible.")]
        public virtual void OpenItem(
            [IFWViewModelInterfaceMethodArgument(Description = "X", DefaultValue = 0.0)]
            [IFWComposer(DisplayedName="X")]
            double x, 
            [IFWViewModelInterfaceMethodArgument(Description = "Y", DefaultValue = 0.0)]
            [IFWComposer(DisplayedName="Y")]
            double y,
            [IFWViewModelInterfaceMethodArgument(Description = "Orientation", DefaultValue = 0.0)]
            [IFWComposer(DisplayedName="Orientation")]
            [IFWComposerRangeConstraint(Min=0, Max=360.0, Precision=1)]
            double orientation)
        {
            // Scripted callers always pass false for localPosition, so x and y from the composer
            // are never treated as local coordinates here.
            this.OpenItem(x, y, orientation, false);
        }

        /// <summary>
        /// Opens item outside of the collection
        /// </summary>
        /// <param name="x">X value</param>
        /// <param name="y">Y value</param>
        /// <param name="orientation">Orientation value</param>
        /// <param name="localPosition">local position</param>
        public virtual void OpenItem(double x, double y, double orientation, bool localPosition)
        {
            // The opened copy starts from the container's own size scaled by the ratio. For
            // example, Width 400, Height 300 and ratio 1.5 give 600 by 450.
            double width = Width*ResizeRatioForOpenedItem;
            double height = Height*ResizeRatioForOpenedItem;

            // When the container shows its thumbnail, the thumbnail's rendered size takes priority
            // and NestedView is not consulted at all, even when ThumbView is null.
            if (DisplayThumbnail)
            {
                if (ThumbView != null)
                {
					// An ActualWidth of zero, as before the view has been laid out, keeps the
					// container-based width instead of producing a zero-sized copy. Width and
					// height fall back independently of each other.
					if(!IFWMathHelper.Equal(ThumbView.ActualWidth, 0d))
					{
	                    // With ThumbView.ActualWidth 120 and ratio 2, the copy is 240 wide,
	                    // whatever the container's own Width is.
	                    width = ThumbView.ActualWidth*ResizeRatioForOpenedItem;
					}

					// The height is checked on its own, so a view with a measured width but no
					// measured height yields a mix of view width and container height.
					if(!IFWMathHelper.Equal(ThumbView.ActualHeight, 0d))
					{
	                    height = ThumbView.ActualHeight*ResizeRatioForOpenedItem;
					}
                }
            }
            else if (NestedView != null)
            {
				// The same zero check applies to the nested view. A nested view that has not been
				// rendered leaves the container-based size in place.
				if(!IFWMathHelper.Equal(NestedView.ActualWidth, 0d))
				{
                    width = NestedView.ActualWidth*ResizeRatioForOpenedItem;
				}

				if(!IFWMathHelper.Equal(NestedView.ActualHeight, 0d))
				{
                    height = NestedView.ActualHeight*ResizeRatioForOpenedItem; 
				}
            }

            // Opening is reported as an item drop at the given position, carrying the computed
            // size. The true argument marks the drop as coming from OpenItem, and localPosition is
            // passed through unchanged.
            RaiseItemDropped(x, y, orientation, width, height, true, localPosition);
        }

        /// <summary>
        /// scroll on-screen
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Scroll on-screen")]
        [IFWComposer(Category = "Actions", DisplayedName = "Scroll on-screen", Description = "Scroll on-screen", IsBrowsable = false)]
        public virtual void ScrollOnScreen()
        {
            // This action only raises the request. The actual scrolling is left to whatever
            // listens to ScrollOnScreenRequested.
            RaiseScrollOnScreenRequested();
        }

        /// <summary>
        /// Handles the <see cref="Common.IFWAbstractViewVM.TapDetected"/> event of the nested view.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="IFWTapDetectionEventArgs"/> instance containing the event data.</param>
        protected virtual void OnNestedViewTapDetected(object sender, IFWTapDetectionEventArgs args)
        {
        }

        /// <summary>
        /// Handles NestedView changed
        /// </summary>
        /// <param name="refOldValue">The old NestedView value</param>
        /// <param name="refNewValue">The new NestedView value</param>
        protected override void HandleNestedViewChanged(IFWAbstractContainableViewVM refOldValue, IFWAbstractContainableViewVM refNewValue)
        {
            // The handler is detached from the old nested view before it is attached to the new
            // one, so a view never receives the handler twice. This runs before the base handling
            // so that the tap wiring is already current when the base reacts to the change.
            if (refOldValue != null)
            {
                refOldValue.TapDetected -= OnNestedViewTapDetected;
            }

            if (refNewValue != null)
            {
                refNewValue.TapDetected += OnNestedViewTapDetected;
            }

            // Overrides that replace this method still need to call the base, or the base class's
            // own NestedView handling is skipped.
            base.HandleNestedViewChanged(refOldValue, refNewValue);
        }

        /// <summary>
        /// Updates the container content relations.
        /// </summary>
        protected void UpdateContainerContentRelation()
        {
            // The relation is recomputed from the current property values, never toggled, so
            // calling this repeatedly is harmless.
            ContainerContentRelation = ComputeContainerContentRelation();
        }

        /// <summary>
        /// Computes the container content relation.
        /// </summary>
        /// <returns>The container content relation</returns>
        protected virtual ContainerContentRelations ComputeContainerContentRelation()
        {
            // Disabling interaction makes container and content independent. When interaction is
            // enabled, the relation is always Common, and derived classes can override this to add
            // other cases.
            if (!IsInteractionEnabled)
            {
                return ContainerContentRelations.Independent;
            }

            return ContainerContentRelations.Common;
        }



        #region IFWContainerVM

        /// <summary>
        /// Releases all unmanaged and managed resources
        /// </summary>
        public override void Dispose()
        {
            // Clearing ThumbView goes through the setter, so HandleThumbViewChanged detaches the
            // tap handler from the thumbnail before the base disposes the rest.
            ThumbView = null;

            base.Dispose();
        }

        #endregion

        #region IIFWDraggableContainer

        /// <summary>
        /// Occurs when drag started
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = "Raised when drag started")]
        [IFWComposer(Category = "Drag & drop", DisplayedName = "DragStarted", Description = "Raised when ...")]
        public event IFWTreeEventHandler DragStarted
        {
            // The drag-and-drop triggers are shared static events from IFWDragDropTriggers and are
            // not defined by this class. Handlers subscribed here are registered against those
            // shared triggers.
            add { AddTreeEventHandler(IFWDragDropTriggers.DragStarted, value); }
            remove { RemoveTreeEventHandler(IFWDragDropTriggers.DragStarted, value); }
        }

        /// <summary>
        /// Raises <see cref="DragStarted"/> event 
        /// </summary>
        public void RaiseDragStarted()
        {
            // Drag arguments carry this container and its Visual, so handlers can reach both the
            // view model and its visual.
            RaiseEvent(new IFWDragTreeEventArgs(IFWDragDropTriggers.DragStarted, this, Visual));
        }

        /// <summary>
        /// Occurs when a drag'n drop enters
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = "Raised when ...")]
        [IFWComposer(Category = "Drag & drop", DisplayedName = "DragEnter", Description = "Raised when ...")]
        public event IFWTreeEventHandler DragEnter
        {
            add { AddTreeEventHandler(IFWDragDropTriggers.DragEnter, value); }
            remove { RemoveTreeEventHandler(IFWDragDropTriggers.DragEnter, value); }
        }

        /// <summary>
        /// Raises <see cref="DragEnter"/> event 
        /// </summary>
        /// <param name="dropTarget">The drop target</param>
        public void RaiseDragEnter(IFWVisualVM dropTarget)
        {
            // The drop target is passed through as given, with no null check in this method.
            RaiseEvent(new IFWDragDropTreeEventArgs(IFWDragDropTriggers.DragEnter, this, Visual, dropTarget));
        }

        /// <summary>
        /// Occurs when a drag'n drop leave
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = "Raised when ...")]
        [IFWComposer(Category = "Drag & drop", DisplayedName = "DragLeave", Description = "Raised when ...")]
        public event IFWTreeEventHandler DragLeave
        {
            add { AddTreeEventHandler(IFWDragDropTriggers.DragLeave, value); }
            remove { RemoveTreeEventHandler(IFWDragDropTriggers.DragLeave, value); }
        }

        /// <summary>
        /// Raises <see cref="DragLeave"/> event 
        /// </summary>
        /// <param name="dropTarget">The drop target</param>
        public void RaiseDragLeave(IFWVisualVM dropTarget)
        {
            // This is the same argument shape as DragEnter, identified as a leave by its trigger.
            RaiseEvent(new IFWDragDropTreeEventArgs(IFWDragDropTriggers.DragLeave, this, Visual, dropTarget));
        }

        /// <summary>
        /// occurs when a drag'n drop is dropped over the container
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = "Raised when ...")]
        [IFWComposer(Category = "Drag & drop", DisplayedName = "DroppedOver", Description = "Raised when ...")]
        public event IFWTreeEventHandler DroppedOver
        {
            add { AddTreeEventHandler(IFWDragDropTriggers.DroppedOver, value); }
            remove { RemoveTreeEventHandler(IFWDragDropTriggers.DroppedOver, value); }
        }

        /// <summary>
        /// Raises <see cref="DroppedOver"/> event 
        /// </summary>
        /// <param name="dropTarget">The drop target</param>
        public void RaiseDroppedOver(IFWVisualVM dropTarget)
        {
            // The shape matches DragEnter and DragLeave. Only the trigger differs.
            RaiseEvent(new IFWDragDropTreeEventArgs(IFWDragDropTriggers.DroppedOver, this, Visual, dropTarget));
        }

        #endregion

        #endregion
    }
}

using System;
using System.Linq;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Assets.Composites;
using SellaNex.Attributes;
using SellaNex.Interfaces;

using SellaNex.Assets.Collections.CollectionAssetViews.Events;
using SellaNex.Assets.Visuals;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Common;
using SellaNex.Maths;
using SellaNex.Assets.Collections.CollectionViews.Common;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// Represents a view of a collection with a Carousel effect.
    /// </summary>
    [IFWCollectionViewDefinition(Name = "Carousel",
                                 ContainerFamilyType = typeof(IIFWCarouselContainerFamily))]
    [IFWComposerAttribute(DisplayedName = "Carousel", IsBrowsable = true)]
    public class IFWCarouselCollectionViewVM : IFWAbstractFocusCollectionViewVM, IIFWCollectionWithOrientation
    {
        #region Properties
        /// <summary>
        /// Gets/Sets the Orientation of the carousel.
        /// </summary> 
        protected IFWAxis m_refAxis = IFWAxis.Horizontal;

        /// <summary>
        /// Gets/Sets the Orientation of the carousel
        /// </summary> 
        [IFWViewModelInterfaceProperty, IFWComposer(Description = "Indicates the orientation of the carousel", DisplayedName = "Orientation", IsBrowsable = true, Category = "Appearance")]
        public IFWAxis Axis
        {
            // Assignments go through ValidateAxisChange, so setting the current axis again raises
            // nothing.
            get { return m_refAxis; }
            set
            {
                IFWAxis refOldValue = this.m_refAxis;

                // Order matters: the field is stored first, so HandleAxisChanged and all listeners
                // already read the new value. The subclass hook runs before bindings and
                // AxisChanged listeners are told.
                if (ValidateAxisChange(refOldValue, value))
                {
                    m_refAxis = value;
                    HandleAxisChanged(refOldValue, this.m_refAxis);
                    this.NotifyPropertyChanged("Axis");
                    RaiseAxisChanged(refOldValue, this.m_refAxis);
                }
            }
        }

        /// <summary>
        /// Raised when the Axis property is changed
        /// </summary> 
        public event IFWPropertyChangedEventHandler<IFWAxis> AxisChanged;

        /// <summary>
        /// Raise the AxisChanged event.
        /// </summary>
        /// <param name="refOldValue">Old value of the property.</param>
        /// <param name="refNewValue">new value of the property.</param>
        protected void RaiseAxisChanged(IFWAxis refOldValue, IFWAxis refNewValue)
        {
            if (AxisChanged != null)
            {
                AxisChanged(this, new IFWPropertyChangedEventArgs<IFWAxis>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Test if the new value has to be set.
        /// Subclasses can override this method to add constraints.
        /// </summary>
        /// <param name="refOldValue">Value to be changed.</param>
        /// <param name="refRequestedValue">Requested new Value.</param>
        /// <returns>True if the new value has to be set.</returns>
        protected virtual bool ValidateAxisChange(IFWAxis refOldValue, IFWAxis refRequestedValue)
        {
            // The default rule accepts any axis that differs from the current one. Overrides can
            // narrow this.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handle the Axis changed event.
        /// </summary>
        /// <param name="refOldValue">Old Axis value.</param>
        /// <param name="refNewValue">New Axis value.</param>
        protected virtual void HandleAxisChanged(IFWAxis refOldValue, IFWAxis refNewValue)
        {
        }

        /// <summary>
        /// Gets/Sets the viewAngle of the carousel.
        /// </summary> 
        protected Double m_refViewAngle = 20;

        /// <summary>
        /// Constraint: all values can be applied between this minimum and this maximum.
        /// </summary> 
        private const Double c_dVIEW_ANGLE_MINIMUM = -90;

        /// <summary>
        /// Constraint: all values can be applied between this minimum and this maximum.
        /// </summary> 
        private const Double c_dVIEW_ANGLE_MAXIMUM = 90;

        /// <summary>
        /// Sets the view angle of the carousel.
        /// </summary> 
        [IFWComposerRangeConstraint(Min = c_dVIEW_ANGLE_MINIMUM, Max = c_dVIEW_ANGLE_MAXIMUM, Precision = 1), IFWViewModelInterfaceProperty, IFWComposer(DisplayedName = "View angle", IsBrowsable = true, Category = "Appearance")]
        public Double ViewAngle
        {
            get { return m_refViewAngle; }
            // A rejected value leaves the field, bindings and events untouched. The caller gets no
            // exception.
            set
            {
                Double dOldValue = this.m_refViewAngle;

                // Steps run in the same order as Axis: store, hook, NotifyPropertyChanged, then
                // ViewAngleChanged.
                if (ValidateViewAngleChange(dOldValue, value))
                {
                    m_refViewAngle = value;
                    HandleViewAngleChanged(dOldValue, this.m_refViewAngle);
                    this.NotifyPropertyChanged("ViewAngle");
                    RaiseViewAngleChanged(dOldValue, this.m_refViewAngle);
                }
            }
        }

        /// <summary>
        /// Raised when the ViewAngle property is changed
        /// </summary> 
        public event IFWPropertyChangedEventHandler<Double> ViewAngleChanged;

        /// <summary>
        /// Raise the ViewAngleChanged event.
        /// </summary>
        /// <param name="refOldValue">Old value of the property.</param>
        /// <param name="refNewValue">new value of the property.</param>
        protected void RaiseViewAngleChanged(Double refOldValue, Double refNewValue)
        {
            if (ViewAngleChanged != null)
            {
                ViewAngleChanged(this, new IFWPropertyChangedEventArgs<Double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle the ViewAngle changed event.
        /// </summary>
        /// <param name="refOldValue">Old ViewAngle value.</param>
        /// <param name="refNewValue">New ViewAngle value.</param>
        protected virtual void HandleViewAngleChanged(Double refOldValue, Double refNewValue)
        {
        }

        /// <summary>
        /// Test if the new value has to be set.
        /// Subclasses can override this method to add constraints.
        /// </summary>
        /// <param name="refOldValue">Value to be changed.</param>
        /// <param name="refRequestedValue">Requested new Value.</param>
        /// <returns>True if the new value has to be set.</returns>
        protected virtual bool ValidateViewAngleChange(Double refOldValue, Double refRequestedValue)
        {
            // The bounds are inclusive, so -90 and 90 are accepted. Anything outside is dropped
            // and only logged at information priority. For example, setting 95 keeps the previous
            // angle.
            if (refRequestedValue < c_dVIEW_ANGLE_MINIMUM || refRequestedValue > c_dVIEW_ANGLE_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "View angle is not within the interval [" + c_dVIEW_ANGLE_MINIMUM + "," + c_dVIEW_ANGLE_MAXIMUM + "]", IFWLogPriority.Low);
                return false;
            }

            // The comparison goes through IFWMathHelper.Equal rather than ==, so a request that
            // helper treats as equal to the current angle changes nothing and raises no event.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Gets/Sets the diameter of the carousel.
        /// </summary> 
        protected Double m_refDiameter = 0.7;

        /// <summary>
        /// Constraint: all diameter values can be applied between this minimum and this maximum.
        /// </summary> 
        private const Double c_dDIAMETER_MINIMUM = 0;

        /// <summary>
        /// Constraint: all diameter values can be applied between this minimum and this maximum.
        /// </summary> 
        private const Double c_dDIAMETERE_MAXIMUM = 2;

        /// <summary>
        /// Sets the diameter of the carousel.
        /// </summary> 
        [IFWViewModelInterfaceProperty, IFWComposer(DisplayedName = "Diameter", IsBrowsable = true, Category = "Appearance"), IFWComposerRangeConstraint(Min = c_dDIAMETER_MINIMUM, Max = c_dDIAMETERE_MAXIMUM, Precision = 0.1)]
        public Double Diameter
        {
            get { return m_refDiameter; }
            // Same pattern as ViewAngle: out-of-range or equal requests are ignored without an
            // exception.
            set
            {
                Double dOldValue = this.m_refDiameter;

                if (ValidateDiameterChange(dOldValue, value))
                {
                    m_refDiameter = value;
                    HandleDiameterChanged(dOldValue, this.m_refDiameter);
                    this.NotifyPropertyChanged("Diameter");
                    RaiseDiameterChanged(dOldValue, this.m_refDiameter);
                }
            }
        }

        /// <summary>
        /// Raised when the Diameter property is changed
        /// </summary> 
        public event IFWPropertyChangedEventHandler<Double> DiameterChanged;

        /// <summary>
        /// Raise the DiameterChanged event.
        /// </summary>
        /// <param name="refOldValue">Old value of the property.</param>
        /// <param name="refNewValue">new value of the property.</param>
        protected void RaiseDiameterChanged(Double refOldValue, Double refNewValue)
        {
            if (DiameterChanged != null)
            {
                DiameterChanged(this, new IFWPropertyChangedEventArgs<Double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle the Diameter changed event.
        /// </summary>
        /// <param name="refOldValue">Old Diameter value.</param>
        /// <param name="refNewValue">New Diameter value.</param>
        protected virtual void HandleDiameterChanged(Double refOldValue, Double refNewValue)
        {
        }

        /// <summary>
        /// Test if the new value has to be set.
        /// Subclasses can override this method to add constraints.
        /// </summary>
        /// <param name="refOldValue">Value to be changed.</param>
        /// <param name="refRequestedValue">Requested new Value.</param>
        /// <returns>True if the new value has to be set.</returns>
        protected virtual bool ValidateDiameterChange(Double refOldValue, Double refRequestedValue)
        {
            // The inclusive range is [0, 2], so a diameter of 0 is accepted. The same bounds feed
            // the composer range attribute on Diameter, with a step of 0.1.
            if (refRequestedValue < c_dDIAMETER_MINIMUM || refRequestedValue > c_dDIAMETERE_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Diameter is not within the interval [" + c_dDIAMETER_MINIMUM + "," + c_dDIAMETERE_MAXIMUM + "]", IFWLogPriority.Low);
                return false;
            }

            // Equality uses IFWMathHelper.Equal, so changes that helper counts as equal are not
            // propagated.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Gets/Sets if the carousel appears in "flat view mode" (in 2D).
        /// </summary> 
        protected Boolean m_refFlatView = false;

        /// <summary>
        /// Sets if the carousel appears in "flat view mode" (in 2D).
        /// </summary> 
        [IFWViewModelInterfaceProperty, IFWComposer(DisplayedName = "Flat view", IsBrowsable = true, Category = "Appearance")]
        public Boolean FlatView
        {
            get { return m_refFlatView; }
            // This setter has no Validate hook, so a subclass cannot veto a change. Only a plain
            // inequality test guards it.
            set
            {
                Boolean bOldValue = this.m_refFlatView;

                // An unchanged value is skipped, so listeners fire only on a real toggle.
                if (m_refFlatView != value)
                {
                    m_refFlatView = value;
                    HandleFlatViewChanged(bOldValue, this.m_refFlatView);
                    this.NotifyPropertyChanged("FlatView");
                    RaiseFlatViewChanged(bOldValue, this.m_refFlatView);
                }
            }
        }

        /// <summary>
        /// Raised when the FlatView property is changed
        /// </summary> 
        public event IFWPropertyChangedEventHandler<Boolean> FlatViewChanged;

        /// <summary>
        /// Raise the FlatViewChanged event.
        /// </summary>
        /// <param name="refOldValue">Old value of the property.</param>
        /// <param name="refNewValue">new value of the property.</param>
        protected void RaiseFlatViewChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (FlatViewChanged != null)
            {
                FlatViewChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle the FlatView changed event.
        /// </summary>
        /// <param name="refOldValue">Old FlatView value.</param>
        /// <param name="refNewValue">New FlatView value.</param>
        protected virtual void HandleFlatViewChanged(Boolean refOldValue, Boolean refNewValue)
        {
        }

        /// <summary>
        /// Gets/Sets the value of the DisplayBackOfItems property
        /// </summary> 
        protected Boolean m_refDisplayBackOfItems = true;

        /// <summary>
        /// Gets/Sets the value of the property "DisplayBackOfItems".
        /// </summary>
        [IFWViewModelInterfaceProperty, IFWComposer(Description = "Display back of items", DisplayedName = "Display back of items", IsBrowsable = true, Category = "Appearance")]
        public Boolean DisplayBackOfItems
        {
            get { return m_refDisplayBackOfItems; }
            set
            {
                Boolean boolOldValue = this.m_refDisplayBackOfItems;

                // Unlike FlatView, this property goes through an overridable validation hook
                // before it is stored.
                if (ValidateDisplayBackOfItemsChange(boolOldValue, value))
                {
                    m_refDisplayBackOfItems = value;

                    HandleDisplayBackOfItemsChanged(boolOldValue, this.m_refDisplayBackOfItems);
                    this.NotifyPropertyChanged("DisplayBackOfItems");
                    RaiseDisplayBackOfItemsChanged(boolOldValue, this.m_refDisplayBackOfItems);
                }
            }
        }

        /// <summary>
        /// Raised when the DisplayBackOfItems property is changed
        /// </summary> 
        public event IFWPropertyChangedEventHandler<Boolean> DisplayBackOfItemsChanged;

        /// <summary>
        /// Raise the DisplayBackOfItemsChanged event.
        /// </summary>
        /// <param name="refOldValue">Old value of the property.</param>
        /// <param name="refNewValue">new value of the property.</param>
        protected void RaiseDisplayBackOfItemsChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (DisplayBackOfItemsChanged != null)
            {
                DisplayBackOfItemsChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Test if the new value has to be set.
        /// Subclasses can override this method to add constraints.
        /// </summary>
        /// <param name="refOldValue">Value to be changed.</param>
        /// <param name="refRequestedValue">Requested new Value.</param>
        /// <returns>True if the new value has to be set.</returns>
        protected virtual Boolean ValidateDisplayBackOfItemsChange(Boolean refOldValue, Boolean refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handle the DisplayBackOfItems changed event.
        /// </summary>
        /// <param name="refOldValue">Old DisplayBackOfItems value.</param>
        /// <param name="refNewValue">New DisplayBackOfItems value.</param>
        protected virtual void HandleDisplayBackOfItemsChanged(Boolean refOldValue, Boolean refNewValue)
        {
        }

        /// <summary>
        /// Gets/Sets if the shadow of the carousel can be displayed or not
        /// </summary>
        protected Boolean m_refShowCarouselShadow = false;

        /// <summary>
        /// Gets/Sets if the shadow of the carousel can be displayed or not
        /// </summary>
        [IFWViewModelInterfaceProperty, IFWComposer(DisplayedName = "Show carousel shadow", IsBrowsable = true, Category = "Appearance")]
        public Boolean ShowCarouselShadow
        {
            get { return m_refShowCarouselShadow; }
            // There is no Validate hook here; any different value is stored and announced.
            set
            {
                Boolean bOldValue = this.m_refShowCarouselShadow;

                if (m_refShowCarouselShadow != value)
                {
                    m_refShowCarouselShadow = value;
                    HandleShowCarouselShadowChanged(bOldValue, this.m_refShowCarouselShadow);
                    this.NotifyPropertyChanged("ShowCarouselShadow");
                    RaiseShowCarouselShadowChanged(bOldValue, this.m_refShowCarouselShadow);
                }
            }
        }

        /// <summary>
        /// Raised when the ShowCarouselShadow property is changed
        /// </summary> 
        public event IFWPropertyChangedEventHandler<Boolean> ShowCarouselShadowChanged;

        /// <summary>
        /// Raise the ShowCarouselShadowChanged event.
        /// </summary>
        /// <param name="refOldValue">Old value of the property.</param>
        /// <param name="refNewValue">new value of the property.</param>
        protected void RaiseShowCarouselShadowChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (ShowCarouselShadowChanged != null)
            {
                ShowCarouselShadowChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle the ShowCarouselShadow changed event.
        /// </summary>
        /// <param name="refOldValue">Old ShowCarouselShadow value.</param>
        /// <param name="refNewValue">New ShowCarouselShadow value.</param>
        protected virtual void HandleShowCarouselShadowChanged(Boolean refOldValue, Boolean refNewValue)
        {
        }

        /// <summary>
        /// Gets/Sets if the item's shadow can be display or not
        /// </summary>
        protected Boolean m_refShowItemShadows = true;

        /// <summary>
        /// Gets/Sets if the item's shadow can be display or not
        /// </summary>
        [IFWViewModelInterfaceProperty, IFWComposer(DisplayedName = "Show item shadows", IsBrowsable = true, Category = "Appearance")]
        public Boolean ShowItemShadows
        {
            get { return m_refShowItemShadows; }
            // There is no Validate hook here; any different value is stored and announced.
            set
            {
                Boolean bOldValue = this.m_refShowItemShadows;

                if (m_refShowItemShadows != value)
                {
                    m_refShowItemShadows = value;
                    HandleShowItemShadowsChanged(bOldValue, this.m_refShowItemShadows);
                    this.NotifyPropertyChanged("ShowItemShadows");
                    RaiseShowItemShadowsChanged(bOldValue, this.m_refShowItemShadows);
                }
            }
        }

        /// <summary>
        /// Raised when the ShowItemShadows property is changed
        /// </summary> 
        public event IFWPropertyChangedEventHandler<Boolean> ShowItemShadowsChanged;

        /// <summary>
        /// Raise the ShowItemShadowsChanged event.
        /// </summary>
        /// <param name="refOldValue">Old value of the property.</param>
        /// <param name="refNewValue">new value of the property.</param>
        protected void RaiseShowItemShadowsChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (ShowItemShadowsChanged != null)
            {
                ShowItemShadowsChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle the ShowItemShadows changed event.
        /// </summary>
        /// <param name="refOldValue">Old ShowItemShadows value.</param>
        /// <param name="refNewValue">New ShowItemShadows value.</param>
        protected virtual void HandleShowItemShadowsChanged(Boolean refOldValue, Boolean refNewValue)
        {
        }
        #endregion // Properties

        #region WCF Properties
        #region ShowFeedback
        /// <summary>
        /// Gets/Sets if the representation can display a usage animation.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Show usage animation.", DisplayedName = "Show usage animation", IsBrowsable = true, Category = "Appearance")]
        public override Boolean ShowFeedback
        {
            // This override adds the designer attributes; storage and behaviour stay in the base
            // property.
            get
            {
                return base.ShowFeedback;
            }
            set
            {
                base.ShowFeedback = value;
            }
        }
        #endregion // ShowFeedback
        #region Elasticity
        /// <summary>
        /// Gets/Sets a value between 0 and 1 that indicates how much will be the elasticity of the scroll animation.
        /// A value of 0 means there is no elasticity.
        /// </summary>
        public override Double Elasticity { get; set; }
        #endregion // Elasticity
        #endregion // WCF Properties
        #region WCF Events

        #region StartedScrolling
        /// <summary>
        /// Raised when the scroll of carousel has been started.
        /// </summary>
        public static IFWTreeEvent StartedScrollingTreeEvent = new IFWDispatchableTreeEvent("StartedScrolling", IFWRoutingMode.Direct, IFWDispatchingModes.NonRemoteable);

        /// <summary>
        /// Raised when the scroll of carousel has been started.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the scroll of carousel has been started.")]
        [IFWComposer(Category = "Carousel", SubCategory = " ", Family = " ", DisplayedName = "StartedScrolling", Description = "Raised when the scroll of carousel has been started.", IsBrowsable = false)]
        public event IFWTreeEventHandler StartedScrolling
        {
            // Handlers are kept in the tree-event store under StartedScrollingTreeEvent.
            // RaiseStartedScrolling dispatches through the same key, so both sides must use this
            // one static instance.
            add { AddTreeEventHandler(StartedScrollingTreeEvent, value); }
            remove { RemoveTreeEventHandler(StartedScrollingTreeEvent, value); }
        }

        /// <summary>
        /// Raised when the scroll of carousel has been started.
        /// </summary>
        protected void RaiseStartedScrolling()
        {
            // Dispatched as a tree event with Direct routing, as declared on
            // StartedScrollingTreeEvent.
            RaiseEvent(new IFWTreeEventArgs(IFWCarouselCollectionViewVM.StartedScrollingTreeEvent, this));
        }
        #endregion

        #region Scrolled
        /// <summary>
        /// Raised when this Collection has been scrolled.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Raised when this Collection has been scrolled.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Carousel", SubCategory = " ", Family = " ", DisplayedName = "Is scrolled", Description = "Raised when this Collection has been scrolled.", IsBrowsable = true)]
        public override event IFWTreeEventHandler Scrolled
        {
            // Handlers are registered under the base class's ScrolledTreeEvent key, so the base
            // code that raises Scrolled reaches handlers added through this override.
            add { AddTreeEventHandler(IFWAbstractScrollCollectionViewVM.ScrolledTreeEvent, value); }
            remove { RemoveTreeEventHandler(IFWAbstractScrollCollectionViewVM.ScrolledTreeEvent, value); }
        }
        #endregion
        #region MovedToPrevious
        /// <summary>
        /// Raised when this Collection is moved to the previous item.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Raised when this Collection is moved to the previous item.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Carousel", SubCategory = " ", Family = " ", DisplayedName = "Is moved to the previous item", Description = "Raised when this Collection is moved to the previous item.", IsBrowsable = true)]
        public override event IFWTreeEventHandler MovedToPrevious
        {
            // The key is the base MovedToPreviousTreeEvent, so the base Previous logic reaches
            // these handlers.
            add { AddTreeEventHandler(IFWAbstractFocusCollectionViewVM.MovedToPreviousTreeEvent, value); }
            remove { RemoveTreeEventHandler(IFWAbstractFocusCollectionViewVM.MovedToPreviousTreeEvent, value); }
        }
        #endregion


        #region MovedToNext
        /// <summary>
        /// Raised when this Collection is moved to the next item.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Raised when this Collection is moved to the next item.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Carousel", SubCategory = " ", Family = " ", DisplayedName = "Is moved to the next item", Description = "Raised when this Collection is moved to the next item.", IsBrowsable = true)]
        public override event IFWTreeEventHandler MovedToNext
        {
            // The key is the base MovedToNextTreeEvent, so the base Next logic reaches these
            // handlers.
            add { AddTreeEventHandler(IFWAbstractFocusCollectionViewVM.MovedToNextTreeEvent, value); }
            remove { RemoveTreeEventHandler(IFWAbstractFocusCollectionViewVM.MovedToNextTreeEvent, value); }
        }
        #endregion

        #region ReachedIndex
        /// <summary>
        /// Raised when the index in parameter has been reached.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Raised when the index in parameter has been reached.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Carousel", SubCategory = " ", Family = " ", DisplayedName = "Reaches index", Description = "Raised when the index in parameter has been reached.", IsBrowsable = true)]
        public override event IFWReachedIndexTreeEventHandler ReachedIndex
        {
            // The key is REACHED_INDEX on IFWReachedIndexTreeEventArgs, not a static on this
            // class. Raising must use that same key.
            add { AddTreeEventHandler(IFWReachedIndexTreeEventArgs.REACHED_INDEX, value); }
            remove { RemoveTreeEventHandler(IFWReachedIndexTreeEventArgs.REACHED_INDEX, value); }
        }
        #endregion

        #region LastItemReached
        /// <summary>
        /// Raised when the last item has been reached.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Raised when the last item has been reached.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Carousel", SubCategory = " ", Family = " ", DisplayedName = "Last item is reached", Description = "Raised when the last item has been reached.", IsBrowsable = true)]
        public override event IFWTreeEventHandler LastItemReached
        {
            // The key is the base LastItemReachedTreeEvent.
            add { AddTreeEventHandler(IFWAbstractIndexCollectionViewVM.LastItemReachedTreeEvent, value); }
            remove { RemoveTreeEventHandler(IFWAbstractIndexCollectionViewVM.LastItemReachedTreeEvent, value); }
        }
        #endregion
        #endregion // WCF Events

        #region Constructors

        /// <summary>
        /// View constructor.
        /// </summary>
        public IFWCarouselCollectionViewVM()
            : base()
        {
            // Carousel-specific defaults: navigation controls are hidden and no scroll effect
            // plays on first display. They are set after the base constructor, so they replace
            // whatever the base chose.
            ShowControls = false;
            InitialScrollEffect = false;
        }
        #endregion // Constructors
        #region Icon
        /// <summary>
        /// Gets the icon.
        /// </summary>
        public override IFWIcon Icon
        {
            get { return IFWCollectionIcons.Carousel; }
        }
        #endregion // Icon

        #region Methods

        /// <summary>
        /// Assure la synchronisation de SelectedContainer avec SelectedIndex
        /// </summary>
        public void UpdateSelectedItems()
        {
            // Any index outside [0, Count) clears the selection, and so does a missing collection.
            // That includes -1, which Dispose sets.
            if (this.Collection != null && this.Collection.ChildrenVisuals != null && SelectedIndex >= 0 && SelectedIndex < this.Collection.ChildrenVisuals.Count)
            {
                IFWContainableVisualVM refContainableVisual = this.Collection.ChildrenVisuals[SelectedIndex];

                // A null visual at a valid index leaves SelectedContainer as it was, rather than
                // clearing it.
                if (refContainableVisual != null)
                {
                    // If the visual's container is not an IFWCarouselContainerVM, the "as" cast
                    // yields null and the selection is cleared.
                    this.SelectedContainer = refContainableVisual.ContainerInterface as IFWCarouselContainerVM;
                }
            }
            else
            {
                this.SelectedContainer = null;
            }
        }

        #region ScrollToAsset

        /// <summary>
        /// Scroll to an asset using its Name property.
        /// </summary>
        /// <param name="strAssetName">Asset name.</param> 
        [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "SelectedIndex" })]
        [IFWViewModelInterfaceMethod(Description = "Scroll to an asset using its Name property.")]
        [IFWComposer(Category = "Carousel", SubCategory = " ", Family = " ", DisplayedName = "Scroll to an asset", Description = "Scroll to an asset using its Name property.", IsBrowsable = true)]
        public override void ScrollToAsset([IFWViewModelInterfaceMethodArgument(Description = "Asset name"), IFWComposer(DisplayedName = "Asset name")] String strAssetName)
        {
            // The override only attaches the designer and interface attributes; the scrolling
            // itself is in the base class.
            base.ScrollToAsset(strAssetName);
        }
        #endregion // ScrollToAsset

        #region OpenAsset

        /// <summary>
        /// Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.
        /// </summary>
        /// <param name="assetName">Asset name.</param> 
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        /// <param name="orientation">Orientation</param> 
        [IFWViewModelInterfaceMethod(Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.")]
        [IFWComposer(Category = "Carousel", SubCategory = " ", Family = " ", DisplayedName = "Open asset", Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.", IsBrowsable = false)]
        public override void OpenAsset([IFWViewModelInterfaceMethodArgument(Description = "Asset name"), IFWComposer(DisplayedName = "Asset name")] String assetName, [IFWViewModelInterfaceMethodArgument(Description = "X", DefaultValue = 0.0), IFWComposer(DisplayedName = "X")] Double x, [IFWViewModelInterfaceMethodArgument(Description = "Y", DefaultValue = 0.0), IFWComposer(DisplayedName = "Y")] Double y, [IFWViewModelInterfaceMethodArgument(Description = "Orientation", DefaultValue = 0.0), IFWComposerRangeConstraint(Min = 0, Max = 360, Precision = 1), IFWComposer(DisplayedName = "Orientation")] Double orientation)
        {
            // The item must already be visible in the collection, as the description says. The
            // work is done in the base class.
            base.OpenAsset(assetName, x, y, orientation);
        }
        #endregion // OpenAsset

        #region CloseAllOpenedCollectionItems
        /// <summary>
        /// Close all opened collection items.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Close all opened collection items.")]
        [IFWComposer(Category = "Carousel", SubCategory = " ", Family = " ", DisplayedName = "Close all opened collection items", Description = "Close all opened collection items.", IsBrowsable = true)]
        public override void CloseAllOpenedCollectionItems()
        {
            // This override exists only to attach the designer and interface attributes.
            base.CloseAllOpenedCollectionItems();
        }
        #endregion // CloseAllOpenedCollectionItems
        #region ScrollTo

        /// <summary>
        /// Scroll to an item using its index.
        /// </summary>
        /// <param name="nIndex">Item index.</param> 
        [IFWViewModelInterfaceMethod(Description = "Scroll to an item using its index.")]
        [IFWComposer(Category = "Carousel", SubCategory = " ", Family = " ", DisplayedName = "Scroll to", Description = "Scroll to an item using its index.", IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "SelectedIndex" })]
        public override void ScrollTo([IFWViewModelInterfaceMethodArgument(Description = "Item index", DefaultValue = 1), IFWComposer(DisplayedName = "Index")] Int32 nIndex)
        {
            // The index is passed on unchanged. The designer offers 1 as its default argument.
            base.ScrollTo(nIndex);
        }
        #endregion // ScrollTo
        #region OpenItem
        /// <summary>
        /// Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.
        /// </summary>
        /// <param name="nIndex">Item index.</param> 
        /// <param name="dX">X coordinate.</param>
        /// <param name="dY">Y coordinate.</param>
        /// <param name="dOrientation">Orientation</param> 
        [IFWViewModelInterfaceMethod(Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.")]
        [IFWComposer(Category = "Carousel", SubCategory = " ", Family = " ", DisplayedName = "Open item", Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.", IsBrowsable = true)]
        public override void OpenItem([IFWViewModelInterfaceMethodArgument(Description = "Item index", DefaultValue = 1), IFWComposer(DisplayedName = "Index")] Int32 nIndex, [IFWViewModelInterfaceMethodArgument(Description = "X", DefaultValue = 0.0), IFWComposer(DisplayedName = "X")] Double dX, [IFWViewModelInterfaceMethodArgument(Description = "Y", DefaultValue = 0.0), IFWComposer(DisplayedName = "Y")] Double dY, [IFWViewModelInterfaceMethodArgument(Description = "Orientation", DefaultValue = 0.0), IFWComposerRangeConstraint(Min = 0, Max = 360, Precision = 1), IFWComposer(DisplayedName = "Orientation")] Double dOrientation)
        {
            // The work is done in the base class. Orientation is limited in the designer to 0–360
            // degrees.
            base.OpenItem(nIndex, dX, dY, dOrientation);
        }
        #endregion // OpenItem

        #endregion // Methods

        #region Navigation
        #region Previous
        /// <summary>
        /// Go to the previous item.
        /// </summary>
        [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "SelectedIndex" })]
        [IFWComposer(Category = "Carousel", SubCategory = " ", Family = " ", DisplayedName = "Previous", Description = "Go to the previous item.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Go to the previous item.")]
        public override void Previous()
        {
            // This override exists only to attach the attributes; it is marked as an animated
            // action that changes SelectedIndex.
            base.Previous();
        }
        #endregion // Previous

        #region Next
        /// <summary>
        /// Go to the next item.
        /// </summary>
        [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "SelectedIndex" })]
        
        [IFWViewModelInterfaceMethod(Description = "Go to the next item.")]
        [IFWComposer(Category = "Carousel", SubCategory = " ", Family = " ", DisplayedName = "Next", Description = "Go to the next item.", IsBrowsable = true)]
        public override void Next()
        {
            // This override exists only to attach the attributes; it is marked as an animated
            // action that changes SelectedIndex.
            base.Next();
        }
        #endregion // Next
        #endregion // Navigation
        #region IDisposable Members

        /// <summary>
        /// Dispose resources.
        /// </summary>
        public override void Dispose()
        {
            // The selection is reset before base disposal, while the base state still exists. Any
            // listeners react to the reset then, not against a disposed object.
            SelectedIndex = -1;

            base.Dispose();
        }
        #endregion // IDisposable Members
    }
}

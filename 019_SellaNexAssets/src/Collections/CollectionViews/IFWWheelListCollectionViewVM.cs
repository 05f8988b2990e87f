using System;
using System.Windows;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Collections.CollectionAssetViews.Events;
using SellaNex.Assets.Collections.CollectionViews.Common;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// Represents an infinite, loopable, Item Picker.
    /// </summary>
    /// <remarks>
    /// NOTE: The collection MUST be a <see cref="IIFWWheelListContainerFamily"/>, aka a "Wheel" Container.
    /// </remarks>
    [IFWComposer(DisplayedName = "Item Picker", IsBrowsable = false)]
    [IFWCollectionViewDefinition(Name = "WheelList", ContainerFamilyType = typeof(IIFWWheelListContainerFamily))]
    public class IFWWheelListCollectionViewVM : IFWAbstractFocusCollectionViewVM, IIFWCollectionWithOrientation
    {
        #region Attributes

        /// <summary>
        /// The request Axis value.
        /// </summary>
        protected IFWAxis m_refAxis = IFWAxis.Vertical;

        /// <summary>
        /// The request ShowCurtainShadows value.
        /// </summary>
        protected bool m_refShowCurtainShadows;

        /// <summary>
        /// The request BackgroundFlat value.
        /// </summary>
        protected bool m_refBackgroundFlat;

        /// <summary>
        /// The request BackgroundRadius value.
        /// </summary>
        protected double m_refBackgroundRadius = 10.0;

        /// <summary>
        /// The request BackgroundFillColor value.
        /// </summary>
        protected IFWColor m_refBackgroundColor = new IFWColor("#00000000");

        /// <summary>
        /// The request BackgroundOutlineColor value.
        /// </summary>
        protected IFWColor m_refBackgroundOutlineColor = new IFWColor("#00000000");

        /// <summary>
        /// The request InitialFocusItem value.
        /// </summary>
        protected int m_refInitialFocusItem = -1;

        /// <summary>
        /// The request IsInitialScrollEffectRunning value.
        /// </summary>
        protected bool m_refIsInitialScrollEffectRunning;

        /// <summary>
        /// The request ControlsRadius value.
        /// </summary>
        protected double m_refControlsRadius;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of <em>SellaNex.Assets.Collections.CollectionViews.IFWWheelListCollectionViewVM</em> entity.
        /// </summary>
        public IFWWheelListCollectionViewVM()
        {
            // Item interaction is off by default for this picker; the inherited scrolling, opening
            // and closing calls stay available.
            IsItemsInteractionEnabled = false;
            // This writes the inherited field directly, so it raises no property-changed
            // notification; that is fine while nothing can be listening during construction.
            m_refShowScrollIndicator = false;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Scroll to an asset using its Name property.
        /// </summary>
        /// <param name="strAssetName">Asset name</param> 
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "SelectedIndex" })]
        [IFWViewModelInterfaceMethod(Description = "Scroll to an asset using its Name property.")]
        [IFWComposer(Category = "Item Picker",
           SubCategory = @" ", Family = @" ", DisplayedName = "Scroll to an asset",
           Description = "Scroll to an asset using its Name property.",
           IsBrowsable = true)]
        public override void ScrollToAsset([IFWComposer(DisplayedName = "Asset name"), IFWViewModelInterfaceMethodArgument(Description = "Asset name")] string strAssetName)
        {
            // The body only forwards to the base class. The override exists so the attributes
            // above can expose the call to the design tool and the view-model interface, marking
            // SelectedIndex as animated.
            base.ScrollToAsset(strAssetName);
        }

        /// <summary>
        /// Open a copy of the item outside its collection.
        /// NOTE: To work, the item must first be visible onscreen inside its collection.
        /// </summary>
        /// <param name="assetName">Asset name</param>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        /// <param name="orientation">Orientation</param>
        [IFWComposer(Category = "Item Picker",
           SubCategory = @" ", Family = @" ", DisplayedName = "Open asset",
           Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.",
           IsBrowsable = false)]
        [IFWViewModelInterfaceMethod(Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.")]
        public override void OpenAsset([IFWComposer(DisplayedName = "Asset name"),
             IFWViewModelInterfaceMethodArgument(Description = "Asset name")] string assetName,
             [IFWViewModelInterfaceMethodArgument(Description = "X", DefaultValue = 0.0), IFWComposer(DisplayedName = "X")] double x,
             [IFWViewModelInterfaceMethodArgument(Description = "Y", DefaultValue = 0.0), IFWComposer(DisplayedName = "Y")] double y,
             [IFWViewModelInterfaceMethodArgument(Description = "Orientation", DefaultValue = 0.0), IFWComposer(DisplayedName = "Orientation"), IFWComposerRangeConstraint(Min = 0.0, Max = 360.0, Precision = 1.0)] double orientation)
        {
            // Only forwards to the base class. Unlike OpenItem, this call is hidden from the
            // design tool (IsBrowsable = false) but stays on the view-model interface. The 0 to
            // 360 orientation range is a design-tool constraint only; values outside it reach the
            // base unchanged.
            base.OpenAsset(assetName, x, y, orientation);
        }

        /// <summary>
        /// Close all opened collection items.
        /// </summary>
        [IFWComposer(Category = "Item Picker",
            SubCategory = @" ", Family = @" ", DisplayedName = "Close all opened collection items",
            Description = "Close all opened collection items.",
            IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Close all opened collection items.")]
        public override void CloseAllOpenedCollectionItems()
        {
            // Only forwards to the base class; the override carries the design-tool and interface
            // attributes.
            base.CloseAllOpenedCollectionItems();
        }

        /// <summary>
        /// Scroll to an item using its index.
        /// </summary>
        /// <param name="nIndex">Item's index</param>
        [IFWViewModelInterfaceMethod(Description = "Scroll to an item using its index.")]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "SelectedIndex" })]
        [IFWComposer(Category = "Item Picker",
            SubCategory = @" ", Family = @" ", DisplayedName = "Scroll to",
            Description = "Scroll to an item using its index.",
            IsBrowsable = true)]
        public override void ScrollTo([IFWComposer(DisplayedName = "Index"), IFWViewModelInterfaceMethodArgument(Description = "Item index", DefaultValue = 1)] int nIndex)
        {
            // Only forwards to the base class. The argument default of 1 in the attribute is a
            // design-tool default; any int reaches the base unchanged.
            base.ScrollTo(nIndex);
        }

        /// <summary>
        /// Open a copy of the item outside its collection.
        /// NOTE: To work, the item must first be visible onscreen inside its collection.
        /// </summary>
        /// <param name="nIndex">Item's index</param>
        /// <param name="dX">X</param>
        /// <param name="dY">Y</param>
        /// <param name="dOrientation">Orientation</param>
        [IFWViewModelInterfaceMethod(Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.")]
        [IFWComposer(Category = "Item Picker",
            SubCategory = @" ", Family = @" ", DisplayedName = "Open item",
            Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.",
            IsBrowsable = true)]
        public override void OpenItem([IFWViewModelInterfaceMethodArgument(Description = "Item index", DefaultValue = 1), IFWComposer(DisplayedName = "Index")] int nIndex,
            [IFWViewModelInterfaceMethodArgument(Description = "X", DefaultValue = 0.0), IFWComposer(DisplayedName = "X")] double dX,
            [IFWViewModelInterfaceMethodArgument(Description = "Y", DefaultValue = 0.0), IFWComposer(DisplayedName = "Y")] double dY,
            [IFWViewModelInterfaceMethodArgument(Description = "Orientation", DefaultValue = 0.0), IFWComposer(DisplayedName = "Orientation"), IFWComposerRangeConstraint(Min = 0.0, Max = 360.0, Precision = 1.0)] double dOrientation)
        {
            // Only forwards to the base class. As with OpenAsset, the 0 to 360 orientation range
            // is enforced only in the design tool, not here.
            base.OpenItem(nIndex, dX, dY, dOrientation);
        }

        /// <summary>
        /// Go to the previous item.
        /// </summary>
        [IFWComposer(Category = "Item Picker",
            SubCategory = @" ", Family = @" ", DisplayedName = "Previous",
            Description = "Go to the previous item.",
            IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Go to the previous item.")]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "SelectedIndex" })]
        public override void Previous()
        {
            // Only forwards to the base class; the attributes declare SelectedIndex as the
            // animated property.
            base.Previous();
        }

        /// <summary>
        /// Go to the next item.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Go to the next item.")]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "SelectedIndex" })]
        [IFWComposer(Category = "Item Picker",
            SubCategory = @" ", Family = @" ", DisplayedName = "Next",
            Description = "Go to the next item.",
            IsBrowsable = true)]
        public override void Next()
        {
            // Only forwards to the base class; the attributes declare SelectedIndex as the
            // animated property.
            base.Next();
        }
        #endregion

        #region Properties

        #region Axis

        /// <summary>
        /// Raised when the Orientation has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWAxis> AxisChanged;

        /// <summary>
        /// Gets or sets the axis surrounding the control. NOTE: It has <c>Y</c> axis by default.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the orientation of the Item Picker",
           DisplayedName = "Orientation",
           Category = "Appearance",
           IsBrowsable = true)]
        public IFWAxis Axis
        {
            get
            {
                return m_refAxis;
            }
            set
            {
                IFWAxis refOldValue = m_refAxis;

                // Order matters: store, then the handle hook, then property-changed, then the
                // typed event. Overrides of HandleAxisChanged therefore see the new value in the
                // field before any listener is told. Setting the same axis again does nothing.
                if (ValidateAxisChange(refOldValue, value))
                {
                    // Change the value
                    m_refAxis = value;

                    // Handle the change
                    HandleAxisChanged(refOldValue, m_refAxis);

                    // notify
                    NotifyPropertyChanged("Axis");

                    // Raise the event accordingly
                    RaiseAxisChanged(refOldValue, m_refAxis);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="AxisChanged"/> event.
        /// </summary>
        protected void RaiseAxisChanged(IFWAxis refOldValue, IFWAxis refNewValue)
        {
            // With no subscribers the event is simply not raised.
            if (AxisChanged != null)
            {
                AxisChanged(this, new IFWPropertyChangedEventArgs<IFWAxis>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Notifies to validate a change for the <see cref="Axis"/> property.
        /// </summary>
        /// <param name="refOldValue">Old property value.</param>
        /// <param name="refRequestedValue">Requested property value.</param>
        /// <returns>True if the change is valid; false otherwise.</returns>
        protected virtual bool ValidateAxisChange(IFWAxis refOldValue, IFWAxis refRequestedValue)
        {
            // The default rule only rejects setting the same value, so repeated assignments raise
            // no notifications. Overrides may add further rules.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Notifies to handle a change for the <see cref="Axis"/> property.
        /// </summary>
        /// <param name="refOldValue">Old property value.</param>
        /// <param name="refNewValue">New property value.</param>
        protected virtual void HandleAxisChanged(IFWAxis refOldValue, IFWAxis refNewValue)
        {
        }
        #endregion

        #region Icon

        /// <summary>
        /// Gets the icon.
        /// </summary>
        public override IFWIcon Icon
        {
            get
            {
                return IFWCollectionIcons.WheelList;
            }
        }
        #endregion

        #region ShowCurtainShadows

        /// <summary>
        /// Raised when the ShowCurtainShadows dependency property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowCurtainShadowsChanged;

        /// <summary>
        /// Gets or sets whether shadows of the curtains is shown.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates whether Curtain shadows should be visible",
        DisplayedName = "Show curtain shadows",
        Category = "Appearance",
        IsBrowsable = true)]
        public bool ShowCurtainShadows
        {
            get
            {
                return m_refShowCurtainShadows;
            }
            set
            {
                bool refOldValue = m_refShowCurtainShadows;
                // Same order as Axis: store, hook, property-changed, typed event. Assigning the
                // current value is ignored.
                if (ValidateShowCurtainShadowsChange(refOldValue, value))
                {
                    // Change the value
                    m_refShowCurtainShadows = value;

                    // Handle the change
                    HandleShowCurtainShadowsChanged(refOldValue, m_refShowCurtainShadows);

                    // notify
                    NotifyPropertyChanged("ShowCurtainShadows");

                    // Raise the event accordingly
                    RaiseShowCurtainShadowsChanged(refOldValue, m_refShowCurtainShadows);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="ShowCurtainShadowsChanged"/> event.
        /// </summary>
        protected void RaiseShowCurtainShadowsChanged(bool refOldValue, bool refNewValue)
        {
            // With no subscribers the event is simply not raised.
            if (ShowCurtainShadowsChanged != null)
            {
                ShowCurtainShadowsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Notifies to validate a change for the <see cref="ShowCurtainShadows"/> property.
        /// </summary>
        /// <param name="refOldValue">Old property value.</param>
        /// <param name="refRequestedValue">Requested property value.</param>
        /// <returns>True if the change is valid; false otherwise.</returns>
        protected virtual bool ValidateShowCurtainShadowsChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Notifies to handle a change for the <see cref="ShowCurtainShadows"/> property.
        /// </summary>
        /// <param name="refOldValue">Old property value.</param>
        /// <param name="refNewValue">New property value.</param>
        protected virtual void HandleShowCurtainShadowsChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region BackgroundFlat

        /// <summary>
        /// Raised when the BackgroundFlat dependency property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> BackgroundFlatChanged;

        /// <summary>
        /// Flag that indicates whether to flat the background or not. NOTE: It is false by default.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(
            DisplayedName = "Flat",
            IsBrowsable = true,
            Category = "Appearance")]
        public bool BackgroundFlat
        {
            get
            {
                return m_refBackgroundFlat;
            }
            set
            {
                var refOldValue = m_refBackgroundFlat;
                // This property has no validate or handle hook; the only rule is that an unchanged
                // value raises nothing.
                if (m_refBackgroundFlat == value)
                {
                    return;
                }

                m_refBackgroundFlat = value;
                
                //Notify
                NotifyPropertyChanged("BackgroundFlat");

                // Raise the event accordingly
                RaiseBackgroundFlatChanged(refOldValue, m_refBackgroundFlat);
            }
        }

        /// <summary>
        /// Raises the <see cref="BackgroundFlatChanged"/> event.
        /// </summary>
        protected void RaiseBackgroundFlatChanged(bool refOldValue, bool refNewValue)
        {
            // With no subscribers the event is simply not raised.
            if (BackgroundFlatChanged != null)
            {
                BackgroundFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region BackgroundRadius

        /// <summary>
        /// Raised when the BackgroundRadius dependency property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> BackgroundRadiusChanged;

        /// <summary>
        /// Radius of the outside rectangle. NOTE: it is 10 by default.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(
          DisplayedName = "Radius",
          IsBrowsable = true,
          Category = "Appearance")]
        [IFWComposerRangeConstraint(Min = 0.0, Max = 50, Precision = 1)]
        public double BackgroundRadius
        {
            get
            {
                return m_refBackgroundRadius;
            }
            set
            {
                double refOldValue = m_refBackgroundRadius;

                // Values that IFWMathHelper.Equal treats as equal count as no change, so small
                // differences raise no notification. The 0 to 50 range in the attribute applies
                // only in the design tool; the setter stores any double, including negatives.
                if (IFWMathHelper.Equal(m_refBackgroundRadius, value))
                {
                    return;
                }

                m_refBackgroundRadius = value;

                //Notify
                NotifyPropertyChanged("BackgroundRadius");

                // Raise the event accordingly
                RaiseBackgroundRadiusChanged(refOldValue, m_refBackgroundRadius);
            }
        }

        /// <summary>
        /// Raises the <see cref="BackgroundRadiusChanged"/> event.
        /// </summary>
        protected void RaiseBackgroundRadiusChanged(double refOldValue, double refNewValue)
        {
            // With no subscribers the event is simply not raised.
            if (BackgroundRadiusChanged != null)
            {
                BackgroundRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region BackgroundColor

        public event IFWPropertyChangedEventHandler<IFWColor> BackgroundColorChanged;

        /// <summary>
        /// Gets or sets the BackgroundColor property. NOTE: it is transparent by default.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(
          DisplayedName = "Fill color",
          IsBrowsable = true,
          Category = "Appearance")]
        public IFWColor BackgroundColor
        {
            get
            {
                return m_refBackgroundColor;
            }
            set
            {
                var refOldValue = m_refBackgroundColor;

                // Equality uses the == operator as IFWColor defines it; a value it reports as
                // equal raises nothing. Null is stored like any other value.
                if (m_refBackgroundColor == value)
                {
                    return;
                }

                m_refBackgroundColor = value;

                //Notify
                NotifyPropertyChanged("BackgroundColor");

                // Raise the event accordingly
                RaiseBackgroundColorChanged(refOldValue, m_refBackgroundColor);
            }
        }

        /// <summary>
        /// Raises the <see cref="BackgroundColorChanged"/> event.
        /// </summary>
        protected void RaiseBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            // With no subscribers the event is simply not raised.
            if (BackgroundColorChanged != null)
            {
                BackgroundColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region BackgroundOutlineColor

        public event IFWPropertyChangedEventHandler<IFWColor> BackgroundOutlineColorChanged;

        /// <summary>
        /// Gets or sets the BackgroundOutlineColor property. NOTE: it is transparent by default.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(
          DisplayedName = "Outline color",
          IsBrowsable = true,
          Category = "Appearance")]
        public IFWColor BackgroundOutlineColor
        {
            get
            {
                return m_refBackgroundOutlineColor;
            }
            set
            {
                var refOldValue = m_refBackgroundOutlineColor;

                // Equality uses the == operator as IFWColor defines it; a value it reports as
                // equal raises nothing.
                if (m_refBackgroundOutlineColor == value)
                {
                    return;
                }

                m_refBackgroundOutlineColor = value;

                //Notify
                NotifyPropertyChanged("BackgroundOutlineColor");

                // Raise the event accordingly
                RaiseBackgroundOutlineColorChanged(refOldValue, m_refBackgroundOutlineColor);
            }
        }

        /// <summary>
        /// Raises the <see cref="BackgroundOutlineColorChanged"/> event.
        /// </summary>
        protected void RaiseBackgroundOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            // With no subscribers the event is simply not raised.
            if (BackgroundOutlineColorChanged != null)
            {
                BackgroundOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region IInitialFocusItem members

        #region InitialFocusItem

        /// <summary>
        /// User defined initial focus item.
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> InitialFocusItemChanged;

        /// <summary>
        /// Gets or sets the Initial Focus Item property.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the initial focus item",
          DisplayedName = "Index in focus",
          Category = "Collection appareance",
          IsBrowsable = false)]
        public int InitialFocusItem
        {
            get
            {
                return m_refInitialFocusItem;
            }
            set
            {
                int refOldValue = m_refInitialFocusItem;

                // Values of zero or less are rejected with a warning, so once a positive value is
                // set the field can never return to its initial -1. For example, setting 0 leaves
                // the old value in place and only logs.
                if (ValidateInitialFocusItemChange(refOldValue, value))
                {
                    // Change the value
                    m_refInitialFocusItem = value;

                    // Handle the change
                    HandleInitialFocusItemChanged(refOldValue, m_refInitialFocusItem);

                    // notify
                    NotifyPropertyChanged("InitialFocusItem");

                    // Raise the event accordingly
                    RaiseInitialFocusItemChanged(refOldValue, m_refInitialFocusItem);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="InitialFocusItemChanged"/> event.
        /// </summary>
        protected void RaiseInitialFocusItemChanged(int refOldValue, int refNewValue)
        {
            // With no subscribers the event is simply not raised.
            if (InitialFocusItemChanged != null)
            {
                InitialFocusItemChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Notifies to validate a change for the <see cref="InitialFocusItem"/> property.
        /// </summary>
        /// <param name="refOldValue">Old property value.</param>
        /// <param name="refRequestedValue">Requested property value.</param>
        /// <returns>True if the change is valid; false otherwise.</returns>
        protected virtual bool ValidateInitialFocusItemChange(int refOldValue, int refRequestedValue)
        {
            // Zero and negatives are refused here. This is also why the -1 starting value can only
            // come from the field initializer.
            if (refRequestedValue <= 0)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Initial focus item must be greater than 0", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
                return false;
            }

            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Notifies to handle a change for the <see cref="InitialFocusItem"/> property.
        /// </summary>
        /// <param name="refOldValue">Old property value.</param>
        /// <param name="refNewValue">New property value.</param>
        protected virtual void HandleInitialFocusItemChanged(int refOldValue, int refNewValue)
        {
            // Runs before the InitialFocusItem notifications, so SelectedIndex and anything
            // reacting to it change before listeners of InitialFocusItem are told. Because
            // validation already refused values of 0 or less, only positive indices reach
            // SelectedIndex here.
            SelectedIndex = refNewValue;
        }
        #endregion

        #region IsInitialScrollEffectRunning

        /// <summary>
        /// Used to know if the initial scroll effect is running.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsInitialScrollEffectRunningChanged;

        /// <summary>
        /// Gets or sets the IsInitialScrollEffectRunning property.
        /// </summary>
        public bool IsInitialScrollEffectRunning
        {
            get
            {
                return m_refIsInitialScrollEffectRunning;
            }
            set
            {
                bool refOldValue = m_refIsInitialScrollEffectRunning;

                // Same order as the other properties: store, hook, property-changed, typed event.
                // Assigning the current value is ignored.
                if (ValidateIsInitialScrollEffectRunningChange(refOldValue, value))
                {
                    // Change the value
                    m_refIsInitialScrollEffectRunning = value;

                    // Handle the change
                    HandleIsInitialScrollEffectRunningChanged(refOldValue, m_refIsInitialScrollEffectRunning);

                    // notify
                    NotifyPropertyChanged("IsInitialScrollEffectRunning");

                    // Raise the event accordingly
                    RaiseIsInitialScrollEffectRunningChanged(refOldValue, m_refIsInitialScrollEffectRunning);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="IsInitialScrollEffectRunningChanged"/> event.
        /// </summary>
        protected void RaiseIsInitialScrollEffectRunningChanged(bool refOldValue, bool refNewValue)
        {
            // With no subscribers the event is simply not raised.
            if (IsInitialScrollEffectRunningChanged != null)
            {
                IsInitialScrollEffectRunningChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Notifies to validate a change for the <see cref="IsInitialScrollEffectRunning"/> property.
        /// </summary>
        /// <param name="refOldValue">Old property value.</param>
        /// <param name="refRequestedValue">Requested property value.</param>
        /// <returns>True if the change is valid; false otherwise.</returns>
        protected virtual bool ValidateIsInitialScrollEffectRunningChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Notifies to handle a change for the <see cref="IsInitialScrollEffectRunning"/> property.
        /// </summary>
        /// <param name="refOldValue">Old property value.</param>
        /// <param name="refNewValue">New property value.</param>
        protected virtual void HandleIsInitialScrollEffectRunningChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion
        #endregion

        #region IContainerViewProperties members

        #region ControlsFillColor

        /// <summary>
        /// Gets or sets the container's ControlsFillColor property.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates ...",
        DisplayedName = " ",
        Category = " ",
        IsBrowsable = false)]
        public override IFWColor ControlsFillColor
        {
            get
            {
                // The accessors only pass through to the base class; the override hides the
                // property from the design tool.
                return base.ControlsFillColor;
            }
            set
            {
                base.ControlsFillColor = value;
            }
        }
        #endregion

        #region ControlsOutlineColor

        /// <summary>
        /// Gets or sets the container's ControlsOutlineColor property.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates ...",
        DisplayedName = " ",
        Category = " ",
        IsBrowsable = false)]
        public override IFWColor ControlsOutlineColor
        {
            get
            {
                // Pass-through to the base class, hidden from the design tool.
                return base.ControlsOutlineColor;
            }
            set
            {
                base.ControlsOutlineColor = value;
            }
        }
        #endregion

        #region ControlsFlat

        /// <summary>
        /// Gets or sets the container's ControlsFlat property.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates ...",
        DisplayedName = " ",
        Category = " ",
        IsBrowsable = false)]
        public override bool ControlsFlat
        {
            get
            {
                // Pass-through to the base class, hidden from the design tool.
                return base.ControlsFlat;
            }
            set
            {
                base.ControlsFlat = value;
            }
        }
        #endregion

        #region ControlsRadius

        /// <summary>
        /// Gets or sets the container's ControlsRadius property.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates ...",
        DisplayedName = " ",
        Category = " ",
        IsBrowsable = false)]
        public override double ControlsRadius
        {
            get
            {
                return base.ControlsRadius;
            }
            set
            {
                base.ControlsRadius = value;
            }
        }
        #endregion

        #region ControlsShadow

        /// <summary>
        /// Gets or sets the container's ControlsShadow property.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates ...",
        DisplayedName = " ",
        Category = " ",
        IsBrowsable = false)]
        public override bool ControlsShadow
        {
            get
            {
                // Pass-through to the base class, hidden from the design tool.
                return base.ControlsShadow;
            }
            set
            {
                base.ControlsShadow = value;
            }
        }
        #endregion

        #region ShowControls

        /// <summary>
        /// Gets or sets the container's ShowControls property.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates ...",
        DisplayedName = " ",
        Category = " ",
        IsBrowsable = false)]
        public override bool ShowControls
        {
            get
            {
                // Pass-through to the base class, hidden from the design tool.
                return base.ShowControls;
            }
            set
            {
                base.ShowControls = value;
            }
        }
        #endregion
        #endregion

        #region ICollectionViewProperties members

        #region ScrollBy

        /// <summary>
        /// Gets or sets the scroll increment.<br/><br/>
        /// 
        /// MSDN says:<br/>
        /// Determines the number of lines or columns (depending on whether the ScrollViewer content
        /// can be scrolled vertically or horizontally) that the ScrollViewer should scroll in response
        /// to a call to the LineUp or LineDown methods. By default, ScrollBy is 0.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates ...",
        DisplayedName = " ",
        Category = " ",
        IsBrowsable = false)]
        public int ScrollBy
        {
            get
            {
                return base.ScrollBy;
            }
            set
            {
                base.ScrollBy = value;
            }
        }
        #endregion
        #endregion

        #region ItemsCollectionWithIntegration members

        #region Scrolled

        /// <summary>
        /// Raised when this Collection has been scrolled.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when this Collection has been scrolled.")]
        [IFWComposer(Category = "Item Picker",
                   SubCategory = @" ",
                   Family = @" ",
                   DisplayedName = "Scrolled",
                   Description = "Raised when this Collection has been scrolled.",
                   IsBrowsable = true)]
        public override event IFWTreeEventHandler Scrolled
        {
            // Handlers are kept in the tree-event store under ScrolledTreeEvent, not in a delegate
            // field. The event bubbles, so ancestors in the view-model tree can receive it. Add
            // and remove must use the same key, or removal will not find the handler.
            add
            {
                AddTreeEventHandler(ScrolledTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(ScrolledTreeEvent, value);
            }
        }
        #endregion
        #endregion

        #region Extended scroll bar members

        #region ReachedIndex

        /// <summary>
        /// Raised when the index in parameter has been reached.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the index in parameter has been reached.")]
        [IFWComposer(Category = "Item Picker",
                   SubCategory = @" ",
                   Family = @" ",
                   DisplayedName = "Reached index",
                   Description = "Raised when the index in parameter has been reached.",
                   IsBrowsable = true)]
        public override event IFWReachedIndexTreeEventHandler ReachedIndex
        {
            // Handlers are stored under the REACHED_INDEX key and bubble like Scrolled. Add and
            // remove must use the same key so a handler can be detached.
            add
            {
                AddTreeEventHandler(IFWReachedIndexTreeEventArgs.REACHED_INDEX, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWReachedIndexTreeEventArgs.REACHED_INDEX, value);
            }
        }
        #endregion
        #endregion

        #endregion
    }
}

using System;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.ComponentModel;
using SellaNex.Maths;
using SellaNex.Common;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Assets.Attributes;
using SellaNex.Attributes;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Collections.CollectionViews.Common;
using SellaNex.Assets.Collections.CollectionAssetViews.Events;
using SellaNex.Assets.Collections.CollectionAssetViews;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Assets.Visuals;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.MVVM.ViewModel;
using System.Windows.Media;
using Microsoft.Win32;
using System.IO;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// Descriptor used to define a new Collection.
    /// This Collection is an AssetFlow as seen into the Equalizer application.
    /// </summary>
    [IFWComposerAttribute(
        DisplayedName = "Asset Flow",
        IsBrowsable = true)]
    [IFWCollectionViewDefinition(
        Name = "AssetFlow",
        ContainerFamilyType = typeof(IIFWAssetFlowContainerFamily))]
    public class IFWAssetFlowCollectionViewVM : IFWAbstractFocusCollectionViewVM,
        IIFWCollectionWithOrientation
    {
        #region Constants

        private const double c_dEXPANSION_FACTOR_MINIMUM = 0.0;
        private const double c_dEXPANSION_FACTOR_MAXIMUM = 5.0;

        private const double c_dTRANSPARENCY_FACTOR_MINIMUM = 0.0;
        private const double c_dTRANSPARENCY_FACTOR_MAXIMUM = 5.0;

        /// <summary>
        /// The aperture is kept between 100 and 2000 inclusive. The default of 170 lies inside that
        /// range.
        /// </summary>
        private const double c_dCURTAIN_APERTURE_MINIMUM = 100.0;
        private const double c_dCURTAIN_APERTURE_MAXIMUM = 2000.0;

        private const double c_dWING_SPAN_MINIMUM = 0.0;
        private const double c_dWING_SPAN_MAXIMUM = 2.0;

        /// <summary>
        /// These two limits feed both ValidateSwipeSensitivityThresholdChange and the composer
        /// range attribute on SwipeSensitivityThreshold.
        /// </summary>
        private const double c_dSWIPE_SENSITIVITY_THRESHOLD_MINIMUM = 50;
        private const double c_dSWIPE_SENSITIVITY_THRESHOLD_MAXIMUM = 2000;

        /// <summary>
        /// These limits are shared between ValidateInitialRecenterTimeChange and the composer range
        /// attribute on InitialRecenterTime.
        /// </summary>
        private const double c_dINITIAL_RECENTER_TIME_MINIMUM = 0.5;
        private const double c_dINITIAL_RECENTER_TIME_MAXIMUM = 5.0;

        /// <summary>
        /// The lower bound for NumberOfItemsInFocus. The value must also be odd.
        /// </summary>
        private const int c_NUMBER_OF_ITEMS_IN_FOCUS_MINIMUM = 1;
        #endregion

        #region Members

        #region No [PropertyChanged] attribute support

        /// <summary>
        /// Axis has no composer attribute. It is set through code and starts as XPositive_YPositive
        /// from the constructor.
        /// </summary>
        protected IFWAxis m_refAxis;

        #endregion

        #region [PropertyChanged] attribute support

        #region MaxVisibleItems

        /// <summary>
        /// The default of 9 is odd and lies inside the 3 to 51 range with step 2 that the composer
        /// attribute gives.
        /// </summary>
        protected int m_refMaxVisibleItems = 9;

        #endregion

        #region CurtainAperture

        protected double m_refCurtainAperture = 170.0;

        #endregion

        #region WingSpan

        protected double m_refWingSpan = 0.4;

        #endregion

        #region ExpansionFactor

        protected double m_refExpansionFactor = 0.8;

        #endregion

        #region ShowCurtainShadows

        protected bool m_refShowCurtainShadows = false;

        #endregion

        #region Transparency factor

        /// <summary>
        /// Left at 0.0, which is the bottom of the accepted interval of 0 to 5.
        /// </summary>
        protected double m_refTransparencyFactor;

        #endregion

        #region Number of items in focus

        /// <summary>
        /// Number of items with full size from the one on focus to the vanishing line
        /// </summary>
        protected int m_refNumberOfItemsInFocus = 1;

        #endregion

        #region Swipe sensitivity threshold

        /// <summary>
        /// Define the threshold to accelerate the scrolling (only in auto mode)
        /// </summary>
        protected double m_refSwipeSensitivityThreshold = 200;

        #endregion

        #region Initial recenter time

        /// <summary>
        /// Initial time used for animation by theCollectionViewVM to recenter on the item in focus,
        /// before element stretch correction (if any) or any user scrolling.
        /// </summary>
        protected double m_refInitialRecenterTime = 2.0;

        #endregion

        #region Item horizontal alignment

        /// <summary>
        /// Both alignments default to Center and are hidden from the composer.
        /// </summary>
        protected HorizontalAlignment m_refItemHorizontalAlignment = HorizontalAlignment.Center;

        #endregion

        #region Item vertical alignment

        protected VerticalAlignment m_refItemVerticalAlignment = VerticalAlignment.Center;

        #endregion

        #region Orient items to path direction

        protected bool m_refOrientItemsToPathDirection;

        #endregion

        #region Path type

        protected IFWPathType m_refPathType;


        #endregion

        #region Path start point

        /// <summary>
        /// Path points are normalized coordinates. The default path runs from the middle of the
        /// left edge to the middle of the right edge.
        /// </summary>
        protected Point m_refPathStartPoint = new Point(0.0, 0.5);

        #endregion

        #region Bezier control point 1

        /// <summary>
        /// Both control points default to the same point, at the bottom centre.
        /// </summary>
        protected Point m_refBezierControlPoint1 = new Point(0.5, 1.0);

        #endregion

        #region Bezier control point 2

        protected Point m_refBezierControlPoint2 = new Point(0.5, 1.0);

        #endregion

        #region Path end point

        protected Point m_refPathEndPoint = new Point(1.0, 0.5);

        #endregion

        #region Flat

        /// <summary>
        /// A flat background is on by default. BackgroundRadius applies to the rectangle shape only
        /// while this is true.
        /// </summary>
        protected bool m_refBackgroundFlat = true;

        #endregion

        #region Radius

        protected double m_refBackgroundRadius = 10.0;

        #endregion

        #region Background color

        /// <summary>
        /// Both background colours default to a fully transparent ARGB value, so no fill or outline
        /// shows until an author sets them.
        /// </summary>
        protected IFWColor m_refBackgroundColor = new IFWColor("#00000000");

        #endregion

        #region Background outline color

        protected IFWColor m_refBackgroundOutlineColor = new IFWColor("#00000000");

        #endregion

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Set the icon definition to use for this Collection View Model,
        /// redefines IFWCollectionViewVM.Icon.
        /// </summary>
        public override IFWIcon Icon
        {
            get
            {
                // Every instance reports the shared AssetFlow icon, and this getter has no setter.
                return IFWCollectionIcons.AssetFlow;
            }
        }

        #region No [PropertyChanged] attribute support

        /// <summary>
        /// Determine the axis along which the collection is laid out.
        /// </summary>
        public IFWAxis Axis
        {
            get
            {
                return m_refAxis;
            }
            set
            {
                IFWAxis oldValue = m_refAxis;
                // Every setter in this class follows the same order. It validates, stores, calls
                // the Handle hook, sends NotifyPropertyChanged, and finally raises the typed
                // event. The hook and both notifications therefore see the new value already
                // stored, and nothing runs when validation refuses the value.
                if (ValidateAxisChange(oldValue, value))
                {
                    m_refAxis = value;
                    // HandleAxisChanged runs before any listener is told. A subclass can adjust
                    // dependent state here so that bindings and AxisChanged handlers observe a
                    // consistent object.
                    HandleAxisChanged(oldValue, m_refAxis);
                    NotifyPropertyChanged("Axis");
                    RaiseAxisChanged(oldValue, m_refAxis);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWAxis> AxisChanged;
        protected void RaiseAxisChanged(IFWAxis refOldValue, IFWAxis refNewValue)
        {
            // The handler is checked for null so that raising with no subscribers does nothing.
            if (AxisChanged != null)
            {
                AxisChanged(this, new IFWPropertyChangedEventArgs<IFWAxis>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the Axis property change. 
        /// If the old value and the new value are not equal the value has changed and can be set to refNewValue.
        /// </summary>
        /// <param name="refOldValue">The old Axis property value.</param>
        /// <param name="refRequestedValue">The new requested Axis property value.</param>
        protected virtual bool ValidateAxisChange(IFWAxis refOldValue, IFWAxis refRequestedValue)
        {
            // Any different axis is accepted; the only thing rejected is an unchanged value, which
            // keeps a repeat assignment from raising events.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handle the Axis property change.
        /// Should be called after ValidateAxisChange and before RaiseAxisChanged.
        /// </summary>
        /// <param name="refOldValue">The old Axis property value.</param>
        /// <param name="refNewValue">The new Axis property value.</param>
        protected virtual void HandleAxisChanged(IFWAxis refOldValue, IFWAxis refNewValue)
        {
        }
        #endregion

        #region [PropertyChanged] attribute support

        #region MaxVisibleItems

        /// <summary>
        /// Determine the maximum number of items on the associated control.
        /// </summary>
        [IFWComposerAttribute(
            DisplayedName = "Max visible items",
            Category = "Appearance",
            IsBrowsable = true)]
        [IFWComposerRangeConstraintAttribute(
            Min = 3,
            Max = 51,
            Precision = 2)]
        [IFWViewModelInterfacePropertyAttribute]
        public int MaxVisibleItems
        {
            get
            {
                return m_refMaxVisibleItems;
            }
            set
            {
                int oldValue = m_refMaxVisibleItems;
                // Any value different from the current one is accepted here. The composer
                // attribute describes 3 to 51 in steps of 2, but this method does not enforce it.
                if (ValidateMaxVisibleItemsChange(oldValue, value))
                {
                    m_refMaxVisibleItems = value;
                    HandleMaxVisibleItemsChanged(oldValue, m_refMaxVisibleItems);
                    NotifyPropertyChanged("MaxVisibleItems");
                    RaiseMaxVisibleItemsChanged(oldValue, m_refMaxVisibleItems);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<int> MaxVisibleItemsChanged;
        protected void RaiseMaxVisibleItemsChanged(int refOldValue, int refNewValue)
        {
            if (MaxVisibleItemsChanged != null)
            {
                MaxVisibleItemsChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the MaxVisibleItems property change. 
        /// If the old value and the new value are not equal the value has changed and can be set to refNewValue.
        /// </summary>
        /// <param name="refOldValue">The old MaxVisibleItems property value.</param>
        /// <param name="refRequestedValue">The new requested MaxVisibleItems property value.</param>
        protected virtual bool ValidateMaxVisibleItemsChange(int refOldValue, int refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handle the MaxVisibleItems property change.
        /// Should be called after ValidateMaxVisibleItemsChange and before RaiseMaxVisibleItemsChanged.
        /// </summary>
        /// <param name="refOldValue">The old MaxVisibleItems property value.</param>
        /// <param name="refNewValue">The new MaxVisibleItems property value.</param>
        protected virtual void HandleMaxVisibleItemsChanged(int refOldValue, int refNewValue)
        {
        }
        #endregion

        #region CurtainAperture

        /// <summary>
        /// Set the maximum extent of the curtain.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(
            DisplayedName = "Curtain aperture",
            Category = "Appearance",
            IsBrowsable = true)]
        [IFWComposerRangeConstraintAttribute(
            Min = 100,
            Max = 2000,
            Precision = 10)]
        public double CurtainAperture
        {
            get
            {
                return m_refCurtainAperture;
            }
            set
            {
                double oldValue = m_refCurtainAperture;
                if (ValidateCurtainApertureChange(oldValue, value))
                {
                    m_refCurtainAperture = value;
                    HandleCurtainApertureChanged(oldValue, m_refCurtainAperture);
                    NotifyPropertyChanged("CurtainAperture");
                    RaiseCurtainApertureChanged(oldValue, m_refCurtainAperture);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<double> CurtainApertureChanged;
        protected void RaiseCurtainApertureChanged(double refOldValue, double refNewValue)
        {
            if (CurtainApertureChanged != null)
            {
                CurtainApertureChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the CurtainAperture property change. 
        /// If the old value and the new value are not equal the value has changed and can be set to refNewValue.
        /// </summary>
        /// <param name="refOldValue">The old CurtainAperture property value.</param>
        /// <param name="refRequestedValue">The new requested CurtainAperture property value.</param>
        protected virtual bool ValidateCurtainApertureChange(double refOldValue, double refRequestedValue)
        {
            // The range check comes before the equality check. An out-of-range request is logged
            // at Error priority and rejected even when it equals the current value, and the stored
            // value stays as it was.
            if (refRequestedValue < c_dCURTAIN_APERTURE_MINIMUM || refRequestedValue > c_dCURTAIN_APERTURE_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Curtain aperture is not within the interval [" + c_dCURTAIN_APERTURE_MINIMUM + "," + c_dCURTAIN_APERTURE_MAXIMUM + "]", IFWLogPriority.High);

                return false;
            }

            // Compares through IFWMathHelper.Equal rather than ==, so the decision about whether
            // the value changed follows that helper's rule for doubles.
            return (!IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }

        /// <summary>
        /// Handle the CurtainAperture property change.
        /// Should be called after ValidateCurtainApertureChange and before RaiseCurtainApertureChanged.
        /// </summary>
        /// <param name="refOldValue">The old CurtainAperture property value.</param>
        /// <param name="refNewValue">The new CurtainAperture property value.</param>
        protected virtual void HandleCurtainApertureChanged(double refOldValue, double refNewValue)
        {
        }
        #endregion

        #region WingSpan

        /// <summary>
        /// Define the wing span (am amount of vertical dimension when comparing a side asset to the one at the center).
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(
            DisplayedName = "Wingspan",
            Category = "Appearance",
            IsBrowsable = true)]
        [IFWComposerRangeConstraintAttribute(
            Min = 0,
            Max = 2,
            Precision = 0.1)]
        public double WingSpan
        {
            get
            {
                return m_refWingSpan;
            }
            set
            {
                double oldValue = m_refWingSpan;
                if (ValidateWingSpanChange(oldValue, value))
                {
                    m_refWingSpan = value;
                    HandleWingSpanChanged(oldValue, m_refWingSpan);
                    NotifyPropertyChanged("WingSpan");
                    RaiseWingSpanChanged(oldValue, m_refWingSpan);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<double> WingSpanChanged;
        protected void RaiseWingSpanChanged(double refOldValue, double refNewValue)
        {
            if (WingSpanChanged != null)
            {
                WingSpanChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the WingSpan property change. 
        /// If the old value and the new value are not equal the value has changed and can be set to refNewValue.
        /// </summary>
        /// <param name="refOldValue">The old WingSpan property value.</param>
        /// <param name="refRequestedValue">The new requested WingSpan property value.</param>
        protected virtual bool ValidateWingSpanChange(double refOldValue, double refRequestedValue)
        {
            // Out-of-range wing spans, outside 0 to 2, are logged and refused, and the previous
            // value is kept.
            if (refRequestedValue < c_dWING_SPAN_MINIMUM || refRequestedValue > c_dWING_SPAN_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Wing span is not within the interval [" + c_dWING_SPAN_MINIMUM + "," + c_dWING_SPAN_MAXIMUM + "]", IFWLogPriority.High);

                return false;
            }

            return (!IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }

        /// <summary>
        /// Handle the WingSpan property change.
        /// Should be called after ValidateWingSpanChange and before RaiseWingSpanChanged.
        /// </summary>
        /// <param name="refOldValue">The old WingSpan property value.</param>
        /// <param name="refNewValue">The new WingSpan property value.</param>
        protected virtual void HandleWingSpanChanged(double refOldValue, double refNewValue)
        {
        }
        #endregion

        #region ExpansionFactor

        /// <summary>
        /// Indicates how much (in relation with front depth value) the side assets are moved from the vanishing line when
        /// they approach the center axis (or the opposite when the side assets are moved away from the center axis).
        /// </summary>
        [IFWComposerRangeConstraintAttribute(
            Min = 0,
            Max = 5,
            Precision = 0.1)]
        [IFWComposerAttribute(
            DisplayedName = "Expansion factor",
            IsBrowsable = true,
            Category = "Appearance")]
        [IFWViewModelInterfacePropertyAttribute]
        public double ExpansionFactor
        {
            get
            {
                return m_refExpansionFactor;
            }
            set
            {
                double oldValue = m_refExpansionFactor;
                if (ValidateExpansionFactorChange(oldValue, value))
                {
                    m_refExpansionFactor = value;
                    HandleExpansionFactorChanged(oldValue, m_refExpansionFactor);
                    NotifyPropertyChanged("ExpansionFactor");
                    RaiseExpansionFactorChanged(oldValue, m_refExpansionFactor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<double> ExpansionFactorChanged;
        protected void RaiseExpansionFactorChanged(double refOldValue, double refNewValue)
        {
            if (ExpansionFactorChanged != null)
            {
                ExpansionFactorChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleExpansionFactorChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Validate the ExpansionFactor property change. 
        /// If the old value and the new value are not equal the value has changed and can be set to refNewValue.
        /// </summary>
        /// <param name="refOldValue">The old ExpansionFactor property value.</param>
        /// <param name="refRequestedValue">The new requested ExpansionFactor property value.</param>
        protected virtual bool ValidateExpansionFactorChange(double refOldValue, double refRequestedValue)
        {
            // The accepted interval is 0 to 5 inclusive, matching the composer range, so a value
            // such as 5.01 is refused and logged.
            if (refRequestedValue < c_dEXPANSION_FACTOR_MINIMUM || refRequestedValue > c_dEXPANSION_FACTOR_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Expansion factor is not within the interval [" + c_dEXPANSION_FACTOR_MINIMUM + "," + c_dEXPANSION_FACTOR_MAXIMUM + "]", IFWLogPriority.High);

                return false;
            }

            return (!IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }
        #endregion

        #region ShowCurtainShadows

        /// <summary>
        /// Determine the display mode of the shadows.
        /// If True, displays all shadows.
        /// If False, displays no shadows.
        /// </summary>
        [IFWComposerAttribute(
            DisplayedName = "Show curtain shadows",
            IsBrowsable = true,
            Category = "Appearance")]
        [IFWViewModelInterfacePropertyAttribute]
        public bool ShowCurtainShadows
        {
            get
            {
                return m_refShowCurtainShadows;
            }
            set
            {
                bool oldValue = m_refShowCurtainShadows;
                // The bool is compared directly. There is no Validate hook, so a subclass cannot
                // veto this change, but HandleShowCurtainShadowsChanged still runs first.
                if (m_refShowCurtainShadows != value)
                {
                    m_refShowCurtainShadows = value;
                    HandleShowCurtainShadowsChanged(oldValue, m_refShowCurtainShadows);
                    NotifyPropertyChanged("ShowCurtainShadows");
                    RaiseShowCurtainShadowsChanged(oldValue, m_refShowCurtainShadows);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> ShowCurtainShadowsChanged;
        protected void RaiseShowCurtainShadowsChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowCurtainShadowsChanged != null)
            {
                ShowCurtainShadowsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleShowCurtainShadowsChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region ShowFeedback
        /// <summary>
        /// Determine the visibility of the usage animation.
        /// </summary>
        [IFWComposerAttribute(
            Description = "Show usage animation.",
            DisplayedName = "Show usage animation",
            Category = "Appearance",
            IsBrowsable = true)]
        [IFWViewModelInterfacePropertyAttribute]
        public override bool ShowFeedback
        {
            get
            {
                // This property only forwards to the base class. The override exists so that the
                // composer and view model attributes can be attached here.
                return base.ShowFeedback;
            }
            set
            {
                base.ShowFeedback = value;
            }
        }
        #endregion

        #region Transparency factor

        /// <summary>
        /// Set the opacity factor to all assets.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(
            Description = "Transparency factor",
            DisplayedName = "Transparency factor",
            Category = "Appearance",
            IsBrowsable = false)]
        public double TransparencyFactor
        {
            get
            {
                return m_refTransparencyFactor;
            }
            set
            {
                double oldValue = m_refTransparencyFactor;
                if (ValidateTransparencyFactorChange(oldValue, value))
                {
                    m_refTransparencyFactor = value;
                    HandleTransparencyFactorChanged(oldValue, m_refTransparencyFactor);
                    NotifyPropertyChanged("TransparencyFactor");
                    RaiseTransparencyFactorChanged(oldValue, m_refTransparencyFactor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<double> TransparencyFactorChanged;
        protected void RaiseTransparencyFactorChanged(double refOldValue, double refNewValue)
        {
            if (TransparencyFactorChanged != null)
            {
                TransparencyFactorChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateTransparencyFactorChange(double refOldValue, double refRequestedValue)
        {
            // The interval is 0 to 5 inclusive, even though the property is hidden from the
            // composer. A code-set value outside it is logged and ignored.
            if (refRequestedValue < c_dTRANSPARENCY_FACTOR_MINIMUM || refRequestedValue > c_dTRANSPARENCY_FACTOR_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Transparency factor is not within the interval [" + c_dTRANSPARENCY_FACTOR_MINIMUM + "," + c_dTRANSPARENCY_FACTOR_MAXIMUM + "]", IFWLogPriority.High);

                return false;
            }

            return (!IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }
        protected virtual void HandleTransparencyFactorChanged(double refOldValue, double refNewValue)
        {
        }
        #endregion

        #region NumberOfItemsInFocus

        /// <summary>
        /// The number of items located in focus (at front depth) of the one which is in the focus.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(
            Description = "Items in focus can be opened and accept trigger events.",
            DisplayedName = "Number of items in focus",
            Category = "Collection behavior",
            IsBrowsable = true)]
        [IFWComposerRangeConstraintAttribute(
            Min = 1,
            Max = 10,
            Precision = 2)]
        public int NumberOfItemsInFocus
        {
            get
            {
                return m_refNumberOfItemsInFocus;
            }
            set
            {
                int oldValue = m_refNumberOfItemsInFocus;
                if (ValidateNumberOfItemsInFocusChange(oldValue, value))
                {
                    m_refNumberOfItemsInFocus = value;
                    HandleNumberOfItemsInFocusChanged(oldValue, m_refNumberOfItemsInFocus);
                    NotifyPropertyChanged("NumberOfItemsInFocus");
                    RaiseNumberOfItemsInFocusChanged(oldValue, m_refNumberOfItemsInFocus);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<int> NumberOfItemsInFocusChanged;
        protected void RaiseNumberOfItemsInFocusChanged(int refOldValue, int refNewValue)
        {
            if (NumberOfItemsInFocusChanged != null)
            {
                NumberOfItemsInFocusChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the NumberOfItemsInFocus property change. 
        /// If the old value and the new value are not equal the value has changed and can be set to refNewValue.
        /// </summary>
        /// <param name="refOldValue">The old NumberOfItemsInFocus property value.</param>
        /// <param name="refRequestedValue">The new requested NumberOfItemsInFocus property value.</param>
        protected virtual bool ValidateNumberOfItemsInFocusChange(int refOldValue, int refRequestedValue)
        {
            // NumberOfItemsInFocus is kept odd and at least 1, so the focused item can sit in the
            // middle with the same count on each side. For example, 3 is accepted and 2 or 4 are
            // rejected. A rejected value is dropped silently, with no log entry, unlike the
            // double-valued properties. The upper bound of 10 in the composer attribute is not
            // checked here.
            return refOldValue != refRequestedValue && refRequestedValue >= c_NUMBER_OF_ITEMS_IN_FOCUS_MINIMUM && refRequestedValue % 2 == 1;
        }

        /// <summary>
        /// Handle the NumberOfItemsInFocus property change.
        /// Should be called after ValidateNumberOfItemsInFocusChange and before RaiseNumberOfItemsInFocusChanged.
        /// </summary>
        /// <param name="refOldValue">The old NumberOfItemsInFocus property value.</param>
        /// <param name="refNewValue">The new NumberOfItemsInFocus property value.</param>
        protected virtual void HandleNumberOfItemsInFocusChanged(int refOldValue, int refNewValue)
        {
        }
        #endregion

        #region SwipeSensitivityThreshold

        /// <summary>
        /// Define the amount of pixels to move the mouse to obtain a new scroll iteration.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(
            DisplayedName = "Swipe sensitivity threshold",
            Category = "Collection behavior",
            IsBrowsable = true)]
        [IFWComposerRangeConstraintAttribute(
            Min = c_dSWIPE_SENSITIVITY_THRESHOLD_MINIMUM,
            Max = c_dSWIPE_SENSITIVITY_THRESHOLD_MAXIMUM,
            Precision = 25)]
        public double SwipeSensitivityThreshold
        {
            get
            {
                return m_refSwipeSensitivityThreshold;
            }
            set
            {
                double oldValue = m_refSwipeSensitivityThreshold;
                if (ValidateSwipeSensitivityThresholdChange(oldValue, value))
                {
                    m_refSwipeSensitivityThreshold = value;
                    HandleSwipeSensitivityThresholdChanged(oldValue, m_refSwipeSensitivityThreshold);
                    NotifyPropertyChanged("SwipeSensitivityThreshold");
                    RaiseSwipeSensitivityThresholdChanged(oldValue, m_refSwipeSensitivityThreshold);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<double> SwipeSensitivityThresholdChanged;
        protected void RaiseSwipeSensitivityThresholdChanged(double refOldValue, double refNewValue)
        {
            if (SwipeSensitivityThresholdChanged != null)
            {
                SwipeSensitivityThresholdChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the SwipeSensitivityThreshold property change. 
        /// If the old value and the new value are not equal the value has changed and can be set to refNewValue.
        /// </summary>
        /// <param name="refOldValue">The old SwipeSensitivityThreshold property value.</param>
        /// <param name="refRequestedValue">The new requested SwipeSensitivityThreshold property value.</param>
        protected virtual bool ValidateSwipeSensitivityThresholdChange(double refOldValue, double refRequestedValue)
        {
            // The threshold must lie between 50 and 2000 inclusive. These are the same constants
            // the composer range attribute uses, so the two limits cannot drift apart.
            if (refRequestedValue < c_dSWIPE_SENSITIVITY_THRESHOLD_MINIMUM || refRequestedValue > c_dSWIPE_SENSITIVITY_THRESHOLD_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Swipe sensitivity threshold is not within the interval [" + c_dSWIPE_SENSITIVITY_THRESHOLD_MINIMUM + "," + c_dSWIPE_SENSITIVITY_THRESHOLD_MAXIMUM + "]", IFWLogPriority.High);

                return false;
            }

            return (!IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }

        /// <summary>
        /// Handle the SwipeSensitivityThreshold property change.
        /// Should be called after ValidateSwipeSensitivityThresholdChange and before RaiseSwipeSensitivityThresholdChanged.
        /// </summary>
        /// <param name="refOldValue">The old SwipeSensitivityThreshold property value.</param>
        /// <param name="refNewValue">The new SwipeSensitivityThreshold property value.</param>
        protected virtual void HandleSwipeSensitivityThresholdChanged(double refOldValue, double refNewValue)
        {
        }
        #endregion

        #region ScrollBy
        /// <summary>
        /// Amount of items by which the collection scrolls when using inertial mode.
        /// </summary>
        [IFWComposerAttribute(
            DisplayedName = "Scroll by",
            IsBrowsable = true,
            Category = "Collection behavior")]
        [IFWComposerRangeConstraintAttribute(
            Min = 1,
            Max = 10,
            Precision = 1)]
        [IFWViewModelInterfacePropertyAttribute]
        public override int ScrollBy
        {
            get
            {
                return base.ScrollBy;
            }
            set
            {
                // This forwards to the base class. The 1 to 10 range in the composer attribute is
                // not checked in this setter.
                base.ScrollBy = value;
            }
        }
        #endregion

        #region InitialScrollEffect
        /// <summary>
        /// Determines where identical items are moved to following their positions. 
        /// If False, even pair number of identical items should be used.
        /// </summary>
        [IFWComposerAttribute(
            DisplayedName = "Initial scroll effect",
            IsBrowsable = true,
            Category = "Collection behavior")]
        [IFWViewModelInterfacePropertyAttribute]
        public override bool InitialScrollEffect
        {
            get
            {
                return base.InitialScrollEffect;
            }
            set
            {
                // This forwards to the base class, and the attributes expose it to the composer.
                base.InitialScrollEffect = value;
            }
        }
        #endregion

        #region InitialRecenterTime

        /// <summary>
        /// Indicates the initial duration in seconds for the recovering of the asset focus.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(
            Description = "Indicates the initial recenter time",
            DisplayedName = "Initial recenter time",
            Category = "Collection behavior",
            IsBrowsable = true)]
        [IFWComposerRangeConstraintAttribute(
           Min = c_dINITIAL_RECENTER_TIME_MINIMUM,
           Max = c_dINITIAL_RECENTER_TIME_MAXIMUM,
           Precision = 0.1)]
        public double InitialRecenterTime
        {
            get
            {
                return m_refInitialRecenterTime;
            }
            set
            {
                double oldValue = m_refInitialRecenterTime;
                if (ValidateInitialRecenterTimeChange(oldValue, value))
                {
                    m_refInitialRecenterTime = value;
                    HandleInitialRecenterTimeChanged(oldValue, m_refInitialRecenterTime);
                    NotifyPropertyChanged("InitialRecenterTime");
                    RaiseInitialRecenterTimeChanged(oldValue, m_refInitialRecenterTime);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<double> InitialRecenterTimeChanged;
        protected void RaiseInitialRecenterTimeChanged(double refOldValue, double refNewValue)
        {
            if (InitialRecenterTimeChanged != null)
            {
                InitialRecenterTimeChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the InitialRecenterTime property change. 
        /// If the old value and the new value are not equal the value has changed and can be set to refNewValue.
        /// </summary>
        /// <param name="refOldValue">The old InitialRecenterTime property value.</param>
        /// <param name="refRequestedValue">The new requested InitialRecenterTime property value.</param>
        protected virtual bool ValidateInitialRecenterTimeChange(double refOldValue, double refRequestedValue)
        {
            // The recenter time must be between 0.5 and 5 seconds inclusive, shared with the
            // attribute through the constants. For example, 0.4 is logged and refused.
            if (refRequestedValue < c_dINITIAL_RECENTER_TIME_MINIMUM || refRequestedValue > c_dINITIAL_RECENTER_TIME_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Initial recenter time is not within the interval [" + c_dINITIAL_RECENTER_TIME_MINIMUM + "," + c_dINITIAL_RECENTER_TIME_MAXIMUM + "]", IFWLogPriority.High);

                return false;
            }

            return (!IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }

        /// <summary>
        /// Handle the InitialRecenterTime property change.
        /// Should be called after ValidateInitialRecenterTimeChange and before RaiseInitialRecenterTimeChanged.
        /// </summary>
        /// <param name="refOldValue">The old InitialRecenterTime property value.</param>
        /// <param name="refNewValue">The new InitialRecenterTime property value.</param>
        protected virtual void HandleInitialRecenterTimeChanged(double refOldValue, double refNewValue)
        {
        }
        #endregion

        #region RecenterTime
        /// <summary>
        /// Indicates the duration in seconds for the recovering of the asset focus.
        /// </summary>
        [IFWComposerAttribute(
            DisplayedName = "Recenter time",
            IsBrowsable = true,
            Category = "Collection behavior")]
        [IFWComposerRangeConstraintAttribute(
           Min = 0.25,
           Max = 10.0,
           Precision = 0.1)]
        [IFWViewModelInterfacePropertyAttribute]
        public override double RecenterTime
        {
            get
            {
                return base.RecenterTime;
            }
            set
            {
                // This forwards to the base class, which holds the value. The range of 0.25 to 10
                // seconds is stated only in the attribute.
                base.RecenterTime = value;
            }
        }
        #endregion

        #region SoftMoveSpeed
        /// <summary>
        /// Define the speed to use on each asset during promotion or recenter animations.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(
            DisplayedName = "Soft move speed",
            IsBrowsable = true,
            Category = "Collection behavior")]
        [IFWComposerRangeConstraintAttribute(
            Min = 0,
            Max = 1,
            Precision = 0.05)]
        public override double SoftMoveSpeed
        {
            get
            {
                return base.SoftMoveSpeed;
            }
            set
            {
                // This forwards to the base class. The 0 to 1 range lives only in the attribute.
                base.SoftMoveSpeed = value;
            }
        }
        #endregion

        #region Elasticity
        /// <summary>
        /// Determines the elasticity that is applied when scrolling is slower than its minimum speed.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(
            DisplayedName = "Elasticity",
            IsBrowsable = true,
            Category = "Collection behavior"
            )]
        [IFWComposerRangeConstraintAttribute(
            Min = 0,
            Max = 1,
            Precision = 0.1)]
        public override double Elasticity
        {
            get
            {
                return base.Elasticity;
            }
            set
            {
                // This forwards to the base class. The 0 to 1 range lives only in the attribute.
                base.Elasticity = value;
            }
        }
        #endregion

        #region Item horizontal alignment

        /// <summary>
        /// Set the horizontal alignment mode for the items.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(
            Description = "Indicates the horizontal alignment for an item",
            DisplayedName = "Item horizontal alignment",
            Category = "Appearance",
            IsBrowsable = false)]
        public HorizontalAlignment ItemHorizontalAlignment
        {
            get
            {
                return m_refItemHorizontalAlignment;
            }
            set
            {
                HorizontalAlignment oldValue = m_refItemHorizontalAlignment;
                if (ValidateItemHorizontalAlignmentChange(oldValue, value))
                {
                    m_refItemHorizontalAlignment = value;
                    HandleItemHorizontalAlignmentChanged(oldValue, m_refItemHorizontalAlignment);
                    NotifyPropertyChanged("ItemHorizontalAlignment");
                    RaiseItemHorizontalAlignmentChanged(oldValue, m_refItemHorizontalAlignment);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<HorizontalAlignment> ItemHorizontalAlignmentChanged;
        protected void RaiseItemHorizontalAlignmentChanged(HorizontalAlignment refOldValue, HorizontalAlignment refNewValue)
        {
            if (ItemHorizontalAlignmentChanged != null)
            {
                ItemHorizontalAlignmentChanged(this, new IFWPropertyChangedEventArgs<HorizontalAlignment>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the ItemHorizontalAlignment property change. 
        /// If the old value and the new value are not equal the value has changed and can be set to refNewValue.
        /// </summary>
        /// <param name="refOldValue">The old ItemHorizontalAlignment property value.</param>
        /// <param name="refRequestedValue">The new requested ItemHorizontalAlignment property value.</param>
        protected virtual bool ValidateItemHorizontalAlignmentChange(HorizontalAlignment refOldValue, HorizontalAlignment refRequestedValue)
        {
            // Enum Equals means only a real change of alignment gets stored and raised.
            return (!refOldValue.Equals(refRequestedValue));
        }

        /// <summary>
        /// Handle the ItemHorizontalAlignment property change.
        /// Should be called after ValidateItemHorizontalAlignmentChange and before RaiseItemHorizontalAlignmentChanged.
        /// </summary>
        /// <param name="refOldValue">The old ItemHorizontalAlignment property value.</param>
        /// <param name="refNewValue">The new ItemHorizontalAlignment property value.</param>
        protected virtual void HandleItemHorizontalAlignmentChanged(HorizontalAlignment refOldValue, HorizontalAlignment refNewValue)
        {
        }
        #endregion

        #region Item vertical alignment

        /// <summary>
        /// Set the vertical alignment mode for the items.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(
            Description = "Indicates the vertical alignment for an item",
            DisplayedName = "Item vertical alignment",
            Category = "Appearance",
            IsBrowsable = false)]
        public VerticalAlignment ItemVerticalAlignment
        {
            get
            {
                return m_refItemVerticalAlignment;
            }
            set
            {
                VerticalAlignment oldValue = m_refItemVerticalAlignment;
                if (ValidateItemVerticalAlignmentChange(oldValue, value))
                {
                    m_refItemVerticalAlignment = value;
                    HandleItemVerticalAlignmentChanged(oldValue, m_refItemVerticalAlignment);
                    NotifyPropertyChanged("ItemVerticalAlignment");
                    RaiseItemVerticalAlignmentChanged(oldValue, m_refItemVerticalAlignment);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<VerticalAlignment> ItemVerticalAlignmentChanged;
        protected void RaiseItemVerticalAlignmentChanged(VerticalAlignment refOldValue, VerticalAlignment refNewValue)
        {
            if (ItemVerticalAlignmentChanged != null)
            {
                ItemVerticalAlignmentChanged(this, new IFWPropertyChangedEventArgs<VerticalAlignment>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the ItemVerticalAlignment property change. 
        /// If the old value and the new value are not equal the value has changed and can be set to refNewValue.
        /// </summary>
        /// <param name="refOldValue">The old ItemVerticalAlignment property value.</param>
        /// <param name="refRequestedValue">The new requested ItemVerticalAlignment property value.</param>
        protected virtual bool ValidateItemVerticalAlignmentChange(VerticalAlignment refOldValue, VerticalAlignment refRequestedValue)
        {
            return (!refOldValue.Equals(refRequestedValue));
        }

        /// <summary>
        /// Handle the ItemVerticalAlignment property change.
        /// Should be called after ValidateItemVerticalAlignmentChange and before RaiseItemVerticalAlignmentChanged.
        /// </summary>
        /// <param name="refOldValue">The old ItemVerticalAlignment property value.</param>
        /// <param name="refNewValue">The new ItemVerticalAlignment property value.</param>
        protected virtual void HandleItemVerticalAlignmentChanged(VerticalAlignment refOldValue, VerticalAlignment refNewValue)
        {
        }
        #endregion

        #region Orient items to path direction

        [IFWComposerAttribute(
            Description = "Indicates if items are oriented to path direction or not",
            DisplayedName = "Orient items to path direction",
            Category = "Appearance",
            IsBrowsable = false)]
        [IFWViewModelInterfacePropertyAttribute]
        public bool OrientItemsToPathDirection
        {
            get
            {
                return m_refOrientItemsToPathDirection;
            }
            set
            {
                bool oldValue = m_refOrientItemsToPathDirection;
                if (ValidateOrientItemsToPathDirectionChange(oldValue, value))
                {
                    m_refOrientItemsToPathDirection = value;
                    HandleOrientItemsToPathDirectionChanged(oldValue, m_refOrientItemsToPathDirection);
                    NotifyPropertyChanged("OrientItemsToPathDirection");
                    RaiseOrientItemsToPathDirectionChanged(oldValue, m_refOrientItemsToPathDirection);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> OrientItemsToPathDirectionChanged;
        protected void RaiseOrientItemsToPathDirectionChanged(bool refOldValue, bool refNewValue)
        {
            if (OrientItemsToPathDirectionChanged != null)
            {
                OrientItemsToPathDirectionChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateOrientItemsToPathDirectionChange(bool refOldValue, bool refRequestedValue)
        {
            return (!refOldValue.Equals(refRequestedValue));
        }
        protected virtual void HandleOrientItemsToPathDirectionChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region Path type

        /// <summary>
        /// Set the type of path used to move assets down the Z axis.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(
            Description = "Indicates the path type (linear, bezier...)",
            DisplayedName = "Path type",
            Category = "Appearance",
            IsBrowsable = false)]
        public IFWPathType PathType
        {
            get
            {
                return m_refPathType;
            }
            set
            {
                IFWPathType oldValue = m_refPathType;
                if (ValidatePathTypeChange(oldValue, value))
                {
                    m_refPathType = value;
                    HandlePathTypeChanged(oldValue, m_refPathType);
                    NotifyPropertyChanged("PathType");
                    RaisePathTypeChanged(oldValue, m_refPathType);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWPathType> PathTypeChanged;
        protected void RaisePathTypeChanged(IFWPathType refOldValue, IFWPathType refNewValue)
        {
            if (PathTypeChanged != null)
            {
                PathTypeChanged(this, new IFWPropertyChangedEventArgs<IFWPathType>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the PathType property change. 
        /// If the old value and the new value are not equal the value has changed and can be set to refNewValue.
        /// </summary>
        /// <param name="refOldValue">The old PathType property value.</param>
        /// <param name="refRequestedValue">The new requested PathType property value.</param>
        protected virtual bool ValidatePathTypeChange(IFWPathType refOldValue, IFWPathType refRequestedValue)
        {
            // Uses Equals on the path type, so an unchanged type raises nothing.
            return (!refOldValue.Equals(refRequestedValue));
        }

        /// <summary>
        /// Handle the PathType property change.
        /// Should be called after ValidatePathTypeChange and before RaisePathTypeChanged.
        /// </summary>
        /// <param name="refOldValue">The old PathType property value.</param>
        /// <param name="refNewValue">The new PathType property value.</param>
        protected virtual void HandlePathTypeChanged(IFWPathType refOldValue, IFWPathType refNewValue)
        {
        }
        #endregion

        #region Path start point

        /// <summary>
        /// The start point on the axis.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(
            Description = "Indicates the start point of the path (normalized point)",
            DisplayedName = "Path start point",
            Category = "Appearance",
            IsBrowsable = false)]
        public Point PathStartPoint
        {
            get
            {
                return m_refPathStartPoint;
            }
            set
            {
                Point oldValue = m_refPathStartPoint;
                if (ValidatePathStartPointChange(oldValue, value))
                {
                    m_refPathStartPoint = value;
                    HandlePathStartPointChanged(oldValue, m_refPathStartPoint);
                    NotifyPropertyChanged("PathStartPoint");
                    RaisePathStartPointChanged(oldValue, m_refPathStartPoint);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Point> PathStartPointChanged;
        protected void RaisePathStartPointChanged(Point refOldValue, Point refNewValue)
        {
            if (PathStartPointChanged != null)
            {
                PathStartPointChanged(this, new IFWPropertyChangedEventArgs<Point>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidatePathStartPointChange(Point refOldValue, Point refRequestedValue)
        {
            // Point.Equals compares both X and Y exactly. A tiny difference from a computed point
            // counts as a change and raises events.
            return (!refOldValue.Equals(refRequestedValue));
        }
        protected virtual void HandlePathStartPointChanged(Point refOldValue, Point refNewValue)
        {
        }
        #endregion

        #region BezierControlPoint1

        /// <summary>
        /// The first control point of a bezier path.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(
            Description = "Indicates the first control point for bezier path (normalized point)",
            DisplayedName = "Bezier control point 1",
            Category = "Appearance",
            IsBrowsable = false)]
        public Point BezierControlPoint1
        {
            get
            {
                return m_refBezierControlPoint1;
            }
            set
            {
                Point oldValue = m_refBezierControlPoint1;
                if (ValidateBezierControlPoint1Change(oldValue, value))
                {
                    m_refBezierControlPoint1 = value;
                    HandleBezierControlPoint1Changed(oldValue, m_refBezierControlPoint1);
                    NotifyPropertyChanged("BezierControlPoint1");
                    RaiseBezierControlPoint1Changed(oldValue, m_refBezierControlPoint1);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Point> BezierControlPoint1Changed;
        protected void RaiseBezierControlPoint1Changed(Point refOldValue, Point refNewValue)
        {
            if (BezierControlPoint1Changed != null)
            {
                BezierControlPoint1Changed(this, new IFWPropertyChangedEventArgs<Point>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateBezierControlPoint1Change(Point refOldValue, Point refRequestedValue)
        {
            return (!refOldValue.Equals(refRequestedValue));
        }
        protected virtual void HandleBezierControlPoint1Changed(Point refOldValue, Point refNewValue)
        {
        }
        #endregion

        #region BezierControlPoint2

        /// <summary>
        /// The second control point of a bezier path.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(
            Description = "Indicates the second control point for bezier path (normalized point)",
            DisplayedName = "Bezier control point 2",
            Category = "Appearance",
            IsBrowsable = false)]
        public Point BezierControlPoint2
        {
            get
            {
                return m_refBezierControlPoint2;
            }
            set
            {
                Point oldValue = m_refBezierControlPoint2;
                if (ValidateBezierControlPoint2Change(oldValue, value))
                {
                    m_refBezierControlPoint2 = value;
                    HandleBezierControlPoint2Changed(oldValue, m_refBezierControlPoint2);
                    NotifyPropertyChanged("BezierControlPoint2");
                    RaiseBezierControlPoint2Changed(oldValue, m_refBezierControlPoint2);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Point> BezierControlPoint2Changed;
        protected void RaiseBezierControlPoint2Changed(Point refOldValue, Point refNewValue)
        {
            if (BezierControlPoint2Changed != null)
            {
                BezierControlPoint2Changed(this, new IFWPropertyChangedEventArgs<Point>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateBezierControlPoint2Change(Point refOldValue, Point refRequestedValue)
        {
            return (!refOldValue.Equals(refRequestedValue));
        }
        protected virtual void HandleBezierControlPoint2Changed(Point refOldValue, Point refNewValue)
        {
        }
        #endregion

        #region PathEndPoint

        /// <summary>
        /// The end point on the axis.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(
            Description = "Indicates the end point of the path (normalized point)",
            DisplayedName = "Path end point",
            Category = "Appearance",
            IsBrowsable = false)]
        public Point PathEndPoint
        {
            get
            {
                return m_refPathEndPoint;
            }
            set
            {
                Point oldValue = m_refPathEndPoint;
                if (ValidatePathEndPointChange(oldValue, value))
                {
                    m_refPathEndPoint = value;
                    HandlePathEndPointChanged(oldValue, m_refPathEndPoint);
                    NotifyPropertyChanged("PathEndPoint");
                    RaisePathEndPointChanged(oldValue, m_refPathEndPoint);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Point> PathEndPointChanged;
        protected void RaisePathEndPointChanged(Point refOldValue, Point refNewValue)
        {
            if (PathEndPointChanged != null)
            {
                PathEndPointChanged(this, new IFWPropertyChangedEventArgs<Point>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidatePathEndPointChange(Point refOldValue, Point refRequestedValue)
        {
            return (!refOldValue.Equals(refRequestedValue));
        }
        protected virtual void HandlePathEndPointChanged(Point refOldValue, Point refNewValue)
        {
        }
        #endregion

        #region Flat

        /// <summary>
        /// Determine if there is a flat background behind the element.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(
            DisplayedName = "Flat",
            IsBrowsable = true,
            Category = "Appearance",
            SubCategory = "Background style")]
        public bool BackgroundFlat
        {
            get
            {
                return m_refBackgroundFlat;
            }
            set
            {
                bool oldValue = m_refBackgroundFlat;
                // Unlike the properties above, the background properties have no Validate or
                // Handle hooks. Only the inequality check gates the change, and subclasses can
                // react only through the events.
                if (m_refBackgroundFlat != value)
                {
                    m_refBackgroundFlat = value;
                    NotifyPropertyChanged("BackgroundFlat");
                    RaiseBackgroundFlatChanged(oldValue, m_refBackgroundFlat);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> BackgroundFlatChanged;
        protected void RaiseBackgroundFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (BackgroundFlatChanged != null)
            {
                BackgroundFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Radius

        /// <summary>
        /// Decides the amount of round effect.
        /// NOTE: Only affects Rectangle shape type if BackgroundFlat = true.
        /// </summary>
        [IFWComposerRangeConstraintAttribute(
            Min = 0,
            Max = 50,
            Precision = 1)]
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(
            DisplayedName = "Radius",
            IsBrowsable = true,
            Category = "Appearance",
            SubCategory = "Background style")]
        public double BackgroundRadius
        {
            get
            {
                return m_refBackgroundRadius;
            }
            set
            {
                double oldValue = m_refBackgroundRadius;
                // Any radius that differs according to IFWMathHelper.Equal is stored. The 0 to 50
                // range in the composer attribute is not checked here.
                if (!IFWMathHelper.Equal(m_refBackgroundRadius, value))
                {
                    m_refBackgroundRadius = value;
                    NotifyPropertyChanged("BackgroundRadius");
                    RaiseBackgroundRadiusChanged(oldValue, m_refBackgroundRadius);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<double> BackgroundRadiusChanged;
        protected void RaiseBackgroundRadiusChanged(double refOldValue, double refNewValue)
        {
            if (BackgroundRadiusChanged != null)
            {
                BackgroundRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Background color

        /// <summary>
        /// The background's filling color.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(
            DisplayedName = "Fill color",
            IsBrowsable = true,
            Category = "Appearance",
            SubCategory = "Background style")]
        public IFWColor BackgroundColor
        {
            get
            {
                return m_refBackgroundColor;
            }
            set
            {
                IFWColor oldValue = m_refBackgroundColor;
                // Uses IFWColor's != operator to detect a change. The new value is stored as
                // given, so later changes to a shared instance are not seen as a property change.
                if (m_refBackgroundColor != value)
                {
                    m_refBackgroundColor = value;
                    NotifyPropertyChanged("BackgroundColor");
                    RaiseBackgroundColorChanged(oldValue, m_refBackgroundColor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWColor> BackgroundColorChanged;
        protected void RaiseBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (BackgroundColorChanged != null)
            {
                BackgroundColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Background outline color

        /// <summary>
        /// The background's outline color.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(
            DisplayedName = "Outline color",
            IsBrowsable = true,
            Category = "Appearance",
            SubCategory = "Background style")]
        public IFWColor BackgroundOutlineColor
        {
            get
            {
                return m_refBackgroundOutlineColor;
            }
            set
            {
                IFWColor oldValue = m_refBackgroundOutlineColor;
                if (m_refBackgroundOutlineColor != value)
                {
                    m_refBackgroundOutlineColor = value;
                    NotifyPropertyChanged("BackgroundOutlineColor");
                    RaiseBackgroundOutlineColorChanged(oldValue, m_refBackgroundOutlineColor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWColor> BackgroundOutlineColorChanged;
        protected void RaiseBackgroundOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (BackgroundOutlineColorChanged != null)
            {
                BackgroundOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        #endregion

        #endregion


        #region Public Events
        /// <summary>
        /// Raised with the visual index of a child asking to be brought on screen. The view can
        /// then scroll to it.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<int>> ScrollOnScreenRequested;
        protected void RaiseScrollOnScreenRequested(int refArgument)
        {
            // If nobody subscribes, a child's request to be brought on screen has no effect.
            if (ScrollOnScreenRequested != null)
            {
                ScrollOnScreenRequested(this, new IFWGenericEventArgs<int>(refArgument));
            }
        }
        #endregion

        #region Public Tree Events

        #region Scrolled
        /// <summary>
        /// Raised when this Collection has been scrolled.
        /// Uses the generic IFWTreeEventArgs.
        /// </summary>
        /// <remarks>This tree event has its routing mode set to discovery.</remarks>
        [IFWComposerAttribute(
            Category = "Asset Flow",
            SubCategory = " ",
            Family = " ",
            DisplayedName = "Is scrolled",
            Description = "Raised when this Collection has been scrolled.",
            IsBrowsable = true)]
        [IFWViewModelInterfaceTreeEventAttribute(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEventAttribute(
            Description = "Raised when this Collection has been scrolled.")]
        public override event IFWTreeEventHandler Scrolled
        {
            add
            {
                // Scrolled is a tree event stored through the base tree handler registry, not a
                // field-backed event. Adding and removing must use the same ScrolledTreeEvent key,
                // or a handler cannot be removed.
                AddTreeEventHandler(ScrolledTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(ScrolledTreeEvent, value);
            }
        }
        #endregion

        #region MovedToPrevious
        /// <summary>
        /// Raised when this Collection is moved to the previous item.
        /// Uses the generic IFWTreeEventArgs.
        /// </summary>
        /// <remarks>This tree event has its routing mode set to discovery.</remarks>
        [IFWComposerAttribute(
            Category = "Asset Flow",
            SubCategory = " ",
            Family = " ",
            DisplayedName = "Is moved to the previous item",
            Description = "Raised when this Collection is moved to the previous item.",
            IsBrowsable = true)]
        [IFWViewModelInterfaceTreeEventAttribute(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEventAttribute(
            Description = "Raised when this Collection is moved to the previous item.")]
        public override event IFWTreeEventHandler MovedToPrevious
        {
            add
            {
                // Handlers are registered under MovedToPreviousTreeEvent, which is the same key
                // remove uses.
                AddTreeEventHandler(MovedToPreviousTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(MovedToPreviousTreeEvent, value);
            }
        }
        #endregion

        #region MovedToNext
        /// <summary>
        /// Raised when this Collection is moved to the next item.
        /// Uses the generic IFWTreeEventArgs.
        /// </summary>
        /// <remarks>This tree event has its routing mode set to discovery.</remarks>
        [IFWComposerAttribute(
            Category = "Asset Flow",
            SubCategory = " ",
            Family = " ",
            DisplayedName = "Is moved to the next item",
            Description = "Raised when this Collection is moved to the next item.",
            IsBrowsable = true)]
        [IFWViewModelInterfaceTreeEventAttribute(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEventAttribute(
            Description = "Raised when this Collection is moved to the next item.")]
        public override event IFWTreeEventHandler MovedToNext
        {
            add
            {
                // Handlers are registered under MovedToNextTreeEvent, which is the same key remove
                // uses.
                AddTreeEventHandler(MovedToNextTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(MovedToNextTreeEvent, value);
            }
        }
        #endregion

        #region ReachedIndex
        /// <summary>
        /// Raised when the index in parameter has been reached.
        /// </summary>
        /// <remarks>This tree event has its routing mode set to discovery.</remarks>
        [IFWComposerAttribute(
            Category = "Asset Flow",
            SubCategory = " ",
            Family = " ",
            DisplayedName = "Reaches index",
            Description = "Raised when the index in parameter has been reached.",
            IsBrowsable = true)]
        [IFWViewModelInterfaceEventAttribute(
            Description = "Raised when the index in parameter has been reached.")]
        [IFWViewModelInterfaceTreeEventAttribute(RoutingMode = IFWRoutingMode.Cascading)]
        public override event IFWReachedIndexTreeEventHandler ReachedIndex
        {
            add
            {
                // The reached-index event is keyed by IFWReachedIndexTreeEventArgs.REACHED_INDEX
                // rather than by a member of this class. Add and remove must keep using that same
                // key.
                AddTreeEventHandler(IFWReachedIndexTreeEventArgs.REACHED_INDEX, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWReachedIndexTreeEventArgs.REACHED_INDEX, value);
            }
        }
        #endregion

        #region LastItemReached
        /// <summary>
        /// Raised when the last item has been reached.
        /// </summary>
        /// <remarks>This tree event has its routing mode set to discovery.</remarks>
        [IFWComposerAttribute(
            Category = "Asset Flow",
            SubCategory = " ",
            Family = " ",
            DisplayedName = "Last item is reached",
            Description = "Raised when the last item has been reached.",
            IsBrowsable = true)]
        [IFWViewModelInterfaceEventAttribute(
            Description = "Raised when the last item has been reached.")]
        [IFWViewModelInterfaceTreeEventAttribute(RoutingMode = IFWRoutingMode.Cascading)]
        public override event IFWTreeEventHandler LastItemReached
        {
            add
            {
                // Handlers are registered under LastItemReachedTreeEvent, which is the same key
                // remove uses.
                AddTreeEventHandler(LastItemReachedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(LastItemReachedTreeEvent, value);
            }
        }
        #endregion

        #endregion

        #region Overriden Protected Members

        /// <summary>
        /// Request a scroll to bring the visual of the sending container on screen.
        /// </summary>
        protected override void OnChildScrollOnScreenRequested(object sender, EventArgs eventArgs)
        {
            IFWContainerVM container = sender as IFWContainerVM;
            // Only container senders can be mapped to a visual index. Any other sender is ignored,
            // so no scroll request is raised for it.
            if (container == null)
            {
                return;
            }
            // The index raised is the visual index, taken from the container's Visual. It is not
            // the item index, so handlers of ScrollOnScreenRequested must treat it as a position
            // in the visual layout.
            int visualIndex = Collection.GetVisualIndex(container.Visual);
            RaiseScrollOnScreenRequested(visualIndex);
        }
        #endregion

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Create a new view model for the asset flow Collection View.
        /// </summary>
        public IFWAssetFlowCollectionViewVM()
        {
            // Goes through the Axis setter rather than the field, so ValidateAxisChange and
            // HandleAxisChanged run and the change is announced. Those methods are virtual, so a
            // subclass override runs here, before the subclass constructor body has executed. If
            // the field already holds XPositive_YPositive, the equality check rejects it and no
            // event is raised.
            Axis = IFWAxis.Horizontal;
        }
        #endregion

        #region Methods

        [IFWComposerAnimatedActionAttribute(
            ImpactedProperties = new string[] { "SelectedIndex" })]
        [IFWComposerAttribute(
            Category = "Asset Flow",
            SubCategory = " ",
            Family = " ",
            DisplayedName = "Scroll to an asset",
            Description = "Scroll to an asset using its Name property.",
            IsBrowsable = true)]
        [IFWViewModelInterfaceMethodAttribute(
            Description = "Scroll to an asset using its Name property.")]
        public override void ScrollToAsset(
            [IFWViewModelInterfaceMethodArgument(Description = "Asset name")]
            [IFWComposerAttribute(DisplayedName = "Asset name")]string strAssetName)
        {
            // This forwards to the base class. The animated-action attribute tells the composer
            // that SelectedIndex changes.
            base.ScrollToAsset(strAssetName);
        }

        [IFWComposerAttribute(
            Category = "Asset Flow",
            SubCategory = " ",
            Family = " ",
            DisplayedName = "Open asset",
            Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.",
            IsBrowsable = false)]
        [IFWViewModelInterfaceMethodAttribute(
            Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.")]
        public override void OpenAsset(
            [IFWViewModelInterfaceMethodArgument(Description = "Asset name")]
            [IFWComposerAttribute(DisplayedName = "Asset name")]string assetName,
            [IFWViewModelInterfaceMethodArgument(Description = "X", DefaultValue = 0.0)]
            [IFWComposerAttribute(DisplayedName = "X")]double x,
            [IFWViewModelInterfaceMethodArgument(Description = "Y", DefaultValue = 0.0)]
            [IFWComposerAttribute(DisplayedName = "Y")]double y,
            [IFWViewModelInterfaceMethodArgument(Description = "Orientation", DefaultValue = 0.0)]
            [IFWComposerAttribute(DisplayedName = "Orientation")]
            [IFWComposerRangeConstraintAttribute(Min = 0, Max = 360, Precision = 1)]double orientation)
        {
            // This forwards to the base class. It is hidden from the composer through IsBrowsable
            // = false, but it is still exposed through the view model interface.
            base.OpenAsset(assetName, x, y, orientation);
        }

        #region CloseAllOpenedCollectionItems

        [IFWComposerAttribute(
            Category = "Asset Flow",
            SubCategory = " ",
            Family = " ",
            DisplayedName = "Close all opened collection items",
            Description = "Close all opened collection items.",
            IsBrowsable = true)]
        [IFWViewModelInterfaceMethodAttribute(
            Description = "Close all opened collection items.")]
        public override void CloseAllOpenedCollectionItems()
        {
            // This forwards to the base class and exposes it under the Asset Flow category.
            base.CloseAllOpenedCollectionItems();
        }
        #endregion

        #region ScrollTo Method

        [IFWComposerAnimatedActionAttribute(
            ImpactedProperties = new string[] { "SelectedIndex" })]
        [IFWComposerAttribute(
            Category = "Asset Flow",
            SubCategory = " ",
            Family = " ",
            DisplayedName = "Scroll to",
            Description = "Scroll to an item using its index.",
            IsBrowsable = true)]
        [IFWViewModelInterfaceMethodAttribute(
            Description = "Scroll to an item using its index.")]
        public override void ScrollTo(
            [IFWViewModelInterfaceMethodArgument(
                Description = "Item index",
                DefaultValue = 1)]
            [IFWComposerAttribute(DisplayedName = "Index")]int nIndex)
        {
            // This forwards to the base class. The default index offered to callers is 1.
            base.ScrollTo(nIndex);
        }
        #endregion

        #region OpenItem Method

        [IFWComposerAttribute(
            Category = "Asset Flow",
            SubCategory = " ",
            Family = " ",
            DisplayedName = "Open item",
            Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.",
            IsBrowsable = true)]
        [IFWViewModelInterfaceMethodAttribute(
            Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.")]
        public override void OpenItem(
            [IFWViewModelInterfaceMethodArgument(
                Description = "Item index",
                DefaultValue = 1)]
            [IFWComposerAttribute(DisplayedName = "Index")]
            int nIndex,
            [IFWViewModelInterfaceMethodArgument(
                Description = "X",
                DefaultValue = 0.0)]
            [IFWComposerAttribute(DisplayedName = "X")]
            double dX,
            [IFWViewModelInterfaceMethodArgument(
                Description = "Y",
                DefaultValue = 0.0)]
            [IFWComposerAttribute(DisplayedName = "Y")]
            double dY,
            [IFWViewModelInterfaceMethodArgument(
                Description = "Orientation",
                DefaultValue = 0.0)]
            [IFWComposerAttribute(DisplayedName = "Orientation")]
            [IFWComposerRangeConstraintAttribute(
                Min = 0,
                Max = 360,
                Precision = 1)]double dOrientation)
        {
            // This forwards to the base class. The item has to be visible on screen first, as the
            // description states, and the orientation is given in degrees from 0 to 360.
            base.OpenItem(nIndex, dX, dY, dOrientation);
        }
        #endregion

        #region Previous Method

        [IFWComposerAttribute(
            Category = "Asset Flow",
            SubCategory = " ",
            Family = " ",
            DisplayedName = "Previous",
            Description = "Go to the previous item.",
            IsBrowsable = true)]
        [IFWComposerAnimatedActionAttribute(
            ImpactedProperties = new string[] { "SelectedIndex" })]
        [IFWViewModelInterfaceMethodAttribute(
            Description = "Go to the previous item.")]
        public override void Previous()
        {
            // This forwards to the base class. SelectedIndex is declared as impacted so that the
            // composer can animate it.
            base.Previous();
        }
        #endregion

        #region Next Method

        [IFWComposerAttribute(
            Category = "Asset Flow",
            SubCategory = " ",
            Family = " ",
            DisplayedName = "Next",
            Description = "Go to the next item.",
            IsBrowsable = true)]
        [IFWViewModelInterfaceMethodAttribute(
            Description = "Go to the next item.")]
        [IFWComposerAnimatedActionAttribute(
            ImpactedProperties = new string[] { "SelectedIndex" })]
        public override void Next()
        {
            // This forwards to the base class. SelectedIndex is declared as impacted so that the
            // composer can animate it.
            base.Next();
        }
        #endregion
        #endregion
    }
}

using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Collections.Generic;

using Microsoft.Surface.Presentation.Controls;

using SellaNex.Notifiers;
using SellaNex.Events;

using SellaNex.Interfaces;
using SellaNex.Controls;

namespace SellaNex.Layouts
{
    /// <summary>
    /// Represents a virtualizing panel that arranges items like in a Cover Flow.
    /// </summary>
    [Obsolete("This class is obsolete, you have to use IFWVirtualizingFlowPanel instead.")]
    public class IFWFlowPanel : Panel, IScrollInfo
    {
        #region DependencyProperties

        /// <summary>
        /// Identifies the AnimatableOffset dependency property.
        /// </summary>
        public static readonly DependencyProperty AnimatableOffsetProperty = DependencyProperty.Register(
            "AnimatableOffset",
            typeof(Double),
            typeof(IFWFlowPanel),
            new FrameworkPropertyMetadata(1.0, OnAnimatableOffsetChanged));

        /// <summary>
        /// Gets or sets the animatable offset.
        /// </summary>
        /// <value>The animatable offset.</value>
        public Double AnimatableOffset
        {
            get { return (Double)GetValue(AnimatableOffsetProperty); }
            set { SetValue(AnimatableOffsetProperty, value); }
        }

        /// <summary>
        /// Identifies the RecenterTime dependency property.
        /// </summary>
        public static readonly DependencyProperty RecenterTimeProperty = DependencyProperty.Register(
            "RecenterTime",
            typeof(double),
            typeof(IFWFlowPanel),
            new FrameworkPropertyMetadata(c_dRECENTER_TIME_IN_MILLISECONDS));
        /// <summary> Time (in ms) of recenter animation </summary>
        public double RecenterTime
        {
            get { return (double)GetValue(RecenterTimeProperty); }
            set { SetValue(RecenterTimeProperty, value); }
        }
        public const double c_dRECENTER_TIME_IN_MILLISECONDS = 800.0;

        /// <summary>
        /// Identifies the AddItemTime dependency property.
        /// </summary>
        public static readonly DependencyProperty AddItemTimeProperty = DependencyProperty.Register(
            "AddItemTime",
            typeof(double),
            typeof(IFWFlowPanel),
            new FrameworkPropertyMetadata(c_dADD_ITEM_TIME_IN_MILLISECONDS));
        /// <summary> Time (in ms) of adding item animation </summary>
        public double AddItemTime
        {
            get { return (double)GetValue(AddItemTimeProperty); }
            set { SetValue(AddItemTimeProperty, value); }
        }
        public const double c_dADD_ITEM_TIME_IN_MILLISECONDS = 800.0;

        /// <summary>
        /// Identifies the SwipeSensitivityThreshold dependency property.
        /// </summary>
        public static readonly DependencyProperty SwipeSensitivityThresholdProperty = DependencyProperty.Register(
            "SwipeSensitivityThreshold",
            typeof(double),
            typeof(IFWFlowPanel),
            new FrameworkPropertyMetadata(c_dSWIPE_SENSITIVITY_THRESHOLD, FrameworkPropertyMetadataOptions.AffectsMeasure));
        /// <summary> Scroll amount before making a swiping action </summary>
        public double SwipeSensitivityThreshold
        {
            get { return (double)GetValue(SwipeSensitivityThresholdProperty); }
            set { SetValue(SwipeSensitivityThresholdProperty, value); }
        }
        public const double c_dSWIPE_SENSITIVITY_THRESHOLD = 200;


        /// <summary>
        /// Identifies the MaxVisibleItems dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxVisibleItemsProperty = DependencyProperty.Register(
            "MaxVisibleItems",
            typeof(int),
            typeof(IFWFlowPanel),
            new FrameworkPropertyMetadata(c_nMAX_VISIBLE_ITEMS, FrameworkPropertyMetadataOptions.AffectsMeasure, OnMaxVisibleItemsChanged, CoerceMaxVisibleItems));
        /// <summary> Maximum number of items that can be visible at a time </summary>
        public int MaxVisibleItems
        {
            get { return (int)GetValue(MaxVisibleItemsProperty); }
            set { SetValue(MaxVisibleItemsProperty, value); }
        }
        public const int c_nMAX_VISIBLE_ITEMS = 9;

        /// <summary>
        /// Identifies the CurtainAperture dependency property.
        /// </summary>
        public static readonly DependencyProperty CurtainApertureProperty = DependencyProperty.Register(
            "CurtainAperture",
            typeof(double),
            typeof(IFWFlowPanel),
            new FrameworkPropertyMetadata(c_dCURTAIN_APERTURE, FrameworkPropertyMetadataOptions.AffectsMeasure, OnCurtainApertureChanged, CoerceCurtainAperture));
        /// <summary> Width (in pixels) of curtain (zone where no distorsion is involved) </summary>
        public double CurtainAperture
        {
            get { return (double)GetValue(CurtainApertureProperty); }
            set { SetValue(CurtainApertureProperty, value); }
        }
        public const double c_dCURTAIN_APERTURE = 170.0;

        /// <summary>
        /// Identifies the WingSpan dependency property.
        /// </summary>
        public static readonly DependencyProperty WingSpanProperty = DependencyProperty.Register(
            "WingSpan",
            typeof(double),
            typeof(IFWFlowPanel),
            new FrameworkPropertyMetadata(c_dWING_SPAN, FrameworkPropertyMetadataOptions.AffectsMeasure, OnWingSpanChanged, CoerceWingSpan));
        /// <summary> Compression factor of distord items (values in [0;1]) </summary>
        public double WingSpan
        {
            get { return (double)GetValue(WingSpanProperty); }
            set { SetValue(WingSpanProperty, value); }
        }
        public const double c_dWING_SPAN = 0.4;

        /// <summary>
        /// Identifies the ExpansionFactor dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpansionFactorProperty = DependencyProperty.Register(
            "ExpansionFactor",
            typeof(double),
            typeof(IFWFlowPanel),
            new FrameworkPropertyMetadata(c_dEXPANSION_FACTOR, FrameworkPropertyMetadataOptions.AffectsMeasure, OnExpansionFactorChanged, CoerceExpansionFactor));
        /// <summary> Expansion factor of central item </summary>
        public double ExpansionFactor
        {
            get { return (double)GetValue(ExpansionFactorProperty); }
            set { SetValue(ExpansionFactorProperty, value); }
        }
        public const double c_dEXPANSION_FACTOR = 0.8;

        /// <summary>
        /// Identifies the InitialScrollEffect dependency property.
        /// </summary>
        public static readonly DependencyProperty InitialScrollEffectProperty = DependencyProperty.Register(
            "InitialScrollEffect",
            typeof(bool),
            typeof(IFWFlowPanel),
            new FrameworkPropertyMetadata(c_bINITIAL_SCROLL_EFFECT, OnInitialScrollEffectChanged));
        /// <summary> Play an initial scroll effect or not at the beginning </summary>
        public bool InitialScrollEffect
        {
            get { return (bool)GetValue(InitialScrollEffectProperty); }
            set { SetValue(InitialScrollEffectProperty, value); }
        }
        public const bool c_bINITIAL_SCROLL_EFFECT = true;

        /// <summary>
        /// Identifies the InitialFocusItem dependency property.
        /// </summary>
        public static readonly DependencyProperty InitialFocusItemProperty = DependencyProperty.Register(
            "InitialFocusItem",
            typeof(int),
            typeof(IFWFlowPanel),
            new FrameworkPropertyMetadata(c_nINITIAL_FOCUS_ITEM, OnInitialFocusItemChanged, CoerceInitialFocusItem));
        /// <summary> Index of item which will be focused at the end of the initial scroll effect </summary>
        public int InitialFocusItem
        {
            get { return (int)GetValue(InitialFocusItemProperty); }
            set { SetValue(InitialFocusItemProperty, value); }
        }
        public const int c_nINITIAL_FOCUS_ITEM = 1;

        /// <summary>
        /// Identifies the InitialRecenterTime dependency property.
        /// </summary>
        public static readonly DependencyProperty InitialRecenterTimeProperty = DependencyProperty.Register(
            "InitialRecenterTime",
            typeof(double),
            typeof(IFWFlowPanel),
            new FrameworkPropertyMetadata(c_dINITIAL_RECENTER_TIME_IN_MILLISECONDS, OnInitialRecenterTimeChanged));
        /// <summary> Time (in ms) of recenter animation during the initial scroll effect </summary>
        public double InitialRecenterTime
        {
            get { return (double)GetValue(InitialRecenterTimeProperty); }
            set { SetValue(InitialRecenterTimeProperty, value); }
        }
        public const double c_dINITIAL_RECENTER_TIME_IN_MILLISECONDS = 2000.0;        

        /// <summary>
        /// Identifies the Orientation dependency property.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation",
            typeof(Orientation),
            typeof(IFWFlowPanel),
            new FrameworkPropertyMetadata(Orientation.Horizontal, OnOrientationChanged));
        /// <summary> Flow orientation </summary>
        Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Returns value of FlowPosition attached property for a GivenDependencyObject
        /// </summary>
        /// <param name="d">DependencyObject from which flow position should be read</param>
        /// <returns>Value of FlowPosition attached property</returns>
        public static double GetFlowPosition(DependencyObject d)
        {
            return (double)d.GetValue(FlowPositionProperty);
        }

        /// <summary>
        /// Sets value of FlowPosition attached property for a GivenDependencyObject
        /// </summary>
        /// <param name="d">DependencyObject from which flow position should be set</param>
        /// <param name="value">New value of FlowPosition attached property</param>
        public static void SetFlowPosition(DependencyObject d, double value)
        {
            d.SetValue(FlowPositionProperty, value);
        }

        /// <summary>
        /// Identifies the FlowPosition attached property.
        /// </summary>
        public static readonly DependencyProperty FlowPositionProperty =
            DependencyProperty.RegisterAttached("FlowPosition", typeof(double), typeof(IFWFlowPanel),
            new FrameworkPropertyMetadata(-100.0, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        /// <summary>
        /// Returns value of TargetFlowPosition attached property for a given DependencyObject
		/// </summary>
		/// <param name="d">DependencyObject from which target flow position should be read</param>
        /// <returns>Value of TargetFlowPosition attached property</returns>
        public static double GetTargetFlowPosition(DependencyObject d)
        {
            return (double)d.GetValue(TargetFlowPositionProperty);
        }

        /// <summary>
        /// Sets value of TargetFlowPosition attached property for a given DependencyObject
        /// </summary>
        /// <param name="d">DependencyObject from which target flow position should be set</param>
        /// <param name="value">New value of TargetFlowPosition attached property</param>
        private static void SetTargetFlowPosition(DependencyObject d, double value)
        {
            d.SetValue(TargetFlowPositionPropertyKey, value);
        }

        /// <summary>
        /// Identifies the TargetFlowPosition attached property (read-only).
        /// </summary>
        private static readonly DependencyPropertyKey TargetFlowPositionPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("TargetFlowPosition", typeof(double), typeof(IFWFlowPanel),
            new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// Identifies the TargetFlowPosition attached property.
        /// </summary>
        public static readonly DependencyProperty TargetFlowPositionProperty =
            TargetFlowPositionPropertyKey.DependencyProperty;

        #endregion

        #region Routed events

        /// <summary>
        /// Identifies the AnimationStarted routed event.
        /// </summary>
        public static readonly RoutedEvent AnimationStartedEvent =
            EventManager.RegisterRoutedEvent("AnimationStarted", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(IFWFlowPanel));

        /// <summary>
        /// Occurs when flow panel starts recentering animation.
        /// </summary>
        public event RoutedEventHandler AnimationStarted
        {
            add { AddHandler(AnimationStartedEvent, value); }
            remove { RemoveHandler(AnimationStartedEvent, value); }
        }

        /// <summary>
        /// Raises the AnimationStarted event on current instance of IFWFlowPanel class.
        /// </summary> 
        protected RoutedEventArgs RaiseAnimationStartedEvent()
        {
            return RaiseAnimationStartedEvent(this);
        }

        /// <summary>
        /// Raises the AnimationStarted event on given DependencyObject
        /// </summary>
        /// <param name="target">DependencyObject on which AnimationStarted event should be raised. It can be null.</param>
        /// <returns>If target is not null, return a RoutedEventArgs object; otherwise, null.</returns>
        internal static RoutedEventArgs RaiseAnimationStartedEvent(DependencyObject target)
        {
            if (target == null) return null;
            RoutedEventArgs args = new RoutedEventArgs() { RoutedEvent = AnimationStartedEvent };
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        /// <summary>
        /// Identifies the AnimationEnded routed event.
        /// </summary>
        public static readonly RoutedEvent AnimationEndedEvent =
            EventManager.RegisterRoutedEvent("AnimationEnded", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(IFWFlowPanel));

        /// <summary>
        /// Occurs when flow panel ends recentering animation.
        /// </summary>  
        public event RoutedEventHandler AnimationEnded
        {
            add { AddHandler(AnimationEndedEvent, value); }
            remove { RemoveHandler(AnimationEndedEvent, value); }
        }

        /// <summary>
        /// Raises the AnimationEnded event on current instance of IFWFlowPanel class.
        /// </summary> 
        protected RoutedEventArgs RaiseAnimationEndedEvent()
        {
            return RaiseAnimationEndedEvent(this);
        }

        /// <summary>
        /// Raises the AnimationEnded event on given DependencyObject
        /// </summary>
        /// <param name="target">DependencyObject on which AnimationEnded event should be raised. It can be null.</param>
        /// <returns>If target is not null, return a RoutedEventArgs object; otherwise, null.</returns>
        internal static RoutedEventArgs RaiseAnimationEndedEvent(DependencyObject target)
        {
            if (target == null) return null;
            RoutedEventArgs args = new RoutedEventArgs() { RoutedEvent = AnimationEndedEvent };
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion

        #region PropertyChangedCallbacks

        /// <summary>
        /// Called when AnimatableOffset property changes.
        /// </summary>
        /// <param name="d">The DependencyObject on which property has changed value.</param>
        /// <param name="e">DependencyPropertyChangedEventArgs.</param>
        private static void OnAnimatableOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWFlowPanel owner = (IFWFlowPanel)d;
            double oldValue = (double)e.OldValue;
            double newValue = owner.AnimatableOffset;
            owner.OnAnimatableOffsetChanged(oldValue, newValue);
        }

        /// <summary>
        /// Method which is called when AnimatableOffset property changes.
        /// </summary>
        /// <param name="oldAnimatableOffset">Old value of the AnimatableOffset property.</param>
        /// <param name="newAnimatableOffset">New value of the AnimatableOffset property.</param>
        protected virtual void OnAnimatableOffsetChanged(double oldAnimatableOffset, double newAnimatableOffset)
        {
            // The field is kept in step with the property so that arrange, pivot and scroll info
            // all read a single value, whether the change comes from an animation or from code.
            m_virtualOffset = newAnimatableOffset;
            if (m_refScrollOwner != null)
            {
                m_refScrollOwner.InvalidateScrollInfo();
            }
            InvalidateArrange();
        }

        /// <summary>
        /// Called when MaxVisibleItems property changes.
        /// </summary>
        /// <param name="d">The DependencyObject on which property has changed value.</param>
        /// <param name="e">DependencyPropertyChangedEventArgs.</param>
        private static void OnMaxVisibleItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWFlowPanel owner = (IFWFlowPanel)d;
            int oldValue = (int)e.OldValue;
            int newValue = owner.MaxVisibleItems;
            owner.OnMaxVisibleItemsChanged(oldValue, newValue);
        }

        /// <summary>
        /// Method which is called when MaxVisibleItems property changes.
        /// </summary>
        /// <param name="oldMaxVisibleItems">Old value of the MaxVisibleItems property.</param>
        /// <param name="newMaxVisibleItems">New value of the MaxVisibleItems property.</param>
        protected virtual void OnMaxVisibleItemsChanged(int oldMaxVisibleItems, int newMaxVisibleItems)
        {
        }

        /// <summary>
        /// CoerceValueCallback for MaxVisibleItems property.
        /// </summary>
        /// <param name="d">The DependencyObject for which the value will be coerced..</param>
        /// <param name="value">The value to coerce.</param>
        /// <returns>Coerced MaxVisibleItems value.</returns>
        private static object CoerceMaxVisibleItems(DependencyObject d, object value)
        {
            // At least 3, so that there is always one item on each side of the pivot.
            return Math.Max(3, (int)value);
        }

        /// <summary>
        /// Called when Orientation property changes.
        /// </summary>
        /// <param name="d">The DependencyObject on which property has changed value.</param>
        /// <param name="e">DependencyPropertyChangedEventArgs.</param>
        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWFlowPanel owner = (IFWFlowPanel)d;
            Orientation oldValue = (Orientation)e.OldValue;
            Orientation newValue = owner.Orientation;
            owner.OnOrientationChanged(oldValue, newValue);
        }

        /// <summary>
        /// Method which is called when Orientation property changes.
        /// </summary>
        /// <param name="oldOrientation">Old value of the Orientation property.</param>
        /// <param name="newOrientation">New value of the Orientation property.</param>
        protected virtual void OnOrientationChanged(Orientation oldOrientation, Orientation newOrientation)
        {
            if (m_refScrollOwner != null)
            {
                m_refScrollOwner.InvalidateScrollInfo();
            }
        }

        /// <summary>
        /// Called when CurtainAperture property changes.
        /// </summary>
        /// <param name="d">The DependencyObject on which property has changed value.</param>
        /// <param name="e">DependencyPropertyChangedEventArgs.</param>
        private static void OnCurtainApertureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWFlowPanel owner = (IFWFlowPanel)d;
            double oldValue = (double)e.OldValue;
            double newValue = owner.CurtainAperture;
            owner.OnCurtainApertureChanged(oldValue, newValue);
        }

        /// <summary>
        /// Method which is called when CurtainAperture property changes.
        /// </summary>
        /// <param name="oldCurtainAperture">Old value of the CurtainAperture property.</param>
        /// <param name="newCurtainAperture">New value of the CurtainAperture property.</param>
        protected virtual void OnCurtainApertureChanged(double oldCurtainAperture, double newCurtainAperture)
        {
        }

        /// <summary>
        /// CoerceValueCallback for CurtainAperture property.
        /// </summary>
        /// <param name="d">The DependencyObject for which the value will be coerced..</param>
        /// <param name="value">The value to coerce.</param>
        /// <returns>Coerced CurtainAperture value.</returns>
        private static object CoerceCurtainAperture(DependencyObject d, object value)
        {
            // Negative apertures are clamped to 0, which removes the linear centre zone.
            return Math.Max(0, (double)value);
        }

        /// <summary>
        /// Called when WingSpan property changes.
        /// </summary>
        /// <param name="d">The DependencyObject on which property has changed value.</param>
        /// <param name="e">DependencyPropertyChangedEventArgs.</param>
        private static void OnWingSpanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWFlowPanel owner = (IFWFlowPanel)d;
            double oldValue = (double)e.OldValue;
            double newValue = owner.WingSpan;
            owner.OnWingSpanChanged(oldValue, newValue);
        }

        /// <summary>
        /// Method which is called when WingSpan property changes.
        /// </summary>
        /// <param name="oldWingSpan">Old value of the WingSpan property.</param>
        /// <param name="newWingSpan">New value of the WingSpan property.</param>
        protected virtual void OnWingSpanChanged(double oldWingSpan, double newWingSpan)
        {
        }

        /// <summary>
        /// CoerceValueCallback for WingSpan property.
        /// </summary>
        /// <param name="d">The DependencyObject for which the value will be coerced..</param>
        /// <param name="value">The value to coerce.</param>
        /// <returns>Coerced WingSpan value.</returns>
        private static object CoerceWingSpan(DependencyObject d, object value)
        {
            // Kept within [0, 1], so the wing spacing never exceeds the free half-width left
            // beside the curtain.
            return Math.Min(1.0, Math.Max(0.0, (double)value));
        }

        /// <summary>
        /// Called when ExpansionFactor property changes.
        /// </summary>
        /// <param name="d">The DependencyObject on which property has changed value.</param>
        /// <param name="e">DependencyPropertyChangedEventArgs.</param>
        private static void OnExpansionFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWFlowPanel owner = (IFWFlowPanel)d;
            double oldValue = (double)e.OldValue;
            double newValue = owner.ExpansionFactor;
            owner.OnExpansionFactorChanged(oldValue, newValue);
        }

        /// <summary>
        /// Method which is called when ExpansionFactor property changes.
        /// </summary>
        /// <param name="oldExpansionFactor">Old value of the ExpansionFactor property.</param>
        /// <param name="newExpansionFactor">New value of the ExpansionFactor property.</param>
        protected virtual void OnExpansionFactorChanged(double oldExpansionFactor, double newExpansionFactor)
        {
        }

        /// <summary>
        /// CoerceValueCallback for ExpansionFactor property.
        /// </summary>
        /// <param name="d">The DependencyObject for which the value will be coerced..</param>
        /// <param name="value">The value to coerce.</param>
        /// <returns>Coerced ExpansionFactor value.</returns>
        private static object CoerceExpansionFactor(DependencyObject d, object value)
        {
            // Negative values are rejected because they would make the scale divisor reach 0 or
            // below.
            return Math.Max(0.0, (double)value);
        }

        /// <summary>
        /// Called when InitialScrollEffect property changes value.
        /// </summary>
        /// <param name="d">The DependencyObject on which property has changed value.</param>
        /// <param name="e">DependencyPropertyChangedEventArgs.</param>
        private static void OnInitialScrollEffectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWFlowPanel owner = (IFWFlowPanel)d;
            bool oldValue = (bool)e.OldValue;
            bool newValue = owner.InitialScrollEffect;
            owner.OnInitialScrollEffectChanged(oldValue, newValue);
        }

        /// <summary>
        /// Method which is called when InitialScrollEffect property changes value.
        /// </summary>
        /// <param name="oldInitialScrollEffect">Old value of the InitialScrollEffect property.</param>
        /// <param name="newInitialScrollEffect">New value of the InitialScrollEffect property.</param>
        protected virtual void OnInitialScrollEffectChanged(bool oldInitialScrollEffect, bool newInitialScrollEffect)
        {
        }

        /// <summary>
        /// Called when InitialFocusItem property changes value.
        /// </summary>
        /// <param name="d">The DependencyObject on which property has changed value.</param>
        /// <param name="e">DependencyPropertyChangedEventArgs.</param>
        private static void OnInitialFocusItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWFlowPanel owner = (IFWFlowPanel)d;
            int oldValue = (int)e.OldValue;
            int newValue = owner.InitialFocusItem;
            owner.OnInitialFocusItemChanged(oldValue, newValue);
        }

        /// <summary>
        /// Method which is called when InitialFocusItem property changes value.
        /// </summary>
        /// <param name="oldInitialFocusItem">Old value of the InitialFocusItem property.</param>
        /// <param name="newInitialFocusItem">New value of the InitialFocusItem property.</param>
        protected virtual void OnInitialFocusItemChanged(int oldInitialFocusItem, int newInitialFocusItem)
        {
        }

        /// <summary>
        /// CoerceValueCallback for InitialFocusItem property.
        /// </summary>
        /// <param name="d">The DependencyObject for which the value will be coerced..</param>
        /// <param name="value">The value to coerce.</param>
        /// <returns>Coerced InitialFocusItem value.</returns>
        private static object CoerceInitialFocusItem(DependencyObject d, object value)
        {
            IFWFlowPanel owner = (IFWFlowPanel)d;
            int val = (int)value;
            // Values of 0 or below become 1, the first item, because the property is 1-based.
            return val <= 0 ? 1 : val;
        }

        /// <summary>
        /// Called when InitialRecenterTime property changes value.
        /// </summary>
        /// <param name="d">The DependencyObject on which property has changed value.</param>
        /// <param name="e">DependencyPropertyChangedEventArgs.</param>
        private static void OnInitialRecenterTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWFlowPanel owner = (IFWFlowPanel)d;
            double oldValue = (double)e.OldValue;
            double newValue = owner.InitialRecenterTime;
            owner.OnInitialRecenterTimeChanged(oldValue, newValue);
        }

        /// <summary>
        /// Method which is called when InitialRecenterTime property changes value.
        /// </summary>
        /// <param name="oldInitialRecenterTime">Old value of the InitialRecenterTime property.</param>
        /// <param name="newInitialRecenterTime">New value of the InitialRecenterTime property.</param>
        protected virtual void OnInitialRecenterTimeChanged(double oldInitialRecenterTime, double newInitialRecenterTime)
        {
        }

        #endregion

        #region Instance Initialization

        /// <summary>
        /// Initializes a new instance of the IFWFlowPanel class.
        /// </summary>
        public IFWFlowPanel()
        {
            // Design mode skips the event hooks, so no selection or scroll wiring runs in the
            // designer.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Loaded += new RoutedEventHandler(OnLoaded);
                Unloaded += new RoutedEventHandler(OnUnloaded);
                IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnVisibilityChanged);
            }
            // 1.0 matches the property default and centres item 0 under the + 1 convention.
            m_virtualOffset = 1.0;
        }

        #endregion

        /// <summary>
        /// Arrange children in the space given by availableSize.
        /// </summary>
        /// <param name="finalSize">Size of the space in which children must be arranged.</param>
        /// <returns>The actually used size.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (VisualChildrenCount == 0)
            {
                return finalSize;
            }

            int nPivotIndex = GetPivotIndex();

            // zindex now directly depends on the pivot index, and is evaluated according to the distance of the listviewitem to the pivot index
            int nArrangeItemsRange = (MaxVisibleItems - 1) / 2;
            int nMinItemIndex = nPivotIndex - nArrangeItemsRange;
            int nMaxItemIndex = nPivotIndex + nArrangeItemsRange;

            double dTempHalfWidth = finalSize.Width / 2.0;
            double dTempHalfHeight = finalSize.Height / 2.0;

            // The offset convention is that item i sits in the centre when m_virtualOffset equals
            // i * SwipeSensitivityThreshold + 1, so this maps the offset to item units, negated.
            // With a threshold of 200 and an offset of 401 this gives -2, and the child whose
            // FlowPosition is 2 ends up with a delta of 0, at the centre.
            double dCurrentOffset = -(m_virtualOffset - 1.0) / SwipeSensitivityThreshold;

            // This is the pixel length of one square-root unit on the side wings. A WingSpan of 0,
            // or a CurtainAperture of half the width or more, leaves it at zero or below, so every
            // side item is placed exactly at the curtain edge or folds inwards.
            double dTempSpanning = ((finalSize.Width / 2 - CurtainAperture) * WingSpan);


            for (int i = 0; i < VisualChildrenCount; ++i)
            {
                UIElement child = Children[i];

                if (child != null)
                {
                    if (i >= nMinItemIndex && i <= nMaxItemIndex) //item is in the limit of the max number of visible items
                    {
                        double dTempDeltaAbscissa = dCurrentOffset + GetFlowPosition(child);

                        // Calculation of the abscissa according to the curtain aperture and wing span
                        double dTempAbscissaInDistorsionCurtain = Math.Abs(dTempDeltaAbscissa) < 1.0 ? dTempDeltaAbscissa * CurtainAperture : Math.Sign(dTempDeltaAbscissa) * (((Math.Sqrt(Math.Abs(dTempDeltaAbscissa * 4)) / 2) - 1.0) * dTempSpanning + CurtainAperture);

                        if (Orientation == Orientation.Horizontal)
                        {
                            dTempAbscissaInDistorsionCurtain += dTempHalfWidth;
                            child.Arrange(new Rect(dTempAbscissaInDistorsionCurtain - child.DesiredSize.Width / 2, dTempHalfHeight - child.DesiredSize.Height / 2, child.DesiredSize.Width, child.DesiredSize.Height));
                        }
                        else if (Orientation == Orientation.Vertical)
                        {
                            dTempAbscissaInDistorsionCurtain += dTempHalfHeight;
                            child.Arrange(new Rect(dTempHalfWidth - child.DesiredSize.Width / 2, dTempAbscissaInDistorsionCurtain - child.DesiredSize.Height / 2, child.DesiredSize.Width, child.DesiredSize.Height));
                        }

                        // Calcul of expansion ratio for central item
                        double dExpansionRatio = Math.Abs(dTempDeltaAbscissa) < 1.0 ? 1.0 / (dTempDeltaAbscissa * dTempDeltaAbscissa * ExpansionFactor + 1.0) : 1.0 / (Math.Abs(dTempDeltaAbscissa * ExpansionFactor) + 1.0);

                        // An existing ScaleTransform is reused so that no new transform is
                        // allocated on every arrange pass. Any other kind of RenderTransform set
                        // on a child is replaced here.
                        ScaleTransform refTransformToApply = child.RenderTransform as ScaleTransform;

                        if (refTransformToApply == null)
                        {
                            child.RenderTransformOrigin = new Point(0.5, 0.5);
                            child.RenderTransform = new ScaleTransform(dExpansionRatio, dExpansionRatio);
                        }
                        else
                        {
                            refTransformToApply.ScaleX = dExpansionRatio;
                            refTransformToApply.ScaleY = dExpansionRatio;
                        }

                        // The pivot gets MaxVisibleItems, the highest value. Left items count up
                        // towards the pivot, and right items count down from MaxVisibleItems - 1.
                        // With 9 visible and the pivot at 10, item 6 gets 0, item 9 gets 3, item
                        // 11 gets 8 and item 14 gets 5. Right-hand neighbours therefore always
                        // draw above left-hand ones at the same distance.
                        if (i == nPivotIndex)
                        {
                            SetZIndex(child, MaxVisibleItems);
                        }
                        else if (i < nPivotIndex)
                        {
                            SetZIndex(child, nArrangeItemsRange - nPivotIndex + i);
                        }
                        else
                        {
                            SetZIndex(child, MaxVisibleItems - i + nPivotIndex);
                        }
                    }
                    else //item is no longer visible
                    {
                        // Items outside the window get an empty rect instead of being skipped, so
                        // they do not keep their last arranged position on screen.
                        child.Arrange(new Rect());
                    }
                }
            }

            return finalSize;
        }

        /// <summary>
        /// Returns desired Size for the control given an availableSize.
        /// </summary>
        /// <param name="availableSize">The available size allowed for control.</param>
        /// <returns>The desired Size of the control.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size size = new Size();

            if (!double.IsInfinity(availableSize.Width))
            {
                size.Width = availableSize.Width;
            }
            else
            {
                ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
                // With unbounded width, the owner's actual width is used, so that items are
                // measured against a finite size.
                if (itemsControl != null && !double.IsInfinity(itemsControl.ActualWidth) && !double.IsNaN(itemsControl.ActualWidth))
                {
                    size.Width = itemsControl.ActualWidth;
                }
                else
                {
                    // This fallback uses the constant, not the current SwipeSensitivityThreshold
                    // value.
                    size.Width = IFWFlowPanel.c_dSWIPE_SENSITIVITY_THRESHOLD;
                }
            }

            if (!double.IsInfinity(availableSize.Height))
            {
                size.Height = availableSize.Height;
            }
            else
            {
                ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
                if (itemsControl != null && !double.IsInfinity(itemsControl.ActualHeight) && !double.IsNaN(itemsControl.ActualHeight))
                {
                    size.Height = itemsControl.ActualHeight;
                }
                else
                {
                    // A fixed 100 px height is the last resort when neither the available size nor
                    // the owner gives a finite height.
                    size.Height = 100;
                }
            }

            foreach (UIElement child in Children)
            {
                if (child != null)
                {
                    // Every child is measured at the panel's full size, including children outside
                    // the visible window.
                    child.Measure(size);
                }
            }

            return size;
        }

        /// <summary>
        /// Called when the Visual children collection of the panel changes.
        /// </summary>
        /// <param name="visualAdded">Added child.</param>
        /// <param name="visualRemoved">Removed child.</param>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            if (visualRemoved != null)
            {
                double dTempOffset = 0.0;

                foreach (UIElement item in Children)
                {
                    if (item != null)
                    {
                        // A FlowPosition below 0 means the item was never placed, since the
                        // default is -100. Such items, or any item while the panel is not loaded,
                        // snap to their slot instead of animating in from off-screen.
                        if (GetFlowPosition(item) < 0.0 || (this.IsLoaded == false))
                        {
                            item.BeginAnimation(FlowPositionProperty, null);
                            SetFlowPosition(item, dTempOffset);
                        }
                        else
                        {
                            DoubleAnimation refAnimation = new DoubleAnimation(dTempOffset, new Duration(TimeSpan.FromMilliseconds(AddItemTime)));
                            item.BeginAnimation(FlowPositionProperty, refAnimation);
                        }
                        // TargetFlowPosition always holds the final slot index, even while
                        // FlowPosition is still animating. Recentering computes its target from
                        // it.
                        SetTargetFlowPosition(item, dTempOffset);
                        dTempOffset++;
                    }
                }
                //remove the flow position attached property
                visualRemoved.ClearValue(FlowPositionProperty);

                // If the selected item survived, its index has changed, so the flow recenters on
                // its new index. Otherwise the selection is re-derived from the pivot once pending
                // work has run.
                if ((m_parentSelector != null) && (m_refSelectedItem != null) && (visualRemoved != m_refSelectedItem))
                {
                    AnimateToItem(Children.IndexOf(m_refSelectedItem));
                }
                else if (m_parentSelector != null)
                {
                    Dispatcher.BeginInvoke(
                    new Action(delegate()
                    {
                        if (m_parentSelector != null)
                        {
                            m_parentSelector.SelectedIndex = GetPivotIndex();
                        }
                    }),
                    System.Windows.Threading.DispatcherPriority.Background);
                }
            }


            if (visualAdded != null) //AJOUT d'un item
            {
                double dTempOffset = 0.0;
                int nAddedItemIndex = Children.IndexOf((UIElement)visualAdded);
                // Children.IndexOf returns -1 when there is no selected item, so in that case this
                // is true for every added item.
                bool isCurrentSelectedSuperiorToAddedItem = Children.IndexOf((UIElement)visualAdded) >= Children.IndexOf(m_refSelectedItem);

                foreach (UIElement item in Children)
                {
                    if (item != null)
                    {
                        // The added item, unplaced items and the selected item snap to their slot,
                        // so the selection stays in place while its neighbours animate around it.
                        if (item == visualAdded || GetFlowPosition(item) < 0.0 || (this.IsLoaded == false) || item == m_refSelectedItem)
                        {

                            item.BeginAnimation(FlowPositionProperty, null);
                            SetFlowPosition(item, dTempOffset);
                        }
                        else if (Children.IndexOf(item) < nAddedItemIndex && !isCurrentSelectedSuperiorToAddedItem) //Shift Forward
                        {
                            StopItemPositionAnimation(item);

                            // The item is moved one slot ahead first and then animated back to its
                            // new slot. This makes the items before the insertion point appear to
                            // slide.
                            SetFlowPosition(item, dTempOffset + 1);

                            DoubleAnimation refAnimation = new DoubleAnimation(dTempOffset, new Duration(TimeSpan.FromMilliseconds(AddItemTime)));
                            item.BeginAnimation(FlowPositionProperty, refAnimation);
                        }
                        else if (Children.IndexOf(item) > nAddedItemIndex && isCurrentSelectedSuperiorToAddedItem) //Shift Backward
                        {
                            StopItemPositionAnimation(item);

                            DoubleAnimation refAnimation = new DoubleAnimation(dTempOffset, new Duration(TimeSpan.FromMilliseconds(AddItemTime)));

                            item.BeginAnimation(FlowPositionProperty, refAnimation);
                        }
                        else
                        {
                            StopItemPositionAnimation(item);
                            SetFlowPosition(item, dTempOffset);
                        }

                        SetTargetFlowPosition(item, dTempOffset);
                        ++dTempOffset;
                    }
                }
                if (m_parentSelector != null)
                {
                    if (m_parentSelector.SelectedIndex >= 0)
                    {
                        StopOffsetAnimation();
                        // Jumping the offset onto the selected item's new target keeps it centred
                        // after the indices after the insertion point shift by one.
                        AnimatableOffset = (m_refSelectedItem != null ? GetTargetFlowPosition(m_refSelectedItem) : m_parentSelector.SelectedIndex) * SwipeSensitivityThreshold + 1.0;
                    }
                    else
                    {
                        //Sélection de l'item à l'index 0, c'est à dire le premier item sélectionnable
                        m_parentSelector.SelectedIndex = 0;
                    }
                }
            }

            // After an add, this runs at Background priority, after layout and pending animations
            // have been queued, so the selection is re-synced to whatever item the flow finally
            // centres. A removal is handled above: it recentres on the surviving selection or
            // re-syncs there, so the pivot is not read here while the recentring has not moved.
            if (visualRemoved == null)
            {
                Dispatcher.BeginInvoke(new Action(delegate()
                {
                    if (m_parentSelector != null)
                    {
                        m_parentSelector.SelectedIndex = GetPivotIndex();
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Called when the Loaded event occurs on this panel.
        /// </summary>
        /// <param name="sender">The sender(this panel).</param>
        /// <param name="e">Empty event args.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (IsItemsHost && !DesignerProperties.GetIsInDesignMode(this))
            {
                ItemsControl refItemsOwner = ItemsControl.GetItemsOwner(this);
                if (refItemsOwner != null)
                {
                    if (refItemsOwner is Selector)
                    {
                        m_parentSelector = refItemsOwner as Selector;
                        ScrollViewer.SetCanContentScroll(m_parentSelector, true);
                        m_parentSelector.SelectionChanged += new SelectionChangedEventHandler(OnSelectionChanged);

                        if (m_parentSelector.SelectedIndex >= 0)
                        {
                            // This is deferred to Background priority so the children are
                            // generated and arranged before the target position is read. Starting
                            // from 0 makes the flow slide in to the selected item.
                            Dispatcher.BeginInvoke(
                            new Action(delegate()
                            {
                                AnimatableOffset = 0;
                                AnimateToItem(m_parentSelector.SelectedIndex);
                            }),
                            System.Windows.Threading.DispatcherPriority.Background);
                        }
                        else
                        {
                            m_parentSelector.SelectedIndex = 0;
                        }
                    }
                }

                if (ScrollOwner != null)
                {
                    ScrollOwner.InvalidateScrollInfo();
                }

                //Needed when ItemsControl is hidden allows us to recalculate the physical state
                UpdateLayout();

                if (IsVisible && InitialScrollEffect == true)
                {
                    StartInitialScrollEffect();
                }
            }
        }

        /// <summary>
        /// Called when the Unloaded event occurs on this panel.
        /// </summary>
        /// <param name="sender">The sender (this panel).</param>
        /// <param name="e">Empty event args.</param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (IsItemsHost && !DesignerProperties.GetIsInDesignMode(this))
            {
                // Animations and the selector hook are released so that an unloaded panel neither
                // moves nor keeps responding to selection changes.
                StopOffsetAnimation();
                StopFlick();

                if (m_parentSelector != null)
                {
                    m_parentSelector.SelectionChanged -= OnSelectionChanged;
                    m_parentSelector = null;
                }
            }
        }

        /// <summary>
        /// Called when the IsVisible property changes.
        /// </summary>
        /// <param name="sender">The sender (this panel).</param>
        /// <param name="e">A DependencyPropertyChangedEventArgs that contains the event data.</param>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                if (m_parentSelector != null)
                {
                    if (m_parentSelector.SelectedIndex >= 0)
                    {
                        // This offset omits the + 1 used by the centring convention, so the flow
                        // sits 1 px short of the exact centre until the next recenter.
                        AnimatableOffset = m_parentSelector.SelectedIndex * SwipeSensitivityThreshold;
                    }
                    else
                    {
                        m_parentSelector.SelectedIndex = 0;
                    }
                }
                if (ScrollOwner != null)
                {
                    ScrollOwner.InvalidateScrollInfo();
                }
                else
                {
                    UpdateLayout();
                }

                // The opening effect is replayed every time the panel becomes visible again after
                // it has loaded.
                if (IsLoaded == true && InitialScrollEffect == true)
                {
                    StartInitialScrollEffect();
                }
            }
        }

        /// <summary>
        /// Called when the Selector.SelectedIndex property value has changed.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems being empty means a pure deselection, which leaves the flow where it is.
            if (!DesignerProperties.GetIsInDesignMode(this) && m_parentSelector != null && m_parentSelector.SelectedIndex >= 0 && e.AddedItems.Count != 0)
            {
                StopFlick();
                StopOffsetAnimation();
                // This indexes Children by SelectedIndex, which assumes each item has exactly one
                // child at the same index.
                m_refSelectedItem = Children[m_parentSelector.SelectedIndex];
                AnimateToItem(m_parentSelector.SelectedIndex);
            }
        }

        /// <summary>
        /// Called when the IsScrolling property value of the parent scroll viewer has changed.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void OnIsScrollingPropertyChanged(object sender, IFWValueChangedEventArgs e)
        {
            bool oldIsScrolling = (bool)e.OldValue;
            bool isScrolling = (bool)e.NewValue;

            if (!isScrolling)
            {
                if (m_parentSelector != null)
                {
                    try
                    {
                        // When the scroll stops, the flow snaps to the nearest item. If that item
                        // is already selected, setting SelectedIndex would not raise
                        // SelectionChanged, so the recenter is started here directly. Otherwise
                        // the OnSelectionChanged handler performs it.
                        int nIndex = GetPivotIndex();
                        if (nIndex == m_parentSelector.SelectedIndex && nIndex >= 0)
                        {
                            StopFlick();
                            StopOffsetAnimation();
                            AnimateToItem(m_parentSelector.SelectedIndex);
                        }
                        else
                        {
                            m_parentSelector.SelectedIndex = nIndex;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                StopOffsetAnimation();
                StopInitialScrollEffect();
                // The offset at the start of the drag. OnAnyOffsetPropertyChanged measures the
                // drag distance from here.
                m_dStarterVirtualOffset = m_virtualOffset;
            }
        }

        /// <summary>
        /// Called when one of the following properties of the parent ScrollViewer has changed value : HorizontalOffset and VerticalOffset.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void OnAnyOffsetPropertyChanged(object sender, IFWValueChangedEventArgs e)
        {
            double oldValue = (double)e.OldValue;
            double newValue = (double)e.NewValue;

            SurfaceScrollViewer refScrollOwner = m_refScrollOwner as SurfaceScrollViewer;
            if (refScrollOwner == null || m_parentSelector == null) return;

            if (refScrollOwner.IsScrolling && m_parentSelector.SelectedIndex != -1 && !m_bNeedClearSelectedIndex)
            {
                double dTempAbs = Math.Abs(newValue - m_dStarterVirtualOffset);

                // A drag of half a threshold or more (100 px at the default) raises the flag.
                if (dTempAbs >= 0.5 * SwipeSensitivityThreshold)
                {
                    m_bNeedClearSelectedIndex = true;
                }
            }
        }

        /// <summary>
        /// Stop property animation which affects FlowPosition targeted property of the given UIElement
        /// </summary>
        /// <param name="item">UIElement on which animation stopping will be performed</param>
        private void StopItemPositionAnimation(UIElement item)
        {
            // The animated value is captured first. Clearing the animation reverts FlowPosition to
            // its base value, and re-setting the captured value keeps the item from jumping.
            double dTempPosition = GetFlowPosition(item);
            item.BeginAnimation(FlowPositionProperty, null);
            SetFlowPosition(item, dTempPosition);
        }

        /// <summary>
        /// Animate next (recentring) move to item at given index
        /// </summary>
        /// <param name="index">Index of item component to go</param>
        private void AnimateToItem(int index)
        {
            if (!DesignerProperties.GetIsInDesignMode(this) && index >= 0)
            {
                StopOffsetAnimation();

                if (m_parentSelector != null)
                {
                    if (Double.IsNaN(m_virtualOffset))
                    {
                        m_virtualOffset = 1.0;
                    }

                    // The scroll viewer writes m_virtualOffset directly through
                    // SetHorizontalOffset and SetVerticalOffset, without touching the property.
                    // Pushing it into AnimatableOffset first makes the animation start from where
                    // the user left the flow.
                    AnimatableOffset = m_virtualOffset;

                    // This is the target in offset units for the requested item: FlowPosition *
                    // threshold + 1. For item 3 with a threshold of 200 it is 601.
                    double dTempFinalOffset = GetTargetFlowPosition(Children[index]) * SwipeSensitivityThreshold + 1.0;
                    double dTempAbs = Math.Abs(dTempFinalOffset - m_virtualOffset);
                    // Moves of 10 px or less, or moves made while the panel is hidden or not
                    // loaded, jump straight to the target. In that case AnimationStarted and
                    // AnimationEnded are never raised.
                    if ((this.IsVisible) && (this.IsLoaded) && (dTempAbs > 10.0))
                    {
                        double dTempRecenterTime = RecenterTime;
                        // A RecenterTime of 0.05 ms or less also falls through to the immediate
                        // jump below.
                        if (dTempRecenterTime > 0.05)
                        {
                            m_offsetAnimation = new DoubleAnimation(dTempFinalOffset, new Duration(TimeSpan.FromMilliseconds(dTempRecenterTime)));
                            m_offsetAnimation.EasingFunction = new QuarticEase() { EasingMode = EasingMode.EaseInOut };
                            m_offsetAnimation.Completed += new EventHandler(OnOffsetAnimationCompleted);
                            this.BeginAnimation(AnimatableOffsetProperty, m_offsetAnimation);
                            this.RaiseAnimationStartedEvent();
                            // Returning here skips the direct assignment below, which would
                            // otherwise override the animation just started.
                            return;
                        }
                    }
                    
                    // This is the immediate path. UpdateLayout arranges synchronously, so the new
                    // position is on screen before control returns.
                    AnimatableOffset = dTempFinalOffset;
                    this.UpdateLayout();

                    if (m_refScrollOwner != null)
                    {
                        m_refScrollOwner.InvalidateScrollInfo();
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when flow panel ends last recentering animation.
        /// </summary>
        /// <param name="sender">The IFWFlowPanel instance.</param>
        /// <param name="e">Event data.</param>
        protected void OnOffsetAnimationCompleted(object sender, EventArgs e)
        {
            this.RaiseAnimationEndedEvent();
        }

        /// <summary>
        /// Stop current AnimatableOffset property animation in progress
        /// </summary>
        private void StopOffsetAnimation()
        {
            if (m_offsetAnimation != null)
            {
                // The value is read before the animation is removed, because removing it makes
                // AnimatableOffset fall back to its base value. The change callback would then
                // overwrite m_virtualOffset. Re-setting the value afterwards freezes the flow
                // where the animation had got to.
                double dTempAnimatableOffset = m_virtualOffset;
                this.BeginAnimation(AnimatableOffsetProperty, null);
                AnimatableOffset = dTempAnimatableOffset;

                m_offsetAnimation.Completed -= OnOffsetAnimationCompleted;
                m_offsetAnimation = null;
            }
        }

        /// <summary>
        /// Stop initial scroll effect in progress
        /// </summary>
        private void StopInitialScrollEffect()
        {
            if (m_refAnimationForInitialScrollEffect != null)
            {
                m_refAnimationForInitialScrollEffect.Stop(this);
                m_refAnimationForInitialScrollEffect.Remove(this);
                m_refAnimationForInitialScrollEffect.Completed -= OnInitialScrollEffectAnimationCompleted;
                m_refAnimationForInitialScrollEffect = null;
            }
        }

        /// <summary>
        /// Stop flick gesture if exist
        /// </summary>
        private void StopFlick()
        {
            // Only a SurfaceScrollViewer has flick inertia to stop.
            if (m_refScrollOwner != null && m_refScrollOwner is SurfaceScrollViewer)
            {
                (m_refScrollOwner as SurfaceScrollViewer).StopFlick();
            }
        }

        /// <summary>
        /// Compute and return current item index corresponding to the virtual offset 
        /// </summary>
        /// <returns>Current item index</returns>
        private int GetPivotIndex()
        {
            // NaN is reset to 0 here, while AnimateToItem resets it to 1. Either value maps to
            // pivot 0.
            if (Double.IsNaN(m_virtualOffset))
            {
                m_virtualOffset = 0.0;
            }

            ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
            if (itemsControl == null || itemsControl.Items == null)
            {
                return -1;
            }

            int c = itemsControl.Items.Count;
            // The upper bound uses the owner's item count, not Children, so the result may differ
            // from the child index range while the two counts are out of step. With no items c is
            // 0, and any positive offset returns -1.
            if (m_virtualOffset >= c * SwipeSensitivityThreshold)
            {
                return c - 1;
            }
            if (m_virtualOffset <= 1.0)
            {
                return 0;
            }
            // This inverts the centring convention. With a threshold of 200, an offset of 301
            // gives Math.Round(1.5) = 2, and an offset of 501 gives Math.Round(2.5) = 2, because
            // Math.Round sends midpoints to the even integer.
            return Math.Min(c - 1, (int)Math.Round((m_virtualOffset - 1.0) / SwipeSensitivityThreshold));
        }

        /// <summary>
        /// Normalize the virtual offset to be in the interval [0, max offset]
        /// </summary>
        protected virtual void NormalizeOffset()
        {
            if (m_virtualOffset < 1.0)
            {
                if (m_refScrollOwner != null)
                {
                    m_refScrollOwner.InvalidateScrollInfo();
                }
            }
            else if (m_virtualOffset >= this.SwipeSensitivityThreshold * (this.VisualChildrenCount - 1))
            {
                // Only the upper end is clamped, to the last item's threshold multiple. Offsets
                // below 1 are left as they are, and the scroll info is only refreshed.
                m_virtualOffset = this.SwipeSensitivityThreshold * (this.VisualChildrenCount - 1);
                if (m_refScrollOwner != null)
                {
                    m_refScrollOwner.InvalidateScrollInfo();
                }
            }
        }

        /// <summary>
        /// Return the abscissa for child item at given index
        /// </summary>
        /// <param name="nChildIndex">Child index</param>
        /// <returns>Child item abscissa</returns>
        public double GetAbscissa(int nChildIndex)
        {
            // This is the offset for an index without the + 1 used by recentering.
            return nChildIndex * SwipeSensitivityThreshold;
        }

        /// <summary>
        /// Start the initial scroll effect animation
        /// </summary>
        public void StartInitialScrollEffect()
        {
            // The effect runs only inside a controllable scroll viewer and with at least one item.
            if (!(m_refScrollOwner is IIFWControllableScrollViewer)
                || m_parentSelector == null || m_parentSelector.Items == null || m_parentSelector.Items.Count < 1)
            {
                return;
            }

            StopInitialScrollEffect();

            m_refAnimationForInitialScrollEffect = new Storyboard();

            DoubleAnimationUsingKeyFrames refDoubleAnimation = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTargetProperty(refDoubleAnimation, new PropertyPath("AnimatableOffset"));
            Storyboard.SetTarget(refDoubleAnimation, this);

            // The effect starts about half a window before the first item, so the flow scrolls in
            // from empty space. With 9 visible items and a threshold of 200, this is -(10 / 2) *
            // 200 = -1000.
            double dStarterOffset = -((MaxVisibleItems + 1) / 2.0 * SwipeSensitivityThreshold);
            // InitialFocusItem is 1-based and coerced to at least 1, so this index is never
            // negative.
            int nEndingSelectedIndex = InitialFocusItem - 1;
            m_nTargetIndexOnceAnimationIsOver = nEndingSelectedIndex;
            // GetAbscissa omits the + 1 of the centring convention. With the default
            // InitialFocusItem of 1, the end value is 0.
            double dFinalOffset = GetAbscissa(nEndingSelectedIndex);

            SplineDoubleKeyFrame refStartKeyFrame = new SplineDoubleKeyFrame { KeyTime = KeyTime.FromTimeSpan(TimeSpan.Zero), Value = dStarterOffset };
            refDoubleAnimation.KeyFrames.Add(refStartKeyFrame);

            SplineDoubleKeyFrame refEndKeyFrame = new SplineDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(this.InitialRecenterTime)),
                KeySpline = new KeySpline(0.25, 0, 0.25, 1),
                Value = dFinalOffset
            };
            refDoubleAnimation.KeyFrames.Add(refEndKeyFrame);

            m_refAnimationForInitialScrollEffect.Children.Add(refDoubleAnimation);
            m_refAnimationForInitialScrollEffect.Completed += OnInitialScrollEffectAnimationCompleted;

            // Started as controllable, so that the Stop and Remove calls in
            // StopInitialScrollEffect and the ScrollOwner setter can act on it.
            m_refAnimationForInitialScrollEffect.Begin(this, true);
        }

        /// <summary>
        /// Occurs when storyboard ends.
        /// </summary>
        /// <param name="sender">The Storyboard instance.</param>
        /// <param name="e">Event data.</param>
        protected void OnInitialScrollEffectAnimationCompleted(object sender, EventArgs e)
        {
            double dTempAnimatableOffset = m_virtualOffset;
            StopInitialScrollEffect();
            AnimatableOffset = dTempAnimatableOffset;
            // The index set aside at the start is applied only if nothing got selected in the
            // meantime.
            if (m_parentSelector != null && m_parentSelector.SelectedIndex == -1)
            {
                m_parentSelector.SelectedIndex = m_nTargetIndexOnceAnimationIsOver;
            }
        }

        #region IScrollInfo

        /// <summary>
        /// True if horizontal offset scrolling is possible.
        /// </summary>
        /// <returns>True if horizontal offset scrolling is possible</returns>
        public bool CanHorizontallyScroll
        {
            get
            {
                return Orientation == Orientation.Horizontal;
            }
            set
            {
                //Nothing
            }
        }

        /// <summary>
        /// True if vertical offset scrolling is possible.
        /// </summary>
        /// <returns>True if vertical offset scrolling is possible</returns>
        public bool CanVerticallyScroll
        {
            get
            {
                return Orientation == Orientation.Vertical;
            }
            set
            {
                //Nothing
            }
        }

        /// <summary>
        /// Gets total extent height.
        /// </summary>
        /// <returns>Total extent height</returns>
        public double ExtentHeight
        {
            get
            {
                if (Orientation == Orientation.Vertical)
                {
                    // One threshold per child, plus 2 px of slack. With 10 children and a
                    // threshold of 200 this is 2002, and with the viewport of 200 the scrollable
                    // range is 0 to 1802.
                    return SwipeSensitivityThreshold * VisualChildrenCount + 2.0;
                }
                // In the cross direction, the extent equals the viewport, so nothing scrolls that
                // way.
                return SwipeSensitivityThreshold;
            }
        }

        /// <summary>
        /// Gets total extent width.
        /// </summary>
        /// <returns>Total extent width</returns>
        public double ExtentWidth
        {
            get
            {
                if (Orientation == Orientation.Horizontal)
                {
                    return SwipeSensitivityThreshold * VisualChildrenCount + 2.0;
                }
                return SwipeSensitivityThreshold;
            }
        }

        /// <summary>
        /// Gets visible extent height.
        /// </summary>
        /// <returns>Visible extent height</returns>
        public double ViewportHeight
        {
            get
            {
                // The viewport is a single threshold, not the panel size, so one viewport of
                // scrolling equals one item.
                return SwipeSensitivityThreshold;
            }
        }

        /// <summary>
        /// Gets visible extent width.
        /// </summary>
        /// <returns>Visible extent width</returns>
        public double ViewportWidth
        {
            get
            {
                return SwipeSensitivityThreshold;
            }
        }

        /// <summary>
        /// Gets horizontal offset of the content.
        /// </summary>
        /// <returns>Horizontal offset of the content</returns>
        public double HorizontalOffset
        {
            get
            {
                if (Orientation == Orientation.Horizontal)
                {
                    return m_virtualOffset;
                }
                return 0;
            }
        }

        /// <summary>
        /// Set horizontal offset of the content.
        /// </summary>
        /// <param name="offset">Horizontal offset</param>
        public void SetHorizontalOffset(double offset)
        {
            if (Orientation == Orientation.Horizontal)
            {
                // The offset is written to the field, not to AnimatableOffset, so a drag does not
                // fight an animation on the property. AnimateToItem later copies the field back.
                m_virtualOffset = offset;
                NormalizeOffset();
                InvalidateArrange();
            }
        }

        /// <summary>
        /// Gets vertical offset of the content.
        /// </summary>
        /// <returns>Vertical offset of the content</returns>
        public double VerticalOffset
        {
            get
            {
				if (Orientation == Orientation.Vertical)
				{
	                return m_virtualOffset;
				}
                return 0;
            }
        }

        /// <summary>
        /// Set vertical offset of the content.
        /// </summary>
        /// <param name="offset">Vertical offset</param>
        public void SetVerticalOffset(double offset)
        {
			if (Orientation == Orientation.Vertical)
			{
                m_virtualOffset = offset;
			    NormalizeOffset();
                InvalidateArrange();
			}
        }

        /// <summary>
        /// Gets reference to panel's parent scroll owner associated to an attached property.
        /// </summary>
        /// <returns>Reference to panel's parent scroll viewer</returns>
        public ScrollViewer ScrollOwner
        {
            get
            {
                return m_refScrollOwner;
            }
            set
            {
                // The old owner's notifiers are detached and disposed before the owner is
                // replaced, so events from a previous scroll viewer no longer reach this panel.
                if (m_refIsScrollingNotifier != null)
                {
                    m_refIsScrollingNotifier.ValueChanged -= OnIsScrollingPropertyChanged;
                    m_refIsScrollingNotifier.Dispose();
                    m_refIsScrollingNotifier = null;
                }

                if (m_refHorizontalOffsetNotifier != null)
                {
                    m_refHorizontalOffsetNotifier.ValueChanged -= OnAnyOffsetPropertyChanged;
                    m_refHorizontalOffsetNotifier.Dispose();
                    m_refHorizontalOffsetNotifier = null;
                }

                if (m_refVerticalOffsetNotifier != null)
                {
                    m_refVerticalOffsetNotifier.ValueChanged -= OnAnyOffsetPropertyChanged;
                    m_refVerticalOffsetNotifier.Dispose();
                    m_refVerticalOffsetNotifier = null;
                }

                if (m_refAnimationForInitialScrollEffect != null)
                {
                    m_refAnimationForInitialScrollEffect.Stop(this);
                    m_refAnimationForInitialScrollEffect.Remove(this);
                }

                m_refScrollOwner = value;

                if (m_refScrollOwner != null)
                {
                    if (m_refScrollOwner is SurfaceScrollViewer)
                    {
                        m_refIsScrollingNotifier = new IFWPropertyChangeNotifier(m_refScrollOwner, SurfaceScrollViewer.IsScrollingProperty);
                        m_refIsScrollingNotifier.ValueChanged += OnIsScrollingPropertyChanged;

                        m_refHorizontalOffsetNotifier = new IFWPropertyChangeNotifier(m_refScrollOwner, ScrollViewer.HorizontalOffsetProperty);
                        m_refHorizontalOffsetNotifier.ValueChanged += OnAnyOffsetPropertyChanged;

                        m_refVerticalOffsetNotifier = new IFWPropertyChangeNotifier(m_refScrollOwner, ScrollViewer.VerticalOffsetProperty);
                        m_refVerticalOffsetNotifier.ValueChanged += OnAnyOffsetPropertyChanged;

                        (m_refScrollOwner as SurfaceScrollViewer).Elasticity = new Vector(0.0, 0.0);
                    }

                    m_refScrollOwner.InvalidateScrollInfo();

                    if (m_parentSelector != null)
                    {
                        StopOffsetAnimation();

                        if (m_parentSelector.SelectedIndex >= 0)
                        {
                            // The selected index is used without the + 1 offset here as well.
                            m_virtualOffset = m_parentSelector.SelectedIndex * SwipeSensitivityThreshold;
                        }
                        else
                        {
                            m_parentSelector.SelectedIndex = 0;
                        }
                    }
                }
                else
                {
                    this.InvalidateArrange();
                }
            }
        }

        /// <summary>
        /// Not managed.
        /// </summary>
        public void LineDown()
        {
            //Nothing
        }

        /// <summary>
        /// Not managed.
        /// </summary>
        public void LineLeft()
        {
            //Nothing
        }

        /// <summary>
        /// Not managed.
        /// </summary>
        public void LineRight()
        {
            //Nothing
        }

        /// <summary>
        /// Not managed.
        /// </summary>
        public void LineUp()
        {
            //Nothing
        }

        /// <summary>
        /// Not managed.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return new Rect();
        }

        /// <summary>
        /// Not managed.
        /// </summary>
        public void MouseWheelDown()
        {
            //Nothing
        }

        /// <summary>
        /// Not managed.
        /// </summary>
        public void MouseWheelLeft()
        {
            //Nothing
        }

        /// <summary>
        /// Not managed.
        /// </summary>
        public void MouseWheelRight()
        {
            //Nothing
        }

        /// <summary>
        /// Not managed.
        /// </summary>
        public void MouseWheelUp()
        {
            //Nothing
        }

        /// <summary>
        /// Not managed.
        /// </summary>
        public void PageDown()
        {
            //Nothing
        }

        /// <summary>
        /// Not managed.
        /// </summary>
        public void PageLeft()
        {
            //Nothing
        }

        /// <summary>
        /// Not managed.
        /// </summary>
        public void PageRight()
        {
            //Nothing
        }

        /// <summary>
        /// Not managed.
        /// </summary>
        public void PageUp()
        {
            //Nothing
        }

        #endregion

        #region Private Attributes

        /// <summary>Reference to the panel's parent scroll owner </summary>
        protected ScrollViewer m_refScrollOwner;

        /// <summary>Virtual offset used to update the AnimatableOffset property</summary>
        protected double m_virtualOffset;

        /// <summary>Reference to the parent Selector listening for SelectedIndex property and in charge of Items generation process </summary>
        protected Selector m_parentSelector;

        /// <summary>Reference to the animation associated to the offset of the flow panel </summary>
        protected DoubleAnimation m_offsetAnimation;

        /// <summary>Property change notifier for IsScrolling property of the parent scroll viewer </summary>
        protected IFWPropertyChangeNotifier m_refIsScrollingNotifier;

        /// <summary>Reference to the currently selected item </summary>
        private UIElement m_refSelectedItem;//item sélectionné

        /// <summary>Property change notifier for HorizontalOffset property of the parent scroll viewer </summary>
        protected IFWPropertyChangeNotifier m_refHorizontalOffsetNotifier;

        /// <summary>Property change notifier for VerticalOffset property of the parent scroll viewer </summary>
        protected IFWPropertyChangeNotifier m_refVerticalOffsetNotifier;

        /// <summary>
        /// Set once a drag passes half a threshold. Nothing else in this class reads or clears it.
        /// </summary>
        protected bool m_bNeedClearSelectedIndex = false;

        /// <summary>Animation for initial scroll effect </summary>
        protected Storyboard m_refAnimationForInitialScrollEffect = null;

        /// <summary>Offset caught before scrolling </summary>
        protected double m_dStarterVirtualOffset;

        /// <summary>Selected index which will be targeted once the initial scroll effect is over </summary>
        protected int m_nTargetIndexOnceAnimationIsOver;

        #endregion
    }
}

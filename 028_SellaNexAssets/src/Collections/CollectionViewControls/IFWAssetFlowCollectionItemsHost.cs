/*
 * Lays out the item containers of a Selector as a scrolling carousel along a straight or Bézier
 * path given in 0..1 coordinates. The item nearest the scroll position is centred and the others
 * are spread, shrunk, optionally faded and stacked on either side. An ancestor IFWScrollViewer
 * supplies the position: each item takes SwipeSensitivityThreshold pixels of horizontal scroll,
 * and property notifiers feed m_virtualOffset, which ArrangeOverride turns into a fractional
 * position per child. UpdateVirtualisation tells the collection view model which window of items
 * to realize, so child i is collection item i + m_firstRealizedIndex. FocusedCollectionItemIndex,
 * the Selector's SelectedIndex and container focus flags are kept in step, and each focus change
 * snaps the scroll with an eased animation or a direct jump, while an optional storyboard on
 * AnimatableOffset slides the items in on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;
using Microsoft.Surface.Presentation.Controls;

using SellaNex.Extensions;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Containers.ContainerControls;
using SellaNex.Common;
using SellaNex.Notifiers;
using SellaNex.Helpers;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.Controls.Containers;


namespace SellaNex.Assets.Collections.CollectionViewControls
{
    public class IFWAssetFlowCollectionItemsHost : Panel
    {
        #region Constants
        /// <summary>
        /// Default RecenterTime in milliseconds for the eased scroll in AnimateToItem; a
        /// RecenterTime at or below 0.05 makes AnimateToItem jump instead of animating.
        /// </summary>
        public const double c_dRECENTER_TIME_IN_MILLISECONDS = 800d;
        public const double c_dADD_ITEM_TIME_IN_MILLISECONDS = 800d;
        /// <summary>
        /// Scroll pixels per item: item n is centred at horizontal offset n * 200 (n * 200 + 1
        /// after a jump), and the scroll extent grows by 200 pixels per extra item.
        /// </summary>
        public const double c_dSWIPE_SENSITIVITY_THRESHOLD = 200d;
        /// <summary>
        /// Default both for InitialScrollEffect and for AnimateWhenSelectedItemChanged.
        /// </summary>
        public const bool c_bINITIAL_SCROLL_EFFECT = true;
        /// <summary>
        /// Duration in milliseconds of the slide-in storyboard built by StartInitialScrollEffect.
        /// </summary>
        public const double c_dINITIAL_RECENTER_TIME_IN_MILLISECONDS = 2000d;
        /// <summary>
        /// Fallback for the view's SelectedIndex when there is no collection view; the code
        /// subtracts one from it, so 1 focuses collection item 0.
        /// </summary>
        public const int c_nINITIAL_FOCUS_ITEM = 1;
        public const bool c_bORIENT_ITEMS_TO_PATH_DIRECTION = false;
        public const HorizontalAlignment c_dITEM_HORIZONTAL_ALIGNMENT = HorizontalAlignment.Center;
        public const VerticalAlignment c_dITEM_VERTICAL_ALIGNMENT = VerticalAlignment.Center;
        /// <summary>
        /// Default SoftMoveSpeed; UpdatePanningDeceleration turns it into 100000 * (1 - 0.977) /
        /// 1000000 = 0.0023.
        /// </summary>
        public const double c_dSOFT_MOVE_SPEED = 0.977;
        /// <summary>
        /// The unscaled deceleration that UpdatePanningDeceleration produces when SoftMoveSpeed is
        /// 0; the result falls linearly to 0 as SoftMoveSpeed reaches 1.
        /// </summary>
        public const double c_dMAX_PANNING_DECELERATION_FOR_ZERO_INERTIA = 100000d;
        /// <summary>
        /// With 9, the pivot plus (9 - 1) / 2 = 4 items on each side are visible, and
        /// UpdateVirtualisation realizes 8 items on each side.
        /// </summary>
        public const int c_nMAX_VISIBLE_ITEMS = 9;
        /// <summary>
        /// Pixel distance from the pivot to an item at abscissa ±1; between those two points the
        /// offset grows linearly with the abscissa.
        /// </summary>
        public const double c_dCURTAIN_APERTURE = 170d;
        /// <summary>
        /// Fraction of the half-viewport left beyond the aperture that the square-root wing spacing
        /// uses: a 1000-pixel viewport gives (500 - 170) * 0.4 = 132 pixels per wing step.
        /// </summary>
        public const double c_dWING_SPAN = 0.4;
        /// <summary>
        /// Scale falloff per unit of abscissa: an item at abscissa 2 is drawn at 1 / (2 * 0.8 + 1),
        /// about 0.385.
        /// </summary>
        public const double c_dEXPANSION_FACTOR = 0.8;
        #endregion

        #region Fields
        /// <summary>
        /// Scroll viewer found in OnLoaded; while it is null, jumps, eased animations, flick stops
        /// and the initial effect do nothing.
        /// </summary>
        protected IFWScrollViewer m_refScrollOwner;
        /// <summary>
        /// Nearest Border ancestor; its ActualWidth and ActualHeight are the viewport used by
        /// arrange and extent, and while it is null ArrangeOverride positions nothing and
        /// UpdateExtent does nothing.
        /// </summary>
        protected Border m_elasticBorder;
        /// <summary>
        /// Scroll position in pixels that drives layout; written from the scroll owner through
        /// CalculateVirtualOffset, or from AnimatableOffset while the initial effect runs.
        /// </summary>
        protected double m_virtualOffset;
        /// <summary>
        /// The ItemsControl that owns this panel; its SelectedIndex counts realized containers, so
        /// index 0 is collection item m_firstRealizedIndex.
        /// </summary>
        protected Selector m_parentSelector;
        /// <summary>
        /// Eased animation currently applied to the scroll owner; it is assigned just before
        /// IsOffsetAnimationRunning becomes true and cleared just before it becomes false.
        /// </summary>
        protected DoubleAnimation m_offsetAnimation;
        /// <summary>
        /// Watches the scroll owner's IsScrolling so the carousel can snap to an item when a pan
        /// ends.
        /// </summary>
        protected IFWPropertyChangeNotifier m_refIsScrollingNotifier;
        /// <summary>
        /// Storyboard of the initial effect; it stays non-null from StartInitialScrollEffect until
        /// StopInitialScrollEffect clears it.
        /// </summary>
        protected Storyboard m_refAnimationForInitialScrollEffect;
        /// <summary>
        /// Offset recorded at the moment a pan begins.
        /// </summary>
        protected double m_dStarterVirtualOffset;
        /// <summary>
        /// This and the two notifiers below all route to OnAnyOffsetPropertyChanged, so a change in
        /// horizontal offset, vertical offset or viewport width recomputes m_virtualOffset.
        /// </summary>
        protected IFWPropertyChangeNotifier m_refHorizontalOffsetNotifier;
        protected IFWPropertyChangeNotifier m_refVerticalOffsetNotifier;
        protected IFWPropertyChangeNotifier m_refViewportWidthNotifier;
        /// <summary>
        /// Collection index the initial effect focuses when it completes; a change to
        /// FocusedCollectionItemIndex during the effect overwrites it.
        /// </summary>
        protected int m_nTargetIndexOnceAnimationIsOver;
        /// <summary>
        /// Pixel-space copy of the path, rebuilt by UpdatePath and read only for tangent angles in
        /// ComputeAngle.
        /// </summary>
        protected PathGeometry m_refInternalPathGeometry;
        /// <summary>
        /// Collection index of Children[0]; with the next field it bounds the realized window,
        /// pivot ± (MaxVisibleItems - 1), clamped to the item range.
        /// </summary>
        protected long m_firstRealizedIndex;
        protected long m_lastRealizedIndex;
        /// <summary>
        /// With the next field, bounds the visible window, pivot ± (MaxVisibleItems - 1) / 2;
        /// realized children outside it are drawn with opacity 0.
        /// </summary>
        protected long m_firstVisibleIndex;
        protected long m_lastVisibleIndex;
        /// <summary>
        /// Size MeasureOverride reports: width (count - 1) * SwipeSensitivityThreshold + border
        /// width, height the border height.
        /// </summary>
        protected Size m_extent;
        /// <summary>
        /// True only while OnLoaded or OnVisibilityChanged sets up the initial focus, so that
        /// OnFocusedCollectionItemIndexChanged jumps rather than animates when InitialScrollEffect
        /// is off.
        /// </summary>
        protected bool m_bInitializingFocusedIndex;
        #endregion

        #region IsOffsetAnimationRunning Readonly Property
        /// <summary>
        /// Read-only from outside; only AnimateToItem and StopOffsetAnimation set it, and its
        /// change callback turns each transition into an AnimationStarted or AnimationEnded event.
        /// </summary>
        private static readonly DependencyPropertyKey IsOffsetAnimationRunningPropertyKey =
            DependencyProperty.RegisterReadOnly(
                        "IsOffsetAnimationRunning",
                        typeof(bool),
                        typeof(IFWAssetFlowCollectionItemsHost),
                        new FrameworkPropertyMetadata(
                            false,
                            new PropertyChangedCallback(OnIsOffsetAnimationRunningChanged)));

        public static readonly DependencyProperty IsOffsetAnimationRunningProperty =
            IsOffsetAnimationRunningPropertyKey.DependencyProperty;

        public bool IsOffsetAnimationRunning
        {
            get { return (bool)GetValue(IsOffsetAnimationRunningProperty); }
        }

        protected void SetIsOffsetAnimationRunning(bool value)
        {
            SetValue(IsOffsetAnimationRunningPropertyKey, value);
        }

        private static void OnIsOffsetAnimationRunningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            bool oldIsOffsetAnimationRunning = (bool)e.OldValue;
            bool newIsOffsetAnimationRunning = gcontrol.IsOffsetAnimationRunning;
            gcontrol.OnIsOffsetAnimationRunningChanged(oldIsOffsetAnimationRunning, newIsOffsetAnimationRunning);
        }

        /// <summary>
        /// Runs only when the value actually changes, so setting false twice raises one
        /// AnimationEnded; GoToItemWithoutAnimation raises AnimationEnded by itself instead.
        /// </summary>
        protected virtual void OnIsOffsetAnimationRunningChanged(
            bool oldIsOffsetAnimationRunning, bool newIsOffsetAnimationRunning)
        {
            if (newIsOffsetAnimationRunning)
            {
                this.RaiseAnimationStartedEvent();
            }
            else
            {
                this.RaiseAnimationEndedEvent();
            }
        }
        #endregion

        #region IsInitialScrollEffectRunning Readonly Property
        /// <summary>
        /// True from StartInitialScrollEffect until StopInitialScrollEffect; while true,
        /// ArrangeOverride uses 0 as the viewport's left edge and focus changes retarget the
        /// effect.
        /// </summary>
        private static readonly DependencyPropertyKey IsInitialScrollEffectRunningPropertyKey =
            DependencyProperty.RegisterReadOnly(
                        "IsInitialScrollEffectRunning",
                        typeof(bool),
                        typeof(IFWAssetFlowCollectionItemsHost),
                        new FrameworkPropertyMetadata(
                            false,
                            new PropertyChangedCallback(OnIsInitialScrollEffectRunningChanged)));

        public static readonly DependencyProperty IsInitialScrollEffectRunningProperty =
            IsInitialScrollEffectRunningPropertyKey.DependencyProperty;

        public bool IsInitialScrollEffectRunning
        {
            get { return (bool)GetValue(IsInitialScrollEffectRunningProperty); }
        }

        protected void SetIsInitialScrollEffectRunning(bool value)
        {
            SetValue(IsInitialScrollEffectRunningPropertyKey, value);
        }

        private static void OnIsInitialScrollEffectRunningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            bool oldIsInitialScrollEffectRunning = (bool)e.OldValue;
            bool newIsInitialScrollEffectRunning = gcontrol.IsInitialScrollEffectRunning;
            gcontrol.OnIsInitialScrollEffectRunningChanged(oldIsInitialScrollEffectRunning, newIsInitialScrollEffectRunning);
        }

        protected virtual void OnIsInitialScrollEffectRunningChanged(
            bool oldIsInitialScrollEffectRunning, bool newIsInitialScrollEffectRunning)
        {

        }
        #endregion

        #region Path Readonly Property
        /// <summary>
        /// Holds the path in 0..1 coordinates; UpdatePath replaces the whole geometry, and
        /// ComputeItemArrangedPosition samples it to place each item.
        /// </summary>
        private static readonly DependencyPropertyKey PathPropertyKey = DependencyProperty.RegisterReadOnly(
                    "Path",
                    typeof(PathGeometry),
                    typeof(IFWAssetFlowCollectionItemsHost),
                    new FrameworkPropertyMetadata(
                        default(PathGeometry),
                        new PropertyChangedCallback(OnPathChanged)));

        public static readonly DependencyProperty PathProperty = PathPropertyKey.DependencyProperty;

        public PathGeometry Path
        {
            get { return (PathGeometry)GetValue(PathProperty); }
        }

        protected void SetPath(PathGeometry value)
        {
            SetValue(PathPropertyKey, value);
        }

        private static void OnPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            PathGeometry oldPath = (PathGeometry)e.OldValue;
            PathGeometry newPath = gcontrol.Path;
            gcontrol.OnPathChanged(oldPath, newPath);
        }

        protected virtual void OnPathChanged(
            PathGeometry oldPath, PathGeometry newPath)
        {

        }
        #endregion

        #region AnimatableOffset Property
        /// <summary>
        /// Target of the initial-effect storyboard; setting it moves the layout directly without
        /// scrolling the scroll owner.
        /// </summary>
        public static readonly DependencyProperty AnimatableOffsetProperty =
            DependencyProperty.Register("AnimatableOffset", typeof(double),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata((double)0,
            new PropertyChangedCallback(OnAnimatableOffsetChanged)));

        public double AnimatableOffset
        {
            get { return (double)GetValue(AnimatableOffsetProperty); }
            set { SetValue(AnimatableOffsetProperty, value); }
        }

        private static void OnAnimatableOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            double oldAnimatableOffset = (double)e.OldValue;
            double newAnimatableOffset = gcontrol.AnimatableOffset;
            gcontrol.OnAnimatableOffsetChanged(oldAnimatableOffset, newAnimatableOffset);
        }

        /// <summary>
        /// Copies the value into the layout offset and recomputes the realized window before the
        /// arrange pass, so children map to the right collection items.
        /// </summary>
        protected virtual void OnAnimatableOffsetChanged(
            double oldAnimatableOffset, double newAnimatableOffset)
        {
            m_virtualOffset = newAnimatableOffset;
            UpdateVirtualisation();
            this.InvalidateArrange();
        }
        #endregion

        #region RecenterTime Property
        public static readonly DependencyProperty RecenterTimeProperty =
            DependencyProperty.Register("RecenterTime", typeof(double),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(c_dRECENTER_TIME_IN_MILLISECONDS));

        public double RecenterTime
        {
            get { return (double)GetValue(RecenterTimeProperty); }
            set { SetValue(RecenterTimeProperty, value); }
        }
        #endregion

        #region AddItemTime Property
        public static readonly DependencyProperty AddItemTimeProperty =
            DependencyProperty.Register("AddItemTime", typeof(double),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(c_dADD_ITEM_TIME_IN_MILLISECONDS));

        public double AddItemTime
        {
            get { return (double)GetValue(AddItemTimeProperty); }
            set { SetValue(AddItemTimeProperty, value); }
        }
        #endregion

        #region SwipeSensitivityThreshold Property
        /// <summary>
        /// Scroll pixels per item, used for the pivot, the extent, each child's abscissa and every
        /// scroll target.
        /// </summary>
        public static readonly DependencyProperty SwipeSensitivityThresholdProperty =
            DependencyProperty.Register("SwipeSensitivityThreshold", typeof(double),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(c_dSWIPE_SENSITIVITY_THRESHOLD, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double SwipeSensitivityThreshold
        {
            get { return (double)GetValue(SwipeSensitivityThresholdProperty); }
            set { SetValue(SwipeSensitivityThresholdProperty, value); }
        }
        #endregion

        #region InitialScrollEffect Property
        /// <summary>
        /// Chooses whether loading or becoming visible starts the slide-in storyboard or just goes
        /// to the focused item.
        /// </summary>
        public static readonly DependencyProperty InitialScrollEffectProperty =
            DependencyProperty.Register("InitialScrollEffect", typeof(bool),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(c_bINITIAL_SCROLL_EFFECT,
            new PropertyChangedCallback(OnInitialScrollEffectChanged)));

        public bool InitialScrollEffect
        {
            get { return (bool)GetValue(InitialScrollEffectProperty); }
            set { SetValue(InitialScrollEffectProperty, value); }
        }

        private static void OnInitialScrollEffectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            bool oldInitialScrollEffect = (bool)e.OldValue;
            bool newInitialScrollEffect = gcontrol.InitialScrollEffect;
            gcontrol.OnInitialScrollEffectChanged(oldInitialScrollEffect, newInitialScrollEffect);
        }

        protected virtual void OnInitialScrollEffectChanged(
            bool oldInitialScrollEffect, bool newInitialScrollEffect)
        {

        }
        #endregion

        #region InitialRecenterTime Property
        public static readonly DependencyProperty InitialRecenterTimeProperty =
            DependencyProperty.Register("InitialRecenterTime", typeof(double),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(c_dINITIAL_RECENTER_TIME_IN_MILLISECONDS,
            new PropertyChangedCallback(OnInitialRecenterTimeChanged)));

        public double InitialRecenterTime
        {
            get { return (double)GetValue(InitialRecenterTimeProperty); }
            set { SetValue(InitialRecenterTimeProperty, value); }
        }

        private static void OnInitialRecenterTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            double oldInitialRecenterTime = (double)e.OldValue;
            double newInitialRecenterTime = gcontrol.InitialRecenterTime;
            gcontrol.OnInitialRecenterTimeChanged(oldInitialRecenterTime, newInitialRecenterTime);
        }

        protected virtual void OnInitialRecenterTimeChanged(
            double oldInitialRecenterTime, double newInitialRecenterTime)
        {

        }
        #endregion

        #region UpdateSelectedIndexWhenAddingItem Property
        public static readonly DependencyProperty UpdateSelectedIndexWhenAddingItemProperty =
            DependencyProperty.Register("UpdateSelectedIndexWhenAddingItem", typeof(bool),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(true));

        public bool UpdateSelectedIndexWhenAddingItem
        {
            get { return (bool)GetValue(UpdateSelectedIndexWhenAddingItemProperty); }
            set { SetValue(UpdateSelectedIndexWhenAddingItemProperty, value); }
        }
        #endregion

        #region OrientItemsToPathDirection Property
        /// <summary>
        /// Read only by ComputeAngle; while false every item gets an ItemAngle of 0.
        /// </summary>
        public static readonly DependencyProperty OrientItemsToPathDirectionProperty =
            DependencyProperty.Register("OrientItemsToPathDirection", typeof(bool),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(c_bORIENT_ITEMS_TO_PATH_DIRECTION,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange,
            new PropertyChangedCallback(OnOrientItemsToPathDirectionChanged)));

        public bool OrientItemsToPathDirection
        {
            get { return (bool)GetValue(OrientItemsToPathDirectionProperty); }
            set { SetValue(OrientItemsToPathDirectionProperty, value); }
        }

        private static void OnOrientItemsToPathDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            bool oldOrientItemsToPathDirection = (bool)e.OldValue;
            bool newOrientItemsToPathDirection = gcontrol.OrientItemsToPathDirection;
            gcontrol.OnOrientItemsToPathDirectionChanged(oldOrientItemsToPathDirection, newOrientItemsToPathDirection);
        }

        protected virtual void OnOrientItemsToPathDirectionChanged(
            bool oldOrientItemsToPathDirection, bool newOrientItemsToPathDirection)
        {

        }
        #endregion

        #region ItemHorizontalAlignment Property
        /// <summary>
        /// Where an item sits relative to its path point; it also chooses the render-transform
        /// origin, so scaling and rotation pivot on the same point.
        /// </summary>
        public static readonly DependencyProperty ItemHorizontalAlignmentProperty =
            DependencyProperty.Register("ItemHorizontalAlignment", typeof(HorizontalAlignment),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(c_dITEM_HORIZONTAL_ALIGNMENT,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange,
            new PropertyChangedCallback(OnItemHorizontalAlignmentChanged)));

        public HorizontalAlignment ItemHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(ItemHorizontalAlignmentProperty); }
            set { SetValue(ItemHorizontalAlignmentProperty, value); }
        }

        private static void OnItemHorizontalAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            HorizontalAlignment oldItemHorizontalAlignment = (HorizontalAlignment)e.OldValue;
            HorizontalAlignment newItemHorizontalAlignment = gcontrol.ItemHorizontalAlignment;
            gcontrol.OnItemHorizontalAlignmentChanged(oldItemHorizontalAlignment, newItemHorizontalAlignment);
        }

        protected virtual void OnItemHorizontalAlignmentChanged(
            HorizontalAlignment oldItemHorizontalAlignment, HorizontalAlignment newItemHorizontalAlignment)
        {

        }
        #endregion

        #region ItemVerticalAlignment Property
        public static readonly DependencyProperty ItemVerticalAlignmentProperty =
            DependencyProperty.Register("ItemVerticalAlignment", typeof(VerticalAlignment),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(c_dITEM_VERTICAL_ALIGNMENT,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange,
            new PropertyChangedCallback(OnItemVerticalAlignmentChanged)));

        public VerticalAlignment ItemVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(ItemVerticalAlignmentProperty); }
            set { SetValue(ItemVerticalAlignmentProperty, value); }
        }

        private static void OnItemVerticalAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            VerticalAlignment oldItemVerticalAlignment = (VerticalAlignment)e.OldValue;
            VerticalAlignment newItemVerticalAlignment = gcontrol.ItemVerticalAlignment;
            gcontrol.OnItemVerticalAlignmentChanged(oldItemVerticalAlignment, newItemVerticalAlignment);
        }

        protected virtual void OnItemVerticalAlignmentChanged(
            VerticalAlignment oldItemVerticalAlignment, VerticalAlignment newItemVerticalAlignment)
        {

        }
        #endregion

        #region AnimateWhenSelectedItemChanged Property
        /// <summary>
        /// Chooses between the eased scroll and a direct jump, both when the focused index changes
        /// and when a pan ends on the focused item.
        /// </summary>
        public static readonly DependencyProperty AnimateWhenSelectedItemChangedProperty =
            DependencyProperty.Register("AnimateWhenSelectedItemChanged", typeof(bool),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(c_bINITIAL_SCROLL_EFFECT,
            new PropertyChangedCallback(OnAnimateWhenSelectedItemChangedChanged)));

        public bool AnimateWhenSelectedItemChanged
        {
            get { return (bool)GetValue(AnimateWhenSelectedItemChangedProperty); }
            set { SetValue(AnimateWhenSelectedItemChangedProperty, value); }
        }

        private static void OnAnimateWhenSelectedItemChangedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            bool oldAnimateWhenSelectedItemChanged = (bool)e.OldValue;
            bool newAnimateWhenSelectedItemChanged = gcontrol.AnimateWhenSelectedItemChanged;
            gcontrol.OnAnimateWhenSelectedItemChangedChanged(oldAnimateWhenSelectedItemChanged, newAnimateWhenSelectedItemChanged);
        }

        protected virtual void OnAnimateWhenSelectedItemChangedChanged(
            bool oldAnimateWhenSelectedItemChanged, bool newAnimateWhenSelectedItemChanged)
        {

        }
        #endregion

        #region SoftMoveSpeed Property
        /// <summary>
        /// Drives the panning deceleration of the scroll owner; the coercion keeps it within 0..1.
        /// </summary>
        public static readonly DependencyProperty SoftMoveSpeedProperty =
            DependencyProperty.Register("SoftMoveSpeed", typeof(double),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(c_dSOFT_MOVE_SPEED,
            new PropertyChangedCallback(OnSoftMoveSpeedChanged),
            new CoerceValueCallback(CoerceSoftMoveSpeed)));

        public double SoftMoveSpeed
        {
            get { return (double)GetValue(SoftMoveSpeedProperty); }
            set { SetValue(SoftMoveSpeedProperty, value); }
        }

        private static void OnSoftMoveSpeedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            double oldSoftMoveSpeed = (double)e.OldValue;
            double newSoftMoveSpeed = gcontrol.SoftMoveSpeed;
            gcontrol.OnSoftMoveSpeedChanged(oldSoftMoveSpeed, newSoftMoveSpeed);
        }

        /// <summary>
        /// Pushes the new speed to the scroll owner, which does nothing until OnLoaded has found
        /// one.
        /// </summary>
        protected virtual void OnSoftMoveSpeedChanged(
            double oldSoftMoveSpeed, double newSoftMoveSpeed)
        {
            UpdatePanningDeceleration();
        }

        /// <summary>
        /// Values outside 0..1 fall back to the current value, so setting 1.5 leaves the property
        /// unchanged; NaN fails both comparisons and is rejected the same way.
        /// </summary>
        private static object CoerceSoftMoveSpeed(
            DependencyObject d, object value)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            double proposedSoftMoveSpeedValue = (double)value;
            if (proposedSoftMoveSpeedValue >= 0.0 && proposedSoftMoveSpeedValue <= 1.0)
            {
                return proposedSoftMoveSpeedValue;
            }
            else
            {
                return gcontrol.SoftMoveSpeed;
            }
        }
        #endregion

        #region NumberOfItemsInFocus Property
        /// <summary>
        /// Items whose container index is within NumberOfItemsInFocus / 2 (integer division) of the
        /// focused one are flagged as focused: 1 marks only the focused item, while 2 and 3 both
        /// mark it plus one neighbour on each side.
        /// </summary>
        public static readonly DependencyProperty NumberOfItemsInFocusProperty =
            DependencyProperty.Register("NumberOfItemsInFocus", typeof(int),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(1,
            new PropertyChangedCallback(OnNumberOfItemsInFocusChanged)));

        public int NumberOfItemsInFocus
        {
            get { return (int)GetValue(NumberOfItemsInFocusProperty); }
            set { SetValue(NumberOfItemsInFocusProperty, value); }
        }

        private static void OnNumberOfItemsInFocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            int oldNumberOfItemsInFocus = (int)e.OldValue;
            int newNumberOfItemsInFocus = gcontrol.NumberOfItemsInFocus;
            gcontrol.OnNumberOfItemsInFocusChanged(oldNumberOfItemsInFocus, newNumberOfItemsInFocus);
        }

        protected virtual void OnNumberOfItemsInFocusChanged(
            int oldNumberOfItemsInFocus, int newNumberOfItemsInFocus)
        {
            UpdateFocusedItems();
        }
        #endregion

        #region TransparencyFactor Property
        /// <summary>
        /// Opacity falloff with the same shape as the scale falloff; the default 0 keeps visible
        /// items fully opaque, while 1 gives an item at abscissa 2 an opacity of 1/3.
        /// </summary>
        public static readonly DependencyProperty TransparencyFactorProperty =
            DependencyProperty.Register("TransparencyFactor", typeof(double),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsArrange,
            new PropertyChangedCallback(OnTransparencyFactorChanged)));

        public double TransparencyFactor
        {
            get { return (double)GetValue(TransparencyFactorProperty); }
            set { SetValue(TransparencyFactorProperty, value); }
        }

        private static void OnTransparencyFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            double oldTransparencyFactor = (double)e.OldValue;
            double newTransparencyFactor = gcontrol.TransparencyFactor;
            gcontrol.OnTransparencyFactorChanged(oldTransparencyFactor, newTransparencyFactor);
        }

        protected virtual void OnTransparencyFactorChanged(
            double oldTransparencyFactor, double newTransparencyFactor)
        {

        }
        #endregion

        #region MaxVisibleItems Property
        public static readonly DependencyProperty MaxVisibleItemsProperty =
            DependencyProperty.Register("MaxVisibleItems", typeof(int),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(c_nMAX_VISIBLE_ITEMS,
            FrameworkPropertyMetadataOptions.AffectsMeasure,
            new PropertyChangedCallback(OnMaxVisibleItemsChanged),
            new CoerceValueCallback(CoerceMaxVisibleItems)));

        public int MaxVisibleItems
        {
            get { return (int)GetValue(MaxVisibleItemsProperty); }
            set { SetValue(MaxVisibleItemsProperty, value); }
        }

        private static void OnMaxVisibleItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            int oldMaxVisibleItems = (int)e.OldValue;
            int newMaxVisibleItems = gcontrol.MaxVisibleItems;
            gcontrol.OnMaxVisibleItemsChanged(oldMaxVisibleItems, newMaxVisibleItems);
        }

        protected virtual void OnMaxVisibleItemsChanged(
            int oldMaxVisibleItems, int newMaxVisibleItems)
        {

        }

        /// <summary>
        /// Keeps at least 3, so the visible window always has one item on each side of the pivot.
        /// </summary>
        private static object CoerceMaxVisibleItems(
            DependencyObject d, object value)
        {
            return Math.Max(3, (int)value);
        }
        #endregion

        #region CurtainAperture Property
        public static readonly DependencyProperty CurtainApertureProperty =
            DependencyProperty.Register("CurtainAperture", typeof(double),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(c_dCURTAIN_APERTURE,
            FrameworkPropertyMetadataOptions.AffectsMeasure,
            new PropertyChangedCallback(OnCurtainApertureChanged),
            new CoerceValueCallback(CoerceCurtainAperture)));

        public double CurtainAperture
        {
            get { return (double)GetValue(CurtainApertureProperty); }
            set { SetValue(CurtainApertureProperty, value); }
        }

        private static void OnCurtainApertureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            double oldCurtainAperture = (double)e.OldValue;
            double newCurtainAperture = gcontrol.CurtainAperture;
            gcontrol.OnCurtainApertureChanged(oldCurtainAperture, newCurtainAperture);
        }

        protected virtual void OnCurtainApertureChanged(
            double oldCurtainAperture, double newCurtainAperture)
        {

        }

        /// <summary>
        /// Negative apertures become 0, which collapses items within ±1 of the pivot onto the pivot
        /// point.
        /// </summary>
        private static object CoerceCurtainAperture(
            DependencyObject d, object value)
        {
            return Math.Max(0, (double)value);
        }
        #endregion

        #region WingSpan Property
        public static readonly DependencyProperty WingSpanProperty =
            DependencyProperty.Register("WingSpan", typeof(double),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(c_dWING_SPAN,
            FrameworkPropertyMetadataOptions.AffectsMeasure,
            new PropertyChangedCallback(OnWingSpanChanged),
            new CoerceValueCallback(CoerceWingSpan)));

        public double WingSpan
        {
            get { return (double)GetValue(WingSpanProperty); }
            set { SetValue(WingSpanProperty, value); }
        }

        private static void OnWingSpanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            double oldWingSpan = (double)e.OldValue;
            double newWingSpan = gcontrol.WingSpan;
            gcontrol.OnWingSpanChanged(oldWingSpan, newWingSpan);
        }

        protected virtual void OnWingSpanChanged(
            double oldWingSpan, double newWingSpan)
        {

        }

        /// <summary>
        /// Only the lower bound of 0 changes finite values.
        /// </summary>
        private static object CoerceWingSpan(
            DependencyObject d, object value)
        {
            return Math.Min(double.MaxValue, Math.Max(0, (double)value));
        }
        #endregion

        #region ExpansionFactor Property
        public static readonly DependencyProperty ExpansionFactorProperty =
            DependencyProperty.Register("ExpansionFactor", typeof(double),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(c_dEXPANSION_FACTOR,
            FrameworkPropertyMetadataOptions.AffectsMeasure,
            new PropertyChangedCallback(OnExpansionFactorChanged),
            new CoerceValueCallback(CoerceExpansionFactor)));

        public double ExpansionFactor
        {
            get { return (double)GetValue(ExpansionFactorProperty); }
            set { SetValue(ExpansionFactorProperty, value); }
        }

        private static void OnExpansionFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            double oldExpansionFactor = (double)e.OldValue;
            double newExpansionFactor = gcontrol.ExpansionFactor;
            gcontrol.OnExpansionFactorChanged(oldExpansionFactor, newExpansionFactor);
        }

        protected virtual void OnExpansionFactorChanged(
            double oldExpansionFactor, double newExpansionFactor)
        {

        }

        /// <summary>
        /// Negative factors become 0, which makes every item draw at scale 1.
        /// </summary>
        private static object CoerceExpansionFactor(
            DependencyObject d, object value)
        {
            return Math.Max(0, (double)value);
        }
        #endregion

        #region Orientation Property
        /// <summary>
        /// Selects whether wing spacing and the visibility test use the viewport's width or height;
        /// scrolling stays horizontal either way.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(Orientation.Horizontal,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange,
            new PropertyChangedCallback(OnOrientationChanged)));

        [Category("IFWVirtualizingFlowPanel Properties")]
        [Description("Gets or sets the Orientation property. This dependency property "
            + "indicates the orientation of the flow panel.")]
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            Orientation oldOrientation = (Orientation)e.OldValue;
            Orientation newOrientation = gcontrol.Orientation;
            gcontrol.OnOrientationChanged(oldOrientation, newOrientation);
        }

        protected virtual void OnOrientationChanged(
            Orientation oldOrientation, Orientation newOrientation)
        {

        }
        #endregion

        #region PathStartPoint Property
        /// <summary>
        /// Path points are fractions of the panel's size; UpdatePath multiplies them by ActualWidth
        /// and ActualHeight for the pixel copy. The defaults give a straight line across
        /// mid-height.
        /// </summary>
        public static readonly DependencyProperty PathStartPointProperty =
            DependencyProperty.Register("PathStartPoint", typeof(Point),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(new Point(0, 0.5),
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange
            | FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(OnPathStartPointChanged)));

        public Point PathStartPoint
        {
            get { return (Point)GetValue(PathStartPointProperty); }
            set { SetValue(PathStartPointProperty, value); }
        }

        private static void OnPathStartPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            Point oldPathStartPoint = (Point)e.OldValue;
            Point newPathStartPoint = gcontrol.PathStartPoint;
            gcontrol.OnPathStartPointChanged(oldPathStartPoint, newPathStartPoint);
        }

        protected virtual void OnPathStartPointChanged(
            Point oldPathStartPoint, Point newPathStartPoint)
        {
            UpdatePath();
        }
        #endregion

        #region BezierControlPoint1 Property
        /// <summary>
        /// Used only by the Bézier path types; the second control point is used only by
        /// CubicBezier.
        /// </summary>
        public static readonly DependencyProperty BezierControlPoint1Property =
            DependencyProperty.Register("BezierControlPoint1", typeof(Point),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(new Point(0.5, 0.5),
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange
            | FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(OnBezierControlPoint1Changed)));

        public Point BezierControlPoint1
        {
            get { return (Point)GetValue(BezierControlPoint1Property); }
            set { SetValue(BezierControlPoint1Property, value); }
        }

        private static void OnBezierControlPoint1Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            Point oldBezierControlPoint1 = (Point)e.OldValue;
            Point newBezierControlPoint1 = gcontrol.BezierControlPoint1;
            gcontrol.OnBezierControlPoint1Changed(oldBezierControlPoint1, newBezierControlPoint1);
        }

        protected virtual void OnBezierControlPoint1Changed(
            Point oldBezierControlPoint1, Point newBezierControlPoint1)
        {
            UpdatePath();
        }
        #endregion

        #region BezierControlPoint2 Property
        public static readonly DependencyProperty BezierControlPoint2Property =
            DependencyProperty.Register("BezierControlPoint2", typeof(Point),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(new Point(0.5, 0.5),
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange
            | FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(OnBezierControlPoint2Changed)));

        public Point BezierControlPoint2
        {
            get { return (Point)GetValue(BezierControlPoint2Property); }
            set { SetValue(BezierControlPoint2Property, value); }
        }

        private static void OnBezierControlPoint2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            Point oldBezierControlPoint2 = (Point)e.OldValue;
            Point newBezierControlPoint2 = gcontrol.BezierControlPoint2;
            gcontrol.OnBezierControlPoint2Changed(oldBezierControlPoint2, newBezierControlPoint2);
        }

        protected virtual void OnBezierControlPoint2Changed(
            Point oldBezierControlPoint2, Point newBezierControlPoint2)
        {
            UpdatePath();
        }
        #endregion

        #region PathEndPoint Property
        public static readonly DependencyProperty PathEndPointProperty =
            DependencyProperty.Register("PathEndPoint", typeof(Point),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(new Point(1, 0.5),
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange
            | FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(OnPathEndPointChanged)));

        public Point PathEndPoint
        {
            get { return (Point)GetValue(PathEndPointProperty); }
            set { SetValue(PathEndPointProperty, value); }
        }

        private static void OnPathEndPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            Point oldPathEndPoint = (Point)e.OldValue;
            Point newPathEndPoint = gcontrol.PathEndPoint;
            gcontrol.OnPathEndPointChanged(oldPathEndPoint, newPathEndPoint);
        }

        protected virtual void OnPathEndPointChanged(
            Point oldPathEndPoint, Point newPathEndPoint)
        {
            UpdatePath();
        }
        #endregion

        #region PathType Property
        /// <summary>
        /// A value outside the three handled types leaves both geometries without segments.
        /// </summary>
        public static readonly DependencyProperty PathTypeProperty =
            DependencyProperty.Register("PathType", typeof(IFWPathType),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(IFWPathType.Linear,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange
            | FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(OnPathTypeChanged)));

        public IFWPathType PathType
        {
            get { return (IFWPathType)GetValue(PathTypeProperty); }
            set { SetValue(PathTypeProperty, value); }
        }

        private static void OnPathTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            IFWPathType oldPathType = (IFWPathType)e.OldValue;
            IFWPathType newPathType = gcontrol.PathType;
            gcontrol.OnPathTypeChanged(oldPathType, newPathType);
        }

        protected virtual void OnPathTypeChanged(
            IFWPathType oldPathType, IFWPathType newPathType)
        {
            UpdatePath();
        }
        #endregion

        #region Collection Property
        /// <summary>
        /// View model that supplies the item count and receives the realization window from
        /// UpdateVirtualisation.
        /// </summary>
        public static readonly DependencyProperty CollectionProperty =
            DependencyProperty.Register("Collection", typeof(IFWCollectionVM),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata(default(IFWCollectionVM),
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange,
            new PropertyChangedCallback(OnCollectionChanged)));

        public IFWCollectionVM Collection
        {
            get { return (IFWCollectionVM)GetValue(CollectionProperty); }
            set { SetValue(CollectionProperty, value); }
        }

        private static void OnCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            IFWCollectionVM oldCollection = (IFWCollectionVM)e.OldValue;
            IFWCollectionVM newCollection = gcontrol.Collection;
            gcontrol.OnCollectionChanged(oldCollection, newCollection);
        }

        /// <summary>
        /// Moves the ItemsCountChanged subscription so only the current collection resizes the
        /// extent; a null new collection leaves the extent as it was.
        /// </summary>
        protected virtual void OnCollectionChanged(
            IFWCollectionVM oldCollection, IFWCollectionVM newCollection)
        {
            if (oldCollection != null)
            {
                oldCollection.ItemsCountChanged -= OnCollectionItemsCountChanged;
            }
            if (newCollection != null)
            {
                newCollection.ItemsCountChanged += OnCollectionItemsCountChanged;
                UpdateExtent();
            }
        }
        #endregion

        #region FocusedCollectionItemIndex Property
        /// <summary>
        /// Collection index (not container index) of the item in focus; every change snaps the
        /// carousel to that item.
        /// </summary>
        public static readonly DependencyProperty FocusedCollectionItemIndexProperty =
            DependencyProperty.Register("FocusedCollectionItemIndex", typeof(long),
            typeof(IFWAssetFlowCollectionItemsHost), new FrameworkPropertyMetadata((long)0,
            new PropertyChangedCallback(OnFocusedCollectionItemIndexChanged),
            new CoerceValueCallback(CoerceFocusedCollectionItemIndex)));

        public long FocusedCollectionItemIndex
        {
            get { return (long)GetValue(FocusedCollectionItemIndexProperty); }
            set { SetValue(FocusedCollectionItemIndexProperty, value); }
        }

        private static void OnFocusedCollectionItemIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            long oldFocusedCollectionItemIndex = (long)e.OldValue;
            long newFocusedCollectionItemIndex = gcontrol.FocusedCollectionItemIndex;
            gcontrol.OnFocusedCollectionItemIndexChanged(oldFocusedCollectionItemIndex, newFocusedCollectionItemIndex);
        }

        /// <summary>
        /// Records the previous index, clears the selection, halts any flick or running scroll
        /// animation, and only then moves, so a new target never competes with an old one.
        /// </summary>
        protected virtual void OnFocusedCollectionItemIndexChanged(
            long oldFocusedCollectionItemIndex, long newFocusedCollectionItemIndex)
        {
            SetOldFocusedCollectionItemIndex(oldFocusedCollectionItemIndex);

            if (m_parentSelector != null)
            {
                // The -1 is ignored by OnSelectionChanged, which needs a non-negative
                // SelectedIndex, so clearing causes no feedback; UpdateFocusedItems selects the
                // container again after the move.
                m_parentSelector.SelectedIndex = -1;
            }

            StopFlick();
            StopOffsetAnimation();

            // Keeps the slide-in aimed at the newest focus request.
            if (IsInitialScrollEffectRunning)
            {
                m_nTargetIndexOnceAnimationIsOver = (int)newFocusedCollectionItemIndex;
            }

            if (AnimateWhenSelectedItemChanged)
            {
                // Animates unless this is the initial setup with InitialScrollEffect off; that
                // case and AnimateWhenSelectedItemChanged being off both jump.
                if (InitialScrollEffect || !m_bInitializingFocusedIndex)
                {
                    AnimateToItem(newFocusedCollectionItemIndex);
                }
                else
                {
                    GoToItemWithoutAnimation(newFocusedCollectionItemIndex);
                }
            }
            else
            {
                GoToItemWithoutAnimation(newFocusedCollectionItemIndex);
            }
        }

        /// <summary>
        /// Clamps to 0..item count: -5 becomes 0, 12 with 10 items becomes 10, and with no
        /// collection every value becomes 0.
        /// </summary>
        private static object CoerceFocusedCollectionItemIndex(
            DependencyObject d, object value)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            long proposedValue = (long)value;
            return Math.Min(gcontrol.GetCollectionItemsCount(),
                            Math.Max(0, proposedValue));
        }
        #endregion

        #region OldFocusedCollectionItemIndex Property
        /// <summary>
        /// Starts at -1 and receives the previous focused index on each focus change or on a pan
        /// that ends on the focused item.
        /// </summary>
        private static readonly DependencyPropertyKey OldFocusedCollectionItemIndexPropertyKey =
            DependencyProperty.RegisterReadOnly(
                        "OldFocusedCollectionItemIndex",
                        typeof(long),
                        typeof(IFWAssetFlowCollectionItemsHost),
                        new FrameworkPropertyMetadata(
                            (long)-1,
                            new PropertyChangedCallback(OnOldFocusedCollectionItemIndexChanged)));

        public static readonly DependencyProperty OldFocusedCollectionItemIndexProperty =
            OldFocusedCollectionItemIndexPropertyKey.DependencyProperty;

        public long OldFocusedCollectionItemIndex
        {
            get { return (long)GetValue(OldFocusedCollectionItemIndexProperty); }
        }

        protected void SetOldFocusedCollectionItemIndex(long value)
        {
            SetValue(OldFocusedCollectionItemIndexPropertyKey, value);
        }

        private static void OnOldFocusedCollectionItemIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetFlowCollectionItemsHost gcontrol = (IFWAssetFlowCollectionItemsHost)d;
            long oldOldFocusedCollectionItemIndex = (long)e.OldValue;
            long newOldFocusedCollectionItemIndex = gcontrol.OldFocusedCollectionItemIndex;
            gcontrol.OnOldFocusedCollectionItemIndexChanged(oldOldFocusedCollectionItemIndex, newOldFocusedCollectionItemIndex);
        }

        protected virtual void OnOldFocusedCollectionItemIndexChanged(
            long oldOldFocusedCollectionItemIndex, long newOldFocusedCollectionItemIndex)
        {

        }
        #endregion

        #region The attached ItemAngle property
        /// <summary>
        /// Written by ComputeItemArrangedPosition on each arrange and read back into the child's
        /// RotateTransform.
        /// </summary>
        public static readonly DependencyProperty ItemAngleProperty = DependencyProperty.RegisterAttached(
                    "ItemAngle", typeof(double), typeof(IFWAssetFlowCollectionItemsHost),
                    new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public static double GetItemAngle(DependencyObject d)
        {
            return (double)d.GetValue(ItemAngleProperty);
        }

        public static void SetItemAngle(DependencyObject d, double value)
        {
            d.SetValue(ItemAngleProperty, value);
        }
        #endregion

        #region The AnimationStarted and AnimationEnded events

        /// <summary>Occurs when the flow panel animation have started.</summary>
        public event RoutedEventHandler AnimationStarted
        {
            add
            {
                AddHandler(AnimationStartedEvent, value);
            }
            remove
            {
                RemoveHandler(AnimationStartedEvent, value);
            }
        }

        /// <summary>Raises the <see cref="AnimationStarted"/> event on this instance.</summary>
        /// <returns>Returns a System.Windows.RoutedEventArgs for the routed event that can easily be inspected to learn more about the event.</returns>
        protected RoutedEventArgs RaiseAnimationStartedEvent()
        {
            return RaiseAnimationStartedEvent(this);
        }

        /// <summary>
        /// A null target returns null without raising anything.
        /// </summary>
        internal static RoutedEventArgs RaiseAnimationStartedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs args = new RoutedEventArgs()
            {
                RoutedEvent = IFWAssetFlowCollectionItemsHost.AnimationStartedEvent,
            };

            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        /// <summary>The routed event that is raised when the flow panel animation starts.</summary>
        public static readonly RoutedEvent AnimationStartedEvent = EventManager.RegisterRoutedEvent("AnimationStarted",
                   RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWAssetFlowCollectionItemsHost));

        /// <summary>Occurs when the flow panel animation have ended.</summary>
        public event RoutedEventHandler AnimationEnded
        {
            add
            {
                AddHandler(AnimationEndedEvent, value);
            }
            remove
            {
                RemoveHandler(AnimationEndedEvent, value);
            }
        }

        /// <summary>Raises the <see cref="AnimationEnded"/> event on this instance.</summary>
        /// <returns>Returns a System.Windows.RoutedEventArgs for the routed event that can easily be inspected to learn more about the event.</returns>
        protected RoutedEventArgs RaiseAnimationEndedEvent()
        {
            return RaiseAnimationEndedEvent(this);
        }

        internal static RoutedEventArgs RaiseAnimationEndedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs args = new RoutedEventArgs()
            {
                RoutedEvent = IFWAssetFlowCollectionItemsHost.AnimationEndedEvent,
            };

            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        /// <summary>The routed event that is raised when the flow panel animation ends.</summary>
        public static readonly RoutedEvent AnimationEndedEvent = EventManager.RegisterRoutedEvent("AnimationEnded",
                   RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWAssetFlowCollectionItemsHost));
        #endregion

        /// <summary>
        /// Event handlers are attached only outside the designer, so designer previews never run
        /// the load, unload or visibility logic. UpdatePath runs here so Path is non-null before
        /// the first arrange; ActualWidth and ActualHeight are 0 at this point, so the pixel path
        /// stays collapsed until OnRenderSizeChanged rebuilds it.
        /// </summary>
        public IFWAssetFlowCollectionItemsHost()
        {
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                this.Loaded += OnLoaded;
                this.Unloaded += OnUnloaded;
                this.IsVisibleChanged += OnVisibilityChanged;
            }

            m_virtualOffset = 0;
            UpdatePath();
        }

        /// <summary>
        /// Binds the panel to its scroll viewer, border and Selector, then sets up the first focus
        /// or slide-in. It acts only when this panel hosts items and the owner is a Selector.
        /// </summary>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (IsItemsHost && !DesignerProperties.GetIsInDesignMode(this))
            {
                ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
                if (itemsControl != null && itemsControl is Selector)
                {
                    m_refScrollOwner = IFWVisualHelper.FindAncestor<IFWScrollViewer>(this);
                    if (m_refScrollOwner != null)
                    {
                        // Makes the viewer scroll in pixels over the extent this panel reports, so
                        // one item equals SwipeSensitivityThreshold pixels of scroll.
                        m_refScrollOwner.CanContentScroll = false;

                        // A pan ending triggers the snap in OnIsScrollingPropertyChanged; offset
                        // and viewport changes re-run layout.
                        m_refIsScrollingNotifier = new IFWPropertyChangeNotifier(
                            m_refScrollOwner, SurfaceScrollViewer.IsScrollingProperty);
                        m_refIsScrollingNotifier.ValueChanged += OnIsScrollingPropertyChanged;

                        m_refHorizontalOffsetNotifier = new IFWPropertyChangeNotifier(
                            m_refScrollOwner, ScrollViewer.HorizontalOffsetProperty);
                        m_refHorizontalOffsetNotifier.ValueChanged += OnAnyOffsetPropertyChanged;

                        m_refVerticalOffsetNotifier = new IFWPropertyChangeNotifier(
                            m_refScrollOwner, ScrollViewer.VerticalOffsetProperty);
                        m_refVerticalOffsetNotifier.ValueChanged += OnAnyOffsetPropertyChanged;

                        m_refViewportWidthNotifier = new IFWPropertyChangeNotifier(
                            m_refScrollOwner, ScrollViewer.ViewportWidthProperty);
                        m_refViewportWidthNotifier.ValueChanged += OnAnyOffsetPropertyChanged;

                        // Applies the deceleration now that a scroll owner exists.
                        UpdatePanningDeceleration();
                    }

                    // The border supplies the viewport size; resizing it resizes the extent.
                    m_elasticBorder = IFWVisualHelper.FindAncestor<Border>(this);
                    if (m_elasticBorder != null)
                    {
                        m_elasticBorder.SizeChanged += OnElasticBorderSizeChanged;
                    }

                    m_parentSelector = itemsControl as Selector;
                    // Container selections made by the user become collection focus in
                    // OnSelectionChanged.
                    m_parentSelector.SelectionChanged += OnSelectionChanged;
                }

                // UpdateExtent needs the border found above; UpdateLayout then forces measure and
                // arrange so the realized window is current before the focus is set.
                UpdateExtent();
                UpdateLayout();

                if (IsVisible)
                {
                    if (InitialScrollEffect)
                    {
                        StartInitialScrollEffect();
                    }
                    else
                    {
                        m_bInitializingFocusedIndex = true;

                        int initialFocusedItemIndex = c_nINITIAL_FOCUS_ITEM;
                        // The cast throws if the collection view is not an
                        // IFWAbstractFocusCollectionViewVM.
                        if (Collection != null && Collection.CollectionView != null)
                        {
                            initialFocusedItemIndex = ((IFWAbstractFocusCollectionViewVM)Collection.CollectionView).SelectedIndex;
                        }

                        // A dependency property callback fires only on a real change, so when the
                        // target already equals the current value (SelectedIndex 1 against the
                        // default 0) the jump is made directly.
                        if (FocusedCollectionItemIndex == (initialFocusedItemIndex - 1))
                        {
                            GoToItemWithoutAnimation(FocusedCollectionItemIndex);
                        }
                        else
                        {
                            FocusedCollectionItemIndex = (initialFocusedItemIndex - 1);
                            UpdateFocusedItems();
                        }

                        m_bInitializingFocusedIndex = false;
                    }
                }
            }
        }

        /// <summary>
        /// Halts motion and detaches from the Selector and border; resetting AnimatableOffset to 0
        /// also resets the layout offset through its change callback when it was not already 0.
        /// </summary>
        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (IsItemsHost && !DesignerProperties.GetIsInDesignMode(this))
            {
                StopOffsetAnimation();
                StopFlick();

                if (m_parentSelector != null)
                {
                    m_parentSelector.SelectionChanged -= OnSelectionChanged;
                    m_parentSelector.SelectedIndex = -1;
                    AnimatableOffset = 0;
                    m_parentSelector = null;
                }

                if (m_elasticBorder != null)
                {
                    m_elasticBorder.SizeChanged -= OnElasticBorderSizeChanged;
                    m_elasticBorder = null;
                }
            }
        }

        /// <summary>
        /// A new viewport size changes the extent width, so measure and arrange are both redone.
        /// </summary>
        protected void OnElasticBorderSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateExtent();
            InvalidateMeasure();
            InvalidateArrange();
        }

        /// <summary>
        /// When the panel becomes visible, scrolls to the focused item, then either restarts the
        /// slide-in or restores the selection and focus flags.
        /// </summary>
        protected virtual void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // Pre-positions the scroll at index * SwipeSensitivityThreshold, so the following
                // layout starts near the focused item.
                if (m_parentSelector != null && m_refScrollOwner != null && FocusedCollectionItemIndex >= 0)
                {
                    m_refScrollOwner.ScrollToHorizontalOffset(GetAbscissa(FocusedCollectionItemIndex));
                }

                UpdateLayout();

                if (IsLoaded)
                {
                    int focusedItemIndex = 1;
                    if (Collection != null && Collection.CollectionView != null)
                    {
                        focusedItemIndex = ((IFWAbstractFocusCollectionViewVM)Collection.CollectionView).SelectedIndex;
                    }

                    // A view SelectedIndex of 1 or less (collection item 0 or none) replays the
                    // slide-in when it is enabled.
                    if (focusedItemIndex <= 1 && InitialScrollEffect)
                    {
                        StartInitialScrollEffect();
                    }
                    else
                    {
                        m_bInitializingFocusedIndex = true;

                        if (m_parentSelector != null)
                        {
                            // Converts the 1-based view index into a container index:
                            // SelectedIndex 6 with m_firstRealizedIndex 3 gives container 2. The
                            // next two lines clamp to the Selector's items, and the final Max
                            // leaves 0 when there are no items.
                            int selectedIndex = (int)(focusedItemIndex - 1 - m_firstRealizedIndex);
                            selectedIndex = Math.Min(selectedIndex, m_parentSelector.Items.Count - 1);
                            selectedIndex = Math.Max(selectedIndex, 0);
                            m_parentSelector.SelectedIndex = selectedIndex;
                        }

                        UpdateFocusedItems();

                        m_bInitializingFocusedIndex = false;
                    }
                }
            }
        }

        /// <summary>
        /// Accepts only selections raised by the owning Selector itself (not bubbled from nested
        /// selectors), that add an item and leave a non-negative index, and only when the
        /// collection is synchronised with its view control.
        /// </summary>
        protected virtual void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this)
                && IsVisible
                && m_parentSelector != null && e.OriginalSource == m_parentSelector && m_parentSelector.SelectedIndex >= 0 && e.AddedItems.Count != 0
                && Collection != null && Collection.IsCollectionViewControlSynchronized)
            {
                // Maps the container index back to a collection index: container 3 with
                // m_firstRealizedIndex 10 focuses item 13.
                FocusedCollectionItemIndex = m_parentSelector.SelectedIndex + m_firstRealizedIndex;
                UpdateFocusedItems();
            }
        }

        /// <summary>
        /// Runs for scroll offset or viewport changes; the window is refreshed before the arrange
        /// so children and indices line up.
        /// </summary>
        protected virtual void OnAnyOffsetPropertyChanged(object sender, IFWValueChangedEventArgs e)
        {
            m_virtualOffset = CalculateVirtualOffset();
            UpdateVirtualisation();
            InvalidateArrange();
        }

        /// <summary>
        /// When a pan ends, snaps to the nearest item; when one starts, cancels any scripted motion
        /// so it does not fight the user.
        /// </summary>
        protected virtual void OnIsScrollingPropertyChanged(object sender, IFWValueChangedEventArgs e)
        {
            bool bIsScrolling = (bool)e.NewValue;
            if (!bIsScrolling)
            {
                try
                {
                    long nPivotIndex = GetPivotIndex();
                    // Setting FocusedCollectionItemIndex to its current value would fire no
                    // callback and leave the carousel between items, so this branch performs the
                    // snap itself.
                    if (nPivotIndex == FocusedCollectionItemIndex && nPivotIndex >= 0)
                    {
                        SetOldFocusedCollectionItemIndex(FocusedCollectionItemIndex);
                        StopFlick();
                        StopOffsetAnimation();
                        if (AnimateWhenSelectedItemChanged)
                        {
                            AnimateToItem(FocusedCollectionItemIndex);
                        }
                        else
                        {
                            GoToItemWithoutAnimation(FocusedCollectionItemIndex);
                        }
                    }
                    else
                    {
                        // A different pivot goes through the property, whose change callback does
                        // the snap.
                        FocusedCollectionItemIndex = nPivotIndex;
                    }
                }
                catch (Exception) { }
            }
            else
            {
                StopOffsetAnimation();
                StopInitialScrollEffect();
                // Remembers where the pan began.
                m_dStarterVirtualOffset = m_virtualOffset;
            }
        }

        /// <summary>
        /// When the slide-in finishes, focuses its target, clamped to the last item (target 12 with
        /// 10 items becomes 9), then restores normal interaction.
        /// </summary>
        protected virtual void OnInitialScrollEffectAnimationCompleted(object sender, EventArgs e)
        {
            if (m_parentSelector != null)
            {
                long selectedIndex = m_nTargetIndexOnceAnimationIsOver;
                long itemsCount = GetCollectionItemsCount();
                if (selectedIndex >= itemsCount)
                {
                    selectedIndex = (itemsCount - 1);
                }
                FocusedCollectionItemIndex = selectedIndex;
            }
            // Keeps the final offset, scrolls the owner there and re-enables hit testing on it.
            StopInitialScrollEffect();
            UpdateFocusedItems();
        }

        /// <summary>
        /// The animation must be stopped first: UpdateFocusedItems returns early while
        /// IsOffsetAnimationRunning is still true.
        /// </summary>
        protected virtual void OnOffsetAnimationCompleted(object sender, EventArgs e)
        {
            StopOffsetAnimation();
            UpdateFocusedItems();
        }

        /// <summary>
        /// A count change changes the scrollable width.
        /// </summary>
        protected virtual void OnCollectionItemsCountChanged(object sender, IFWPropertyChangedEventArgs<long> args)
        {
            UpdateExtent();
        }

        /// <summary>
        /// Places each realized child by its fractional distance from the scroll position and sets
        /// its scale, rotation, opacity and z-order. It returns the full scrollable width, so the
        /// scroll viewer can pan over every item.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (m_elasticBorder == null)
            {
                return finalSize;
            }

            // Pivot used only for z-ordering.
            long nPivotChildIndex = GetPivotIndex();

            // Abscissa of collection item 0: with SwipeSensitivityThreshold 200 and offset 401 it
            // is -2, so item 2 sits at 0 (centred) and item 3 at 1; offset 501 puts item 2 at -0.5
            // and item 3 at 0.5.
            double dPivotCurvilinearAbscissa = -(m_virtualOffset - 1d) / SwipeSensitivityThreshold;

            // The viewport starts at the scroll offset inside the wide panel, so items placed
            // relative to it land in the visible part.
            Rect rectViewportRect = new Rect(m_virtualOffset, 0, m_elasticBorder.ActualWidth, m_elasticBorder.ActualHeight);
            if (IsInitialScrollEffectRunning)
            {
                // During the slide-in the scroll owner sits at 0 while AnimatableOffset moves the
                // layout, so the viewport must start at 0 as well.
                rectViewportRect.Offset(-m_virtualOffset, 0);
            }

            for (int i = 0; i < this.Children.Count; i++)
            {
                UIElement child = this.Children[i];
                if (child != null)
                {
                    // Child i is collection item i + m_firstRealizedIndex, matching the window
                    // reported to the collection.
                    long itemIndex = i + m_firstRealizedIndex;

                    double currentCurvilinearAbscissa = dPivotCurvilinearAbscissa + itemIndex;

                    // This call also stores the child's ItemAngle, so it must run before
                    // GetItemAngle below.
                    Point finalPosition = ComputeItemArrangedPosition(rectViewportRect, child, currentCurvilinearAbscissa);
                    child.Arrange(new Rect(
                        finalPosition.X,
                        finalPosition.Y,
                        child.DesiredSize.Width,
                        child.DesiredSize.Height));

                    double itemScale = ComputeItemScale(currentCurvilinearAbscissa);
                    double itemAngle = GetItemAngle(child);

                    // Assigned only when it differs, so an unchanged origin is not written again
                    // on each arrange.
                    Point renderTransformOrigin = ComputeRenderTransformOrigin();
                    if (child.RenderTransformOrigin != renderTransformOrigin)
                    {
                        child.RenderTransformOrigin = renderTransformOrigin;
                    }

                    // The group is built once in a fixed order (scale, skew, rotate, translate)
                    // and then updated in place by position; a RenderTransform with another shape
                    // is left as it is.
                    TransformGroup transform = child.RenderTransform as TransformGroup;
                    if (transform == null)
                    {
                        transform = new TransformGroup();
                        transform.Children.Add(new ScaleTransform(itemScale, itemScale));
                        transform.Children.Add(new SkewTransform());
                        transform.Children.Add(new RotateTransform(itemAngle));
                        transform.Children.Add(new TranslateTransform());
                        child.RenderTransform = transform;
                    }
                    else if (transform.Children.Count == 4)
                    {
                        ScaleTransform scaleTransform = transform.Children[0] as ScaleTransform;
                        if (scaleTransform != null)
                        {
                            scaleTransform.ScaleX = itemScale;
                            scaleTransform.ScaleY = itemScale;
                        }
                        RotateTransform rotateTransform = transform.Children[2] as RotateTransform;
                        if (rotateTransform != null)
                        {
                            rotateTransform.Angle = itemAngle;
                        }
                    }

                    // Realized items outside the visible window stay arranged but are hidden and
                    // not clickable.
                    if (itemIndex < m_firstVisibleIndex || itemIndex > m_lastVisibleIndex)
                    {
                        child.IsHitTestVisible = false;
                        child.Opacity = 0;
                    }
                    else
                    {
                        double itemOpacity = ComputeItemOpacity(currentCurvilinearAbscissa);

                        IFWAssetFlowContainerControl collectionItemContainer = child as IFWAssetFlowContainerControl;
                        if (collectionItemContainer != null && collectionItemContainer.ContainerInterface != null)
                        {
                            // The container view model's own opacity scales the distance fade, so
                            // each factor can only reduce the other.
                            itemOpacity *= collectionItemContainer.ContainerInterface.Opacity;
                        }

                        child.Opacity = itemOpacity;
                    }

                    // Higher z-index draws on top; see ComputeItemZIndex for the stacking order.
                    Panel.SetZIndex(child, ComputeItemZIndex(nPivotChildIndex, itemIndex));
                }
            }

            // Example: 10 items, threshold 200 and a 1000-pixel border give 9 * 200 + 1000 = 2800,
            // so the viewer can scroll 1800 pixels, exactly to the last item's offset.
            if (Collection != null && m_elasticBorder != null)
            {
                finalSize.Width = (Math.Max(0, Collection.ItemsCount - 1) * SwipeSensitivityThreshold)
                + m_elasticBorder.ActualWidth;
            }

            return finalSize;
        }

        /// <summary>
        /// Measures every child against the whole extent so each takes its natural size, refreshes
        /// the realized window, and reports the extent regardless of the space offered.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size resultSize = new Size(m_extent.Width, m_extent.Height);

            foreach (UIElement child in this.Children)
            {
                if (child != null)
                {
                    child.Measure(resultSize);
                }
            }

            UpdateVirtualisation();

            return resultSize;
        }

        /// <summary>
        /// The pixel path depends on ActualWidth and ActualHeight, so it is rebuilt on every
        /// resize.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdatePath();
        }

        /// <summary>
        /// Scroll offset that centres the item, without the +1 that GoToItemWithoutAnimation adds;
        /// item 3 at threshold 200 gives 600.
        /// </summary>
        public virtual double GetAbscissa(long nChildIndex)
        {
            return nChildIndex * SwipeSensitivityThreshold;
        }

        /// <summary>
        /// Slides the items in from a negative offset to the focused item by animating
        /// AnimatableOffset while the scroll owner stays at 0 and ignores input. It needs a scroll
        /// owner and a Selector with at least one item.
        /// </summary>
        public virtual void StartInitialScrollEffect()
        {
            if (m_refScrollOwner == null || m_parentSelector == null || m_parentSelector.Items == null || m_parentSelector.Items.Count < 1)
            {
                return;
            }
            // Cancels a slide-in that is already running, so only one storyboard drives
            // AnimatableOffset.
            StopInitialScrollEffect();

            // Blocks panning for the duration; StopInitialScrollEffect re-enables it.
            m_refScrollOwner.IsHitTestVisible = false;
            SetIsInitialScrollEffectRunning(true);

            m_refScrollOwner.ScrollToHorizontalOffset(0);

            m_refAnimationForInitialScrollEffect = new Storyboard();
            DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTargetProperty(animation, new PropertyPath("AnimatableOffset"));
            Storyboard.SetTarget(animation, this);

            // Starts half the visible count plus one steps before item 0: MaxVisibleItems 9 and
            // threshold 200 give -(10 / 2 * 200) = -1000, which puts item 0 at abscissa about 5,
            // just outside the four-item visible wing.
            double dOffsetMin = -((1d + MaxVisibleItems) / 2d * SwipeSensitivityThreshold);
            AnimatableOffset = dOffsetMin;

            int nInitialFocusedItemIndex = 1;
            if (Collection != null && Collection.CollectionView != null)
            {
                nInitialFocusedItemIndex = ((IFWAbstractFocusCollectionViewVM)Collection.CollectionView).SelectedIndex;
            }
            // The view index is 1-based here: SelectedIndex 3 targets item 2, that is offset 400.
            int nTargetIndex = (nInitialFocusedItemIndex - 1);
            m_nTargetIndexOnceAnimationIsOver = nTargetIndex;
            double dTarget = GetAbscissa(nTargetIndex);

            SplineDoubleKeyFrame keyFrame1 = new SplineDoubleKeyFrame()
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.Zero),
                Value = dOffsetMin,
            };
            animation.KeyFrames.Add(keyFrame1);

            // Ease-in-out spline over InitialRecenterTime milliseconds, ending on the target
            // offset.
            SplineDoubleKeyFrame keyFrame2 = new SplineDoubleKeyFrame()
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(InitialRecenterTime)),
                KeySpline = new KeySpline(0.25, 0, 0.25, 1),
                Value = dTarget,
            };
            animation.KeyFrames.Add(keyFrame2);

            m_refAnimationForInitialScrollEffect.Children.Add(animation);
            m_refAnimationForInitialScrollEffect.Completed += OnInitialScrollEffectAnimationCompleted;

            // Begun as controllable so StopInitialScrollEffect can stop and remove it on this
            // element.
            m_refAnimationForInitialScrollEffect.Begin(this, true);
        }

        /// <summary>
        /// Freezes everything where it is and focuses the item currently nearest the centre, which
        /// triggers the usual snap.
        /// </summary>
        public virtual void BreakAnimations()
        {
            StopInitialScrollEffect();
            StopFlick();
            StopOffsetAnimation();
            FocusedCollectionItemIndex = GetPivotIndex();
        }

        /// <summary>
        /// Width covers one threshold step per item after the first plus one viewport, so the last
        /// item can be centred; it needs both a collection and a border.
        /// </summary>
        protected void UpdateExtent()
        {
            if (Collection != null && m_elasticBorder != null)
            {
                m_extent.Width = (Math.Max(0, Collection.ItemsCount - 1) * SwipeSensitivityThreshold)
                    + m_elasticBorder.ActualWidth;
                m_extent.Height = m_elasticBorder != null ? m_elasticBorder.ActualHeight : SwipeSensitivityThreshold;

                InvalidateMeasure();
            }
        }

        /// <summary>
        /// Uses the scroll owner's horizontal offset, except at zero, where it adds the viewport
        /// width minus the border width: viewport 1040 and border 1000 at offset 0 give 40, while
        /// offset 200 gives 200.
        /// </summary>
        protected double CalculateVirtualOffset()
        {
            if (m_refScrollOwner != null)
            {
                return m_refScrollOwner.HorizontalOffset
                    + (m_refScrollOwner.HorizontalOffset < 1e-6 && m_elasticBorder != null ? m_refScrollOwner.ViewportWidth - m_elasticBorder.ActualWidth : 0);
            }

            return 0.0;
        }

        /// <summary>
        /// Maps an abscissa to a pixel distance from the viewport centre, converts that to a 0..1
        /// fraction of the path, culls items wholly outside the viewport, and samples the path for
        /// the position. It also sets the child's hit testing and ItemAngle.
        /// </summary>
        protected virtual Point ComputeItemArrangedPosition(Rect rectViewportRect, UIElement child, double currentCurvilinearAbscissa)
        {
            double halfviewablewidth = rectViewportRect.Width * 0.5;
            double halfviewableheight = rectViewportRect.Height * 0.5;

            double itemXOffset = 0;
            double itemYOffset = 0;
            // The offsets shift the item so the chosen edge or centre sits on the path point;
            // Stretch is treated as centre.
            switch (ItemHorizontalAlignment)
            {
                case HorizontalAlignment.Center:
                case HorizontalAlignment.Stretch:
                    itemXOffset = -child.DesiredSize.Width / 2;
                    break;
                case HorizontalAlignment.Left:
                    itemXOffset = 0;
                    break;
                case HorizontalAlignment.Right:
                    itemXOffset = -child.DesiredSize.Width;
                    break;
                default:
                    break;
            }
            switch (ItemVerticalAlignment)
            {
                case VerticalAlignment.Center:
                case VerticalAlignment.Stretch:
                    itemYOffset = -child.DesiredSize.Height / 2;
                    break;
                case VerticalAlignment.Top:
                    itemYOffset = 0;
                    break;
                case VerticalAlignment.Bottom:
                    itemYOffset = -child.DesiredSize.Height;
                    break;
                default:
                    break;
            }

            // Pixels per wing step beyond the aperture: a 1000-pixel viewport with aperture 170
            // and wing span 0.4 gives 132. An aperture wider than half the viewport makes this
            // negative.
            double wingStartOffset;
            if (Orientation == Orientation.Horizontal)
            {
                wingStartOffset = (rectViewportRect.Width / 2 - CurtainAperture) * WingSpan;
            }
            else
            {
                wingStartOffset = (rectViewportRect.Height / 2 - CurtainAperture) * WingSpan;
            }

            double virtualOffsetInPixels;
            // Linear inside ±1 and square-root outside, continuous at 1: abscissa 0.5 gives 85, 1
            // gives 170, 4 gives (2 - 1) * 132 + 170 = 302, so distant items bunch up.
            if (Math.Abs(currentCurvilinearAbscissa) < 1)
            {
                virtualOffsetInPixels = currentCurvilinearAbscissa * CurtainAperture;
            }
            else
            {
                virtualOffsetInPixels = Math.Sign(currentCurvilinearAbscissa)
                    * ((Math.Sqrt(Math.Abs(currentCurvilinearAbscissa)) - 1) * wingStartOffset + CurtainAperture);
            }

            #region Visibility Test
            double currentXCenterRelativeToOpenGLViewport;
            double elementProposedXLeftRelativeToOpenGLViewport;
            double elementProposedXRightRelativeToOpenGLViewport;
            // Turns the pixel distance into fractions of the viewport: a 200-pixel centred item at
            // 85 pixels in a 1000-pixel viewport has its centre at 0.585 and its edges at 0.485
            // and 0.685.
            if (Orientation == Orientation.Horizontal)
            {
                // Compute Element Center
                currentXCenterRelativeToOpenGLViewport = (halfviewablewidth + virtualOffsetInPixels) / rectViewportRect.Width;

                // Compute Element Left and Right Sides
                elementProposedXLeftRelativeToOpenGLViewport = (halfviewablewidth + itemXOffset + virtualOffsetInPixels) / rectViewportRect.Width;
                elementProposedXRightRelativeToOpenGLViewport = (halfviewablewidth + itemXOffset + child.DesiredSize.Width + virtualOffsetInPixels) / rectViewportRect.Width;
            }
            else
            {
                // Compute Element Center
                currentXCenterRelativeToOpenGLViewport = (halfviewableheight + virtualOffsetInPixels) / rectViewportRect.Height;

                // Compute Element Left and Right Sides
                elementProposedXLeftRelativeToOpenGLViewport = (halfviewableheight + itemYOffset + virtualOffsetInPixels) / rectViewportRect.Height;
                elementProposedXRightRelativeToOpenGLViewport = (halfviewableheight + itemYOffset + child.DesiredSize.Height + virtualOffsetInPixels) / rectViewportRect.Height;
            }

            // Culled only when entirely outside 0..1; partly visible items are still placed.
            if (elementProposedXRightRelativeToOpenGLViewport < 0 ||
                elementProposedXLeftRelativeToOpenGLViewport > 1)
            {
                // Pas besoin de calculer les coordonnées X,Y, ni l'angle quand l'élément n'est pas visible
                child.IsHitTestVisible = false;
                // Parks culled items above and left of the panel, well out of view.
                return new Point(-child.DesiredSize.Width * 2, -child.DesiredSize.Height * 2);
            }
            else
            {
                child.IsHitTestVisible = true;
                Point ptCoordOut, tangentOut;

                // Récupération de la position et de la tangente de chemin associé à l'abscisse curviligne courante
                Path.GetPointAtFractionLength(currentXCenterRelativeToOpenGLViewport, out ptCoordOut, out tangentOut);

                // Ajustement de la position fonction du décalage horizontal du panel et de l'alignement
                double resultX = ptCoordOut.X * rectViewportRect.Width + itemXOffset;
                // On the default mid-height path, fraction 0.585 in a 1000 by 400 viewport with a
                // 200 by 150 item gives 485 and 125.
                double resultY = ptCoordOut.Y * rectViewportRect.Height + itemYOffset;

                // The angle comes from the pixel path, so it reflects on-screen direction rather
                // than the 0..1 shape.
                double resultAngle = ComputeAngle(currentXCenterRelativeToOpenGLViewport);
                SetItemAngle(child, resultAngle);

                // Shifts back into panel coordinates, where the viewport starts at its Left.
                return new Point(resultX + rectViewportRect.Left, resultY);
            }
            #endregion
        }

        /// <summary>
        /// Quadratic falloff inside ±1, linear outside, both equal to 1 / (ExpansionFactor + 1) at
        /// 1: with 0.8, abscissa 0 gives 1, 0.5 gives 0.833, 1 gives 0.556 and 2 gives 0.385.
        /// </summary>
        protected virtual double ComputeItemScale(double currentCurvilinearAbscissa)
        {
            double wingScale = Math.Abs(currentCurvilinearAbscissa) < 1 ?
                1.0 / (currentCurvilinearAbscissa * currentCurvilinearAbscissa * ExpansionFactor + 1)
                : 1.0 / (Math.Abs(currentCurvilinearAbscissa * ExpansionFactor) + 1);
            return wingScale;
        }

        /// <summary>
        /// Same curve as ComputeItemScale, driven by TransparencyFactor instead of ExpansionFactor.
        /// </summary>
        protected virtual double ComputeItemOpacity(double currentCurvilinearAbscissa)
        {
            double alpha = Math.Abs(currentCurvilinearAbscissa) < 1 ?
                1.0 / (currentCurvilinearAbscissa * currentCurvilinearAbscissa * TransparencyFactor + 1)
                : 1.0 / (Math.Abs(currentCurvilinearAbscissa * TransparencyFactor) + 1);
            return alpha;
        }

        /// <summary>
        /// Pivot on top, then right-hand items by distance, then left-hand items: with
        /// MaxVisibleItems 9 and pivot 10, item 10 gets 9, items 11 and 14 get 8 and 5, items 9 and
        /// 6 get 3 and 0, and items further left go negative.
        /// </summary>
        protected virtual int ComputeItemZIndex(long nPivotChildIndex, long nItemIndex)
        {
            long nWings = (this.MaxVisibleItems - 1) / 2;
            if (nItemIndex == nPivotChildIndex)
            {
                return this.MaxVisibleItems;
            }
            else if (nItemIndex < nPivotChildIndex)
            {
                return (int)(nWings - nPivotChildIndex + nItemIndex);
            }
            else
            {
                return (int)(this.MaxVisibleItems - nItemIndex + nPivotChildIndex);
            }
        }

        /// <summary>
        /// Matches the alignment used when placing the item, so scale and rotation pivot on the
        /// point that touches the path.
        /// </summary>
        protected virtual Point ComputeRenderTransformOrigin()
        {
            double renderTransformOriginX = 0.5;
            double renderTransformOriginY = 0.5;
            switch (ItemHorizontalAlignment)
            {
                case HorizontalAlignment.Center:
                case HorizontalAlignment.Stretch:
                    renderTransformOriginX = 0.5;
                    break;
                case HorizontalAlignment.Left:
                    renderTransformOriginX = 0;
                    break;
                case HorizontalAlignment.Right:
                    renderTransformOriginX = 1;
                    break;
                default:
                    break;
            }
            switch (ItemVerticalAlignment)
            {
                case VerticalAlignment.Center:
                case VerticalAlignment.Stretch:
                    renderTransformOriginY = 0.5;
                    break;
                case VerticalAlignment.Top:
                    renderTransformOriginY = 0;
                    break;
                case VerticalAlignment.Bottom:
                    renderTransformOriginY = 1;
                    break;
                default:
                    break;
            }
            return new Point(renderTransformOriginX, renderTransformOriginY);
        }

        /// <summary>
        /// Returns the path's direction in degrees, measured from the x axis, at a fraction of its
        /// length; it returns 0 unless orientation is on, the panel is loaded and the pixel path
        /// exists. A horizontal path gives 0 and a downward diagonal gives 45.
        /// </summary>
        protected virtual double ComputeAngle(double dNormalizedCurvilinearAbscissa)
        {
            if (m_refInternalPathGeometry == null || !OrientItemsToPathDirection || !IsLoaded)
            {
                return 0.0;
            }

            Point ptCoordOut, tangentOut;
            m_refInternalPathGeometry.GetPointAtFractionLength(dNormalizedCurvilinearAbscissa, out ptCoordOut, out tangentOut);

            //Angle entre le vecteur x et la tangente du point d'intérêt
            Vector reference = new Vector(1, 0);
            Vector normal = new Vector(tangentOut.X, tangentOut.Y);

            return Vector.AngleBetween(reference, normal);
        }

        /// <summary>
        /// Rebuilds both geometries: Path keeps the 0..1 points for positioning, and the pixel copy
        /// multiplies them by the panel's actual size for angles. Segments are unstroked because
        /// the geometries are only sampled, never drawn.
        /// </summary>
        protected virtual void UpdatePath()
        {
            if (Path != null)
            {
                Path.Figures.Clear();
            }

            if (m_refInternalPathGeometry != null)
            {
                m_refInternalPathGeometry.Figures.Clear();
            }

            Point proposedPathStartPoint = PathStartPoint;
            Point realPathStartPoint = new Point(proposedPathStartPoint.X * ActualWidth, PathStartPoint.Y * ActualHeight);

            Point proposedPathControlPoint1 = BezierControlPoint1;
            Point realPathControlPoint1 = new Point(proposedPathControlPoint1.X * ActualWidth, BezierControlPoint1.Y * ActualHeight);

            Point proposedPathControlPoint2 = BezierControlPoint2;
            Point realPathControlPoint2 = new Point(proposedPathControlPoint2.X * ActualWidth, BezierControlPoint2.Y * ActualHeight);

            Point proposedPathEndPoint = PathEndPoint;
            Point realPathEndPoint = new Point(proposedPathEndPoint.X * ActualWidth, PathEndPoint.Y * ActualHeight);

            // Fresh geometries replace the cleared ones, so Path is never null after this method
            // runs.
            SetPath(new PathGeometry());
            m_refInternalPathGeometry = new PathGeometry();
            PathFigure figure1 = new PathFigure() { StartPoint = PathStartPoint };
            PathFigure figure2 = new PathFigure() { StartPoint = realPathStartPoint };
            PathSegment segment1 = null;
            PathSegment segment2 = null;

            switch (PathType)
            {
                case IFWPathType.Linear:
                    segment1 = new LineSegment(PathEndPoint, false);
                    segment2 = new LineSegment(realPathEndPoint, false);
                    break;
                case IFWPathType.QuadraticBezier:
                    segment1 = new QuadraticBezierSegment(BezierControlPoint1, PathEndPoint, false);
                    segment2 = new QuadraticBezierSegment(realPathControlPoint1, realPathEndPoint, false);
                    break;
                case IFWPathType.CubicBezier:
                    segment1 = new BezierSegment(BezierControlPoint1, BezierControlPoint2, PathEndPoint, false);
                    segment2 = new BezierSegment(realPathControlPoint1, realPathControlPoint2, realPathEndPoint, false);
                    break;
                default:
                    break;
            }

            if (Path != null && segment1 != null)
            {
                figure1.Segments.Add(segment1);
                Path.Figures.Add(figure1);
            }

            if (m_refInternalPathGeometry != null && segment2 != null)
            {
                figure2.Segments.Add(segment2);
                m_refInternalPathGeometry.Figures.Add(figure2);
            }
        }

        /// <summary>
        /// Index of the item nearest the centre, clamped to the collection: threshold 200 and
        /// offset 350 give round(349 / 200) = 2. Math.Round sends midpoints to the even neighbour,
        /// so 0.5 gives 0 and 1.5 gives 2. A NaN offset is reset to 0 here, and with no items a
        /// non-negative offset returns -1.
        /// </summary>
        protected virtual long GetPivotIndex()
        {
            if (double.IsNaN(m_virtualOffset))
            {
                m_virtualOffset = 0;
            }

            long totalItemsCount = GetCollectionItemsCount();

            if (m_virtualOffset >= totalItemsCount * SwipeSensitivityThreshold)
            {
                return totalItemsCount - 1;
            }
            else if (m_virtualOffset <= 1)
            {
                return 0;
            }
            else
            {
                return (int)Math.Round((m_virtualOffset - 1) / SwipeSensitivityThreshold);
            }
        }

        /// <summary>
        /// Centres two windows on the pivot: realized, (2M - 1) / 2 = M - 1 items per side (8 for
        /// 9), and visible, (M - 1) / 2 per side (4). Both are clamped to the item range; with no
        /// items the pivot clamps to -1 and both windows become empty (first 0, last -1). The
        /// collection is told where its realized items start and that at most 2M are needed.
        /// </summary>
        protected void UpdateVirtualisation()
        {
            long totalItemsCount = GetCollectionItemsCount();

            long previousIndexFocus = Math.Min(totalItemsCount - 1, Math.Max(0, GetPivotIndex()));

            int realizedItemsPerSide = (MaxVisibleItems * 2 - 1) / 2;
            long unclampedFirstRealizedIndex = previousIndexFocus - realizedItemsPerSide;
            long unclampedLastRealizedIndex = previousIndexFocus + realizedItemsPerSide;
            m_firstRealizedIndex = (unclampedFirstRealizedIndex < 0) ? 0 : unclampedFirstRealizedIndex;
            m_lastRealizedIndex = (unclampedLastRealizedIndex > (totalItemsCount - 1)) ? (totalItemsCount - 1) : unclampedLastRealizedIndex;
            if (Collection != null)
            {
                Collection.FirstRealizedItemIndex = m_firstRealizedIndex;
                Collection.MaxRealizedItemsCount = MaxVisibleItems * 2;
                Collection.HasBeenInitializedByView = true;
            }

            int visibleItemsPerSide = (MaxVisibleItems - 1) / 2;
            long unclampedFirstVisibleIndex = previousIndexFocus - visibleItemsPerSide;
            long unclampedLastVisibleIndex = previousIndexFocus + visibleItemsPerSide;
            m_firstVisibleIndex = (unclampedFirstVisibleIndex < 0) ? 0 : unclampedFirstVisibleIndex;
            m_lastVisibleIndex = (unclampedLastVisibleIndex > (totalItemsCount - 1)) ? (totalItemsCount - 1) : unclampedLastVisibleIndex;
        }

        /// <summary>
        /// 0 when no collection is set, which the coercion and the window maths treat as an empty
        /// carousel.
        /// </summary>
        protected virtual long GetCollectionItemsCount()
        {
            if (Collection != null)
            {
                return Collection.ItemsCount;
            }

            return 0;
        }

        /// <summary>
        /// Starts a quartic ease-in-out scroll from the current offset to index * threshold over
        /// RecenterTime. It falls back to a jump when the panel is hidden or not loaded, when the
        /// error is 10 pixels or less (target 600 with offset 605), or when RecenterTime is 0.05 ms
        /// or less. It needs both a Selector and a scroll owner and ignores negative indices.
        /// </summary>
        protected virtual void AnimateToItem(long index)
        {
            if (!DesignerProperties.GetIsInDesignMode(this) && index >= 0)
            {
                StopOffsetAnimation();

                if (m_parentSelector != null && m_refScrollOwner != null)
                {
                    double dNewScrollOffset = index * SwipeSensitivityThreshold;
                    double dOffsetError = Math.Abs(dNewScrollOffset - m_virtualOffset);

                    if (IsVisible && IsLoaded && dOffsetError > 10)
                    {
                        double dTimeInMilliseconds = RecenterTime;
                        if (dTimeInMilliseconds > 0.05)
                        {
                            QuarticEase quarticEaseAnimation = new QuarticEase();
                            quarticEaseAnimation.EasingMode = EasingMode.EaseInOut;

                            m_offsetAnimation = new DoubleAnimation(m_refScrollOwner.HorizontalOffset, dNewScrollOffset,
                                new Duration(TimeSpan.FromMilliseconds(dTimeInMilliseconds)));
                            m_offsetAnimation.EasingFunction = quarticEaseAnimation;
                            // Completion clears the running flag and then updates focus in
                            // OnOffsetAnimationCompleted.
                            m_offsetAnimation.Completed += OnOffsetAnimationCompleted;
                            SetIsOffsetAnimationRunning(true);
                            m_refScrollOwner.BeginAnimation(IFWScrollViewer.HorizontalScrollOffsetProperty, m_offsetAnimation);
                        }
                        else
                        {
                            GoToItemWithoutAnimation(index);
                        }
                    }
                    else
                    {
                        GoToItemWithoutAnimation(index);
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls straight to index * threshold + 1; the +1 cancels the -1 in GetPivotIndex and
        /// ArrangeOverride, so item 3 at threshold 200 lands at offset 601 with abscissa exactly 0.
        /// It raises AnimationEnded on every call, then refreshes selection and focus flags.
        /// </summary>
        private void GoToItemWithoutAnimation(long nItemIndex)
        {
            if (m_refScrollOwner != null)
            {
                double dNewScrollOffset = nItemIndex * SwipeSensitivityThreshold + 1;
                m_refScrollOwner.ScrollToHorizontalOffset(dNewScrollOffset);
                this.RaiseAnimationEndedEvent();
                UpdateFocusedItems();
            }
        }

        /// <summary>
        /// Freezes the scroll at its current animated position and clears the running flag, which
        /// raises AnimationEnded; it does nothing when no animation is held.
        /// </summary>
        protected virtual void StopOffsetAnimation()
        {
            if (m_offsetAnimation != null && m_refScrollOwner != null)
            {
                // Read before the animation is removed, since removal returns the property to its
                // base value and the animated position would be lost.
                double finalScrollOffset = m_refScrollOwner.HorizontalScrollOffset;
                //Supprime d'abord l'animation en spécifiant une valeur null,
                //c'est le seul moyen d'arrêter une animation en XAML sans lui fournir de valeur 'To' ou 'By' correctement
                m_refScrollOwner.BeginAnimation(IFWScrollViewer.HorizontalScrollOffsetProperty, null);

                //Réaffecte ensuite une valeur pour la propriété cible
                m_refScrollOwner.ScrollToHorizontalOffset(finalScrollOffset);

                m_offsetAnimation.Completed -= OnOffsetAnimationCompleted;
                m_offsetAnimation = null;
                SetIsOffsetAnimationRunning(false);
            }
        }

        /// <summary>
        /// Skipped while a scroll animation runs; otherwise selects the focused item's container
        /// and flags the containers near it as focused.
        /// </summary>
        public void UpdateFocusedItems()
        {
            if (IsOffsetAnimationRunning)
            {
                return;
            }

            if (m_parentSelector != null && FocusedCollectionItemIndex >= 0)
            {
                // Converts to a container index; the Math.Max keeps it at 0 or above when the
                // focused item lies before the realized window.
                m_parentSelector.SelectedIndex = Math.Max(0, (int)(FocusedCollectionItemIndex - m_firstRealizedIndex));
            }

            for (int i = 0; i < Children.Count; i++)
            {
                IFWAssetFlowContainerControl child = Children[i] as IFWAssetFlowContainerControl;
                if (child != null && child.Interface is IFWAbstractFocusedContainerVM)
                {
                    (child.Interface as IFWAbstractFocusedContainerVM).IsFocused =
                        FocusedCollectionItemIndex >= 0
                        && Math.Abs(i - (FocusedCollectionItemIndex - m_firstRealizedIndex)) <= NumberOfItemsInFocus / 2;
                }
            }
        }

        /// <summary>
        /// Ends the slide-in where it currently is and always re-enables hit testing on the scroll
        /// owner, even when no storyboard was running.
        /// </summary>
        protected virtual void StopInitialScrollEffect()
        {
            if (m_refAnimationForInitialScrollEffect != null)
            {
                // Stopping and removing the storyboard returns AnimatableOffset to the local value
                // set at the start (for example -1000), so the current value is saved and written
                // back.
                double finalAnimatableOffset = AnimatableOffset;

                m_refAnimationForInitialScrollEffect.Stop(this);
                m_refAnimationForInitialScrollEffect.Remove(this);
                m_refAnimationForInitialScrollEffect.Completed -= OnInitialScrollEffectAnimationCompleted;
                m_refAnimationForInitialScrollEffect = null;

                AnimatableOffset = finalAnimatableOffset;
                if (m_refScrollOwner != null)
                {
                    // Aligns the real scroll position with the offset the layout now shows.
                    m_refScrollOwner.ScrollToHorizontalOffset(finalAnimatableOffset);
                    InvalidateArrange();
                }

                SetIsInitialScrollEffectRunning(false);
            }

            if (m_refScrollOwner != null)
            {
                m_refScrollOwner.IsHitTestVisible = true;
            }
        }

        /// <summary>
        /// Halts any inertial movement on the scroll owner.
        /// </summary>
        protected virtual void StopFlick()
        {
            if (m_refScrollOwner != null)
            {
                m_refScrollOwner.StopFlick();
            }
        }

        /// <summary>
        /// Maps SoftMoveSpeed 0..1 linearly to a deceleration of 0.1 down to 0: the default 0.977
        /// gives 0.0023, and 1 removes deceleration entirely.
        /// </summary>
        protected void UpdatePanningDeceleration()
        {
            if (m_refScrollOwner != null)
            {
                double proposedDeceleration = -100000.0 * SoftMoveSpeed + c_dMAX_PANNING_DECELERATION_FOR_ZERO_INERTIA;
                double scaledDeceleration = proposedDeceleration / 1000000.0;
                ScrollViewer.SetPanningDeceleration(m_refScrollOwner, scaledDeceleration);
            }
        }
    }
}

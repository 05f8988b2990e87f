/*
 * Shows a grid of assets inside a scroll viewer that scrolls along the view model's Axis, where
 * the column or row order can be inverted. When a view model is attached, the control subscribes
 * to its axis, state and inversion events. When the template is ready, it finds the items host,
 * sets the starting scroll offset and watches the scroll viewer's IsScrolling property. Forward,
 * Backward and ScrollTo each run a storyboard that animates the scroll offset. When those
 * animations complete, or when a manual scroll ends, the control reports Scrolled, MovedForward or
 * MovedBackward and LastItemReached to the view model. It compares against m_dLastScrollOffset,
 * which is saved at the start of each scroll, and it defers work that needs layout through two
 * pending flags until the control is synchronized.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Common;
using SellaNex.Controls.Common;
using SellaNex.Controls.Containers;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.Notifiers;
using SellaNex.Styles.Strato.Controls;
using Microsoft.Surface.Presentation.Controls;
namespace SellaNex.Assets.Collections.CollectionViewControls
{
    /// <summary>
    /// Defines a control derived from the <see cref="IFWCollectionViewControl"/>,
    /// to display a grid of assets.<br />
    /// Use the property <see cref="InternalScrollViewer"/> to modify the internal
    /// scroll viewer, as the grid of asset is wrapped in a scroll viewer.<br />
    /// It provides an animation for the scrolling effect that is displayed when
    /// it's initialized.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWAssetGridCollectionViewVM))]
    [TemplatePart(Name = "PART_Background", Type = typeof(IFWStratoFrame))]
    public class IFWAssetGridCollectionViewControl : IFWAbstractWithoutFocusCollectionViewControl<IFWAssetGridCollectionViewVM>
    {
        /// <summary>
        /// Length in milliseconds of one leg of the initial scroll effect; the effect
        /// auto-reverses, so it lasts twice this value in total.
        /// </summary>
        public const double INITIAL_SCROLL_DURATION = 1000.0;
        /// <summary>
        /// Storyboard run by Backward; it is kept in a field so the next call or Dispose can stop
        /// it, and it is null when no backward scroll is running.
        /// </summary>
        protected Storyboard m_stbBackwardAnimation;
        protected Storyboard m_stbForwardAnimation;
        protected Storyboard m_stbScrollToAnimation;
        /// <summary>
        /// Storyboard for the auto-reversing scroll effect shown once the view is ready; it is null
        /// when the effect is not running.
        /// </summary>
        protected Storyboard m_stbInitialScrollEffect;
        /// <summary>
        /// Watches SurfaceScrollViewer.IsScrollingProperty on the internal scroll viewer, so
        /// OnIsScrollingPropertyChanged sees when a scroll starts and when it ends.
        /// </summary>
        protected IFWPropertyChangeNotifier m_refIsScrollingNotifier;
        /// <summary>
        /// Items host found below the internal scroll viewer; it is reset to null when the template
        /// parts are cleared.
        /// </summary>
        protected IFWAssetGridCollectionItemsHost m_refInternalPanel;
        /// <summary>
        /// Scroll offset on the current axis, recorded just before a scroll starts;
        /// NotifyLastItemReached and the direction checks compare the final offset against it.
        /// </summary>
        protected double m_dLastScrollOffset;
        /// <summary>
        /// Set when the initial scroll effect was requested before the scroll viewer was loaded or
        /// the control was synchronized; OnIsSynchronizedChanged starts the effect later and clears
        /// the flag.
        /// </summary>
        protected bool m_bHasToStartInitialScrollEffect;
        /// <summary>
        /// Set when the collection was empty at panel initialization, because the inverted start
        /// offset depends on the item count; OnIsSynchronizedChanged then runs
        /// InitializeScrollOffset.
        /// </summary>
        protected bool m_bHasToInitializeScrollOffset;
        protected IFWStratoFrame m_refPARTBackground;
        public override bool IsLoop
        {
            get
            {
                // The grid never wraps around, so its ends are real ends, which
                // NotifyLastItemReached relies on.
                return false;
            }
        }
        protected override void OnTypedInterfaceChanged(IFWAssetGridCollectionViewVM refOldValue,
                                                        IFWAssetGridCollectionViewVM refNewValue)
        {
            // Handlers are detached from the old view model before the base switch, so a replaced
            // view model no longer drives this control.
            if (refOldValue != null)
            {
                refOldValue.AxisChanged -= OnAssetViewOrientationChanged;
                refOldValue.StateChanged -= OnAssetViewVMStateChanged;
                refOldValue.InvertColumnsOrderChanged -= OnAssetViewInvertColumnsOrderChanged;
                refOldValue.InvertRowsOrderChanged -= OnAssetViewInvertRowsOrderChanged;
            }
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);
            if (refNewValue != null)
            {
                refNewValue.AxisChanged += OnAssetViewOrientationChanged;
                refNewValue.StateChanged += OnAssetViewVMStateChanged;
                refNewValue.InvertColumnsOrderChanged += OnAssetViewInvertColumnsOrderChanged;
                refNewValue.InvertRowsOrderChanged += OnAssetViewInvertRowsOrderChanged;
                // A newly attached view model may already be in its nominal state, so the initial
                // effect is tried at once instead of waiting for a state change.
                TryToStartScrollViewerAnimation();
            }
        }
        protected void OnAssetViewOrientationChanged(object sender, IFWPropertyChangedEventArgs<IFWAxis> args)
        {
            // Resets the scroll position to the logical start of the new axis. That is the far end
            // when the order is inverted: for example, an extent of 1000 and an actual size of 300
            // give an offset of 700. Any axis value other than Horizontal or Vertical throws.
            if (m_refInternalScrollViewer == null || TypedInterface == null) return;
            switch (args.NewValue)
            {
                case IFWAxis.Horizontal:
                    if (TypedInterface.InvertColumnsOrder)
                        m_refInternalScrollViewer.ScrollToHorizontalOffset(m_refInternalScrollViewer.ExtentWidth - m_refInternalScrollViewer.ActualWidth);
                    else
                        m_refInternalScrollViewer.ScrollToHorizontalOffset(0);
                    break;
                case IFWAxis.Vertical:
                    if (TypedInterface.InvertRowsOrder)
                        m_refInternalScrollViewer.ScrollToVerticalOffset(m_refInternalScrollViewer.ExtentHeight - m_refInternalScrollViewer.ActualHeight);
                    else
                        m_refInternalScrollViewer.ScrollToVerticalOffset(0);
                    break;
                default: throw new ArgumentOutOfRangeException();
            }
            // Buttons and feedback images are rotated to match the new axis only after the offset
            // has been reset.
            UpdateOrientation(TypedInterface);
        }
        protected void OnAssetViewInvertColumnsOrderChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Mirrors the horizontal offset so the same content stays in view after the column
            // order flips. For example, an extent of 1000, an offset of 100 and a viewport of 300
            // give 1000 - 100 - 300 = 600. Nothing moves when the axis is vertical.
            if (TypedInterface == null || m_refInternalScrollViewer == null) return;
            if (TypedInterface.Axis == IFWAxis.Horizontal)
            {
                if (args.NewValue)
                {
                    m_refInternalScrollViewer.ScrollToHorizontalOffset(m_refInternalScrollViewer.ExtentWidth -
                                                                       m_refInternalScrollViewer.ContentHorizontalOffset -
                                                                       m_refInternalScrollViewer.ViewportWidth);
                }
                else
                {
                    m_refInternalScrollViewer.ScrollToHorizontalOffset(m_refInternalScrollViewer.ExtentWidth -
                                                                       (m_refInternalScrollViewer.ContentHorizontalOffset +
                                                                        m_refInternalScrollViewer.ViewportWidth));
                }
            }
        }
        protected void OnAssetViewInvertRowsOrderChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Mirrors the vertical offset as extent minus offset minus viewport, so the same rows
            // stay visible after the row order flips. Nothing moves when the axis is horizontal.
            if (TypedInterface == null || m_refInternalScrollViewer == null) return;
            if (TypedInterface.Axis == IFWAxis.Vertical)
            {
                if (args.NewValue)
                {
                    m_refInternalScrollViewer.ScrollToVerticalOffset(m_refInternalScrollViewer.ExtentHeight -
                                                                     m_refInternalScrollViewer.ContentVerticalOffset -
                                                                     m_refInternalScrollViewer.ViewportHeight);
                }
                else
                {
                    m_refInternalScrollViewer.ScrollToVerticalOffset(m_refInternalScrollViewer.ExtentHeight -
                                                                     (m_refInternalScrollViewer.ContentVerticalOffset +
                                                                      m_refInternalScrollViewer.ViewportHeight));
                }
            }
        }
        /// <summary>
        /// A state change may mean the view model has just become nominal, which is the only state
        /// in which the initial effect starts.
        /// </summary>
        protected void OnAssetViewVMStateChanged(object sender, IFWPropertyChangedEventArgs<SellaNex.Assets.States.IFWAbstractStateVM> args)
        {
            TryToStartScrollViewerAnimation();
        }
        protected override void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            base.OnScrollChanged(sender, e);
            // The previous and next buttons are re-evaluated after every scroll change, so that
            // their enabled state follows the current offset.
            UpdateNavigationButtonStates();
        }
        /// <summary>
        /// Raises LastItemReached only when a scroll moves onto the logical end, not while the view
        /// stays there. With a normal order, an extent of 1000 and an actual width of 300 give an
        /// end of 700. An offset of 699.6 rounds up to 700, so with a previous offset of 400 the
        /// event is raised; with a previous offset of 700 it is not. With an inverted order the end
        /// is offset 0, and Floor absorbs fractional offsets just above zero.
        /// </summary>
        protected void NotifyLastItemReached()
        {
            if (TypedInterface == null) return;
            bool bScrollToEnd = false;
            double dOffset = TypedInterface.Axis == IFWAxis.Horizontal
                                 ? m_refInternalScrollViewer.HorizontalOffset
                                 : m_refInternalScrollViewer.VerticalOffset;
            switch (TypedInterface.Axis)
            {
                case IFWAxis.Horizontal:
                    if (TypedInterface.InvertColumnsOrder)
                    {
                        double dBeginning = 0;
                        bScrollToEnd = Math.Floor(dOffset) <= dBeginning &&
                                       m_dLastScrollOffset > dBeginning;
                    }
                    else
                    {
                        double dEnd = m_refInternalScrollViewer.ExtentWidth - m_refInternalScrollViewer.ActualWidth;
                        bScrollToEnd = Math.Ceiling(dOffset) >= dEnd && m_dLastScrollOffset < dEnd;
                    }
                    break;
                case IFWAxis.Vertical:
                    if (TypedInterface.InvertRowsOrder)
                    {
                        double dBeginning = 0;
                        bScrollToEnd = Math.Floor(dOffset) <= dBeginning &&
                                       m_dLastScrollOffset > dBeginning;
                    }
                    else
                    {
                        double dEnd = m_refInternalScrollViewer.ExtentHeight - m_refInternalScrollViewer.ActualHeight;
                        bScrollToEnd = Math.Ceiling(dOffset) >= dEnd && m_dLastScrollOffset < dEnd;
                    }
                    break;
            }
            if (bScrollToEnd)
                TypedInterface.RaiseLastItemReached();
        }
        /// <summary>
        /// Must run before a scroll begins, because the completion and scroll-end handlers compare
        /// the new offset against this saved value. It needs both TypedInterface and the internal
        /// scroll viewer to be set.
        /// </summary>
        protected void SaveLastScrollOffset()
        {
            m_dLastScrollOffset = TypedInterface.Axis == IFWAxis.Horizontal
                                      ? m_refInternalScrollViewer.HorizontalOffset
                                      : m_refInternalScrollViewer.VerticalOffset;
        }
        protected virtual void OnIsScrollingPropertyChanged(object sender, IFWValueChangedEventArgs e)
        {
            // A true value marks the start of a manual scroll and saves the offset. A false value
            // marks the end: the scroll is reported, the end check runs, and then the direction is
            // reported from the change in offset.
            bool bIsScrolling = (bool)e.NewValue;
            if (TypedInterface != null && m_refInternalScrollViewer != null)
            {
                if (bIsScrolling)
                {
                    SaveLastScrollOffset();
                }
                else
                {
                    TypedInterface.RaiseScrolled();
                    NotifyLastItemReached();
                    if (TypedInterface.Axis == IFWAxis.Horizontal)
                    {
                        // A decrease in offset reports a backward move and an increase reports a
                        // forward move; an unchanged offset reports neither. The comparison uses
                        // raw offsets, so with an inverted order a forward report means the offset
                        // grew, not that the view moved toward the logical end.
                        if (m_refInternalScrollViewer.HorizontalOffset < m_dLastScrollOffset)
                        {
                            TypedInterface.RaiseMovedBackward();
                        }
                        else if (m_refInternalScrollViewer.HorizontalOffset > m_dLastScrollOffset)
                        {
                            TypedInterface.RaiseMovedForward();
                        }
                    }
                    else
                    {
                        if (m_refInternalScrollViewer.VerticalOffset < m_dLastScrollOffset)
                        {
                            TypedInterface.RaiseMovedBackward();
                        }
                        else if (m_refInternalScrollViewer.VerticalOffset > m_dLastScrollOffset)
                        {
                            TypedInterface.RaiseMovedForward();
                        }
                    }
                }
            }
        }
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // A new control size changes how many cells fit, so the items host is told to measure
            // and arrange again.
            if (m_refInternalPanel != null)
            {
                m_refInternalPanel.InvalidateMeasure();
                m_refInternalPanel.InvalidateArrange();
            }
        }
        
        /// <summary>
        /// Empty on purpose, so the base class's virtualization settings are not applied to this
        /// grid.
        /// </summary>
        protected override void InitializeCollectionVirtualizationProperties(){ }
        protected override void GetTemplateParts()
        {
            base.GetTemplateParts();
            m_refPARTBackground = (IFWStratoFrame)GetTemplateChild("PART_Background");
        }
        protected override void ClearTemplateParts()
        {
            base.ClearTemplateParts();
            m_refPARTBackground = null;
            // The items host lives inside the template, so its reference is dropped together with
            // the template parts and is found again in InitializeInternalPanel.
            m_refInternalPanel = null;
        }
        protected override void InitializeTemplatePartsFromAssetViewVM(IFWAssetGridCollectionViewVM refAssetViewVM)
        {
            // The orientation is applied before the base initialization, so the buttons and
            // feedback already match the axis when the base sets them up.
            UpdateOrientation(refAssetViewVM);
            base.InitializeTemplatePartsFromAssetViewVM(refAssetViewVM);
        }
        protected override void InitializeInternalPanel()
        {
            if (m_refInternalScrollViewer != null)
            {
                // The items host is searched for among the scroll viewer's descendants, so it can
                // only be found once the scroll viewer's template has been applied.
                m_refInternalPanel = IFWVisualHelper.FindDescendants<IFWAssetGridCollectionItemsHost>(m_refInternalScrollViewer);
                if (TypedInterface != null && Collection != null)
                {
                    // With no items, the inverted start offset cannot be computed, so the work is
                    // deferred to OnIsSynchronizedChanged.
                    if (Collection.ItemsCount == 0)
                    {
                        m_bHasToInitializeScrollOffset = true;
                    }
                    else
                    {
                        InitializeScrollOffset();
                    }
                }
                TryToStartScrollViewerAnimation();
                // A new notifier is created here, so IsScrolling changes are observed only after
                // the internal panel has been initialized.
                m_refIsScrollingNotifier = new IFWPropertyChangeNotifier(m_refInternalScrollViewer, SurfaceScrollViewer.IsScrollingProperty);
                m_refIsScrollingNotifier.ValueChanged += OnIsScrollingPropertyChanged;
            }
        }
        /// <summary>
        /// Places the view at its logical start. With an inverted column order the start is the
        /// right end. For example, 25 items in 3 rows need ceil(25 / 3) = 9 columns; at an item
        /// width of 100 and a spacing of 10 that is 990, so an actual width of 400 gives an offset
        /// of 590. The vertical case uses Columns, ItemHeight and ActualHeight in the same way.
        /// </summary>
        protected void InitializeScrollOffset()
        {
            if (m_refInternalScrollViewer == null || TypedInterface == null || m_refInternalScrollViewer == null)
                return;
            if (TypedInterface.Axis == IFWAxis.Horizontal)
            {
                if (TypedInterface.InvertColumnsOrder)
                {
                    double dWidth = Math.Ceiling((double)Collection.ItemsCount / TypedInterface.Rows) *
                                    (TypedInterface.ItemWidth + TypedInterface.ItemSpacing);
                    m_refInternalScrollViewer.HorizontalScrollOffset = dWidth - m_refInternalScrollViewer.ActualWidth;
                }
                else
                {
                    m_refInternalScrollViewer.HorizontalScrollOffset = 0;
                }
            }
            else
            {
                if (TypedInterface.InvertRowsOrder)
                {
                    double dHeight = Math.Ceiling((double)Collection.ItemsCount / TypedInterface.Columns) *
                                     (TypedInterface.ItemHeight + TypedInterface.ItemSpacing);
                    m_refInternalScrollViewer.VerticalScrollOffset = dHeight - m_refInternalScrollViewer.ActualHeight;
                }
                else
                {
                    m_refInternalScrollViewer.VerticalScrollOffset = 0;
                }
            }
            // Asks for a new arrange pass after the offset is set.
            InvalidateArrange();
        }

        protected override void UpdateVisualStates(bool bUseTransition)
        {
            base.UpdateVisualStates(bUseTransition);
            if (TypedInterface != null)
            {
                // The template is expected to define the Horizontal and Vertical visual states; an
                // axis that is neither leaves the current state unchanged.
                if (TypedInterface.Axis == IFWAxis.Horizontal)
                    VisualStateManager.GoToState(this, "Horizontal", bUseTransition);
                else if (TypedInterface.Axis == IFWAxis.Vertical)
                    VisualStateManager.GoToState(this, "Vertical", bUseTransition);
            }
        }
        protected override void OnPARTPreviousBtnClick(object sender, RoutedEventArgs e)
        {
            if (TypedInterface == null) return;
            // With a normal order the previous button scrolls backward. With an inverted order on
            // the current axis the logical start is at the far end, so the two directions swap and
            // the previous button calls Forward.
            if (TypedInterface.Axis == IFWAxis.Horizontal && !TypedInterface.InvertColumnsOrder ||
                TypedInterface.Axis == IFWAxis.Vertical && !TypedInterface.InvertRowsOrder)
            {
                Backward();
            }
            else
            {
                Forward();
            }
        }
        protected override void OnPARTNextBtnClick(object sender, RoutedEventArgs e)
        {
            if (TypedInterface == null) return;
            // This mirrors OnPARTPreviousBtnClick: the next button calls Forward, except on an
            // inverted axis where it calls Backward.
            if (TypedInterface.Axis == IFWAxis.Horizontal && !TypedInterface.InvertColumnsOrder ||
                TypedInterface.Axis == IFWAxis.Vertical && !TypedInterface.InvertRowsOrder)
            {
                Forward();
            }
            else
            {
                Backward();
            }
        }
        protected override void UpdateCaptureThiefProperties()
        {
            if (m_refInternalScrollViewer == null || TypedInterface == null) return;
            // Lets a parent take over the touch capture, restricted to the orientation that
            // matches the scrolling axis.
            IFWCaptureThief.SetAllowsParentToStealCapture(m_refInternalScrollViewer, true);
            if (TypedInterface.Axis == IFWAxis.Vertical)
            {
                IFWCaptureThief.SetParentStealCaptureOrientation(m_refInternalScrollViewer, IFWOrientation.Vertical);
            }
            else
            {
                IFWCaptureThief.SetParentStealCaptureOrientation(m_refInternalScrollViewer, IFWOrientation.Horizontal);
            }
        }
        
        protected virtual void UpdateOrientation(IFWAssetGridCollectionViewVM refAssetViewVM)
        {
            // Along the horizontal axis the arrow images keep their angle and the previous arrow
            // is mirrored left to right. Along the vertical axis both images are rotated by 90 and
            // the previous arrow is mirrored top to bottom. Nothing is done until the list part
            // exists.
            if (m_refPARTList == null || refAssetViewVM == null) return;
            if (refAssetViewVM.Axis == IFWAxis.Horizontal)
            {
                if (m_refPARTNextBtn != null) m_refPARTNextBtn.ImageRotationAngle = 0;
                if (m_refPARTPreviousBtn != null)
                {
                    m_refPARTPreviousBtn.ImageRotationAngle = 0;
                    m_refPARTPreviousBtn.HorizontalMirrorImage = true;
                    m_refPARTPreviousBtn.VerticalMirrorImage = false;
                }
                // The manipulation feedback image is replaced only when the part is an
                // IFWStratoFeedback.
                if (m_refPARTManipulationFeedback is IFWStratoFeedback)
                    (m_refPARTManipulationFeedback as IFWStratoFeedback).Content =
                        new Image
                        {
                            Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/SellaNexAssets028;Component/Resources/Feedbacks/feedbackNavigationH.png"))
                        };
            }
            else
            {
                if (m_refPARTNextBtn != null)
                    m_refPARTNextBtn.ImageRotationAngle = 90;
                if (m_refPARTPreviousBtn != null)
                {
                    m_refPARTPreviousBtn.ImageRotationAngle = 90;
                    m_refPARTPreviousBtn.HorizontalMirrorImage = false;
                    m_refPARTPreviousBtn.VerticalMirrorImage = true;
                }
                if (m_refPARTManipulationFeedback is IFWStratoFeedback)
                    (m_refPARTManipulationFeedback as IFWStratoFeedback).Content =
                        new Image
                        {
                            Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/SellaNexAssets028;Component/Resources/Feedbacks/feedbackNavigationV.png"))
                        };
            }
            // Rotating the images can change the size the control needs, so the layout is measured
            // again.
            InvalidateMeasure();
        }
        protected override void OnIsSynchronizedChanged(bool oldIsSynchronized, bool newIsSynchronized)
        {
            base.OnIsSynchronizedChanged(oldIsSynchronized, newIsSynchronized);
            if (newIsSynchronized && (m_bHasToStartInitialScrollEffect || m_bHasToInitializeScrollOffset))
            {
                // The flag is copied and cleared before dispatching, so a second synchronization
                // before the callback runs cannot queue the effect twice. The offset flag, by
                // contrast, is read when the callback runs.
                bool bHasToStartInitialScrollEffect = m_bHasToStartInitialScrollEffect;
                m_bHasToStartInitialScrollEffect = false;
                // Loaded priority runs the callback after layout, so the extent and actual sizes
                // used by InitializeScrollOffset and StartIdleAnimation are current.
                Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new ThreadStart(() =>
                {
                    if (m_bHasToInitializeScrollOffset)
                    {
                        m_bHasToInitializeScrollOffset = false;
                        InitializeScrollOffset();
                    }
                    // The offset is set before the effect starts, because the effect animates from
                    // the current offset.
                    if (bHasToStartInitialScrollEffect)
                        StartIdleAnimation();
                }));
            }
        }
        protected override void InitializeInternalScrollViewer()
        {
            // Initializing the scroll viewer waits until the list part is loaded, because its
            // inner scroll viewer exists only then. If there is no list part, the base method runs
            // at once.
            if (m_refPARTList == null || m_refPARTList.IsLoaded)
                base.InitializeInternalScrollViewer();
        }
        protected virtual void TryToStartScrollViewerAnimation()
        {
            if (m_refInternalScrollViewer == null || TypedInterface == null ||
                (TypedInterface != null && !TypedInterface.InitialScrollEffect)) return;
            if (TypedInterface.State is SellaNex.Assets.States.IFWNominalStateVM)
            {
                if (m_refInternalScrollViewer.IsLoaded && IsSynchronized)
                {
                    StartIdleAnimation();
                }
                else
                {
                    m_bHasToStartInitialScrollEffect = true;
                }
            }
        }
        protected void StartIdleAnimation()
        {
            if (m_refInternalScrollViewer != null && TypedInterface != null)
            {
                // Any running effect is stopped before a new one is built, so two storyboards
                // never compete for the scroll offset.
                CleanUpIdleAnimation();
                m_stbInitialScrollEffect = new Storyboard();
                m_stbInitialScrollEffect.Completed += OnInitialScrollEffectCompleted;
                var ani = new DoubleAnimation
                {
                    Duration = TimeSpan.FromMilliseconds(INITIAL_SCROLL_DURATION),
                    AutoReverse = true
                };
                if (TypedInterface.Axis == IFWAxis.Horizontal)
                {
                    ani.From = m_refInternalScrollViewer.HorizontalScrollOffset;
                    int nOrderFactor = 1;
                    if (TypedInterface.InvertColumnsOrder)
                        nOrderFactor = -1;
                    // Scrolls ScrollBy items away from the start and back. For example, an item
                    // width of 100, a spacing of 10 and a ScrollBy of 2 move the view by 220, or
                    // by -220 when the column order is inverted, since the inverted start is the
                    // far end.
                    ani.To = ani.From + nOrderFactor * (TypedInterface.ItemWidth + TypedInterface.ItemSpacing) *
                             TypedInterface.ScrollBy;
                    Storyboard.SetTargetProperty(ani, new PropertyPath(IFWScrollViewer.HorizontalScrollOffsetProperty));
                }
                else if (TypedInterface.Axis == IFWAxis.Vertical)
                {
                    ani.From = m_refInternalScrollViewer.VerticalScrollOffset;
                    int nOrderFactor = 1;
                    if (TypedInterface.InvertRowsOrder)
                        nOrderFactor = -1;
                    ani.To = ani.From + nOrderFactor * (TypedInterface.ItemHeight + TypedInterface.ItemSpacing) *
                             TypedInterface.ScrollBy;
                    Storyboard.SetTargetProperty(ani, new PropertyPath(IFWScrollViewer.VerticalScrollOffsetProperty));
                }
                // Keeps IsAnimating true for the whole 2000 ms, covering both the forward leg and
                // the auto-reversed leg of the offset animation.
                var animatingAni = new BooleanAnimationUsingKeyFrames { Duration = TimeSpan.FromMilliseconds(INITIAL_SCROLL_DURATION * 2) };
                animatingAni.KeyFrames.Add(new DiscreteBooleanKeyFrame(true, KeyTime.FromPercent(0.0)));
                animatingAni.KeyFrames.Add(new DiscreteBooleanKeyFrame(false, KeyTime.FromPercent(1.0)));
                Storyboard.SetTargetProperty(animatingAni, new PropertyPath(IFWStratoScrollViewer.IsAnimatingProperty));
                var ease = new QuadraticEase { EasingMode = EasingMode.EaseInOut };
                ani.EasingFunction = ease;
                m_stbInitialScrollEffect.Children.Add(ani);
                m_stbInitialScrollEffect.Children.Add(animatingAni);
                // The storyboard is begun as controllable, so the cleanup methods can later call
                // Stop and Remove on the same scroll viewer.
                m_stbInitialScrollEffect.Begin(m_refInternalScrollViewer, true);
            }
        }
        protected void OnInitialScrollEffectCompleted(object sender, EventArgs e)
        {
            CleanUpIdleAnimation();
            // The pending flag is cleared so that a later synchronization does not play the effect
            // again.
            m_bHasToStartInitialScrollEffect = false;
        }
        protected void CleanUpIdleAnimation()
        {
            if (m_stbInitialScrollEffect != null)
            {
                // The Completed handler is detached before Stop, so stopping a storyboard early
                // never runs the completion logic. Stop and Remove then detach the storyboard's
                // clocks from the scroll viewer.
                m_stbInitialScrollEffect.Completed -= OnInitialScrollEffectCompleted;
                if (m_refInternalScrollViewer != null)
                {
                    m_stbInitialScrollEffect.Stop(m_refInternalScrollViewer);
                    m_stbInitialScrollEffect.Remove(m_refInternalScrollViewer);
                }
                m_stbInitialScrollEffect = null;
            }
        }
        protected void CleanUpBackwardAnimation()
        {
            if (m_stbBackwardAnimation != null)
            {
                m_stbBackwardAnimation.Completed -= OnBackwardAnimationCompleted;
                if (m_refInternalScrollViewer != null)
                {
                    m_stbBackwardAnimation.Stop(m_refInternalScrollViewer);
                    m_stbBackwardAnimation.Remove(m_refInternalScrollViewer);
                }
                m_stbBackwardAnimation = null;
            }
        }
        protected void CleanUpForwardAnimation()
        {
            if (m_stbForwardAnimation != null)
            {
                m_stbForwardAnimation.Completed -= OnForwardAnimationCompleted;
                if (m_refInternalScrollViewer != null)
                {
                    m_stbForwardAnimation.Stop(m_refInternalScrollViewer);
                    m_stbForwardAnimation.Remove(m_refInternalScrollViewer);
                }
                m_stbForwardAnimation = null;
            }
        }
        protected void CleanUpScrollToAnimation()
        {
            if (m_stbScrollToAnimation != null)
            {
                m_stbScrollToAnimation.Completed -= OnScrollToAnimationCompleted;
                if (m_refInternalScrollViewer != null)
                {
                    m_stbScrollToAnimation.Stop(m_refInternalScrollViewer);
                    m_stbScrollToAnimation.Remove(m_refInternalScrollViewer);
                }
                m_stbScrollToAnimation = null;
            }
        }
        /// <summary>
        /// The storyboard is cleaned up before the events are raised, so a handler that calls
        /// Backward again can start a fresh animation. NotifyLastItemReached compares against the
        /// offset saved when the animation started.
        /// </summary>
        protected void OnBackwardAnimationCompleted(object sender, EventArgs e)
        {
            CleanUpBackwardAnimation();
            if (TypedInterface != null)
            {
                TypedInterface.RaiseScrolled();
                TypedInterface.RaiseMovedBackward();
                NotifyLastItemReached();
            }
        }
        protected void OnForwardAnimationCompleted(object sender, EventArgs e)
        {
            CleanUpForwardAnimation();
            if (TypedInterface != null)
            {
                TypedInterface.RaiseScrolled();
                TypedInterface.RaiseMovedForward();
                NotifyLastItemReached();
            }
        }
        /// <summary>
        /// A ScrollTo jump reports only Scrolled and the end check; it does not report a direction.
        /// </summary>
        protected void OnScrollToAnimationCompleted(object sender, EventArgs e)
        {
            CleanUpScrollToAnimation();
            if (TypedInterface != null)
            {
                TypedInterface.RaiseScrolled();
                NotifyLastItemReached();
            }
        }
        /// <summary>
        /// Animates one step of ScrollBy items toward a lower offset over 500 ms, or toward a
        /// higher offset when the axis order is inverted. For example, from an offset of 440 with
        /// an item width of 100, a spacing of 10 and a ScrollBy of 2, the target is 220, or 660
        /// when inverted. The animation starts from HorizontalOffset, the viewer's actual offset.
        /// </summary>
        public override void Backward()
        {
            if (m_refInternalScrollViewer != null && TypedInterface != null)
            {
                CleanUpBackwardAnimation();
                m_stbBackwardAnimation = new Storyboard();
                m_stbBackwardAnimation.Completed += OnBackwardAnimationCompleted;
                var ani = new DoubleAnimation { Duration = TimeSpan.FromMilliseconds(500) };
                if (TypedInterface.Axis == IFWAxis.Horizontal)
                {
                    ani.From = m_refInternalScrollViewer.HorizontalOffset;
                    int nOrderFactor = 1;
                    if (TypedInterface.InvertColumnsOrder)
                        nOrderFactor = -1;
                    ani.To = m_refInternalScrollViewer.HorizontalOffset -
                             (nOrderFactor * (TypedInterface.ItemWidth + TypedInterface.ItemSpacing) * TypedInterface.ScrollBy);
                    Storyboard.SetTargetProperty(ani, new PropertyPath(IFWScrollViewer.HorizontalScrollOffsetProperty));
                }
                else if (TypedInterface.Axis == IFWAxis.Vertical)
                {
                    ani.From = m_refInternalScrollViewer.VerticalOffset;
                    int nOrderFactor = 1;
                    if (TypedInterface.InvertRowsOrder)
                        nOrderFactor = -1;
                    ani.To = m_refInternalScrollViewer.VerticalOffset -
                             (nOrderFactor * (TypedInterface.ItemHeight + TypedInterface.ItemSpacing) * TypedInterface.ScrollBy);
                    Storyboard.SetTargetProperty(ani, new PropertyPath(IFWScrollViewer.VerticalScrollOffsetProperty));
                }
                var ease = new QuadraticEase { EasingMode = EasingMode.EaseInOut };
                ani.EasingFunction = ease;
                var animatingAni = new BooleanAnimationUsingKeyFrames { Duration = TimeSpan.FromMilliseconds(500) };
                animatingAni.KeyFrames.Add(new DiscreteBooleanKeyFrame(true, KeyTime.FromPercent(0.0)));
                animatingAni.KeyFrames.Add(new DiscreteBooleanKeyFrame(false, KeyTime.FromPercent(1.0)));
                Storyboard.SetTargetProperty(animatingAni, new PropertyPath(IFWStratoScrollViewer.IsAnimatingProperty));
                m_stbBackwardAnimation.Children.Add(ani);
                m_stbBackwardAnimation.Children.Add(animatingAni);
                // The offset is saved just before the storyboard begins, so the completion handler
                // can detect arrival at the end.
                SaveLastScrollOffset();
                m_stbBackwardAnimation.Begin(m_refInternalScrollViewer, true);
            }
        }
        /// <summary>
        /// The same as Backward with the sign reversed: it adds ScrollBy steps of item size plus
        /// spacing, and subtracts them when the order is inverted.
        /// </summary>
        public override void Forward()
        {
            if (m_refInternalScrollViewer != null && TypedInterface != null)
            {
                CleanUpForwardAnimation();
                m_stbForwardAnimation = new Storyboard();
                m_stbForwardAnimation.Completed += OnForwardAnimationCompleted;
                var ani = new DoubleAnimation { Duration = TimeSpan.FromMilliseconds(500) };
                if (TypedInterface.Axis == IFWAxis.Horizontal)
                {
                    ani.From = m_refInternalScrollViewer.HorizontalOffset;
                    int nOrderFactor = 1;
                    if (TypedInterface.InvertColumnsOrder)
                        nOrderFactor = -1;
                    ani.To = m_refInternalScrollViewer.HorizontalOffset +
                             (nOrderFactor * (TypedInterface.ItemWidth + TypedInterface.ItemSpacing) * TypedInterface.ScrollBy);
                    Storyboard.SetTargetProperty(ani, new PropertyPath(IFWScrollViewer.HorizontalScrollOffsetProperty));
                }
                else if (TypedInterface.Axis == IFWAxis.Vertical)
                {
                    ani.From = m_refInternalScrollViewer.VerticalOffset;
                    int nOrderFactor = 1;
                    if (TypedInterface.InvertRowsOrder)
                        nOrderFactor = -1;
                    ani.To = m_refInternalScrollViewer.VerticalOffset +
                             (nOrderFactor * (TypedInterface.ItemHeight + TypedInterface.ItemSpacing) * TypedInterface.ScrollBy);
                    Storyboard.SetTargetProperty(ani, new PropertyPath(IFWScrollViewer.VerticalScrollOffsetProperty));
                }
                var ease = new QuadraticEase { EasingMode = EasingMode.EaseInOut };
                ani.EasingFunction = ease;
                var animatingAni = new BooleanAnimationUsingKeyFrames { Duration = TimeSpan.FromMilliseconds(500) };
                animatingAni.KeyFrames.Add(new DiscreteBooleanKeyFrame(true, KeyTime.FromPercent(0.0)));
                animatingAni.KeyFrames.Add(new DiscreteBooleanKeyFrame(false, KeyTime.FromPercent(1.0)));
                Storyboard.SetTargetProperty(animatingAni, new PropertyPath(IFWStratoScrollViewer.IsAnimatingProperty));
                m_stbForwardAnimation.Children.Add(ani);
                m_stbForwardAnimation.Children.Add(animatingAni);
                SaveLastScrollOffset();
                m_stbForwardAnimation.Begin(m_refInternalScrollViewer, true);
            }
        }
        public override void ScrollTo(int nIndex)
        {
            if (m_refInternalScrollViewer != null && TypedInterface != null)
            {
                // nIndex is 1-based and must lie between 1 and ItemsCount; it is decremented to a
                // 0-based position before any layout math.
                if (nIndex > 0 && nIndex <= Collection.ItemsCount)
                {
                    nIndex--;
                    CleanUpScrollToAnimation();
                    m_stbScrollToAnimation = new Storyboard();
                    m_stbScrollToAnimation.Completed += OnScrollToAnimationCompleted;
                    var ani = new DoubleAnimation { Duration = TimeSpan.FromMilliseconds(500) };
                    if (TypedInterface.Axis == IFWAxis.Horizontal)
                    {
                        ani.From = m_refInternalScrollViewer.HorizontalOffset;
                        // Items fill each column across the rows, so the target column is the
                        // 0-based index divided by Rows. For example, index 7 becomes 6, and with
                        // Rows 3 that is column 2, so the offset is 2 × (100 + 10) = 220 at an
                        // item width of 100 and a spacing of 10. When inverted, the column is
                        // counted from the far end: extent − 220 − 110.
                        long lStep = nIndex / TypedInterface.Rows;
                        double dValue = lStep * (TypedInterface.ItemWidth + TypedInterface.ItemSpacing);
                        if (TypedInterface.InvertColumnsOrder)
                            dValue = m_refInternalScrollViewer.ExtentWidth - dValue -
                                     (TypedInterface.ItemWidth + TypedInterface.ItemSpacing);
                        // The target is clamped to the range from 0 to the extent; it is not
                        // reduced by the viewport size.
                        if (dValue < 0)
                            dValue = 0;
                        if (dValue > m_refInternalScrollViewer.ExtentWidth)
                            dValue = m_refInternalScrollViewer.ExtentWidth;
                        ani.To = dValue;
                        Storyboard.SetTargetProperty(ani, new PropertyPath(IFWScrollViewer.HorizontalScrollOffsetProperty));
                    }
                    else if (TypedInterface.Axis == IFWAxis.Vertical)
                    {
                        ani.From = m_refInternalScrollViewer.VerticalOffset;
                        // Same as the horizontal case, with rows: the 0-based index divided by
                        // Columns gives the row, which is scaled by item height plus spacing and
                        // mirrored from the extent when the row order is inverted.
                        long lStep = nIndex / TypedInterface.Columns;
                        double dValue = lStep * (TypedInterface.ItemHeight + TypedInterface.ItemSpacing);
                        if (TypedInterface.InvertRowsOrder)
                            dValue = m_refInternalScrollViewer.ExtentHeight - dValue -
                                     (TypedInterface.ItemHeight + TypedInterface.ItemSpacing);
                        if (dValue < 0)
                            dValue = 0;
                        if (dValue > m_refInternalScrollViewer.ExtentHeight)
                            dValue = m_refInternalScrollViewer.ExtentHeight;
                        ani.To = dValue;
                        Storyboard.SetTargetProperty(ani, new PropertyPath(IFWScrollViewer.VerticalScrollOffsetProperty));
                    }
                    var ease = new QuadraticEase { EasingMode = EasingMode.EaseInOut };
                    ani.EasingFunction = ease;
                    var animatingAni = new BooleanAnimationUsingKeyFrames { Duration = TimeSpan.FromMilliseconds(500) };
                    animatingAni.KeyFrames.Add(new DiscreteBooleanKeyFrame(true, KeyTime.FromPercent(0.0)));
                    animatingAni.KeyFrames.Add(new DiscreteBooleanKeyFrame(false, KeyTime.FromPercent(1.0)));
                    Storyboard.SetTargetProperty(animatingAni, new PropertyPath(IFWStratoScrollViewer.IsAnimatingProperty));
                    m_stbScrollToAnimation.Children.Add(ani);
                    m_stbScrollToAnimation.Children.Add(animatingAni);
                    SaveLastScrollOffset();
                    m_stbScrollToAnimation.Begin(m_refInternalScrollViewer, true);
                }
                else
                {
                    // An index out of range logs an error and does nothing else; the current
                    // scroll position and any running animations are left unchanged.
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "ScrollTo: the index '" + nIndex + "' is invalid !");
                }
            }
        }
        
        public override void Dispose()
        {
            // All four storyboards are stopped and detached from the scroll viewer before the base
            // disposal runs, so no Completed handler fires on a disposed control.
            CleanUpForwardAnimation();
            CleanUpBackwardAnimation();
            CleanUpScrollToAnimation();
            CleanUpIdleAnimation();
            base.Dispose();
        }
    }
}

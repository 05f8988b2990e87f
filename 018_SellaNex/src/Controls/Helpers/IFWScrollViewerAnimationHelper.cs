/*
 * Animates a ScrollViewer's horizontal and vertical offsets so that a chosen descendant element,
 * or a given offset, scrolls smoothly into view. A caller sets ScrollViewerToAnimate, then calls
 * AnimateToVisual, AnimateToHorizontalOffset or AnimateToVerticalOffset. Each of these first calls
 * StopAnimation, then builds one DoubleAnimation per axis whose length comes from the distance,
 * AnimationSpeed and MinAnimationDuration. When the viewer is an IFWScrollViewer, the animations
 * run on its scroll-offset properties; otherwise they run on this helper's CurrentOffsetX/Y, whose
 * change callbacks push each frame into the viewer. Two completion flags, shared by the start
 * methods and the Completed handlers, decide when both axes are done; at that point
 * IsAnimationRunning is cleared, focus may be moved and AnimationCompleted is raised.
 */
using SellaNex.Controls.Containers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SellaNex.Controls.Helpers
{
    /// <summary>
    /// Derives from UIElement so that its own dependency properties can be animated through
    /// UIElement.BeginAnimation.
    /// </summary>
    public class IFWScrollViewerAnimationHelper : UIElement, IDisposable
    {
        /// <summary>
        /// Animation currently driving the horizontal offset, or null when none is active; it is
        /// kept so that StopAnimation and the completion handler can detach its Completed handler.
        /// </summary>
        private DoubleAnimation m_animationX;
        /// <summary>
        /// Vertical counterpart of m_animationX.
        /// </summary>
        private DoubleAnimation m_animationY;
        /// <summary>
        /// True when the horizontal axis needs no more work: either no X animation was started or
        /// its Completed handler has run. The completion handler for one axis finishes the whole
        /// operation only when the other axis's flag is also true.
        /// </summary>
        private bool m_xAnimationCompleted;
        private bool m_yAnimationCompleted;
        /// <summary>
        /// Focus request stored by AnimateToVisual and read by the completion handlers; the
        /// offset-only methods leave it unchanged, so a request from an earlier AnimateToVisual
        /// call still applies to their animations.
        /// </summary>
        private bool m_bGiveFocusWhenAnimationCompleted = false;

        #region Dependency Properties

        /// <summary>
        /// Read-only to outside callers; only this class and subclasses set it through
        /// SetLastTargettedVisual, and the completion handlers focus it.
        /// </summary>
        private static readonly DependencyPropertyKey LastTargettedVisualPropertyKey = DependencyProperty.RegisterReadOnly("LastTargettedVisual", typeof(FrameworkElement), typeof(IFWScrollViewerAnimationHelper), new FrameworkPropertyMetadata(null, OnLastTargettedVisualChanged));
        public static readonly DependencyProperty LastTargettedVisualProperty = LastTargettedVisualPropertyKey.DependencyProperty;
        public FrameworkElement LastTargettedVisual
        {
            get { return (FrameworkElement)GetValue(LastTargettedVisualProperty); }
        }
        protected void SetLastTargettedVisual(FrameworkElement value)
        {
            SetValue(LastTargettedVisualPropertyKey, value);
        }
        /// <summary>
        /// The static callbacks only cast and forward to protected virtual methods that subclasses
        /// may override; most of those virtual methods are empty here.
        /// </summary>
        private static void OnLastTargettedVisualChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (IFWScrollViewerAnimationHelper)d;
            var oldLastTargettedVisual = (FrameworkElement)e.OldValue;
            var newLastTargettedVisual = target.LastTargettedVisual;
            target.OnLastTargettedVisualChanged(oldLastTargettedVisual, newLastTargettedVisual);
        }
        protected virtual void OnLastTargettedVisualChanged(FrameworkElement oldLastTargettedVisual, FrameworkElement newLastTargettedVisual)
        {
        }

        /// <summary>
        /// Its change handler turns off hit testing on the viewer while this is true, so mouse
        /// input does not reach the viewer during a scroll animation.
        /// </summary>
        private static readonly DependencyPropertyKey IsAnimationRunningPropertyKey = DependencyProperty.RegisterReadOnly("IsAnimationRunning", typeof(bool), typeof(IFWScrollViewerAnimationHelper), new FrameworkPropertyMetadata(false, OnIsAnimationRunningChanged));
        public static readonly DependencyProperty IsAnimationRunningProperty = IsAnimationRunningPropertyKey.DependencyProperty;
        public bool IsAnimationRunning
        {
            get { return (bool)GetValue(IsAnimationRunningProperty); }
        }
        protected void SetIsAnimationRunning(bool value)
        {
            SetValue(IsAnimationRunningPropertyKey, value);
        }
        private static void OnIsAnimationRunningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (IFWScrollViewerAnimationHelper)d;
            var oldIsAnimationRunning = (bool)e.OldValue;
            var newIsAnimationRunning = target.IsAnimationRunning;
            target.OnIsAnimationRunningChanged(oldIsAnimationRunning, newIsAnimationRunning);
        }
        protected virtual void OnIsAnimationRunningChanged(bool oldIsAnimationRunning, bool newIsAnimationRunning)
        {
            if (null != ScrollViewerToAnimate)
                ScrollViewerToAnimate.IsHitTestVisible = !newIsAnimationRunning;
        }

        /// <summary>
        /// Animated target when the viewer is not an IFWScrollViewer; every value change, including
        /// each animation frame, calls ScrollToHorizontalOffset on the viewer. It is also set
        /// directly for instant jumps below AnimationThreshold.
        /// </summary>
        public static readonly DependencyProperty CurrentOffsetXProperty = DependencyProperty.Register("CurrentOffsetX", typeof(double), typeof(IFWScrollViewerAnimationHelper), new FrameworkPropertyMetadata((double)0, OnCurrentOffsetXChanged));
        public double CurrentOffsetX
        {
            get { return (double)GetValue(CurrentOffsetXProperty); }
            set { SetValue(CurrentOffsetXProperty, value); }
        }
        private static void OnCurrentOffsetXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (IFWScrollViewerAnimationHelper)d;
            var oldCurrentOffsetX = (double)e.OldValue;
            var newCurrentOffsetX = target.CurrentOffsetX;
            target.OnCurrentOffsetXChanged(oldCurrentOffsetX, newCurrentOffsetX);
        }
        protected virtual void OnCurrentOffsetXChanged(double oldCurrentOffsetX, double newCurrentOffsetX)
        {
            if (null != ScrollViewerToAnimate)
                ScrollViewerToAnimate.ScrollToHorizontalOffset(newCurrentOffsetX);
        }

        /// <summary>
        /// Vertical counterpart of CurrentOffsetX, forwarding each value to ScrollToVerticalOffset.
        /// </summary>
        public static readonly DependencyProperty CurrentOffsetYProperty = DependencyProperty.Register("CurrentOffsetY", typeof(double), typeof(IFWScrollViewerAnimationHelper), new FrameworkPropertyMetadata((double)0, OnCurrentOffsetYChanged));
        public double CurrentOffsetY
        {
            get { return (double)GetValue(CurrentOffsetYProperty); }
            set { SetValue(CurrentOffsetYProperty, value); }
        }
        private static void OnCurrentOffsetYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (IFWScrollViewerAnimationHelper)d;
            var oldCurrentOffsetY = (double)e.OldValue;
            var newCurrentOffsetY = target.CurrentOffsetY;
            target.OnCurrentOffsetYChanged(oldCurrentOffsetY, newCurrentOffsetY);
        }
        protected virtual void OnCurrentOffsetYChanged(double oldCurrentOffsetY, double newCurrentOffsetY)
        {
            if (null != ScrollViewerToAnimate)
                ScrollViewerToAnimate.ScrollToVerticalOffset(newCurrentOffsetY);
        }

        /// <summary>
        /// Must be set before any Animate call, since each of them throws when it is null.
        /// Replacing it runs no extra logic, so an animation already started on the previous viewer
        /// is not stopped by the change.
        /// </summary>
        public static readonly DependencyProperty ScrollViewerToAnimateProperty = DependencyProperty.Register("ScrollViewerToAnimate", typeof(ScrollViewer), typeof(IFWScrollViewerAnimationHelper), new FrameworkPropertyMetadata(null, OnScrollViewerToAnimateChanged));
        public ScrollViewer ScrollViewerToAnimate
        {
            get { return (ScrollViewer)GetValue(ScrollViewerToAnimateProperty); }
            set { SetValue(ScrollViewerToAnimateProperty, value); }
        }
        private static void OnScrollViewerToAnimateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (IFWScrollViewerAnimationHelper)d;
            var oldScrollViewerToAnimate = (ScrollViewer)e.OldValue;
            var newScrollViewerToAnimate = target.ScrollViewerToAnimate;
            target.OnScrollViewerToAnimateChanged(oldScrollViewerToAnimate, newScrollViewerToAnimate);
        }
        protected virtual void OnScrollViewerToAnimateChanged(ScrollViewer oldScrollViewerToAnimate, ScrollViewer newScrollViewerToAnimate)
        {
        }

        /// <summary>
        /// Scroll speed in offset units per second: the duration in milliseconds is distance /
        /// AnimationSpeed * 1000, so the default 700 scrolls 350 units in 500 ms. It must be
        /// positive; zero yields an infinite or NaN duration, which TimeSpan.FromMilliseconds
        /// rejects.
        /// </summary>
        public static readonly DependencyProperty AnimationSpeedProperty = DependencyProperty.Register("AnimationSpeed", typeof(double), typeof(IFWScrollViewerAnimationHelper), new FrameworkPropertyMetadata((double)700, OnAnimationSpeedChanged));
        public double AnimationSpeed
        {
            get { return (double)GetValue(AnimationSpeedProperty); }
            set { SetValue(AnimationSpeedProperty, value); }
        }
        private static void OnAnimationSpeedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (IFWScrollViewerAnimationHelper)d;
            var oldAnimationSpeed = (double)e.OldValue;
            var newAnimationSpeed = target.AnimationSpeed;
            target.OnAnimationSpeedChanged(oldAnimationSpeed, newAnimationSpeed);
        }
        protected virtual void OnAnimationSpeedChanged(double oldAnimationSpeed, double newAnimationSpeed)
        {
        }

        /// <summary>
        /// Distance, in offset units, that an axis must exceed in AnimateToVisual to be animated;
        /// at or below it, the offset is set at once. With the default 30, a 20-unit move jumps and
        /// a 40-unit move animates. The offset-only methods ignore it.
        /// </summary>
        public static readonly DependencyProperty AnimationThresholdProperty = DependencyProperty.Register("AnimationThreshold", typeof(double), typeof(IFWScrollViewerAnimationHelper), new FrameworkPropertyMetadata((double)30, OnAnimationThresholdChanged));
        public double AnimationThreshold
        {
            get { return (double)GetValue(AnimationThresholdProperty); }
            set { SetValue(AnimationThresholdProperty, value); }
        }
        private static void OnAnimationThresholdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (IFWScrollViewerAnimationHelper)d;
            var oldAnimationThreshold = (double)e.OldValue;
            var newAnimationThreshold = target.AnimationThreshold;
            target.OnAnimationThresholdChanged(oldAnimationThreshold, newAnimationThreshold);
        }
        protected virtual void OnAnimationThresholdChanged(double oldAnimationThreshold, double newAnimationThreshold)
        {
        }

        /// <summary>
        /// Gap kept between the target visual and the left or right edge of the viewer when
        /// AnimateToVisual scrolls it into view.
        /// </summary>
        public static readonly DependencyProperty MarginXProperty = DependencyProperty.Register("MarginX", typeof(double), typeof(IFWScrollViewerAnimationHelper), new FrameworkPropertyMetadata((double)0, OnMarginXChanged));
        public double MarginX
        {
            get { return (double)GetValue(MarginXProperty); }
            set { SetValue(MarginXProperty, value); }
        }
        private static void OnMarginXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (IFWScrollViewerAnimationHelper)d;
            var oldMarginX = (double)e.OldValue;
            var newMarginX = target.MarginX;
            target.OnMarginXChanged(oldMarginX, newMarginX);
        }
        protected virtual void OnMarginXChanged(double oldMarginX, double newMarginX)
        {
        }

        /// <summary>
        /// Gap kept at the top or bottom edge; the vertical counterpart of MarginX.
        /// </summary>
        public static readonly DependencyProperty MarginYProperty = DependencyProperty.Register("MarginY", typeof(double), typeof(IFWScrollViewerAnimationHelper), new FrameworkPropertyMetadata((double)0, OnMarginYChanged));
        public double MarginY
        {
            get { return (double)GetValue(MarginYProperty); }
            set { SetValue(MarginYProperty, value); }
        }
        private static void OnMarginYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (IFWScrollViewerAnimationHelper)d;
            var oldMarginY = (double)e.OldValue;
            var newMarginY = target.MarginY;
            target.OnMarginYChanged(oldMarginY, newMarginY);
        }
        protected virtual void OnMarginYChanged(double oldMarginY, double newMarginY)
        {
        }

        /// <summary>
        /// Lower bound, in milliseconds, on each computed duration, so that short moves do not
        /// snap: a 70-unit move at speed 700 computes 100 ms and is raised to 150.
        /// </summary>
        public static readonly DependencyProperty MinAnimationDurationProperty = DependencyProperty.Register("MinAnimationDuration", typeof(double), typeof(IFWScrollViewerAnimationHelper), new FrameworkPropertyMetadata((double)150, OnMinAnimationDurationChanged));
        public double MinAnimationDuration
        {
            get { return (double)GetValue(MinAnimationDurationProperty); }
            set { SetValue(MinAnimationDurationProperty, value); }
        }
        private static void OnMinAnimationDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (IFWScrollViewerAnimationHelper)d;
            var oldMinAnimationDuration = (double)e.OldValue;
            var newMinAnimationDuration = target.MinAnimationDuration;
            target.OnMinAnimationDurationChanged(oldMinAnimationDuration, newMinAnimationDuration);
        }
        protected virtual void OnMinAnimationDurationChanged(double oldMinAnimationDuration, double newMinAnimationDuration)
        {
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised once both axes are settled: synchronously from AnimateToVisual when nothing
        /// needed animating, or otherwise from whichever completion handler finishes last.
        /// </summary>
        public event EventHandler AnimationCompleted;
        protected void RaiseAnimationCompleted()
        {
            if (null != AnimationCompleted)
                AnimationCompleted.Invoke(this, new EventArgs());
        }

        #endregion


        public IFWScrollViewerAnimationHelper()
            : base()
        {
        }

        /// <summary>
        /// Scrolls so that refTargettedVisual sits inside the viewer, MarginX/MarginY in from the
        /// edges, animating each axis that moves more than AnimationThreshold. A null visual
        /// returns at once; a missing viewer, or a visual outside the viewer's tree, throws.
        /// </summary>
        public void AnimateToVisual(FrameworkElement refTargettedVisual, bool bGiveFocusWhenAnimationCompleted = false)
        {
            // Stored before the null check, so even a call that returns early replaces the focus
            // request read by the completion handlers of an animation still running.
            m_bGiveFocusWhenAnimationCompleted = bGiveFocusWhenAnimationCompleted;

            if (null == refTargettedVisual)
                return;

            if (null == ScrollViewerToAnimate)
                throw new Exception("IFWScrollViewerAnimationHelper::AnimateToVisual: Error a scroll viewer should not be null.");
            if (null == refTargettedVisual)
                throw new Exception("IFWScrollViewerAnimationHelper::AnimateToVisual: Error a visual should not be null.");
            if (!refTargettedVisual.IsDescendantOf(ScrollViewerToAnimate))
                throw new Exception("IFWScrollViewerAnimationHelper::AnimateToVisual: Error the visual should be a decendant of the scroll viewer.");

            // Cancels any earlier animation first, so its Completed handler cannot later mark an
            // axis finished for this new run; this also clears IsAnimationRunning.
            StopAnimation();

            SetLastTargettedVisual(refTargettedVisual);

            // Top-left corner of the visual relative to the viewer's top-left corner; because the
            // content is already shifted by the current offset, a negative X means the visual
            // starts left of the visible area.
            Point positionInScrollViewer = refTargettedVisual.TransformToVisual(ScrollViewerToAnimate).Transform(new Point());

            // Starts from the viewer's real offsets, not from values that a previous animation
            // left in these properties.
            CurrentOffsetX = ScrollViewerToAnimate.HorizontalOffset;
            CurrentOffsetY = ScrollViewerToAnimate.VerticalOffset;
            double dTargetOffsetX = CurrentOffsetX;
            double dTargetOffsetY = CurrentOffsetY;
            bool bAnimateX = false;
            bool bAnimateY = false;

            // Left of the margin: scroll back so the left edge lands MarginX in, e.g. X = -60 and
            // MarginX = 10 give target = current - 70. Past the right edge: scroll forward by the
            // overshoot plus MarginX; with viewer width 400, X = 380, visual width 50 and MarginX
            // 10, the test 430 > 390 holds and target = current + 40. A visual already within both
            // margins keeps the current offset.
            if (positionInScrollViewer.X < MarginX)
            {
                dTargetOffsetX = CurrentOffsetX + positionInScrollViewer.X - MarginX;
            }
            else if (positionInScrollViewer.X + refTargettedVisual.ActualWidth > ScrollViewerToAnimate.ActualWidth - MarginX)
            {
                dTargetOffsetX = CurrentOffsetX + (positionInScrollViewer.X + refTargettedVisual.ActualWidth + MarginX - ScrollViewerToAnimate.ActualWidth);
                bAnimateX = true;
            }

            // Same rule on the vertical axis, using MarginY and the heights.
            if (positionInScrollViewer.Y < MarginY)
            {
                dTargetOffsetY = CurrentOffsetY + positionInScrollViewer.Y - MarginY;
            }
            else if (positionInScrollViewer.Y + refTargettedVisual.ActualHeight > ScrollViewerToAnimate.ActualHeight - MarginY)
            {
                dTargetOffsetY = CurrentOffsetY + (positionInScrollViewer.Y + refTargettedVisual.ActualHeight + MarginY - ScrollViewerToAnimate.ActualHeight);
                bAnimateY = true;
            }

            // Distances are absolute, so scrolling back or forward by the same amount takes the
            // same time.
            double dDistanceX = Math.Abs(CurrentOffsetX - dTargetOffsetX);
            double dDistanceY = Math.Abs(CurrentOffsetY - dTargetOffsetY);
            double dDurationX = ((dDistanceX / AnimationSpeed) * 1000);
            double dDurationY = ((dDistanceY / AnimationSpeed) * 1000);
            if (dDurationX < MinAnimationDuration)
                dDurationX = MinAnimationDuration;
            if (dDurationY < MinAnimationDuration)
                dDurationY = MinAnimationDuration;
            // These lines replace the flags set in the branches above, so only the distance
            // compared with AnimationThreshold decides whether an axis animates.
            bAnimateX = dDistanceX > AnimationThreshold;
            bAnimateY = dDistanceY > AnimationThreshold;

            #region Animate horizontal scroll viewer.
            // For an IFWScrollViewer, the animation runs on its own HorizontalScrollOffsetProperty
            // and CurrentOffsetX is not updated per frame; otherwise it runs on CurrentOffsetX,
            // whose callback scrolls the viewer.
            if (bAnimateX)
            {
                SetIsAnimationRunning(true);
                m_animationX = new DoubleAnimation();
                m_animationX.Duration = new Duration(TimeSpan.FromMilliseconds(dDurationX));
                m_animationX.From = CurrentOffsetX;
                m_animationX.To = dTargetOffsetX;
                m_animationX.Completed += OnAnimationXCompleted;
                if (ScrollViewerToAnimate is IFWScrollViewer)
                    (ScrollViewerToAnimate as IFWScrollViewer).BeginAnimation(IFWScrollViewer.HorizontalScrollOffsetProperty, m_animationX);
                else
                    this.BeginAnimation(CurrentOffsetXProperty, m_animationX);
                // Marks the X axis as pending until OnAnimationXCompleted runs.
                m_xAnimationCompleted = false;
            }
            else
            {
                // Small or zero move: applied at once through CurrentOffsetX, whose callback calls
                // ScrollToHorizontalOffset whatever the viewer type.
                CurrentOffsetX = dTargetOffsetX;
                m_xAnimationCompleted = true;
            }
            #endregion

            #region Animate vertical scroll viewer.
            // Same choice for the vertical axis; the two animations run side by side with
            // independent durations.
            if (bAnimateY)
            {
                SetIsAnimationRunning(true);
                m_animationY = new DoubleAnimation();
                m_animationY.Duration = new Duration(TimeSpan.FromMilliseconds(dDurationY));
                m_animationY.From = CurrentOffsetY;
                m_animationY.To = dTargetOffsetY;
                m_animationY.Completed += OnAnimationYCompleted;
                if (ScrollViewerToAnimate is IFWScrollViewer)
                    (ScrollViewerToAnimate as IFWScrollViewer).BeginAnimation(IFWScrollViewer.VerticalScrollOffsetProperty, m_animationY);
                else
                    this.BeginAnimation(CurrentOffsetYProperty, m_animationY);
                m_yAnimationCompleted = false;
            }
            else
            {
                CurrentOffsetY = dTargetOffsetY;
                m_yAnimationCompleted = true;
            }
            #endregion

            // Nothing was animated, so completion is signalled here synchronously rather than from
            // a Completed handler; IsAnimationRunning is already false from StopAnimation, and hit
            // testing is restored directly.
            if (m_xAnimationCompleted && m_yAnimationCompleted)
            {
                ScrollViewerToAnimate.IsHitTestVisible = true;

                if (bGiveFocusWhenAnimationCompleted)
                    LastTargettedVisual.Focus();

                RaiseAnimationCompleted();
            }

        }

        /// <summary>
        /// Animates only the horizontal offset to an absolute value. Unlike AnimateToVisual, it
        /// ignores AnimationThreshold and the margins and always starts an animation at least
        /// MinAnimationDuration long, even for a zero distance.
        /// </summary>
        public void AnimateToHorizontalOffset(double dTargetHorizontalOffset)
        {
            if (null == ScrollViewerToAnimate)
                throw new Exception("IFWScrollViewerAnimationHelper::AnimateToHorizontalOffset: Error a scroll viewer should not be null.");

            StopAnimation();

            CurrentOffsetX = ScrollViewerToAnimate.HorizontalOffset;

            double dDistance = Math.Abs(CurrentOffsetX - dTargetHorizontalOffset);
            double dDuration = ((dDistance / AnimationSpeed) * 1000);

            if (dDuration < MinAnimationDuration)
                dDuration = MinAnimationDuration;

            SetIsAnimationRunning(true);
            m_animationX = new DoubleAnimation();
            m_animationX.Duration = new Duration(TimeSpan.FromMilliseconds(dDuration));
            m_animationX.From = CurrentOffsetX;
            m_animationX.To = dTargetHorizontalOffset;
            m_animationX.Completed += OnAnimationXCompleted;
            if (ScrollViewerToAnimate is IFWScrollViewer)
                (ScrollViewerToAnimate as IFWScrollViewer).BeginAnimation(IFWScrollViewer.HorizontalScrollOffsetProperty, m_animationX);
            else
                this.BeginAnimation(CurrentOffsetXProperty, m_animationX);
            // Y is marked finished so that OnAnimationXCompleted alone completes the operation;
            // StopAnimation has already cancelled any vertical animation.
            m_xAnimationCompleted = false;
            m_yAnimationCompleted = true;
        }

        /// <summary>
        /// Vertical counterpart of AnimateToHorizontalOffset, with the same threshold-free,
        /// always-animate behaviour.
        /// </summary>
        public void AnimateToVerticalOffset(double dTargetVerticalOffset)
        {
            if (null == ScrollViewerToAnimate)
                throw new Exception("IFWScrollViewerAnimationHelper::AnimateToVerticalOffset: Error a scroll viewer should not be null.");

            StopAnimation();

            CurrentOffsetY = ScrollViewerToAnimate.VerticalOffset;

            double dDistance = Math.Abs(CurrentOffsetY - dTargetVerticalOffset);
            double dDuration = ((dDistance / AnimationSpeed) * 1000);

            if (dDuration < MinAnimationDuration)
                dDuration = MinAnimationDuration;

            SetIsAnimationRunning(true);
            m_animationY = new DoubleAnimation();
            m_animationY.Duration = new Duration(TimeSpan.FromMilliseconds(dDuration));
            m_animationY.From = CurrentOffsetY;
            m_animationY.To = dTargetVerticalOffset;
            m_animationY.Completed += OnAnimationYCompleted;
            if (ScrollViewerToAnimate is IFWScrollViewer)
                (ScrollViewerToAnimate as IFWScrollViewer).BeginAnimation(IFWScrollViewer.VerticalScrollOffsetProperty, m_animationY);
            else
                this.BeginAnimation(CurrentOffsetYProperty, m_animationY);

            // X is marked finished so that OnAnimationYCompleted alone completes the operation.
            m_xAnimationCompleted = true;
            m_yAnimationCompleted = false;
        }

        /// <summary>
        /// Runs when the X animation finishes: it detaches itself, keeps the final value, and
        /// finishes the operation if Y is done too.
        /// </summary>
        private void OnAnimationXCompleted(object sender, EventArgs e)
        {
            m_animationX.Completed -= OnAnimationXCompleted;

            // Removing an animation makes the property fall back to its base value, so the last
            // animated value is read first and written back; without this, the viewer would jump
            // back to where it started. SetCurrentValue keeps any binding on the viewer's
            // property.
            if (ScrollViewerToAnimate is IFWScrollViewer)
            {
                var viewerX = ScrollViewerToAnimate as IFWScrollViewer;
                var currentOffsetX = (double)viewerX.GetValue(IFWScrollViewer.HorizontalScrollOffsetProperty);
                viewerX.BeginAnimation(IFWScrollViewer.HorizontalScrollOffsetProperty, null);
                viewerX.SetCurrentValue(IFWScrollViewer.HorizontalScrollOffsetProperty, currentOffsetX);
            }
            else
            {
                // Here the value is restored as a local value, which reaches the viewer again
                // through the change callback.
                var currentOffsetX = CurrentOffsetX;
                this.BeginAnimation(CurrentOffsetXProperty, null);
                CurrentOffsetX = currentOffsetX;
            }

            // Cleared so that StopAnimation does not detach from an animation that has already
            // finished.
            m_animationX = null;
            m_xAnimationCompleted = true;


            // Only the last axis to finish clears IsAnimationRunning, which restores hit testing,
            // and raises AnimationCompleted; the focus target is null-checked because the
            // offset-only methods never set it.
            if (m_yAnimationCompleted)
            {
                SetIsAnimationRunning(false);

                if (m_bGiveFocusWhenAnimationCompleted)
                    if (null != LastTargettedVisual)
                        LastTargettedVisual.Focus();

                RaiseAnimationCompleted();
            }
        }

        /// <summary>
        /// Mirror of OnAnimationXCompleted for the vertical axis.
        /// </summary>
        private void OnAnimationYCompleted(object sender, EventArgs e)
        {
            m_animationY.Completed -= OnAnimationYCompleted;

            if (ScrollViewerToAnimate is IFWScrollViewer)
            {
                var viewerY = ScrollViewerToAnimate as IFWScrollViewer;
                var currentOffsetY = (double)viewerY.GetValue(IFWScrollViewer.VerticalScrollOffsetProperty);
                viewerY.BeginAnimation(IFWScrollViewer.VerticalScrollOffsetProperty, null);
                viewerY.SetCurrentValue(IFWScrollViewer.VerticalScrollOffsetProperty, currentOffsetY);
            }
            else
            {
                var currentOffsetY = CurrentOffsetY;
                this.BeginAnimation(CurrentOffsetYProperty, null);
                CurrentOffsetY = currentOffsetY;
            }

            m_animationY = null;
            m_yAnimationCompleted = true;

            if (m_xAnimationCompleted)
            {
                SetIsAnimationRunning(false);

                if (m_bGiveFocusWhenAnimationCompleted)
                    if (null != LastTargettedVisual)
                        LastTargettedVisual.Focus();

                RaiseAnimationCompleted();
            }
        }

        /// <summary>
        /// Cancels both axes while keeping the offsets where they are, and detaches the Completed
        /// handlers so that a cancelled animation cannot finish an operation. It is called at the
        /// start of every Animate method and from Dispose.
        /// </summary>
        protected void StopAnimation()
        {
            // For an IFWScrollViewer, the helper's own CurrentOffsetX/Y values are captured and
            // rewritten around the removal of the viewer's offset animations.
            if (ScrollViewerToAnimate is IFWScrollViewer)
            {
                var currentOffsetX = CurrentOffsetX;
                (ScrollViewerToAnimate as IFWScrollViewer).BeginAnimation(IFWScrollViewer.HorizontalScrollOffsetProperty, null);
                CurrentOffsetX = currentOffsetX;

                var currentOffsetY = CurrentOffsetY;
                (ScrollViewerToAnimate as IFWScrollViewer).BeginAnimation(IFWScrollViewer.VerticalScrollOffsetProperty, null);
                CurrentOffsetY = currentOffsetY;
            }
            // Same capture, remove and restore step for animations on the helper's own properties,
            // so the viewer stays at the offset reached mid-animation instead of falling back to
            // the base value.
            var animatedOffsetX = CurrentOffsetX;
            var animatedOffsetY = CurrentOffsetY;
            this.BeginAnimation(CurrentOffsetXProperty, null);
            this.BeginAnimation(CurrentOffsetYProperty, null);
            CurrentOffsetX = animatedOffsetX;
            CurrentOffsetY = animatedOffsetY;

            // Null when no animation of that axis was started or it has already completed.
            if (null != m_animationX)
                m_animationX.Completed -= OnAnimationXCompleted;
            if (null != m_animationY)
                m_animationY.Completed -= OnAnimationYCompleted;

            // Clearing this turns hit testing on the viewer back on through the change callback.
            SetIsAnimationRunning(false);
        }


        #region IDisposable Members

        /// <summary>
        /// Stops the animations and clears both references, so the helper no longer points at the
        /// viewer or the targeted element.
        /// </summary>
        public void Dispose()
        {
            StopAnimation();

            SetLastTargettedVisual(null);
            ScrollViewerToAnimate = null;
        }

        #endregion
    }
}

/*
 * Zooms between two elements around one point. The source shrinks from full size to nothing and
 * fades out late, while the target shrinks from double size to its normal size and fades in late.
 * X and Y give that point in host pixels, and Start turns it into a relative transform origin
 * shared by both elements. One storyboard on the host runs all six animations; on completion the
 * handler calls CompleteAndDispose, and Dispose tears the storyboard down.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using SellaNex.Maths;

using SellaNex.Presentation.Transitions.ScreenTransitions;

namespace SellaNex.Presentation.View.Transitions
{
    public class ZoomOutTransitionAnimator : AbstractTransitionAnimator
    {
        /// <summary>
        /// Horizontal zoom point in host pixels, NaN by default. Start uses it only when
        /// IFWMathHelper.IsValidNumeric accepts it and otherwise centres the zoom horizontally.
        /// </summary>
        public double X
        {
            get { return m_refX; }
            set { m_refX = value; }
        }
        public double Y
        {
            get { return m_refY; }
            set { m_refY = value; }
        }

        protected Storyboard _refStoryboard;

        protected double m_refX = double.NaN;
        protected double m_refY = double.NaN;

        protected override void HandleTargetElementChanged(FrameworkElement refOldValue, FrameworkElement refNewValue)
        {
            base.HandleTargetElementChanged(refOldValue, refNewValue);

            // Hide the target element.
            if (refNewValue != null)
            {
                refNewValue.Opacity = 0;
            }
        }

        public override bool Start(FrameworkElement refTransitionHost)
        {
            TransitionHost = refTransitionHost;

            // Re-show the target element.
            if (TargetElement != null)
            {
                TargetElement.Opacity = 1.0;
            }

            _refStoryboard = new Storyboard();
            _refStoryboard.Duration = Duration;

            // When the storyboard stops, the scale and opacity animations release their values,
            // and both elements fall back to their base values.
            _refStoryboard.FillBehavior = FillBehavior.Stop;

            // RenderTransformOrigin is relative to the element, so pixel coordinates are divided
            // by the host size: X = 200 on an 800-wide host gives 0.25. The point lands where X
            // says only when the element is as large as the host.
            var refOrigin = new Point(IFWMathHelper.IsValidNumeric(X) ? X / refTransitionHost.ActualWidth : 0.5,
                                        IFWMathHelper.IsValidNumeric(Y) ? Y / refTransitionHost.ActualHeight : 0.5);
            if (SourceElement != null)
            {
                // SourceElement will shrink and be removed.

                SourceElement.RenderTransform = new ScaleTransform();
                // Source and target share this origin, so one shrinks away and the other settles
                // in about the same point.
                SourceElement.RenderTransformOrigin = refOrigin;

                // ScaleTransform.ScaleX: 1 to 0.
                DoubleAnimation refSourceScaleXAnimation = new DoubleAnimation(1, 0, Duration);
                Storyboard.SetTarget(refSourceScaleXAnimation, SourceElement);
                Storyboard.SetTargetProperty(refSourceScaleXAnimation,
                        new PropertyPath("(RenderTransform).(ScaleTransform.ScaleX)"));
                _refStoryboard.Children.Add(refSourceScaleXAnimation);

                // ScaleTransform.ScaleY: 1 to 0.
                DoubleAnimation refSourceScaleYAnimation = new DoubleAnimation(1, 0, Duration);
                Storyboard.SetTarget(refSourceScaleYAnimation, SourceElement);
                Storyboard.SetTargetProperty(refSourceScaleYAnimation,
                        new PropertyPath("(RenderTransform).(ScaleTransform.ScaleY)"));
                _refStoryboard.Children.Add(refSourceScaleYAnimation);

                // SourceElement.Opacity: 1 to 0.
                DoubleAnimationUsingKeyFrames refSourceOpacityAnimation = new DoubleAnimationUsingKeyFrames();
                // A single key frame starts from the current opacity. The quartic ease-in keeps it
                // high for most of the run (at half time it is still 1 - 0.5^4 = 0.9375) and drops
                // it to 0 at the end. Duration.TimeSpan needs Duration to hold a time span;
                // Automatic or Forever makes it throw.
                refSourceOpacityAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(0,
                        KeyTime.FromTimeSpan(Duration.TimeSpan), new QuarticEase() { EasingMode = EasingMode.EaseIn }));
                Storyboard.SetTarget(refSourceOpacityAnimation, SourceElement);
                Storyboard.SetTargetProperty(refSourceOpacityAnimation, new PropertyPath("Opacity"));
                _refStoryboard.Children.Add(refSourceOpacityAnimation);
            }

            if (TargetElement != null)
            {
                // TargetElement will be added and zoom out.
                TargetElement.RenderTransform = new ScaleTransform();
                TargetElement.RenderTransformOrigin = refOrigin;

                // ScaleTransform.ScaleX: 2 to 1.
                DoubleAnimation refTargetScaleXAnimation = new DoubleAnimation(2, 1, Duration);
                Storyboard.SetTarget(refTargetScaleXAnimation, TargetElement);
                Storyboard.SetTargetProperty(refTargetScaleXAnimation,
                        new PropertyPath("(RenderTransform).(ScaleTransform.ScaleX)"));
                _refStoryboard.Children.Add(refTargetScaleXAnimation);

                // ScaleTransform.ScaleY: 2 to 1.
                DoubleAnimation refTargetScaleYAnimation = new DoubleAnimation(2, 1, Duration);
                Storyboard.SetTarget(refTargetScaleYAnimation, TargetElement);
                Storyboard.SetTargetProperty(refTargetScaleYAnimation,
                        new PropertyPath("(RenderTransform).(ScaleTransform.ScaleY)"));
                _refStoryboard.Children.Add(refTargetScaleYAnimation);

                // TargetElement.Opacity: 0 to 1.
                DoubleAnimationUsingKeyFrames refTargetOpacityAnimation = new DoubleAnimationUsingKeyFrames();
                // The discrete frame at time zero pins opacity to 0 from the first tick, since
                // Start set the base opacity to 1. The eased frame then leaves it at 0.0625 at
                // half time and reaches 1 at the end.
                refTargetOpacityAnimation.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
                refTargetOpacityAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(1,
                        KeyTime.FromTimeSpan(Duration.TimeSpan), new QuarticEase() { EasingMode = EasingMode.EaseIn }));
                Storyboard.SetTarget(refTargetOpacityAnimation, TargetElement);
                Storyboard.SetTargetProperty(refTargetOpacityAnimation, new PropertyPath("Opacity"));
                _refStoryboard.Children.Add(refTargetOpacityAnimation);
            }

            _refStoryboard.Completed += OnStoryboardCompleted;
            // Controllable, so Dispose can Stop and Remove it on the same host.
            _refStoryboard.Begin(TransitionHost, true);

            return true;
        }

        /// <summary>
        /// Called when the current storyboard has completed.
        /// </summary>
        private void OnStoryboardCompleted(object sender, EventArgs e)
        {
            CompleteAndDispose();
        }

        public override void Dispose()
        {
            if (_refStoryboard != null && TransitionHost != null)
            {
                // Unhooked before stopping, so the handler cannot run for a storyboard that is
                // being torn down.
                _refStoryboard.Completed -= OnStoryboardCompleted;
                _refStoryboard.Stop(TransitionHost);
                _refStoryboard.Remove(TransitionHost);

                // Remove storyboard targets, so that objects are released by GC.
                foreach (Timeline refChildTimeline in _refStoryboard.Children)
                {
                    Storyboard.SetTarget(refChildTimeline, null);
                }
            }

            base.Dispose();
        }
    }
}

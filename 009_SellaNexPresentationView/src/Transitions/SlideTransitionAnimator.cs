/*
 * Slides the outgoing element off the host and the incoming one onto it along one axis, by
 * animating a fresh TranslateTransform on each. Start picks the axis and the travel distance from
 * Direction and the host's current ActualWidth or ActualHeight. It moves the source from 0 to that
 * offset and the target from the opposite offset back to 0, all in one storyboard on the host. On
 * completion the handler calls CompleteAndDispose, and Dispose tears down the storyboard.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using SellaNex.Presentation.Transitions.ScreenTransitions;

namespace SellaNex.Presentation.View.Transitions
{
    public class SlideTransitionAnimator : AbstractTransitionAnimator
    {
        public SlideTransitionDirections Direction { get; set; }

        protected Storyboard _refStoryboard;

        protected override void HandleTargetElementChanged(FrameworkElement refOldValue, FrameworkElement refNewValue)
        {
            base.HandleTargetElementChanged(refOldValue, refNewValue);

            // Hide the target element.
            if (refNewValue != null)
            {
                // Hidden until Start, so it does not cover the source before the slide begins.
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

            // After the storyboard stops, the translations fall back to the transforms' base value
            // of 0, so the target ends in place.
            _refStoryboard.FillBehavior = FillBehavior.Stop;

            if (TargetElement != null)
            {
                TargetElement.Opacity = 1.0;
            }
            
            // This property path goes through RenderTransform. It resolves only because Start
            // replaces each element's RenderTransform with a TranslateTransform further down.
            String strTransformString = "(RenderTransform).(TranslateTransform.X)";
            // Both stay 0 for a Direction that none of the branches match, so both animations run
            // from 0 to 0 and nothing moves.
            Double dblSourceValue = 0.0;
            Double dblTargetValue = 0.0;

            if (Direction == SlideTransitionDirections.DownToUp)
            {
                strTransformString = "(RenderTransform).(TranslateTransform.Y)";
                // Source and target offsets have opposite signs, so the two elements move the same
                // way side by side. With a 600-high host the source goes from 0 to -600, up and
                // out, while the target comes up from 600 to 0.
                dblSourceValue = -refTransitionHost.ActualHeight;
                // Read when Start runs; a host not yet laid out has ActualHeight 0, which gives no
                // movement.
                dblTargetValue = refTransitionHost.ActualHeight;
            }
            else if (Direction == SlideTransitionDirections.UpToDown)
            {
                strTransformString = "(RenderTransform).(TranslateTransform.Y)";
                dblSourceValue = refTransitionHost.ActualHeight;
                dblTargetValue = -refTransitionHost.ActualHeight;
            }
            else if (Direction == SlideTransitionDirections.RightToLeft)
            {
                strTransformString = "(RenderTransform).(TranslateTransform.X)";
                dblSourceValue = -refTransitionHost.ActualWidth;
                dblTargetValue = refTransitionHost.ActualWidth;
            }
            else if (Direction == SlideTransitionDirections.LeftToRight)
            {
                // With an 800-wide host the source moves from 0 to 800 and the target from -800 to
                // 0, so both travel to the right.
                strTransformString = "(RenderTransform).(TranslateTransform.X)";
                dblSourceValue = refTransitionHost.ActualWidth;
                dblTargetValue = -refTransitionHost.ActualWidth;
            }

            if (SourceElement != null)
            {
                // A new transform replaces any RenderTransform the element had, so the slide
                // always starts from an untransformed element.
                SourceElement.RenderTransform = new TranslateTransform();
                // Despite its name, this animates the translation, from 0 to the exit offset.
                DoubleAnimation refSourceOpacityAnimation = new DoubleAnimation(0.0, dblSourceValue, Duration);
                Storyboard.SetTarget(refSourceOpacityAnimation, SourceElement);
                Storyboard.SetTargetProperty(refSourceOpacityAnimation, new PropertyPath(strTransformString));
                _refStoryboard.Children.Add(refSourceOpacityAnimation);
            }

            if (TargetElement != null)
            {
                TargetElement.RenderTransform = new TranslateTransform();
                // Starts one full host extent away on the far side and ends at 0, its resting
                // place.
                DoubleAnimation refTargetOpacityAnimation = new DoubleAnimation(dblTargetValue, 0.0, Duration);
                Storyboard.SetTarget(refTargetOpacityAnimation, TargetElement);
                Storyboard.SetTargetProperty(refTargetOpacityAnimation, new PropertyPath(strTransformString));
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

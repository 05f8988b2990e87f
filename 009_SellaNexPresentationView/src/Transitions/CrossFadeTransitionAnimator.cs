/*
 * Cross-fades two elements: the source's opacity runs from 1 to 0 while the target's runs from 0
 * to 1 over the same Duration, in one storyboard begun on the transition host. Assigning a target
 * hides it until Start. On completion the handler calls CompleteAndDispose, and Dispose stops and
 * removes the storyboard and detaches its animations from their elements.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

using SellaNex.Presentation.Transitions.ScreenTransitions;

namespace SellaNex.Presentation.View.Transitions
{
    public class CrossFadeTransitionAnimator : AbstractTransitionAnimator
    {
        protected Storyboard _refStoryboard;

        protected override void HandleTargetElementChanged(FrameworkElement refOldValue, FrameworkElement refNewValue)
        {
            base.HandleTargetElementChanged(refOldValue, refNewValue);

            // Hide the target element.
            if (refNewValue != null)
            {
                // Keeps the new target invisible until the fade begins.
                refNewValue.Opacity = 0;
            }
        }

        public override bool Start(FrameworkElement refTransitionHost)
        {
            TransitionHost = refTransitionHost;

            // Re-show the target element.
            if (TargetElement != null)
            {
                // The fade-in starts from 0 anyway. This base value is what remains after the
                // storyboard stops, because FillBehavior.Stop discards the animated values at the
                // end.
                TargetElement.Opacity = 1.0;
            }

            _refStoryboard = new Storyboard();
            _refStoryboard.Duration = Duration;

            _refStoryboard.FillBehavior = FillBehavior.Stop;
            if (SourceElement != null)
            {
                // The explicit From of 1 makes the source jump to full opacity at the start, even
                // if it was partly faded before.
                DoubleAnimation refSourceOpacityAnimation = new DoubleAnimation(1, 0, Duration);
                Storyboard.SetTarget(refSourceOpacityAnimation, SourceElement);
                Storyboard.SetTargetProperty(refSourceOpacityAnimation, new PropertyPath("Opacity"));
                _refStoryboard.Children.Add(refSourceOpacityAnimation);
            }

            if (TargetElement != null)
            {
                DoubleAnimation refTargetOpacityAnimation = new DoubleAnimation(0, 1, Duration);
                Storyboard.SetTarget(refTargetOpacityAnimation, TargetElement);
                Storyboard.SetTargetProperty(refTargetOpacityAnimation, new PropertyPath("Opacity"));
                _refStoryboard.Children.Add(refTargetOpacityAnimation);
            }

            _refStoryboard.Completed += OnStoryboardCompleted;
            // Controllable, so Dispose can Stop and Remove it using the same host.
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

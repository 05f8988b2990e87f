/*
 * Reveals one element over another with a growing or shrinking circle, by animating
 * radial-gradient opacity masks instead of the elements themselves. Setting the target element
 * hides it. Start then shows it again at full opacity and puts a mask on the source and the
 * inverse mask on the target. It names the four gradient stops in the host's namescope and runs
 * one storyboard that shifts each stop offset by the same amount. On completion the handler calls
 * CompleteAndDispose; Dispose stops the storyboard, unregisters the stop names and clears both
 * masks.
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
    public class CircularTransitionAnimator : AbstractTransitionAnimator
    {
        /// <summary>
        /// Chooses the stop layout and the sign of the offset shift in Start; the switches there
        /// handle Openning and Closing.
        /// </summary>
        public CircularTransitionDirections Direction { get; set; }

        protected Storyboard _refStoryboard;

        /// <summary>
        /// Zero opacity keeps a newly assigned target from covering the source before Start puts
        /// its mask in place.
        /// </summary>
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
                // From here on the opacity mask decides what shows. This base value is also what
                // remains once the storyboard stops, because FillBehavior.Stop drops the animated
                // values.
                TargetElement.Opacity = 1.0;
            }

            _refStoryboard = new Storyboard();
            _refStoryboard.Duration = Duration;

            // With Stop, all animated offsets fall back to their base values after completion;
            // Dispose then removes the masks entirely.
            _refStoryboard.FillBehavior = FillBehavior.Stop;
            if (SourceElement != null)
            {
                RadialGradientBrush refSourceOpacityMask = new RadialGradientBrush();
                // Offsets are measured from this centre: 0 is the centre and 1 the edge of the
                // brush's ellipse, so the circle grows or shrinks about the middle of the element.
                refSourceOpacityMask.GradientOrigin = new Point(0.5, 0.5);
                GradientStop refSourceFirstStop = null, refSourceSecondStop = null;
                // Both stops move by this amount, so the 0.3 gap between them, the soft edge of
                // the circle, keeps its width while it travels.
                double dblSourceAnimateValue = 1.3;
                switch (Direction)
                {
                    // Transparent inside, opaque outside. With a shift of +1.3 the stops move from
                    // -0.3 and 0.0 to 1.0 and 1.3, so a hole in the source grows from the centre
                    // to the edge.
                    case CircularTransitionDirections.Openning:
                        {
                            refSourceFirstStop = new GradientStop(Color.FromArgb(0, 0, 0, 0), -0.3);
                            refSourceSecondStop = new GradientStop(Color.FromArgb(255, 0, 0, 0), 0.0);
                        }
                        break;
                    // Opaque inside, transparent outside. The shift is negated, so the stops move
                    // from 1.3 and 1.0 down to 0.0 and -0.3, and the visible disc of the source
                    // shrinks to nothing.
                    case CircularTransitionDirections.Closing:
                        {
                            refSourceFirstStop = new GradientStop(Color.FromArgb(0, 0, 0, 0), 1.3);
                            refSourceSecondStop = new GradientStop(Color.FromArgb(255, 0, 0, 0), 1.0);

                            dblSourceAnimateValue = -dblSourceAnimateValue;
                        }
                        break;
                }

                if (refSourceFirstStop != null)
                {
                    // Gradient stops sit inside a brush, outside the element tree, so the
                    // animations can reach them only through names registered in the host's
                    // namescope, the scope later passed to Begin. RegisterName throws if the name
                    // is already registered there, so Dispose must unregister these before another
                    // Start.
                    TransitionHost.RegisterName("SourceFirstStop", refSourceFirstStop);
                }
                if (refSourceSecondStop != null)
                {
                    TransitionHost.RegisterName("SourceSecondStop", refSourceSecondStop);
                }

                if (refSourceFirstStop != null)
                {
                    refSourceOpacityMask.GradientStops.Add(refSourceFirstStop);
                }
                if (refSourceSecondStop != null)
                {
                    refSourceOpacityMask.GradientStops.Add(refSourceSecondStop);
                }

                SourceElement.OpacityMask = refSourceOpacityMask;

                // By makes each animation relative: it starts from the stop's current offset and
                // ends that far beyond it.
                DoubleAnimation refFirstStopOffsetAnimation = new DoubleAnimation();
                DoubleAnimation refSecondStopOffsetAnimation = new DoubleAnimation();
                refFirstStopOffsetAnimation.By = dblSourceAnimateValue;
                refSecondStopOffsetAnimation.By = dblSourceAnimateValue;

                Storyboard.SetTargetName(refFirstStopOffsetAnimation, "SourceFirstStop");
                Storyboard.SetTargetProperty(refFirstStopOffsetAnimation, new PropertyPath(GradientStop.OffsetProperty));

                Storyboard.SetTargetName(refSecondStopOffsetAnimation, "SourceSecondStop");
                Storyboard.SetTargetProperty(refSecondStopOffsetAnimation, new PropertyPath(GradientStop.OffsetProperty));

                refFirstStopOffsetAnimation.Duration = Duration;
                refSecondStopOffsetAnimation.Duration = Duration;

                _refStoryboard.Children.Add(refFirstStopOffsetAnimation);
                _refStoryboard.Children.Add(refSecondStopOffsetAnimation);
            }

            if (TargetElement != null)
            {
                RadialGradientBrush refTargetOpacityMask = new RadialGradientBrush();
                refTargetOpacityMask.GradientOrigin = new Point(0.5, 0.5);
                GradientStop refTargetFirstStop = null, refTargetSecondStop = null;
                double dblTargetAnimateValue = 1.3;
                switch (Direction)
                {
                    case CircularTransitionDirections.Openning:
                        {
                            // The target mask mirrors the source mask with the colours swapped, so
                            // wherever the source turns transparent the target turns opaque.
                            refTargetFirstStop = new GradientStop(Color.FromArgb(255, 0, 0, 0), -0.3);
                            refTargetSecondStop = new GradientStop(Color.FromArgb(0, 0, 0, 0), 0.0);
                        }
                        break;
                    case CircularTransitionDirections.Closing:
                        {
                            // Opaque outside 1.3 and transparent inside 1.0; shifting by -1.3 lets
                            // the target close in from the edge while the source disc shrinks.
                            refTargetFirstStop = new GradientStop(Color.FromArgb(255, 0, 0, 0), 1.3);
                            refTargetSecondStop = new GradientStop(Color.FromArgb(0, 0, 0, 0), 1.0);

                            dblTargetAnimateValue = -dblTargetAnimateValue;
                        }
                        break;
                }

                if (refTargetFirstStop != null)
                {
                    TransitionHost.RegisterName("TargetFirstStop", refTargetFirstStop);
                }
                if (refTargetSecondStop != null)
                {
                    TransitionHost.RegisterName("TargetSecondStop", refTargetSecondStop);
                }

                if (refTargetFirstStop != null)
                {
                    refTargetOpacityMask.GradientStops.Add(refTargetFirstStop);
                }
                if (refTargetSecondStop != null)
                {
                    refTargetOpacityMask.GradientStops.Add(refTargetSecondStop);
                }

                TargetElement.OpacityMask = refTargetOpacityMask;

                DoubleAnimation refFirstStopOffsetAnimation = new DoubleAnimation();
                DoubleAnimation refSecondStopOffsetAnimation = new DoubleAnimation();
                refFirstStopOffsetAnimation.By = dblTargetAnimateValue;
                refSecondStopOffsetAnimation.By = dblTargetAnimateValue;

                Storyboard.SetTargetName(refFirstStopOffsetAnimation, "TargetFirstStop");
                Storyboard.SetTargetProperty(refFirstStopOffsetAnimation, new PropertyPath(GradientStop.OffsetProperty));

                Storyboard.SetTargetName(refSecondStopOffsetAnimation, "TargetSecondStop");
                Storyboard.SetTargetProperty(refSecondStopOffsetAnimation, new PropertyPath(GradientStop.OffsetProperty));

                refFirstStopOffsetAnimation.Duration = Duration;
                refSecondStopOffsetAnimation.Duration = Duration;

                _refStoryboard.Children.Add(refFirstStopOffsetAnimation);
                _refStoryboard.Children.Add(refSecondStopOffsetAnimation);
            }

            _refStoryboard.Completed += OnStoryboardCompleted;
            // The host is the namescope that resolves the registered stop names. Passing true
            // makes the storyboard controllable, so Dispose can later Stop and Remove it on the
            // same host.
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
                // Detached first so the handler cannot run again for a storyboard that is being
                // torn down.
                _refStoryboard.Completed -= OnStoryboardCompleted;
                _refStoryboard.Stop(TransitionHost);
                _refStoryboard.Remove(TransitionHost);

                // Remove storyboard targets, so that objects are released by GC.
                foreach (Timeline refChildTimeline in _refStoryboard.Children)
                {
                    Storyboard.SetTarget(refChildTimeline, null);
                }
            }

            // These checks mirror the conditions under which Start added the masks; the names are
            // unregistered only when a host is set.
            if (SourceElement != null)
            {
                if (TransitionHost != null)
                {
                    TransitionHost.UnregisterName("SourceFirstStop");
                    TransitionHost.UnregisterName("SourceSecondStop");
                }

                // Remove the opacity mask.
                SourceElement.OpacityMask = null;
            }

            if (TargetElement != null)
            {
                if (TransitionHost != null)
                {
                    TransitionHost.UnregisterName("TargetFirstStop");
                    TransitionHost.UnregisterName("TargetSecondStop");
                }

                // Remove the opacity mask.
                TargetElement.OpacityMask = null;
            }

            base.Dispose();
        }
    }
}

/*
 * Runs a WPF zoom-in transition between two elements. The outgoing source element scales from 1 to
 * 2 and fades out, while the incoming target element grows from 0 to 1 and fades in. Both scale
 * around the same relative origin, taken from X and Y as fractions of the host's actual size, or
 * the centre when they are not valid numbers. Start builds and begins a single storyboard on the
 * host, and its completion hands off to CompleteAndDispose. Dispose stops and removes that
 * storyboard and clears its animation targets before the base cleanup runs.
 */
using SellaNex.Maths;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media;

namespace SellaNex.Presentation.View.Transitions
{
    public class ZoomInTransitionAnimator : AbstractTransitionAnimator
    {
        /// <summary>
        /// NaN means no click point was given, so Start falls back to 0.5 on that axis.
        /// </summary>
        protected double m_refX = Double.NaN;
        protected double m_refY = Double.NaN;


        // Attention : pour un effet de rentrée de Zoom In, il faut que X et Y soient
        // les coordonnées où a eu lieu le click qui a entrainé le Zoom In.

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


        #region Ctor

        public ZoomInTransitionAnimator() : base()
        {

        }

        #endregion

        #region AbstractTransitions Interface

        protected override void HandleTargetElementChanged(FrameworkElement refOldValue, FrameworkElement refNewValue)
        {
            base.HandleTargetElementChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                // Hides the new target as soon as it is assigned, so it stays invisible until
                // Start shows it and the opacity animation takes over.
                refNewValue.Opacity = 0d;
            }
        }

        public override bool Start(FrameworkElement refTransitionHost)
        {
            this.TransitionHost = refTransitionHost;
            if (this.TargetElement != null)
            {
                // The base value is set to 1 because FillBehavior.Stop reverts animated properties
                // to their base values at the end, and the target must stay visible afterwards.
                this.TargetElement.Opacity = 1d;
            }

            _refStoryboard = new Storyboard();
            _refStoryboard.Duration = this.Duration;
            _refStoryboard.FillBehavior = FillBehavior.Stop;

            //On calcul le ration 
            Point refPlace = new Point(IFWMathHelper.IsValidNumeric(X) ? X / refTransitionHost.ActualWidth : 0.5,
                IFWMathHelper.IsValidNumeric(Y) ? Y / refTransitionHost.ActualHeight : 0.5);

            if (SourceElement != null)
            {
                // A fresh ScaleTransform replaces any existing render transform, so the
                // "(RenderTransform).(ScaleTransform.ScaleX)" path resolves to a ScaleTransform.
                SourceElement.RenderTransform = new ScaleTransform();

                // The origin is relative to the element. With X = 300 on a 1200-wide host and Y
                // left as NaN, refPlace is (0.25, 0.5), so the zoom spreads from a quarter of the
                // way across and halfway down.
                SourceElement.RenderTransformOrigin = refPlace;

                DoubleAnimation refSourceSxAnimation = new DoubleAnimation(1, 2, Duration);

                Storyboard.SetTarget(refSourceSxAnimation, SourceElement);
                Storyboard.SetTargetProperty(refSourceSxAnimation, new PropertyPath("(RenderTransform).(ScaleTransform.ScaleX)"));

                _refStoryboard.Children.Add(refSourceSxAnimation);

                DoubleAnimation refSourceSyAnimation = new DoubleAnimation(1, 2, Duration);

                Storyboard.SetTarget(refSourceSyAnimation, SourceElement);
                Storyboard.SetTargetProperty(refSourceSyAnimation, new PropertyPath("(RenderTransform).(ScaleTransform.ScaleY)"));

                _refStoryboard.Children.Add(refSourceSyAnimation);

                DoubleAnimationUsingKeyFrames refSourceOpacityAnimation = new DoubleAnimationUsingKeyFrames();

                // The single key frame has no start value, so opacity runs from its current value
                // to 0. The quartic ease-in keeps the element mostly opaque until late in the
                // duration.
                refSourceOpacityAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(0d, KeyTime.FromTimeSpan(Duration.TimeSpan),
                    new QuarticEase() { EasingMode = EasingMode.EaseIn }));

                Storyboard.SetTarget(refSourceOpacityAnimation, SourceElement);
                Storyboard.SetTargetProperty(refSourceOpacityAnimation, new PropertyPath(UIElement.OpacityProperty));

                _refStoryboard.Children.Add(refSourceOpacityAnimation);
            }

            if (TargetElement != null)
            {
                TargetElement.RenderTransform = new ScaleTransform();

                TargetElement.RenderTransformOrigin = refPlace;

                // The target starts at zero size and grows to full size from the same origin as
                // the source.
                DoubleAnimation refSyAnimation = new DoubleAnimation(0, 1, Duration);

                Storyboard.SetTarget(refSyAnimation, TargetElement);
                Storyboard.SetTargetProperty(refSyAnimation, new PropertyPath("(RenderTransform).(ScaleTransform.ScaleX)"));

                _refStoryboard.Children.Add(refSyAnimation);

                DoubleAnimation refSxAnimation = new DoubleAnimation(0, 1, Duration);

                Storyboard.SetTarget(refSxAnimation, TargetElement);
                Storyboard.SetTargetProperty(refSxAnimation, new PropertyPath("(RenderTransform).(ScaleTransform.ScaleY)"));

                _refStoryboard.Children.Add(refSxAnimation);

                DoubleAnimationUsingKeyFrames refOpacityAnimation = new DoubleAnimationUsingKeyFrames();

                // The discrete key frame at time zero forces opacity to 0 at the start, overriding
                // the 1 set above while the animation runs.
                refOpacityAnimation.KeyFrames.Add(new DiscreteDoubleKeyFrame(0d, KeyTime.FromTimeSpan(TimeSpan.Zero)));
                refOpacityAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(1d, KeyTime.FromTimeSpan(Duration.TimeSpan),
                    new QuarticEase() { EasingMode = EasingMode.EaseIn }));

                Storyboard.SetTarget(refOpacityAnimation, TargetElement);
                Storyboard.SetTargetProperty(refOpacityAnimation, new PropertyPath(UIElement.OpacityProperty));

                _refStoryboard.Children.Add(refOpacityAnimation);
            }

            // The handler is attached before Begin so the completion cannot be missed.
            _refStoryboard.Completed += OnStoryboardCompleted;
            // Passing true makes the storyboard controllable, which Stop and Remove in Dispose
            // need when they use this same host.
            _refStoryboard.Begin(TransitionHost, true);

            return true;
        }

        private void OnStoryboardCompleted(object sender, EventArgs e)
        {
            this.CompleteAndDispose();
        }

        public override void Dispose()
        {
            // This guard means Dispose does nothing to the storyboard if Start never ran or no
            // host was set.
            if (_refStoryboard != null && TransitionHost != null)
            {
                _refStoryboard.Completed -= OnStoryboardCompleted;
                _refStoryboard.Stop(this.TransitionHost);
                // Remove releases the storyboard's clocks from the host, so the animated values no
                // longer apply.
                _refStoryboard.Remove(this.TransitionHost);

                foreach (Timeline refTimeline in _refStoryboard.Children)
                {
                    // Clearing each target drops the references that the timelines hold to the
                    // source and target elements.
                    Storyboard.SetTarget(refTimeline, null);
                }
            }

            base.Dispose();
        }

        #endregion


        #region Attributes

        /// <summary>
        /// A new storyboard is created on each Start and read by Dispose to undo it.
        /// </summary>
        protected Storyboard _refStoryboard;

        #endregion
    }
}

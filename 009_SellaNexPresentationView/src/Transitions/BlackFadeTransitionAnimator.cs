/*
 * Fades from the source element to the target element in two halves. The source's opacity falls
 * from 1 to 0 over the first half, while the target is held at 0 and then rises linearly to 1 over
 * the second half, so the two are never both partly visible. The storyboard runs against
 * TransitionHost, and its end leads to CompleteAndDispose.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace SellaNex.Presentation.View.Transitions
{
    public class BlackFadeTransitionAnimator : AbstractTransitionAnimator
    {
        protected Storyboard _refStoryboard;

        protected override void HandleTargetElementChanged(FrameworkElement refOldValue, FrameworkElement refNewValue)
        {
            base.HandleTargetElementChanged(refOldValue, refNewValue);

            // Hide presentation element
            if (refNewValue != null)
            {
                // Hides the target as soon as it is assigned, so it does not show before Start
                // runs.
                refNewValue.Opacity = 0.0;
            }
        }

        public override bool Start(FrameworkElement refTransitionHost)
        {
            TransitionHost = refTransitionHost;
            // Opacity is reset to 1 because the storyboard with FillBehavior.Stop leaves the base
            // value in place once it ends; the key frames keep it at 0 during the first half.
            if (TargetElement != null)
            {
                TargetElement.Opacity = 1.0;
            }


            _refStoryboard = new Storyboard();
            _refStoryboard.Duration = Duration;
            _refStoryboard.FillBehavior = FillBehavior.Stop;

            // Duration must hold a TimeSpan, since Duration.TimeSpan throws for Automatic or
            // Forever. For example, 1 s gives 10,000,000 ticks. The source then fades out over 0.5
            // s, and the target stays at 0 until 0.5 s and reaches 1 at 1 s.
            long ticks = Duration.TimeSpan.Ticks;

            //CONTENT ANIMATION
            if (SourceElement != null)
            {
                DoubleAnimation ContentFadeOutAnimation = new DoubleAnimation(1.0, 0.0, TimeSpan.FromTicks(ticks / 2));

                Storyboard.SetTarget(ContentFadeOutAnimation, SourceElement);
                Storyboard.SetTargetProperty(ContentFadeOutAnimation, new PropertyPath(FrameworkElement.OpacityProperty));

                _refStoryboard.Children.Add(ContentFadeOutAnimation);
            }


            //TARGET ANIMATION
            if (TargetElement != null)
            {
                DoubleAnimationUsingKeyFrames elementFadeInAnimation = new DoubleAnimationUsingKeyFrames();
                elementFadeInAnimation.KeyFrames.Add(new DiscreteDoubleKeyFrame(0.0,
                                                                                KeyTime.FromTimeSpan(TimeSpan.Zero)));
                elementFadeInAnimation.KeyFrames.Add(new DiscreteDoubleKeyFrame(0.0,
                                                                                KeyTime.FromTimeSpan(TimeSpan.FromTicks(ticks/2))));
                elementFadeInAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(1.0, KeyTime.FromTimeSpan(Duration.TimeSpan)));

                Storyboard.SetTarget(elementFadeInAnimation, TargetElement);
                Storyboard.SetTargetProperty(elementFadeInAnimation, new PropertyPath(FrameworkElement.OpacityProperty));

                _refStoryboard.Children.Add(elementFadeInAnimation);
            }

            _refStoryboard.Completed += OnStoryboardCompleted;
            // Beginning with isControllable true against TransitionHost is what lets Dispose later
            // call Stop and Remove with the same host.
            _refStoryboard.Begin(TransitionHost, true);

            return true;
        }

        private void OnStoryboardCompleted(object sender, EventArgs e)
        {
            CompleteAndDispose();
        }

        public override void Dispose()
        {
            // Skipped when Start never ran or the host is already cleared, and it must come before
            // base.Dispose, which nulls TransitionHost. Clearing each child's target drops the
            // references the animations hold to the elements.
            if (_refStoryboard != null && TransitionHost != null)
            {
                _refStoryboard.Completed -= OnStoryboardCompleted;
                _refStoryboard.Stop(TransitionHost);
                _refStoryboard.Remove(TransitionHost);

                foreach (var t in _refStoryboard.Children)
                {
                    Storyboard.SetTarget(t, null);
                }
            }
            base.Dispose();
        }

    }
}

/*
 * Wipes from the source element to the target element in one of four directions. Each element gets
 * a two-stop linear-gradient opacity mask whose stops slide along the wipe axis during the
 * storyboard. The source's mask turns transparent behind the moving edge while the target's turns
 * opaque, so the target appears where the source disappears. The stops are registered by name in
 * TransitionHost so the storyboard can reach them, and Dispose unregisters them and removes the
 * masks.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SellaNex.Presentation.Transitions.ScreenTransitions;

namespace SellaNex.Presentation.View.Transitions
{
    public class WipeTransitionAnimator : AbstractTransitionAnimator
    {
        protected Storyboard _refStoryboard;

        public WipeTransitionDirections Direction { get; set; }

        protected override void HandleTargetElementChanged(FrameworkElement refOldValue, FrameworkElement refNewValue)
        {
            base.HandleTargetElementChanged(refOldValue, refNewValue);

            // Hide presentation element
            if (refNewValue != null)
            {
                // Hidden on assignment so it cannot show before Start installs its mask.
                refNewValue.Opacity = 0.0;
            }
        }

        public override bool Start(FrameworkElement refTransitionHost)
        {
            TransitionHost = refTransitionHost;
            // The mask, not Opacity, hides the target during the wipe.
            if (TargetElement != null)
            {
                TargetElement.Opacity = 1.0;
            }

            _refStoryboard = new Storyboard();
            _refStoryboard.Duration = Duration;
            _refStoryboard.FillBehavior = FillBehavior.Stop;

            //CONTENT ANIMATION
            if (SourceElement != null)
            {
                LinearGradientBrush transitionBrush = new LinearGradientBrush();

                // Start and end points span the element along the wipe axis in relative
                // coordinates, with offset 0 on the side the wipe begins from; DownToUp, for
                // example, starts at the bottom (0.5, 1). Any other Direction value leaves the
                // brush's default top-left to bottom-right diagonal.
                switch (Direction)
                {
                    case WipeTransitionDirections.DownToUp:
                        transitionBrush.EndPoint = new Point(0.5, 0);
                        transitionBrush.StartPoint = new Point(0.5, 1);
                        break;
                    case WipeTransitionDirections.UpToDown:
                        transitionBrush.StartPoint = new Point(0.5, 0);
                        transitionBrush.EndPoint = new Point(0.5, 1);
                        break;
                    case WipeTransitionDirections.LeftToRight:
                        transitionBrush.StartPoint = new Point(0, 0.5);
                        transitionBrush.EndPoint = new Point(1, 0.5);
                        break;
                    case WipeTransitionDirections.RightToLeft:
                        transitionBrush.EndPoint = new Point(0, 0.5);
                        transitionBrush.StartPoint = new Point(1, 0.5);
                        break;
                }

                // Offsets below the first stop take its transparent color, and those above the
                // second take its opaque color. With stops at -0.3 and 0, the whole source
                // therefore starts opaque, and the 0.3 gap forms a soft edge.
                GradientStop first = new GradientStop(Color.FromArgb(0, 0, 0, 0), -0.3);
                GradientStop second = new GradientStop(Color.FromArgb(255, 0, 0, 0), 0);

                // These names must be free in the host's namescope, because RegisterName throws if
                // they are already registered. Start therefore cannot run again on the same host
                // until Dispose has unregistered them.
                TransitionHost.RegisterName("SourceFirstStop", first);
                TransitionHost.RegisterName("SourceSecondStop", second);

                transitionBrush.GradientStops.Add(first);
                transitionBrush.GradientStops.Add(second);

                SourceElement.OpacityMask = transitionBrush;

                var animation1 = new DoubleAnimation();
                var animation2 = new DoubleAnimation();
                // By shifts both stops by 1.3 from their current offsets: -0.3 and 0 end at 1.0
                // and 1.3, leaving the whole source transparent. Halfway through, the stops sit at
                // 0.35 and 0.65, so the first 0.35 of the axis is fully hidden.
                animation1.By = 1.3;
                animation2.By = 1.3;

                Storyboard.SetTargetName(animation1, "SourceFirstStop");
                Storyboard.SetTargetProperty(animation1, new PropertyPath(GradientStop.OffsetProperty));

                Storyboard.SetTargetName(animation2, "SourceSecondStop");
                Storyboard.SetTargetProperty(animation2, new PropertyPath(GradientStop.OffsetProperty));

                animation1.Duration = Duration;
                animation2.Duration = Duration;

                _refStoryboard.Children.Add(animation1);
                _refStoryboard.Children.Add(animation2);
            }

            if (TargetElement != null)
            {
                LinearGradientBrush transitionBrush = new LinearGradientBrush();

                switch (Direction)
                {
                    case WipeTransitionDirections.DownToUp:
                        transitionBrush.EndPoint = new Point(0.5, 0);
                        transitionBrush.StartPoint = new Point(0.5, 1);
                        break;
                    case WipeTransitionDirections.UpToDown:
                        transitionBrush.StartPoint = new Point(0.5, 0);
                        transitionBrush.EndPoint = new Point(0.5, 1);
                        break;
                    case WipeTransitionDirections.LeftToRight:
                        transitionBrush.StartPoint = new Point(0, 0.5);
                        transitionBrush.EndPoint = new Point(1, 0.5);
                        break;
                    case WipeTransitionDirections.RightToLeft:
                        transitionBrush.EndPoint = new Point(0, 0.5);
                        transitionBrush.StartPoint = new Point(1, 0.5);
                        break;
                }

                // Colors are reversed from the source mask. The target starts fully transparent
                // and is fully opaque once its stops reach 1.0 and 1.3. Since both masks share the
                // same edge and timing, their alphas add up to full opacity at every offset.
                GradientStop first = new GradientStop(Color.FromArgb(255, 0, 0, 0), -0.3);
                GradientStop second = new GradientStop(Color.FromArgb(0, 0, 0, 0), 0);

                TransitionHost.RegisterName("TargetFirstStop", first);
                TransitionHost.RegisterName("TargetSecondStop", second);

                transitionBrush.GradientStops.Add(first);
                transitionBrush.GradientStops.Add(second);

                TargetElement.OpacityMask = transitionBrush;

                var animation1 = new DoubleAnimation();
                var animation2 = new DoubleAnimation();
                animation1.By = 1.3;
                animation2.By = 1.3;

                Storyboard.SetTargetName(animation1, "TargetFirstStop");
                Storyboard.SetTargetProperty(animation1, new PropertyPath(GradientStop.OffsetProperty));

                Storyboard.SetTargetName(animation2, "TargetSecondStop");
                Storyboard.SetTargetProperty(animation2, new PropertyPath(GradientStop.OffsetProperty));

                animation1.Duration = Duration;
                animation2.Duration = Duration;

                _refStoryboard.Children.Add(animation1);
                _refStoryboard.Children.Add(animation2);
            }

            _refStoryboard.Completed += OnStoryboardCompleted;
            // Begin resolves the stop names in TransitionHost's namescope, and isControllable true
            // lets Dispose Stop and Remove the storyboard with that host.
            _refStoryboard.Begin(TransitionHost, true);

            return true;
        }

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

                foreach (var t in _refStoryboard.Children)
                {
                    Storyboard.SetTarget(t, null);
                }
            }

            // Unregistering mirrors registration, since names are registered only for elements
            // that were non-null at Start. All of this must run before base.Dispose, which clears
            // TransitionHost and both elements.
            if (SourceElement != null)
            {
                if (TransitionHost != null)
                {
                    TransitionHost.UnregisterName("SourceFirstStop");
                    TransitionHost.UnregisterName("SourceSecondStop");
                }

                SourceElement.OpacityMask = null;
            }
            if (TargetElement != null)
            {
                if (TransitionHost != null)
                {
                    TransitionHost.UnregisterName("TargetFirstStop");
                    TransitionHost.UnregisterName("TargetSecondStop");
                }

                TargetElement.OpacityMask = null;
            }
            base.Dispose();
            
        }

    }
}

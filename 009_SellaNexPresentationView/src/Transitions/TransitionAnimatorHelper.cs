/*
 * Builds the view-side animator that matches a screen-transition model. It tests the model's
 * runtime type in a fixed order and copies the model's settings (direction, zoom point, duration)
 * onto a new animator.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using SellaNex.Presentation.Transitions.ScreenTransitions;

namespace SellaNex.Presentation.View.Transitions
{
    public static class TransitionAnimatorHelper
    {
        /// <summary>
        /// Returns null for a null transition or for a type that none of the checks match. Checks
        /// run in order and the first match wins, so a type matching more than one check gets the
        /// earlier animator.
        /// </summary>
        public static AbstractTransitionAnimator CreateAnimator(AbstractScreenTransition refScreenTransition)
        {
            AbstractTransitionAnimator refAnimator = null;

            if (refScreenTransition is CrossFadeScreenTransition)
            {
                CrossFadeTransitionAnimator refCrossFadeAnimator = new CrossFadeTransitionAnimator();

                refAnimator = refCrossFadeAnimator;
            }
            else if (refScreenTransition is BlackFadeScreenTransition)
            {
                BlackFadeTransitionAnimator refBlackFadeTransitionAnimator = new BlackFadeTransitionAnimator();

                refAnimator = refBlackFadeTransitionAnimator;
            }
            else if (refScreenTransition is SlideScreenTransition)
            {
                refAnimator = new SlideTransitionAnimator()
                {
                    Direction = (refScreenTransition as SlideScreenTransition).Direction
                };
            }
            else if (refScreenTransition is ZoomInScreeenTransition)
            {
                refAnimator = new ZoomInTransitionAnimator()
                {
                    X = (refScreenTransition as ZoomInScreeenTransition).X,
                    Y = (refScreenTransition as ZoomInScreeenTransition).Y
                };
            }
            else if (refScreenTransition is ZoomOutScreeenTransition)
            {
                // X and Y are handed over as given; the zoom-out animator reads them as host
                // pixels and centres the zoom when they are not accepted as valid numbers.
                refAnimator = new ZoomOutTransitionAnimator()
                {
                    X = (refScreenTransition as ZoomOutScreeenTransition).X,
                    Y = (refScreenTransition as ZoomOutScreeenTransition).Y
                };
            }
            else if (refScreenTransition is WipeScreenTransition)
            {
                refAnimator = new WipeTransitionAnimator()
                {
                    Direction = (refScreenTransition as WipeScreenTransition).Direction
                };
            }
            else if (refScreenTransition is CircularScreenTransition)
            {
                refAnimator = new CircularTransitionAnimator()
                {
                    Direction = (refScreenTransition as CircularScreenTransition).Direction
                };
            }

            if (refAnimator != null)
            {
                // Duration is set here, after the type-specific setup, so each created animator
                // gets the transition's duration. When nothing matched this step is skipped, so a
                // null transition is never dereferenced.
                refAnimator.Duration = refScreenTransition.Duration;
            }

            return refAnimator;
        }
    }
}

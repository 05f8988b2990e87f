/*
 * Builds WPF storyboards that show or hide an element by animating its opacity and the X and Y
 * scale of the first transform in its RenderTransform group. Each animation gets a cubic or bounce
 * easing chosen from a tweening type. The show and hide builders both create a storyboard with a
 * shared name and fill it through the two Add methods, which call GetEasingFunction. The
 * storyboards set no target object, so the caller supplies one when starting them. That target's
 * RenderTransform must be a TransformGroup whose first child is a ScaleTransform, or the scale
 * property path will not resolve.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SellaNex.Animations.Tweening;

namespace SellaNex.Controls.Helpers.Animations
{
    public static class IFWAnimationsHelper
    {
        /// <summary>
        /// Every show and hide storyboard carries this name, and IFWStoryboardAnimationTask passes
        /// a named storyboard to the scheduler's RegisterAnimationProperty when it starts it.
        /// </summary>
        private const string ShowHideStoryboardName = "ShowHideStoryboard";

        public static Storyboard CreateShowItemStoryboard(Duration duration, IFWTweeningTypes tweeningType, bool animeScale, bool animeOpacity)
        {
            Storyboard storyboard = new Storyboard();
            storyboard.Name = ShowHideStoryboardName;
            storyboard.Duration = duration;

            // When scale or opacity is not animated, a zero-length 0 to 1 animation is still
            // added, so the element jumps to full scale or full opacity at once instead of keeping
            // the value a hide left behind.
            if (animeScale)
            {
                AddScaleAnimation(storyboard, 0, 1, duration, tweeningType);
            }
            else
            {
                AddScaleAnimation(storyboard, 0, 1, new Duration(TimeSpan.Zero), tweeningType);
            }

            if (animeOpacity)
            {
                AddOpacityAnimation(storyboard, 0, 1, duration, tweeningType);
            }
            else
            {
                AddOpacityAnimation(storyboard, 0, 1, new Duration(TimeSpan.Zero), tweeningType);
            }

            return storyboard;
        }

        public static Storyboard CreateHideItemStoryboard(Duration duration, IFWTweeningTypes tweeningType, bool animeScale, bool animeOpacity)
        {
            Storyboard storyboard = new Storyboard();
            storyboard.Name = ShowHideStoryboardName;
            storyboard.Duration = duration;

            // Unlike the show builder, a property whose flag is off gets no animation at all and
            // keeps its current value; with both flags off the storyboard is empty.
            if (animeScale)
                AddScaleAnimation(storyboard, 1, 0, duration, tweeningType);

            if (animeOpacity)
                AddOpacityAnimation(storyboard, 1, 0, duration, tweeningType);

            return storyboard;
        }

        public static void AddOpacityAnimation(Storyboard storyboard, double fromValue, double toValue, Duration duration, IFWTweeningTypes tweeningType)
        {
            DoubleAnimation oAnimation = new DoubleAnimation(fromValue, toValue, duration);
            // A tweening type with no case in GetEasingFunction yields null here, which leaves the
            // animation linear.
            oAnimation.EasingFunction = GetEasingFunction(tweeningType);
            Storyboard.SetTargetProperty(oAnimation, new PropertyPath(UIElement.OpacityProperty));
            storyboard.Children.Add(oAnimation);
        }

        public static void AddScaleAnimation(Storyboard storyboard, double fromValue, double toValue, Duration duration, IFWTweeningTypes tweeningType)
        {
            DoubleAnimation animationX = new DoubleAnimation(fromValue, toValue, duration);
            animationX.EasingFunction = GetEasingFunction(tweeningType);

            // X and Y get separate animations over the same range and duration, so the element
            // scales evenly in both directions, each with its own easing instance.
            DoubleAnimation animationY = new DoubleAnimation(fromValue, toValue, duration);
            animationY.EasingFunction = GetEasingFunction(tweeningType);

            // Index [0] of the group's children must be the ScaleTransform.
            Storyboard.SetTargetProperty(animationX, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleX)"));
            Storyboard.SetTargetProperty(animationY, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleY)"));

            storyboard.Children.Add(animationX);
            storyboard.Children.Add(animationY);
        }

        /// <summary>
        /// The three ease types map to a cubic curve in the matching EasingMode, and eBounce maps
        /// to a BounceEase with default settings. Any other value returns null, meaning no easing.
        /// Each call creates a new object.
        /// </summary>
        public static IEasingFunction GetEasingFunction(IFWTweeningTypes type)
        {
            switch (type)
            {
                case IFWTweeningTypes.eEaseIn:
                    return new CubicEase()
                    {
                        EasingMode = EasingMode.EaseIn
                    };
                case IFWTweeningTypes.eEaseOut:
                    return new CubicEase()
                    {
                        EasingMode = EasingMode.EaseOut
                    };
                case IFWTweeningTypes.eEaseInOut:
                    return new CubicEase()
                    {
                        EasingMode = EasingMode.EaseInOut
                    };
                case IFWTweeningTypes.eBounce:
                    return new BounceEase();
                default:
                    return null;
            }
        }
    }
}

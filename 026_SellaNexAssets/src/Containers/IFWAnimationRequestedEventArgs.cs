using SellaNex.Animations;
using SellaNex.Animations.Tweening;
using SellaNex.MVVM.ViewModel.Attributes;
using System;

namespace SellaNex.Assets.Containers
{
    /// <summary>
    /// Carries one show/hide animation request for a container. Every field is a plain settable
    /// property with no validation, so the handler must cope with zero or negative durations and a
    /// null EndAnimationDelegate.
    /// </summary>
    public class IFWAnimationRequestedEventArgs : EventArgs
    {
        /// <summary>
        /// Duration of the animation
        /// </summary>
        public long Duration { get; set; }

        /// <summary>
        /// The number of times to repeat the animation
        /// </summary>
        public long RepeatCount { get; set; }

        /// <summary>
        /// The easing function to use
        /// </summary>
        public IFWTweeningTypes Easing { get; set; }

        /// <summary>
        /// True to animate the start the of the animation at the end of the animation
        /// </summary>
        public Boolean ResetAtEnd { get; set; }

        /// <summary>
        /// Gets or sets the repeat behavior of the timeline.
        /// </summary>
        public IFWAnimationRepeatBehaviors RepeatBehavior { get; set; }

        /// <summary>
        /// Gets or sets the duration to wait before repeating
        /// </summary>
        public long DelayBeforeRepeat { get; set; }

        /// <summary>
        /// Gets or sets the type of requested animation
        /// </summary>
        public IFWVisibilityAnimationType VisibilityAnimationType { get; set; }

        /// <summary>
        /// gets or sets the delegate to fire when the animation ends
        /// </summary>
        public Action EndAnimationDelegate { get; set; }
    }
}

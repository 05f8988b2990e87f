/*
 * Contract for a container with settable X and Y and two animated moves, AnimatedMoveTo and
 * AnimatedMoveBy, which take an X/Y pair followed by the same duration, tweening, run-count,
 * repeat, delay and reset arguments as the rotation calls.
 */
using SellaNex.Animations;
using SellaNex.Animations.Tweening;

namespace SellaNex.Assets.Containers
{
    public interface IIFWContainerWithPosition
    {
        double X { get; set; }
        double Y { get; set; }

        void AnimatedMoveTo(double dX, double dY, double dDuration,
            IFWTweeningTypes eTweeningTypes, long nRunningCount,
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            double dDelayBeforeRepeat, bool bResetAtEnd);
        void AnimatedMoveBy(double dX, double dY, double dDuration,
            IFWTweeningTypes eTweeningTypes, long nRunningCount,
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            double dDelayBeforeRepeat, bool bResetAtEnd);
    }
}

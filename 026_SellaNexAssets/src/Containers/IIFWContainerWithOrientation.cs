/*
 * Contract for a container with a settable orientation angle and two animated rotation calls that
 * share one parameter list: angle, duration, tweening type, run count, repeat behavior, delay
 * before repeating and whether to reset at the end.
 */
using SellaNex.Animations;
using SellaNex.Animations.Tweening;

namespace SellaNex.Assets.Containers
{
    public interface IIFWContainerWithOrientation
    {
        double Orientation { get; set; }


        void RotateTo(double dAngle, double dDuration,
            IFWTweeningTypes eTweeningTypes, long nRunningCount,
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            double dDelayBeforeRepeat, bool bResetAtEnd);
        void RotateBy(double dAngle, double dDuration,
            IFWTweeningTypes eTweeningTypes, long nRunningCount,
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            double dDelayBeforeRepeat, bool bResetAtEnd);
    }
}

/*
 * Animates a double property by straight linear interpolation of the tweened factor.
 */
using SellaNex.Animations.Tweening;

namespace SellaNex.Animations.Tasks
{
    public class IFWDoubleAnimationTask : IFWAnimationTask<double>
    {
        public IFWDoubleAnimationTask(long nDelay, object objTarget, string strPropertyName, double refValue, long nAnimationDuration, IFWTweeningTypes eTweeningTypes,
            long nRunningCount, IFWAnimationRepeatBehaviors eRepeatBehavior, EndValueInitializer<double> dlgEndValueInitializer, long nTimeBeforeRepeat, bool bResetAtEnd)
            : base(nDelay, objTarget, strPropertyName, refValue, nAnimationDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dlgEndValueInitializer,nTimeBeforeRepeat, bResetAtEnd)
        {
        }

        /// <summary>
        /// A factor outside 0..1, as an overshooting tween produces, extrapolates past the end:
        /// going from 0 to 10 at factor 1.1 gives 11.
        /// </summary>
        protected override double Interpolate(double refStartValue, double refEndValue, double dFactor)
        {
            return refStartValue + (refEndValue - refStartValue) * dFactor;
        }

    }
}

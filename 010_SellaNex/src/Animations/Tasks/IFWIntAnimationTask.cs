/*
 * Animates an int property, interpolating in double and truncating the result.
 */
using SellaNex.Animations.Tweening;

namespace SellaNex.Animations.Tasks
{
    public class IFWIntAnimationTask : IFWAnimationTask<int>
    {
        public IFWIntAnimationTask(long nDelay, object objTarget, string strPropertyName, int refValue, long nAnimationDuration, IFWTweeningTypes eTweeningTypes,
            long nRunningCount, IFWAnimationRepeatBehaviors eRepeatBehavior, EndValueInitializer<int> dlgEndValueInitializer, long nTimeBeforeRepeat, bool bResetAtEnd)
            : base(nDelay, objTarget, strPropertyName, refValue, nAnimationDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dlgEndValueInitializer,nTimeBeforeRepeat,bResetAtEnd)
        {
        }

        protected override int Interpolate(int refStartValue, int refEndValue, double dFactor)
        {
            // The cast truncates toward zero: 0 to 10 at factor 0.55 gives 5.5, stored as 5, and 0
            // to -10 gives -5.5, stored as -5.
            return (int)(refStartValue + (refEndValue - (double)refStartValue) * dFactor);
        }

    }
}

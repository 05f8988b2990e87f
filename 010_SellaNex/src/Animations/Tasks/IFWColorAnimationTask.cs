/*
 * Animates an IFWColor property by interpolating each of the R, G, B and A channels separately
 * between the captured start and end colors.
 */
using SellaNex.Animations.Tweening;
using SellaNex.Common;

namespace SellaNex.Animations.Tasks
{
    public class IFWColorAnimationTask : IFWAnimationTask<IFWColor>
    {
        public IFWColorAnimationTask(long nDelay, object objTarget, string strPropertyName, IFWColor refValue
            , long nAnimationDuration, IFWTweeningTypes eTweeningTypes, long nRunningCount, 
            IFWAnimationRepeatBehaviors eRepeatBehavior, EndValueInitializer<IFWColor> dlgEndValueInitializer, long nTimeBeforeRepeat, bool bResetAtEnd)
            : base(nDelay, objTarget, strPropertyName, refValue, nAnimationDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dlgEndValueInitializer, nTimeBeforeRepeat, bResetAtEnd)
        {
        }

        /// <summary>
        /// A null end keeps the start color, a null start jumps to the end, and both null yield
        /// null. E.g. R going from 0 to 255 at factor 0.5 gives 127.5, stored as 127.
        /// </summary>
        protected override IFWColor Interpolate(IFWColor refStartValue, IFWColor refEndValue, double dFactor)
        {
            if (refEndValue == null)
                return refStartValue;
            else if (refStartValue == null)
                return refEndValue;
            else
            {
                // Each channel is truncated to a byte. A tween factor outside 0..1 can go past
                // 0..255, so each channel is clamped to that range before the cast.
                return new IFWColor()
                {
                    R = (byte)System.Math.Max(0.0, System.Math.Min(255.0, refStartValue.R + (refEndValue.R - refStartValue.R) * dFactor)),
                    G = (byte)System.Math.Max(0.0, System.Math.Min(255.0, refStartValue.G + (refEndValue.G - refStartValue.G) * dFactor)),
                    B = (byte)System.Math.Max(0.0, System.Math.Min(255.0, refStartValue.B + (refEndValue.B - refStartValue.B) * dFactor)),
                    A = (byte)System.Math.Max(0.0, System.Math.Min(255.0, refStartValue.A + (refEndValue.A - refStartValue.A) * dFactor))
                };
            }
        }

    }
}

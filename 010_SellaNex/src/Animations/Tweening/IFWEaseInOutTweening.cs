/*
 * Cubic Bezier easing that starts slowly, speeds up, then slows to the end.
 */
namespace SellaNex.Animations.Tweening
{
    public class IFWEaseInOutTweening : IFWCubicBezierTweening
    {
        public IFWEaseInOutTweening()
            : base(0.645, 0.045, 0.355, 1.000)
        {
        }
    }
}

/*
 * Cubic Bezier easing whose second control point, with y at 1.5, overshoots past 1.
 */
namespace SellaNex.Animations.Tweening
{
    public class IFWBounceTweening : IFWCubicBezierTweening
    {
        public IFWBounceTweening()
            : base(0.25, 0.25, 0.8, 1.5)
        {
        }
    }
}

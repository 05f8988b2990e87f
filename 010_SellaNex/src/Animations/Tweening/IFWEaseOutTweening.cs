/*
 * Cubic Bezier easing that starts fast and decelerates toward the end.
 */
namespace SellaNex.Animations.Tweening
{
    public class IFWEaseOutTweening : IFWCubicBezierTweening
    {
        public IFWEaseOutTweening()
            : base(0.215, 0.610, 0.355, 1.000)
        {
        }
    }
}

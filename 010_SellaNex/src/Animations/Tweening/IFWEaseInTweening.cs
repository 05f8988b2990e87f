/*
 * Cubic Bezier easing that starts slowly and accelerates toward the end.
 */
namespace SellaNex.Animations.Tweening
{
    public class IFWEaseInTweening : IFWCubicBezierTweening
    {
        public IFWEaseInTweening()
            : base(0.550, 0.055, 0.675, 0.190)
        {
        }
    }
}

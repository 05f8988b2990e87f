/*
 * Identity easing that returns progress unchanged, giving constant speed.
 */
namespace SellaNex.Animations.Tweening
{
    public class IFWLinearTweening : IFWTweening
    {
        public override double Tween(double dProgress)
        {
            return dProgress;
        }
    }
}

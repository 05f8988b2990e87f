/*
 * Base for easing curves that map animation progress 0..1 to an output factor.
 */
namespace SellaNex.Animations.Tweening
{
    public abstract class IFWTweening
    {
        public abstract double Tween(double dProgress);
    }
}

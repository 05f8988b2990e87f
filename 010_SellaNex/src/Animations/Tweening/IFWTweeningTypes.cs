/*
 * Enumerates five easing choices: ease in-out, in, out, linear and bounce.
 */
namespace SellaNex.Animations.Tweening 
{
    public enum IFWTweeningTypes
    {
        eEaseInOut,
        eEaseIn,
        eEaseOut,
        eLinear,
        eBounce
    }
}

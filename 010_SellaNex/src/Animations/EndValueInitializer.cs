/*
 * Declares a delegate that takes two T values and returns a T.
 */
namespace SellaNex.Animations
{
    public delegate T EndValueInitializer<T>(T refStartValue, T refValue);
}

/*
 * Names three value kinds: Double, Point and Color.
 */
namespace SellaNex.Behaviors
{
    public enum ValueTypes
    {
        Double,
        Point,
        Color
    }
}

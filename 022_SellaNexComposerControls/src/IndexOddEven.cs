/*
 * Odd is explicitly zero and Even is one, so integer casts follow those values.
 */
namespace SellaNex.Composer.Controls
{
    public enum IndexOddEven
    {
        Odd = 0,
        Even = 1
    }
}

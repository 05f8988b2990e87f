/*
 * Three values numbered in declared order: Before is 0, Selected is 1, After is 2.
 */
namespace SellaNex.Composer.Controls
{
    public enum SelectionLocation
    {
        Before, Selected, After
    }
}

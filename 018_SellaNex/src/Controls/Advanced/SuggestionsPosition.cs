/*
 * Declares two parallel Top/Bottom enums, one for where suggestions go and one for where values
 * go.
 */
namespace SellaNex.Controls.Advanced
{
    public enum SuggestionsPosition
    {
        Top,
        Bottom
    }

    public enum ValuesPositions
    {
        Top,
        Bottom
    }
}

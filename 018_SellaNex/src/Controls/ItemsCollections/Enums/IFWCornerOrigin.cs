/*
 * Names the four corner origins: top-left, top-right, bottom-left and bottom-right.
 */
namespace SellaNex.Controls.ItemsCollections.Enums
{
    public enum IFWCornerOrigin
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}

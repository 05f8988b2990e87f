/*
 * Lists the feedback directions: any, horizontal or vertical, or one of left, right, up and down.
 */
namespace SellaNex.Behaviors
{
    public enum IFWFeedbackDirection
    {
        Any,
        Horizontal,
        Vertical,
        Left,
        Right,
        Up,
        Down
    }
}

/*
 * Names four slider button directions, listed clockwise from Up: Right, Down and Left.
 */
namespace SellaNex.Controls.Common
{
    public enum IFWSliderButtonDirections
    {
        Up,
        Right,
        Down,
        Left
    }
}

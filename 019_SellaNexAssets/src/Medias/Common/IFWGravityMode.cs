/*
 * Five browsable gravity modes: None first, making it the zero default value, followed by the four
 * directions.
 */
using SellaNex.Attributes;

namespace SellaNex.Assets.Medias.Common
{
    public enum IFWGravityMode
    {
        [IFWComposer(DisplayedName = "None", IsBrowsable = true)]
        None,

        [IFWComposer(DisplayedName = "Down", IsBrowsable = true)]
        Down,

        [IFWComposer(DisplayedName = "Up", IsBrowsable = true)]
        Up,

        [IFWComposer(DisplayedName = "Left", IsBrowsable = true)]
        Left,

        [IFWComposer(DisplayedName = "Right", IsBrowsable = true)]
        Right
    }
}

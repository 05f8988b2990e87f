/*
 * Defines two enums, one for keyboard kinds and one for the points at which a text input hide
 * instruction applies.
 */
using SellaNex.Attributes;

namespace SellaNex.Assets.Inputs.InputViews
{
    /// <summary>
    /// Text input text key types
    /// </summary>
    public enum IFWKeyboardType
    {
        /// <summary>
        /// UNDEFINED comes first, so it is the zero default value, and it is the only keyboard
        /// value marked not browsable.
        /// </summary>
        [IFWComposer(DisplayedName = "UNDEFINED", Description = "Default keyboard", IsBrowsable = false)]
        UNDEFINED,

        [IFWComposer(DisplayedName = "ALPHANUMERIC", Description = "ALPHANUMERIC keyboard", IsBrowsable = true)]
        ALPHANUMERIC,

        [IFWComposer(DisplayedName = "NUMPAD", Description = "NUMPAD keyboard", IsBrowsable = true)]
        NUMPAD
    }

    /// <summary>
    /// Text input hide instructions types
    /// </summary>
    public enum IFWTextInputHideInstruction
    {
        [IFWComposer(DisplayedName = "When enter edit state", IsBrowsable = true)]
        WhenEnterEditState,

        [IFWComposer(DisplayedName = "When character is typed", IsBrowsable = true)]
        WhenCharacterIsTyped
    }
}

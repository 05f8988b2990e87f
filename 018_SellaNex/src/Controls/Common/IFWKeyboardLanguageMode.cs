/*
 * Names four keyboard layer modes: Normal, Shift, Alt, and Alt combined with Shift.
 */
namespace SellaNex.Controls.Common
{
    public enum IFWKeyboardLanguageMode
    {
        Normal,
        Shift,
        Alt,
        AltShift

    }
}

/*
 * Names 22 special keyboard keys. They cover Shift, Ctrl, Maj, Alt and AltGr, editing keys, the
 * four arrows, and paging and navigation keys, plus MajS and MajL.
 */
namespace SellaNex.Controls.Common.Enums
{
    public enum IFWKeyboardSystemKey
    {
        Shift,
        Ctrl,
        Maj,
        Alt,
        AltGr,
        Space,
        Tab,
        Backspace,
        Return,
        Escape,
        KeyUp,
        KeyDown,
        KeyLeft,
        KeyRight,
        Suppr,
        End,
        Beginning,
        PageUp,
        PageDown,
        Insert,
        MajS,
        MajL
    }
}

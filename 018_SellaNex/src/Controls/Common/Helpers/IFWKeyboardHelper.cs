/*
 * Turns WPF key values into Windows keyboard data: a hand-written table for virtual-key codes, a
 * character lookup through user32, and a yes/no test for non-text keys. GetCharFromKey alone uses
 * the native declarations, in a fixed order: read the thread's keyboard state, map the virtual key
 * to a scan code, then translate with ToUnicode. KeyToVirtualKeyCode and IsSystemKey are plain
 * switch tables with no shared state, so every method can be called on its own.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;

namespace SellaNex.Controls.Common.Helpers
{
    /// <summary>
    /// Static holder for the interop declarations and key helpers; it keeps no fields, so calls
    /// share nothing but the native keyboard state they read.
    /// </summary>
    public static class IFWKeyboardHelper
    {
        /// <summary>
        /// Writes the character(s) for a key into pwszBuff, at most cchBuff of them, and returns -1
        /// for a dead key, 0 for no translation, or the count of characters written.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff, int cchBuff, uint wFlags);

        /// <summary>
        /// Fills a 256-byte array, one byte per virtual-key code, with the current up/down and
        /// toggle state; GetCharFromKey ignores the bool result.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        /// <summary>
        /// Converts between virtual-key codes, scan codes and characters, with the direction chosen
        /// by the MapType argument.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        /// <summary>
        /// Selects the conversion MapVirtualKey performs; GetCharFromKey uses only
        /// virtual-key-to-scan-code.
        /// </summary>
        public enum MapType : uint
        {
            MAPVK_VK_TO_VSC = (0x0),
            MAPVK_VSC_TO_VK = (0x1),
            MAPVK_VK_TO_CHAR = (0x2),
            MAPVK_VSC_TO_VK_EX = (0x3)
        }

        /// <summary>
        /// Maps a WPF Key to a byte code through an explicit table; only the keys listed get a
        /// code, and everything else, including letters, digit-row keys and most OEM punctuation
        /// keys, falls through to 0. For example, Key.F5 gives 0x74, while Key.A gives 0.
        /// GetCharFromKey does not use this table; it relies on KeyInterop.VirtualKeyFromKey
        /// instead.
        /// </summary>
        public static byte KeyToVirtualKeyCode(Key key)
        {
            // Zero doubles as the "not in the table" result, so callers must treat 0 as unmapped
            // rather than as a real code.
            byte keyCode = 0;
            switch (key)
            {
                case Key.Cancel:
                    keyCode = 0x03;
                    break;
                case Key.Back:
                    keyCode = 0x08;
                    break;
                case Key.Tab:
                    keyCode = 0x09;
                    break;
                case Key.Clear:
                    keyCode = 0x0C;
                    break;
                case Key.Return:
                    keyCode = 0x0D;
                    break;
                case Key.Pause:
                    keyCode = 0x13;
                    break;
                case Key.Capital:
                    keyCode = 0x14;
                    break;
                case Key.KanaMode:
                    keyCode = 0x15;
                    break;
                case Key.JunjaMode:
                    keyCode = 0x17;
                    break;
                case Key.FinalMode:
                    keyCode = 0x18;
                    break;
                case Key.HanjaMode:
                    keyCode = 0x19;
                    break;
                case Key.Escape:
                    keyCode = 0x1B;
                    break;
                case Key.ImeConvert:
                    keyCode = 0x1C;
                    break;
                case Key.ImeNonConvert:
                    keyCode = 0x1D;
                    break;
                case Key.ImeAccept:
                    keyCode = 0x1E;
                    break;
                case Key.ImeModeChange:
                    keyCode = 0x1F;
                    break;
                case Key.Space:
                    keyCode = 0x20;
                    break;
                case Key.Prior:
                    keyCode = 0x21;
                    break;
                case Key.Next:
                    keyCode = 0x22;
                    break;
                case Key.End:
                    keyCode = 0x23;
                    break;
                case Key.Home:
                    keyCode = 0x24;
                    break;
                case Key.Left:
                    keyCode = 0x25;
                    break;
                case Key.Up:
                    keyCode = 0x26;
                    break;
                case Key.Right:
                    keyCode = 0x27;
                    break;
                case Key.Down:
                    keyCode = 0x28;
                    break;
                case Key.Select:
                    keyCode = 0x29;
                    break;
                case Key.Print:
                    keyCode = 0x2A;
                    break;
                case Key.Execute:
                    keyCode = 0x2B;
                    break;
                case Key.Snapshot:
                    keyCode = 0x2C;
                    break;
                case Key.Insert:
                    keyCode = 0x2D;
                    break;
                case Key.Delete:
                    keyCode = 0x2E;
                    break;
                case Key.Help:
                    keyCode = 0x2F;
                    break;
                // The codes jump here from 0x2F to 0x5B because the letter and digit codes in
                // between are not listed and reach the default branch.
                case Key.LWin:
                    keyCode = 0x5B;
                    break;
                case Key.RWin:
                    keyCode = 0x5C;
                    break;
                case Key.Apps:
                    keyCode = 0x5D;
                    break;
                // The numeric keypad codes run 0x60 to 0x6F in key order, so NumPad7 is 0x60 + 7 =
                // 0x67.
                case Key.NumPad0:
                    keyCode = 0x60;
                    break;
                case Key.NumPad1:
                    keyCode = 0x61;
                    break;
                case Key.NumPad2:
                    keyCode = 0x62;
                    break;
                case Key.NumPad3:
                    keyCode = 0x63;
                    break;
                case Key.NumPad4:
                    keyCode = 0x64;
                    break;
                case Key.NumPad5:
                    keyCode = 0x65;
                    break;
                case Key.NumPad6:
                    keyCode = 0x66;
                    break;
                case Key.NumPad7:
                    keyCode = 0x67;
                    break;
                case Key.NumPad8:
                    keyCode = 0x68;
                    break;
                case Key.NumPad9:
                    keyCode = 0x69;
                    break;
                case Key.Multiply:
                    keyCode = 0x6A;
                    break;
                case Key.Add:
                    keyCode = 0x6B;
                    break;
                case Key.Separator:
                    keyCode = 0x6C;
                    break;
                case Key.Subtract:
                    keyCode = 0x6D;
                    break;
                case Key.Decimal:
                    keyCode = 0x6E;
                    break;
                case Key.Divide:
                    keyCode = 0x6F;
                    break;
                // Function keys are consecutive from 0x70, so F24 is 0x70 + 23 = 0x87.
                case Key.F1:
                    keyCode = 0x70;
                    break;
                case Key.F2:
                    keyCode = 0x71;
                    break;
                case Key.F3:
                    keyCode = 0x72;
                    break;
                case Key.F4:
                    keyCode = 0x73;
                    break;
                case Key.F5:
                    keyCode = 0x74;
                    break;
                case Key.F6:
                    keyCode = 0x75;
                    break;
                case Key.F7:
                    keyCode = 0x76;
                    break;
                case Key.F8:
                    keyCode = 0x77;
                    break;
                case Key.F9:
                    keyCode = 0x78;
                    break;
                case Key.F10:
                    keyCode = 0x79;
                    break;
                case Key.F11:
                    keyCode = 0x7A;
                    break;
                case Key.F12:
                    keyCode = 0x7B;
                    break;
                case Key.F13:
                    keyCode = 0x7C;
                    break;
                case Key.F14:
                    keyCode = 0x7D;
                    break;
                case Key.F15:
                    keyCode = 0x7E;
                    break;
                case Key.F16:
                    keyCode = 0x7F;
                    break;
                case Key.F17:
                    keyCode = 0x80;
                    break;
                case Key.F18:
                    keyCode = 0x81;
                    break;
                case Key.F19:
                    keyCode = 0x82;
                    break;
                case Key.F20:
                    keyCode = 0x83;
                    break;
                case Key.F21:
                    keyCode = 0x84;
                    break;
                case Key.F22:
                    keyCode = 0x85;
                    break;
                case Key.F23:
                    keyCode = 0x86;
                    break;
                case Key.F24:
                    keyCode = 0x87;
                    break;
                case Key.NumLock:
                    keyCode = 0x90;
                    break;
                case Key.Scroll:
                    keyCode = 0x91;
                    break;
                case Key.LeftShift:
                    keyCode = 0xA0;
                    break;
                case Key.RightShift:
                    keyCode = 0xA1;
                    break;
                case Key.LeftCtrl:
                    keyCode = 0xA2;
                    break;
                case Key.RightCtrl:
                    keyCode = 0xA3;
                    break;
                case Key.LeftAlt:
                    keyCode = 0xA4;
                    break;
                case Key.RightAlt:
                    keyCode = 0xA5;
                    break;
                case Key.Attn:
                    keyCode = 0xF6;
                    break;
                case Key.CrSel:
                    keyCode = 0xF7;
                    break;
                case Key.ExSel:
                    keyCode = 0xF8;
                    break;
                case Key.EraseEof:
                    keyCode = 0xF9;
                    break;
                case Key.Play:
                    keyCode = 0xFA;
                    break;
                case Key.Zoom:
                    keyCode = 0xFB;
                    break;
                case Key.NoName:
                    keyCode = 0xFC;
                    break;
                case Key.Pa1:
                    keyCode = 0xFD;
                    break;
                case Key.OemClear:
                    keyCode = 0xFE;
                    break;
                // Any Key not matched above, such as Key.None or Key.OemComma, returns 0.
                default:
                    keyCode = 0;
                    break;
            }
            return keyCode;
        }

        /// <summary>
        /// Returns the character the key would type under the current keyboard state and layout, or
        /// a space when the key produces none. The Space key itself also yields ' ', so callers
        /// cannot tell "no character" from a typed space by the result alone.
        /// </summary>
        public static char GetCharFromKey(Key key)
        {
            // Space is the fallback that survives every path where ToUnicode gives nothing usable.
            char ch = ' ';

            // Uses the framework's own Key-to-virtual-key conversion, which also covers letters
            // and digits that KeyToVirtualKeyCode leaves at 0.
            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            // GetKeyboardState needs room for all 256 virtual-key codes.
            byte[] keyboardState = new byte[256];
            // Reading the live state lets Shift, AltGr and Caps Lock shape the result; with Shift
            // held, Key.A comes back upper-case on a layout that has one.
            GetKeyboardState(keyboardState);

            // ToUnicode expects the hardware scan code alongside the virtual key, so it is derived
            // here rather than passed as zero.
            uint scanCode = MapVirtualKey((uint)virtualKey, MapType.MAPVK_VK_TO_VSC);
            // Capacity 2 is passed as cchBuff, so at most two characters come back, enough for one
            // UTF-16 surrogate pair or a two-character result.
            StringBuilder stringBuilder = new StringBuilder(2);

            // Flags 0 requests the default translation behaviour.
            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
            // An empty buffer means nothing was written, so the space fallback is kept whatever
            // result says.
            if (stringBuilder.Length > 0)
            {
                switch (result)
                {
                    // A dead key such as an accent waiting for a following letter returns -1; the
                    // character in the buffer is ignored and the space fallback stands.
                    case -1:
                        break;
                    // Zero means the key has no translation in the current state.
                    case 0:
                        break;
                    case 1:
                        ch = stringBuilder[0];
                        break;
                    // A count of 2 returns only the first character, so the second half of a
                    // surrogate pair or the second of two characters is dropped.
                    default:
                        ch = stringBuilder[0];
                        break;
                }
            }
            return ch;
        }

        /// <summary>
        /// Reports whether a key belongs to the fixed set of navigation, editing, function,
        /// modifier and lock keys listed below; every other key returns false. The list is narrower
        /// than the code table above: Key.Home, Key.End, Key.Return, Key.Space, and F13 to F24 are
        /// absent, so Key.Home returns false while Key.Prior returns true.
        /// </summary>
        public static bool IsSystemKey(Key refKey)
        {
            switch (refKey)
            {
                case Key.Tab:
                case Key.Back:
                case Key.Left:
                case Key.Right:
                case Key.Up:
                case Key.Down:
                case Key.Prior:
                case Key.Next:
                case Key.Escape:
                case Key.F1:
                case Key.F2:
                case Key.F3:
                case Key.F4:
                case Key.F5:
                case Key.F6:
                case Key.F7:
                case Key.F8:
                case Key.F9:
                case Key.F10:
                case Key.F11:
                case Key.F12:
                case Key.Capital:
                case Key.Cancel:
                case Key.LeftAlt:
                case Key.LeftCtrl:
                case Key.LeftShift:
                case Key.RightAlt:
                case Key.RightCtrl:
                case Key.RightShift:
                case Key.LWin:
                case Key.RWin:
                case Key.Delete:
                case Key.Print:
                case Key.Snapshot:
                case Key.NumLock:
                case Key.Insert:
                case Key.Help:
                case Key.Select:
                    // Any key in the grouped cases reaches this single return, so adding a key
                    // means adding another case label above it.
                    return true;
                default:
                    return false;
            }
        }
    }
}

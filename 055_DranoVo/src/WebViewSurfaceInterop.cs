/*
 * Declares the Win32 input structures and the P/Invoke signatures this project uses for keyboard
 * input, keyboard layout lookup, raw memory copies and named file mappings, plus the row copy that
 * Paint calls. INPUT overlays the keyboard, mouse and hardware data at one offset, selected by its
 * type field. InputType and KeyInputFlags take their values from UnsafeMethods constants, so the
 * enum and raw forms stay equal.
 */
using System.Runtime.InteropServices;
using System;
using System.Security;
using System.Windows.Controls;
using System.Windows.Interop;

namespace DranoVo
{
    /// <summary>
    /// wVk is a virtual-key code, wScan a scan code, and dwFlags takes values such as
    /// KEYEVENTF_KEYUP.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct KEYBDINPUT
    {
        public UInt16 wVk;
        public UInt16 wScan;
        public UInt32 dwFlags;
        public UInt32 time;
        public IntPtr dwExtraInfo;
    }

    /// <summary>
    /// The fields are private, so managed code can't fill them; the struct gives INPUT its native
    /// size and layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MOUSEINPUT
    {
        int dx;
        int dy;
        UInt32 mouseData;
        UInt32 dwFlags;
        UInt32 time;
        IntPtr dwExtraInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct HARDWAREINPUT
    {
        UInt32 uMsg;
        UInt16 wParamL;
        UInt16 wParamH;
    }

    /// <summary>
    /// The native INPUT structure given to SendInput: a type, then the keyboard, mouse or hardware
    /// data in the same place. The offset 4 is the 32-bit layout, the only one Awesomium runs in.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct INPUT
    {
        /// <summary>
        /// Tells SendInput which overlaid member to read; keyboard input uses 1.
        /// </summary>
        [FieldOffset(0)]
        public UInt32 type;
        [FieldOffset(4)]
        public KEYBDINPUT ki;
        [FieldOffset(4)]
        public MOUSEINPUT mi;
        [FieldOffset(4)]
        public HARDWAREINPUT hi;
    }

    public enum InputType : uint
    {
        INPUT_KEYBOARD = UnsafeMethods.INPUT_KEYBOARD
    }

    [Flags]
    public enum KeyInputFlags : uint
    {
        /// <summary>
        /// As a [Flags] member, 0 sets no bit, so a key-down is simply the absence of KEYUP.
        /// </summary>
        KEYDOWN = 0,
        KEYUP = UnsafeMethods.KEYEVENTF_KEYUP
    }

    public static class WebViewSurfaceInterop
    {
        /// <summary>
        /// Copies one row of pixels; byteCount is in bytes. The rows copied never overlap.
        /// </summary>
        public static unsafe void CustomCopy(UInt32* dest, UInt32* src, int byteCount)
        {
            // Source comes first in Buffer.MemoryCopy; the destination size equals the count, so
            // the call never throws for being too long.
            Buffer.MemoryCopy(src, dest, byteCount, byteCount);
        }
    }

    public static class UnsafeMethods
    {

        public const int INPUT_KEYBOARD = 1;

        public const UInt32 KEYEVENTF_KEYUP = 0x0002;

        //------------------------------------//
        //   InputMethod                      //
        //------------------------------------//

        [DllImport("User32.dll", EntryPoint = "GetKeyboardLayout")]
        public static extern System.IntPtr GetKeyboardLayout(int idThread);

        /// <summary>
        /// Per Win32, the low byte is the virtual key, the high byte the shift state, and -1 means
        /// the character has no key in that layout.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern short VkKeyScanEx(char ch, IntPtr dwhkl);

        /// <summary>
        /// Returns how many events were inserted; structSize should be Marshal.SizeOf of INPUT.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SendInput")]
        public static extern UInt32 SendInput(UInt32 numberOfInputs,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 1)]
         INPUT[] input,
            Int32 structSize);

        /// <summary>
        /// The attribute skips the managed security stack walk on each call; memcpy returns dest.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern void* CopyMemory(void* dest, void* src, UInt64 count);

        //------------------------------------//
        //   Filemap                          //
        //------------------------------------//

        public const UInt32 FILE_MAP_ALL_ACCESS = 0xF0000 | 0x0001 | 0x0002 | 0x0004 | 0x0008 | 0x0010;
        public const UInt32 PAGE_READWRITE = 0x04;

        /// <summary>
        /// Returns IntPtr.Zero on failure; SetLastError lets Marshal.GetLastWin32Error read the
        /// cause.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "CreateFileMapping")]
        public static extern IntPtr CreateFileMapping(
            IntPtr hFile,
            IntPtr lpFileMappingAttributes,
            UInt32 flProtect,
            UInt32 dwMaximumSizeHigh,
            UInt32 dwMaximumSizeLow,
            string lpName);

        /// <summary>
        /// Returns the view's base address, or IntPtr.Zero on failure; a byte count of 0 maps the
        /// whole mapping.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "MapViewOfFile")]
        public static extern IntPtr MapViewOfFile(
            IntPtr hFileMappingObject,
            UInt32 dwDesiredAccess,
            UInt32 dwFileOffsetHigh,
            UInt32 dwFileOffsetLow,
            UInt32 dwNumberOfBytesToMap);

        [DllImport("kernel32", EntryPoint = "CloseHandle", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Takes the address returned by MapViewOfFile, while CloseHandle takes the handle from
        /// CreateFileMapping.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "UnmapViewOfFile", SetLastError = true)]
        public static extern bool UnmapViewOfFile(IntPtr handle);
    }
}

// Stands in for the enumerations of CefSharp (CefSharp.dll) that the code uses, with CefSharp's values
// for the members it names. The others are only passed through (logged or handed to handlers).
using System;

namespace CefSharp
{
    [Flags]
    public enum CefEventFlags : uint
    {
        None = 0,
        CapsLockOn = 1 << 0,
        ShiftDown = 1 << 1,
        ControlDown = 1 << 2,
        AltDown = 1 << 3,
        LeftMouseButton = 1 << 4,
        NumLockOn = 1 << 8,
        IsKeyPad = 1 << 9,
        IsLeft = 1 << 10,
        IsRight = 1 << 11
    }

    public enum MouseButtonType
    {
        Left = 0
    }

    public enum KeyEventType
    {
        RawKeyDown = 0,
        KeyUp = 2,
        Char = 3
    }

    public enum LogSeverity
    {
        Warning = 3
    }

    public enum CefErrorCode
    {
        Aborted = -3
    }

    public enum CefReturnValue
    {
        Continue = 1
    }

    public enum PostDataElementType
    {
        Bytes = 1
    }

    public enum CefTerminationStatus
    {
    }

    public enum CefFocusSource
    {
    }

    public enum WindowOpenDisposition
    {
    }
}

// Stands in for the value types, enumerations, surfaces and script objects of Awesomium.NET
// (Awesomium.Core): rectangles, input events, focus and menu information, ISurface and JSObject.
using System;
using System.Collections.Generic;

namespace Awesomium.Core
{
    public enum MouseButton
    {
        Left,
        Middle,
        Right
    }

    /// <summary>
    /// Same bits as the shift state of the Win32 VkKeyScanEx result (1 shift, 2 control, 4 alt).
    /// </summary>
    [Flags]
    public enum Modifiers
    {
        None = 0,
        ShiftKey = 1,
        ControlKey = 2,
        AltKey = 4
    }

    /// <summary>
    /// Win32 virtual-key codes.
    /// </summary>
    public enum VirtualKey
    {
        LeftShift = 0xA0,
        LeftControl = 0xA2,
        LeftAlt = 0xA4
    }

    public enum WebKeyboardEventType
    {
        KeyDown,
        KeyUp,
        Char
    }

    public class WebKeyboardEvent
    {
        public WebKeyboardEventType Type { get; set; }
        public VirtualKey VirtualKeyCode { get; set; }
        public Modifiers Modifiers { get; set; }
        public string Text { get; set; }
        public int NativeKeyCode { get; set; }
    }

    public enum FocusedElementType
    {
        None,
        Input,
        TextInput,
        EditableContent
    }

    /// <summary>
    /// How a handler answers a request of the engine: default handling, a modal answer given in the
    /// handler, an answer given later (Manual), or allowed as filled in.
    /// </summary>
    public enum EventHandling
    {
        Default,
        Modal,
        Manual,
        Allow
    }

    public enum Error
    {
        None
    }

    public struct AweRect
    {
        public AweRect(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>
        /// Becomes the overlap of this rectangle and rect, empty when they do not overlap.
        /// </summary>
        public void Intersect(AweRect rect)
        {
            int left = Math.Max(X, rect.X);
            int top = Math.Max(Y, rect.Y);
            int right = Math.Min(X + Width, rect.X + rect.Width);
            int bottom = Math.Min(Y + Height, rect.Y + rect.Height);
            if (right <= left || bottom <= top)
            {
                this = new AweRect();
                return;
            }
            this = new AweRect(left, top, right - left, bottom - top);
        }
    }

    public interface IWebView
    {
        int Width { get; }
        int Height { get; }
    }

    /// <summary>
    /// What a view paints on. The stand-in engine initialises its surface at the view's size and
    /// never paints.
    /// </summary>
    public interface ISurface
    {
        void Initialize(IWebView view, int width, int height);
        void Paint(IntPtr srcBuffer, int srcRowSpan, AweRect srcRect, AweRect destRect);
        void Scroll(int dx, int dy, AweRect clipRect);
    }

    public struct JSValue
    {
    }

    /// <summary>
    /// A script object. Handlers are bound by their method name; the stand-in runs no script, so
    /// none is ever called.
    /// </summary>
    public class JSObject
    {
        private readonly Dictionary<string, Action<JSValue[]>> m_dicHandlers = new Dictionary<string, Action<JSValue[]>>();

        public void BindAsync(Action<JSValue[]> handler)
        {
            m_dicHandlers[handler.Method.Name] = handler;
        }
    }

    public class WebMenuItem
    {
        public string Label { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsChecked { get; set; }
    }

    /// <summary>
    /// A drop-down menu the page opens; Select answers it.
    /// </summary>
    public class WebPopupMenuInfo : IEnumerable<WebMenuItem>
    {
        private readonly List<WebMenuItem> m_lstItems = new List<WebMenuItem>();

        public double ItemFontSize { get; set; }
        public AweRect Bounds { get; set; }
        public int SelectedItem { get; set; }

        public void Select(int index)
        {
            SelectedItem = index;
        }

        public IEnumerator<WebMenuItem> GetEnumerator()
        {
            return m_lstItems.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class LoginRequestInfo
    {
        public int RequestId { get; set; }
    }
}

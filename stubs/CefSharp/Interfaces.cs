// Stands in for the interfaces of CefSharp (CefSharp.dll) through which a browser, its frames, its
// requests and responses are seen, and the callbacks CEF hands to the handlers. Only the members that
// the code calls are kept.
using System;
using System.Collections.Generic;

namespace CefSharp
{
    public interface IWebBrowser
    {
        string Address { get; }
    }

    public interface IBrowser
    {
        IBrowserHost GetHost();
        void SendMouseWheelEvent(int x, int y, int deltaX, int deltaY, CefEventFlags modifiers);
    }

    public interface IBrowserHost
    {
        void SendMouseMoveEvent(int x, int y, bool mouseLeave, CefEventFlags modifiers);
        void SendMouseClickEvent(int x, int y, MouseButtonType mouseButtonType, bool mouseUp, int clickCount, CefEventFlags modifiers);
        void SendKeyEvent(KeyEvent keyEvent);
        void SetFocus(bool focus);
        void SendFocusEvent(bool setFocus);
    }

    public interface IFrame
    {
        bool IsMain { get; }
        void LoadStringForUrl(string html, string url);
    }

    public interface IRequest
    {
        string Url { get; }
        string Method { get; }
        IPostData PostData { get; }
        string GetCharSet();
    }

    public interface IPostData : IDisposable
    {
        IList<IPostDataElement> Elements { get; }
    }

    public interface IPostDataElement
    {
        PostDataElementType Type { get; }
        string GetBody(string charSet);
    }

    public interface IResponse
    {
        int StatusCode { get; set; }
        string StatusText { get; set; }
        string MimeType { get; set; }
    }

    public interface ICallback : IDisposable
    {
        void Continue();
    }

    public interface IRequestCallback : IDisposable
    {
        bool IsDisposed { get; }
        void Continue(bool allow);
    }

    public interface IAuthCallback : IDisposable
    {
        void Continue(string username, string password);
    }

    public interface ISslInfo
    {
    }

    public interface IWindowInfo
    {
    }

    public struct KeyEvent
    {
        public KeyEventType Type { get; set; }
        public int WindowsKeyCode { get; set; }
        public int NativeKeyCode { get; set; }
        public bool IsSystemKey { get; set; }
        public CefEventFlags Modifiers { get; set; }
    }
}

// Stands in for the event arguments of Awesomium.NET (Awesomium.Core): page loads, addresses,
// engine state, menus, sign-in and certificate requests, surfaces.
using System;

namespace Awesomium.Core
{
    public class UrlEventArgs : EventArgs
    {
        public UrlEventArgs(Uri url)
        {
            Url = url;
        }

        public Uri Url { get; private set; }
    }

    public class DocumentReadyEventArgs : UrlEventArgs
    {
        public DocumentReadyEventArgs(Uri url) : base(url)
        {
        }
    }

    public class FrameEventArgs : UrlEventArgs
    {
        public FrameEventArgs(Uri url, bool isMainFrame) : base(url)
        {
            IsMainFrame = isMainFrame;
        }

        public bool IsMainFrame { get; private set; }
    }

    public class LoadingFrameEventArgs : FrameEventArgs
    {
        public LoadingFrameEventArgs(Uri url, bool isMainFrame, bool isErrorPage) : base(url, isMainFrame)
        {
            IsErrorPage = isErrorPage;
        }

        public bool IsErrorPage { get; private set; }
    }

    public class LoadingFrameFailedEventArgs : FrameEventArgs
    {
        public LoadingFrameFailedEventArgs(Uri url, bool isMainFrame) : base(url, isMainFrame)
        {
        }
    }

    public class ResponsiveChangedEventArgs : EventArgs
    {
        public ResponsiveChangedEventArgs(bool isResponsive)
        {
            IsResponsive = isResponsive;
        }

        public bool IsResponsive { get; private set; }
    }

    public class CrashedEventArgs : EventArgs
    {
    }

    public class ShowCreatedWebViewEventArgs : EventArgs
    {
    }

    public class PopupMenuEventArgs : EventArgs
    {
        public PopupMenuEventArgs(WebPopupMenuInfo info)
        {
            Info = info;
        }

        public WebPopupMenuInfo Info { get; private set; }
        public bool Handled { get; set; }
        public bool Cancel { get; set; }
    }

    public class LoginRequestEventArgs : EventArgs
    {
        public LoginRequestEventArgs(LoginRequestInfo info)
        {
            Info = info;
        }

        public LoginRequestInfo Info { get; private set; }
        public EventHandling Handled { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool Cancel { get; set; }
    }

    public class CertificateErrorEventArgs : EventArgs
    {
        public CertificateErrorEventArgs(Uri url, string error, bool isOverridable)
        {
            Url = url;
            Error = error;
            IsOverridable = isOverridable;
        }

        public Uri Url { get; private set; }
        public string Error { get; private set; }
        public bool IsOverridable { get; private set; }
        public EventHandling Handled { get; set; }
        public bool Ignore { get; set; }
    }

    public class CreateSurfaceEventArgs : EventArgs
    {
        public ISurface Surface { get; set; }
    }
}

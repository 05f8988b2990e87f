/*
 * Declares a video-to-bitmap renderer. CheckSource validates a source URI and reports an error
 * text, Render starts a render from its arguments and returns a cancellation token, and the
 * delegate here is the signature for receiving an asynchronous render result.
 */
using System;
using SellaNex.Base.Deferring;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Helpers.Video
{
    #region Delegates

    public delegate void IFWAsyncVideoBitmapRenderCallback(IFWAsyncVideoBitmapRenderResult result);

    #endregion

    #region Interfaces

    public interface IIFWBitmapVideoRender
    {
        IIFWCancellationToken Render(IFWAsyncVideoBitmapRenderArgs renderArgs);

        bool CheckSource(Uri source, out string error);
    }

    #endregion
}

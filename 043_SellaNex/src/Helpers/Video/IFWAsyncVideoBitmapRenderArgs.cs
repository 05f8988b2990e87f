/*
 * An immutable request to render one video frame: the source, the image file to write, the seek
 * position, and a callback that can be marshalled to the dispatcher.
 */
using System;

namespace SellaNex.Helpers.Video
{
    public class IFWAsyncVideoBitmapRenderArgs : IDisposable
    {
        public Uri VideoSource { get; private set; }

        public Uri ImageDestination { get; private set; }

        public TimeSpan Position { get; private set; }

        public bool InvokeCallbackOnDispatcher { get; private set; }

        public IFWAsyncVideoBitmapRenderCallback Callback { get; private set; }

        public IFWAsyncVideoBitmapRenderArgs(Uri videoSource, Uri imageDestination, TimeSpan position, IFWAsyncVideoBitmapRenderCallback callback, bool invokeOnDispatcher)
        {
            VideoSource = videoSource;
            ImageDestination = imageDestination;
            Position = position;
            Callback = callback;
            InvokeCallbackOnDispatcher = invokeOnDispatcher;
        }

        /// <summary>
        /// Only drops the source, destination and callback references; Position and the dispatcher
        /// flag keep their values.
        /// </summary>
        public void Dispose()
        {
            VideoSource = null;
            ImageDestination = null;
            Callback = null;
        }
    }
}

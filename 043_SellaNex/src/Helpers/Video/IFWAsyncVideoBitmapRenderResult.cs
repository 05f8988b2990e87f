/*
 * Outcome of one frame render: the source, the written image, a success flag and an optional
 * exception, all fixed at construction.
 */
using System;

namespace SellaNex.Helpers.Video
{
    public class IFWAsyncVideoBitmapRenderResult
    {
        public Uri VideoSource { get; private set; }

        public Uri RenderedImage { get; private set; }

        public bool Succeed { get; private set; }

        public Exception Exception { get; private set; }

        public IFWAsyncVideoBitmapRenderResult(Uri videoSource, Uri renderedImage, bool succeed, Exception exception)
        {
            Exception = exception;
            Succeed = succeed;
            RenderedImage = renderedImage;
            VideoSource = videoSource;
        }
    }
}

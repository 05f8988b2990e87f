/*
 * A composite cancellation token for the FFmpeg render. It wraps the token of the video-info
 * lookup and, after that lookup calls back, the token of the ffmpeg process. Cancelling or
 * disposing it acts on whichever child tokens are set at that time.
 */
namespace SellaNex.Helpers.Video
{
    using System;

    using SellaNex.Base.Deferring;

    public class IFWFFmpegBitmapRenderCancellationToken : IIFWCancellationToken
    {
        #region Properties
        public IIFWCancellationToken GetInfosCancellationToken { get; set; }
        public IIFWCancellationToken FFmpegProcessCancellationToken { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Releases both children without cancelling them and drops every Cancelled subscriber.
        /// </summary>
        public void Dispose()
        {
            if (this.FFmpegProcessCancellationToken != null)
            {
                this.FFmpegProcessCancellationToken.Dispose();
                this.FFmpegProcessCancellationToken = null;
            }

            if (this.GetInfosCancellationToken != null)
            {
                this.GetInfosCancellationToken.Dispose();
                this.GetInfosCancellationToken = null;
            }

            Cancelled = null;
        }
        #endregion

        #region Events
        public event EventHandler Cancelled;

        /// <summary>
        /// Cancels the process first, then the info lookup, disposing and clearing each so later
        /// calls skip them. Cancelled is still raised on every call.
        /// </summary>
        public void Cancel()
        {
            if (this.FFmpegProcessCancellationToken != null)
            {
                this.FFmpegProcessCancellationToken.Cancel();
                this.FFmpegProcessCancellationToken.Dispose();
                FFmpegProcessCancellationToken = null;
            }

            if (this.GetInfosCancellationToken != null)
            {
                this.GetInfosCancellationToken.Cancel();
                this.GetInfosCancellationToken.Dispose();
                this.GetInfosCancellationToken = null;
            }

            var eventHandler = Cancelled;
            if (eventHandler != null)
                eventHandler(this, EventArgs.Empty);
        }
        #endregion
    }
}

using System;

namespace LandeRa
{
    /// <summary>
    /// Hander event args
    /// </summary>
    public class ProgressDownloadEventArgs : EventArgs
    {
        /// <summary>
        /// Total byte size to download
        /// </summary>
        public long TotalBytesToDownload { get; set; }

        /// <summary>
        /// Current size downloaded
        /// </summary>
        public long TotalBytesDownloaded { get; set; }

        /// <summary>
        /// Time start download in UTC
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Time last downloaded stream in UTC
        /// </summary>
        public DateTime TimeStampDate { get; set; }
    }
}

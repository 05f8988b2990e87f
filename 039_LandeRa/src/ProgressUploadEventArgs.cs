using System;

namespace LandeRa
{
    /// <summary>
    /// Carries upload progress; the byte counts let a handler compute a fraction, e.g. 512 of 2048
    /// is 25%.
    /// </summary>
    public class ProgressUploadEventArgs : EventArgs
    {
        /// <summary>
        /// Total byte size to upload
        /// </summary>
        public long TotalBytesToUpload { get; set; }

        /// <summary>
        /// Current size uploaded
        /// </summary>
        public long TotalBytesUploaded { get; set; }

        /// <summary>
        /// Time start uploaded in UTC
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Time last upload stream in UTC
        /// </summary>
        public DateTime TimeStampDate { get; set; }
    }

  
}

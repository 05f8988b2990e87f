using System;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Network
{
    /// <summary>
    /// Represents a download response
    /// </summary>
    public class IFWDownloadResponse : IFWViewModel
    {
        /// <summary>
        /// Filled in by the code that performs the download; every setter notifies bindings, so
        /// values may be shown while the response is built.
        /// </summary>
        private string m_refFilePath;

        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        /// <value>The file path.</value>
        public string FilePath
        {
            get { return m_refFilePath; }
            set { m_refFilePath = value; NotifyPropertyChanged("FilePath"); }
        }
        private TimeSpan m_refDownloadTime;

        /// <summary>
        /// Gets or sets the download time.
        /// </summary>
        /// <value>The download time.</value>
        public TimeSpan DownloadTime
        {
            get { return m_refDownloadTime; }
            set { m_refDownloadTime = value; NotifyPropertyChanged("DownloadTime"); }
        }
        /// <summary>
        /// Size in bytes is assumed by the long type only; the unit is set by the code that fills
        /// it.
        /// </summary>
        private long m_refFileSize;

        /// <summary>
        /// Gets or sets the size of the file.
        /// </summary>
        /// <value>The size of the file.</value>
        public long FileSize
        {
            get { return m_refFileSize; }
            set { m_refFileSize = value; NotifyPropertyChanged("FileSize"); }
        }
    }
}

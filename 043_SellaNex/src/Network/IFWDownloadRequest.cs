using System;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Network
{
    /// <summary>
    /// Download request object
    /// </summary>
    public class IFWDownloadRequest : IFWViewModel
    {
        /// <summary>
        /// Each property raises a change notification so bindings can show the request while it
        /// downloads.
        /// </summary>
        private Uri m_refFileUri;

        /// <summary>
        /// Gets or sets the file URI.
        /// </summary>
        /// <value>The file URI.</value>
        public Uri FileUri
        {
            get { return m_refFileUri; }
            set { m_refFileUri = value; NotifyPropertyChanged("FileUri"); }
        }
        private string m_refDestination;

        /// <summary>
        /// Gets or sets the destination.
        /// </summary>
        /// <value>The destination.</value>
        public string Destination
        {
            get { return m_refDestination; }
            set { m_refDestination = value; NotifyPropertyChanged("Destination"); }
        }
        private string m_refFileName;

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName
        {
            get { return m_refFileName; }
            set { m_refFileName = value; NotifyPropertyChanged("FileName"); }
        }

        private Guid m_refId;
        public Guid Id
        {
            get { return m_refId; }
            set { m_refId = value; NotifyPropertyChanged("Id"); }
        }

        /// <summary>
        /// Use this overload to keep a caller-chosen id, for example to match a completion with an
        /// earlier request.
        /// </summary>
        public IFWDownloadRequest(Guid id, Uri uri, string destination, string filename)
        {
            Id = id;
            FileUri = uri;
            Destination = destination;
            FileName = filename;
        }

        public IFWDownloadRequest(Uri uri, string destination, string filename)
        {
            // A fresh id per request, so two requests for the same file remain distinct queue
            // entries.
            Id = Guid.NewGuid();
            FileUri = uri;
            Destination = destination;
            FileName = filename;
        }
    }
}

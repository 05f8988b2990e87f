using System;
using System.Runtime.CompilerServices;
using System.Windows;

using SellaNex.MVVM.ViewModel;
using SellaNex.Network;
using SellaNex.Network.Services;
using SellaNex.Common;

namespace SellaNex.Presentation.View
{
    /// <summary>
    /// ViewModel of the window showing the status of datasets synchronization
    /// </summary>
    public class DataSetsWindowVM : IFWViewModel
    {
        #region private members

        private IFWDelegateCommand m_refCheckCommand;

        private IFWDelegateCommand m_refSynchronizeCommand;
        
        /// <summary>
        /// service used to access the Datasets
        /// </summary>
        private IIFWDatasetsService m_refDatasetsService;
        
        /// <summary>
        /// Access to application info
        /// </summary>
        private IFWApplication m_refApplication;

        /// <summary>
        /// Current DataSet download percentage
        /// </summary>
        private double m_refDownloadPercent = 0d;

        /// <summary>
        /// Status of the current download
        /// </summary>
        private String m_refDownloadStatus;

        /// <summary>
        /// Total amount of data that wil lbe downloading to synchronized the local copy
        /// </summary>
        private long m_refTotalToDownload;

        /// <summary>
        /// Total size of the data that have been downloaded ultil now
        /// </summary>
        private long m_refTotalBytesDownloaded;

        /// <summary>
        /// Visibility of the Window
        /// </summary>
        private Visibility m_refWindowVisibility;

        /// <summary>
        /// Title of the Window
        /// </summary>
        private String m_refTitle;

        /// <summary>
        /// Status of the synchronization
        /// </summary>
        private IFWDataSetsServiceStatus m_refStatus;

        /// <summary>
        /// text displayed at startup, beginning by IFWDataSetsServicesStatus
        /// to localize at startup depending on the SellaNex's SynchronizeDataSets setting
        /// </summary>
        private string m_refStartupStatus;

        #endregion

        #region IIFWAutoUpdateService Members

        /// <summary>
        /// CheckUpdates Delegate Command
        /// </summary>
        public IFWDelegateCommand CheckCommand
        {
            get
            {
                // The command is built on first read and reused, so every binding shares one
                // instance and one CanExecute predicate.
                if (m_refCheckCommand == null)
                {
                    m_refCheckCommand = new IFWDelegateCommand(new Action<object>(OnCheckCommand), new Predicate<object>(CanExecuteCheckCommand));
                }

                return m_refCheckCommand;
            }
        }

        /// <summary>
        /// Executes the CheckCommand command.
        /// </summary>
        private void OnCheckCommand(object param)
        {
            DatasetsService.CheckRemote();
        }

        /// <summary>
        /// Determines whether the CheckCommand command can be executed 
        /// </summary>
        private bool CanExecuteCheckCommand(object param)
        {
            // Checking is only offered from a settled state, either after a sync or when the local
            // copy already matches; any other status, including a check in progress, disables it.
            return this.DatasetsService.Status == IFWDataSetsServiceStatus.Synchronized || this.DatasetsService.Status == IFWDataSetsServiceStatus.UpToDate;
        }

        /// <summary>
        /// Synchronize Delegate Command
        /// </summary>
        public IFWDelegateCommand SynchronizeCommand
        {
            get
            {
                if (m_refSynchronizeCommand == null)
                {
                    m_refSynchronizeCommand = new IFWDelegateCommand(new Action<object>(OnSynchronizeCommand), new Predicate<object>(CanExecuteSynchronizeCommand));
                }

                return m_refSynchronizeCommand;
            }
        }

        /// <summary>
        /// Executes the SynchronizeCommand command.
        /// </summary>
        private void OnSynchronizeCommand(object param)
        {
            DatasetsService.Synchronize();
        }

        /// <summary>
        /// Determines whether the SynchronizeCommand command can be executed 
        /// </summary>
        private bool CanExecuteSynchronizeCommand(object param)
        {
            // Synchronizing is only offered right after a successful remote check, so a sync
            // always follows a fresh check.
            return DatasetsService.Status == IFWDataSetsServiceStatus.UpdateAvailable;
        }

        #endregion

        #region public members

        /// <summary>
        /// the service used to access the Datasets
        /// </summary>
        public IIFWDatasetsService DatasetsService
        {
            get
            {
                return this.m_refDatasetsService;
            }
            set
            {
                this.m_refDatasetsService = value;
                base.NotifyPropertyChanged("DatasetsService");
            }
        }
        
        /// <summary>
        /// access to the application info
        /// </summary>
        public IFWApplication Application
        {
            get
            {
                return this.m_refApplication;
            }

            set
            {
                this.m_refApplication = value;
                base.NotifyPropertyChanged("Application");
            }
        }

        /// <summary>
        /// current DataSet download percentage
        /// </summary>
        public double DownloadPercent
        {
            get
            {
                return this.m_refDownloadPercent;
            }

            protected set
            {
                this.m_refDownloadPercent = value;
                base.NotifyPropertyChanged("DownloadPercent");
            }
        }

        /// <summary>
        /// status of the current download
        /// </summary>
        public String DownloadStatus
        {
            get
            {
                return this.m_refDownloadStatus;
            }

            set
            {
                this.m_refDownloadStatus = value;
                base.NotifyPropertyChanged("DownloadStatus");
            }
        }

        /// <summary>
        /// total amount of data that wil lbe downloading to synchronized the local copy
        /// </summary>
        public long TotalToDownload
        {
            get
            {
                return this.m_refTotalToDownload;
            }

            set
            {
                this.m_refTotalToDownload = value;
                base.NotifyPropertyChanged("TotalToDownload");
            }
        }

        /// <summary>
        /// total size of the data that were downloaded ultil now
        /// </summary>
        public long TotalBytesDownloaded
        {
            get
            {
                return this.m_refTotalBytesDownloaded;
            }

            set
            {
                this.m_refTotalBytesDownloaded = value;
                base.NotifyPropertyChanged("TotalBytesDownloaded");
            }
        }

        /// <summary>
        /// visibility of the NetUpdate Window
        /// </summary>
        public Visibility WindowVisibility
        {
            get
            {
                return this.m_refWindowVisibility;
            }

            set
            {
                this.m_refWindowVisibility = value;
                base.NotifyPropertyChanged("WindowVisibility");
            }
        }

        /// <summary>
        /// Title of the NetUpdate Window
        /// </summary>
        public string Title
        {
            get
            {
                return this.m_refTitle;
            }

            set
            {
                this.m_refTitle = value;
                base.NotifyPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Status of the current DataSetsService
        /// </summary>
        public IFWDataSetsServiceStatus Status
        {
            get
            {
                return this.m_refStatus;
            }

            protected set
            {
                this.m_refStatus = value;
                base.NotifyPropertyChanged("Status");
            }
        }

        /// <summary>
        /// text displayed at startup, beginning by IFWDataSetsServicesStatus
        /// to localize at startup depending on the SellaNex's SynchronizeDataSets setting
        /// </summary>
        public string StartupStatus
        {
            get { return m_refStartupStatus; }
            set
            {
                m_refStartupStatus = value;
                base.NotifyPropertyChanged("StartupStatus");
            }
        }

        #endregion

        #region ctor
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="datasetsService">service used to access the Datasets</param>
        public DataSetsWindowVM(IIFWDatasetsService datasetsService)
        {

            this.DatasetsService = datasetsService;
            // All three handlers are attached to the service passed in here; replacing
            // DatasetsService later leaves them on the old instance, and a null service throws at
            // this line.
            this.DatasetsService.DataSetFileDownloadCompleted += new EventHandler<IFWDownloadCompletedEventArgs>(OnDataSetFileDownloadCompleted);
            this.DatasetsService.DataSetFileDownloadProgress += new EventHandler<IFWDownloadProgressChangedEventArgs>(OnDataSetFileDownloadProgress);
            this.DatasetsService.StatusChanged += new IFWPropertyChangedEventHandler<IFWDataSetsServiceStatus>(DatasetsService_StatusChanged);
        }

        #endregion

        private void DatasetsService_StatusChanged(object sender, IFWPropertyChangedEventArgs<IFWDataSetsServiceStatus> args)
        {
            // The window copies the service status rather than reading args, so Status always
            // reflects the service at the moment of the event.
            this.Status = this.DatasetsService.Status;
            // StartupStatus is the enum name plus "State", e.g. UpToDate gives "UpToDateState", so
            // renaming an enum member changes the text key the view looks up.
            this.StartupStatus = this.Status.ToString()+"State";
        }
        
        #region public methods
        /// <summary>
        /// Initialize the view
        /// </summary>
        public void Initialize()
        {
            // Reads the current status once so the window shows something before the first
            // StatusChanged event arrives.
            this.Status = this.DatasetsService.Status;
            this.StartupStatus = this.Status.ToString() + "State";
        }

        #endregion

        #region protected methods

        /// <summary>
        /// BackgroundDownload download progress Event Handler
        /// Occurs whenever a new block of data has been received from the update server
        /// </summary>
        protected void OnDataSetFileDownloadProgress(object sender, IFWDownloadProgressChangedEventArgs e)
        {
            // TotalToDownload is captured on the first progress event only; a value of zero means
            // it has not been captured yet, and later changes in the service total are not picked
            // up.
            if (this.TotalToDownload==0)
            {
                this.TotalToDownload = this.DatasetsService.TotalSizeToSynchronize;
            }

            // Percentage uses the service totals, not the event args: 30 of 120 bytes synchronized
            // gives 25.0. A service total of zero gives NaN or infinity, since this is
            // floating-point division.
            this.DownloadPercent = (this.DatasetsService.TotalSizeSynchronized * 100.0) / this.DatasetsService.TotalSizeToSynchronize;

            this.TotalBytesDownloaded = this.DatasetsService.TotalSizeSynchronized;

            // Shows the file of the request that raised this event, which may differ from the file
            // the totals above are counting.
            this.DownloadStatus = "Downloading : " + e.Request.FileName;
        }
        
        #endregion
        #region private methods
        protected void OnDataSetFileDownloadCompleted(object sender, IFWDownloadCompletedEventArgs e)
        {
            // Clearing the text on each completed file leaves the status blank until the next
            // progress event names a new file.
            this.DownloadStatus = "";
        }

        #endregion

    }
}

/*
 * Keeps a folder of data set files in step with what the server lists for this device, tracking
 * the work in Status. CheckRemote asks the IFS client service for the remote list, and
 * OnGetDataSetsCompleted gives each file a path under DataSetsPath and queues those missing or
 * failing their hash. Synchronize sends the queue to the downloader service, and
 * OnDownloadCompleted removes each file from the queue as it is verified. Once nothing is pending
 * and the queue is empty, the remote list is saved as the manifest and becomes LocalDataSets.
 * Reset cancels pending downloads and clears all progress state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using CyleRex;

using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.MVVM.ViewModel;
using SellaNex.Network.Datasets;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;

namespace SellaNex.Network.Services
{
    /// <summary>
    /// Keeps the data sets of this device in step with the server: CheckRemote asks the server
    /// for its data sets and queues each file that is missing here or whose hash differs;
    /// Synchronize downloads the queue through the downloader service. The data sets held here
    /// are listed in a manifest file in the data sets folder, each data set in its own folder.
    /// </summary>
    public class IFWDatasetsService : IFWViewModel, IIFWDatasetsService
    {
        /// <summary>
        /// Manifest kept in the data sets folder; read into LocalDataSets whenever DataSetsPath is
        /// set and rewritten when the files are in step.
        /// </summary>
        private const string c_strMANIFEST_FILE_NAME = "DataSets.xml";

        /// <summary>
        /// Maps each request handed to the downloader back to its file, so completions and progress
        /// for other requests of the shared downloader are ignored; its count reaching zero ends a
        /// synchronization.
        /// </summary>
        private readonly Dictionary<IFWDownloadRequest, NetDataSetFile> m_dicPendingDownloads = new Dictionary<IFWDownloadRequest, NetDataSetFile>();
        private IFWDataSetsServiceStatus m_refStatus = IFWDataSetsServiceStatus.NoInitialized;
        private string m_strDataSetsPath;

        public IFWDatasetsService(IIFWServicesLocator servicesLocator, IFWDataSetsServiceConfiguration configuration)
        {
            // Assigned before DataSetsPath, whose setter loads the manifest and may log through
            // the services locator.
            ServicesLocator = servicesLocator;
            Queue = new List<NetDataSetFile>();

            string strPath = configuration != null ? configuration.Path : null;
            // A null configuration or a blank Path selects DataSets under the permanent temporary
            // directory; otherwise variables such as %APPDATA% are expanded.
            DataSetsPath = string.IsNullOrWhiteSpace(strPath)
                ? Path.Combine(IFWFileHelper.GetPermanentTempDirectory(IFWApplicationDetails.ProductName), "DataSets")
                : Environment.ExpandEnvironmentVariables(strPath);
        }

        #region Properties

        public IIFWServicesLocator ServicesLocator { get; set; }

        public IFWDataSetsServiceStatus Status
        {
            get { return m_refStatus; }
            protected set
            {
                // Events fire only on a real change; StatusChanged carries both the old and the
                // new value.
                if (m_refStatus != value)
                {
                    var refOldValue = m_refStatus;
                    m_refStatus = value;
                    NotifyPropertyChanged("Status");
                    if (StatusChanged != null)
                    {
                        StatusChanged(this, new IFWPropertyChangedEventArgs<IFWDataSetsServiceStatus>(refOldValue, m_refStatus));
                    }
                }
            }
        }

        /// <summary>
        /// When set, progress and errors are only logged at low priority.
        /// </summary>
        public bool Quiet { get; set; }

        public NetDataSets LocalDataSets { get; private set; }

        public NetDataSets RemoteDataSets { get; private set; }

        public string DataSetsManifest
        {
            get { return Path.Combine(DataSetsPath, c_strMANIFEST_FILE_NAME); }
        }

        public string DataSetsPath
        {
            get { return m_strDataSetsPath; }
            set
            {
                m_strDataSetsPath = value;
                // Changing the folder reloads the manifest, so LocalDataSets always describes the
                // current folder, or is null when it has no readable manifest.
                LocalDataSets = LoadManifest();
                NotifyPropertyChanged("DataSetsPath");
            }
        }

        public List<NetDataSetFile> Queue { get; private set; }

        /// <summary>
        /// Both counts are set from the queue length when a check ends; Remaining goes down once
        /// for every finished download, whether it succeeded or not.
        /// </summary>
        public int TotalFilesToSynchronize { get; private set; }

        public int RemainingFilesToSynchronize { get; private set; }

        public long TotalSizeToSynchronize { get; set; }

        public long TotalSizeSynchronized { get; set; }

        #endregion

        #region Events

        public event IFWPropertyChangedEventHandler<IFWDataSetsServiceStatus> StatusChanged;
        public event EventHandler<IFWDownloadCompletedEventArgs> DataSetFileDownloadCompleted;
        public event EventHandler<IFWDownloadProgressChangedEventArgs> DataSetFileDownloadProgress;

        #endregion

        #region Methods

        public void CheckRemote()
        {
            // A check or an update already running is left alone rather than started twice.
            if (Status == IFWDataSetsServiceStatus.Checking || Status == IFWDataSetsServiceStatus.Updating)
            {
                return;
            }

            if (!ServicesLocator.HasService<IIFSClientService>())
            {
                Log("No IFS client service to check the data sets with.", null);
                return;
            }

            // The handler is attached before GetDataSets is called, so a result raised during the
            // call is not missed; OnGetDataSetsCompleted detaches it.
            Status = IFWDataSetsServiceStatus.Checking;
            var refIFSClientService = ServicesLocator.Resolve<IIFSClientService>();
            refIFSClientService.GetDataSetsCompleted += OnGetDataSetsCompleted;
            refIFSClientService.GetDataSets();
        }

        public void Synchronize()
        {
            // Runs only after a check that found files to fetch, or after a synchronization that
            // left failed files in the queue.
            if (Status != IFWDataSetsServiceStatus.UpdateAvailable)
            {
                return;
            }

            var refDownloaderService = ServicesLocator.Resolve<IIFWDownloaderService>();
            Status = IFWDataSetsServiceStatus.Updating;
            refDownloaderService.DownloadCompleted += OnDownloadCompleted;
            refDownloaderService.DownloadProgress += OnDownloadProgress;

            // Iterates a copy, because OnDownloadCompleted removes files from Queue and could run
            // during this loop if the downloader completes at once.
            foreach (NetDataSetFile refFile in Queue.ToList())
            {
                // The request goes to the folder of the file's computed FullPath under its file
                // name, so the file lands where IsFileUpToDate looks for it.
                var refRequest = new IFWDownloadRequest(refFile.Id, new Uri(refFile.Value), Path.GetDirectoryName(refFile.FullPath), refFile.FileName);
                // Registered before Download so the completion of this request is always
                // recognised.
                m_dicPendingDownloads[refRequest] = refFile;
                refFile.Status = FileStatus.Downloading;
                refDownloaderService.Download(refRequest);
            }
        }

        public void Reset()
        {
            // The downloader is touched only when this service still has downloads in it; handlers
            // are detached before ClearQueue and Cancel so the cancellations are not counted here.
            if (m_dicPendingDownloads.Count > 0 && ServicesLocator.HasService<IIFWDownloaderService>())
            {
                var refDownloaderService = ServicesLocator.Resolve<IIFWDownloaderService>();
                refDownloaderService.DownloadCompleted -= OnDownloadCompleted;
                refDownloaderService.DownloadProgress -= OnDownloadProgress;
                refDownloaderService.ClearQueue();
                refDownloaderService.Cancel();
            }

            m_dicPendingDownloads.Clear();
            Queue.Clear();
            // LocalDataSets and the manifest are kept; only the remote comparison and progress are
            // discarded.
            RemoteDataSets = null;
            TotalFilesToSynchronize = 0;
            RemainingFilesToSynchronize = 0;
            TotalSizeToSynchronize = 0;
            TotalSizeSynchronized = 0;
            Status = IFWDataSetsServiceStatus.NoInitialized;
        }

        /// <summary>
        /// Path of the first data set file held here whose name ends with the extension, or null.
        /// </summary>
        public string FindFileWithExtension(string ext)
        {
            foreach (NetDataSetFile refFile in GetFiles(LocalDataSets))
            {
                // The extension match ignores case, so ".db" also finds "a.DB"; files listed in
                // the manifest but absent from disk are skipped.
                if (refFile.FullPath != null && refFile.FullPath.EndsWith(ext, StringComparison.OrdinalIgnoreCase) && File.Exists(refFile.FullPath))
                {
                    return refFile.FullPath;
                }
            }
            return null;
        }

        private void OnGetDataSetsCompleted(object sender, GetDataSetsCompletedEventArgs e)
        {
            ((IIFSClientService)sender).GetDataSetsCompleted -= OnGetDataSetsCompleted;

            // On failure the service goes back to NoInitialized, so CheckRemote can be called
            // again.
            if (e.Error != null || e.Result == null)
            {
                Log("Unable to get the data sets from the server.", e.Error);
                // Without the server, the data sets held here are used as they are.
                Status = IFWDataSetsServiceStatus.NoInitialized;
                return;
            }

            RemoteDataSets = e.Result;
            Queue.Clear();
            TotalSizeToSynchronize = 0;
            TotalSizeSynchronized = 0;

            foreach (NetDataSet refDataSet in RemoteDataSets.DataSet ?? Enumerable.Empty<NetDataSet>())
            {
                if (refDataSet.Version == null || refDataSet.Version.Files == null)
                {
                    continue;
                }

                foreach (NetDataSetFile refFile in refDataSet.Version.Files)
                {
                    // Example: DataSetsPath "C:\D", Id "7", Path "maps" and FileName "a.bin" give
                    // "C:\D\7\maps\a.bin"; the data set's Name is used when there is no Id, and a
                    // null Path adds no folder.
                    refFile.FullPath = Path.Combine(DataSetsPath, refDataSet.Id ?? refDataSet.Name, refFile.Path ?? string.Empty, refFile.FileName);
                    if (IsFileUpToDate(refFile))
                    {
                        refFile.Status = FileStatus.Downloaded;
                    }
                    else
                    {
                        refFile.Status = FileStatus.NotAvailable;
                        Queue.Add(refFile);
                        // Only queued files count toward TotalSizeToSynchronize, so the total is
                        // what is left to fetch, not the size of the whole data set.
                        TotalSizeToSynchronize += refFile.Size;
                    }
                }
            }

            TotalFilesToSynchronize = Queue.Count;
            RemainingFilesToSynchronize = Queue.Count;

            if (Queue.Count > 0)
            {
                Status = IFWDataSetsServiceStatus.UpdateAvailable;
            }
            else
            {
                // With nothing to fetch the remote list is saved at once as the manifest;
                // NotifyDataSetsLoaded is only called after a download run.
                SaveManifest(RemoteDataSets);
                Status = IFWDataSetsServiceStatus.UpToDate;
            }
        }

        private void OnDownloadProgress(object sender, IFWDownloadProgressChangedEventArgs e)
        {
            // The same event arguments are passed on, so listeners see the downloader's request
            // and percentage.
            if (m_dicPendingDownloads.ContainsKey(e.Request) && DataSetFileDownloadProgress != null)
            {
                DataSetFileDownloadProgress(this, e);
            }
        }

        private void OnDownloadCompleted(object sender, IFWDownloadCompletedEventArgs e)
        {
            NetDataSetFile refFile;
            if (!m_dicPendingDownloads.TryGetValue(e.Request, out refFile))
            {
                return;
            }
            m_dicPendingDownloads.Remove(e.Request);

            // A download counts only if it ended without error or cancellation and the file on
            // disk now passes the hash check; a file with the wrong hash stays queued.
            if (e.Error == null && !e.Canceled && IsFileUpToDate(refFile))
            {
                refFile.Status = FileStatus.Downloaded;
                Queue.Remove(refFile);
                TotalSizeSynchronized += refFile.Size;
            }
            else
            {
                refFile.Status = FileStatus.DownloadFailed;
                Log("Unable to download the data set file '" + refFile.FileName + "'.", e.Error);
            }
            // Example: with three files queued and one failing, Remaining reaches 0 while Queue
            // keeps one file, so Status returns to UpdateAvailable and Synchronize fetches just
            // that file.
            RemainingFilesToSynchronize--;

            if (DataSetFileDownloadCompleted != null)
            {
                DataSetFileDownloadCompleted(this, e);
            }

            // The handlers stay attached until the last pending request of this run has finished.
            if (m_dicPendingDownloads.Count == 0)
            {
                var refDownloaderService = (IIFWDownloaderService)sender;
                refDownloaderService.DownloadCompleted -= OnDownloadCompleted;
                refDownloaderService.DownloadProgress -= OnDownloadProgress;

                if (Queue.Count == 0)
                {
                    // The manifest is written and the server told only when every queued file was
                    // fetched, so a partly synchronized folder keeps its previous manifest.
                    SaveManifest(RemoteDataSets);
                    NotifyDataSetsLoaded(RemoteDataSets);
                    Status = IFWDataSetsServiceStatus.Synchronized;
                }
                else
                {
                    Status = IFWDataSetsServiceStatus.UpdateAvailable;
                }
            }
        }

        private static bool IsFileUpToDate(NetDataSetFile refFile)
        {
            if (!File.Exists(refFile.FullPath))
            {
                return false;
            }
            // Without a hash the file's presence is enough; with one, the file content must match
            // it.
            return string.IsNullOrEmpty(refFile.Hash) || IFWHashHelper.VerifyHashFile(refFile.FullPath, refFile.Hash);
        }

        private void NotifyDataSetsLoaded(NetDataSets dataSets)
        {
            if (!ServicesLocator.HasService<IIFSClientService>())
            {
                return;
            }

            var refIFSClientService = ServicesLocator.Resolve<IIFSClientService>();
            // Each data set with a version is reported to the server by its version id; data sets
            // without one are skipped.
            foreach (NetDataSet refDataSet in dataSets.DataSet ?? Enumerable.Empty<NetDataSet>())
            {
                if (refDataSet.Version != null)
                {
                    refIFSClientService.NotifyDataSetLoad(refDataSet.Version.Id);
                }
            }
        }

        private NetDataSets LoadManifest()
        {
            NetDataSets refDataSets = null;
            if (File.Exists(DataSetsManifest))
            {
                try
                {
                    refDataSets = new IFWXmlSerializer().LoadFromFile<NetDataSets>(DataSetsManifest);
                }
                catch (Exception ex)
                {
                    // An unreadable manifest is logged and treated like a missing one, leaving
                    // LocalDataSets null.
                    Log("Unable to read the data sets manifest '" + DataSetsManifest + "'.", ex);
                }
            }

            foreach (NetDataSetFile refFile in GetFiles(refDataSets))
            {
                // Files from the manifest are marked only by whether they exist; their hashes are
                // not checked here.
                refFile.Status = File.Exists(refFile.FullPath) ? FileStatus.Downloaded : FileStatus.NotAvailable;
            }
            return refDataSets;
        }

        private void SaveManifest(NetDataSets dataSets)
        {
            try
            {
                Directory.CreateDirectory(DataSetsPath);
                new IFWXmlSerializer().SaveToFile(DataSetsManifest, dataSets);
                // LocalDataSets changes only when the write succeeded, so it stays in step with
                // the file on disk.
                LocalDataSets = dataSets;
            }
            catch (Exception ex)
            {
                Log("Unable to write the data sets manifest '" + DataSetsManifest + "'.", ex);
            }
        }

        private static IEnumerable<NetDataSetFile> GetFiles(NetDataSets dataSets)
        {
            if (dataSets == null || dataSets.DataSet == null)
            {
                return Enumerable.Empty<NetDataSetFile>();
            }
            // Flattens all files of all data sets, skipping those with no version or no file list;
            // a null list gives an empty sequence.
            return dataSets.DataSet.Where(d => d.Version != null && d.Version.Files != null).SelectMany(d => d.Version.Files);
        }

        private void Log(string message, Exception exception)
        {
            // Every message is written as an error entry; Quiet only lowers its priority from
            // Medium to Low.
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[DataSets] " + message, exception, Quiet ? IFWLogPriority.Low : IFWLogPriority.Medium);
        }

        #endregion
    }
}

/*
 * Runs the client side of application self-update as a status machine: UpToDate, then Checking,
 * then NewVersion, Downloading, Downloaded and finally Installing, falling back to NewVersion or
 * UpToDate when a step fails or nothing is left to offer. Initialize loads the persisted manifest
 * and may start a check, either on start-up or at a daily hour. A check asks the client service
 * for updates, splits them by MSUExpirationDate, drops previously refused ones on automatic checks
 * and offers the first one that remains. DownloadUpdate fetches the installer through the
 * downloader service, OnDownloadCompleted accepts it only when its signature verifies through
 * WinVerifyTrust, and InstallUpdate launches it. Status, the update selections, UID and
 * ServicesLocator change through setters that run a hook, raise PropertyChanged and then a typed
 * changed event.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Web;
using System.Windows.Documents;
using System.Windows.Threading;
using CyleRex;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.Network.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using Schedule;

#endregion

namespace SellaNex.Network.AutoUpdate
{
    #region public class IFWAutoUpdateService : IIFWAutoUpdateService

    /// <summary>
    /// Derives from IFWViewModel, so bindings can observe Status, NetUpdate and the other notifying
    /// properties through the base's NotifyPropertyChanged.
    /// </summary>
    public class IFWAutoUpdateService : IFWViewModel, IIFWAutoUpdateService
    {

        #region constructors

        /// <summary>
        /// The locator is assigned first because the client service is resolved from it on the next
        /// line. The manifest starts empty and is only read from storage in Initialize, so refused
        /// updates are unknown until Initialize runs.
        /// </summary>
        public IFWAutoUpdateService(IIFWServicesLocator servicesLocator, IFWAutoUpdateServiceConfiguration config)
        {
            ServicesLocator = servicesLocator;
            m_refIFSClientService = ServicesLocator.Resolve<IIFSClientService>();
            m_refIFWAutoUpdateManifest = new IFWAutoUpdateManifest();
            Configuration = config;
        }

        #endregion

        #region public IFWAutoUpdateStatus Status { get; }

        public IFWAutoUpdateStatus Status
        {
            get { return m_refStatus; }
            protected set
            {
                // Assigning the current value does nothing, so no hook, PropertyChanged or
                // StatusChanged fires for it. On a real change the order is the hook, then
                // PropertyChanged, then the typed event carrying the old and new values.
                if (m_refStatus != value)
                {
                    var refOldValue = m_refStatus;
                    m_refStatus = value;
                    HandleStatusChanged(refOldValue, m_refStatus);
                    NotifyPropertyChanged("Status");
                    RaiseStatusChanged(refOldValue, m_refStatus);
                }
            }
        }

        protected void HandleStatusChanged(IFWAutoUpdateStatus refOldValue, IFWAutoUpdateStatus refNewValue)
        {

        }

        public event IFWPropertyChangedEventHandler<IFWAutoUpdateStatus> StatusChanged;

        protected void RaiseStatusChanged(IFWAutoUpdateStatus refOldValue, IFWAutoUpdateStatus refNewValue)
        {
            if (StatusChanged != null)
            {
                StatusChanged(this, new IFWPropertyChangedEventArgs<IFWAutoUpdateStatus>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Starts as UpToDate so that the first CheckUpdate passes its status guard.
        /// </summary>
        protected IFWAutoUpdateStatus m_refStatus = IFWAutoUpdateStatus.UpToDate;

        #endregion

        #region public NetUpdateApplications NetUpdates { get; }

        /// <summary>
        /// Holds the last non-empty check result. Its Updates list is replaced by the filtered
        /// subset that is still on offer once the check has been processed.
        /// </summary>
        public NetUpdateApplications NetUpdates
        {
            get { return m_refNetUpdates; }
            protected set
            {
                if (m_refNetUpdates != value)
                {
                    var refOldValue = m_refNetUpdates;
                    m_refNetUpdates = value;
                    HandleNetUpdatesChanged(refOldValue, m_refNetUpdates);
                    NotifyPropertyChanged("NetUpdates");
                    RaiseNetUpdatesChanged(refOldValue, m_refNetUpdates);
                }
            }
        }

        protected void HandleNetUpdatesChanged(NetUpdateApplications refOldValue, NetUpdateApplications refNewValue)
        {

        }

        public event IFWPropertyChangedEventHandler<NetUpdateApplications> NetUpdatesChanged;

        protected void RaiseNetUpdatesChanged(NetUpdateApplications refOldValue, NetUpdateApplications refNewValue)
        {
            if (NetUpdatesChanged != null)
            {
                NetUpdatesChanged(this, new IFWPropertyChangedEventArgs<NetUpdateApplications>(refOldValue, refNewValue));
            }
        }

        protected NetUpdateApplications m_refNetUpdates;

        /// <summary>
        /// The update currently on offer: the first entry of NetUpdates.Updates after a check or a
        /// refusal, or null when none remain. DownloadUpdate, CleanOldInstaller and InstallUpdate
        /// read its Link and FileName.
        /// </summary>
        public NetUpdateApplication NetUpdate
        {
            get { return m_refNetUpdate; }
            set
            {
                if(m_refNetUpdate != value)
                {
                    var refOldValue = m_refNetUpdate;
                    m_refNetUpdate = value;
                    HandleNetUpdateChanged(refOldValue, m_refNetUpdate);
                    NotifyPropertyChanged("NetUpdate");
                    RaiseNetUpdateChanged(refOldValue, m_refNetUpdate);
                }
            }
        }

        protected void HandleNetUpdateChanged(NetUpdateApplication refOldValue, NetUpdateApplication refNewValue)
        {
                    
        }

        public event IFWPropertyChangedEventHandler<NetUpdateApplication> NetUpdateChanged;

        protected void RaiseNetUpdateChanged(NetUpdateApplication refOldValue, NetUpdateApplication refNewValue)
        {
            if (NetUpdateChanged != null)
            {
                NetUpdateChanged(this, new IFWPropertyChangedEventArgs<NetUpdateApplication>(refOldValue, refNewValue));
            }

        }

        protected NetUpdateApplication m_refNetUpdate;

        #endregion

        #region public IFWAutoUpdateServiceConfiguration Configuration { get; }

        public IFWAutoUpdateServiceConfiguration Configuration { get; protected set; }

        #endregion

        #region public string UID { get; set; }

        public string UID
        {
            get { return m_refUID; }
            set
            {
                if(m_refUID != value)
                {
                    var refOldValue = m_refUID;
                    m_refUID = value;
                    HandleUIDChanged(refOldValue, m_refUID);
                    NotifyPropertyChanged("UID");
                    RaiseUIDChanged(refOldValue, m_refUID);
                }
            }
        }

        /// <summary>
        /// This runs after m_refUID already holds the new value. A null or empty UID therefore
        /// makes the setter throw before PropertyChanged and UIDChanged are raised, and the field
        /// keeps the value it was given.
        /// </summary>
        protected void HandleUIDChanged(string refOldValue, string refNewValue)
        {                  
            if (string.IsNullOrEmpty(refNewValue))
            {
                throw new ArgumentNullException("refNewValue", "Device UID is required for auto update service.");
            }         
        }

        public event IFWPropertyChangedEventHandler<string> UIDChanged;

        protected void RaiseUIDChanged(string refOldValue, string refNewValue)
        {
            if (UIDChanged != null)
            {
                UIDChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }

        }

        protected string m_refUID;

        #endregion

        #region public IIFWServicesLocator ServicesLocator { get; }

        /// <summary>
        /// Both the property and its hook are virtual, so a derived class can react when the
        /// locator is swapped. The client service resolved in the constructor is not resolved again
        /// when this changes.
        /// </summary>
        public virtual IIFWServicesLocator ServicesLocator
        {
            get { return m_refServicesLocator; }
            set
            {
                if (m_refServicesLocator != value)
                {
                    var oldValue = m_refServicesLocator;
                    m_refServicesLocator = value;

                    HandleServicesLocatorChanged(oldValue, m_refServicesLocator);
                    NotifyPropertyChanged("ServicesLocator");
                    RaiseServicesLocatorChanged(oldValue, m_refServicesLocator);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IIFWServicesLocator> ServicesLocatorChanged;
        
        protected void RaiseServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            if (ServicesLocatorChanged != null)
            {
                ServicesLocatorChanged(this, new IFWPropertyChangedEventArgs<IIFWServicesLocator>(refOldValue, refNewValue));
            }
        }
        
        protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {

        }

        protected IIFWServicesLocator m_refServicesLocator;

        #endregion

        #region public IFWAutoUpdateManifest AutoUpdateManifest { get; }

        /// <summary>
        /// Persisted record of refused updates and of the updates offered by the last check. Every
        /// change made to it in this class is followed by Save.
        /// </summary>
        public IFWAutoUpdateManifest AutoUpdateManifest
        {
            get { return m_refIFWAutoUpdateManifest; }
            protected set { m_refIFWAutoUpdateManifest = value; }
        }

        #endregion
 
        #region public bool IsManualCheck { get; }

        /// <summary>
        /// Set by CheckUpdate for one check. A manual check keeps refused updates in the offer and
        /// derives HasMSUExpired from every unauthorized update.
        /// </summary>
        public bool IsManualCheck { get; protected set; }

        #endregion

        #region public bool HasMSUExpired { get; }

        /// <summary>
        /// Reset to false when a check starts, then set from the unauthorized updates when that
        /// check completes with a non-empty result.
        /// </summary>
        public bool HasMSUExpired { get; protected set; }

        #endregion
       
        #region public bool ForceUpgrade { get; }

        /// <summary>
        /// ForceUpgrade and NbDaysRemaining are copied only from a non-empty check result, so an
        /// empty result leaves the previous values in place.
        /// </summary>
        public bool ForceUpgrade { get; protected set; }

        #endregion

        #region public int NbDaysRemaining { get; }

        public int NbDaysRemaining { get; protected set; }

        #endregion

        #region public event EventHandler<IFWNetworkRequestFailedEventArgs> RequestFailed;

        public event EventHandler<IFWNetworkRequestFailedEventArgs> RequestFailed;

        /// <summary>
        /// Wraps the HTTP response in IFWNetworkRequestFailedEventArgs for RequestFailed
        /// subscribers.
        /// </summary>
        protected void RaiseRequestFailed(IFWHttpResponse refResponse)
        {
            if (RequestFailed != null)
            {
                RequestFailed(this, new IFWNetworkRequestFailedEventArgs(refResponse));
            }
        }

        #endregion

        #region public event EventHandler<IFWDownloadCompletedEventArgs> DownloadFailed;

        public event EventHandler<IFWDownloadCompletedEventArgs> DownloadFailed;
        /// <summary>
        /// Forwards the downloader's own completion arguments unchanged, so handlers can read Error
        /// and Canceled for themselves.
        /// </summary>
        protected void raiseDownloadFailed(IFWDownloadCompletedEventArgs arg)
        {
            if (DownloadFailed != null)
            {
                DownloadFailed(this, arg);
            }
        }

        #endregion

        #region public void Initialize()

        /// <summary>
        /// Load must run before any check so that the refused list is known when automatic results
        /// are filtered. Only the exact string Daily in CheckPeriodically starts the daily
        /// schedule, and the == comparison is case-sensitive.
        /// </summary>
        public void Initialize()
        {
            m_refIFWAutoUpdateManifest.Load();

            if (Configuration.CheckOnStartUp)
            {
                CheckUpdate();
            }

            if (Configuration.CheckPeriodically == "Daily")
            {
                StartCheckDailyHour();
            }
        }

        #endregion

        #region public void CheckUpdate()

        /// <summary>
        /// A check requested in any status other than UpToDate or NewVersion is ignored, which
        /// keeps two requests from overlapping. Starting from NewVersion, the new result replaces
        /// the current offer.
        /// </summary>
        public void CheckUpdate(bool bManual = false)
        {
            if (Status == IFWAutoUpdateStatus.UpToDate || Status == IFWAutoUpdateStatus.NewVersion)
            {
                IsManualCheck = bManual;
                HasMSUExpired = false;
                Status = IFWAutoUpdateStatus.Checking;
                // Subscribing before the request means a completion raised during the call itself
                // is still seen. The handler removes itself, so each subscription serves exactly
                // one check.
                m_refIFSClientService.GetUpdateApplicationsCompleted += OnIFSClientService_GetUpdateApplicationsCompleted;
                m_refIFSClientService.GetUpdateApplications(IsManualCheck);
            }
        }

        /// <summary>
        /// Moves one update from the offer into the manifest's refused list and promotes the next
        /// one. Example: with Updates [A, B], refusing A makes B the NetUpdate; refusing B then
        /// leaves NetUpdate null and, if Status was NewVersion, sets it back to UpToDate. The
        /// manifest is saved each time.
        /// </summary>
        private void RefuseUpdate(NetUpdateApplication refUpdate)
        {
            if (refUpdate == null)
            {
                return;
            }

            AutoUpdateManifest.RefusedUpdates.Add(refUpdate);
            NetUpdates.Updates.Remove(refUpdate);
            NetUpdate = NetUpdates.Updates.Count > 0 ? NetUpdates.Updates[0] : null;
            if (NetUpdate == null && Status == IFWAutoUpdateStatus.NewVersion)
            {
                Status = IFWAutoUpdateStatus.UpToDate;
            }
            AutoUpdateManifest.Save();
        }

        /// <summary>
        /// Only the update currently on offer can be refused, and only while Status is NewVersion;
        /// an update that is downloading or downloaded is not refused here.
        /// </summary>
        public void RefuseUpdate()
        {
            if (Status == IFWAutoUpdateStatus.NewVersion)
            {
                RefuseUpdate(NetUpdate);
            }
        }
        
        /// <summary>
        /// Refuses each update from the last check whose CreationDate is strictly after
        /// MSUExpirationDate. An update created exactly on that date is in the unauthorized list
        /// but is not picked here.
        /// </summary>
        public void RefuseAllNewerUpdates()
        {
            if (m_lstUnauthorizedUpdates == null)
                return;

            var refRefusedAutoUpdates =
                m_lstUnauthorizedUpdates.Where(
                    (refUpdate => refUpdate.CreationDate > NetUpdates.MSUExpirationDate)).ToList();

            foreach (var updateRefused in refRefusedAutoUpdates)
            {
                RefuseUpdate(updateRefused);
            }
        }

        /// <summary>
        /// Empties the persisted refusal list so that the next automatic check offers those updates
        /// again. The current offer is left unchanged.
        /// </summary>
        public void ClearRefusedUpdate()
        {
            AutoUpdateManifest.RefusedUpdates.Clear();
            AutoUpdateManifest.Save();
        }

        #endregion

        #region protected void OnIFSClientService_GetUpdateApplicationsCompleted(object sender, GetUpdatesCompletedEventArgs e)

        /// <summary>
        /// Unsubscribes first, so a later CheckUpdate, which subscribes again, does not receive two
        /// calls for one completion.
        /// </summary>
        protected void OnIFSClientService_GetUpdateApplicationsCompleted(object sender, GetUpdatesCompletedEventArgs e)
        {
            m_refIFSClientService.GetUpdateApplicationsCompleted -= OnIFSClientService_GetUpdateApplicationsCompleted;
            OnIFSClientService_GenericUpdatesCompleted(e);            
        }
        
        /// <summary>
        /// Updates from the last non-empty check whose CreationDate is not before
        /// MSUExpirationDate. Null until such a check completes.
        /// </summary>
        IFWObservableCollection<NetUpdateApplication> m_lstUnauthorizedUpdates;
        

        /// <summary>
        /// A null result, null Updates or an empty list all fall to UpToDate at the bottom without
        /// touching NetUpdates.
        /// </summary>
        protected void OnIFSClientService_GenericUpdatesCompleted(GetUpdatesCompletedEventArgs e)
        {
            if (e.Result != null && e.Result.Updates != null && e.Result.Updates.Count > 0)
            {
                // The setter fires here with the unfiltered list. Updates is swapped for the
                // authorized subset further down, and no new NetUpdates notification is raised for
                // that swap.
                NetUpdates = e.Result;
                ForceUpgrade = NetUpdates.ForceUpgrade;
                NbDaysRemaining = NetUpdates.NbDaysRemaining;

                var refAuthorizedUpdates = new IFWObservableCollection<NetUpdateApplication>();
                if (m_lstUnauthorizedUpdates != null)
                {
                    // Clears the previous list in place before replacing it, so any holder of the
                    // old reference sees it empty.
                    m_lstUnauthorizedUpdates.Clear();
                }
                m_lstUnauthorizedUpdates = new IFWObservableCollection<NetUpdateApplication>();
                foreach (NetUpdateApplication refUpdate in e.Result.Updates)
                {
                    // The test is strict, so an update created exactly at MSUExpirationDate counts
                    // as unauthorized.
                    if (refUpdate.CreationDate < NetUpdates.MSUExpirationDate)
                        refAuthorizedUpdates.Add(refUpdate);
                    else
                        m_lstUnauthorizedUpdates.Add(refUpdate);
                }


                // On a manual check, any unauthorized update sets the flag. On an automatic check,
                // unauthorized updates that were already refused are ignored. Example: with
                // unauthorized A and B where only A is refused, B is not found and HasMSUExpired
                // becomes true; if both are refused, the flag stays false from the reset in
                // CheckUpdate.
                if (IsManualCheck)
                {
                    HasMSUExpired = m_lstUnauthorizedUpdates.Count > 0;
                }
                else
                {
                    if (AutoUpdateManifest.RefusedUpdates != null &&
                        AutoUpdateManifest.RefusedUpdates.Count > 0)
                    {
                        foreach (var refUnauthorizedUpdate in m_lstUnauthorizedUpdates)
                        {
                            // Refused entries are matched on Version, Name and BuildType together,
                            // not by reference.
                            var refFoundRefusedUpdate =
                                AutoUpdateManifest.RefusedUpdates.Where(
                                    (p =>
                                     p.Version == refUnauthorizedUpdate.Version && p.Name == refUnauthorizedUpdate.Name
                                     && p.BuildType == refUnauthorizedUpdate.BuildType)).FirstOrDefault();
                            if (refFoundRefusedUpdate == null)
                            {
                                HasMSUExpired = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        HasMSUExpired = m_lstUnauthorizedUpdates.Count > 0;
                    }
                }


                // From here on, only authorized updates can be offered, downloaded or refused. A
                // manual check skips the refused filter below, so refused updates are offered
                // again.
                NetUpdates.Updates = refAuthorizedUpdates;


                // Remove already refused updates...
                if(!IsManualCheck && AutoUpdateManifest.RefusedUpdates != null && AutoUpdateManifest.RefusedUpdates.Count > 0)
                {
                    // Collect the updates to remove first, so the collection is not modified while enumerating it
                    List<NetUpdateApplication> lstUpdatesToRemove = new List<NetUpdateApplication>();
                    foreach(var update in NetUpdates.Updates)
                    {
                        var refoundUpdate = AutoUpdateManifest.RefusedUpdates.Where(
                            (p=>
                                p.Version == update.Version && p.Name == update.Name
                                && p.BuildType == update.BuildType
                                )).FirstOrDefault();
                        if (refoundUpdate != null)
                        {
                            lstUpdatesToRemove.Add(update);
                        }
                    }
                    foreach(var update in lstUpdatesToRemove)
                    {
                        NetUpdates.Updates.Remove(update);
                    }
                    lstUpdatesToRemove.Clear();
                }
                // The manifest keeps what was offered after filtering and is saved even when
                // nothing is left.
                AutoUpdateManifest.Updates = NetUpdates.Updates;
                AutoUpdateManifest.Save();
                if(NetUpdates.Updates.Count == 0)
                {
                    Status = IFWAutoUpdateStatus.UpToDate;
                    return;
                }
                // The first remaining update becomes the offer. With AutoDownload the download
                // starts at once, and DownloadUpdate accepts it because Status is already
                // NewVersion.
                NetUpdate = NetUpdates.Updates[0];
                Status = IFWAutoUpdateStatus.NewVersion;
                if(Configuration.AutoDownload)
                {
                    DownloadUpdate();
                }
                return;                                
            }
            Status = IFWAutoUpdateStatus.UpToDate;
        }

        #endregion

        #region public void DownloadUpdate()

        /// <summary>
        /// Valid only in NewVersion. A signed, trusted copy already in the update folder skips the
        /// network and goes straight to Downloaded; otherwise the downloader runs and
        /// OnDownloadCompleted moves the status on. Throws when no downloader service is
        /// registered.
        /// </summary>
        public void DownloadUpdate()
        {
            if (Status == IFWAutoUpdateStatus.NewVersion)
            {
                // Checked before CleanOldInstaller. That cleanup keeps only the .exe named like
                // the current update, so a verified copy survives it.
                bool bIsAlreadyDownloadAndSigned = IsAlreadyDownloadAndSigned();

                CleanOldInstaller();

                // If the installer is not already downloaded.
                if (!bIsAlreadyDownloadAndSigned)
                {
                    Status = IFWAutoUpdateStatus.Downloading;
                    // Resolve our IIFWDownloaderService to download
                    if (ServicesLocator.HasService<IIFWDownloaderService>())
                    {
                        var refDownloaderService = ServicesLocator.Resolve<IIFWDownloaderService>();
                        refDownloaderService.DownloadCompleted += OnDownloadCompleted;
                        // The request object is kept so that OnDownloadCompleted can recognise its
                        // own completion by reference.
                        m_refDownloadRequest = new IFWDownloadRequest(Guid.Parse("00000000-0000-0000-0000-000000000000"),
                            new Uri(NetUpdate.Link), // Download link of the update
                            GetAutoUpdateDirectory(), // Local output directory
                            NetUpdate.FileName); // File name
                        refDownloaderService.Download(m_refDownloadRequest);
                    }
                    else
                    {
                        throw new Exception("IIFWDownloaderService is required !");
                    }
                }
                else
                {
                    Status = IFWAutoUpdateStatus.Downloaded;
                }
  
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "No new version available for download", IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// Returns true only when the file exists, CreateFromSignedFile yields a certificate with
        /// an issuer, and WinVerifyTrust accepts the signature. A file that cannot be read as
        /// signed is deleted. A signed but untrusted file is kept and reported as false, so
        /// DownloadUpdate fetches it again.
        /// </summary>
        protected bool IsAlreadyDownloadAndSigned()
        {
            string sFullImage = GetAutoUpdateDirectory() + "\\" + NetUpdate.FileName;
            if (File.Exists(sFullImage))
            {
                try
                {

                    X509Certificate refcert = X509Certificate.CreateFromSignedFile(sFullImage);
                    if (refcert.Issuer != null && IsTrustedSignedFile(sFullImage))
                    {
                        return true;
                    }

                }
                catch (Exception)
                {
                    File.Delete(sFullImage);
                    return false;
                }
               
            }
            return false;
        }

        /// <summary>
        /// Deletes every top-level .exe in the update folder whose name differs from
        /// NetUpdate.FileName. The comparison is ordinal and case-sensitive, so the same name in
        /// another case is deleted too. Other file types, such as .msi, are left alone.
        /// </summary>
        protected void CleanOldInstaller()
        {
            var refDirectory = new DirectoryInfo(GetAutoUpdateDirectory());
            var refFiles = refDirectory.GetFiles("*.exe", SearchOption.TopDirectoryOnly);
            foreach (var refFile in refFiles)
            {
                if (!refFile.Name.Equals(NetUpdate.FileName))
                {
                    refFile.Delete();
                }
            }
        }

        #endregion 

        #region public bool InstallUpdate()

        /// <summary>
        /// Valid only in Downloaded. Returns true once the installer process has started, not when
        /// installation finishes, and Status stays Installing after that.
        /// </summary>
        public bool InstallUpdate()
        {
            if (Status == IFWAutoUpdateStatus.Downloaded)
            {
                Status = IFWAutoUpdateStatus.Installing;
                string sUpdateFile = Path.GetFullPath(Path.Combine(GetAutoUpdateDirectory(), NetUpdate.FileName));
                // If the install is not silent or if the current user is an admin user
                if (!Configuration.SilentInstall || IsUserAdministrator())
                {
                    var refProcessStartInfo = new Process() {
                        StartInfo = {
                            FileName = sUpdateFile,
                            WorkingDirectory = Path.GetDirectoryName(sUpdateFile)
                        }
                    };
                    // Arguments depend on the extension. An .msi gets /quiet when silent and /qb
                    // otherwise; an .exe gets /quiet when silent and only the flag otherwise. Both
                    // carry AUTO_UPDATE=1, and a file ending in neither starts with no arguments.
                    if (NetUpdate.FileName.ToLowerInvariant().EndsWith("msi"))
                        if (Configuration.SilentInstall)
                            refProcessStartInfo.StartInfo.Arguments = "/quiet AUTO_UPDATE=1";
                        else
                            refProcessStartInfo.StartInfo.Arguments = "/qb AUTO_UPDATE=1";
                    else if (NetUpdate.FileName.ToLowerInvariant().EndsWith("exe"))
                        refProcessStartInfo.StartInfo.Arguments = Configuration.SilentInstall ? "/quiet AUTO_UPDATE=1" : " AUTO_UPDATE=1";


                    try
                    {
                        refProcessStartInfo.Start(); 
                        return true;
                    }
                    catch (Exception e)
                    {
                        // Falling back to NewVersion lets DownloadUpdate run again, and that call
                        // can find the verified file and return to Downloaded without downloading.
                        Status = IFWAutoUpdateStatus.NewVersion;
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to install the new update, Error:" + e.Message, IFWLogPriority.Medium);
                        return false;
                    }
                }
                else
                {
                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "A new version is available for install, but user has not admin rights", IFWLogPriority.High);
                    // The user is not administrator so we let the app run normally to give him a chance to elevate his rights
                    return false;
                }
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "No new version available for install", IFWLogPriority.Medium);
                return false;
            }


        }
        #endregion

        #region public void CancelUpdate()

        /// <summary>
        /// While Downloading, the handler is detached before Cancel, so a completion for the
        /// cancelled request raised by that downloader is not handled here and raises no
        /// DownloadFailed. While Downloaded, the file stays on disk and a later DownloadUpdate can
        /// reuse it after verifying it again. Other statuses are left unchanged.
        /// </summary>
        public void CancelUpdate()
        {
            if (Status == IFWAutoUpdateStatus.Downloading)
            {
                if (ServicesLocator.HasService<IIFWDownloaderService>())
                {
                    var refDownloaderService = ServicesLocator.Resolve<IIFWDownloaderService>();
                    refDownloaderService.DownloadCompleted -= OnDownloadCompleted;
                    refDownloaderService.Cancel();
                }
                Status = IFWAutoUpdateStatus.NewVersion;
            }
            else if (Status == IFWAutoUpdateStatus.Downloaded)
            {
                Status = IFWAutoUpdateStatus.NewVersion;
            }
        }

        #endregion

        #region protected void StartCheckDailyHour()

        /// <summary>
        /// A null CheckDailyHour means no schedule is started. The value is parsed as a TimeSpan,
        /// so 14:30 becomes 14 hours 30 minutes and registers one daily event at that time. A value
        /// that cannot be parsed is only logged.
        /// </summary>
        protected void StartCheckDailyHour()
        {
            if(Configuration.CheckDailyHour != null)
            {
                TimeSpan checkDailyHour;
                if (TimeSpan.TryParse(Configuration.CheckDailyHour, out checkDailyHour))
                {
                    var scheduleTimer = new ScheduleTimer();
                    scheduleTimer.Elapsed += OnCheckDailyHour_Elapsed;
                    scheduleTimer.AddEvent(new ScheduledTime(EventTimeBase.Daily, checkDailyHour));
                    scheduleTimer.Start();
                }
                else
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Enabled to parse CheckDailyHour time value ("+ Configuration.CheckDailyHour + "), please check the application configuration", IFWLogPriority.High);
                }
            }
        }

        #endregion

        #region protected void OnCheckDailyHour_Elapsed(object sender, ScheduledEventArgs e)

        /// <summary>
        /// Daily checks are automatic, so refused updates stay filtered. A check is skipped
        /// whenever the status guard in CheckUpdate rejects it.
        /// </summary>
        protected void OnCheckDailyHour_Elapsed(object sender, ScheduledEventArgs e)
        {
            CheckUpdate();
        }

        #endregion

        #region protected void OnCheckPeriodicallyTimer_Tick(object sender, EventArgs e)

        /// <summary>
        /// Like the daily handler, this starts a non-manual check that is subject to the status
        /// guard in CheckUpdate.
        /// </summary>
        protected void OnCheckPeriodicallyTimer_Tick(object sender, EventArgs e)
        {
            CheckUpdate();
        }

        #endregion

        #region protected void OnDownloadCompleted(object sender, IFWDownloadCompletedEventArgs e)

        protected DispatcherTimer m_refCheckPeriodicallyTimer;
        /// <summary>
        /// Resolved once in the constructor; CheckUpdate subscribes to it and calls it.
        /// </summary>
        private readonly IIFSClientService m_refIFSClientService;
        /// <summary>
        /// Non-null only while a download started here is in flight, and cleared by
        /// OnDownloadCompleted on both its success and failure paths.
        /// </summary>
        private IFWDownloadRequest m_refDownloadRequest;
        private IFWAutoUpdateManifest m_refIFWAutoUpdateManifest;
        protected string m_strLastCheckResponseContent;

        /// <summary>
        /// Completions for other requests are ignored and leave this handler subscribed. Success
        /// needs no error, no cancel, a result, a readable signing certificate and a trusted
        /// signature. Anything else, including an exception from CreateFromSignedFile, falls
        /// through to the failure path, which resets Downloading to NewVersion, raises
        /// DownloadFailed and logs.
        /// </summary>
        protected virtual void OnDownloadCompleted(object sender, IFWDownloadCompletedEventArgs e)
        {
            // Check request
            if (e.Request == m_refDownloadRequest)
            {
                // Unsubscribe from downloader events
                IIFWDownloaderService download = sender as IIFWDownloaderService;
                if (download != null)
                {
                    download.DownloadCompleted -= OnDownloadCompleted;
                }

                // If no error happened and the request is not canceled
                if (e.Error == null && !e.Canceled)
                {
                    // Check validity of the installer
                    try
                    {
                        if(e.Result != null)
                        {
                            var refResponse = e.Result;
                            var refOutputFilePath = refResponse.FilePath;
                            // If the auto update package is signed then certificate is available otherwise it will raise a system exception; the signature must also be trusted
                            X509Certificate refcert = X509Certificate.CreateFromSignedFile(refOutputFilePath);
                            if (refcert.Issuer != null && IsTrustedSignedFile(refOutputFilePath))
                            {
                                // Check if the status is always downloading to prevent a cancel ulterior to the download.
                                if (Status == IFWAutoUpdateStatus.Downloading)
                                {
                                    Status = IFWAutoUpdateStatus.Downloaded;
                                }
                                m_refDownloadRequest = null;
                                return;
                            }
                        }                   
                    }
                    catch (Exception)
                    {
                        
                    }
                }
                // Something goes wrong
                if (Status == IFWAutoUpdateStatus.Downloading)
                {
                    // Only a status that is still Downloading is reset, so a change made during
                    // the download is not overwritten.
                    Status = IFWAutoUpdateStatus.NewVersion;
                }
                raiseDownloadFailed(e);
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Something goes wrong when downloading the autoupdate file",
                    IFWLogPriority.High);
                m_refDownloadRequest = null;
                
            }
        }

        #endregion

        #region public static string GetAutoUpdateDirectory()

        /// <summary>
        /// Each call creates the folder when it is missing, so callers can list or write files
        /// without checking first. The path is CommonApplicationData, then company, product family
        /// and product name, then an AutoUpdate folder.
        /// </summary>
        public static string GetAutoUpdateDirectory()
        {
            string updateFolder = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), 
                IFWApplicationDetails.CompanyName, 
                IFWApplicationDetails.ProductFamily, 
                IFWApplicationDetails.ProductName,
                "AutoUpdate"));
            if (!Directory.Exists(updateFolder))
                Directory.CreateDirectory(updateFolder);
            return updateFolder;
        }

        #endregion

        /// <summary>
        /// Returns the WinVerifyTrust status code, where zero means the file was verified. The Guid
        /// parameter is marshalled as a pointer to the GUID.
        /// </summary>
        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, IntPtr pWVTData);

        /// <summary>
        /// Field order and types must match the native file-info structure, so they must not be
        /// reordered. The path string is marshalled as a wide string into unmanaged memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public int cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Sequential layout matching the native trust-data structure. Fields not set here stay
        /// zero, and cbStruct carries the marshalled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public int cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public int dwUIChoice;
            public int fdwRevocationChecks;
            public int dwUnionChoice;
            public IntPtr pFile;
            public int dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public int dwProvFlags;
            public int dwUIContext;
            public IntPtr pSignatureSettings;
        }

        /// <summary>
        /// Verifies once, then calls again to release the verification state, and returns only the
        /// first call's result. Example: a first result of zero gives true and any other code gives
        /// false; the second call's result is ignored. The finally block frees the data block if it
        /// was allocated, and destroys the file-info structure to free its marshalled path before
        /// releasing that block.
        /// </summary>
        private static bool IsTrustedSignedFile(string sFilePath)
        {
            var refFileInfo = new WinTrustFileInfo { cbStruct = Marshal.SizeOf(typeof(WinTrustFileInfo)), pcwszFilePath = sFilePath };
            IntPtr pFile = Marshal.AllocHGlobal(refFileInfo.cbStruct);
            IntPtr pData = IntPtr.Zero;
            Marshal.StructureToPtr(refFileInfo, pFile, false);
            try
            {
                // WTD_UI_NONE, WTD_CHOICE_FILE, WTD_STATEACTION_VERIFY
                var refData = new WinTrustData { cbStruct = Marshal.SizeOf(typeof(WinTrustData)), dwUIChoice = 2, dwUnionChoice = 1, pFile = pFile, dwStateAction = 1 };
                pData = Marshal.AllocHGlobal(refData.cbStruct);
                Marshal.StructureToPtr(refData, pData, false);
                // The same action id must be passed to both the verify call and the close call.
                var actionId = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
                int iResult = WinVerifyTrust(IntPtr.Zero, actionId, pData);
                // WTD_STATEACTION_CLOSE
                refData = (WinTrustData)Marshal.PtrToStructure(pData, typeof(WinTrustData));
                refData.dwStateAction = 2;
                Marshal.StructureToPtr(refData, pData, false);
                WinVerifyTrust(IntPtr.Zero, actionId, pData);
                return iResult == 0;
            }
            finally
            {
                if (pData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pData);
                }
                Marshal.DestroyStructure(pFile, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(pFile);
            }
        }

        #region private static bool IsUserAdministrator()

        /// <summary>
        /// Any failure while reading the current Windows identity is reported as not an
        /// administrator, which makes a silent InstallUpdate decline.
        /// </summary>
        private static bool IsUserAdministrator()
        {
            bool isAdmin = false;
            try
            {
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                if (user != null)
                {
                    WindowsPrincipal principal = new WindowsPrincipal(user);
                    isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch (Exception)
            {
                isAdmin = false;
            }
            return isAdmin;
        }

        #endregion
    }

    #endregion

}

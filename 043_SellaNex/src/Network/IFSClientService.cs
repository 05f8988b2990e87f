/*
 * Wraps a generated service client (IFSClient) for a remote server that handles licensing and
 * login, usage and crash reporting, update and dataset queries, shared experiences and email.
 * Every server call builds a new client through GetClient. GetClient takes the address from
 * endpoints read from the configuration at construction, then from fallback endpoints added at
 * runtime, and otherwise from the application's named endpoint configuration. Callers set identity
 * properties (Key, DeviceId, UserId, LicenseId, ApplicationName, Version), and most requests send
 * these along with a session Guid fixed per instance. Asynchronous calls finish in callbacks that
 * raise events, while synchronous calls close their client and return the server's result.
 */
namespace SellaNex.Network
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Configuration;
    using System.ServiceModel.Description;
    using System.Threading.Tasks;
    using CyleRex;
    using SellaNex.Helpers;
    using SellaNex.Licensing;
    using SellaNex.ServicesLocator.Interfaces;
    using global::SellaNex.ServicesLocator.Interfaces.Logger;

    /// <summary>
    /// Has no locking around its state. Async callbacks and the ChangeDeviceId task may run on
    /// threads other than the caller's, so events can be raised from those threads.
    /// </summary>
    public class IFSClientService : IIFWServicesClient, IIFSClientService
    {
        #region static

        /// <summary>
        /// Each of these names is a key into both endpoint dictionaries. When neither dictionary
        /// has the name, it is also the configuration name handed to IFSClient.
        /// </summary>
        private const string s_UPDATE_SERVICE_END_POINT = "UPDATE";
        private const string s_LICENSE_SERVICE_END_POINT = "LICENSE";
        private const string s_REPORT_SERVICE_END_POINT = "REPORT";
        private const string s_DATASET_SERVICE_END_POINT = "DATASET";
        /// <summary>
        /// Sent as the operating system value with reports, crash reports, license checks and
        /// logins.
        /// </summary>
        private const string OS = "WINDOWS";
        #endregion

        /// <summary>
        /// Limits ChangeDeviceId to one request per license id. The LicenseId setter clears it only
        /// when the id actually changes.
        /// </summary>
        private bool m_bAlreadyNotifyChangeDeviceId = false;

        #region custom exception
        /// <summary>
        /// Thrown by SendEmail when the server reports failure with result code "8004"; other
        /// failures throw a plain Exception.
        /// </summary>
        public class MailQuotaExceeded : Exception
        {
            public MailQuotaExceeded(string message)
                : base(message)
            { }
        }
        #endregion

        #region events
        public event EventHandler ReportSent;
        public event EventHandler CrashReportSent;
        public event EventHandler<GetUpdatesCompletedEventArgs> GetUpdateApplicationsCompleted;
        public event EventHandler<GetDataSetsCompletedEventArgs> GetDataSetsCompleted;

        /// <summary>
        /// The Raise helpers do nothing when no handler is attached.
        /// </summary>
        protected void RaiseReportSent()
        {
            if (ReportSent != null)
                ReportSent(this, new EventArgs());
        }

        protected void RaiseGetUpdateApplicationsCompleted(GetUpdatesCompletedEventArgs result)
        {
            if (GetUpdateApplicationsCompleted != null)
                GetUpdateApplicationsCompleted(this, result);
        }

        protected void RaiseGetDataSetsCompleted(GetDataSetsCompletedEventArgs result)
        {
            if (GetDataSetsCompleted != null)
                GetDataSetsCompleted(this, result);
        }

        public void RaiseCrashReportSent()
        {
            if (CrashReportSent != null)
                CrashReportSent(this, new EventArgs());
        }
        #endregion

        #region properties
        public string DeviceId { get; set; }
        /// <summary>
        /// Read only by CheckLicense, and only when the server answers with status 1117, to retry
        /// the check using a former device id.
        /// </summary>
        public List<String> OldDeviceIds { get; set; }
        public Guid UserId { get; set; }
        protected Guid m_refLicenseId = Guid.Empty;
        public Guid LicenseId
        {
            get { return m_refLicenseId; }
            // Assigning the same id again keeps the ChangeDeviceId flag, so repeated sets do not
            // allow a second device change request.
            set
            {
                if (m_refLicenseId != value)
                {
                    m_refLicenseId = value;
                    m_bAlreadyNotifyChangeDeviceId = false;
                }
            }
        }
        public string Version { get; set; }
        public string ApplicationName { get; set; }
        public string Key { get; set; }
        /// <summary>
        /// String form of the Guid created once for this instance; requests send the raw Guid
        /// instead.
        /// </summary>
        public string SessionId
        {
            get { return m_refSessionId.ToString(); }
        }
        public TelveFenServerConfiguration Configuration { get; protected set; }
        public IIFWServicesLocator ServicesLocator { protected get; set; }

        /// <summary>
        /// Created when the instance is constructed and never changed, so every request from one
        /// instance shares the same session value.
        /// </summary>
        private readonly Guid m_refSessionId = Guid.NewGuid();
        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// Maps endpoint name to absolute URI, filled only in the constructor. Its entries take
        /// priority over the fallback map in GetClient.
        /// </summary>
        private readonly Dictionary<string, string> refConfigurationEndpoints = new Dictionary<string, string>();
        /// <summary>
        /// Filled through AddFallbackEndpoint. GetClient uses it only for names missing from the
        /// configuration map.
        /// </summary>
        private readonly Dictionary<string, string> refFallbackEndpoints = new Dictionary<string, string>();
        /// <summary>
        /// A configuration endpoint list with a repeated name makes Dictionary.Add throw here, so
        /// construction fails.
        /// </summary>
        public IFSClientService(IIFWServicesLocator servicesLocator, TelveFenServerConfiguration configuration = null)
        {
            IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "IFSClientService initialized", IFWLogPriority.Medium);
            UserId = Guid.Empty;
            ServicesLocator = servicesLocator;
            Configuration = configuration;
            if (configuration != null)
            {
                Key = configuration.Key;
                ApplicationName = configuration.ApplicationName;
                foreach (ChannelEndpointElement endpoint in configuration.Endpoints)
                {
                    // Endpoints with a blank name or no address are skipped and resolve later
                    // through the fallback map or the named configuration.
                    if (!string.IsNullOrWhiteSpace(endpoint.Name) && endpoint.Address != null)
                    {
                        refConfigurationEndpoints.Add(endpoint.Name, endpoint.Address.AbsoluteUri);
                    }
                }
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Returns the GZip-compressed UTF-8 bytes of the string. SendCrashReport uses it to shrink
        /// the IFX content before upload.
        /// </summary>
        private static byte[] Zip(string str)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);

            using (MemoryStream msi = new MemoryStream(bytes))
            using (MemoryStream mso = new MemoryStream())
            {
                using (System.IO.Compression.GZipStream gs = new System.IO.Compression.GZipStream(mso, System.IO.Compression.CompressionMode.Compress))
                {
                    CopyTo(msi, gs);
                }

                // ToArray runs after the GZipStream is disposed, because disposal writes the final
                // compressed block and trailer. Reading the array earlier would give truncated
                // data.
                return mso.ToArray();
            }
        }

        /// <summary>
        /// Copies in 4096-byte chunks until Read returns 0. Short reads are written with their
        /// actual count.
        /// </summary>
        private static void CopyTo(Stream src, Stream dest)
        {
            byte[] bytes = new byte[4096];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }

        /// <summary>
        /// Builds a client for an endpoint name. If the resolved address starts with "http:", it
        /// gets a WebHttpBinding with 105000000-byte buffer and message limits plus
        /// WebHttpBehavior. Any other address, such as one starting with "https:", keeps the named
        /// binding configuration and only overrides the address.
        /// </summary>
        private IFSClient GetClient(string endpoint)
        {
            if (refConfigurationEndpoints.ContainsKey(endpoint))
            {
                string refEndpointAddress = refConfigurationEndpoints[endpoint];
                if (refEndpointAddress.StartsWith("http:"))
                {
                    WebHttpBinding webbinding = new WebHttpBinding() { MaxBufferSize = 105000000, MaxReceivedMessageSize = 105000000 };
                    IFSClient ifsClient = new IFSClient(webbinding, new EndpointAddress(refEndpointAddress));
                    ifsClient.Endpoint.Behaviors.Add(new WebHttpBehavior());
                    return ifsClient;
                }
                else
                {
                    return new IFSClient(endpoint, refEndpointAddress);
                }
            }

            // Reached only when the configuration map lacks the name, so a fallback entry can
            // never replace a configured address.
            if (refFallbackEndpoints.ContainsKey(endpoint))
            {
                string refEndpointAddress = refFallbackEndpoints[endpoint];
                if (refEndpointAddress.StartsWith("http:"))
                {
                    WebHttpBinding webbinding = new WebHttpBinding() { MaxBufferSize = 105000000, MaxReceivedMessageSize = 105000000 };
                    IFSClient ifsClient = new IFSClient(webbinding, new EndpointAddress(refEndpointAddress));
                    ifsClient.Endpoint.Behaviors.Add(new WebHttpBehavior());
                    return ifsClient;
                }
                else
                {
                    return new IFSClient(endpoint, refEndpointAddress);
                }
            }

            // With no entry in either map, the client is built purely from the application's
            // configuration section of that name.
            return new IFSClient(endpoint);
        }

        /// <summary>
        /// Uses indexer assignment, so adding the same name twice replaces the earlier URI instead
        /// of throwing.
        /// </summary>
        public void AddFallbackEndpoint(string endpointName, string absoluteUri)
        {
            refFallbackEndpoints[endpointName] = absoluteUri;
        }

        /// <summary>
        /// Sends the report asynchronously and returns at once. Nothing is sent, and ReportSent is
        /// not raised, while UserId is Guid.Empty. The client travels as the async state so the
        /// callback can end the call.
        /// </summary>
        public void SendReport(string action, int iValue, string sValue)
        {
            try
            {
                if (UserId != Guid.Empty)
                {
                    var client = GetClient(s_REPORT_SERVICE_END_POINT);
                    client.BeginApplicationReportV2(Key,
                                                  DeviceId,
                                                  UserId,
                                                  LicenseId,
                                                  ApplicationName,
                                                  Version,
                                                  action,
                                                  iValue,
                                                  sValue,
                                                  OS,
                                                  m_refSessionId,
                                                  SendReportCallBack,
                                                  client);
                }
            }
            catch (Exception ex)
            {
                // Failures while creating the client or starting the call are only logged; the
                // caller sees no exception.
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, String.Format("The endpoint {0} wasn't found (no internet connection ? dns outdated ? ) : {1}", s_REPORT_SERVICE_END_POINT, ex.Message), IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// Sends the experience synchronously to the report endpoint, but only once a user id is
        /// set. Any failure is logged and swallowed.
        /// </summary>
        public void UploadProject(string projectId, string ifxContent)
        {
            try
            {
                var client = GetClient(s_REPORT_SERVICE_END_POINT);
                if (UserId != Guid.Empty)
                {
                    client.SaveExperience(Key, projectId, LicenseId, ifxContent);
                }
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, String.Format("The endpoint {0} wasn't found (no internet connection ? dns outdated ? ) : {1}", s_REPORT_SERVICE_END_POINT, ex.Message), IFWLogPriority.Medium);
            }
        }


        /// <summary>
        /// Completes a SendReport call. ReportSent is raised even when the async state holds no
        /// client. An exception from EndApplicationReportV2 skips the event and is only logged.
        /// </summary>
        private void SendReportCallBack(IAsyncResult result)
        {
            var client = result.AsyncState as IFSClient;
            try
            {
                if (client != null)
                {
                    client.EndApplicationReportV2(result);
                }
                else
                {
                    IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Client is not defined in SendReportCallBack. Thus, EndApplicationReportCrash can not be called", IFWLogPriority.Medium);
                }
                RaiseReportSent();
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, String.Format("The endpoint {0} wasn't found (no internet connection ? dns outdated ? ) : {1}", s_REPORT_SERVICE_END_POINT, ex.Message), IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// Forwards to the full overload, passing this instance's Version as the application
        /// version.
        /// </summary>
        [Obsolete]

        public void SendCrashReport(Guid crashId, IFWCrashType crashType, bool isAutomaticReport, long runningTime, string SystemVersion, string SystemArch, string Exception, string Email, string Comment, string SystemInfo, string IfxContent, string strHistory = null)
        {
            SendCrashReport(crashId, crashType, isAutomaticReport, runningTime, SystemVersion, SystemArch, Exception, Email, Comment, Version, SystemInfo, IfxContent, strHistory);
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public void SendCrashReport(Guid crashId, IFWCrashType crashType, bool isAutomaticReport, long runningTime, string SystemVersion, string SystemArch, string Exception, string Email, string Comment, string AppVersion, string SystemInfo, string IfxContent, string strHistory = null)
        {
            // The client is created before the try block so the finally can close it on every
            // path. A failure in GetClient itself therefore reaches the caller.
            IFSClient client = GetClient(s_REPORT_SERVICE_END_POINT);

            try
            {
                if (UserId != Guid.Empty)
                {
                    byte[] zippedIfxContent = null;
                    if (IfxContent != null)
                    {
                        zippedIfxContent = Zip(IfxContent);
                    }

                    client.ApplicationReportCrashV6(Key,
                        DeviceId,
                        UserId,
                        LicenseId,
                        ApplicationName,
                        AppVersion,
                        SystemVersion,
                        SystemArch,
                        Exception,
                        Email,
                        Comment,
                        crashId.ToString(),
                        crashType.ToString(),
                        isAutomaticReport,
                        runningTime,
                        SystemInfo,
                        zippedIfxContent,
                        strHistory,
                        OS,
                        m_refSessionId);
                }
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, String.Format("Error calling URL {0}", s_REPORT_SERVICE_END_POINT), ex, IFWLogPriority.Medium);
            }
            finally
            {
                // Closes the client whether the report was sent, skipped for lack of a user id, or
                // failed.
                client.Close();
            }
        }

        /// <summary>
        /// Unlike most report calls, this one does not require a user id. A failed notification is
        /// logged and does not interrupt dataset loading.
        /// </summary>
        public void NotifyDataSetLoad(string refDataSetVersionId)
        {
            IFSClient client = GetClient(s_REPORT_SERVICE_END_POINT);
            try
            {
                client.DataSetLoaded(Key, DeviceId, refDataSetVersionId);
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to notify that the dataset " + refDataSetVersionId + " has been loaded !", ex, IFWLogPriority.Medium);
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// Sent before loading starts, and paired with NotifyDataSetLoad. As there, failures are
        /// only logged.
        /// </summary>
        public void NotifyStartLoadingDataSet(string refDataSetVersionId)
        {
            IFSClient client = GetClient(s_REPORT_SERVICE_END_POINT);
            try
            {
                client.StartDataSetLoad(Key, DeviceId, refDataSetVersionId);
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to notify that we are loading the dataset " + refDataSetVersionId, ex, IFWLogPriority.Medium);
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// Every path ends with GetUpdateApplicationsCompleted. The event comes from the callback
        /// after a started request, with null updates and null error when UserId is empty, or with
        /// the exception when creating the client or starting the call fails.
        /// </summary>
        public void GetUpdateApplications(bool bIsManualUpdate)
        {
            try
            {
                var client = GetClient(s_UPDATE_SERVICE_END_POINT);
                if (UserId != Guid.Empty)
                {
                    client.BeginGetUpdateApplications(Key, DeviceId, UserId, LicenseId, ApplicationName, Version, bIsManualUpdate, GetUpdatesCallBack, client);
                }
                else
                {
                    var refRes = new GetUpdatesCompletedEventArgs(null, null);
                    RaiseGetUpdateApplicationsCompleted(refRes);
                    IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "GetUpdateApplications: No user ID", IFWLogPriority.Medium);
                }
            }
            catch (Exception ex)
            {
                var refRes = new GetUpdatesCompletedEventArgs(null, ex);
                RaiseGetUpdateApplicationsCompleted(refRes);
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, String.Format("GetUpdateApplications: The endpoint wasn't found (no internet connection ? dns outdated ? ), Exception={0}", ex.StackTrace), IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// Ends the update request and always raises the completion event. A failure in
        /// EndGetUpdateApplications becomes the event's error, and the client is closed either way.
        /// </summary>
        private void GetUpdatesCallBack(IAsyncResult result)
        {
            var client = result.AsyncState as IFSClient;
            NetUpdateApplications updates = null;
            GetUpdatesCompletedEventArgs e = null;
            if (client != null)
            {
                try
                {
                    updates = client.EndGetUpdateApplications(result);
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteDebugEntry(ServicesLocator, String.Format("GetUpdatesCallBack : The endpoint wasn't found (no internet connection ? dns outdated ? ), Exception={0}", ex.StackTrace), IFWLogPriority.Medium);
                    e = new GetUpdatesCompletedEventArgs(null, ex);
                }
                client.Close();
            }
            else
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Client is not defined in GetUpdatesCallBack. Thus, EndGetUpdates can not be called", IFWLogPriority.Medium);
            }
            // Built from the updates only when no error was recorded. If the async state held no
            // client, this gives null updates with a null error.
            if (e == null)
            {
                e = new GetUpdatesCompletedEventArgs(updates, null);
            }
            RaiseGetUpdateApplicationsCompleted(e);
        }

        /// <summary>
        /// Starts the dataset query without a user id check. A failure to start is reported through
        /// GetDataSetsCompleted with the exception instead of being thrown.
        /// </summary>
        public void GetDataSets()
        {
            try
            {
                var client = GetClient(s_DATASET_SERVICE_END_POINT);
                client.BeginGetDataSets(Key, DeviceId, GetDataSetsCallBack, client);
            }
            catch (Exception ex)
            {
                var refRes = new GetDataSetsCompletedEventArgs(null, ex);
                RaiseGetDataSetsCompleted(refRes);
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, String.Format("The endpoint wasn't found (no internet connection ? dns outdated ? ), Exception={0}", ex.Message), IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// Always raises GetDataSetsCompleted. It carries the datasets on success, the exception
        /// when EndGetDataSets fails, and null for both when the async state held no client.
        /// </summary>
        private void GetDataSetsCallBack(IAsyncResult result)
        {
            var client = result.AsyncState as IFSClient;
            GetDataSetsCompletedEventArgs refRes;
            if (client != null)
            {
                try
                {
                    var netDataSets = client.EndGetDataSets(result);
                    refRes = new GetDataSetsCompletedEventArgs(netDataSets, null);
                }
                catch (Exception ex)
                {
                    refRes = new GetDataSetsCompletedEventArgs(null, ex);
                }
                client.Close();
            }
            else
            {
                refRes = new GetDataSetsCompletedEventArgs(null, null);  
            }
            RaiseGetDataSetsCompleted(refRes);
        }

        /// <summary>
        /// Calls the floating or the standard activation operation with the same arguments,
        /// including the machine name. There is no try block, so server errors reach the caller.
        /// </summary>
        public NetLicense ActivateLicense(bool floatingLicense)
        {
            var client = GetClient(s_LICENSE_SERVICE_END_POINT);
            NetLicense result = null;

            if (floatingLicense)
            {
                result = client.LicenseActivationFloatingV4(Key, DeviceId, Environment.MachineName, UserId, LicenseId, ApplicationName, Version, OS, m_refSessionId);
            }
            else
            {

                result = client.LicenseActivationV4(Key, DeviceId, Environment.MachineName, UserId, LicenseId, ApplicationName, Version, OS, m_refSessionId);
            }
            client.Close();

            return result;
        }

        /// <summary>
        /// Checks the license with the current device id. If the server answers with status 1117,
        /// returns license bytes and OldDeviceIds is set, the check is repeated with a former
        /// device id that matches the license's computer id.
        /// </summary>
        public NetLicense CheckLicense()
        {
            var client = GetClient(s_LICENSE_SERVICE_END_POINT);
            NetLicense result = null;
            result = client.LicenseCheckV4(Key, DeviceId, Environment.MachineName, UserId, LicenseId, ApplicationName, Version, OS, m_refSessionId);

            if (result.Status == 1117 && result.License != null && OldDeviceIds != null)
            {
                // The license helper reads from a path, so the returned bytes go to a temporary
                // file first. GetTempFileName creates an empty file, and FileMode.Create
                // overwrites it.
                var refTempFileName = Path.GetTempFileName();

                using (var fileStream = new FileStream(refTempFileName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    fileStream.Write(result.License, 0, result.License.Length);
                    fileStream.Flush(true);
                    fileStream.Close();
                }

                LicenseFile licFile = LicenceHelper.ReadLicenseFile(refTempFileName);
                License license = LicenceHelper.GetLicense<License>(licFile);

                // The temporary file is removed once the license has been parsed.
                File.Delete(refTempFileName);

                // Each old id equal to the license's ComputerId triggers another server check that
                // replaces the result. If several entries match, for example the same id listed
                // twice, the last response wins.
                foreach (string deviceId in OldDeviceIds)
                {
                    if (license.ComputerId == deviceId)
                    {
                        result = client.LicenseCheckV4(Key, deviceId, Environment.MachineName, UserId, LicenseId, ApplicationName, Version, OS, m_refSessionId);
                    }
                }
            }


            client.Close();

            return result;
        }

        /// <summary>
        /// Returns null without calling the server when UserId is Guid.Empty. The client is still
        /// created and closed.
        /// </summary>
        public NetMessagingWindow CheckMessages(bool skipMessage)
        {
            var client = GetClient(s_LICENSE_SERVICE_END_POINT);
            NetMessagingWindow result = null;
            if (UserId != Guid.Empty)
            {
                result = client.GetMessageWindow(Key, DeviceId, UserId, LicenseId, ApplicationName, Version, skipMessage);
            }
            client.Close();
            return result;
        }

        /// <summary>
        /// Same pattern as CheckMessages: null unless a user id is set.
        /// </summary>
        public NetPain GetPainInfo()
        {
            var client = GetClient(s_LICENSE_SERVICE_END_POINT);
            NetPain result = null;
            if (UserId != Guid.Empty)
            {
                result = client.GetPainInfo(Key, DeviceId, UserId, LicenseId, ApplicationName, Version);
            }
            client.Close();
            return result;
        }

        /// <summary>
        /// Requests a free license with the given username and password. It does not depend on
        /// UserId or LicenseId being set.
        /// </summary>
        public NetLicense GetNewFreeLicense(string username, string password)
        {
            var client = GetClient(s_LICENSE_SERVICE_END_POINT);
            NetLicense result = null;
            result = client.GetNewFreeLicense(Key, DeviceId, Environment.MachineName, username, password);
            client.Close();
            return result;
        }

        /// <summary>
        /// Logs in with username and password. The returned license carries the server's answer,
        /// and callers are expected to store its ids.
        /// </summary>
        public NetLicense Login(string username, string password)
        {
            var client = GetClient(s_LICENSE_SERVICE_END_POINT);
            NetLicense result = null;
            result = client.LogInV2(Key, DeviceId, Environment.MachineName, ApplicationName, Version, username, password, OS, m_refSessionId);
            client.Close();
            return result;
        }

        /// <summary>
        /// Logs in with a credential string passed to the server as an API key.
        /// </summary>
        public NetLicense LoginWithCredential(string credential)
        {
            var client = GetClient(s_LICENSE_SERVICE_END_POINT);
            NetLicense result = null;
            result = client.LogInWithAPIKey(Key, DeviceId, Environment.MachineName, ApplicationName, Version, OS, m_refSessionId, credential);
            client.Close();
            return result;
        }

        /// <summary>
        /// Logs in with both an API key and a share id.
        /// </summary>
        public NetLicense LoginFromShare(string shareId, string apiKey)
        {
            var client = GetClient(s_LICENSE_SERVICE_END_POINT);
            NetLicense result = null;
            result = client.LogInWithAPIKeyAndShareId(Key, DeviceId, Environment.MachineName, ApplicationName, Version, OS, m_refSessionId, apiKey, shareId);
            client.Close();
            return result;
        }

        /// <summary>
        /// Sends the license and user ids as strings. Guid.Empty values are sent as the all-zero
        /// Guid text instead of being skipped.
        /// </summary>
        public void Logout()
        {
            var client = GetClient(s_LICENSE_SERVICE_END_POINT);
            client.LogOutV2(Key, DeviceId, Environment.MachineName, ApplicationName, Version, LicenseId.ToString(), UserId.ToString(), OS, m_refSessionId);
            client.Close();
        }

        /// <summary>
        /// Sends the new status value to the server synchronously and returns the updated license.
        /// </summary>
        public NetLicense ChangeLicenseStatus(short newStatus)
        {
            var client = GetClient(s_LICENSE_SERVICE_END_POINT);
            NetLicense result = null;
            result = client.LicenseChangeStatus(Key, DeviceId, Environment.MachineName, UserId, LicenseId, ApplicationName, Version, newStatus);
            client.Close();
            return result;
        }

        /// <summary>
        /// Reads the whole file into memory before pushing it. A missing or unreadable file throws
        /// to the caller.
        /// </summary>
        public bool PushLicenseFile(string strPath)
        {
            var client = GetClient(s_LICENSE_SERVICE_END_POINT);
            var lic = File.ReadAllBytes(strPath);
            var result = client.LicensePush(Key, lic);
            client.Close();
            return result;
        }

        /// <summary>
        /// Same push as PushLicenseFile, using bytes the caller already holds.
        /// </summary>
        public bool PushLicenseBytes(byte[] data)
        {
            var client = GetClient(s_LICENSE_SERVICE_END_POINT);
            var result = client.LicensePush(Key, data);
            client.Close();
            return result;
        }

        /// <summary>
        /// Returns true at once and sends the change on a background task. The flag is set before
        /// the request, so a failed request still blocks later attempts until LicenseId changes.
        /// The server's answer is only logged.
        /// </summary>
        public bool ChangeDeviceId(string refOldDeviceId, string refNewDeviceId)
        {
            if (m_bAlreadyNotifyChangeDeviceId)
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Already call ChangeDeviceId for the current license.", IFWLogPriority.Medium);
                return true;
            }

            m_bAlreadyNotifyChangeDeviceId = true;

            // Keep values in the current thread context
            string key = Key;
            Guid userId = UserId;
            Guid licenseId = LicenseId;
            string appName = ApplicationName;
            string version = Version;

            // Start the request in a parallel task
            IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, String.Format("Change DeviceID\n\tfrom '{0}'\n\tto '{1}'.", refOldDeviceId, refNewDeviceId), IFWLogPriority.Medium);
            // The task reads the captured locals, not the properties, so later property changes
            // cannot alter this request. Its log calls pass null instead of ServicesLocator.
            Task.Factory.StartNew(() =>
            {

                var client = GetClient(s_LICENSE_SERVICE_END_POINT);

                try
                {
                    bool res = client.ChangeDevice(key, userId, licenseId, appName, version, refOldDeviceId, refNewDeviceId, Environment.MachineName);
                    if (res)
                    {
                        IFWLoggerHelper.WriteGeneralEntry(null, "DeviceId has been changed.", IFWLogPriority.Medium);
                    }
                    else
                    {
                        IFWLoggerHelper.WriteWarningEntry(null, "Server failed to changed DeviceId.", IFWLogPriority.Medium);
                    }
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Error calling server to change device ID", ex, IFWLogPriority.Medium);
                }
                finally
                {
                    client.Close();
                }
            });

            return true;
        }

        /// <summary>
        /// Returns an empty list, not null, unless both UserId and LicenseId are set. The kinds
        /// filter is passed through as given, including null.
        /// </summary>
        public List<NetExperienceV4> GetSharedExperiences(string kinds = null)
        {
            var client = GetClient(s_LICENSE_SERVICE_END_POINT);
            List<NetExperienceV4> result = new List<NetExperienceV4>();

            if (UserId != Guid.Empty && LicenseId != Guid.Empty)
            {
                result = client.GetExperiencesV4(Key, DeviceId, Environment.MachineName, ApplicationName, Version, LicenseId.ToString(), UserId.ToString(), kinds);
            }

            client.Close();

            return result;
        }

        /// <summary>
        /// Same rules as GetSharedExperiences, filtered by the sender's email address.
        /// </summary>
        public List<NetExperienceV2> GetSharedExperiencesFrom(string email)
        {
            var client = GetClient(s_LICENSE_SERVICE_END_POINT);
            List<NetExperienceV2> result = new List<NetExperienceV2>();

            if (UserId != Guid.Empty && LicenseId != Guid.Empty)
            {
                result = client.GetExperiencesFromV2(Key, DeviceId, Environment.MachineName, ApplicationName, Version, LicenseId.ToString(), UserId.ToString(), email);
            }

            client.Close();

            return result;
        }

        /// <summary>
        /// Fetches a share by id. It does not depend on UserId or LicenseId.
        /// </summary>
        public NetShare GetShare(string shareId)
        {
            var client = GetClient(s_LICENSE_SERVICE_END_POINT);
            NetShare result = null;
            result = client.GetShare(Key, DeviceId, Environment.MachineName, ApplicationName, Version, OS, m_refSessionId, shareId);
            client.Close();
            return result;
        }

        /// <summary>
        /// Sends an email through the report endpoint with a three-minute send timeout set on the
        /// binding before the call. Each attachment path becomes a tuple of file bytes, file name
        /// and MIME type. A null list sends no attachments, and an unreadable file aborts the send.
        /// </summary>
        public void SendEmail(string to, string subject, string body, List<string> attachments)
        {
            var client = GetClient(s_REPORT_SERVICE_END_POINT);
            client.Endpoint.Binding.SendTimeout = TimeSpan.FromMinutes(3);

            try
            {
                List<Tuple<byte[], string, string>> mapi_files = null;
                if (attachments != null)
                {
                    mapi_files = new List<Tuple<byte[], string, string>>();
                    foreach (string file in attachments)
                    {
                        mapi_files.Add(new Tuple<byte[], string, string>(File.ReadAllBytes(file), Path.GetFileName(file), MimeMappingWrapper.GetMimeMapping(file)));
                    }
                }
                // The customer email from the license service is used as both sender arguments. It
                // is empty when no license service instance exists.
                string strEmail = IFWLicenseService.Instance != null ? IFWLicenseService.Instance.CustomerEmail : String.Empty;
                NetResult result = client.SendEmailWithErrorsV2(Key, DeviceId, Environment.MachineName, ApplicationName, Version, LicenseId.ToString(), UserId.ToString(), IFWLicenseService.Instance.GetCurrentExperienceApiKey(), strEmail, strEmail, to, null, null, subject, body, true, mapi_files);
                // A false result is turned into an exception. Code "8004" raises
                // MailQuotaExceeded, and any other code raises Exception with the server's
                // message.
                if (!result.Result)
                {
                    if (result.Code == "8004")
                    {
                        throw new MailQuotaExceeded(result.Message);
                    }
                    throw new Exception(result.Message);
                }
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, String.Format("Error send ing email with URL {0}", s_REPORT_SERVICE_END_POINT), ex, IFWLogPriority.Medium);
                // Every failure, including the two exceptions thrown above, is logged and then
                // rethrown to the caller. The finally block still closes the client.
                throw;
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// Fetches details synchronously using the key, user id, license id and session; errors
        /// reach the caller.
        /// </summary>
        public NetDetails GetDetails()
        {
            var client = GetClient(s_LICENSE_SERVICE_END_POINT);
            NetDetails result = client.GetDetails(Key, UserId, LicenseId, m_refSessionId);
            client.Close();
            return result;
        }

        /// <summary>
        /// Fetches startup information without using the user or license ids.
        /// </summary>
        public NetStartUp GetStartInfo()
        {
            var client = GetClient(s_LICENSE_SERVICE_END_POINT);
            NetStartUp result = client.GetStartUp(Key, DeviceId, Environment.MachineName, ApplicationName, Version);
            client.Close();
            return result;
        }
        #endregion

        /// <summary>
        /// Builds the sign-in URL locally from Key and UserId without creating a service client.
        /// </summary>
        public string GetMCAutoLoginUrl(string strBasicMCUrl)
        {
            return SignIn.GetSignInUrl(Key, strBasicMCUrl, UserId);
        }
    }
}

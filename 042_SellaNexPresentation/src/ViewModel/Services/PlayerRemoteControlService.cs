/*
 * Sends remote-control commands from this player to other discovered players, and decides when the
 * local remote-control web service hosts run. Each public command builds a relative action query
 * with URL-encoded values. SendRemoteAction then finds the targets through the discovery service
 * in GetMatchingRemoteServices, prefixes each match's base URL and fires an asynchronous GET
 * through a shared REST client. The local side holds three web service managers on one configured
 * port. They start only after Start has been called and while both the player and presentation
 * permission flags are true, and they stop when either condition ends. The services locator must
 * be assigned before any command can find targets.
 */
using SellaNex.Network;
using SellaNex.Network.RemoteServiceDiscovery;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Presentation.ViewModel.Services.RemoteControl;
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using SellaNex.Helpers;
using System.Web;

namespace SellaNex.Presentation.ViewModel.Services
{
    /// <summary>
    /// WCF creates one instance per session, lets calls into it run concurrently, and does not
    /// marshal them onto a synchronization context.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession,
    ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class PlayerRemoteControlService : IIFWServicesClient, IPlayerRemoteControlService
    {
        private readonly object m_refRemoteControlLock = new object();

        /// <summary>
        /// True between Start and Stop; the permission setters only start or stop the hosts while
        /// this is set.
        /// </summary>
        private bool m_bIsRunning = false;
        /// <summary>
        /// Both permission flags start out true, and the hosts run only while both are true; their
        /// property setters re-evaluate the hosts whenever a value actually changes.
        /// </summary>
        private bool m_bPlayerAllowsRemoteActions = true;
        private bool m_bPresentationAllowsRemoteActions = true;
        private IIFWServicesLocator m_refServiceLocator = null;
        /// <summary>
        /// Created on the first outgoing call in CallUrl and reused for every later call.
        /// </summary>
        private IFWRestClient m_refRESTClient = null;
        /// <summary>
        /// Manager for the current endpoint root; the two legacy managers below serve the older
        /// path layout on the same port.
        /// </summary>
        private PlayerRemoteControlWebservicesManager m_refWebservicesManager = null;        
        private LegacyPlayerRemoteControlNonUIWebservicesManager m_refLegacyNonUIWebservicesManager = null;
        private LegacyPlayerRemoteControlUiWebservicesManager m_refLegacyUIWebservicesManager = null;
        /// <summary>
        /// Records whether the three managers were started, so that starting or stopping them
        /// happens once. It is kept apart from m_bIsRunning because a permission change can stop
        /// the hosts while the service itself stays running.
        /// </summary>
        private bool m_bRemoteControlWebServicesAreRunning = false;

        /// <summary>
        /// All three managers share the port from RemoteControlHelper; they are only built here and
        /// are not started until Start runs with both permissions granted.
        /// </summary>
        public PlayerRemoteControlService() : base()
        {
            int nPort = RemoteControlHelper.GetWebservicesPort();

            // The current endpoint root is "/telvefen". GetBaseUrl's non-legacy branch targets
            // the same path on remote players.
            m_refWebservicesManager = new PlayerRemoteControlWebservicesManager("http://localhost:" + nPort + "/telvefen");

            //LEGACY
            m_refLegacyUIWebservicesManager = new LegacyPlayerRemoteControlUiWebservicesManager("http://localhost:" + nPort + "/telvefenpresentationplayer", "http://localhost:" + nPort + "/telvefenpresentationplayer/hidden");
            // The legacy non-UI manager listens under the inner sub-path of the legacy root,
            // beside the UI manager's root and hidden addresses.
            m_refLegacyNonUIWebservicesManager = new LegacyPlayerRemoteControlNonUIWebservicesManager("http://localhost:" + nPort + "/telvefenpresentationplayer/inner");   
        }

        /// <summary>
        /// Stops the hosts first, so each manager is already stopped when it is disposed; each
        /// manager is then released and its reference cleared.
        /// </summary>
        ~PlayerRemoteControlService()
        {
            // Stop correctly:
            Stop();

            if (m_refWebservicesManager != null)
            {
                m_refWebservicesManager.Dispose();
                m_refWebservicesManager = null;
            }

            if (m_refLegacyNonUIWebservicesManager != null)
            {
                m_refLegacyNonUIWebservicesManager.Dispose();
                m_refLegacyNonUIWebservicesManager = null;
            }

            if (m_refLegacyUIWebservicesManager != null)
            {
                m_refLegacyUIWebservicesManager.Dispose();
                m_refLegacyUIWebservicesManager = null;
            }
        }

        #region IIFWServicesClient
        /// <summary>
        /// The setter forwards the locator to each existing manager. Without a locator,
        /// GetMatchingRemoteServices returns null and no command is sent.
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get { return m_refServiceLocator; }
            set 
            {
                m_refServiceLocator = value;

                if (m_refWebservicesManager != null)
                {
                    m_refWebservicesManager.ServicesLocator = m_refServiceLocator;
                }

                if (m_refLegacyNonUIWebservicesManager != null)
                {
                    m_refLegacyNonUIWebservicesManager.ServicesLocator = m_refServiceLocator;
                }

                if (m_refLegacyUIWebservicesManager != null)
                {
                    m_refLegacyUIWebservicesManager.ServicesLocator = m_refServiceLocator;
                }
            }
        }
#endregion

        #region IPlayerRemoteControlService
        /// <summary>
        /// A change while running starts or stops the hosts immediately, and setting the same value
        /// does nothing. A change made before Start is only applied when Start runs.
        /// </summary>
        public bool PlayerAllowsRemoteControl
        {
            get { return m_bPlayerAllowsRemoteActions; }
            set 
            {
                if (value != m_bPlayerAllowsRemoteActions)
                {
                    m_bPlayerAllowsRemoteActions = value;
                    StartOrStopRemoteControlWebservicesIfNeeded();
                }
            }
        }

        /// <summary>
        /// Same rules as PlayerAllowsRemoteControl; both flags must be true for the hosts to run.
        /// </summary>
        public bool PresentationAllowsRemoteControl
        {
            get { return m_bPresentationAllowsRemoteActions; }
            set 
            {
                if (m_bPresentationAllowsRemoteActions != value)
                {
                    m_bPresentationAllowsRemoteActions = value;
                    StartOrStopRemoteControlWebservicesIfNeeded();
                }
            }
        }

        /// <summary>
        /// A second call does nothing. The hosts start only if both permissions are true now;
        /// otherwise they start later, when the setters make both true.
        /// </summary>
        public void Start()
        {
            if (!m_bIsRunning)
            {
                m_bIsRunning = true;

                StartRemoteControlWebservicesIfNeeded();
            }
        }

        /// <summary>
        /// Marks the service stopped and stops the hosts if they were running; after this,
        /// permission changes no longer start them.
        /// </summary>
        public void Stop()
        {
            if (m_bIsRunning)
            {
                m_bIsRunning = false;

                StopRemoteControlWebServices();
            }
        }

        /// <summary>
        /// Each command method follows the same pattern: null names become empty, names are
        /// URL-encoded, the query goes to SendRemoteAction, and any exception is logged as a
        /// warning instead of thrown. Example: space "Main Hall", transition null, duration "500"
        /// and no extras give
        /// presentation/gotospace?target=Main+Hall&amp;transition=&amp;duration=500&amp;extraParams=.
        /// </summary>
        public void GotoSpace(string strHostNameAndOrPresentationName, string strSpaceName, string strScreenTransitionName, string strDuration, Dictionary<string, string> dicExtraParams = null)
        {
            try
            {
                string strEncodedSpaceName = strSpaceName != null ? HttpUtility.UrlEncode(strSpaceName) : "";
                string strEncodedTransitionName = strScreenTransitionName != null ? HttpUtility.UrlEncode(strScreenTransitionName) : "";
                // The extras value comes from BuildExtraParams; for example, entries a=1 and b=2
                // give extraParams=a,1,b,2, and a null dictionary gives an empty value.
                string strActionQuery = string.Format("presentation/gotospace?target={0}&transition={1}&duration={2}&extraParams={3}", strEncodedSpaceName, strEncodedTransitionName, strDuration, BuildExtraParams(dicExtraParams));
                SendRemoteAction(strHostNameAndOrPresentationName, strActionQuery);
            }
            catch (System.Exception e)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "RemoteControl: can not call 'gotospace': " + e, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Backward, forward, previous and next differ only in the action path. The target string
        /// is a presentation name or host/presentation, as split by GetMatchingRemoteServices.
        /// </summary>
        public void GoBackward(string strHostNameAndOrPresentationName, string strTransitionName, string strDuration, Dictionary<string, string> dicExtraParams = null)
        {
            try
            {
                string strEncodedTransitionName = strTransitionName != null ? HttpUtility.UrlEncode(strTransitionName) : "";
                string strActionQuery = string.Format("presentation/backward?transition={0}&duration={1}&extraParams={2}", strEncodedTransitionName, strDuration, BuildExtraParams(dicExtraParams));
                SendRemoteAction(strHostNameAndOrPresentationName, strActionQuery);
            }
            catch (System.Exception e)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "RemoteControl: can not call 'backward': " + e, IFWLogPriority.High);
            }
        }

        public void GoForward(string strHostNameAndOrPresentationName, string strTransitionName, string strDuration, Dictionary<string, string> dicExtraParams = null)
        {
            try
            {
                string strEncodedTransitionName = strTransitionName != null ? HttpUtility.UrlEncode(strTransitionName) : "";
                string strActionQuery = string.Format("presentation/forward?transition={0}&duration={1}&extraParams={2}", strEncodedTransitionName, strDuration, BuildExtraParams(dicExtraParams));
                SendRemoteAction(strHostNameAndOrPresentationName, strActionQuery);
            }
            catch (System.Exception e)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "RemoteControl: can not call 'forward': " + e, IFWLogPriority.High);
            }
        }

        public void GoToPrevious(string strHostNameAndOrPresentationName, string strTransitionName, string strDuration, Dictionary<string, string> dicExtraParams = null)
        {
            try
            {
                string strEncodedTransitionName = strTransitionName != null ? HttpUtility.UrlEncode(strTransitionName) : "";
                string strActionQuery = string.Format("presentation/previous?transition={0}&duration={1}&extraParams={2}", strEncodedTransitionName, strDuration, BuildExtraParams(dicExtraParams));
                SendRemoteAction(strHostNameAndOrPresentationName, strActionQuery);
            }
            catch (System.Exception e)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "RemoteControl: can not call 'previous': " + e, IFWLogPriority.High);
            }
        }

        public void GoToNext(string strHostNameAndOrPresentationName, string strTransitionName, string strDuration, Dictionary<string, string> dicExtraParams = null)
        {
            try
            {
                string strEncodedTransitionName = strTransitionName != null ? HttpUtility.UrlEncode(strTransitionName) : "";
                string strActionQuery = string.Format("presentation/next?transition={0}&duration={1}&extraParams={2}", strEncodedTransitionName, strDuration, BuildExtraParams(dicExtraParams));
                SendRemoteAction(strHostNameAndOrPresentationName, strActionQuery);
            }
            catch (System.Exception e)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "RemoteControl: can not call 'next': " + e, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Exit sends a bare action path with no query string.
        /// </summary>
        public void Exit(string strHostNameAndOrPresentationName)
        {
            try
            {
                string strActionQuery = "presentation/exit";
                SendRemoteAction(strHostNameAndOrPresentationName, strActionQuery);
            }
            catch (System.Exception e)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "RemoteControl: can not call 'exit': " + e, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Only a duration is sent; a null duration leaves duration= with an empty value.
        /// </summary>
        public void Rotate(string strHostNameAndOrPresentationName, string strDuration)
        {
            try
            {
                string strActionQuery = string.Format("presentation/rotate?duration={0}", strDuration);
                SendRemoteAction(strHostNameAndOrPresentationName, strActionQuery);
            }
            catch (System.Exception e)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "RemoteControl: can not call 'rotate': " + e, IFWLogPriority.High);
            }
        }


        /// <summary>
        /// Application and parameters are encoded as separate query values, so spaces or ampersands
        /// in the parameter string stay inside the parameters value.
        /// </summary>
        public void RunApplication(string strHostNameAndOrPresentationName, string strApplication, string strParameters)
        {
            try
            {
                string strEncodedApplication = strApplication != null ? HttpUtility.UrlEncode(strApplication) : "";
                string strEncodedParameters = strParameters != null ? HttpUtility.UrlEncode(strParameters) : "";
                string strActionQuery = string.Format("presentation/runapplication?application={0}&parameters={1}", strEncodedApplication, strEncodedParameters);
                SendRemoteAction(strHostNameAndOrPresentationName, strActionQuery);
            }
            catch (System.Exception e)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "RemoteControl: can not call 'runapplication': " + e, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// The whole parameter string is encoded into a single url value; for example a&amp;b=c
        /// becomes url=a%26b%3dc.
        /// </summary>
        public void RunCallUrl(string strHostNameAndOrPresentationName, string strURLParams)
        {
            try
            {
                string strEncodedParams = strURLParams != null ? HttpUtility.UrlEncode(strURLParams) : "";
                string strActionQuery = string.Format("presentation/callurl?url={0}", strEncodedParams);
                SendRemoteAction(strHostNameAndOrPresentationName, strActionQuery);
            }
            catch (System.Exception e)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "RemoteControl: can not call 'callurl': " + e, IFWLogPriority.High);
            }
        }
       
        /// <summary>
        /// Sends nothing when the action is null or empty. Host and presentation are joined into
        /// the host/presentation form that GetMatchingRemoteServices splits. Host "pc1" with no
        /// presentation gives "pc1/", which matches every presentation on that host. Neither value
        /// gives "", which matches every discovered service that passes the GUID check.
        /// </summary>
        public void CurrentSpaceExecuteAction(string strHostName, string strPresentationName, string strAction, Dictionary<string, string> dictArguments = null)
        {
            try
            {
                if (!String.IsNullOrEmpty(strAction))
                {
                    string strDest;

                    if (!String.IsNullOrEmpty(strHostName))
                    {
                        strDest = strHostName + "/" + (!String.IsNullOrEmpty(strPresentationName) ? strPresentationName : "");
                    }
                    else
                    {
                        strDest = !String.IsNullOrEmpty(strPresentationName) ? strPresentationName : "";
                    }                    

                    // Indicates the current space should execute this action
                    var strEncodedAction = HttpUtility.UrlEncode(strAction);
                    // The action becomes a path segment and the arguments a query string. For
                    // example, action "play" with volume=5 gives
                    // presentation/currentspace/play?volume=5; with no arguments nothing follows
                    // the action.
                    var strActionQuery = String.Format("presentation/currentspace/{0}{1}", strEncodedAction, BuildWebserviceListOfArguments(dictArguments, true));
                    SendRemoteAction(strDest, strActionQuery);
                }
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "RemoteControl: can not call current space action '" + strAction + "': " + e, IFWLogPriority.High);
            }
        }        

        /// <summary>
        /// Requires both an action and an asset or collection name, otherwise nothing is sent; the
        /// destination is built as in CurrentSpaceExecuteAction.
        /// </summary>
        public void CurrentSpaceExecuteAssetOrCollectionAction(string strHostName, string strPresentationName, string strAssetOrCollection, string strAction, Dictionary<string, string> dictArguments = null)
        {
            try
            {
                if (!String.IsNullOrEmpty(strAction) && !String.IsNullOrEmpty(strAssetOrCollection))
                {
                    string strDest;

                    if (!String.IsNullOrEmpty(strHostName))
                    {
                        strDest = strHostName + "/" + (!String.IsNullOrEmpty(strPresentationName) ? strPresentationName : "");
                    }
                    else
                    {
                        strDest = !String.IsNullOrEmpty(strPresentationName) ? strPresentationName : "";
                    }

                    // Indicates the current space should execute this action on the given asset
                    var strEncodedAction = HttpUtility.UrlEncode(strAction);
                    var strEncodedAssetOrCollection = HttpUtility.UrlEncode(strAssetOrCollection);
                    // The asset or collection segment comes before the action segment:
                    // presentation/currentspace/{asset}/{action} followed by any arguments.
                    var strActionQuery = String.Format("presentation/currentspace/{0}/{1}{2}", strEncodedAssetOrCollection, strEncodedAction, BuildWebserviceListOfArguments(dictArguments, true));
                    SendRemoteAction(strDest, strActionQuery);
                }
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "RemoteControl: can not call action '" + strAction + "' of asset or collection '" + strAssetOrCollection + "': " + e, IFWLogPriority.High);
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Called only from the permission setters. While the service is not running it does
        /// nothing and leaves Start to apply the current permissions.
        /// </summary>
        void StartOrStopRemoteControlWebservicesIfNeeded()
        {
            if (m_bIsRunning)
            {
                if (this.PlayerAllowsRemoteControl && this.PresentationAllowsRemoteControl)
                {
                    StartRemoteControlWebservices();
                }
                else
                {
                    StopRemoteControlWebServices();
                }
            }
        }

        /// <summary>
        /// Used by Start and never stops anything, because the hosts are always stopped whenever
        /// m_bIsRunning is false.
        /// </summary>
        void StartRemoteControlWebservicesIfNeeded()
        {
            if (this.PlayerAllowsRemoteControl && this.PresentationAllowsRemoteControl)
            {
                StartRemoteControlWebservices();
            }
        }

        /// <summary>
        /// The flag is set before the managers start, so repeated calls while the hosts run do
        /// nothing.
        /// </summary>
        void StartRemoteControlWebservices()
        {
            if (!m_bRemoteControlWebServicesAreRunning)
            {
                m_bRemoteControlWebServicesAreRunning = true;

                if (m_refWebservicesManager != null)
                {
                    m_refWebservicesManager.Start();
                }

                if (m_refLegacyNonUIWebservicesManager != null)
                {
                    m_refLegacyNonUIWebservicesManager.Start();
                }

                if (m_refLegacyUIWebservicesManager != null)
                {
                    m_refLegacyUIWebservicesManager.Start();
                }
            }
        }

        /// <summary>
        /// Mirrors StartRemoteControlWebservices: it clears the flag and stops the managers in the
        /// same order, and does nothing if they were not started.
        /// </summary>
        void StopRemoteControlWebServices()
        {
            if (m_bRemoteControlWebServicesAreRunning)
            {
                m_bRemoteControlWebServicesAreRunning = false;

                if (m_refWebservicesManager != null)
                {
                    m_refWebservicesManager.Stop();
                }

                if (m_refLegacyNonUIWebservicesManager != null)
                {
                    m_refLegacyNonUIWebservicesManager.Stop();
                }

                if (m_refLegacyUIWebservicesManager != null)
                {
                    m_refLegacyUIWebservicesManager.Stop();
                }
            }
        }
       
        /// <summary>
        /// Returns false without sending when the query is empty. Otherwise each matching service
        /// gets the same query appended to its base URL. A failure for one target is logged and the
        /// loop moves on to the next.
        /// </summary>
        bool SendRemoteAction(string strHostNameAndOrPresentationName, string strActionQuery)
        {            
            if (String.IsNullOrEmpty(strActionQuery))
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "No action defined for remote " + strHostNameAndOrPresentationName, IFWLogPriority.High);
                return false;
            }

            // Reassigned after each CallUrl that returns, so the result reflects the last such
            // target; the public command methods ignore it.
            bool executed = false;

            List<IFWRemoteService> listMatchingRemoteServices = GetMatchingRemoteServices(strHostNameAndOrPresentationName);

            if (listMatchingRemoteServices != null &&
                listMatchingRemoteServices.Count > 0)
            {
                string strBaseUrl;
                string strUrl;
                foreach(IFWRemoteService refIFWRemoteService in listMatchingRemoteServices)
                {
                    try
                    {
                        // GetBaseUrl defaults to the legacy "/telvefenpresentationplayer/" root,
                        // so every outgoing action uses the legacy path layout.
                        strBaseUrl = GetBaseUrl(refIFWRemoteService);
                        strUrl = strBaseUrl + strActionQuery;
                        executed = CallUrl(strUrl);
                    }
                    catch (System.Exception e)
                    {
                        IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "RemoteControl: can not call remote action '" + strActionQuery + "': " + e, IFWLogPriority.High);
                    }
                }
            }
            else
            {                
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "No matching host name of presentation for " + strHostNameAndOrPresentationName, IFWLogPriority.High);
            }

            return executed;
        }

        /// <summary>
        /// Returns null, never an empty list, when the target string or locator is missing, no
        /// discovery service is registered, or nothing matches. A service is kept when both host
        /// and presentation match and its GUID does not equal this player's.
        /// </summary>
        List<IFWRemoteService> GetMatchingRemoteServices(string strHostNameAndOrPresentationName)
        {
            List<IFWRemoteService> listMatchingRemoteServices = null;

            if (strHostNameAndOrPresentationName != null && ServicesLocator != null)
            {                
                IIFWRemoteServicesDiscoveryService refIIFWRemoteServicesDiscoveryService = null;

                if (ServicesLocator.HasService<IIFWRemoteServicesDiscoveryService>())
                {
                    refIIFWRemoteServicesDiscoveryService = ServicesLocator.Resolve<IIFWRemoteServicesDiscoveryService>();
                }
                else
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "No Remote Services Discovery Service found !", IFWLogPriority.High);
                    return null;
                }

                // Split always yields at least one element, so the branch below handles two or
                // more parts and ignores anything after the second. For example, "pc1/Lobby/x"
                // gives host pc1 and presentation Lobby, while "Lobby" gives presentation Lobby on
                // any host.
                string[] strSplit = strHostNameAndOrPresentationName.Split(new char[]{'/'});
                string strHost = null;
                string strPresentationName = null;

                if (strSplit.Length == 1)
                {
                    // Presentation Name only:
                    strPresentationName = strSplit[0];
                }
                else if (strSplit.Length >= 1)
                {
                    // Host + Presentation Name
                    strHost = strSplit[0];
                    strPresentationName = strSplit[1];
                }

                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Looking for presentation " + strPresentationName + " on host " + strHost, IFWLogPriority.High);

                List<IFWRemoteService> listRemoteServices = refIIFWRemoteServicesDiscoveryService.GetAvailableRemoteServices();

                if (listRemoteServices != null)
                {
                    bool bHostOk, bPresentationOk;
                    foreach(IFWRemoteService refIFWRemoteService in listRemoteServices)
                    {
                        bHostOk = false;
                        bPresentationOk = false;

                        // An empty or missing host accepts every service. Otherwise the host is
                        // compared case-insensitively with the IP address, then the host name,
                        // then the HostName entry in the service's additional data, stopping at
                        // the first match.
                        if (String.IsNullOrEmpty(strHost))
                        {
                            bHostOk = true;
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(refIFWRemoteService.IPAddress))
                            {
                                bHostOk = String.Equals(strHost, refIFWRemoteService.IPAddress, StringComparison.OrdinalIgnoreCase);
                            }

                            if (!bHostOk)
                            {
                                if (!String.IsNullOrEmpty(refIFWRemoteService.HostName))
                                {
                                    bHostOk = String.Equals(strHost, refIFWRemoteService.HostName, StringComparison.OrdinalIgnoreCase);
                                }
                            }

                            if (!bHostOk)
                            {
                                // Take into account the source host name, that is specific :
                                string strRemoteServiceHostName = refIFWRemoteService.GetAdditionalDataByKey("HostName");

                                if (!String.IsNullOrEmpty(strRemoteServiceHostName))
                                {
                                    bHostOk = strHost.Equals(strRemoteServiceHostName, StringComparison.OrdinalIgnoreCase);
                                }
                            }
                        }

                        // An empty presentation accepts every service. A named one requires the
                        // service's PresentationName entry to match case-insensitively, so
                        // services without that entry never match a named presentation.
                        if (String.IsNullOrEmpty(strPresentationName))
                        {
                            bPresentationOk = true;
                        }
                        else
                        {
                            string strRemoteServicePresentationName = refIFWRemoteService.GetAdditionalDataByKey("PresentationName");

                            if (!String.IsNullOrEmpty(strRemoteServicePresentationName))
                            {
                                bPresentationOk = strPresentationName.Equals(strRemoteServicePresentationName, StringComparison.OrdinalIgnoreCase);
                            }
                        }

                        // The flag is true when the service should be kept. It becomes false only
                        // when both GUIDs are present and equal. If either GUID is missing, the
                        // service is kept.
                        bool bKeepService = false; // we do not allow a player to send to itself...
                        if (bHostOk)
                        {
                            if (bPresentationOk)
                            {
                                bKeepService = true;

                                string strRemoteServiceGUID = refIFWRemoteService.GetAdditionalDataByKey("GUID");

                                if (!String.IsNullOrEmpty(strRemoteServiceGUID) && !String.IsNullOrEmpty(refIIFWRemoteServicesDiscoveryService.InternalGUID))
                                {
                                    // Important: we discard the Remote ID found by the RemoteServices part... to handle the case where we discovered ourself:
                                    bKeepService = strRemoteServiceGUID != refIIFWRemoteServicesDiscoveryService.InternalGUID;
                                }

                                if (bKeepService)
                                {
                                    // Perfect, this one matches
                                    if (listMatchingRemoteServices == null)
                                    {
                                        // The list is created only on the first match, which is
                                        // why the method returns null when nothing matches.
                                        listMatchingRemoteServices = new List<IFWRemoteService>();
                                    }

                                    listMatchingRemoteServices.Add(refIFWRemoteService);
                                }
                            }
                        }
                    }
                }
            }   
         
            return listMatchingRemoteServices;
        }

        Dictionary<string, string> ParseExtraParams(string strExtraParams)
        {
            Dictionary<string, string> dicResult = null;

            if (!String.IsNullOrEmpty(strExtraParams))
            {
                string[] splitParams = strExtraParams.Split(new char[] { ',' });

                if (splitParams.Length%2 == 0)
                {
                    for (int i = 0; i < splitParams.Length; i += 2)
                    {
                        if (dicResult == null)
                        {
                            dicResult = new Dictionary<string, string>();
                        }

                        dicResult.Add(splitParams[i], splitParams[i + 1]);
                    }
                }
            }

            return dicResult;
        }

        /// <summary>
        /// Encodes each name and value and joins them with &amp;, writing null or empty values as
        /// empty. Example: a="x y" and b=null, with the question mark, give ?a=x+y&amp;b=. A null
        /// or empty dictionary returns null, which string.Format renders as nothing.
        /// </summary>
        string BuildWebserviceListOfArguments(Dictionary<string, string> dicArguments, bool bAddQuestionMarkIfNeeded)
        {
            string strResult = null;

            if (dicArguments != null && dicArguments.Count != 0)
            {
                strResult = bAddQuestionMarkIfNeeded ? "?" : "";

                bool bFirst = true;

                string strArgumentValue;
                string strEncodedArgumentName;
                string strEncodedArgumentValue;

				foreach(var key in dicArguments.Keys)
				{
					strArgumentValue = dicArguments[key];
					strEncodedArgumentName = HttpUtility.UrlEncode(key);
					strEncodedArgumentValue = !String.IsNullOrEmpty(strArgumentValue) ? HttpUtility.UrlEncode(strArgumentValue) : "";

                    if (bFirst)
                    {
                        bFirst = false;
                    }
                    else
                    {
                        strResult += "&";
                    }

                    strResult += strEncodedArgumentName + "=" + strEncodedArgumentValue;					
                }
            }

            return strResult;
        }

        /// <summary>
        /// Joins the entries into one flat comma list, key,value,key,value, writing null values as
        /// empty; a=1 and b=null give a,1,b,. A null or empty dictionary returns null.
        /// </summary>
        string BuildExtraParams(Dictionary<string, string> dicExtraParams)
        {
            string strExtraParams = null;

            if (dicExtraParams != null)
            {
                foreach(var key in dicExtraParams.Keys)
                {
                    string strValue = dicExtraParams[key];

                    if (strExtraParams == null)
                    {
                        strExtraParams = key + "," + (strValue != null ? strValue : "");
                    }
                    else
                    {
                        strExtraParams += "," + key + "," + (strValue != null ? strValue : "");
                    }
                }
            }

            return strExtraParams;
        }

        string GetBaseUrl(IFWRemoteService refIFWRemoteService, bool legacy = true)
        {
            string strUrl = null;

            if (refIFWRemoteService != null)
            {
                if (legacy)
                {
                    strUrl = "http://" + refIFWRemoteService.IPAddress + ":" + refIFWRemoteService.Port + "/telvefenpresentationplayer/";
                }
                else
                {
                    strUrl = "http://" + refIFWRemoteService.IPAddress + ":" + refIFWRemoteService.Port + "/telvefen/";
                }
            }

            return strUrl;
        }

        /// <summary>
        /// Starts the GET asynchronously with a callback that ignores the response, so true only
        /// means the request was started, not that the remote player accepted it. Returns false for
        /// an empty URL or when starting the request throws.
        /// </summary>
        bool CallUrl(string strUrl)
        {
            bool called = false;

            if (!String.IsNullOrEmpty(strUrl))
            {
                if (m_refRESTClient == null)
                {
                    m_refRESTClient = new IFWRestClient();
                }

                try
                {
                    IFWLoggerHelper.WriteGeneralEntry(this.ServicesLocator, "WebService: calling url " + strUrl, IFWLogPriority.High);
                    m_refRESTClient.GETAsync(strUrl, response =>
                        {                            
                            return;
                        });
                    called  = true;
                }
                catch (System.Exception e)
                {
                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "WebService: can not call URL " + strUrl + ": " + e, IFWLogPriority.High);
                }
            }

            return called;
        }
        #endregion
    }
}

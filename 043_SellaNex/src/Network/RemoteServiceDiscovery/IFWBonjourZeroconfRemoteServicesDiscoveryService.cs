/*
 * Publishes this process as a Bonjour/Zeroconf service and browses for other services of the same
 * type, exposing each resolved one as an IFWRemoteService. StartBrowsing registers the local
 * service and starts a NetServiceBrowser. Each found NetService is resolved, and only once
 * resolution completes is it added to the available list and the mapping dictionary and announced
 * through RemoteServiceFound. TXT updates refresh AdditionalData of services already resolved,
 * while removals drop the service from both collections and raise RemoteServiceLost. StopBrowsing
 * tears everything down and reports every known service as lost. The ISynchronizeInvoke members
 * are handed to the library objects as InvokeableObject and run delegates on a WPF dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using ZeroconfService;
using System.ComponentModel;
using System.Text;
using System.Net;
using System.Collections;

namespace SellaNex.Network.RemoteServiceDiscovery
{
    /// <summary>
    /// A remote services discovery service using Bonjour/Zeroconf
    /// </summary>
    public class IFWBonjourZeroconfRemoteServicesDiscoveryService : IFWViewModel, IIFWRemoteServicesDiscoveryService, IIFWService, ISynchronizeInvoke
    {
        #region IFWBonjourZeroconfRemoteServicesDiscoveryService private members

        /// <summary>
        /// Instance name published by RegisterService and shown in its log messages; the Name
        /// property can replace it before StartBrowsing.
        /// </summary>
        private string m_strName = "telvefen";

        /// <summary>
        /// Service type used both to publish the local service and to search for remote ones, so
        /// only peers of the same type are discovered.
        /// </summary>
        private string m_strProtocol = "_telvefen._tcp";

        /// <summary>
        /// Published port; it stays 0 unless Port is set before StartBrowsing.
        /// </summary>
        private int m_nPort;

        /// <summary>
        /// Key/value pairs published in the TXT record; when null, RegisterService publishes an
        /// empty TXT record instead.
        /// </summary>
        private Dictionary<string, string> m_dictAdditionalData;

        /// <summary>
        /// Set once in the constructor from the machine name plus a fresh GUID, e.g. "PC01-"
        /// followed by the GUID text.
        /// </summary>
        private string m_strInternalGUID;

        /// <summary>
        /// Guards StartBrowsing and StopBrowsing so that repeated calls to either are no-ops until
        /// the other one runs.
        /// </summary>
        private bool m_bIsBrowsingRemoteServices;

        private NetService m_refPublishedService;

        private NetServiceBrowser m_refRemoteServicesBrowser;

        /// <summary>
        /// Resolved services in the order they were resolved; it is kept in step with the mapping
        /// dictionary below.
        /// </summary>
        private List<IFWRemoteService> m_lstAvailableRemoteServices;

        /// <summary>
        /// Maps each resolved NetService to the IFWRemoteService built for it, so removal and
        /// TXT-update callbacks can find the matching entry.
        /// </summary>
        private Dictionary<NetService, IFWRemoteService> m_dictBonjourServiceToIFWRemoteService;

        #endregion IFWBonjourZeroconfRemoteServicesDiscoveryService private members

        #region IFWBonjourZeroconfRemoteServicesDiscoveryService CTOR

        /// <summary>
        /// Initializes a new instance of the <see cref="IFWBonjourZeroconfRemoteServicesDiscoveryService"/> class.
        /// </summary>
        public IFWBonjourZeroconfRemoteServicesDiscoveryService()
        {
            m_lstAvailableRemoteServices = new List<IFWRemoteService>();

            m_dictBonjourServiceToIFWRemoteService = new Dictionary<NetService, IFWRemoteService>();

            try
            {
                // Adding the machine name lets the identifier show where it was created while the
                // GUID keeps it unique per instance.
                m_strInternalGUID = Environment.MachineName + "-" + Guid.NewGuid();
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(null, this.GetType() + " could not get machine name", ex, IFWLogPriority.High);
                // Falls back to a GUID alone, so InternalGUID is never left null.
                m_strInternalGUID = Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="IFWBonjourZeroconfRemoteServicesDiscoveryService"/> class.
        /// </summary>
        ~IFWBonjourZeroconfRemoteServicesDiscoveryService()
        {
            // If browsing is still active at collection time, this stops publishing and browsing
            // and raises RemoteServiceLost for each known service on the finalizer thread.
            StopBrowsing();
        }

        #endregion IFWBonjourZeroconfRemoteServicesDiscoveryService CTOR
        #region IFWBonjourZeroconfRemoteServicesDiscoveryService public properties

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return m_strName; }
            // The value is only read when StartBrowsing registers the service, so changing it
            // while browsing has no effect until StopBrowsing and StartBrowsing run again.
            set { m_strName = value; }
        }

        /// <summary>
        /// Gets or sets the protocol.
        /// </summary>
        /// <value>The protocol.</value>
        public string Protocol
        {
            get { return m_strProtocol; }
            // The value is read both for publishing and for searching at StartBrowsing time; a
            // change affects only the next start.
            set { m_strProtocol = value; }
        }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>The port.</value>
        public int Port
        {
            get { return m_nPort; }
            // The value is read only by RegisterService, so it must be set before StartBrowsing.
            set { m_nPort = value; }
        }

        /// <summary>
        /// Gets or sets the additional data.
        /// </summary>
        /// <value>The additional data.</value>
        public Dictionary<string, string> AdditionalData
        {
            get { return m_dictAdditionalData; }
            // The dictionary is serialised into the TXT record at registration time; later edits
            // to it are not republished.
            set { m_dictAdditionalData = value; }
        }

        /// <summary>
        /// Gets the internal GUID.
        /// </summary>
        /// <value>The internal GUID.</value>
        public string InternalGUID { get { return m_strInternalGUID; } }

        #endregion IFWBonjourZeroconfRemoteServicesDiscoveryService public properties
        #region IFWBonjourZeroconfRemoteServicesDiscoveryService public events

        /// <summary>
        /// Occurs when [remote service found].
        /// </summary>
        public event EventHandler<IFWRemoteServiceDiscoveryEventArgs> RemoteServiceFound;

        /// <summary>
        /// Occurs when [remote service lost].
        /// </summary>
        public event EventHandler<IFWRemoteServiceDiscoveryEventArgs> RemoteServiceLost;

        #endregion IFWBonjourZeroconfRemoteServicesDiscoveryService public events
        #region IFWBonjourZeroconfRemoteServicesDiscoveryService public methods

        /// <summary>
        /// Start browsing remote services.
        /// </summary>
        public void StartBrowsing()
        {
            if (!m_bIsBrowsingRemoteServices)
            {
                // The flag is set before the try block, so it stays true even if registration or
                // search throws; a later StartBrowsing then does nothing until StopBrowsing has
                // run.
                m_bIsBrowsingRemoteServices = true;

                try
                {
                    // Publishing comes first, then searching. Both share the same Protocol, so the
                    // browser may also report this process's own published service.
                    RegisterService();
                    SearchRemoteServices();
                }
                catch (Exception ex) // Bonjour is not installed or something else
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "IFWBonjourZeroconfRemoteServicesDiscoveryService can not browse remote services. Maybe Bonjour is not installed.", ex, IFWLogPriority.High);
                }
            }
        }

        /// <summary>
        /// Stop browsing remote services.
        /// </summary>
        public void StopBrowsing()
        {
            if (m_bIsBrowsingRemoteServices)
            {
                try
                {
                    // Search is stopped before unpublishing, so the browser's removal callbacks
                    // are detached before the local service disappears.
                    StopRemoteServicesSearch();
                    UnregisterService();
                }
                catch (Exception ex) // Bonjour is not installed or something else
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "IFWBonjourZeroconfRemoteServicesDiscoveryService can not stop browsing remote services. Maybe Bonjour is not installed.", ex, IFWLogPriority.High);
                }

                // The snapshot is taken before clearing so lost events can still be raised for
                // every service, even when stopping the library objects threw above.
                List<IFWRemoteService> lstLostServices = new List<IFWRemoteService>(m_lstAvailableRemoteServices);
                m_dictBonjourServiceToIFWRemoteService.Clear();
                m_lstAvailableRemoteServices.Clear();

                // The flag is cleared and the collections are emptied before any handler runs, so
                // RemoteServiceLost handlers see no available services and may call StartBrowsing
                // again.
                m_bIsBrowsingRemoteServices = false;

                foreach (IFWRemoteService remoteService in lstLostServices)
                    RaiseRemoteServiceLostEvent(new IFWRemoteServiceDiscoveryEventArgs(remoteService));
            }
        }

        /// <summary>
        /// Gets all available remote services.
        /// </summary>
        /// <returns>All available remote services</returns>
        public List<IFWRemoteService> GetAvailableRemoteServices()
        {
            // Returns a copy, so callers can enumerate or change it without affecting the internal
            // list that the callbacks modify.
            if (m_lstAvailableRemoteServices != null)
                return new List<IFWRemoteService>(m_lstAvailableRemoteServices);
            return null;
        }

        #endregion IFWBonjourZeroconfRemoteServicesDiscoveryService public methods
        #region IFWBonjourZeroconfRemoteServicesDiscoveryServic protected methods

        /// <summary>
        /// Raises the remote service found event.
        /// </summary>
        /// <param name="arg">The <see cref="SellaNex.Network.RemoteServiceDiscovery.IFWRemoteServiceDiscoveryEventArgs"/> instance containing the event data.</param>
        protected void RaiseRemoteServiceFoundEvent(IFWRemoteServiceDiscoveryEventArgs arg)
        {
            // Handlers run synchronously on the thread that raised the event, which for discovery
            // callbacks is whatever thread the library invokes through this object.
            if (RemoteServiceFound != null)
                RemoteServiceFound(this, arg);
        }

        /// <summary>
        /// Same pattern as the found event; it is called both from removal callbacks and from
        /// StopBrowsing.
        /// </summary>
        protected void RaiseRemoteServiceLostEvent(IFWRemoteServiceDiscoveryEventArgs arg)
        {
            if (RemoteServiceLost != null)
                RemoteServiceLost(this, arg);
        }
        #endregion IFWBonjourZeroconfRemoteServicesDiscoveryServic protected methods
        #region IFWBonjourZeroconfRemoteServicesDiscoveryServic private methods

        private void RegisterService()
        {
            // Both the TXT data and the handlers are set before Publish, so the record is included
            // and the publish outcome is logged.
            m_refPublishedService = new NetService("", Protocol, Name, Port);
            // Gives the library this object's ISynchronizeInvoke implementation, whose members run
            // delegates on the dispatcher chosen by GetDispatcher.
            m_refPublishedService.InvokeableObject = this;

            // A null AdditionalData is turned into an empty dictionary, so the published service
            // always carries TXT data.
            if (AdditionalData != null)
                m_refPublishedService.TXTRecordData = NetService.DataFromTXTRecordDictionary(AdditionalData);
            else
                m_refPublishedService.TXTRecordData = NetService.DataFromTXTRecordDictionary(new Dictionary<string, string>());

            m_refPublishedService.DidPublishService += OnDidPublishService;
            m_refPublishedService.DidNotPublishService += OnDidNotPublishService;
            m_refPublishedService.Publish();
        }

        private void UnregisterService()
        {
            if (m_refPublishedService != null)
            {
                // Stops publishing before detaching handlers and disposing; the field is then
                // nulled so a second call does nothing.
                m_refPublishedService.Stop();
                m_refPublishedService.DidPublishService -= OnDidPublishService;
                m_refPublishedService.DidNotPublishService -= OnDidNotPublishService;
                m_refPublishedService.Dispose();
                m_refPublishedService = null;
            }
        }

        /// <summary>
        /// Only logs; the outcome of publishing does not change the browsing state.
        /// </summary>
        private void OnDidPublishService(NetService service)
        {
            IFWLoggerHelper.WriteGeneralEntry(null, "IFWBonjourRemoteServiceDiscoveryService service '" + Name + "' is registered", IFWLogPriority.High);
        }

        /// <summary>
        /// A failed publish is only logged; browsing continues and StopBrowsing will still
        /// unregister the object.
        /// </summary>
        private void OnDidNotPublishService(NetService service, DNSServiceException exception)
        {
            IFWLoggerHelper.WriteErrorEntry(null, "IFWBonjourRemoteServiceDiscoveryService service '" + Name + "' has not been registered", exception, IFWLogPriority.High);
        }

        private void SearchRemoteServices()
        {
            // A new browser is created on every start and released by StopRemoteServicesSearch, so
            // handlers are never attached twice to one browser.
            m_refRemoteServicesBrowser = new NetServiceBrowser();
            m_refRemoteServicesBrowser.InvokeableObject = this;
            m_refRemoteServicesBrowser.DidFindService += OnDidFindService;
            m_refRemoteServicesBrowser.DidRemoveService += OnDidRemoveService;
            m_refRemoteServicesBrowser.DidFindDomain += OnDidFindDomain;

            m_refRemoteServicesBrowser.SearchForService(Protocol, "");
        }

        private void StopRemoteServicesSearch()
        {
            // The null check lets StopBrowsing run even when SearchRemoteServices never got to
            // create the browser.
            if (m_refRemoteServicesBrowser != null)
            {
                // Handlers are detached before Stop, so no callback reaches this object while the
                // browser shuts down.
                m_refRemoteServicesBrowser.DidFindService -= OnDidFindService;
                m_refRemoteServicesBrowser.DidRemoveService -= OnDidRemoveService;
                m_refRemoteServicesBrowser.DidFindDomain -= OnDidFindDomain;
                m_refRemoteServicesBrowser.Stop();
                m_refRemoteServicesBrowser.Dispose();
                m_refRemoteServicesBrowser = null;
            }
        }

        /// <summary>
        /// Logs a domain found by the browser.
        /// </summary>
        private void OnDidFindDomain(NetServiceBrowser browser, string domainName, bool moreComing)
        {
            IFWLoggerHelper.WriteGeneralEntry(null, "IFWBonjourRemoteServiceDiscoveryService found a new domain " + domainName, IFWLogPriority.High);
        }

        private void OnDidRemoveService(NetServiceBrowser browser, NetService service, bool moreComing)
        {
            // Handlers and InvokeableObject are cleared for every removed service, even ones that
            // never finished resolving.
            service.DidUpdateTXT -= OnDidUpdateTXT;
            service.DidResolveService -= OnDidResolveService;
            service.InvokeableObject = null;


            // Only services that completed resolution are in the map, so a service removed before
            // resolving raises no lost event.
            if (m_dictBonjourServiceToIFWRemoteService.ContainsKey(service))
            {
                IFWRemoteService remoteService = m_dictBonjourServiceToIFWRemoteService[service];
                IFWLoggerHelper.WriteGeneralEntry(null, "IFWBonjourRemoteServiceDiscoveryService lost a service " + remoteService.ToString(), IFWLogPriority.High);

                m_dictBonjourServiceToIFWRemoteService.Remove(service);
                // Entries are removed from both collections before raising, so handlers see the
                // service as already gone.
                m_lstAvailableRemoteServices.Remove(remoteService);

                RaiseRemoteServiceLostEvent(new IFWRemoteServiceDiscoveryEventArgs(remoteService));
            }
        }

        private void OnDidFindService(NetServiceBrowser browser, NetService service, bool moreComing)
        {
            // Handlers are attached before resolving, so both the resolve result and later TXT
            // changes are delivered.
            service.DidUpdateTXT += OnDidUpdateTXT;
            service.DidResolveService += OnDidResolveService;

            service.InvokeableObject = this;
            // Nothing is announced here; RemoteServiceFound is raised only from
            // OnDidResolveService once host, address and port are known.
            service.ResolveWithTimeout(5);
        }

        private void OnDidUpdateTXT(NetService service)
        {
            // TXT updates for services not yet resolved are ignored, since OnDidResolveService
            // reads the TXT record itself.
            if (m_dictBonjourServiceToIFWRemoteService.ContainsKey(service))
            {
                IFWRemoteService remoteService = m_dictBonjourServiceToIFWRemoteService[service];

                Dictionary<string, string> dicAdditionalData = new Dictionary<string, string>();

                byte[] record = service.TXTRecordData;

                // Values come back as raw bytes and are decoded as UTF-8 below. A null dictionary
                // leaves AdditionalData empty rather than unchanged.
                IDictionary dict = NetService.DictionaryFromTXTRecordData(record);

                if (dict != null)
                {
                    foreach (DictionaryEntry entry in dict)
                    {
                        string strKey = (string)entry.Key;
                        byte[] byteValue = (byte[])entry.Value;
                        string strValue = Encoding.UTF8.GetString(byteValue);
                        dicAdditionalData.Add(strKey, strValue);
                    }
                }

                // The whole dictionary is replaced, so keys that disappeared from the TXT record
                // are dropped as well.
                remoteService.AdditionalData = dicAdditionalData;
            }
        }

        private void OnDidResolveService(NetService service)
        {
            // The guard keeps a repeated resolve of the same NetService from adding a duplicate
            // entry or raising a second found event.
            if (!m_dictBonjourServiceToIFWRemoteService.ContainsKey(service))
            {
                // clean host name
                string sHostName = service.HostName;
                // Trims the mDNS suffix, e.g. "office-pc.local." gives an index of 9 and becomes
                // "office-pc"; a name without ".local." is kept whole, and a null name stays null.
                int nLocalIndex = sHostName != null ? sHostName.IndexOf(".local.") : -1;
                string serviceHostName = sHostName != null ? (nLocalIndex >= 0 ? sHostName.Substring(0, nLocalIndex) : sHostName) : null;

                // IP address
                string strIpAddress = null;
                // Only the first address is used. If it is not an IPEndPoint, or there are no
                // addresses, the IP stays null.
                if (service.Addresses != null && service.Addresses.Count > 0)
                {
                    IPEndPoint oEndPoint = service.Addresses[0] as System.Net.IPEndPoint;
                    if (oEndPoint != null)
                        strIpAddress = oEndPoint.Address != null ? oEndPoint.Address.ToString() : null;
                }

                Dictionary<string, string> dicAdditionalData = new Dictionary<string, string>();

                byte[] record = service.TXTRecordData;

                // The same UTF-8 decoding as in OnDidUpdateTXT, so both paths produce identical
                // AdditionalData for the same record.
                IDictionary dict = NetService.DictionaryFromTXTRecordData(record);

                if (dict != null)
                {
                    foreach (DictionaryEntry entry in dict)
                    {
                        string strKey = (string)entry.Key;
                        byte[] byteValue = (byte[])entry.Value;
                        string strValue = Encoding.UTF8.GetString(byteValue);
                        dicAdditionalData.Add(strKey, strValue);
                    }
                }

                IFWRemoteService remoteService = new IFWRemoteService(service.Name, service.Type, serviceHostName, strIpAddress, service.Port);
                remoteService.AdditionalData = dicAdditionalData;
                IFWLoggerHelper.WriteGeneralEntry(null, "IFWBonjourRemoteServiceDiscoveryService found a new service " + remoteService.ToString(), IFWLogPriority.High);

                // The service is added to both collections before the event, so a handler calling
                // GetAvailableRemoteServices already sees it.
                m_lstAvailableRemoteServices.Add(remoteService);
                m_dictBonjourServiceToIFWRemoteService.Add(service, remoteService);

                RaiseRemoteServiceFoundEvent(new IFWRemoteServiceDiscoveryEventArgs(remoteService));
            }
        }

        #endregion IFWBonjourZeroconfRemoteServicesDiscoveryServic private methods
        #region ISynchronizeInvoke implementation

        private Dispatcher GetDispatcher()
        {
            // Without a WPF Application, CurrentDispatcher returns, creating if needed, the
            // dispatcher of the calling thread.
            if (Application.Current == null)
                return Dispatcher.CurrentDispatcher;
            else
                return Application.Current.Dispatcher;
        }

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            Dispatcher dispatcher = GetDispatcher();

            // Dispatcher.BeginInvoke takes the first argument separately and the rest as an array.
            // For example, args of [a, b, c] become a plus [b, c].
            if (args != null && args.Length > 1)
            {
                var argsAfterFirst = GetArgsAfterFirst(args);
                var result = dispatcher.BeginInvoke(DispatcherPriority.Normal, method, args[0], argsAfterFirst);
                return new DispatcherAsyncResultAdapter(result);
            }
            else if (args != null)
            {
                // Here args holds a single element, which is passed alone.
                var result = dispatcher.BeginInvoke(DispatcherPriority.Normal, method, args[0]);
                return new DispatcherAsyncResultAdapter(result);
            }
            else
            {
                var result = dispatcher.BeginInvoke(DispatcherPriority.Normal, method);
                return new DispatcherAsyncResultAdapter(result);
            }
        }

        /// <summary>
        /// Wraps a DispatcherOperation so the result can be returned as an IAsyncResult. It
        /// provides no wait handle, always reports asynchronous completion, and derives IsCompleted
        /// from the operation status.
        /// </summary>
        private class DispatcherAsyncResultAdapter : IAsyncResult
        {
            DispatcherOperation m_op;
            object m_state;

            public DispatcherAsyncResultAdapter(DispatcherOperation operation)
            {
                m_op = operation;
            }

            /// <summary>
            /// The only way to set AsyncState; the single-argument constructor leaves it null.
            /// </summary>
            public DispatcherAsyncResultAdapter(DispatcherOperation operation, object state)
                : this(operation)
            {
                m_state = state;
            }

            public DispatcherOperation Operation
            {
                get { return m_op; }
            }

            public object AsyncState
            {
                get { return m_state; }
            }

            public System.Threading.WaitHandle AsyncWaitHandle
            {
                get { return null; }
            }

            public bool CompletedSynchronously
            {
                get { return false; }
            }

            public bool IsCompleted
            {
                get { return m_op.Status == DispatcherOperationStatus.Completed; }
            }

        }

        private static object[] GetArgsAfterFirst(object[] args)
        {
            // Copies all but the first element, e.g. a length of 3 gives a new array of 2 holding
            // args[1] and args[2].
            var argsAfterFirst = new object[args.Length - 1];
            Array.Copy(args, 1, argsAfterFirst, 0, args.Length - 1);
            return argsAfterFirst;
        }

        public object EndInvoke(IAsyncResult result)
        {
            DispatcherAsyncResultAdapter asyncOperation = result as DispatcherAsyncResultAdapter;
            // Only results returned by this class's BeginInvoke can be ended; any other
            // IAsyncResult throws.
            if (asyncOperation == null) throw new InvalidCastException();

            // Since the adapter has no wait handle, this polls every 50 ms until the operation has
            // either completed or been aborted.
            while (asyncOperation.Operation.Status != DispatcherOperationStatus.Completed && asyncOperation.Operation.Status != DispatcherOperationStatus.Aborted) 
                Thread.Sleep(50);

            return asyncOperation.Operation.Result;
        }

        public object Invoke(Delegate method, object[] args)
        {
            Dispatcher dispatcher = GetDispatcher();

            // This uses the same argument split as BeginInvoke, but Dispatcher.Invoke blocks until
            // the delegate has run and returns its result.
            if (args != null && args.Length > 1)
            {
                var argsAfterFirst = GetArgsAfterFirst(args);
                return dispatcher.Invoke(DispatcherPriority.Normal, method, args[0], argsAfterFirst);
            }
            else if (args != null)
            {
                return dispatcher.Invoke(DispatcherPriority.Normal, method, args[0]);
            }
            else
            {
                return dispatcher.Invoke(DispatcherPriority.Normal, method);
            }
        }

        public bool InvokeRequired
        {
            get
            {
                Dispatcher dispatcher = GetDispatcher();
                // Invocation is required whenever the caller is not on the dispatcher's thread.
                // Without a WPF Application the dispatcher is the current thread's own, so this
                // then returns false.
                return dispatcher.Thread != Thread.CurrentThread;
            }
        }

        #endregion ISynchronizeInvoke implementation
    }
}

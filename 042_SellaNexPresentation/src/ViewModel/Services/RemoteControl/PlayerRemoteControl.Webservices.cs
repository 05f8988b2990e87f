/*
 * Hosts the main player remote-control REST endpoint, launched and stopped through a
 * BackgroundWorker in the same way as the legacy non-UI manager: Start queues a worker whose
 * DoWork calls the base Start, and Stop cancels and drops it before calling the base Stop. Unlike
 * that manager, the service behavior is set to per-session instances with concurrent calls
 * allowed. Its binding also streams responses, accepts messages up to 100 MiB and uses five-minute
 * timeouts. Each locator change is forwarded to the static callbacks class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;

namespace SellaNex.Presentation.ViewModel.Services.RemoteControl
{
    public class PlayerRemoteControlWebservicesManager : BaseWebservicesManager
    {
        #region Constants

        /// <summary>
        /// In bytes: 100 * 1024 * 1024 = 104,857,600. With StreamedResponse only requests are
        /// buffered, so this caps incoming request bodies.
        /// </summary>
        public const int MAX_BUFFER_SIZE = 100 * 1024 * 1024; //100Mo

        #endregion

        #region Members

        /// <summary>
        /// There is no Dispose override here, so the worker is released only by a Stop made while
        /// IsRunning is true.
        /// </summary>
        private BackgroundWorker m_refBackgroundWorker;
        private readonly object m_refRemoteControlLock = new object();

        #endregion

        #region Constructor

        public PlayerRemoteControlWebservicesManager(string strBaseAddress) : base(strBaseAddress)
        {
        }

        protected override void OnServicesLocatorChanged()
        {
            PlayerRemoteControlWebservicesCallbacks.SetServicesLocator(ServicesLocator);
        }

        #endregion
        #region Public method

        public override void Start()
        {
            // A queued launch keeps the worker non-null, so further calls are ignored even while
            // IsRunning is false.
            if (!IsRunning && m_refBackgroundWorker == null)
            {
                m_refBackgroundWorker = new BackgroundWorker();
                m_refBackgroundWorker.WorkerSupportsCancellation = true;
                m_refBackgroundWorker.DoWork += OnBackgroundWorkerDoWork;
                m_refBackgroundWorker.RunWorkerAsync();
            }
        }

        public override void Stop()
        {
            if (IsRunning)
            {
                if (m_refBackgroundWorker != null)
                {
                    if (m_refBackgroundWorker.WorkerSupportsCancellation)
                    {
                        m_refBackgroundWorker.CancelAsync();
                    }
                    m_refBackgroundWorker.DoWork -= OnBackgroundWorkerDoWork;
                }
                m_refBackgroundWorker = null;

                base.Stop();
            }
        }

        #endregion

        #region Private method

        private void OnBackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Base Start is named explicitly; the override would return without starting anything
            // because the worker is set.
            base.Start();
        }

        #endregion

        protected override WebServiceHost CreateWebServiceHostAndEndpoints()
        {
            WebServiceHost refWebServiceHost = null;

            try
            {
                refWebServiceHost = new WebServiceHost(typeof(PlayerRemoteControlWebservicesCallbacks), new Uri[] { });

                // Changes the host's own ServiceBehaviorAttribute for the callbacks type.
                // ConcurrencyMode.Multiple lets calls on one instance run in parallel.
                // WebHttpBinding carries no session, so under WCF's rules PerSession then yields a
                // new instance per call.
                var refServiceBehavior = refWebServiceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>();
                refServiceBehavior.InstanceContextMode = InstanceContextMode.PerSession;
                refServiceBehavior.ConcurrencyMode = ConcurrencyMode.Multiple;

                var refDictionaryEndpointsPerContract = new Dictionary<Type, String>()
                {
                    { typeof(IPlayerRemoteControlWebservices), BaseAddress },
                };

                foreach (var refEndpointPerContract in refDictionaryEndpointsPerContract)
                {
                    // Built anew for each contract entry. Responses stream, so a returned file
                    // Stream is sent without being loaded whole. Open, close, send and receive
                    // each time out after five minutes.
                    var refWebHttpBinding = new WebHttpBinding
                    {
                        MaxBufferSize = MAX_BUFFER_SIZE,
                        MaxReceivedMessageSize = MAX_BUFFER_SIZE,
                        TransferMode = TransferMode.StreamedResponse,
                        OpenTimeout = TimeSpan.FromMinutes(5d),
                        CloseTimeout = TimeSpan.FromMinutes(5d),
                        SendTimeout = TimeSpan.FromMinutes(5d),
                        ReceiveTimeout = TimeSpan.FromMinutes(5d)
                    };
                    var refEndpoint = refWebServiceHost.AddServiceEndpoint(refEndpointPerContract.Key, refWebHttpBinding, refEndpointPerContract.Value);

                    var refEndpointBehavior = new WebHttpBehavior();
                    refEndpointBehavior.HelpEnabled = true;
                    refEndpoint.Behaviors.Add(refEndpointBehavior);
                    refEndpoint.Behaviors.Add(new RemoteControlWebserviceWebHttpBehavior());
                }
            }
            catch (Exception refException)
            {
                NotifyError("Cannot start Web Service", refException);
            }

            // Null when the host constructor threw; if a later step threw, the partly configured
            // host comes back after NotifyError.
            return refWebServiceHost;
        }
    }
}

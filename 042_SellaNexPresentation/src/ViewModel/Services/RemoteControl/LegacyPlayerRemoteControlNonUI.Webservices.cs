/*
 * Hosts one REST endpoint for the legacy non-UI remote-control contract, with the host started on
 * a background thread so Start returns at once. Start queues a BackgroundWorker whose DoWork calls
 * the base Start. Stop and Dispose cancel, unhook and drop that worker. The host is built by
 * CreateWebServiceHostAndEndpoints. The callbacks type is instantiated by WCF, so the service
 * locator is pushed into it through a static setter whenever it changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Description;
using System.ServiceModel.Web;

namespace SellaNex.Presentation.ViewModel.Services.RemoteControl
{
    public class LegacyPlayerRemoteControlNonUIWebservicesManager : BaseWebservicesManager
    {
        #region Members

        /// <summary>
        /// Non-null from Start until it is released, which lets Start tell that a launch is already
        /// queued.
        /// </summary>
        private BackgroundWorker m_refBackgroundWorker = null;

        #endregion

        #region Constructor

        public LegacyPlayerRemoteControlNonUIWebservicesManager(string strBaseAddress)
            : base(strBaseAddress)
        {
        }

        #endregion

        #region Public method

        public override void Start()
        {
            // The worker check stops repeated calls from queuing a second worker while IsRunning
            // is still false.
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
            // When IsRunning is false nothing changes, including the worker reference, so a later
            // Start will still not launch another worker.
            if (IsRunning)
            {
                if (m_refBackgroundWorker != null)
                {
                    if (m_refBackgroundWorker.WorkerSupportsCancellation)
                    {
                        // CancelAsync only raises the worker's cancellation flag; the host itself
                        // is shut down by base.Stop below.
                        m_refBackgroundWorker.CancelAsync();
                    }
                    m_refBackgroundWorker.DoWork -= OnBackgroundWorkerDoWork;
                }
                m_refBackgroundWorker = null;

                base.Stop();
            }
        }

        #endregion

        #region Protected method

        /// <summary>
        /// No base addresses are given, so the endpoint address comes from BaseAddress alone.
        /// WebHttpBehavior makes it a REST endpoint, with the generated help page enabled. On any
        /// exception NotifyError is called and the host is returned as far as it was built, or null
        /// if its constructor threw.
        /// </summary>
        protected override WebServiceHost CreateWebServiceHostAndEndpoints()
        {
            WebServiceHost refWebServiceHost = null;

            try
            {
                refWebServiceHost = new WebServiceHost(typeof(LegacyPlayerRemoteControlNonUIWebservicesCallbacks), new Uri[] { });

                var refDictionaryEndpointsPerContract = new Dictionary<Type, String>()
                {
                    { typeof(ILegacyPlayerRemoteControlNonUIWebservices), BaseAddress },
                };

                foreach (var refEndpointPerContract in refDictionaryEndpointsPerContract)
                {
                    var refEndpoint = refWebServiceHost.AddServiceEndpoint(refEndpointPerContract.Key, new System.ServiceModel.WebHttpBinding(), refEndpointPerContract.Value);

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

            return refWebServiceHost;
        }

        /// <summary>
        /// Releases the worker as Stop does, but without the IsRunning check, so a leftover worker
        /// is dropped in every case.
        /// </summary>
        protected override void Dispose(bool bCallByDestructor)
        {
            base.Dispose(bCallByDestructor);

            if (m_refBackgroundWorker != null)
            {
                if (m_refBackgroundWorker.WorkerSupportsCancellation)
                {
                    m_refBackgroundWorker.CancelAsync();
                }
                m_refBackgroundWorker.DoWork -= OnBackgroundWorkerDoWork;
            }
            m_refBackgroundWorker = null;
        }

        protected override void OnServicesLocatorChanged()
        {
            LegacyPlayerRemoteControlNonUIWebservicesCallbacks.SetServicesLocator(ServicesLocator);
        }

        #endregion

        #region Private method

        /// <summary>
        /// Calling Start here would reach the override, which does nothing because the worker is
        /// already assigned.
        /// </summary>
        private void OnBackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            base.Start();
        }

        #endregion
    }
}

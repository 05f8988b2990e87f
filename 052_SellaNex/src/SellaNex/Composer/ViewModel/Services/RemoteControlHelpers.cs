/*
 * Exposes a service with Start and Stop that runs the composer's remote control web services.
 * ComposerRemoteControlService creates a ComposerWebServicesManager on a localhost address whose
 * port comes from RemoteControlHelper. Any services locator assigned to it is passed on to that
 * manager. Start and Stop can be repeated safely because two flags guard them. The finalizer stops
 * the service and disposes the manager.
 */
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;

using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Presentation.ViewModel.Services.RemoteControl;
using SellaNex.Presentation.Model.Xml;
using SellaNex.Licensing;
using SellaNex.Composer.Contracts.Services;

namespace SellaNex.Composer.ViewModel.Services
{
    #region IComposerRemoteControlService

    [IFWViewModelInterface(Description = "IComposerRemoteControlService", Version = 1)]
    public interface IComposerRemoteControlService : IIFWService
    {
        void Start();
        void Stop();
    }

    /// <summary>
    /// These settings match those applied to the web service host by ComposerWebServicesManager:
    /// one instance per session, concurrent calls, and no synchronization context.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerSession,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        UseSynchronizationContext = false)]
    public class ComposerRemoteControlService : IIFWServicesClient, IComposerRemoteControlService
    {
        /// <summary>
        /// m_bIsRunning guards the public Start and Stop, while
        /// m_bRemoteControlWebServicesAreRunning separately guards the calls to the manager.
        /// </summary>
        private bool m_bIsRunning = false;
        private IIFWServicesLocator m_refServiceLocator                             = null;
        private ComposerWebServicesManager m_refWebServicesManager                  = null;
        private bool m_bRemoteControlWebServicesAreRunning                          = false;

        public ComposerRemoteControlService()
        {
            // The port is read once, here, so later changes to it are not picked up by this
            // instance.
            int iPort = RemoteControlHelper.GetWebservicesPort();
            m_refWebServicesManager = new ComposerWebServicesManager("http://localhost:"+iPort+"/telvefen/composer");
        }

        /// <summary>
        /// When the object is finalized, Stop runs first so that a running manager is stopped
        /// before it is disposed.
        /// </summary>
        ~ComposerRemoteControlService()
        {
            Stop();
            if (m_refWebServicesManager != null)
            {
                m_refWebServicesManager.Dispose();
                m_refWebServicesManager = null;
            }
        }

        #region IIFWServiceClient Membres

        public SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator ServicesLocator
        {
            get
            {
                return m_refServiceLocator;
            }

            // The locator is handed to the manager as soon as it is set, so it should be assigned
            // before Start for the callbacks to have a logger.
            set
            {
                m_refServiceLocator = value;

                if (m_refWebServicesManager != null)
                {
                    m_refWebServicesManager.ServicesLocator = m_refServiceLocator;
                }
            }
        }

        #endregion

        public void Start()
        {
            // A second Start while running does nothing, so the manager is started at most once
            // per Start/Stop cycle.
            if (!m_bIsRunning)
            {
                m_bIsRunning = true;
                StartRemoteControlWebservices();
            }
        }

        public void Stop()
        {
            // Stop before Start, or a repeated Stop, does nothing.
            if (m_bIsRunning)
            {
                m_bIsRunning = false;
                StopRemoteControlWebServices();
            }
        }

        private void StartRemoteControlWebservices()
        {
            if (!m_bRemoteControlWebServicesAreRunning)
            {
                m_bRemoteControlWebServicesAreRunning = true;

                // Setting the flag does not depend on the manager existing, so without a manager
                // the service still counts as running.
                if (m_refWebServicesManager != null)
                {
                    m_refWebServicesManager.Start();
                }
            }
        }

        private void StopRemoteControlWebServices()
        {
            if (m_bRemoteControlWebServicesAreRunning)
            {
                m_bRemoteControlWebServicesAreRunning = false;

                if (m_refWebServicesManager != null)
                {
                    // The manager is stopped but not disposed, so Start can be called again later.
                    m_refWebServicesManager.Stop();
                }
            }
        }
    }
    #endregion
}

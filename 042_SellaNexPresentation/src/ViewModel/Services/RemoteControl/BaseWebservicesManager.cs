/*
 * Manages the lifetime of one WCF WebServiceHost at a base address, for subclasses that build the
 * host and its endpoints in CreateWebServiceHostAndEndpoints. Start opens the host and records
 * success in IsRunning, and Stop closes it. A Faulted handler aborts a faulted host and opens a
 * new one if the old one had been open. The base factory returns null, so a manager that does not
 * override it never reaches the running state.
 */
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text.RegularExpressions;

namespace SellaNex.Presentation.ViewModel.Services.RemoteControl
{
    public class BaseWebservicesManager : IDisposable
    {
        protected string m_strBaseAddress;
        protected System.ServiceModel.Web.WebServiceHost m_refWebserviceHost;
        /// <summary>
        /// True only after Open succeeds; the fault handler reads it to decide whether to restart.
        /// </summary>
        protected bool m_bWebserviceHostIsOpened;
        protected bool m_bIsRunning = false;
        IIFWServicesLocator m_refServiceLocator = null;

        public BaseWebservicesManager(string strBaseAddress)
            : base()
        {
            m_strBaseAddress = strBaseAddress;
        }

        ~BaseWebservicesManager()
        {
            Dispose(true);
        }

        public IIFWServicesLocator ServicesLocator
        {
            get { return m_refServiceLocator; }
            set 
            { 
                m_refServiceLocator = value;
                OnServicesLocatorChanged();
            }
        }

        public bool IsRunning
        {
            get { return m_bIsRunning; }
            private set { m_bIsRunning = value; }
        }

        public string BaseAddress  
        {
            get { return m_strBaseAddress; }
        }

        public virtual void Dispose()
        {
			this.Dispose(false);
        }

        /// <summary>
        /// Does nothing when already running. IsRunning becomes true only if a host was created and
        /// opened, so a failed Start can be retried later.
        /// </summary>
        public virtual void Start()
        {
            if (!IsRunning)
            {
                IsRunning = StartWebServiceHost();
            }
        }

        /// <summary>
        /// The opened flag is cleared before closing, so a Faulted event raised during Close does
        /// not restart the host.
        /// </summary>
        public virtual void Stop()
        {
            if (IsRunning)
            {
				this.IsRunning = false;
				this.m_bWebserviceHostIsOpened = false;
                StopWebServiceHost();
            }
        }

        protected virtual WebServiceHost CreateWebServiceHostAndEndpoints()
        {
            return null;
        }

        protected virtual void OnServicesLocatorChanged()
        {
            // nothing by default
        }

        /// <summary>
        /// Stops the host, clears the locator (which also runs OnServicesLocatorChanged), and
        /// suppresses finalization; both the finalizer and Dispose end up here.
        /// </summary>
        protected virtual void Dispose(bool bCallByDestructor)
        {
            Stop();

            ServicesLocator = null;

            GC.SuppressFinalize(this);
        }

        protected virtual void NotifyError(string strError, System.Exception ex = null)
        {
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, this.GetType() + " error: " + strError, ex, IFWLogPriority.High);
        }

        /// <summary>
        /// Aborts and detaches the faulted host. If it had been opened, it then builds and opens a
        /// new one through StartWebServiceHost and stores the outcome in IsRunning.
        /// </summary>
        void OnWebserviceHostFaulted(object sender, EventArgs e)
        {
            NotifyError("Web Service error : " + e, null);

            bool bWebserviceHostWasOpened = m_bWebserviceHostIsOpened;
            m_bWebserviceHostIsOpened = false;

            if (m_refWebserviceHost != null)
            {
                try
                {
                    m_refWebserviceHost.Abort();
                }
                catch
                {
                    // Nothing
                }

                m_refWebserviceHost.Faulted -= OnWebserviceHostFaulted;
                m_refWebserviceHost = null;
            }

            if (bWebserviceHostWasOpened)
            {
                // If we've been running, then let's try to restart !
                IsRunning = StartWebServiceHost();
            }
        }

        /// <summary>
        /// Returns true only when the subclass supplied a host and Open succeeded. The Faulted
        /// handler is attached before Open, so a later fault triggers the restart logic. Errors are
        /// logged through NotifyError rather than thrown.
        /// </summary>
        bool StartWebServiceHost()
        {
            bool bResult = false;

            try
            {
                if (!String.IsNullOrEmpty(m_strBaseAddress))
                {
                    // Create service host
                    m_refWebserviceHost = CreateWebServiceHostAndEndpoints();

                    if (m_refWebserviceHost != null)
                    {
                        m_refWebserviceHost.Faulted += OnWebserviceHostFaulted;

                        m_refWebserviceHost.Open();
                        m_bWebserviceHostIsOpened = true;
                        bResult = true;
                    }
                }
            }
            catch (AddressAccessDeniedException e)
            {
                // Could not obtain permissions to setup the desired IP / port
                if (!String.IsNullOrEmpty(m_strBaseAddress))
                {
                    Regex.Replace(m_strBaseAddress, @"localhost", "+");
                }

                var worldSID = new System.Security.Principal.SecurityIdentifier("S-1-1-0");
                var ntAccount = (System.Security.Principal.NTAccount)worldSID.Translate(typeof(System.Security.Principal.NTAccount));

                NotifyError("Could not create webservicehost: Please launch TelveFen Configuration Tool before use", e);
            }
            catch (System.Exception e)
            {
                NotifyError("Unable to start Web Services", e);
            }

            return bResult;
        }

        /// <summary>
        /// Close is tried first; if it throws, the error is logged and Abort is used instead.
        /// Either way the handler is detached and the reference cleared.
        /// </summary>
        void StopWebServiceHost()
        {
            if (m_refWebserviceHost != null)
            {
                try
                {                    
                    m_refWebserviceHost.Close();
                }
                catch (System.Exception e)
                {
                    NotifyError("Unable to stop Web Services !", e);

                    try
                    {
                        m_refWebserviceHost.Abort();
                    }
                    catch
                    {
                        // Nothing
                    }
                }

                m_bWebserviceHostIsOpened = false;
                m_refWebserviceHost.Faulted -= OnWebserviceHostFaulted;
                m_refWebserviceHost = null;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.DomainComponents;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Presentation.Contracts.Activities;
using SellaNex.Presentation.Services;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Presentation.DomainComponents.Activities
{
    /// <summary>
    /// This activity is designed to send Enterprise analytics data.
    /// This activity dispatches Services and depends on the <see cref="IEnterpriseAnalyticsServices"/>.
    /// </summary>
    [IFWComposer(DisplayedName = "Enterprise analytics activity", IsBrowsable = false, Description = "IFWEnterpriseAnalyticsActivityDCVM")]
    [IFWDomainComponentDefinition(Name = "EnterpriseAnalytics", DefaultContractType = typeof(IIFWEnterpriseAnalyticsActivityContract))]
    public class IFWEnterpriseAnalyticsActivityDCVM : IFWActivityVM, IIFWEnterpriseAnalyticsActivityContract
    {
        #region *** Properties ***

        /// <summary>
        /// Gets whether the analytics services (<see cref="IEnterpriseAnalyticsServices"/>) are available and not paused.
        /// </summary>
        public bool Enabled
        {
            get
            {
                // The service is looked up again on every read, so this value follows a service
                // that appears, disappears or is paused elsewhere, not only changes made through
                // this activity.
                IEnterpriseAnalyticsServices analyticsServices = GetAnalyticsServices();
                return analyticsServices != null && !analyticsServices.Paused;
            }
        }

        #endregion

        #region *** IIFWEnterpriseAnalyticsActivityContract implementation ***

        /// <summary>
        /// Enablez Enterprise analytics data tracking.<br />
        /// If this property is enabled, <see cref="DoAction"/> will send a data record,<br />
        /// else this activity client won't do anything.
        /// </summary>
        [IFWComposer(DisplayedName = "Track data", IsBrowsable = true, Category = "General")]
        [IFWViewModelInterfaceProperty]
        public bool EnableDataTracking
        {
            get { return m_refEnableDataTracking; }
            set
            {
                // The old value is captured before assignment so the handler and the event both
                // receive the value being replaced.
                var refOldValue = m_refEnableDataTracking;
                // Setting the same value does nothing: no pause or resume, no notification and no
                // event.
                if (m_refEnableDataTracking != value)
                {
                    m_refEnableDataTracking = value;
                    // The service is paused or resumed before listeners are told, so a listener
                    // reading Enabled sees the new state.
                    HandleEnableDataTrackingChanged(refOldValue, m_refEnableDataTracking);
                    NotifyPropertyChanged("EnableDataTracking");
                    RaiseEnableDataTrackingChanged(refOldValue,m_refEnableDataTracking);
                }
            }
        }
        /// <summary>
        /// Event happened when EnableDataTracking property value has changed.
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool> EnableDataTrackingChanged;
        /// <summary>
        /// Method useful to raise events related to the EnableDataTrackingChanged event.
        /// </summary>
        /// <param name="refOldValue">Original value of the EnableDataTracking property.</param>
        /// <param name="refNewValue">Actual value of the EnableDataTracking property.</param>
        protected void RaiseEnableDataTrackingChanged(bool refOldValue, bool refNewValue)
        {
            // The delegate is copied first so a handler removed on another thread between the null
            // check and the call cannot cause a null reference.
            var handlerCopy = EnableDataTrackingChanged;
            if (handlerCopy != null)
                handlerCopy(this,new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Enablez Enterprise analytics scene navigation data tracking.<br />
        /// If this property is enabled, <see cref="FWPresentation.PresentationFramework.IFWScene.OnEntering"/> and <see cref="FWPresentation.PresentationFramework.IFWScene.OnExiting"/> will send data records,<br />
        /// else this activity client won't do anything.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Include scene navigation events", IsBrowsable = true, Category = "General")]
        public bool EnableSceneNavigationDataTracking
        {
            get { return m_refEnableSceneNavigationDataTracking; }
            set
            {
                // Same pattern as EnableDataTracking: an unchanged value is ignored, and the
                // service is updated before notification.
                var refOldValue = m_refEnableSceneNavigationDataTracking;
                if (m_refEnableSceneNavigationDataTracking != value)
                {
                    m_refEnableSceneNavigationDataTracking = value;
                    HandleEnableSceneNavigationDataTrackingChanged(refOldValue, m_refEnableSceneNavigationDataTracking);
                    NotifyPropertyChanged("EnableSceneNavigationDataTracking");
                    RaiseEnableSceneNavigationDataTrackingChanged(refOldValue,m_refEnableSceneNavigationDataTracking);
                }
            }
        }
        /// <summary>
        /// Event happened when EnableSceneNavigationDataTracking property value has changed.
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool> EnableSceneNavigationDataTrackingChanged;
        /// <summary>
        /// Method useful to raise events related to the EnableSceneNavigationDataTrackingChanged event.
        /// </summary>
        /// <param name="refOldValue">Original value of the EnableSceneNavigationDataTracking property.</param>
        /// <param name="refNewValue">Actual value of the EnableSceneNavigationDataTracking property.</param>
        protected void RaiseEnableSceneNavigationDataTrackingChanged(bool refOldValue, bool refNewValue)
        {
            var handlerCopy = EnableSceneNavigationDataTrackingChanged;
            if (handlerCopy != null)
                handlerCopy(this,new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
        #endregion

        #region *** IIFWEnterpriseAnalyticsActivityContract fields ***

        
        /// <summary>
        /// <see cref="EnableDataTracking"/>
        /// </summary>
        protected bool m_refEnableDataTracking = true;
        /// <summary>
        /// <see cref="EnableSceneNavigationDataTracking"/>
        /// </summary>
        protected bool m_refEnableSceneNavigationDataTracking;


        #endregion
        #region *** Methods ***

        /// <summary>
        /// This method is called when the <see cref="EnableDataTracking"/> property has changed.
        /// This method also defines the services management.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleEnableDataTrackingChanged(bool refOldValue, bool refNewValue)
        {
            // When no analytics service is registered, the flag still changes locally but nothing
            // is paused or resumed; a service registered later is not synchronised with this
            // value.
            IEnterpriseAnalyticsServices analyticsServices = GetAnalyticsServices();
            if (analyticsServices != null)
            {
                if (refNewValue)
                    analyticsServices.Resume();
                else
                    analyticsServices.Pause();
            }
        }

        /// <summary>
        /// This method is called when the <see cref="EnableSceneNavigationDataTracking"/> property has changed.
        /// This method also defines the services management.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleEnableSceneNavigationDataTrackingChanged(bool refOldValue, bool refNewValue)
        {
            // Without a service the local flag changes alone, and the service is not told when it
            // appears later.
            IEnterpriseAnalyticsServices analyticsServices = GetAnalyticsServices();
            if (analyticsServices != null)
                analyticsServices.EnableSceneNavigationDataTracking = refNewValue;
        }


        /// <summary>
        /// Call this method to pause the Enterprise analytics activity.
        /// <b>See <see cref="EnableDataTracking"/> for more informations</b>
        /// </summary>
        public void Pause()
        {
            // Routed through the property so that a repeated call is ignored and Pause on the
            // service runs only on an actual change.
            EnableDataTracking = false;
        }

        /// <summary>
        /// Call this method to resume the Enterprise analytics activity.
        /// <b>See <see cref="EnableDataTracking"/> for more informations</b>
        /// </summary>
        public void Resume()
        {
            EnableDataTracking = true;
        }

        /// <summary>
        /// Exclude the scene navigation events
        /// <b>See <see cref="EnableSceneNavigationDataTracking"/> for more informations</b>
        /// </summary>
        [IFWComposer(DisplayedName = "Exclude scene navigation events", IsBrowsable = true, Description = "Don't generate data points for scene enter/exit.", Category = "Data Tracking")]
        [IFWViewModelInterfaceMethod(Description="Exclude scene navigation events.")]
        public void ExcludeSceneNavigationEvents()
        {
            // The record is sent before scene navigation tracking is turned off, so the exclusion
            // itself is still recorded while navigation events are on.
            IEnterpriseAnalyticsServices analyticsServices = GetAnalyticsServices();
            if (analyticsServices != null)
                analyticsServices.SendRecord(new Dictionary<string, object> { { "EventName", "ExcludeSceneNavigationEvents" } }, false);

            EnableSceneNavigationDataTracking = false;
        }

        /// <summary>
        /// Include the scene navigation events
        /// <b>See <see cref="EnableSceneNavigationDataTracking"/> for more informations</b>
        /// </summary>
        [IFWComposer(DisplayedName = "Include scene navigation events", IsBrowsable = true, Description = "Generate data points for scene enter/exit.", Category = "Data Tracking")]
        [IFWViewModelInterfaceMethod(Description="Include scene navigation events.")]
        public void IncludeSceneNavigationEvents()
        {
            // Tracking is turned on first and the record sent afterwards, mirroring
            // ExcludeSceneNavigationEvents so that the switch is recorded in both directions.
            EnableSceneNavigationDataTracking = true;

            IEnterpriseAnalyticsServices analyticsServices = GetAnalyticsServices();
            if (analyticsServices != null)
                analyticsServices.SendRecord(new Dictionary<string, object> { { "EventName", "IncludeSceneNavigationEvents" } }, false);
        }

        /// <summary>
        /// Gets the analytics services. <see cref="IEnterpriseAnalyticsServices"/>.
        /// </summary>
        /// <returns>the analytics services. <see cref="IEnterpriseAnalyticsServices"/>.</returns>
        private IEnterpriseAnalyticsServices GetAnalyticsServices()
        {
            // Returns null instead of throwing when there is no locator or the service is not
            // registered; every caller has to handle null.
            return ServicesLocator != null && ServicesLocator.HasService<IEnterpriseAnalyticsServices>()
                       ? ServicesLocator.Resolve<IEnterpriseAnalyticsServices>()
                       : null;
        }

        /// <summary>
        /// Start a session. Since all the data points fired afterwards were linked to this session, when the <see cref="StopSession"/> method will be called,
        /// all the fired data points will be linked to the "null" Session.
        /// </summary>
        /// <param name="sessionId">Id of the session</param>
        public void StartSession(string sessionId)
        {
            IEnterpriseAnalyticsServices analyticsServices = GetAnalyticsServices();
            if (analyticsServices != null)
            {
                // A null or empty id is replaced with a new random GUID, so a session always has a
                // non-empty id once started.
                if (string.IsNullOrEmpty(sessionId))
                    analyticsServices.SessionId = Guid.NewGuid().ToString();
                else
                    analyticsServices.SessionId = sessionId;
            }
        }

        /// <summary>
        /// Stop the opened session. All the data points fired afterwards will be linked to this session.
        /// </summary>
        public void StopSession()
        {
            // Clearing the id ends the session; records sent afterwards carry no session.
            IEnterpriseAnalyticsServices analyticsServices = GetAnalyticsServices();
            if (analyticsServices != null)
                analyticsServices.SessionId = null;
        }

        /// <summary>
        /// Send a Enterprise analytics data point with custom data.
        /// </summary>
        /// <param name="dicParameters">Custom data</param>
        public void Send(Dictionary<string, object> dicParameters)
        {
            // Unlike the other methods, a missing service is logged as a warning here, because an
            // explicit send that is silently dropped would be hard to notice.
            IEnterpriseAnalyticsServices analyticsServices = GetAnalyticsServices();
            if (analyticsServices != null)
                analyticsServices.SendRecord(dicParameters, false);
            else
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Cannot send enterprise analytics : please check that the license authorizes this feature !");
        }

        #endregion
    }
}

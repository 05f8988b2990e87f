/*
 * Supplies the editing properties panel with a PropertiesManagerForEditionVM built from the
 * selection service's current properties provider. A null provider from the selection service is
 * debounced: it is applied later on the UI thread, and only if no non-null provider arrived in the
 * meantime. When the provider is a CompositesSelectionAgregateVM, changes to its Composites
 * collection rebuild the manager. The panel is cleared when the presentation runtime instance is
 * cleared. A ShowBindingTargetMessage navigates to the property and fetches it. Dispose removes
 * the selection and presentation service handlers.
 */
#region using directives

using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Composer.Common.PropertiesManagement;
using SellaNex.Composer.Common.Services.Events;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;

#endregion using directives

namespace PropertyInspector.Plugin.Composer.ViewModel
{
    public class EditionPropertiesPanelContentVM : PropertiesPanelContentVM
    {
        //Services
        
        
        protected ICopyPainterService m_refCopyPainterService;
        public ICopyPainterService CopyPainterService
        {
            get { return m_refCopyPainterService; }
            set
            {
                ICopyPainterService refOldValue = m_refCopyPainterService;
                // The change notification and typed event are raised only when the reference
                // actually changes.
                if (m_refCopyPainterService != value)
                {
                    m_refCopyPainterService = value;
                    NotifyPropertyChanged("CopyPainterService");
                    RaiseCopyPainterServiceChanged(refOldValue, m_refCopyPainterService);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ICopyPainterService> CopyPainterServiceChanged;

        protected void RaiseCopyPainterServiceChanged(ICopyPainterService refOldValue, ICopyPainterService refNewValue)
        {
            if (CopyPainterServiceChanged != null)
            {
                CopyPainterServiceChanged(this, new IFWPropertyChangedEventArgs<ICopyPainterService>(refOldValue, refNewValue));
            }
        }

        public EditionPropertiesPanelContentVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            CopyPainterService = ServicesLocator.Resolve<ICopyPainterService>();
            // The selection and presentation handlers subscribed here are removed in Dispose.
            m_refServicesLocator.Resolve<ISelectionService>().PropertiesProviderChanged += OnSelectionServicePropertiesProviderChanged;
            m_refServicesLocator.Resolve<IPresentationService>().PresentationRuntimeInstanceClearedEvent += OnPresentationRuntimeInstanceClearedEvent;

            // Add subscription to search event
            IEventAggregator eventAggregator = m_refServicesLocator.Resolve<IEventAggregator>();
            eventAggregator.Subscribe<ShowBindingTargetMessage>(OnShowPropertyMessage);
        }

        //Methods
        public bool m_bPropertiesProviderNullPending;
        protected void OnSelectionServicePropertiesProviderChanged(object sender, IFWPropertyChangedEventArgs<IPropertiesProvider> args)
        {
            // Example: the provider goes A, then null, then B before the queue runs. The null sets
            // the flag and queues a callback, B clears the flag and is applied, and the callback
            // then finds false and does nothing, so the panel goes from A to B without an empty
            // step.
            if (args.NewValue != null)
            {
                m_bPropertiesProviderNullPending = false;
                PropertiesProvider = args.NewValue;
            }
            else
            {
                m_bPropertiesProviderNullPending = true;

                //If we just receive a new provider which is null, we will wait a bit before acting on it
                //in case we receive another provider. If we don't, we just act normally.
                var invokationService = ServicesLocator.Resolve<IIFWInvokationService>();
                // The callback runs at Normal dispatcher priority, after work queued before it at
                // the same or higher priority.
                invokationService.InvokeOnUIThread(
                  () =>
                  {
                      if (m_bPropertiesProviderNullPending == true)
                      {
                          PropertiesProvider = null;
                          m_bPropertiesProviderNullPending = false;
                      }
                  }
            , System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        protected void OnAgregateCompositesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The manager is rebuilt so that its editors reflect the aggregate's current set of
            // composites.
            PropertiesManager = CreatePropertiesManager();
        }

        public void OnShowPropertyMessage(ShowBindingTargetMessage refMessage)
        {
            // Nothing to navigate without a manager, which needs a non-null PropertiesProvider;
            // CreatePropertiesManager returns null without one.
            if (PropertiesManager == null)
                return;
            // After navigating, the editor bound to the message's property is located and its
            // FetchProperty command is executed with no parameter.
            PropertiesManager.NavigateToProperty(refMessage.Property);

            var propertyVM = PropertiesManager.Editors.Where(item => item.NamedValue == refMessage.Property).FirstOrDefault();

            if (propertyVM != null)
                (propertyVM as NamedValueViewForEditionVM).FetchProperty.Execute(null);
        }

        protected void OnPresentationRuntimeInstanceClearedEvent(object sender, EventArgs e)
        {
            // Unlike a null from the selection service, this clears the provider at once without
            // the debounce.
            PropertiesProvider = null;
        }

        //Overrides of classes PropertiesPanelContentVM
        protected override void HandlePropertiesProviderChanged(IPropertiesProvider refOldValue, IPropertiesProvider refNewValue)
        {
            // Detaching from the old aggregate before base handling and attaching to the new one
            // after keeps a single collection subscription per aggregate.
            if (refOldValue != null && refOldValue is CompositesSelectionAgregateVM)
                (refOldValue as CompositesSelectionAgregateVM).Composites.CollectionChanged -= OnAgregateCompositesCollectionChanged;

            base.HandlePropertiesProviderChanged(refOldValue, refNewValue);

            if (refNewValue != null && refNewValue is CompositesSelectionAgregateVM)
                (refNewValue as CompositesSelectionAgregateVM).Composites.CollectionChanged += OnAgregateCompositesCollectionChanged;
        }

        //Overrides of class PropertiesPanelContentVM
        protected override PropertiesManagerVM CreatePropertiesManager()
        {
            // A null provider yields a null manager, which OnShowPropertyMessage checks before
            // navigating.
            if (PropertiesProvider != null)
            {
                return new PropertiesManagerForEditionVM(ServicesLocator, PropertiesProvider);
            }
            else
            {
                return null;
            }
        }

        //Overrides of Disposable
        public override void Dispose()
        {
            // Handlers are removed before base disposal so that the services no longer call into
            // this instance.
            m_refServicesLocator.Resolve<ISelectionService>().PropertiesProviderChanged -= OnSelectionServicePropertiesProviderChanged;
            m_refServicesLocator.Resolve<IPresentationService>().PresentationRuntimeInstanceClearedEvent -= OnPresentationRuntimeInstanceClearedEvent;
            
            base.Dispose();
        }
    }
}

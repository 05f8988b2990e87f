/*
 * Holds the presentation view model and follows the presentation service through its life cycle.
 * The constructor that takes a service locator resolves IPresentationService and subscribes to its
 * deserialized and cleared events. On deserialization PresentationVM is taken from the service,
 * and on either clear event it is set back to null, with each change raising a property-changed
 * notification.
 */
#region Using

using System;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Visuals.Presentation;
using SellaNex.ServicesLocator.Interfaces;

#endregion

namespace Scene.Plugin.Composer
{
    public class TelveFenPlayerVM : IFWViewModel
    {
        #region Properties

        protected IPresentationService m_refPresentationService;

        /// <summary>
        /// The setter raises a notification only when the reference actually changes, so assigning
        /// the same locator again is silent.
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get { return m_refServicesLocator; }
            set
            {
                if (m_refServicesLocator != value)
                {
                    m_refServicesLocator = value;
                    NotifyPropertyChanged("ServicesLocator");
                }
            }
        }
        protected IIFWServicesLocator m_refServicesLocator;


        public PresentationVM PresentationVM
        {
            get { return m_refPresentation; }
            protected set
            {
                if(m_refPresentation != value)
                {
                    m_refPresentation = value;
                    NotifyPropertyChanged("PresentationVM");
                }
            }
        }
        PresentationVM m_refPresentation;
        #endregion

        #region Constructors
        /// <summary>
        /// This constructor subscribes to nothing, so PresentationVM stays null unless a derived
        /// class sets it.
        /// </summary>
        public TelveFenPlayerVM()
            : base()
        {
        }

        public TelveFenPlayerVM(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
            // The locator must be non-null and must resolve an IPresentationService, since both
            // are dereferenced right away.
            m_refPresentationService = ServicesLocator.Resolve<IPresentationService >();
            m_refPresentationService.DeserializedEvent += new EventHandler(TelveFenPlayerVM_DeserializedEventEvent);
            m_refPresentationService.ClearedEvent += new EventHandler(TelveFenPlayerVM_ClearedEvent);
            // The ClearedEvent and the runtime-instance-cleared event both go to the same handler,
            // so either one empties PresentationVM.
            m_refPresentationService.PresentationRuntimeInstanceClearedEvent += new EventHandler(TelveFenPlayerVM_ClearedEvent);
            ServicesLocator.Resolve<ISelectionService>();            
        }
        #endregion



        void TelveFenPlayerVM_DeserializedEventEvent(object sender, EventArgs e)
        {
            // The service must be a DotNetPresentationService; otherwise the as-cast yields null
            // and reading ViewModel throws NullReferenceException.
            PresentationVM = (m_refPresentationService as DotNetPresentationService).ViewModel;
        }

        void TelveFenPlayerVM_ClearedEvent(object sender, EventArgs e)
        {         
        if(PresentationVM!=null)
        {
            PresentationVM = null;
        }

      
        }

     
    }
}

using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Composer.Contracts.Services;

namespace SellaNex.Composer.Common.Referencing.ReferenceNodes
{
    /// <summary>
    /// Design view model for a CMS resource reference node.
    /// </summary>
    public class DesignCmsResourceReferenceNodeVM : DesignReferenceNodeVM<CMSResourceReferenceContext>, IPropertyReferenceNode
    {
        #region DesignProperty Property

        /// <summary>
        /// Backing fields for the DesignProperty property.
        /// <summary>
        protected DesignPropertyVM m_refDesignProperty;

        /// <summary>
        /// The design property associated with the reference context.
        /// </summary>
        public DesignPropertyVM DesignProperty
        {
            get
            {
                return m_refDesignProperty;
            }

            set
            {
                // The old value is captured before the assignment so the handler and the event can
                // release and report it after the field has moved on.
                DesignPropertyVM l_refOldValue = m_refDesignProperty;

                if (DesignProperty != value)
                {
                    m_refDesignProperty = value;
                    // Holds are swapped before listeners hear of the change, so any handler of
                    // PropertyChanged or DesignPropertyChanged already sees the new property
                    // holding this node's reference.
                    HandleDesignPropertyChanged(l_refOldValue, m_refDesignProperty);
                    NotifyPropertyChanged("DesignProperty");
                    RaiseDesignPropertyChanged(l_refOldValue, m_refDesignProperty);
                }
            }
        }

        /// <summary>
        /// Event raised when the value of the DesignProperty property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignPropertyVM> DesignPropertyChanged;

        /// <summary>
        /// Raises the DesignPropertyChanged event.
        /// </summary>
        /// <param name="refOldValue">The old value of the DesignProperty property.</param>
        /// <param name="refNewValue">Thew new value of the DesignProperty property.</param>
        protected void RaiseDesignPropertyChanged(DesignPropertyVM refOldValue, DesignPropertyVM refNewValue)
        {
            if (DesignPropertyChanged != null)
            {
                DesignPropertyChanged(this, new IFWPropertyChangedEventArgs<DesignPropertyVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignCmsResourceReferenceNodeVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">The services locator for service resolution.</param>
        /// <param name="refReferenceContext">The reference context.</param>
        public DesignCmsResourceReferenceNodeVM(IIFWServicesLocator refServicesLocator, CMSResourceReferenceContext refReferenceContext)
            : base(refServicesLocator, refReferenceContext)
        {
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Handler when the DesignProperty changes, resets reference management.
        /// </summary>
        /// <param name="refOldValue">The old value of the DesignProperty property.</param>
        /// <param name="refNewValue">The new value f the DesignProperty property.</param> 
        protected virtual void HandleDesignPropertyChanged(DesignPropertyVM refOldValue, DesignPropertyVM refNewValue)
        {
            // Each node takes at most one hold per design property under its own owner tag, and
            // releases it when the property is replaced or cleared; null on either side is
            // skipped.
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("DCRRN_HDCRC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("DCRRN_HDCRC");
            }
        }

        /// <summary>
        /// Handles updating the design property after a change of the reference context.
        /// </summary>
        /// <param name="refOldValue">Old value of the reference context.</param>
        /// <param name="refNewValue">New value of the reference context.</param>
        protected override void HandleReferenceContextChanged(CMSResourceReferenceContext refOldValue, CMSResourceReferenceContext refNewValue)
        {
            // The base runs first so ReferenceContext already holds the new value when it is read
            // below.
            base.HandleReferenceContextChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                // Clearing through the setter releases the hold on the old property; if the new
                // context resolves nothing, the node is left with no property rather than a stale
                // one.
                DesignProperty = null;
            }

            if (refNewValue != null)
            {
                // ReferenceContext is read here rather than refNewValue; both are the same object
                // only because the base handler has already stored the new context.
                DesignCmsDataStoreVM l_refDesignDataStore = ServicesLocator.Resolve<IPresentationService>().Presentation.GetCmsDataStore(ReferenceContext.OwningCMS);

                // A presentation without a data store for the owning CMS leaves DesignProperty
                // null.
                if (l_refDesignDataStore != null)
                {
                    DesignProperty = l_refDesignDataStore.GetPropertyFromModel(ReferenceContext.Resource);
                }
            }
        }
        #endregion
    }
}

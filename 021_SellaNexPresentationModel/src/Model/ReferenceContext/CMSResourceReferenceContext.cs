using SellaNex.Presentation.Model.CMS;
using SellaNex.MVVM.ViewModel;


namespace SellaNex.Presentation.Model.Model.ReferenceContext
{
    /// <summary>
    /// Describe a reference context dedicated to CMSResource.
    /// </summary>
    public class CMSResourceReferenceContext:ReferenceContext
    {
        #region OwningCMS

        /// <summary>
        /// Stores the OwningCMS value.
        /// </summary>
        protected CMSModel m_refOwningCMS;

        /// <summary>
        /// Occurs when the OwningCMS value changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<CMSModel> OwningCMSChanged;

        /// <summary>
        /// Gets or sets the OwningCMS value.
        /// </summary>
        public CMSModel OwningCMS
        {
            get
            {
                return m_refOwningCMS;
            }
            set
            {
                CMSModel refOldValue = m_refOwningCMS;
                // Reference comparison: assigning the same instance again raises no handler,
                // notification or event.
                if (refOldValue != value)
                {
                    m_refOwningCMS = value;
                    // The override hook runs before listeners are notified, so subclasses see the
                    // new value first and listeners see any state the hook derived.
                    HandleOwningCMSChanged(refOldValue, m_refOwningCMS);
                    NotifyPropertyChanged("OwningCMS");
                    // The typed event fires last, after the generic property notification,
                    // carrying both old and new values.
                    RaiseOwningCMSChanged(refOldValue, m_refOwningCMS);
                }
            }
        }

        /// <summary>
        /// Raises the OwningCMSChanged event.
        /// </summary>
        protected void RaiseOwningCMSChanged(CMSModel refOldValue, CMSModel refNewValue)
        {
            // With no subscribers the event is null, so the check avoids a null invocation.
            if (null != OwningCMSChanged)
            {
                OwningCMSChanged(this, new IFWPropertyChangedEventArgs<CMSModel>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Resource

        /// <summary>
        /// Stores the Resource value.
        /// </summary>
        protected CMSResourceModel m_refResource;

        /// <summary>
        /// Occurs when the Resource value changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<CMSResourceModel> ResourceChanged;

        /// <summary>
        /// Gets or sets the Resource value.
        /// </summary>
        public CMSResourceModel Resource
        {
            get
            {
                return m_refResource;
            }
            set
            {
                CMSResourceModel refOldValue = m_refResource;
                if (refOldValue != value)
                {
                    m_refResource = value;
                    HandleResourceChanged(refOldValue, m_refResource);
                    NotifyPropertyChanged("Resource");
                    RaiseResourceChanged(refOldValue, m_refResource);
                }
            }
        }

        /// <summary>
        /// Raises the ResourceChanged event.
        /// </summary>
        protected void RaiseResourceChanged(CMSResourceModel refOldValue, CMSResourceModel refNewValue)
        {
            if (null != ResourceChanged)
            {
                ResourceChanged(this, new IFWPropertyChangedEventArgs<CMSResourceModel>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Builds a new instance of CMSResourceReferenceContext.
        /// </summary>
        /// <param name="refCMSResourceModel">A CMSResourceModel.</param>
        public CMSResourceReferenceContext(CMSResourceModel refCMSResourceModel)
        {
            Resource = refCMSResourceModel;
            // Resource is read back after the setter, so a null argument throws here rather than
            // leaving OwningCMS unset. FindAncestor may return null when no CMSModel encloses the
            // resource.
            OwningCMS = Resource.FindAncestor<CMSModel>(true);
        }

        #endregion

        #region Overidables

        /// <summary>
        /// Handles the OwningCMSChanged event
        /// </summary>
        /// <param name="refOldValue">The old OwningCMS value.</param>
        /// <param name="refNewValue">The new OwningCMS value.</param>
        protected virtual void HandleOwningCMSChanged(CMSModel refOldValue, CMSModel refNewValue)
        {
        }

        /// <summary>
        /// Handles the ResourceChanged event
        /// </summary>
        /// <param name="refOldValue">The old Resource value.</param>
        /// <param name="refNewValue">The new Resource value.</param>
        protected virtual void HandleResourceChanged(CMSResourceModel refOldValue, CMSResourceModel refNewValue)
        {
        }

        #endregion

        #region IDisposable interface

        /// <summary>
        /// Disposes the component.
        /// </summary>
        public override void Dispose()
        {
            // Clearing Resource runs the change hook and raises ResourceChanged with a null new
            // value, so listeners can detach before the base disposal. OwningCMS is left as it
            // was.
            Resource = null;

            base.Dispose();
        }

        #endregion
    }
}

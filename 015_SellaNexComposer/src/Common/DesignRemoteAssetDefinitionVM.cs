/*
 * Adds a domain definition to a remote asset view model, looked up from the model's expected
 * domain. When a runtime instance id is set, HandleRuntimeInstanceIdChanged runs the base handling
 * first, then replaces the domain definition. The PartDomainDefinition setter unregisters the
 * replaced definition and registers the new one, as the other part definitions do.
 * IsReadyForConsolidation additionally requires the domain definition to be present.
 */
namespace SellaNex.Composer.Common
{
    using SellaNex.MVVM.ViewModel;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.Presentation.Model.Remoting;
    using SellaNex.Composer.Extensibility;

    public class DesignRemoteAssetDefinitionVM : DesignRemoteContainableVisualDefinitionVM
    {
        #region Members

        protected DesignPartDomainDefinitionVM m_refPartDomainDefinition;

        #endregion

        #region Properties

        /// <summary>
        /// Null when there is no model; otherwise the model's ExpectedDomain, which may itself be
        /// null.
        /// </summary>
        public string DomainComponentName
        {
            get
            {
                return Model == null || (Model as RemoteAssetModel).ExpectedDomain == null ? null : (Model as RemoteAssetModel).ExpectedDomain;
            }
        }

        /// <summary>
        /// The setter validates, moves the registration from the old definition to the new one,
        /// notifies, then raises PartDomainDefinitionChanged.
        /// </summary>
        public DesignPartDomainDefinitionVM PartDomainDefinition 
        {
            get { return m_refPartDomainDefinition; }
            set
            {
                DesignPartDomainDefinitionVM refOldValue = m_refPartDomainDefinition;

                if (ValidatePartDomainDefinitionChange(refOldValue, value))
                {
                    m_refPartDomainDefinition = value;
                    HandlePartDomainDefinitionChanged(refOldValue, m_refPartDomainDefinition);
                    NotifyPropertyChanged("PartDomainDefinition");
                    RaisePartDomainDefinitionChanged(refOldValue, m_refPartDomainDefinition);
                }
            }
        }

        #endregion

        #region Events

        public event IFWPropertyChangedEventHandler<DesignPartDomainDefinitionVM> PartDomainDefinitionChanged;
        protected void RaisePartDomainDefinitionChanged(DesignPartDomainDefinitionVM refOldValue, DesignPartDomainDefinitionVM refNewValue)
        {
            if (PartDomainDefinitionChanged != null)
                PartDomainDefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignPartDomainDefinitionVM>(refOldValue, refNewValue));
        }

        #endregion

        #region Constructor

        /// <summary>
        /// .ctor
        /// </summary>
        public DesignRemoteAssetDefinitionVM(IIFWServicesLocator refServicesLocator, RemoteAssetModel refAssetModel)
            : base(refServicesLocator, refAssetModel)
        {
        }

        #endregion

        #region Context data

        /// <summary>
        /// Reference inequality, so assigning the same definition again triggers no registration or
        /// events.
        /// </summary>
        protected virtual bool ValidatePartDomainDefinitionChange(DesignPartDomainDefinitionVM refOldValue, DesignPartDomainDefinitionVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandlePartDomainDefinitionChanged(DesignPartDomainDefinitionVM refOldValue, DesignPartDomainDefinitionVM refNewValue)
        {
            if (refOldValue != null) UnregisterPartDefinition(refOldValue);
            if (refNewValue != null) RegisterPartDefinition(refNewValue);
        }

        #endregion

        #region Model

        /// <summary>
        /// The base handling runs before the domain definition is touched. When switching from one
        /// id to another, the old definition is cleared (and unregistered) before the new lookup
        /// registers the result.
        /// </summary>
        protected override void HandleRuntimeInstanceIdChanged(object refOldValue, object refNewValue)
        {
            base.HandleRuntimeInstanceIdChanged(refOldValue, refNewValue);

            if (refOldValue != null) 
            {
                PartDomainDefinition = null;
            }

            if (refNewValue != null)
            {
                // The domain name is read at this moment; a null name is passed to GetDomainInfos
                // as is.
                PartDomainDefinition = m_refPlayerPerspective.DesignPartsLibrary.GetDomainInfos(DomainComponentName);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A null domain definition, for example when the lookup found nothing, keeps the asset
        /// from consolidating.
        /// </summary>
        protected override bool IsReadyForConsolidation()
        {
            return Model != null && base.IsReadyForConsolidation() && PartDomainDefinition != null;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Adds nothing to the base disposal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}

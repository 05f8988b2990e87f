using SellaNex.Composer.Common.Interfaces.Editors;
using SellaNex.Composer.Extensibility;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Design-time view of a shared service contract; tracks the contract's domain and keeps the
    /// matching domain part definition registered.
    /// </summary>
    public class DesignLocalSharedContractDefinitionVM : DesignLocalCompositeDefinitionVM
    {
        #region Domain

        /// <summary>
        /// Gets the domain component name
        /// </summary>
        public string DomainComponentName
        {
            get
            {
                string component = null;

                // Model is assumed to be a ContractModel; any other CompositeModel would throw
                // here.
                if (Model != null && ((Model as ContractModel).Domain != null))
                {
                    // Retrieve the domain name
                    component = (Model as ContractModel).Domain;
                }

                return component;
            }
        }

        // part associated to domain
        protected DesignPartDomainDefinitionVM m_refPartDomainDefinition;
        /// <summary>
        /// Part definition source of runtime instance
        /// </summary>
        public DesignPartDomainDefinitionVM PartDomainDefinition
        {
            get
            { return m_refPartDomainDefinition; }
            set
            {
                DesignPartDomainDefinitionVM refOldValue = m_refPartDomainDefinition;

                // Only a real change goes through, so registering and notifying happen once per
                // distinct value.
                if (ValidatePartDomainDefinitionChange(refOldValue, value))
                {
                    m_refPartDomainDefinition = value;

                    HandlePartDomainDefinitionChanged(refOldValue, m_refPartDomainDefinition);

                    NotifyPropertyChanged("PartDomainDefinition");
                    RaisePartDomainDefinitionChanged(refOldValue, m_refPartDomainDefinition);
                }
            }
        }

        /// <summary>
        /// Raised when property PartDomainDefinition changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignPartDomainDefinitionVM> PartDomainDefinitionChanged;
        protected void RaisePartDomainDefinitionChanged(DesignPartDomainDefinitionVM refOldValue, DesignPartDomainDefinitionVM refNewValue)
        {
            if (PartDomainDefinitionChanged != null)
                PartDomainDefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignPartDomainDefinitionVM>(refOldValue, refNewValue));
        }
        #endregion
        #region Constructors
        public DesignLocalSharedContractDefinitionVM(IIFWServicesLocator refServicesLocator, ContractModel refModel)
            : base(refServicesLocator, refModel)
        {
        }

        #endregion

        #region Domain handling

        // last modifed domain associated to definition. 
        // Used to know wether Domain has changed before setting PartDomainDefinition.
        protected string m_strLastUpdatedDomainName;

        /// <summary>
        /// manage modification of model domain
        /// update definition domain
        /// </summary>
        protected void OnModelDomainChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            // The domain name is reread from the model rather than from the event arguments, so
            // the stored name matches what IsReadyForConsolidation compares against.
            if (!string.IsNullOrEmpty(args.NewValue))
            {
                m_strLastUpdatedDomainName = DomainComponentName;
                this.PartDomainDefinition =
                    m_refPlayerPerspective.DesignPartsLibrary.GetDomainInfos(m_strLastUpdatedDomainName);
            }
            else
            {
                // An empty domain is treated like no domain: the part definition is cleared and
                // unregistered.
                m_strLastUpdatedDomainName = null;
                this.PartDomainDefinition = null;
            }
        }
        #endregion
        #region DesignPartDefinition handling
        /// <summary>
        /// Method that is called  every time a call to set PartDomainDefinition is done
        /// Call to setter start here
        /// </summary>
        /// <param name="refOldValue">value in definition</param>
        /// <param name="refRequestedValue">value that is set by setter</param>
        /// <returns>true if changes must be reported</returns>
        protected virtual bool ValidatePartDomainDefinitionChange(DesignPartDomainDefinitionVM refOldValue, DesignPartDomainDefinitionVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Method that is called only if PartDomainDefinition changes
        /// </summary>
        protected virtual void HandlePartDomainDefinitionChanged(DesignPartDomainDefinitionVM refOldValue, DesignPartDomainDefinitionVM refNewValue)
        {
            // Unregister first so at most one domain part definition is attached to this
            // definition at a time.
            if (refOldValue != null)
                UnregisterPartDefinition(refOldValue);

            if (refNewValue != null)
                RegisterPartDefinition(refNewValue);
        }
        #endregion

        protected override void HandleModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            base.HandleModelChanged(refOldValue, refNewValue);
            // The base has already switched the runtime instance; here the domain part and the old
            // model's DomainChanged subscription are dropped.
            if (refOldValue != null)
            {
                m_strLastUpdatedDomainName = null;
                this.PartDomainDefinition = null;

                (refOldValue as ContractModel).DomainChanged -= OnModelDomainChanged;
            }

            if (refNewValue != null)
            {
                (refNewValue as ContractModel).DomainChanged += OnModelDomainChanged;

                // The domain is resolved immediately because DomainChanged fires only on later
                // changes.
                m_strLastUpdatedDomainName = DomainComponentName;
                this.PartDomainDefinition = m_refPlayerPerspective.DesignPartsLibrary.GetDomainInfos(m_strLastUpdatedDomainName);
            }
        }
        /// <summary>
        /// Also requires a resolved domain part whose name still matches the model's current
        /// domain, so a stale lookup is not consolidated.
        /// </summary>
        protected override bool IsReadyForConsolidation()
        {
            // For static: runtime instance linked to the model once the model has been completely loaded
            // For templates: Model is linked once the runtime instance exists

            return (Model != null && base.IsReadyForConsolidation() && PartDomainDefinition != null
                && m_strLastUpdatedDomainName == DomainComponentName);
        }

        protected override IPropertiesSectionEditor GetGeneralSectionEditor()
        {
            // Shared contracts always get a general section, where the base class returns none.
            return new GeneralExternalAssetSectionEditorVM();
        }
    }
}

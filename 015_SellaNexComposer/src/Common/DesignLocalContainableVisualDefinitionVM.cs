/*
 * Maintains the part container definition for a visual that sits inside a collection, found from
 * the collection view name and the container slot that hold its runtime instance. When the runtime
 * instance id changes, HandleRuntimeInstanceIdChanged moves the container-change callback from the
 * old id to the new one and passes the container info to UpdateContainerInterfaceInfos. That
 * method sets ParentCollectionViewName and ContainerName, then calls
 * UpdatePartContainerDefinition, which looks up the definition and stores it through the
 * PartContainerDefinition setter. The setter unregisters the previous definition and registers the
 * new one. The names recorded at lookup time let IsReadyForConsolidation reject a definition that
 * no longer matches the current names.
 */
namespace SellaNex.Composer.Common
{
    using SellaNex.MVVM.ViewModel;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.Composer.Extensibility;
    using SellaNex.Composer.Wrapper;
    using SellaNex.Composer.Common.Interfaces.Editors;
    using SellaNex.Composer.Common.Interfaces.Services;
    using SellaNex.Presentation.Model.Visuals;
    using SellaNex.Presentation.Model.Common;
    
    /// <summary>
    /// Represents the Design Containable visual definition, that is contained in a collection
    /// </summary>
    /// <remarks>
    /// based on the fact the visuals apply disregarding which collection views (because of the item template)
    /// </remarks>
    public abstract class DesignLocalContainableVisualDefinitionVM : DesignLocalVisualDefinitionVM
    {
        #region Members

        /// <summary>
        /// Backing field of PartContainerDefinition; write it only through the property so every
        /// registered definition is unregistered when replaced.
        /// </summary>
        protected DesignPartContainerDefinitionVM m_refPartContainerDefinition;

        // Stores the parent collection view name used for the last part container definition lookup.
        protected string m_strLastUpdatedParentCollectionViewName;
        // Stores the container name used for the last part container definition lookup.
        protected string m_strLastUpdatedContainerName;

        #endregion

        #region Properties

        /// <summary>
        /// Represents used definition of the parent collection view
        /// </summary>
        public string ParentCollectionViewName { get; protected set; }
        /// <summary>
        /// Represents the container name in the parent collection view
        /// </summary>
        public string ContainerName { get; protected set; }

        /// <summary>
        /// The setter runs four steps in order: validate, unregister the old definition and
        /// register the new one, send the property notification, then raise
        /// PartContainerDefinitionChanged with both values. Handlers therefore see the field and
        /// the registrations already updated.
        /// </summary>
        public DesignPartContainerDefinitionVM PartContainerDefinition 
        {
            get { return m_refPartContainerDefinition; }
            set
            {
                DesignPartContainerDefinitionVM refOldValue = m_refPartContainerDefinition;

                // By default only a different reference passes, so assigning the current
                // definition again registers nothing twice and raises no events.
                if (ValidatePartContainerDefinitionChange(refOldValue, value))
                {
                    m_refPartContainerDefinition = value;
                    HandlePartContainerDefinitionChanged(refOldValue, m_refPartContainerDefinition);
                    NotifyPropertyChanged("PartContainerDefinition");
                    RaisePartContainerDefinitionChanged(refOldValue, m_refPartContainerDefinition);
                }
            }
        }

        #endregion

        #region Events

        public event IFWPropertyChangedEventHandler<DesignPartContainerDefinitionVM> PartContainerDefinitionChanged;
        /// <summary>
        /// Does nothing when no handler is attached; otherwise passes the old and new definitions,
        /// either of which may be null.
        /// </summary>
        protected void RaisePartContainerDefinitionChanged(DesignPartContainerDefinitionVM refOldValue, DesignPartContainerDefinitionVM refNewValue)
        {
            if (PartContainerDefinitionChanged != null)
                PartContainerDefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignPartContainerDefinitionVM>(refOldValue, refNewValue));
        }

        #endregion

        #region Constructor

        /// <summary>
        /// .ctor
        /// </summary>
        public DesignLocalContainableVisualDefinitionVM(IIFWServicesLocator refServicesLocator, ContainableVisualModel refModel)
            : base(refServicesLocator, refModel)
        {
        }

        #endregion

        #region Methods

        #region Containment

        /// <summary>
        /// Callback of container change
        /// </summary>
        public void OnContainerChanged(object refContainableCompositeId, WrapperInstanceContainer? refInstanceContainer)
        {
            // The composite id argument is not used; a null container clears both names and the
            // definition.
            UpdateContainerInterfaceInfos(refInstanceContainer);
        }

        #endregion

        #region Model

        /// <summary>
        /// The callback is unbound from the old id and the container data is cleared before the
        /// base handler runs, so the old part container definition is unregistered first. The new
        /// id is bound and read only after the base handler has run.
        /// </summary>
        protected override void HandleRuntimeInstanceIdChanged(object refOldValue, object refNewValue)
        {
            if (refOldValue != null)
            {
                m_refPlayerPerspective.PlayerWrapper.UnbindFromContainerChanged(refOldValue, OnContainerChanged);
                UpdateContainerInterfaceInfos(null);
            }

            base.HandleRuntimeInstanceIdChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                m_refPlayerPerspective.PlayerWrapper.BindToContainerChanged(refNewValue, OnContainerChanged);
                // After binding, the current container info is read directly instead of waiting
                // for a callback, so the names and the definition are filled at once.
                UpdateContainerInterfaceInfos(m_refPlayerPerspective.PlayerWrapper.GetCompositeContainerInfo(refNewValue));
            }
        }

        #endregion

        #region Section editors

        /// <summary>
        /// Get the secondary section editor
        /// </summary>
        /// <returns>If a container section is available, returns a container section editor, otherwise returns null</returns>
        protected override IPropertiesSectionEditor GetSecondarySectionEditor()
        {
            // Without a design library or a runtime instance, no container section is offered and
            // null is returned.
            if (m_refPlayerPerspective.DesignLibrary != null && RuntimeInstanceId != null)
            {
                IContainerSectionDefinition refSectionDefinition = m_refPlayerPerspective.DesignLibrary.GetCompositeDesignInfoProperties<IContainerSectionDefinition>(this);
                if (refSectionDefinition != null)
                {
                    return refSectionDefinition.CreateSection();
                }
            }

            return null;
        }

        #region Triggers, actions

        /// <summary>
        /// If the base step leaves the default category "Triggers" and the parent node is a
        /// collection, the category becomes the name of the parent collection's part view
        /// definition. For example, an item in a collection whose part view definition is named
        /// "Gallery" gets its triggers grouped under "Gallery".
        /// </summary>
        protected override void ConsolidateTriggerCategoryName(DesignTriggerDefinitionVM refTriggerDefinition)
        {
            base.ConsolidateTriggerCategoryName(refTriggerDefinition);

            if (refTriggerDefinition.Category == "Triggers" && Model.ParentNode is CollectionModel)
            {
                // In case of no category name, set it to the parent collection view part definition part friendly name
                DesignLocalCollectionDefinitionVM l_refParentCollectionDefinition = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition(Model.ParentNode as CollectionModel, "DLCVD_CTCN") as DesignLocalCollectionDefinitionVM;

                if (l_refParentCollectionDefinition.PartViewDefinition != null)
                {
                    refTriggerDefinition.Category = l_refParentCollectionDefinition.PartViewDefinition.Name;
                }

                // Releases the reference taken by GetDesignCompositeDefinition under the same key,
                // "DLCVD_CTCN". It runs whether or not the category was changed.
                l_refParentCollectionDefinition.RemoveReference("DLCVD_CTCN");
            }
        }

        /// <summary>
        /// Same fallback as for triggers, applied to the default "Actions" category, with its own
        /// reference key, "DLCVD_CACN".
        /// </summary>
        protected override void ConsolidateActionCategoryName(DesignActionDefinitionVM refActionDefinition)
        {
            base.ConsolidateActionCategoryName(refActionDefinition);

            if (refActionDefinition.Category == "Actions" && Model.ParentNode is CollectionModel)
            {
                // In case of no category name, set it to the parent collection view part definition part friendly name
                DesignLocalCollectionDefinitionVM l_refParentCollectionDefinition = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition(Model.ParentNode as CollectionModel, "DLCVD_CACN") as DesignLocalCollectionDefinitionVM;

                if (l_refParentCollectionDefinition.PartViewDefinition != null)
                {
                    refActionDefinition.Category = l_refParentCollectionDefinition.PartViewDefinition.Name;
                }

                l_refParentCollectionDefinition.RemoveReference("DLCVD_CACN");
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Update container data informations from WrapperInstanceContainer
        /// </summary>
        protected void UpdateContainerInterfaceInfos(WrapperInstanceContainer? refWrapperContainer)
        {
            // A null container clears both names, so a visual that is no longer contained loses
            // its part container definition.
            if (refWrapperContainer.HasValue)
            {
                // Update container data informations from WrapperInstanceContainer values
                ParentCollectionViewName = refWrapperContainer.Value.CollectionViewName;
                ContainerName = refWrapperContainer.Value.Container;
            }
            else
            {
                ParentCollectionViewName = null;
                ContainerName = null;
            }

            // The definition is recomputed on every call, including when both names are unchanged.
            UpdatePartContainerDefinition();
        }

        /// <summary>
        /// Only ParentCollectionViewName must be set for the lookup, so a null ContainerName is
        /// still passed to GetContainerInfos. The names used are kept so that later changes to them
        /// can be detected.
        /// </summary>
        protected void UpdatePartContainerDefinition()
        {
            if (Model != null && RuntimeInstanceId != null && ParentCollectionViewName != null)
            {
                m_strLastUpdatedParentCollectionViewName = ParentCollectionViewName;
                m_strLastUpdatedContainerName = ContainerName;
                PartContainerDefinition = m_refPlayerPerspective.DesignPartsLibrary.GetContainerInfos(ParentCollectionViewName, ContainerName);
            }
            else
            {
                // Clearing the recorded names together with the definition keeps
                // IsReadyForConsolidation false until a new lookup succeeds.
                m_strLastUpdatedParentCollectionViewName = null;
                m_strLastUpdatedContainerName = null;
                PartContainerDefinition = null;
            }
        }

        /// <summary>
        /// Ready only when a definition exists and was looked up with the current names. For
        /// example, if ContainerName changed from "Default" to "Header" after the last lookup, this
        /// returns false until UpdatePartContainerDefinition runs again.
        /// </summary>
        protected override bool IsReadyForConsolidation()
        {
            return Model != null && base.IsReadyForConsolidation() && PartContainerDefinition != null && m_strLastUpdatedParentCollectionViewName == ParentCollectionViewName && m_strLastUpdatedContainerName == ContainerName;
        }

        /// <summary>
        /// Uses the current ContainerName, which is null when the visual has no container.
        /// </summary>
        public bool IsContainerPropertyInVariation(string strPropertyName)
        {
            return m_refPlayerPerspective.PlayerWrapper.IsContainerPropertyInVariation(ContainerName, strPropertyName);
        }

        #endregion

        #region Context data

        /// <summary>
        /// Overrides can return false to refuse a new definition; the setter then leaves the field,
        /// the registrations and the events untouched.
        /// </summary>
        protected virtual bool ValidatePartContainerDefinitionChange(DesignPartContainerDefinitionVM refOldValue, DesignPartContainerDefinitionVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// The old definition is unregistered before the new one is registered, and a null on
        /// either side is skipped.
        /// </summary>
        protected virtual void HandlePartContainerDefinitionChanged(DesignPartContainerDefinitionVM refOldValue, DesignPartContainerDefinitionVM refNewValue)
        {
            if (refOldValue != null) UnregisterPartDefinition(refOldValue);
            if (refNewValue != null) RegisterPartDefinition(refNewValue);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The argument is ignored here and "Default" is always returned; overrides may choose by
        /// collection view.
        /// </summary>
        public virtual string GetDefaultContainerForCollection(string strCollectionViewName)
        {
            return "Default";
        }

        #endregion
    }
}

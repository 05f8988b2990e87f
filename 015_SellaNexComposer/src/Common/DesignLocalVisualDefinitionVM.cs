/*
 * Resolves and keeps registered the part view definition for an asset, collection or screen model,
 * looked up by the model's visual name. When the model changes, HandleModelChanged moves the
 * VisualChanged subscription to the new model and looks the definition up again; later visual
 * changes arrive through OnModelVisualChanged. Both paths store the visual name used for the
 * lookup, which IsReadyForConsolidation compares with the current VisualName. The
 * PartViewDefinition setter unregisters the replaced definition, registers the new one and raises
 * notifications. A double-click on the scene runs the command that the design library supplies for
 * this composite.
 */
namespace SellaNex.Composer.Common
{
    using SellaNex.MVVM.ViewModel;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.Composer.Extensibility;
    using SellaNex.Composer.Common.Interfaces.Editors;
    using SellaNex.Presentation.Model.Visuals;
    using SellaNex.Presentation.Model.Common;

    /// <summary>
    /// This class represents the visual definition. A visual definition is any asset, collection or screen.
    /// It consolidates VisualModel informations with VisualPartDefinition and VisualContainerPartDefinition informations 
    /// </summary>
    public abstract class DesignLocalVisualDefinitionVM : DesignLocalCompositeDefinitionVM
    {
        #region Members

        /// <summary>
        /// Backing field of PartViewDefinition; change it only through the property so the part
        /// definition registrations stay paired.
        /// </summary>
        protected DesignPartViewDefinitionVM m_refPartViewDefinition;

        // Stores the visual name used for the last part view definition lookup.
        protected string m_strLastUpdatedVisualName;

        #endregion

        #region Properties

        #region Model

        /// <summary>
        /// Get the visual name of Model
        /// </summary>
        public string VisualName
        {
            // A null, empty or whitespace Visual falls back to GetDefaultVisual, which returns
            // null in this class. For example, a model whose Visual is "  " yields the subclass
            // default, or null here.
            get
            {
                string strVisualName = null;

                if (Model != null)
                {
                    strVisualName = (Model as VisualModel).Visual;
                }

                if (string.IsNullOrWhiteSpace(strVisualName)) strVisualName = GetDefaultVisual();

                return strVisualName;
            }
        }

        #endregion

        /// <summary>
        /// Same sequence as the other definition setters: validate, unregister the old definition
        /// and register the new one, notify, then raise PartViewDefinitionChanged.
        /// </summary>
        public DesignPartViewDefinitionVM PartViewDefinition 
        {
            get { return m_refPartViewDefinition; }
            set
            {
                DesignPartViewDefinitionVM refOldValue = m_refPartViewDefinition;

                if (ValidatePartViewDefinitionChange(refOldValue, value))
                {
                    m_refPartViewDefinition = value;
                    HandlePartViewDefinitionChanged(refOldValue, m_refPartViewDefinition);
                    NotifyPropertyChanged("PartViewDefinition");
                    RaisePartViewDefinitionChanged(refOldValue, m_refPartViewDefinition);
                }
            }
        }

        #endregion

        #region Events

        public event IFWPropertyChangedEventHandler<DesignPartViewDefinitionVM> PartViewDefinitionChanged;
        protected void RaisePartViewDefinitionChanged(DesignPartViewDefinitionVM refOldValue, DesignPartViewDefinitionVM refNewValue)
        {
            if (PartViewDefinitionChanged != null)
                PartViewDefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignPartViewDefinitionVM>(refOldValue, refNewValue));
        }

        #endregion

        #region Constructor

        /// <summary>
        /// .ctor
        /// </summary>
        public DesignLocalVisualDefinitionVM(IIFWServicesLocator refServicesLocator, VisualModel refModel)
            : base(refServicesLocator, refModel)
        {
        }

        #endregion

        #region Event Handling

        // Called when the visual of the visual model changed
        protected virtual void OnModelVisualChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            // A null new value clears the definition without consulting GetDefaultVisual. An empty
            // but non-null value goes through the lookup, where VisualName may substitute the
            // default.
            if (args.NewValue != null)
            {
                // The out argument records the name actually looked up, for
                // IsReadyForConsolidation.
                PartViewDefinition = GetPartViewDefinition(out m_strLastUpdatedVisualName);
            }
            else
            {
                m_strLastUpdatedVisualName = null;
                PartViewDefinition = null;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The out name is assigned before any checks, so the caller records it even when null is
        /// returned. The lookup is chosen by model type: asset, collection or space; any other type
        /// returns null.
        /// </summary>
        protected DesignPartViewDefinitionVM GetPartViewDefinition(out string strVisualName)
        {
            strVisualName = VisualName;

            if (Model != null && strVisualName != null)
            {
                if (Model is AssetModel)
                {
                    return m_refPlayerPerspective.DesignPartsLibrary.GetAssetViewInfos(strVisualName);
                }
                else if (Model is CollectionModel)
                {
                    return m_refPlayerPerspective.DesignPartsLibrary.GetCollectionViewInfos(strVisualName);
                }
                else if (Model is SpaceModel)
                {
                    return m_refPlayerPerspective.DesignPartsLibrary.GetScreenViewInfos(strVisualName);
                }
            }

            return null;
        }

        #region Model

        /// <summary>
        /// The old model's definition is cleared and its handler detached before the new model is
        /// hooked, so only one model's VisualChanged is handled at a time. The new definition is
        /// looked up immediately instead of waiting for a visual change.
        /// </summary>
        protected override void HandleModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            base.HandleModelChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                m_strLastUpdatedVisualName = null;
                PartViewDefinition = null;
                (refOldValue as VisualModel).VisualChanged -= OnModelVisualChanged;
            }

            if (refNewValue != null)
            {
                (refNewValue as VisualModel).VisualChanged += OnModelVisualChanged;
                PartViewDefinition = GetPartViewDefinition(out m_strLastUpdatedVisualName);
            }
        }

        #endregion

        #region Section editors

        /// <summary>
        /// Every visual gets the same general section editor.
        /// </summary>
        protected override IPropertiesSectionEditor GetGeneralSectionEditor()
        {
            return new GeneralVisualSectionEditorVM();
        }

        #endregion

        #region Actions on composite definition

        /// <summary>
        /// Returns true only when the design library supplies an action that can execute for this
        /// definition; otherwise returns false and does nothing.
        /// </summary>
        public virtual bool HandleDoubleClickedOnScene()
        {
            IDesignCompositeDefinitionInfos refPartDefinitionInfos = m_refPlayerPerspective.DesignLibrary.GetCompositeDesignInfoProperties<IDesignCompositeDefinitionInfos>(this);
            if (refPartDefinitionInfos != null)
            {
                IFWDelegateCommand refAction = refPartDefinitionInfos.GetDoubleClickedOnSceneAction();
                if (refAction != null && refAction.CanExecute(this))
                {
                    refAction.Execute(this);
                    return true;
                }
            }

            return false;
        }

        #endregion

        #endregion

        #region Helpers

        /// <summary>
        /// Override to supply a visual name when the model has none.
        /// </summary>
        protected virtual string GetDefaultVisual()
        {
            return null;
        }

        /// <summary>
        /// Ready only when a definition exists and was resolved for the current VisualName; a name
        /// changed since the lookup makes this false.
        /// </summary>
        protected override bool IsReadyForConsolidation()
        {
            return Model != null && base.IsReadyForConsolidation() && PartViewDefinition != null && m_strLastUpdatedVisualName == VisualName;
        }

        #endregion

        #region Context data

        /// <summary>
        /// Reference inequality by default; overrides can veto a change.
        /// </summary>
        protected virtual bool ValidatePartViewDefinitionChange(DesignPartViewDefinitionVM refOldValue, DesignPartViewDefinitionVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Unregister before register; null values are skipped on either side.
        /// </summary>
        protected virtual void HandlePartViewDefinitionChanged(DesignPartViewDefinitionVM refOldValue, DesignPartViewDefinitionVM refNewValue)
        {
            if (refOldValue != null) UnregisterPartDefinition(refOldValue);
            if (refNewValue != null) RegisterPartDefinition(refNewValue);
        }

        #endregion
    }
}

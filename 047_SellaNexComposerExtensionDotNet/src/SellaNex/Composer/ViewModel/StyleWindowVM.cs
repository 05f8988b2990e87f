/*
 * Backs a fixed-size window where the user builds a new experience style or edits an existing one
 * by tuning three preview assets, one each for the container, control and tool button groups. The
 * constructor resolves services and picks a name. It then groups the stylable properties by
 * category and builds, for each group, a temporary asset model, a runtime view model and a design
 * composite, turning each property found on the composite into an editor under that group's
 * category. Selecting a category marks only its asset's buttons as checked, and checking buttons
 * in a preview selects the matching category; a shared flag stops these two paths from feeding
 * each other. SubmitStyleInfos turns the edited values into a style resource, applies it and
 * updates the settings list, while CancelAllChanges skips that step; both then release the
 * composites, event handlers and registrations made at construction.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Contracts;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Services;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Model.Templates.Asset.Actions;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Style;
using SellaNex.Presentation.Model.Templates;
using SellaNex.Presentation.Model.Templates.Asset;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.ViewModel.Visuals.Asset;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using SellaNex.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using SellaNex.Assets.Medias.AssetViews;

namespace SellaNex.Composer.ViewModel
{
    /// <summary>
    /// The IDataErrorInfo indexer both returns the error text for StyleName and records the failure
    /// in the errors list, which CanExecuteSubmitCommand reads to enable or block submission.
    /// </summary>
    public class StyleWindowVM : WindowContent, IDataErrorInfo
    {
        //*************************************************************************
        #region Fields
        //*************************************************************************

        private const string SC_CONTAINER_BUTTONS = "StWinVM_CRS_Cnt";
        /// <summary>
        /// Together with SC_CONTAINER_BUTTONS, these are the keys under which each temporary asset
        /// is registered with the styles service and its design composite is fetched.
        /// SubmitStyleInfos and CancelAllChanges pass the same key back to RemoveReference and
        /// UnRegisterTemporaryComposite for the matching asset.
        /// </summary>
        private const string SC_CONTROL_BUTTONS = "StWinVM_CRS_Ctrl";
        private const string SC_TOOL_BUTTONS = "StWinVM_CRS_Tools";

        /// <summary>
        /// Locator handed in by the caller. Every service this window uses is resolved through it,
        /// and it is also passed to the models, property actions and editors the window creates.
        /// </summary>
        private IIFWServicesLocator m_refServicesLocator;

        /// <summary>
        /// Starts empty; the constructor always assigns either the given name or a generated one.
        /// </summary>
        protected string m_refStyleName = "";

        /// <summary>
        /// Runtime view models created from the three temporary asset models. Their asset views
        /// raise AreButtonsCheckedChanged, which this class subscribes to in
        /// BindToButtonsChangedEvent.
        /// </summary>
        private AssetVM m_refContainerButtonsAssetViewModel;
        private AssetVM m_refToolButtonsAssetViewModel;
        private AssetVM m_refControlButtonsAssetViewModel;

        /// <summary>
        /// Temporary models built by GetNewExperienceStyleAsset. Their property lists hold the
        /// values being edited and are read back by CreateNewStyleResource when the style is
        /// submitted.
        /// </summary>
        private AssetModel m_refContainerButtonsAssetModel;
        private AssetModel m_refToolButtonsAssetModel;
        private AssetModel m_refControlButtonsAssetModel;

        /// <summary>
        /// Design composites fetched for each model under its key. Their properties supply the
        /// editors shown per category, and each keeps a reference under its key until teardown.
        /// </summary>
        private DesignLocalCompositeVM m_refDesignContainerButtonsAsset;
        private DesignLocalCompositeVM m_refDesignToolButtonsAsset;
        private DesignLocalCompositeVM m_refDesignControlButtonsAsset;

        /// <summary>
        /// True when the window was opened with an existing style name. In that case the
        /// duplicate-name check is skipped, and submitting updates the matching style resource
        /// instead of adding one.
        /// </summary>
        protected bool m_bIsEditing = false;

        /// <summary>
        /// Window-level editor map exposed by EditorsToSubCategoryMap; the editors built for each
        /// category are kept in that StyleCategoryVM's own map instead.
        /// </summary>
        protected Dictionary<string, List<NamedValueViewForEditionVM>> m_mapEditorsToSubCategory = new Dictionary<string, List<NamedValueViewForEditionVM>>();
        /// <summary>
        /// Names of properties that currently fail validation. The indexer adds a name at most once
        /// and removes it when the value passes; an empty list enables submission.
        /// </summary>
        private List<string> errors = new List<string>();
        #endregion
        //**************************************************************

        //*************************************************************************
        #region Properties
        //*************************************************************************
        public IIFWServicesLocator ServicesLocator
        {
            get
            {
                return m_refServicesLocator;
            }
            private set { m_refServicesLocator = value; }
        }

        /// <summary>
        /// Notifies on every assignment, even when the same value is set again.
        /// </summary>
        public virtual string StyleName
        {
            get { return m_refStyleName; }
            set
            {
                m_refStyleName = value;
                NotifyPropertyChanged("StyleName");
            }
        }

        /// <summary>
        /// Raises the change notification only when a different dictionary instance is assigned;
        /// changes made inside the current dictionary are not announced.
        /// </summary>
        public virtual Dictionary<string, List<NamedValueViewForEditionVM>> EditorsToSubCategoryMap
        {
            get { return m_mapEditorsToSubCategory; }
            set
            {
                Dictionary<string, List<NamedValueViewForEditionVM>> refOldValue = m_mapEditorsToSubCategory;
                if (refOldValue != value)
                {

                    m_mapEditorsToSubCategory = value;
                    NotifyPropertyChanged("EditorsToSubCategoryMap");
                }
            }
        }

        public AssetVM ContainerButtonsAssetViewModel
        {
            get { return m_refContainerButtonsAssetViewModel; }
            private set { m_refContainerButtonsAssetViewModel = value; }
        }

        public AssetVM ToolButtonsAssetViewModel
        {
            get { return m_refToolButtonsAssetViewModel; }
            private set
            {
                m_refToolButtonsAssetViewModel = value;
            }
        }

        public AssetVM ControlButtonsAssetViewModel
        {
            get { return m_refControlButtonsAssetViewModel; }
            private set
            {
                m_refControlButtonsAssetViewModel = value;
            }
        }

        public AssetModel ContainerButtonsAssetModel
        {
            get { return m_refContainerButtonsAssetModel; }
            private set { m_refContainerButtonsAssetModel = value; }
        }

        public AssetModel ToolButtonsAssetModel
        {
            get { return m_refToolButtonsAssetModel; }
            private set { m_refToolButtonsAssetModel = value; }
        }

        public AssetModel ControlButtonsAssetModel
        {
            get { return m_refControlButtonsAssetModel; }
            private set { m_refControlButtonsAssetModel = value; }
        }

        public DesignLocalCompositeVM DesignContainerButtonsAsset
        {
            get { return m_refDesignContainerButtonsAsset; }
            private set { m_refDesignContainerButtonsAsset = value; }
        }

        public DesignLocalCompositeVM DesignToolButtonsAsset
        {
            get { return m_refDesignToolButtonsAsset; }
            private set { m_refDesignToolButtonsAsset = value; }
        }

        public DesignLocalCompositeVM DesignControlButtonsAsset
        {
            get { return m_refDesignControlButtonsAsset; }
            private set { m_refDesignControlButtonsAsset = value; }
        }

        /// <summary>
        /// Set once by the constructor from whether a style name was supplied; it notifies on every
        /// assignment.
        /// </summary>
        public bool IsEditing
        {
            get { return m_bIsEditing; }
            set
            {
                m_bIsEditing = value;
                NotifyPropertyChanged("IsEditing");
            }
        }

        /// <summary>
        /// Filled by RetrieveCustomizableProperties with at most one category per name, in the
        /// order container, control, tool, and only for groups that have stylable properties and a
        /// design composite.
        /// </summary>
        private IFWObservableCollection<StyleCategoryVM> m_refDisplayedCategories = null;
        public IFWObservableCollection<StyleCategoryVM> DisplayedCategories
        {
            get 
            {
                return m_refDisplayedCategories;
            }
            set
            {
                if (m_refDisplayedCategories != value)
                {
                    m_refDisplayedCategories = value;
                    NotifyPropertyChanged("DisplayedCategories");
                }
            }
        }

        private StyleCategoryVM m_refSelectedCategory;
        /// <summary>
        /// The handler runs before PropertyChanged is raised, so the AreButtonsChecked values
        /// already match the new selection when listeners react. Assigning the same instance does
        /// nothing.
        /// </summary>
        public StyleCategoryVM SelectedCategory
        {
            get { return m_refSelectedCategory; }
            set
            {
                StyleCategoryVM refOldValue = m_refSelectedCategory;
                if (m_refSelectedCategory != value)
                {
                    m_refSelectedCategory = value;
                    HandleSelectedCategoryChanged(refOldValue, m_refSelectedCategory);
                    NotifyPropertyChanged("SelectedCategory");
                }
            }
        }

        /// <summary>
        /// Set while this class writes AreButtonsChecked values itself. The three
        /// OnXxxAreButtonsCheckedChanged handlers ignore notifications while it is true, so a write
        /// made in response to a selection does not start another selection change.
        /// </summary>
        private bool bIgnoreCategoryChanges = false;
        /// <summary>
        /// Makes the newly selected category's preview the only one with AreButtonsChecked set to
        /// "True". For example, selecting the control buttons category writes False to the
        /// container asset, True to the control asset and False to the tool asset.
        /// </summary>
        private void HandleSelectedCategoryChanged(StyleCategoryVM refOldValue, StyleCategoryVM refNewValue)
        {
            // Does nothing until all three asset models exist; CreateTemporaryAsset builds all
            // three before any category is selected.
            if (ContainerButtonsAssetModel == null || ControlButtonsAssetModel == null || ToolButtonsAssetModel == null)
            {
                return;
            }

            bIgnoreCategoryChanges = true;
            // A null selection changes no property, so the three assets keep their last values.
            if (refNewValue != null)
            {
                // AreButtonsChecked is the property GetNewExperienceStyleAsset adds to every
                // asset; it is looked up by name on each model.
                PropertyModel displayProperty = ContainerButtonsAssetModel.Properties.Where(property => property.Name == "AreButtonsChecked").FirstOrDefault();
                PropertyModel controlProperty = ControlButtonsAssetModel.Properties.Where(property => property.Name == "AreButtonsChecked").FirstOrDefault();
                PropertyModel toolProperty = ToolButtonsAssetModel.Properties.Where(property => property.Name == "AreButtonsChecked").FirstOrDefault();

                if (displayProperty == null || controlProperty == null || toolProperty == null)
                {
                    return;
                }

                // A category whose name matches none of the three titles leaves all three values
                // as they were. A fresh ValuePropertyValueModel is assigned each time rather than
                // changing the existing value object.
                if (refNewValue.Name == PropertyPanelRational.TITLE_DISPLAY_BUTTON)
                {
                    // displayed composite is the Container buttons asset
                    displayProperty.Value = new ValuePropertyValueModel() { ExplicitValue = "True" };
                    controlProperty.Value = new ValuePropertyValueModel() { ExplicitValue = "False" };
                    toolProperty.Value = new ValuePropertyValueModel() { ExplicitValue = "False" };
                }
                else if (refNewValue.Name == PropertyPanelRational.TITLE_CONTROL_BUTTONS)
                {
                    // displayed composite is the Control buttons asset
                    displayProperty.Value = new ValuePropertyValueModel() { ExplicitValue = "False" };
                    controlProperty.Value = new ValuePropertyValueModel() { ExplicitValue = "True" };
                    toolProperty.Value = new ValuePropertyValueModel() { ExplicitValue = "False" };
                }
                else if (refNewValue.Name == PropertyPanelRational.TITLE_TOOL_BUTTONS)
                {
                    // displayed composite is the Tool buttons asset
                    displayProperty.Value = new ValuePropertyValueModel() { ExplicitValue = "False" };
                    controlProperty.Value = new ValuePropertyValueModel() { ExplicitValue = "False" };
                    toolProperty.Value = new ValuePropertyValueModel() { ExplicitValue = "True" };
                }
            }
            // Cleared so later notifications from the preview views reach the handlers again.
            bIgnoreCategoryChanges = false;
        }

        /// <summary>
        /// Set at most once, by the first design composite examined in
        /// RetrieveCustomizableProperties that has the simulated background property; later
        /// composites are not searched.
        /// </summary>
        private NamedValueViewForEditionVM m_refSimulatedBackgroundEditor = null;
        public NamedValueViewForEditionVM SimulatedBackgroundEditor
        {
            get { return m_refSimulatedBackgroundEditor; }
            set
            {
                if (m_refSimulatedBackgroundEditor != value)
                {
                    m_refSimulatedBackgroundEditor = value;
                    NotifyPropertyChanged("SimulatedBackgroundEditor");
                }
            }
        }

        #region HasHelp
        /// <summary>
        /// HasHelp and IsHelpVisible follow the same setter sequence: validate the change, run the
        /// protected hook, raise PropertyChanged, then raise the typed changed event with the old
        /// and new values.
        /// </summary>
        protected bool m_refHasHelp;
        public bool HasHelp
        {
            get { return m_refHasHelp; }
            set
            {
                bool refOldValue = m_refHasHelp;
                // By default only a real change passes, so assigning the current value raises
                // neither notification. A derived class can override ValidateHasHelpChange to
                // reject or allow changes.
                if (ValidateHasHelpChange(refOldValue, value))
                {
                    m_refHasHelp = value;
                    HandleHasHelpChanged(refOldValue, m_refHasHelp);
                    NotifyPropertyChanged("HasHelp");
                    RaiseHasHelpChanged(refOldValue, m_refHasHelp);
                }
            }
        }

        /// <summary>
        /// Carries both the previous and the new value; it is raised after PropertyChanged.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> HasHelpChanged;

        protected void RaiseHasHelpChanged(bool refOldValue, bool refNewValue)
        {
            if (HasHelpChanged != null)
            {
                HasHelpChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Accepts a request only when it differs from the stored value.
        /// </summary>
        protected virtual bool ValidateHasHelpChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Empty hook for derived classes; it runs after the field is updated and before any
        /// notification.
        /// </summary>
        protected virtual void HandleHasHelpChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region IsHelpVisible
        protected bool m_refIsHelpVisible;
        /// <summary>
        /// Same validate, hook, notify and raise sequence as HasHelp, using its own overridable
        /// validator and hook.
        /// </summary>
        public bool IsHelpVisible
        {
            get { return m_refIsHelpVisible; }
            set
            {
                bool refOldValue = m_refIsHelpVisible;
                if (ValidateIsHelpVisibleChange(refOldValue, value))
                {
                    m_refIsHelpVisible = value;
                    HandleIsHelpVisibleChanged(refOldValue, m_refIsHelpVisible);
                    NotifyPropertyChanged("IsHelpVisible");
                    RaiseIsHelpVisibleChanged(refOldValue, m_refIsHelpVisible);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsHelpVisibleChanged;

        protected void RaiseIsHelpVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsHelpVisibleChanged != null)
            {
                IsHelpVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsHelpVisibleChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleIsHelpVisibleChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region TakeSnapshotEvent
        /// <summary>
        /// Raised with the absolute path of the style's .png icon, just before
        /// CreateNewStyleResource checks whether that file exists. Handlers run synchronously, so a
        /// subscriber that writes the file before returning makes it visible to that check.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<string>> TakeSnapshotEvent;

        protected void RaiseTakeSnapshotEvent(string strPath)
        {
            if (TakeSnapshotEvent != null)
            {
                TakeSnapshotEvent(this, new IFWGenericEventArgs<string>(strPath));
            }
        }
        #endregion
        #endregion
        //*************************************************************************

        //*************************************************************************
        #region constructors
        //*************************************************************************
        protected List<NamedValueViewForEditionVM> m_lstNamedValueViews = new List<NamedValueViewForEditionVM>(); // to diposed

        /// <summary>
        /// An empty or omitted strStyleName opens the window for a new style; any other value edits
        /// that style. The steps run in order: services are resolved, the name is chosen,
        /// properties are mapped to categories, and then the preview assets and editors are built.
        /// </summary>
        public StyleWindowVM(IIFWServicesLocator refServiceLocator, PresentationSettingsVM refPresentationSettingsVM, string strStyleName = "")
            : base(WindowType.Normal)
        {
            Title = "CREATE MY STYLE";

            ServicesLocator = refServiceLocator;

            DisplayedCategories = new IFWObservableCollection<StyleCategoryVM>();

            m_refPresentationSettingsVM = refPresentationSettingsVM;

            // Each service is resolved only if registered, and a missing one leaves its field
            // null. MakeUniqueStyleName, MapPropertiesToCategory and CreateNewStyleResource check
            // the styles service for null before using it.
            if (ServicesLocator != null)
            {
                if (ServicesLocator.HasService<IPresentationService>())
                {
                    m_refPresentationService = ServicesLocator.Resolve<IPresentationService>();
                }

                if (ServicesLocator.HasService<IDesignCompositeManager>())
                {
                    m_refDesignCompositeManager = ServicesLocator.Resolve<IDesignCompositeManager>();
                }

                if (ServicesLocator.HasService<ICopyPasteService>())
                {
                    m_refCopyPasteService = ServicesLocator.Resolve<ICopyPasteService>();
                }

                if (ServicesLocator.HasService<IExperienceStylesService>())
                {
                    m_refExperienceStylesService = ServicesLocator.Resolve<IExperienceStylesService>();
                }
            }

            // A non-empty name switches the window into editing mode, which changes both
            // validation and how the resource is saved.
            if (!string.IsNullOrEmpty(strStyleName))
            {
                IsEditing = true;
                StyleName = strStyleName;
            }
            else
            {
                IsEditing = false;
                // Uses the styles service resolved above; for example, with styles "My style" and
                // "My style 1" already present, the new style is named "My style 2".
                StyleName = MakeUniqueStyleName();
            }

            // Must run before CreateTemporaryAsset, because GetNewExperienceStyleAsset and
            // RetrieveCustomizableProperties both read the category map that this call builds.
            MapPropertiesToCategory();

            CreateTemporaryAsset();

            // Fixed width with resizing disabled.
            Width = 920;
            CanResize = false;
        }
        #endregion
        //**************************************************************

        //*************************************************************************
        #region WindowContent overrides
        //*************************************************************************
        /// <summary>
        /// Return true if all fields are valid
        /// </summary>
        protected override bool CanExecuteSubmitCommand(object objArguments)
        {
            // Depends only on the errors recorded by the indexer. Before StyleName has been
            // validated the list is empty, so submission is allowed.
            return errors.Count == 0;
        }
        #endregion
        //*************************************************************************

        //*************************************************************************
        #region Protected methods
        //*************************************************************************
        private Dictionary<string, List<StylableProperty>> m_mapPropertiesToCategory = new Dictionary<string, List<StylableProperty>>();
        /// <summary>
        /// Properties that already have an editor in the category being built.
        /// RetrieveCustomizableProperties resets it on each call, so duplicates are filtered only
        /// within one category.
        /// </summary>
        private List<StylableProperty> m_lstProperties = new List<StylableProperty>();
        private IPresentationService m_refPresentationService;
        private IDesignCompositeManager m_refDesignCompositeManager;
        private ICopyPasteService m_refCopyPasteService;
        private IExperienceStylesService m_refExperienceStylesService;
        private PresentationSettingsVM m_refPresentationSettingsVM;
        /// <summary>
        /// Style current in the presentation when the window opened. It seeds the preview assets,
        /// and in editing mode it supplies values for properties none of the assets carries.
        /// </summary>
        private ExperienceStyleModel m_refPreviousStyle;

        /// <summary>
        /// Rebuilds the map from category title to stylable properties. A category is added only
        /// when the service returns a non-empty list, so a group with no properties gets no editors
        /// and no style properties on its asset. Without the styles service the map stays empty.
        /// </summary>
        private void MapPropertiesToCategory()
        {
            m_mapPropertiesToCategory = new Dictionary<string, List<StylableProperty>>();
            if (m_refExperienceStylesService != null)
            {
                List<StylableProperty> lstCntProperties = m_refExperienceStylesService.GetStylablePropertiesForType(StylablePropertyType.Display);
                if (lstCntProperties != null && lstCntProperties.Any())
                {
                    m_mapPropertiesToCategory[PropertyPanelRational.TITLE_DISPLAY_BUTTON] = lstCntProperties;
                }

                List<StylableProperty> lstControlButtonsProperties = m_refExperienceStylesService.GetStylablePropertiesForType(StylablePropertyType.Control);
                if (lstControlButtonsProperties != null && lstControlButtonsProperties.Any())
                {
                    m_mapPropertiesToCategory[PropertyPanelRational.TITLE_CONTROL_BUTTONS] = lstControlButtonsProperties;
                }

                // The tool buttons category combines two property types into a single list, so its
                // editors and asset properties cover both.
                List<StylableProperty> lstToolButtonsProperties = m_refExperienceStylesService.GetStylablePropertiesForTypes(new List<StylablePropertyType>() { StylablePropertyType.AppMenuProperty, StylablePropertyType.SlidersBarsProperty });
                if (lstToolButtonsProperties != null && lstToolButtonsProperties.Any())
                {
                    m_mapPropertiesToCategory[PropertyPanelRational.TITLE_TOOL_BUTTONS] = lstToolButtonsProperties;
                }
            }
        }

        /// <summary>
        /// Builds the three previews with the undo manager disabled, so creating and registering
        /// the temporary models is not recorded as user actions. It is re-enabled at the end.
        /// </summary>
        private void CreateTemporaryAsset()
        {
            UndoHelper.DisableUndoManager(ServicesLocator);

            // The presentation's current style is preferred as the starting point; the service's
            // default style is used only when no current style is found.
            m_refPreviousStyle = m_refExperienceStylesService.GetCurrentStyle(m_refPresentationService.PresentationModel);

            ExperienceStyleModel styleToApply = null;
            if (m_refPreviousStyle != null)
            {
                styleToApply = m_refPreviousStyle;
            }
            else
            {
                styleToApply = m_refExperienceStylesService.GetDefaultStyle();
            }

            // Each asset gets its own width and height, shows only its own button group, and
            // receives the style values for its category. Only the container asset starts with
            // AreButtonsChecked set to True.
            ContainerButtonsAssetModel = GetNewExperienceStyleAsset("350", "98", true, false, false, styleToApply, PropertyPanelRational.TITLE_DISPLAY_BUTTON);
            ControlButtonsAssetModel = GetNewExperienceStyleAsset("350", "446", false, false, true, styleToApply, PropertyPanelRational.TITLE_CONTROL_BUTTONS); ;
            ToolButtonsAssetModel = GetNewExperienceStyleAsset("350", "401", false, true, false, styleToApply, PropertyPanelRational.TITLE_TOOL_BUTTONS);

            // Registration happens only when the service is the composer implementation, and
            // teardown applies the same condition before unregistering.
            if (m_refExperienceStylesService is ComposerExperienceStylesService)
            {
                ComposerExperienceStylesService experienceStylesServ = m_refExperienceStylesService as ComposerExperienceStylesService;
                experienceStylesServ.RegisterTemporaryComposite(ContainerButtonsAssetModel, SC_CONTAINER_BUTTONS);
                experienceStylesServ.RegisterTemporaryComposite(ControlButtonsAssetModel, SC_CONTROL_BUTTONS);
                experienceStylesServ.RegisterTemporaryComposite(ToolButtonsAssetModel, SC_TOOL_BUTTONS);
            }

            // Each model is given to the runtime controller, which creates a temporary runtime
            // instance that is cast to AssetVM. A result of another type leaves the view model
            // null, and later steps skip it.
            ContainerButtonsAssetViewModel = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.RuntimeController.CreateTemporaryRuntimeInstance(ContainerButtonsAssetModel) as AssetVM;

            ToolButtonsAssetViewModel = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.RuntimeController.CreateTemporaryRuntimeInstance(ToolButtonsAssetModel) as AssetVM;
            ControlButtonsAssetViewModel = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.RuntimeController.CreateTemporaryRuntimeInstance(ControlButtonsAssetModel) as AssetVM;

            // Runs after all three view models exist, because it subscribes to events on their
            // asset views.
            BindToButtonsChangedEvent();

            // Each design composite is fetched with the same key used when the model was
            // registered. Editors are built only for composites that were found, in the order
            // container, control, tool, which sets the order of DisplayedCategories.
            DesignContainerButtonsAsset = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(ContainerButtonsAssetModel, SC_CONTAINER_BUTTONS);
            if (DesignContainerButtonsAsset != null)
            {
                RetrieveCustomizableProperties(DesignContainerButtonsAsset, PropertyPanelRational.TITLE_DISPLAY_BUTTON);
            }
            DesignControlButtonsAsset = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(ControlButtonsAssetModel, SC_CONTROL_BUTTONS);
            if (DesignControlButtonsAsset != null)
            {
                RetrieveCustomizableProperties(DesignControlButtonsAsset, PropertyPanelRational.TITLE_CONTROL_BUTTONS);
            }
            DesignToolButtonsAsset = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(ToolButtonsAssetModel, SC_TOOL_BUTTONS);
            if (DesignToolButtonsAsset != null)
            {
                RetrieveCustomizableProperties(DesignToolButtonsAsset, PropertyPanelRational.TITLE_TOOL_BUTTONS);
            }
            UndoHelper.EnableUndoManager(ServicesLocator);
        }

        /// <summary>
        /// Creates one preview asset placed in a new Pinboard collection. Example: for the control
        /// buttons category it gets ShowControlsButtons "True", the other two show flags "False",
        /// AreButtonsChecked "False", and then one property per stylable property of that category.
        /// </summary>
        private AssetModel GetNewExperienceStyleAsset(string strWidth, string strHeight, bool bShowContainerButtons, bool bShowToolButtons, bool bShowControlButtons, ExperienceStyleModel styleToApply, string propertiesCategory)
        {
            CollectionModel refCollection = new CollectionModel();
            refCollection.Visual = "Pinboard";

            AssetModel refAsset = new AssetModel()
            {
                ServicesLocator = ServicesLocator,
                Container = "Pin",
                Domain = new ValuePropertyValueModel() { ExplicitValue = "ExperienceStyleAsset" },
                Visual = "ExperienceStyleAsset",
            };

            // Width and Height are screen-typed properties holding the given strings unchanged.
            refAsset.Properties.Add(new PropertyModel() { Name = "Width", Type = PartEnumType.Screen, Value = new ValuePropertyValueModel() { ExplicitValue = strWidth } });
            refAsset.Properties.Add(new PropertyModel() { Name = "Height", Type = PartEnumType.Screen, Value = new ValuePropertyValueModel() { ExplicitValue = strHeight } });

            // avoid save operation
            refAsset.ComposerExtensions.Add(new ComposerExtensionModel() { Name = "IsTemporary", Value = bool.TrueString });

            // bool.ToString yields "True" or "False", the same literals that
            // HandleSelectedCategoryChanged and the handlers write.
            refAsset.Properties.Add(new PropertyModel() { Name = "ShowContainerButtons", Type = PartEnumType.Boolean, Value = new ValuePropertyValueModel() { ExplicitValue = bShowContainerButtons.ToString() } });
            refAsset.Properties.Add(new PropertyModel() { Name = "ShowToolButtons", Type = PartEnumType.Boolean, Value = new ValuePropertyValueModel() { ExplicitValue = bShowToolButtons.ToString() } });
            refAsset.Properties.Add(new PropertyModel() { Name = "ShowControlsButtons", Type = PartEnumType.Boolean, Value = new ValuePropertyValueModel() { ExplicitValue = bShowControlButtons.ToString() } });

            // Only the container (display) category starts checked, which matches the first
            // category selected once the editors are built.
            PropertyModel AreButtonsCheckedProp = new PropertyModel() { Name = "AreButtonsChecked", Type = PartEnumType.Boolean, Value = new ValuePropertyValueModel() { ExplicitValue = propertiesCategory == PropertyPanelRational.TITLE_DISPLAY_BUTTON ? "True" : "False" } };
            refAsset.Properties.Add(AreButtonsCheckedProp);

            // add properties
            if (m_refExperienceStylesService != null)
            {
                List<StylableProperty> lstPropList;
                // When the category is not in the map, the asset carries only the fixed properties
                // above and no style values.
                if (m_mapPropertiesToCategory.TryGetValue(propertiesCategory, out lstPropList))
                {
                    foreach (StylableProperty property in lstPropList)
                    {
                        PropertyValueModel refStylePropValue = styleToApply.GetPropertyValue(property.PropertyName, property.PropertyType);
                        PropertyModel refStylePropModel = new PropertyModel() { Name = property.PropertyName, Type = property.PropertyType };
                        // A property the style has no value for still gets an entry, with an empty
                        // explicit value, so that an editor can later be bound to it.
                        if (refStylePropValue == null)
                        {
                            refStylePropModel.Value = new ValuePropertyValueModel() { ExplicitValue = "" };
                        }
                        else
                        {
                            // The style's value is cloned so that editing the preview never
                            // changes the style object it came from.
                            refStylePropModel.Value = refStylePropValue.Clone() as PropertyValueModel;
                        }
                        refAsset.Properties.Add(refStylePropModel);
                    }
                }
            }

            // The asset is wrapped in a visual item provider of the Pinboard collection; only the
            // asset is returned.
            refCollection.Providers.Add(new VisualCollectionItemProviderModel() { Visual = refAsset });

            return refAsset;
        }

        /// <summary>
        /// Subscribes to AreButtonsCheckedChanged only for assets whose view model exists and whose
        /// view implements IFWExperienceStyleAssetViewVM. Each group has its own handler, so the
        /// handler knows which category to select.
        /// </summary>
        private void BindToButtonsChangedEvent()
        {
            if (ContainerButtonsAssetViewModel != null && ContainerButtonsAssetViewModel.AssetView is IFWExperienceStyleAssetViewVM)
            {
                (ContainerButtonsAssetViewModel.AssetView as IFWExperienceStyleAssetViewVM).AreButtonsCheckedChanged += new IFWPropertyChangedEventHandler<bool>(OnContainerAreButtonsCheckedChanged);
            }
            if (ControlButtonsAssetViewModel != null && ControlButtonsAssetViewModel.AssetView is IFWExperienceStyleAssetViewVM)
            {
                (ControlButtonsAssetViewModel.AssetView as IFWExperienceStyleAssetViewVM).AreButtonsCheckedChanged += new IFWPropertyChangedEventHandler<bool>(OnControlsAreButtonsCheckedChanged);
            }
            if (ToolButtonsAssetViewModel != null && ToolButtonsAssetViewModel.AssetView is IFWExperienceStyleAssetViewVM)
            {
                (ToolButtonsAssetViewModel.AssetView as IFWExperienceStyleAssetViewVM).AreButtonsCheckedChanged += new IFWPropertyChangedEventHandler<bool>(OnToolsAreButtonsCheckedChanged);
            }
        }

        /// <summary>
        /// Mirrors BindToButtonsChangedEvent. A new delegate for the same method and target
        /// compares equal, so the -= removes the handler added earlier.
        /// </summary>
        private void UnbindFromButtonsChangedEvent()
        {
            if (ContainerButtonsAssetViewModel != null && ContainerButtonsAssetViewModel.AssetView is IFWExperienceStyleAssetViewVM)
            {
                (ContainerButtonsAssetViewModel.AssetView as IFWExperienceStyleAssetViewVM).AreButtonsCheckedChanged -= new IFWPropertyChangedEventHandler<bool>(OnContainerAreButtonsCheckedChanged);
            }
            if (ControlButtonsAssetViewModel != null && ControlButtonsAssetViewModel.AssetView is IFWExperienceStyleAssetViewVM)
            {
                (ControlButtonsAssetViewModel.AssetView as IFWExperienceStyleAssetViewVM).AreButtonsCheckedChanged -= new IFWPropertyChangedEventHandler<bool>(OnControlsAreButtonsCheckedChanged);
            }
            if (ToolButtonsAssetViewModel != null && ToolButtonsAssetViewModel.AssetView is IFWExperienceStyleAssetViewVM)
            {
                (ToolButtonsAssetViewModel.AssetView as IFWExperienceStyleAssetViewVM).AreButtonsCheckedChanged -= new IFWPropertyChangedEventHandler<bool>(OnToolsAreButtonsCheckedChanged);
            }
        }

        /// <summary>
        /// Adds or reuses the category named strCategory and builds one editor for each of that
        /// category's properties found on the design composite, filing it under "Icons" or
        /// "Background". It also selects the first category and looks for the simulated background
        /// editor. All callers pass a non-null composite.
        /// </summary>
        private void RetrieveCustomizableProperties(DesignLocalCompositeVM refDesignComposite, string strCategory)
        {
            // Reset here, so the duplicate filter below applies only to the current category.
            m_lstProperties = new List<StylableProperty>();

            if (refDesignComposite != null &&
                m_mapPropertiesToCategory.ContainsKey(strCategory))
            {

                // initialize the new category
                StyleCategoryVM refCurrentCategory = new StyleCategoryVM()
                {
                    Name = strCategory,
                    EditorsToSubCategoryMap = new Dictionary<string, List<NamedValueViewForEditionVM>>()
                };

                // set the new category or get, if it already exists, an existent category with the same name
                if (!DisplayedCategories.Any(item => item.Name.Equals(strCategory)))
                {
                    DisplayedCategories.Add(refCurrentCategory);
                }
                else
                {
                    refCurrentCategory = DisplayedCategories.Where(item => item.Name.Equals(strCategory)).FirstOrDefault();
                }

                foreach (StylableProperty propToReference in m_mapPropertiesToCategory[strCategory])
                {
                    // A property missing from the composite, or whose definition is not a
                    // DesignModelPropertyDefinitionVM, is skipped without an editor.
                    DesignPropertyVM curRefDesignProp = refDesignComposite.GetModelProperty(propToReference.PropertyName);

                    if (curRefDesignProp != null &&
                        !m_lstProperties.Contains(propToReference) &&
                        (curRefDesignProp.Definition as DesignModelPropertyDefinitionVM) != null)
                    {
                        NamedValueViewForEditionVM cur = new NamedValueViewForEditionVM(ServicesLocator, 
                            (curRefDesignProp.Definition as DesignModelPropertyDefinitionVM).CreatePropertyEditor(curRefDesignProp), null);

                        if (cur != null)
                        {
                            // Icon properties go to the "Icons" sub-category and all others to
                            // "Background"; each list is created the first time an editor is added
                            // to it.
                            if (propToReference.IsIconProperty)
                            {
                                if (!refCurrentCategory.EditorsToSubCategoryMap.ContainsKey("Icons"))
                                {
                                    refCurrentCategory.EditorsToSubCategoryMap["Icons"] = new List<NamedValueViewForEditionVM>();
                                }
                                refCurrentCategory.EditorsToSubCategoryMap["Icons"].Add(cur);
                            }
                            else
                            {
                                if (!refCurrentCategory.EditorsToSubCategoryMap.ContainsKey("Background"))
                                {
                                    refCurrentCategory.EditorsToSubCategoryMap["Background"] = new List<NamedValueViewForEditionVM>();
                                }
                                refCurrentCategory.EditorsToSubCategoryMap["Background"].Add(cur);
                            }
                            // Every editor is also kept in m_lstNamedValueViews so that Dispose
                            // can release it.
                            m_lstNamedValueViews.Add(cur);
                            m_lstProperties.Add(propToReference);
                        }
                    }
                }
            }

            // Runs after each of the three calls. Since the first category stays first,
            // SelectedCategory is set to the same instance after the first call, and the setter
            // ignores the repeated assignment.
            if (DisplayedCategories.Any())
                SelectedCategory = DisplayedCategories.FirstOrDefault();

            // search also for the property for the simulated background
            if (SimulatedBackgroundEditor == null)
            {
                // The simulated background property is found by the exact text of its definition's
                // name and description, and it is accepted only when its definition is a
                // DesignStyleSimulatedBackgroundPropertyDefinitionVM.
                DesignPropertyVM refSimulatedBackgroundDesignProp = refDesignComposite.Properties.Where(item => item.Definition.Name == "Simulate background color" && item.Definition.Description == "Color to simulate the background").FirstOrDefault();
                if (refSimulatedBackgroundDesignProp != null && refSimulatedBackgroundDesignProp != null &&
                    (refSimulatedBackgroundDesignProp.Definition as DesignModelPropertyDefinitionVM) is DesignStyleSimulatedBackgroundPropertyDefinitionVM)
                {
                    NamedValueViewForEditionVM refSimulatedBackgroundEditor = new NamedValueViewForEditionVM(ServicesLocator, 
                        (refSimulatedBackgroundDesignProp.Definition as DesignStyleSimulatedBackgroundPropertyDefinitionVM).CreatePropertyEditor(refSimulatedBackgroundDesignProp), null);

                    if (refSimulatedBackgroundEditor != null)
                    {
                        m_lstNamedValueViews.Add(refSimulatedBackgroundEditor);
                        SimulatedBackgroundEditor = refSimulatedBackgroundEditor;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one asset template holding a set-property action for every stylable property of
        /// every type, then stores it in the existing style resource (editing) or in a new one. It
        /// returns null when a service, the presentation model, the stylable property list or any
        /// asset model is missing.
        /// </summary>
        private SellaNex.Presentation.Model.Resources.ResourceModel CreateNewStyleResource()
        {
            if (m_refExperienceStylesService == null || m_refPresentationService == null || m_refPresentationService.PresentationModel == null)
            {
                return null;
            }

            ExperienceStyleModel defaultStyle = m_refExperienceStylesService.GetDefaultStyle();

            List<StylableProperty> refStylableProps = m_refExperienceStylesService.GetStylableProperties();
            if (refStylableProps == null || !refStylableProps.Any())
            {
                return null;
            }

            if (ControlButtonsAssetModel == null || ContainerButtonsAssetModel == null || ToolButtonsAssetModel == null)
            {
                return null;
            }

            // Leading and trailing blanks are removed before the name is used for resource lookup,
            // resource creation and the icon file name.
            string strStyleName = StyleName.TrimStart();
            strStyleName = strStyleName.TrimEnd();
            AssetTemplateModel refTemplateModel = new AssetTemplateModel();
            // A property matches an asset property only when both name and type are equal.
            foreach (StylableProperty property in refStylableProps)
            {
                PropertyModel refPropInToolButtonAsset = ToolButtonsAssetModel.Properties.
                    Where(configuredProperty => configuredProperty.Name == property.PropertyName && configuredProperty.Type == property.PropertyType)
                    .FirstOrDefault();

                PropertyModel refPropInContainerButtonAsset = ContainerButtonsAssetModel.Properties.
                    Where(configuredProperty => configuredProperty.Name == property.PropertyName && configuredProperty.Type == property.PropertyType)
                    .FirstOrDefault();

                PropertyModel refPropInControlButtonAsset = ControlButtonsAssetModel.Properties.
                    Where(configuredProperty => configuredProperty.Name == property.PropertyName && configuredProperty.Type == property.PropertyType)
                    .FirstOrDefault();

                // When several assets carry the property, the control asset's value wins, then the
                // tool asset's, then the container asset's. Example: a property on both the tool
                // and container assets takes the tool value.
                PropertyModel refSearchedProperty = refPropInControlButtonAsset ?? refPropInToolButtonAsset;
                if (refSearchedProperty == null)
                {
                    refSearchedProperty = refPropInContainerButtonAsset;
                }

                if (refSearchedProperty != null)
                {
                    AssetTemplateSetPropertyActionModel refActionToAdd = new AssetTemplateSetPropertyActionModel();
                    refActionToAdd.SetProperty(refSearchedProperty.Clone() as PropertyModel, ServicesLocator);
                    refTemplateModel.Actions.Add(refActionToAdd);
                }
                else
                {
                    // Properties none of the previews carries keep the value of the style being
                    // edited, or the default style's value when a new style is created; with
                    // neither, an empty explicit value is written.
                    PropertyValueModel refPropertyValueToReference = null;
                    if (IsEditing && m_refPreviousStyle != null)
                    {
                        refPropertyValueToReference = m_refPreviousStyle.GetPropertyValue(property.PropertyName, property.PropertyType);
                    }
                    else
                    {
                        refPropertyValueToReference = defaultStyle.GetPropertyValue(property.PropertyName, property.PropertyType);
                    }

                    AssetTemplateSetPropertyActionModel refActionToAdd = new AssetTemplateSetPropertyActionModel();
                    PropertyModel refPropertyModelToAdd = new PropertyModel() { Name = property.PropertyName, Type = property.PropertyType };
                    if (refPropertyValueToReference != null)
                        refPropertyModelToAdd.Value = refPropertyValueToReference.Clone(ServicesLocator) as PropertyValueModel;
                    else
                    {
                        refPropertyModelToAdd.Value = new ValuePropertyValueModel() { ExplicitValue = "" };
                    }

                    refActionToAdd.SetProperty(refPropertyModelToAdd, ServicesLocator);
                    refTemplateModel.Actions.Add(refActionToAdd);
                }
            }

            // When editing, the style resource is updated in place. If no resource matches the
            // trimmed name, execution falls through and a new resource is added instead.
            if (IsEditing)
            {
                // A style resource matches when its default value is explicit and equals the
                // trimmed name, ignoring case under the current culture.
                ResourceModel refStyleResourceToUpdate = m_refPresentationService.PresentationModel.Resources.Where(resource => resource.Type == "style"
                    && (resource.DefaultValue as ValuePropertyValueModel) != null
                    && strStyleName.Equals((resource.DefaultValue as ValuePropertyValueModel).ExplicitValue, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();

                if (refStyleResourceToUpdate != null)
                {
                    // The resource's templates are replaced by a new collection holding only the
                    // template built above.
                    refStyleResourceToUpdate.Templates = new TemplatesCollectionModel() { ServicesLocator = ServicesLocator };
                    refStyleResourceToUpdate.Templates.Templates.Add(refTemplateModel);
                    // The previous style object is cleaned up and associated again with the
                    // updated resource, passing true.
                    m_refPreviousStyle.CleanUp();
                    m_refPreviousStyle.AssociateToResource(refStyleResourceToUpdate, true);

                    if (m_refPresentationService.PresentationFolders != null)
                    {
                        // The icon file is named after the style inside the absolute style icons
                        // folder, for example "Blue.png" for the style "Blue".
                        string strPath = Path.Combine(m_refPresentationService.PresentationFolders.GetAbsoluteStyleIconsFolder(), strStyleName + ".png");                        
                        string rootFolder = m_refPresentationService.PresentationFolders.StyleIconsRootFolder;

                        RaiseTakeSnapshotEvent(strPath);

                        if (File.Exists(strPath))
                        {
                            FileInfo fi = new FileInfo(strPath);
                            // The existing dependency is found by comparing its data-relative path
                            // with the end of the icon path after backslashes become slashes, e.g.
                            // "x\Icons\Blue.png" becomes "x/Icons/Blue.png", which ends with
                            // "Icons/Blue.png". Only its size and UTC write time are refreshed; no
                            // dependency is added here.
                            ResourceDependencyModel refDepToAdd = refStyleResourceToUpdate.Dependencies.Where(dependency => dependency.URI != null && dependency.URI is DataUriValueModel && strPath.Replace("\\", "/").EndsWith((dependency.URI as DataUriValueModel).DataRelativePath))
                                .FirstOrDefault();
                            if (refDepToAdd != null)
                            {
                                refDepToAdd.Length = fi.Length;
                                refDepToAdd.LastModificationDate = fi.LastWriteTimeUtc;
                            }
                        }
                    }

                    return refStyleResourceToUpdate;
                }
            }

            // New resources are added to the presentation under the trimmed name with an empty
            // second argument, then given the single template built above.
            ResourceModel retVal = m_refPresentationService.PresentationModel.AddStyleResource(strStyleName, "");
            retVal.Templates = new TemplatesCollectionModel() { ServicesLocator = ServicesLocator };
            retVal.Templates.Templates.Add(refTemplateModel);

            if (m_refPresentationService.PresentationFolders != null)
            {
                string strPath = Path.Combine(m_refPresentationService.PresentationFolders.GetAbsoluteStyleIconsFolder(), strStyleName + ".png");                
                string rootFolder = m_refPresentationService.PresentationFolders.StyleIconsRootFolder;

                RaiseTakeSnapshotEvent(strPath);

                if (File.Exists(strPath))
                {
                    FileInfo fi = new FileInfo(strPath);
                    // The dependency records the icon's size, UTC write time and a data URI
                    // relative to the style icons root folder, as built by GetURIFromPath.
                    retVal.Dependencies.Add(new ResourceDependencyModel()
                    {
                        Length = fi.Length,
                        URI = GetURIFromPath(strPath, rootFolder),
                        ServicesLocator = ServicesLocator,
                        LastModificationDate = fi.LastWriteTimeUtc
                    });
                }
            }
            return retVal;
        }

        /// <summary>
        /// Keeps the path from the first occurrence of strStyleDirectory onward and converts
        /// backslashes to slashes. Example: "D:\data\Styles\Blue.png" with "Styles" gives
        /// "Styles/Blue.png". A path that does not contain the directory gives an empty relative
        /// path.
        /// </summary>
        protected PropertyValueModel GetURIFromPath(string refPath, string strStyleDirectory)
        {
            string strRelativeDataPath = "";
            if (refPath.Contains(strStyleDirectory))
            {
                strRelativeDataPath = refPath.Substring(refPath.IndexOf(strStyleDirectory));
            }
            return new DataUriValueModel() { DataRelativePath = strRelativeDataPath.Replace("\\", "/") };
        }

        /// <summary>
        /// Returns "My style", or the first free "My style N" counting up from 1. It returns an
        /// empty string when the styles service or its style list is missing.
        /// </summary>
        protected string MakeUniqueStyleName()
        {
            if (m_refExperienceStylesService != null)
            {
                string baseName = "My style";
                string strResult = baseName;
                List<ExperienceStyleModel> lstExistingStyles = m_refExperienceStylesService.GetStyles();
                if (lstExistingStyles == null)
                    return "";

                int count = 1;

                // The comparison is exact and case-sensitive. For example, with "My style" and "My
                // style 1" taken, the loop tries "My style 1" and then returns "My style 2".
                while (lstExistingStyles.Any(item => item.Name == strResult))
                {
                    strResult = baseName + " " + count;
                    ++count;
                }

                return strResult;
            }
            return "";
        }

        /// <summary>
        /// When the container preview reports a change to its checked buttons, its category is
        /// selected, which through HandleSelectedCategoryChanged checks only this asset. If it is
        /// already selected, the asset's value is forced back to "True" so that the selected
        /// category's preview stays checked.
        /// </summary>
        private void OnContainerAreButtonsCheckedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (!bIgnoreCategoryChanges)
            {
                var category = DisplayedCategories.Where(category1 => category1.Name == PropertyPanelRational.TITLE_DISPLAY_BUTTON).FirstOrDefault();
                if (category != null)
                {
                    // Selecting a different category runs HandleSelectedCategoryChanged, which
                    // sets the flag itself while it writes the three values.
                    if (SelectedCategory != category)
                    {
                        SelectedCategory = category;
                    }
                    else
                    {
                        // The flag is raised around this write so that the notification it may
                        // cause is ignored by these handlers.
                        bIgnoreCategoryChanges = true;
                        PropertyModel displayProperty = ContainerButtonsAssetModel.Properties.Where(property => property.Name == "AreButtonsChecked").FirstOrDefault();
                        displayProperty.Value = new ValuePropertyValueModel() { ExplicitValue = "True" };
                        bIgnoreCategoryChanges = false;
                    }
                }
            }
        }

        /// <summary>
        /// Same behaviour as OnContainerAreButtonsCheckedChanged, applied to the control buttons
        /// category and asset.
        /// </summary>
        private void OnControlsAreButtonsCheckedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (!bIgnoreCategoryChanges)
            {
                var category = DisplayedCategories.Where(category1 => category1.Name == PropertyPanelRational.TITLE_CONTROL_BUTTONS).FirstOrDefault();
                if (category != null)
                {
                    if (SelectedCategory != category)
                    {
                        SelectedCategory = category;
                    }
                    else
                    {
                        bIgnoreCategoryChanges = true;
                        PropertyModel controlProperty = ControlButtonsAssetModel.Properties.Where(property => property.Name == "AreButtonsChecked").FirstOrDefault();
                        controlProperty.Value = new ValuePropertyValueModel() { ExplicitValue = "True" };
                        bIgnoreCategoryChanges = false;
                    }
                }
            }
        }

        /// <summary>
        /// Same behaviour as OnContainerAreButtonsCheckedChanged, applied to the tool buttons
        /// category and asset.
        /// </summary>
        private void OnToolsAreButtonsCheckedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (!bIgnoreCategoryChanges)
            {
                var category = DisplayedCategories.Where(category1 => category1.Name == PropertyPanelRational.TITLE_TOOL_BUTTONS).FirstOrDefault();
                if (category != null)
                {
                    if (SelectedCategory != category)
                    {
                        SelectedCategory = category;
                    }
                    else
                    {
                        bIgnoreCategoryChanges = true;
                        PropertyModel toolProperty = ToolButtonsAssetModel.Properties.Where(property => property.Name == "AreButtonsChecked").FirstOrDefault();
                        toolProperty.Value = new ValuePropertyValueModel() { ExplicitValue = "True" };
                        bIgnoreCategoryChanges = false;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the style and tears down the window's temporary state with the undo manager
        /// disabled. Resource creation runs first, because it reads the asset models, which are
        /// unregistered at the end.
        /// </summary>
        public void SubmitStyleInfos()
        {
            UndoHelper.DisableUndoManager(ServicesLocator);

            SellaNex.Presentation.Model.Resources.ResourceModel styleResource = CreateNewStyleResource();

            if (styleResource != null)
            {
                if (m_refExperienceStylesService != null && m_refPresentationService != null && m_refPresentationService.PresentationModel != null)
                {
                    // The style created from the resource is applied to the presentation right
                    // away.
                    ExperienceStyleModel refNewStyle = m_refExperienceStylesService.CreateStyle(styleResource);
                    if (refNewStyle != null)
                    {
                        refNewStyle.Apply(m_refPresentationService.PresentationModel);
                    }
                    // update the available styles
                    if (refNewStyle != null && !m_refPresentationSettingsVM.AvailableStyles.Any(item => item.Name.Equals(refNewStyle.Name)))
                    {
                        // When the new style's name is not yet listed, the custom style entry is
                        // removed, the new style is added, and a custom entry is then added back
                        // if no entry has that exact text.
                        var oldCustomStyle = m_refPresentationSettingsVM.AvailableStyles.Where(item => item.Name.Equals(m_refPresentationSettingsVM.CUSTOM_STYLE_TEXT, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();

                        if (oldCustomStyle != null)
                        {
                            m_refPresentationSettingsVM.AvailableStyles.Remove(oldCustomStyle);
                        }
                        // add the new style
                        m_refPresentationSettingsVM.AvailableStyles.Add(refNewStyle);
                        if (!m_refPresentationSettingsVM.AvailableStyles.Any(item => item.Name.Equals(m_refPresentationSettingsVM.CUSTOM_STYLE_TEXT)))
                        {
                            m_refPresentationSettingsVM.AvailableStyles.Add(new ExperienceStyleModel(null, m_refPresentationSettingsVM.CUSTOM_STYLE_TEXT, (SellaNex.Presentation.Model.Templates.TemplatesCollectionModel)null));
                        }
                    }

                    // SelectedStyle is assigned even when CreateStyle returned null.
                    m_refPresentationSettingsVM.SelectedStyle = refNewStyle;
                }
            }

            // The design composite references are released under the same keys used to create
            // them. A composite that was not found in CreateTemporaryAsset is skipped.
            if (DesignControlButtonsAsset != null) DesignControlButtonsAsset.RemoveReference(SC_CONTROL_BUTTONS);
            DesignControlButtonsAsset = null;

            if (DesignContainerButtonsAsset != null) DesignContainerButtonsAsset.RemoveReference(SC_CONTAINER_BUTTONS);
            DesignContainerButtonsAsset = null;

            if (DesignToolButtonsAsset != null) DesignToolButtonsAsset.RemoveReference(SC_TOOL_BUTTONS);
            DesignToolButtonsAsset = null;

            // Handlers are removed before the temporary composites are unregistered, so late
            // notifications from the previews no longer reach this window.
            UnbindFromButtonsChangedEvent();

            // Unregisters with the same keys used in CreateTemporaryAsset, under the same
            // condition on the service type.
            if (m_refExperienceStylesService is ComposerExperienceStylesService)
            {
                ComposerExperienceStylesService experienceStylesServ = m_refExperienceStylesService as ComposerExperienceStylesService;
                experienceStylesServ.UnRegisterTemporaryComposite(ContainerButtonsAssetModel, SC_CONTAINER_BUTTONS);
                experienceStylesServ.UnRegisterTemporaryComposite(ControlButtonsAssetModel, SC_CONTROL_BUTTONS);
                experienceStylesServ.UnRegisterTemporaryComposite(ToolButtonsAssetModel, SC_TOOL_BUTTONS);
            }

            UndoHelper.EnableUndoManager(ServicesLocator);
        }

        /// <summary>
        /// Performs the same teardown as SubmitStyleInfos without building a resource, and then has
        /// the settings view model set its current selected style again.
        /// </summary>
        public void CancelAllChanges()
        {
            UndoHelper.DisableUndoManager(ServicesLocator);

            if (DesignControlButtonsAsset != null) DesignControlButtonsAsset.RemoveReference(SC_CONTROL_BUTTONS);
            DesignControlButtonsAsset = null;

            if (DesignContainerButtonsAsset != null) DesignContainerButtonsAsset.RemoveReference(SC_CONTAINER_BUTTONS);
            DesignContainerButtonsAsset = null;

            if (DesignToolButtonsAsset != null) DesignToolButtonsAsset.RemoveReference(SC_TOOL_BUTTONS);
            DesignToolButtonsAsset = null;

            UnbindFromButtonsChangedEvent();

            if (m_refExperienceStylesService is ComposerExperienceStylesService)
            {
                ComposerExperienceStylesService experienceStylesServ = m_refExperienceStylesService as ComposerExperienceStylesService;
                experienceStylesServ.UnRegisterTemporaryComposite(ContainerButtonsAssetModel, SC_CONTAINER_BUTTONS);
                experienceStylesServ.UnRegisterTemporaryComposite(ControlButtonsAssetModel, SC_CONTROL_BUTTONS);
                experienceStylesServ.UnRegisterTemporaryComposite(ToolButtonsAssetModel, SC_TOOL_BUTTONS);
            }

            if (m_refPresentationSettingsVM != null)
            {
                // Runs after the temporary composites have been unregistered.
                m_refPresentationSettingsVM.SetCurrentSelectedStyle();
            }

            UndoHelper.EnableUndoManager(ServicesLocator);
        }

        /// <summary>
        /// Disposes every editor created for the categories and the simulated background before the
        /// base class disposes.
        /// </summary>
        public override void Dispose()
        {
            foreach (NamedValueViewForEditionVM nextNamedValueView in m_lstNamedValueViews)
            {
                nextNamedValueView.Dispose();
            }

            base.Dispose();
        }
        #endregion
        //*************************************************************************


        #region IDataErrorInfo Membres

        public string Error
        {
            // There is no object-level error; all validation is reported per property through the
            // indexer.
            get { return null; }
        }

        /// <summary>
        /// Only StyleName is validated; for any other name the entry is removed from errors and
        /// null is returned. The checks run in order, and the first failure returns its message:
        /// empty or blank, invalid file-name characters, the reserved custom style text, then a
        /// duplicate name when creating.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == "StyleName")
                {
                    if (String.IsNullOrWhiteSpace(StyleName))
                    {
                        if (!errors.Contains(columnName))
                        {
                            errors.Add(columnName);
                        }
                        return "A style name can not be empty.";
                    }

                    // The name becomes part of the icon file name, so any character from
                    // Path.GetInvalidFileNameChars is rejected; for example "My/style" fails here.
                    if (Path.GetInvalidFileNameChars().Intersect(StyleName.ToCharArray()).Count() > 0)
                    {
                        if (!errors.Contains(columnName))
                        {
                            errors.Add(columnName);
                        }
                        return "This style name contains invalid characters.";
                    }

                    // The reserved-text and duplicate checks use the trimmed name, so " Blue " is
                    // treated as "Blue".
                    string strStyleName = StyleName.TrimStart();
                    strStyleName = strStyleName.TrimEnd();

                    // The text used for the custom entry in the settings list cannot be used as a
                    // style name, whatever its case.
                    if (strStyleName.Equals(m_refPresentationSettingsVM.CUSTOM_STYLE_TEXT, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (!errors.Contains(columnName))
                        {
                            errors.Add(columnName);
                        }
                        return "This is not a valid style name.";
                    }

                    // Duplicates are checked only when creating a style, because when editing the
                    // name already belongs to the style being changed. Case is ignored under the
                    // current culture.
                    if (m_refExperienceStylesService != null && !IsEditing)
                    {
                        List<ExperienceStyleModel> existingStyles = m_refExperienceStylesService.GetStyles();
                        if (existingStyles != null && existingStyles.Any())
                        {
                            ExperienceStyleModel existingStyle = existingStyles.Where(style => style.Name.Equals(strStyleName, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                            if (existingStyle != null)
                            {
                                if (!errors.Contains(columnName))
                                {
                                    errors.Add(columnName);
                                }
                                return "A style named '" + strStyleName + "' already exists in this experience.";
                            }
                        }
                    }
                }

                // Reached only when every check passes, so a name that failed earlier is removed
                // from errors, which re-enables submission.
                errors.Remove(columnName);
                return null;
            }
        }

        #endregion
    }
}

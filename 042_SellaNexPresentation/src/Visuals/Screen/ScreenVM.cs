/*
 * View model for a single screen (a SpaceModel) that mirrors the model's properties, templates,
 * layers and visual into bindable properties with change events. Assigning Model drives almost
 * everything: HandleModelChanged tears down the old model's subscriptions, mapping and child
 * objects, then builds new ones and pulls each property across through SynchronizeVMFromModel.
 * Three CollectionVM layers (bottom, middle, top) hold the screen's content; each layer assignment
 * adjusts reference counts and rebuilds the list that GetChildrenCount and GetChild read. Name
 * lookups walk that layer tree depth first. The Handle* transition methods relay entering and
 * leaving to the ScreenViewVM and set IsVisible, and ReloadSpace rebuilds everything by resetting
 * Model.
 */
using System;
using System.Linq;
using System.Windows.Media;
using SellaNex.SystemCore;
using System.ComponentModel;
using System.Collections.Generic;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.ViewModel.Controls;
using SellaNex.Presentation.ViewModel.Mapping;
using SellaNex.Presentation.ViewModel.Visuals.Properties;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.ViewModel.Visuals.Attachments;
using SellaNex.Presentation.ViewModel.Visuals.Asset;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Assets.Common;
using SellaNex.Assets.Composites;
using SellaNex.Assets.States;
using SellaNex.Assets.Templates;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Visuals;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Presentation.Views;
using SellaNex.Presentation.Services;
using SellaNex.Presentation.Visuals.Layer;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.Maths;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Infos;
using SellaNex.Presentation.Model.Services.Bindings;
using SellaNex.Assets.Collections;

namespace SellaNex.Presentation.Visuals.Screen
{
    public class ScreenVM : IFWVisualVM, IModelConsumer<SpaceModel>, IPresentationNode
    {
        #region Attributes

        public const string s_strTOP_LAYER_NAME = "top";
        public const string s_strMIDDLE_LAYER_NAME = "middle";
        public const string s_strBOTTOM_LAYER_NAME = "bottom";

        /// <summary>
        /// Keeps LayerVM items in step with the model's "Layers" property, using CreateLayerVMItem
        /// and FinalizeRemoveLayerVM as its add and remove callbacks; created per model in
        /// HandleModelChanged and disposed when the model is replaced or cleared.
        /// </summary>
        protected IFWSynchronizedCollection<LayerModel, LayerVM> m_refSyncLayersCollection;

        /// <summary>
        /// True only while HandleModelChanged is copying the new model's values; ApplyTemplates
        /// reads it to skip its own property initialization, because a single full
        /// InitializeProperties call follows the synchronization.
        /// </summary>
        protected bool m_bSettingModel;

        #region Nodificable (Attributes Accessors :: ScreenModel)

        protected SpaceModel m_refTypedModel = null;

        [IstarSync(skip = true)]
        public SpaceModel Model
        {
            get { return m_refTypedModel; }
            set
            {
                // The old value is captured before the reference check so the teardown and the
                // change event can still reach the previous model.
                SpaceModel refOldValue = m_refTypedModel;
                // Reference comparison, so assigning the same model again does nothing;
                // ReloadSpace sets null first to force a full rebuild.
                if (m_refTypedModel != value)
                {
                    m_refTypedModel = value;
                    // Teardown and rebuild run before listeners are told, so handlers of
                    // PropertyChanged and ModelChanged already see the new Properties, Attachments
                    // and layers.
                    HandleModelChanged(refOldValue, m_refTypedModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, m_refTypedModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<SpaceModel> ModelChanged = null;

        protected void RaiseModelChanged(SpaceModel refOldValue, SpaceModel refNewValue)
        {
            if (ModelChanged != null)
                ModelChanged(this, new IFWPropertyChangedEventArgs<SpaceModel>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Order matters on both sides: the old model is detached from template events and the
        /// mapping service, then its Properties, Attachments and layer synchronization are
        /// disposed; the new model gets the reverse. With a null new value only the teardown runs,
        /// leaving the view model empty, which Dispose and ReloadSpace rely on.
        /// </summary>
        protected virtual void HandleModelChanged(SpaceModel refOldValue, SpaceModel refNewValue)
        {
            if (refOldValue != null)
            {
                if (refOldValue.Templates != null)
                    refOldValue.Templates.DataChanged -= OnTemplatesDataChanged;

                // The mapping is added and removed only when a services locator exists, so a
                // locator assigned after Model leaves the model unmapped.
                if (ServicesLocator != null)
                    ModelVMCompositeMappingServiceHelper.RemoveMapping(ServicesLocator, refOldValue, this);

                if (Properties != null)
                {
                    Properties.Dispose();
                    Properties = null;
                }

                if (Attachments != null)
                {
                    Attachments.Dispose();
                    Attachments = null;
                }

                if (m_refSyncLayersCollection != null)
                {
                    m_refSyncLayersCollection.Dispose();
                    m_refSyncLayersCollection = null;
                }
            }

            if (refNewValue != null)
            {
                if (refNewValue.Templates != null)
                    refNewValue.Templates.DataChanged += OnTemplatesDataChanged;

                if (ServicesLocator != null)
                    ModelVMCompositeMappingServiceHelper.AddMapping(ServicesLocator, refNewValue, this);

                //Properties.
                Properties = new IPProperties<SpaceModel>(this, refNewValue);

                //Attachments.
                Attachments = new IPAttachments(this, refNewValue);

                //Layers.
                m_refSyncLayersCollection = new IFWSynchronizedCollection<LayerModel, LayerVM>(refNewValue, "Layers",
                                                                            CreateLayerVMItem, FinalizeRemoveLayerVM);

                //Synchronize properties.
                m_bSettingModel = true;

                SynchronizeVMFromModel("Templates");
                SynchronizeVMFromModel("Name");
                SynchronizeVMFromModel("BackgroundColor");
                SynchronizeVMFromModel("BackgroundAsset");
                SynchronizeVMFromModel("IsAutoResetEnabled");
                SynchronizeVMFromModel("Visual");

                // One initialization pass over all container parts, done while m_bSettingModel is
                // still true so template applications triggered above do not repeat it property by
                // property.
                PresentationHelper.InitializeProperties(refNewValue, this, IFWCompositePartTypes.AllContainers);

                m_bSettingModel = false;
            }
        }

        #endregion

        #region Domain Component Attributes (Accessors :: ScreenProperties)

        protected IPProperties<SpaceModel> m_refProperties = null;

        public IPProperties<SpaceModel> Properties
        {
            get { return m_refProperties; }
            set
            {
                if (m_refProperties != value)
                {
                    m_refProperties = value;
                    NotifyPropertyChanged("Properties");
                }
            }
        }

        #endregion
        #endregion

        #region Constructors

        public ScreenVM(IIFWServicesLocator refServicesLocator, SpaceModel refScreenModel)
            : this(refServicesLocator)
        {
            Model = refScreenModel;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Raised when the model's template data changes; re-runs only the "Templates" case of
        /// SynchronizeVMFromModel.
        /// </summary>
        void OnTemplatesDataChanged(IFWTreeViewModel refSource, IFWTreeEventArgs<Object> refArgs)
        {
            SynchronizeVMFromModel("Templates");
        }

        /// <summary>
        /// Callback for m_refSyncLayersCollection: creates the layer view model through
        /// PresentationHelper and takes one reference on it; a null result is returned as is
        /// without a reference.
        /// </summary>
        protected LayerVM CreateLayerVMItem(LayerModel refLayerModel)
        {
            LayerVM refItem = PresentationHelper.AddLayerVM(refLayerModel, this);
            if (refItem != null)
                refItem.AddReference();

            return refItem;
        }

        /// <summary>
        /// Mirror of CreateLayerVMItem: removes the layer from the presentation and releases the
        /// reference taken when it was created.
        /// </summary>
        protected void FinalizeRemoveLayerVM(LayerVM refLayerVM)
        {
            PresentationHelper.RemoveLayerVM(refLayerVM.Model as LayerModel, this);
            refLayerVM.RemoveReference();
        }

        /// <summary>
        /// With no Templates the base is not called and EmptyResult is returned. Otherwise only the
        /// properties the base reports as affected are re-initialized, and only outside model
        /// loading; for example, if a template touches two properties, just those two are re-read
        /// from the model.
        /// </summary>
        protected override IFWTemplatesApplyResult ApplyTemplates()
        {
            IFWTemplatesApplyResult refApplyTemplateResult = IFWTemplatesApplyResult.EmptyResult;
            if (Templates != null)
            {
                refApplyTemplateResult = base.ApplyTemplates();
                if (Model != null && !m_bSettingModel && refApplyTemplateResult.AffectedProperties != null && refApplyTemplateResult.AffectedProperties.Count > 0)
                {
                    PresentationHelper.InitializeProperties(Model, this, IFWCompositePartTypes.AllContainers, refApplyTemplateResult.AffectedProperties);
                }
            }
            return refApplyTemplateResult;
        }

        public Object GetModel()
        {
            return Model;
        }
        public bool PauseSynchronization { get; set; }
        public bool InitialazingPropertiesFromModel { get; set; }
        /// <summary>
        /// Copies one named model property into the matching view-model property; unknown names
        /// fall through to the default branch and a null Model makes the call a no-op. Each
        /// assignment goes through the property setter, so its change events fire only when the
        /// value actually differs.
        /// </summary>
        public void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
            if (Model == null)
                return;

            switch (strModelPropertyNameToSynchronize)
            {
                case "Name":
                    Name = Model.Name;
                    break;
                case "BackgroundColor":
                    BackgroundColor = Model.BackgroundColor;
                    break;
                // A new AssetVM is built on every call, so the setter always sees a different
                // reference and swaps references through HandleBackgroundAssetChanged.
                case "BackgroundAsset":
                    if (Model.BackgroundAsset != null)
                        BackgroundAsset = new AssetVM(ServicesLocator, null, Model.BackgroundAsset);
                    else
                        BackgroundAsset = null;
                    break;
                case "IsAutoResetEnabled":
                    IsAutoResetEnabled = Model.IsAutoResetEnabled;
                    break;
                // Resolves the visual by name, falling back to the library's default screen view.
                // Example: Visual "Intro" not found gives null infos, so bVisualWasSpecified
                // becomes true, the default view is created and a medium warning is logged. An
                // empty Visual goes straight to the default with no warning. If there is no
                // default either, ScreenView stays as it was and a high-priority warning is
                // logged.
                case "Visual":
                    ScreenViewInfos refViewInfos = null;
                    bool bVisualWasSpecified = false;
                    if (!String.IsNullOrEmpty(Model.Visual))
                    {
                        refViewInfos = ServicesLocator.Resolve<IPlayerViewsLibrary>().GetScreenInfos(Model.Visual);
                        // Set only when a name was given but the library returned nothing, so the
                        // fallback below can be reported.
                        bVisualWasSpecified = refViewInfos == null;
                    }

                    if (refViewInfos == null)
                        refViewInfos = ServicesLocator.Resolve<IPlayerViewsLibrary>().GetDefaultScreenView();

                    if (refViewInfos != null)
                    {
                        ScreenView = ServicesLocator.Resolve<IPlayerViewsLibrary>().CreateScreenView(refViewInfos);
                        HasVisualBeenSetByModel = true;
                        if (bVisualWasSpecified)
                            IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "The screen '" + Model.Name + "' has been added with the default visual (the visual '" + Model.Visual + "' doesn't exist).", IFWLogPriority.Medium);

                        // Raised only after ScreenView has been assigned and the visual marked as
                        // model-set.
                        RaiseViewInfosInitialized();
                    }
                    else
                    {
                        IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "The screen called '" + Model.Name + "' " + Name + " can't be added, because of its wrong visual name.", IFWLogPriority.High);
                    }
                    break;
                case "Templates":
                    // When Model.Templates is null the current Templates value is kept; when it is
                    // set but neither shape below matches, Templates becomes null.
                    if (Model.Templates != null)
                    {
                        IFWTemplatesCollection refTemplates = null;
                        // First shape: the property's Data is itself a templates collection model.
                        if (Model.Templates.Data is SellaNex.Presentation.Model.Templates.TemplatesCollectionModel)
                        {
                            refTemplates = PresentationHelper.PrepareTemplatesCollectionFromModel(Model.Templates.Data as SellaNex.Presentation.Model.Templates.TemplatesCollectionModel);
                        }
                        else if (Model.Templates is SellaNex.Presentation.Model.Properties.ResourcePropertyValueModel &&
                         (Model.Templates as SellaNex.Presentation.Model.Properties.ResourcePropertyValueModel).Resource != null &&
                         (Model.Templates as SellaNex.Presentation.Model.Properties.ResourcePropertyValueModel).Resource.Templates != null)
                        {
                            refTemplates = PresentationHelper.PrepareTemplatesCollectionFromModel((Model.Templates as SellaNex.Presentation.Model.Properties.ResourcePropertyValueModel).Resource.Templates);
                        }

                        // The prepared collection receives this view model's locator before being
                        // assigned.
                        if (refTemplates != null)
                            refTemplates.ServicesLocator = ServicesLocator;

                        Templates = refTemplates;
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Nodificable (Attributes Accessors :: ScreenView)

        /// <summary>
        /// Backing field also returned by the View override at the end of the class.
        /// </summary>
        protected ScreenViewVM m_refScreenView = null;

        [IFWShowHeader(false)]
        [IFWEditable(true)]
        [Browsable(true)]
        [Category("Domain Component|Domain Component")]
        public virtual ScreenViewVM ScreenView
        {
            get { return m_refScreenView; }
            // Order: base view-change event, then reference swap and back-link in
            // HandleViewChanged, then ScreenViewChanged and PropertyChanged. Listeners of
            // RaiseViewChanged therefore run before the new view has been linked to this screen.
            set
            {
                ScreenViewVM refOldValue = m_refScreenView;
                if (refOldValue != value)
                {
                    m_refScreenView = value;
                    RaiseViewChanged(refOldValue, m_refScreenView);
                    HandleViewChanged(refOldValue, m_refScreenView);
                    RaiseScreenViewChanged(refOldValue, m_refScreenView);
                    NotifyPropertyChanged("ScreenView");
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ScreenViewVM> ScreenViewChanged = null;

        protected void RaiseScreenViewChanged(ScreenViewVM refOldValue, ScreenViewVM refNewValue)
        {
            if (ScreenViewChanged != null)
                ScreenViewChanged(this, new IFWPropertyChangedEventArgs<ScreenViewVM>(refOldValue, refNewValue));
        }

        #endregion

        #region Domain Component Attributes (Accessors :: BackgroundAsset)

        protected AssetVM m_refBackgroundAsset = null;

        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        public virtual AssetVM BackgroundAsset
        {
            get { return m_refBackgroundAsset; }
            set
            {
                AssetVM refOldValue = m_refBackgroundAsset;
                if (m_refBackgroundAsset != value)
                {
                    m_refBackgroundAsset = value;
                    HandleBackgroundAssetChanged(refOldValue, m_refBackgroundAsset);
                    NotifyPropertyChanged("BackgroundAsset");
                    RaiseBackgroundAssetChanged(refOldValue, m_refBackgroundAsset);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<AssetVM> BackgroundAssetChanged = null;

        protected void RaiseBackgroundAssetChanged(AssetVM refOldValue, AssetVM refNewValue)
        {
            if (BackgroundAssetChanged != null)
                BackgroundAssetChanged(this, new IFWPropertyChangedEventArgs<AssetVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Each assigned asset holds one reference for as long as it is the background; replacing
        /// or clearing it releases that reference.
        /// </summary>
        protected virtual void HandleBackgroundAssetChanged(AssetVM refOldValue, AssetVM refNewValue)
        {
            if (refOldValue != null)
                refOldValue.RemoveReference();

            if (refNewValue != null)
                refNewValue.AddReference();
        }

        #endregion

        #region Domain Component Attributes (Accessors :: BackgroundColor)

        protected IFWColor m_refBackgroundColor = null;

        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual IFWColor BackgroundColor
        {
            get { return m_refBackgroundColor; }
            set
            {
                IFWColor refOldValue = m_refBackgroundColor;
                if (m_refBackgroundColor != value)
                {
                    m_refBackgroundColor = value;
                    NotifyPropertyChanged("BackgroundColor");
                    RaiseBackgroundColorChanged(refOldValue, m_refBackgroundColor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWColor> BackgroundColorChanged = null;

        protected void RaiseBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (BackgroundColorChanged != null)
                BackgroundColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }
        #endregion

        #region Domain Component Attributes (Accessors :: IsAutoResetEnabled)

        /// <summary>
        /// Despite the prefix this is a plain bool with false as the default.
        /// </summary>
        protected bool m_refIsAutoResetEnabled;

        public bool IsAutoResetEnabled
        {
            get { return m_refIsAutoResetEnabled; }
            set
            {
                bool refOldValue = m_refIsAutoResetEnabled;
                if (m_refIsAutoResetEnabled != value)
                {
                    m_refIsAutoResetEnabled = value;
                    NotifyPropertyChanged("IsAutoResetEnabled");
                    RaiseIsAutoResetEnabledChanged(refOldValue, m_refIsAutoResetEnabled);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsAutoResetEnabledChanged = null;

        protected void RaiseIsAutoResetEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (IsAutoResetEnabledChanged != null)
                IsAutoResetEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
        #endregion

        #region Domain Component Attributes (Accessors :: BottomLayer)

        protected CollectionVM m_refBottomLayer = null;

        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWRegisterChild]
        [Browsable(true)]
        public virtual CollectionVM BottomLayer
        {
            // The three layer setters differ only in field and event; each one notifies and raises
            // its event before HandleAnyLayerChanged adjusts references and rebuilds the internal
            // visuals list.
            get { return m_refBottomLayer; }
            set
            {
                CollectionVM refOldValue = m_refBottomLayer;
                if (m_refBottomLayer != value)
                {
                    m_refBottomLayer = value;
                    NotifyPropertyChanged("BottomLayer");
                    RaiseBottomLayerChanged(refOldValue, m_refBottomLayer);
                    HandleAnyLayerChanged(refOldValue, m_refBottomLayer);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<CollectionVM> BottomLayerChanged = null;

        protected void RaiseBottomLayerChanged(CollectionVM refOldValue, CollectionVM refNewValue)
        {
            if (BottomLayerChanged != null)
                BottomLayerChanged(this, new IFWPropertyChangedEventArgs<CollectionVM>(refOldValue, refNewValue));
        }

        #endregion

        #region Domain Component Attributes (Accessors :: MiddleLayer)

        protected CollectionVM m_refMiddleLayer = null;

        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWRegisterChild]
        public virtual CollectionVM MiddleLayer
        {
            get { return m_refMiddleLayer; }
            set
            {
                CollectionVM refOldValue = m_refMiddleLayer;
                if (m_refMiddleLayer != value)
                {
                    m_refMiddleLayer = value;
                    NotifyPropertyChanged("MiddleLayer");
                    RaiseMiddleLayerChanged(refOldValue, m_refMiddleLayer);
                    HandleAnyLayerChanged(refOldValue, m_refMiddleLayer);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<CollectionVM> MiddleLayerChanged = null;

        protected void RaiseMiddleLayerChanged(CollectionVM refOldValue, CollectionVM refNewValue)
        {
            if (MiddleLayerChanged != null)
                MiddleLayerChanged(this, new IFWPropertyChangedEventArgs<CollectionVM>(refOldValue, refNewValue));
        }

        #endregion

        #region Domain Component Attributes (Accessors :: TopLayer)

        protected CollectionVM m_refTopLayer = null;

        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWRegisterChild]
        [Browsable(true)]
        public virtual CollectionVM TopLayer
        {
            get { return m_refTopLayer; }
            set
            {
                CollectionVM refOldValue = m_refTopLayer;
                if (m_refTopLayer != value)
                {
                    m_refTopLayer = value;
                    NotifyPropertyChanged("TopLayer");
                    RaiseTopLayerChanged(refOldValue, m_refTopLayer);
                    HandleAnyLayerChanged(refOldValue, m_refTopLayer);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<CollectionVM> TopLayerChanged = null;

        protected void RaiseTopLayerChanged(CollectionVM refOldValue, CollectionVM refNewValue)
        {
            if (TopLayerChanged != null)
                TopLayerChanged(this, new IFWPropertyChangedEventArgs<CollectionVM>(refOldValue, refNewValue));
        }
        #endregion

        #region Helper (Attributes Accessors :: ShiftX / ShiftY for the screen)

        /// <summary>
        /// Screen offsets with change notification only; nothing else in this class reads them.
        /// </summary>
        private double m_ShiftX = 0;

        public double ShiftX
        {
            get { return m_ShiftX; }
            set
            {
                // Compared through IFWMathHelper.Equal rather than ==, so a notification is raised
                // only when that helper reports a difference.
                if (!IFWMathHelper.Equal(value, m_ShiftX))
                {
                    m_ShiftX = value;
                    NotifyPropertyChanged("ShiftX");
                }
            }
        }

        private double m_ShiftY = 0;

        public double ShiftY
        {
            get { return m_ShiftY; }
            set
            {
                if (!IFWMathHelper.Equal(value, m_ShiftY))
                {
                    m_ShiftY = value;
                    NotifyPropertyChanged("ShiftY");
                }
            }
        }

        #endregion

        /// <summary>
        /// Ordered bottom, middle, top, skipping null layers; rebuilt by UpdateInternalVisuals and
        /// read by GetChildrenCount and GetChild.
        /// </summary>
        protected List<IFWVisualVM> m_lstInternalVisuals = new List<IFWVisualVM>();

        #region Constructors

        /// <summary>
        /// Leaves ServicesLocator and Model unset; the other constructors chain here.
        /// </summary>
        public ScreenVM()
        {
        }

        /// <summary>
        /// The model constructor chains through here so the locator exists before Model is
        /// assigned, which lets HandleModelChanged register the mapping.
        /// </summary>
        public ScreenVM(IIFWServicesLocator refServicesLocator)
            : this()
        {
            ServicesLocator = refServicesLocator;
        }
        #endregion

        #region Polymorphism (Methods :: IFWCompositeVM Overrides)

        /// <summary>
        /// After the base update, the new locator is pushed to each existing layer so they keep the
        /// same locator as the screen.
        /// </summary>
        protected override void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            base.HandleServicesLocatorChanged(refOldValue, refNewValue);
            if (BottomLayer != null)
                BottomLayer.ServicesLocator = refNewValue;

            if (MiddleLayer != null)
                MiddleLayer.ServicesLocator = refNewValue;

            if (TopLayer != null)
                TopLayer.ServicesLocator = refNewValue;
        }

        /// <summary>
        /// A null control is accepted; any other control must implement IScreenControl. The check
        /// runs after the base handler, so the base has already processed the control when the
        /// exception is thrown.
        /// </summary>
        protected override void HandleVisualControlChanged(IIFWVisualControl refOldValue, IIFWVisualControl refNewValue)
        {
            base.HandleVisualControlChanged(refOldValue, refNewValue);
            if (refNewValue != null && !(refNewValue is IScreenControl))
                throw new Exception("Invalid control for screen");
        }
        #endregion

        #region Methods

        /// <summary>
        /// The old view is unlinked from this screen before its reference is released; the new view
        /// is referenced before it is linked.
        /// </summary>
        protected void HandleViewChanged(ScreenViewVM refOldValue, ScreenViewVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.Screen = null;
                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference();
                refNewValue.Screen = this;

                //Style
                SynchronizeVMFromModel("Style");
            }
        }

        /// <summary>
        /// Shared by all three layer setters. The new layer is referenced, has virtualization
        /// ignored and takes the screen's locator, then the internal visuals list is rebuilt from
        /// the current layer values.
        /// </summary>
        private void HandleAnyLayerChanged(CollectionVM refOldValue, CollectionVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference();
                refNewValue.IgnoreVirtualization = true;
                refNewValue.ServicesLocator = ServicesLocator;
            }
            UpdateInternalVisuals();
        }

        /// <summary>
        /// A fresh list replaces the old one rather than being cleared in place. Example: with only
        /// MiddleLayer and TopLayer set, the list holds two items and GetChild(0) returns
        /// MiddleLayer.
        /// </summary>
        protected void UpdateInternalVisuals()
        {
            m_lstInternalVisuals = new List<IFWVisualVM>();
            if (BottomLayer != null)
                m_lstInternalVisuals.Add(BottomLayer);
            if (MiddleLayer != null)
                m_lstInternalVisuals.Add(MiddleLayer);
            if (TopLayer != null)
                m_lstInternalVisuals.Add(TopLayer);
        }

        /// <summary>
        /// Depth-first, case-insensitive search by lower-casing both sides with the invariant
        /// culture; the first match wins. A screen is searched through its layers but its own name
        /// is never matched; a collection matches on its own name, then searches the visuals of its
        /// visual providers; an asset matches on its own name only. strVisualName must not be null,
        /// since ToLowerInvariant is called on it.
        /// </summary>
        protected IFWVisualVM GetVisualByName(IFWVisualVM refVisualVM, string strVisualName)
        {
            if (refVisualVM is ScreenVM)
            {
                ScreenVM refScreenVM = refVisualVM as ScreenVM;

                foreach (CollectionVM refLayerVM in refScreenVM.GetLayers())
                {
                    if (refLayerVM.Name.ToLowerInvariant() == strVisualName.ToLowerInvariant())
                        return refLayerVM;

                    // A layer whose own name does not match is recursed into; this call re-checks
                    // the layer's name in the CollectionVM branch before searching its providers.
                    IFWVisualVM refResultVM = GetVisualByName(refLayerVM, strVisualName);
                    if (refResultVM != null)
                        return refResultVM;
                }
            }
            else if (refVisualVM is CollectionVM)
            {
                CollectionVM refCollectionVM = refVisualVM as CollectionVM;

                if (refCollectionVM.Name.ToLowerInvariant() == strVisualName.ToLowerInvariant())
                    return refCollectionVM;
                // Providers that are not visual providers are skipped.
                foreach (IFWCollectionItemProviderVM refProviderVM in refCollectionVM.Providers)
                {
                    IFWVisualCollectionItemProviderVM refVisualProviderVM = refProviderVM as IFWVisualCollectionItemProviderVM;
                    if (refVisualProviderVM != null)
                    {
                        IFWVisualVM refResultVM = GetVisualByName(refVisualProviderVM.Visual, strVisualName);
                        if (refResultVM != null)
                            return refResultVM;
                    }
                }
            }
            else if (refVisualVM is AssetVM)
            {
                AssetVM refAssetVM = refVisualVM as AssetVM;

                if (refAssetVM.Name.ToLowerInvariant() == strVisualName.ToLowerInvariant())
                    return refAssetVM;
            }
            return null;
        }

        /// <summary>
        /// Lists names for a screen by concatenating each layer's result in bottom, middle, top
        /// order. For a collection only its direct Children that are containable visuals are
        /// listed, without recursing and without the collection's own name; for an asset only its
        /// own name. Null or empty names are left out, and other visual types give an empty list.
        /// </summary>
        protected List<string> GetVisualNames(IFWVisualVM refRootVisualVM)
        {
            List<string> lstResultNames = new List<string>();
            if (refRootVisualVM is ScreenVM)
            {
                ScreenVM refScreenVM = refRootVisualVM as ScreenVM;
                foreach (CollectionVM refLayerVM in refScreenVM.GetLayers())
                {
                    List<string> lstLayerNames = GetVisualNames(refLayerVM);
                    if (lstLayerNames != null && lstLayerNames.Count > 0)
                        lstResultNames.AddRange(lstLayerNames);
                }
            }
            else if (refRootVisualVM is CollectionVM)
            {
                CollectionVM refCollectionVM = refRootVisualVM as CollectionVM;
                foreach (var refTreeVM in refCollectionVM.Children)
                {

                    // Children are read here, while GetVisualByName goes through Providers, so the
                    // two methods walk different members of a collection.
                    IFWContainableVisualVM refVisualVM = refTreeVM as IFWContainableVisualVM;
                    if (refVisualVM != null && !String.IsNullOrEmpty(refVisualVM.Name))
                        lstResultNames.Add(refVisualVM.Name);
                }
            }
            else if (refRootVisualVM is AssetVM)
            {
                AssetVM refAssetVM = refRootVisualVM as AssetVM;
                if (!String.IsNullOrEmpty(refAssetVM.Name))
                    lstResultNames.Add(refAssetVM.Name);
            }
            return lstResultNames;
        }
        #endregion

        #region IModalVM Implementation (Methods)

        /// <summary>
        /// Relays the entering transition to the view and shows the screen; without a ScreenView
        /// nothing happens and IsVisible is left unchanged.
        /// </summary>
        public void HandleEntering()
        {
            if (ScreenView != null)
            {
                if (ScreenView != null)
                    ScreenView.RaiseEntering();
                IsVisible = true;
            }
        }

        public void HandleEntered()
        {
            if (ScreenView != null)
            {
                if (ScreenView != null)
                    ScreenView.RaiseEntered();
                IsVisible = true;
            }
        }

        /// <summary>
        /// Leaving still keeps the screen visible; only HandleLeft hides it.
        /// </summary>
        public void HandleLeaving()
        {
            if (ScreenView != null)
            {
                if (ScreenView != null)
                    ScreenView.RaiseLeaving();
                IsVisible = true;
            }
        }

        /// <summary>
        /// Hides the screen once the transition is complete. The stop-animation request is raised
        /// even when there is no ScreenView.
        /// </summary>
        public void HandleLeft()
        {
            if (ScreenView != null)
            {
                if (ScreenView != null)
                    ScreenView.RaiseLeft();
                IsVisible = false;
            }
            RaiseStopAnimationRequested();
        }
        #endregion

        #region IPresentationNode
        /// <summary>
        /// Returns a new list on each call in bottom, middle, top order, omitting null layers;
        /// callers may modify it without affecting the screen.
        /// </summary>
        public List<CollectionVM> GetLayers()
        {
            List<CollectionVM> refLayers = new List<CollectionVM>();
            if (BottomLayer != null)
                refLayers.Add(BottomLayer);
            if (MiddleLayer != null)
                refLayers.Add(MiddleLayer);
            if (TopLayer != null)
                refLayers.Add(TopLayer);

            return refLayers;
        }

        /// <summary>
        /// Public entry point that starts the recursive search at this screen.
        /// </summary>
        public IFWVisualVM GetVisualByName(string strVisualName)
        {
            return GetVisualByName(this, strVisualName);
        }

        public List<string> GetVisualNames()
        {
            return GetVisualNames(this);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Reloads the space model (retrieves its domain).
        /// </summary>
        public void ReloadSpace()
        {
            State = new IFWLoadingStateVM();
            SpaceModel refSpaceModel = Model;
            IPlayerBindingService refBindingServicePlayer = null;
            if (ServicesLocator != null)
            {
                if (ServicesLocator.HasService<Assets.Bindings.Services.IIFWBindingService>())
                {
                    refBindingServicePlayer = ServicesLocator.Resolve<Assets.Bindings.Services.IIFWBindingService>() as IPlayerBindingService;
                    if (refBindingServicePlayer != null)
                    {
                        refBindingServicePlayer.EnterResetSpaceMode();
                    }
                }
            }
            // Assigning the same reference directly would be ignored by the setter's equality
            // check, so null is assigned first.
            Model = null;
            Model = refSpaceModel;
            if (ScreenView != null)
            {
                ScreenView.ScreenLoadingMode = ScreenLoadingMode.Complete;
            }

            if (refBindingServicePlayer != null)
            {
                refBindingServicePlayer.ExitResetSpaceMode();
            }

            State = new IFWNominalStateVM();

        }
        #endregion

        #region IFWDisposableObject (Methods: Implementation)

        /// <summary>
        /// Clears the layers, view and background asset through their setters so each releases its
        /// reference, then clears Model so HandleModelChanged disposes Properties, Attachments and
        /// the layer synchronization before the base dispose.
        /// </summary>
        public override void Dispose()
        {
            /*
             * Definition of the disposable objects. 
             */

            // Layers.
            BottomLayer = null;
            MiddleLayer = null;
            TopLayer = null;
            ScreenView = null;
            BackgroundAsset = null;
            Model = null;
            base.Dispose();
        }
        #endregion

        #region IFWComposite (Methods: Implementations)

        /// <summary>
        /// Counts only the non-null layers held in m_lstInternalVisuals, so the result is between
        /// zero and three.
        /// </summary>
        public int GetChildrenCount()
        {
            return m_lstInternalVisuals.Count();
        }

        /// <summary>
        /// Indexes the internal list directly, so an index outside 0 to GetChildrenCount() - 1
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public IFWVisualVM GetChild(int nIndex)
        {
            return m_lstInternalVisuals[nIndex];
        }

        /// <summary>
        /// Exact, case-sensitive comparison against each layer's name, unlike GetVisualByName;
        /// returns null when no layer matches.
        /// </summary>
        public IFWVisualVM GetChild(string strName)
        {
            return m_lstInternalVisuals.Where(item => item.Name == strName).FirstOrDefault();
        }

        public override IFWAbstractViewVM View { get { return m_refScreenView; } }
        #endregion
    }
}

using SellaNex.Assets.Assets;
using SellaNex.Assets.Attachments;
using SellaNex.Assets.Bindings.Services;
using SellaNex.Assets.Common;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Services.TemporaryVisuals;
using SellaNex.Assets.Services.VisualNaming;
using SellaNex.Assets.Templates;
using SellaNex.Assets.Visuals;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Common.Services;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Services.Bindings;
using SellaNex.Presentation.Model.Templates;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Services;
using SellaNex.Presentation.Transitions.ScreenTransitions;
using SellaNex.Presentation.ViewModel.Controls;
using SellaNex.Presentation.ViewModel.Mapping;
using SellaNex.Presentation.ViewModel.Services;
using SellaNex.Presentation.ViewModel.Services.VisualNaming;
using SellaNex.Presentation.ViewModel.Visuals.Attachments;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using SellaNex.Presentation.ViewModel.Visuals.Contract;
using SellaNex.Presentation.ViewModel.Visuals.ExternalAsset;
using SellaNex.Presentation.ViewModel.Visuals.Properties;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.Presentation.Visuals.Layer;
using SellaNex.Presentation.Visuals.Presentation.Events;
using SellaNex.Presentation.Visuals.Screen;
using SellaNex.Presentation.Views;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace SellaNex.Presentation.Visuals.Presentation
{

    public class PresentationVM : IFWVisualVM, IIFWVisualNode, IModelConsumer<PresentationModel>, IModelConsumer, IPresentationNode
    {

        #region Public events
        public static IFWTreeEvent NavigationRequestedEvent = new IFWTreeEvent("NavigationRequested", IFWRoutingMode.Bubbling);
        public static IFWTreeEvent ChangeLanguageRequestedEvent = new IFWTreeEvent("ChangeLanguageRequested", IFWRoutingMode.Bubbling);
        public static IFWTreeEvent FlipPresentationRequestedEvent = new IFWTreeEvent("FlipPresentationRequested", IFWRoutingMode.Bubbling);

        public event NavigationRequestedDelegate NavigationRequested
        {
            add { AddTreeEventHandler(NavigationRequestedEvent, value); }
            remove { RemoveTreeEventHandler(NavigationRequestedEvent, value); }
        }

        public event IFWTreeEventHandler<IFWTreeEventArgs<string>> ChangeLanguageRequested
        {
            add { AddTreeEventHandler(ChangeLanguageRequestedEvent, value); }
            remove { RemoveTreeEventHandler(ChangeLanguageRequestedEvent, value); }
        }

        public event FlipPresentationRequestedDelegate FlipPresentationRequested
        {
            add { AddTreeEventHandler(FlipPresentationRequestedEvent, value); }
            remove { RemoveTreeEventHandler(FlipPresentationRequestedEvent, value); }
        }
        #endregion

        #region Private constants
        private string m_strFontsRootFolder = "Contents";
        private string m_strExternalAssetsRootFolder = "InterfaceAssets";
        private string m_strDirectoriesRootFolder = "Collection";
        #endregion

        #region Protected members
        protected IFWSynchronizedCollection<SpaceModel, ScreenVM> m_refSyncSpacesCollection = null;
        protected IFWSynchronizedCollection<LayerModel, Visuals.Layer.LayerVM> m_refSyncLayersCollection = null;
        protected IFWSynchronizedCollection<ContractModel, ResolvableVM> m_refSyncContractsCollection = null;
        protected IFWSynchronizedCollection<ExternalConvertersModel, ExternalAssetVM> m_refSyncConvertersCollection = null;
        protected IFWSynchronizedCollection<ExternalAssetModel, ExternalAssetVM> m_refSyncExternalAssetsCollection = null;
        protected bool m_bSettingModel = false;

        protected PresentationModel m_refModel;

        protected IPProperties<PresentationModel> m_refProperties = null;

        protected IFWObservableCollection<ScreenVM> m_lstScreens = null;
        protected ScreenVM m_refCurrentScreen = null;

        protected CollectionVM m_refBottomLayer = null;
        protected CollectionVM m_refTopLayer = null;

        protected string m_refLanguage = "";
        protected IFWKeyboardLanguage m_refKeyboardLanguage = IFWKeyboardLanguage.USInternational;

        protected int m_nWidth = 1920;
        protected int m_nHeight = 1080;

        protected IFWObservableCollection<ResolvableVM> m_refSharedContracts = null;
        protected IFWObservableCollection<ExternalAssetVM> m_refConverters = null;
        protected IFWObservableCollection<ExternalAssetVM> m_refExternalAssets = null;

        protected Stack<string> m_refPreviousScreens = new Stack<string>();
        protected Stack<string> m_refNextScreens = new Stack<string>();

        protected double m_refOrientation = 0;
        protected bool m_bAllowRemoteControl = false;
        protected bool m_bPlayOnly = false;

        protected Platform m_ePlatform = Platform.windows;

        protected bool m_refNavigateWithKeyboardEnabled = false;

        protected List<IFWVisualVM> m_lstInternalVisuals = new List<IFWVisualVM>();

        #endregion

        #region Private members
        private IPlayerNavigationService m_refPlayerNavigationService;
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public PresentationVM()
        {
            Screens = new IFWObservableCollection<ScreenVM>();
            SharedContracts = new IFWObservableCollection<ResolvableVM>();
            Converters = new IFWObservableCollection<ExternalAssetVM>();
            ExternalAssets = new IFWObservableCollection<ExternalAssetVM>();

            // Abonnement aux évènements
            NavigationRequested += OnNavigationRequested;
            ChangeLanguageRequested += OnChangeLanguageRequested;
            FlipPresentationRequested += OnFlipPresentationRequested;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">The services locator</param>
        public PresentationVM(IIFWServicesLocator refServicesLocator)
            : this()
        {
            ServicesLocator = refServicesLocator;
            // Abonnement au service de navigation
            if (ServicesLocator.HasService<IPlayerNavigationService>())
            {
                // The navigation service is given this VM and its events are subscribed here;
                // Dispose releases both.
                m_refPlayerNavigationService = ServicesLocator.Resolve<IPlayerNavigationService>();
                m_refPlayerNavigationService.PresentationVM = this;
                m_refPlayerNavigationService.NavigationRequestedEvent += OnNavigationRequestedEvent;
                m_refPlayerNavigationService.FlipApplicationRequestedEvent += OnFlipPresentationRequested;
                m_refPlayerNavigationService.CloseApplicationRequestedEvent += OnCloseApplicationRequestedEvent;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">The services locator</param>
        /// <param name="refPresentationModel">The underlying model</param>
        public PresentationVM(IIFWServicesLocator refServicesLocator, PresentationModel refPresentationModel)
            : this(refServicesLocator)
        {
            Model = refPresentationModel;
        }
        #endregion

        #region ModelVMCompositeMapping
        /// <summary>
        /// Get the external asset vm correspondant to an external asset name
        /// </summary>
        /// <param name="strExternalAssetName">The external asset name</param>
        /// <returns>The external asset vm correspondant to the external asset name</returns>
        public ExternalAssetVM GetExternalAssetByName(string strExternalAssetName)
        {
            if (Model != null)
            {
                ExternalAssetModel refExternalAssetModel = Model.GetExternalAssetByName(strExternalAssetName);
                if (refExternalAssetModel != null)
                {
                    return ModelVMCompositeMappingServiceHelper.GetCompositeVM(ServicesLocator, refExternalAssetModel) as ExternalAssetVM;
                }
            }
            return null;
        }
        #endregion

        #region IFWCompositeVM
        /// <summary>
        /// Get the visual root of the tree by searching only starting from the presentation
        /// </summary>
        /// <param name="strVisualName">The name of the visual to retrieve</param>
        /// <returns>The visual sought</returns>
        public IFWVisualVM GetVisualByName(string strVisualName)
        {
            // Lookup order is top layer, then bottom layer, then the current screen only, so a
            // name on a layer hides the same name on a screen, and names on screens that are not
            // current are never found.
            IFWVisualVM refVisualVM = null;

            if (TopLayer != null)
            {
                refVisualVM = TopLayer.GetVisualByName(strVisualName);
            }

            if (refVisualVM == null)
            {
                if (BottomLayer != null)
                {
                    refVisualVM = BottomLayer.GetVisualByName(strVisualName);
                }

                if (refVisualVM == null && CurrentScreen != null)
                {
                    refVisualVM = CurrentScreen.GetVisualByName(strVisualName);
                }
            }

            return refVisualVM;
        }

        /// <summary>
        /// Get the visual root of the tree by searching using its path
        /// </summary>
        /// <param name="strVisualPath">The path of the visual to retrieve</param>
        /// <returns>The visual sought</returns>
        public IFWVisualVM GetVisualByPath(string strVisualPath)
        {
            if (Model != null)
            {
                string strEndPath;
                VisualModel refVisualModel = Model.GetCompositeByPath(strVisualPath, out strEndPath) as VisualModel;
                if (refVisualModel != null)
                {
                    IFWVisualVM refVisualVM = ModelVMCompositeMappingServiceHelper.GetCompositeVM(ServicesLocator, refVisualModel) as IFWVisualVM;

                    // The composite matched by the path prefix is returned only if the remaining
                    // part of the path, strEndPath, exists as a property on it.
                    if (PresentationHelper.ExistsPropertyPath(refVisualVM, strVisualPath, strEndPath))
                    {
                        return refVisualVM;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Get the shared contract by its name
        /// </summary>
        /// <param name="strSharedContractName">the shared contract name to search</param>
        /// <returns>The shared contract sought</returns>
        public IFWResolvableVM GetSharedContractByName(string strSharedContractName)
        {
            if (Model != null)
            {
                ContractModel refContractModel = Model.GetContractByName(strSharedContractName);
                if (refContractModel != null)
                {
                    return ModelVMCompositeMappingServiceHelper.GetCompositeVM(ServicesLocator, refContractModel) as IFWResolvableVM;
                }
            }
            return null;
        }

        /// <summary>
        /// Get the shared contract by its domain
        /// </summary>
        /// <param name="strSharedContractDomain">the shared contract domain to search</param>
        /// <returns>The shared contract sought</returns>
        public IFWResolvableVM GetSharedContractByDomain(string strSharedContractDomain)
        {
            if (Model != null)
            {
                ContractModel refContractModel = Model.GetContractByDomain(strSharedContractDomain);
                if (refContractModel != null)
                {
                    return ModelVMCompositeMappingServiceHelper.GetCompositeVM(ServicesLocator, refContractModel) as IFWResolvableVM;
                }
            }
            return null;
        }
        #endregion

        #region Model
        /// <summary>
        /// The underlying model consumed by the view model
        /// </summary>
        [IstarSync(skip = true)]
        public PresentationModel Model
        {
            get
            {
                return m_refModel;
            }
            set
            {
                PresentationModel refOldValue = m_refModel;
                if (m_refModel != value)
                {
                    m_refModel = value;

                    HandleModelChanged(refOldValue, m_refModel);
                    NotifyPropertyChanged("Model");

                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }

        /// <summary>
        /// Gives opportunity to observe changes made to the underlying model
        /// </summary>
        public event IFWPropertyChangedEventHandler<PresentationModel> ModelChanged;

        /// <summary>
        /// Raise the event notifying the change of the underlying model
        /// </summary>
        /// <param name="refOldValue">The old value of the underlying model</param>
        /// <param name="refNewValue">The new value of the underlying model</param>
        protected void RaiseModelChanged(PresentationModel refOldValue, PresentationModel refNewValue)
        {
            if (ModelChanged != null)
            {
                ModelChanged(this, new IFWPropertyChangedEventArgs<PresentationModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Occurs when the underlying model changes
        /// </summary>
        /// <param name="refOldValue">The old value of the underlying model</param>
        /// <param name="refNewValue">The new value of the underlying model</param>
        protected virtual void HandleModelChanged(PresentationModel refOldValue, PresentationModel refNewValue)
        {
            // The old model is torn down in full, including the template handler, the mapping and
            // every synchronized collection, before the new one is wired, so no VM stays attached
            // to two models.
            if (refOldValue != null)
            {
                if (refOldValue.Templates != null)
                {
                    refOldValue.Templates.DataChanged -= OnTemplatesDataChanged;
                }

                if (ServicesLocator != null)
                {
                    // Removing the mapping keeps lookups such as GetCompositeVM from resolving the
                    // old model to this VM.
                    ModelVMCompositeMappingServiceHelper.RemoveMapping(ServicesLocator, refOldValue, this);
                }

                if (m_refSyncContractsCollection != null)
                {
                    m_refSyncContractsCollection.Dispose();
                    m_refSyncContractsCollection = null;
                }

                if (m_refSyncConvertersCollection != null)
                {
                    m_refSyncConvertersCollection.Dispose();
                    m_refSyncConvertersCollection = null;
                }

                if (m_refSyncExternalAssetsCollection != null)
                {
                    m_refSyncExternalAssetsCollection.Dispose();
                    m_refSyncExternalAssetsCollection = null;
                }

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

                if (m_refSyncSpacesCollection != null)
                {
                    m_refSyncSpacesCollection.Dispose();
                    m_refSyncSpacesCollection = null;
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
                {
                    refNewValue.Templates.DataChanged += OnTemplatesDataChanged;
                }

                if (ServicesLocator != null)
                {
                    ModelVMCompositeMappingServiceHelper.AddMapping(ServicesLocator, refNewValue, this);
                }
                
                // These three run before the synchronized collections are created; the loading
                // indicator settings go straight to the runtime service and do not depend on
                // children.
                SynchronizeVMFromModel("DataPath");
                SynchronizeVMFromModel("ShowLoadingIndicator");
                SynchronizeVMFromModel("LoadingIndicatorStyle");

                // The shared contracts, converters and external assets are synchronized before the
                // spaces and layers, so their VMs are registered in the domain component library
                // before any screen is built that might resolve them.
                m_refSyncContractsCollection = new IFWSynchronizedCollection<ContractModel, ResolvableVM>(refNewValue, "Contracts",
                                        CreateContractVMItem, FinalizeRemoveContractVM);
                m_refSyncConvertersCollection = new IFWSynchronizedCollection<ExternalConvertersModel, ExternalAssetVM>(refNewValue, "Converters",
                                        CreateConverterVMItem, FinalizeConverterVM);
                m_refSyncExternalAssetsCollection = new IFWSynchronizedCollection<ExternalAssetModel, ExternalAssetVM>(refNewValue, "ExternalAssets",
                                        CreateExternalAssetVMItem, FinalizeExternalAssetVM);
                
                Properties = new IPProperties<PresentationModel>(this, refNewValue);
                Attachments = new IPAttachments(this, refNewValue);
                
                m_refSyncSpacesCollection = new IFWSynchronizedCollection<SpaceModel, ScreenVM>(refNewValue, "Spaces",
                                                CreateScreenVMItem, FinalizeRemoveScreenVM);
                m_refSyncLayersCollection = new IFWSynchronizedCollection<LayerModel, Visuals.Layer.LayerVM>(refNewValue, "Layers",
                                                CreateLayerVMItem, FinalizeRemoveLayerVM);
                
                //Dans tous les cas, il ne faut pas faire du displayedconttrolvm tant qu'on n'a pas setté le vm
                //Si on set devant le displayedcontrol dans le setModel, ça va être laggé à cause du displayed control
                m_bSettingModel = true;

                // Liaison des propriétés
                SynchronizeVMFromModel("Templates");
                SynchronizeVMFromModel("KeyboardLanguage");
                SynchronizeVMFromModel("Language");
                SynchronizeVMFromModel("DataSetsFile");
                SynchronizeVMFromModel("Width");
                SynchronizeVMFromModel("Height");
                SynchronizeVMFromModel("Name");
                SynchronizeVMFromModel("AllowRemoteControl");
                SynchronizeVMFromModel("NavigateWithKeyboardEnabled");

                // Initialisation des spaces visibles en if mode
                if (!PlayerRuntimeStatusHelper.IsInDesignMode(ServicesLocator))
                {
                    if (refNewValue.StartUpSpace != null)
                    {
                        SetCurrentScreen(refNewValue.StartUpSpace);
                    }
                    else if (refNewValue.Spaces != null && refNewValue.Spaces.Count > 0)
                    {
                        SetCurrentScreen(refNewValue.Spaces[0]);
                    }
                }

                //initialise les propriétés
                PresentationHelper.InitializeProperties(refNewValue, this, IFWCompositePartTypes.Children, null);

                m_bSettingModel = false;

            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// All view model properties
        /// </summary>
        public IPProperties<PresentationModel> Properties
        {
            get
            {
                return m_refProperties;
            }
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

        #region Children
        #region Screens
        /// <summary>
        /// All the presentation screens
        /// </summary>
        [IFWRegisterChildrenCollection]
        public IFWObservableCollection<ScreenVM> Screens
        {
            get
            {
                return m_lstScreens;
            }
            set
            {
                //on détruit l'ancienne collection si elle existe et si elle change
                if (m_lstScreens != value)
                {
                    if (m_lstScreens != null)
                    {
                        m_lstScreens.Clear();
                        m_lstScreens.ItemAdded -= OnScreenAdded;
                        m_lstScreens.ItemRemoved -= OnScreenRemoved;
                    }
                    m_lstScreens = value;
                    if (m_lstScreens != null)
                    {
                        m_lstScreens.ItemAdded += OnScreenAdded;
                        m_lstScreens.ItemRemoved += OnScreenRemoved;
                    }
                    NotifyPropertyChanged("Screens");
                }
            }
        }
        #endregion
        #region CurrentScreen
        /// <summary>
        /// The current screen
        /// </summary>
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        public virtual ScreenVM CurrentScreen
        {
            get
            {
                return m_refCurrentScreen;
            }
            set
            {
                ScreenVM refOldValue = m_refCurrentScreen;
                if (refOldValue != value)
                {
                    // Only a screen held in Screens, or null, may become current; anything else
                    // throws, which is why DoNavigation takes its target from GetScreenByName.
                    if (Screens.Contains(value) || value == null)
                    {
                        m_refCurrentScreen = value;

                        HandleCurrentScreenChanged(refOldValue, m_refCurrentScreen);
                        NotifyPropertyChanged("CurrentScreen");

                        RaiseCurrentScreenChanged(refOldValue, m_refCurrentScreen);
                       
                    }
                    else
                    {
                        throw new Exception("Cannot navigate to a space that isn't registered");
                    }
                }
            }
        }

        /// <summary>
        /// Gives opportunity to observe changes made to the current screen
        /// </summary>
        public event IFWPropertyChangedEventHandler<ScreenVM> CurrentScreenChanged;

        /// <summary>
        /// Raise the event notifying the change of the current screen
        /// </summary>
        /// <param name="refOldValue">The old value of the current screen</param>
        /// <param name="refNewValue">The new value of the current screen</param>
        protected void RaiseCurrentScreenChanged(ScreenVM refOldValue, ScreenVM refNewValue)
        {
            if (CurrentScreenChanged != null)
            {
                CurrentScreenChanged(this, new IFWPropertyChangedEventArgs<ScreenVM>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region BottomLayer
        /// <summary>
        /// The bottom layer
        /// </summary>
        [IFWRegisterChild]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        public virtual CollectionVM BottomLayer
        {
            get
            {
                return m_refBottomLayer;
            }
            set
            {
                CollectionVM refOldValue = m_refBottomLayer;
                if (refOldValue != value)
                {
                    m_refBottomLayer = value;

                    NotifyPropertyChanged("BottomLayer");
                    RaiseBottomLayerChanged(refOldValue, m_refBottomLayer);

                    HandleAnyLayerChanged(refOldValue, m_refBottomLayer);
                }
            }
        }

        /// <summary>
        /// Gives opportunity to observe changes made to the bottom layer
        /// </summary>
        public event IFWPropertyChangedEventHandler<CollectionVM> BottomLayerChanged;

        /// <summary>
        /// Raise the event notifying the change of the bottom layer
        /// </summary>
        /// <param name="refOldValue">The old value of the bottom layer</param>
        /// <param name="refNewValue">The new value of the bottom layer</param>
        protected void RaiseBottomLayerChanged(CollectionVM refOldValue, CollectionVM refNewValue)
        {
            if (BottomLayerChanged != null)
            {
                BottomLayerChanged(this, new IFWPropertyChangedEventArgs<CollectionVM>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region TopLayer
        /// <summary>
        /// The top layer
        /// </summary>
        [IFWRegisterChild]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        public virtual CollectionVM TopLayer
        {
            get
            {
                return m_refTopLayer;
            }
            set
            {
                CollectionVM refOldValue = m_refTopLayer;
                if (refOldValue != value)
                {
                    m_refTopLayer = value;

                    NotifyPropertyChanged("TopLayer");
                    RaiseTopLayerChanged(refOldValue, m_refTopLayer);

                    HandleAnyLayerChanged(refOldValue, m_refTopLayer);
                }
            }
        }

        /// <summary>
        /// Gives opportunity to observe changes made to the top layer
        /// </summary>
        public event IFWPropertyChangedEventHandler<CollectionVM> TopLayerChanged;

        /// <summary>
        /// Raise the event notifying the change of the top layer
        /// </summary>
        /// <param name="refOldValue">The old value of the top layer</param>
        /// <param name="refNewValue">The new value of the top layer</param>
        protected void RaiseTopLayerChanged(CollectionVM refOldValue, CollectionVM refNewValue)
        {
            if (TopLayerChanged != null)
            {
                TopLayerChanged(this, new IFWPropertyChangedEventArgs<CollectionVM>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region Language
        /// <summary>
        /// Gets the current language of the presentation
        /// </summary>
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        public virtual string Language
        {
            get
            {
                return m_refLanguage;
            }
            set
            {
                string refOldValue = m_refLanguage;
                if (ValidateLanguageChange(refOldValue, value))
                {
                    m_refLanguage = value ?? "";

                    HandleLanguageChanged(refOldValue, m_refLanguage);
                    NotifyPropertyChanged("Language");
                    RaiseLanguageChanged(refOldValue, m_refLanguage);
                }
            }
        }

        /// <summary>
        /// Gives opportunity to observe changes made to the language
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> LanguageChanged;

        /// <summary>
        /// Raise the event notifying the change of the language
        /// </summary>
        /// <param name="refOldValue">The old value of the language</param>
        /// <param name="refNewValue">The new value of the language</param>
        protected void RaiseLanguageChanged(string refOldValue, string refNewValue)
        {
            if (LanguageChanged != null)
            {
                LanguageChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region KeyboardLanguage
        /// <summary>
        /// Gets the keyboard language of the presentation
        /// </summary>
        public IFWKeyboardLanguage KeyboardLanguage
        {
            get
            {
                return m_refKeyboardLanguage;
            }
            set
            {
                IFWKeyboardLanguage refOldValue = m_refKeyboardLanguage;
                if (ValidateKeyboardLanguageChange(refOldValue, value))
                {
                    m_refKeyboardLanguage = value;

                    HandleKeyboardLanguageChanged(refOldValue, m_refKeyboardLanguage);
                    NotifyPropertyChanged("KeyboardLanguage");
                    RaiseKeyboardLanguageChanged(refOldValue, m_refKeyboardLanguage);
                }
            }
        }

        /// <summary>
        /// Gives opportunity to observe changes made to the language
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWKeyboardLanguage> KeyboardLanguageChanged;

        /// <summary>
        /// Raise the event notifying the change of the language
        /// </summary>
        /// <param name="refOldValue">The old value of the language</param>
        /// <param name="refNewValue">The new value of the language</param>
        protected void RaiseKeyboardLanguageChanged(IFWKeyboardLanguage refOldValue, IFWKeyboardLanguage refNewValue)
        {
            if (KeyboardLanguageChanged != null)
            {
                KeyboardLanguageChanged(this, new IFWPropertyChangedEventArgs<IFWKeyboardLanguage>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Ask if we can validate the change of the keyboard language
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">New requested value</param>
        /// <returns>If this value is different from the current keyboard language</returns>
        protected virtual bool ValidateKeyboardLanguageChange(IFWKeyboardLanguage refOldValue, IFWKeyboardLanguage refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// What to do when keyboard language value changed
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleKeyboardLanguageChanged(IFWKeyboardLanguage refOldValue, IFWKeyboardLanguage refNewValue)
        {
            // Spécifie le layout clavier courant
            PlayerRuntimeStatusHelper.SetRuntimeKeyboardLanguage(ServicesLocator, refNewValue);
        }
        #endregion
        #region Width
        /// <summary>
        /// Gets the width of the presentation
        /// </summary>
        [IFWEditable(true)]
        [Browsable(true)]
        [IFWShowHeader(true)]
        public virtual int Width
        {
            get
            {
                return m_nWidth;
            }
            set
            {
                int refOldValue = m_nWidth;
                if (ValidateWidthChange(refOldValue, value))
                {
                    m_nWidth = value;

                    HandleWidthChanged(refOldValue, m_nWidth);
                    NotifyPropertyChanged("Width");
                    RaiseWidthChanged(refOldValue, m_nWidth);
                }
            }
        }

        /// <summary>
        /// Gives opportunity to observe changes made to the width
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> WidthChanged;

        /// <summary>
        /// Raise the event notifying the change of the width
        /// </summary>
        /// <param name="refOldValue">The old value of the width</param>
        /// <param name="refNewValue">The new value of the width</param>
        protected void RaiseWidthChanged(int refOldValue, int refNewValue)
        {
            if (WidthChanged != null)
            {
                WidthChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region Height
        /// <summary>
        /// Gets the height of the presentation
        /// </summary>
        [IFWShowHeader(true)]
        [Browsable(true)]
        [IFWEditable(true)]
        public virtual int Height
        {
            get
            {
                return m_nHeight;
            }
            set
            {
                int refOldValue = m_nHeight;
                if (ValidateHeightChange(refOldValue, value))
                {
                    m_nHeight = value;

                    HandleHeightChanged(refOldValue, m_nHeight);
                    NotifyPropertyChanged("Height");
                    RaiseHeightChanged(refOldValue, m_nHeight);
                }
            }
        }

        /// <summary>
        /// Gives opportunity to observe changes made to the height
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> HeightChanged;

        /// <summary>
        /// Raise the event notifying the change of the height
        /// </summary>
        /// <param name="refOldValue">The old value of the height</param>
        /// <param name="refNewValue">The new value of the height</param>
        protected void RaiseHeightChanged(int refOldValue, int refNewValue)
        {
            if (HeightChanged != null)
            {
                HeightChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region SharedContracts
        /// <summary>
        /// The view model of the shared contracts
        /// </summary>
        [IFWRegisterChildrenCollection]
        public IFWObservableCollection<ResolvableVM> SharedContracts
        {
            get
            {
                return m_refSharedContracts;
            }
            set
            {
                if (m_refSharedContracts != value)
                {
                    m_refSharedContracts = value;
                    NotifyPropertyChanged("SharedContracts");
                }
            }
        }
        #endregion
        #region Converters
        /// <summary>
        /// The view model of the converters
        /// </summary>
        [IFWRegisterChildrenCollection]
        public IFWObservableCollection<ExternalAssetVM> Converters
        {
            get
            {
                return m_refConverters;
            }
            set
            {
                if (m_refConverters != value)
                {
                    m_refConverters = value;
                    NotifyPropertyChanged("Converters");
                }
            }
        }
        #endregion
        #region ExternalAssets
        /// <summary>
        /// The view model of the external assets
        /// </summary>
        [IFWRegisterChildrenCollection]
        public IFWObservableCollection<ExternalAssetVM> ExternalAssets
        {
            get
            {
                return m_refExternalAssets;
            }
            set
            {
                if (m_refExternalAssets != value)
                {
                    m_refExternalAssets = value;
                    NotifyPropertyChanged("ExternalAssets");
                }
            }
        }
        #endregion

        #region PreviousSpaces
        /// <summary>
        /// Gets the names of the previous spaces
        /// </summary>
        public Stack<string> PreviousScreens
        {
            get
            {
                return m_refPreviousScreens;
            }
        }
        #endregion
        #region NextSpaces
        /// <summary>
        /// Gets the names of the next spaces
        /// </summary>
        public Stack<string> NextScreens
        {
            get
            {
                return m_refNextScreens;
            }
        }
        #endregion
        #region Orientation
        /// <summary>
        /// Gets the orientation of the presentation
        /// </summary>
        public double Orientation
        {
            get
            {
                return m_refOrientation;
            }
            set
            {
                double refOldValue = m_refOrientation;
                if (!IFWMathHelper.Equal(m_refOrientation, value))
                {
                    m_refOrientation = value;
                    NotifyPropertyChanged("Orientation");
                    RaiseOrientationChanged(refOldValue, m_refOrientation);
                }
            }
        }

        /// <summary>
        /// Gives opportunity to observe changes made to the orientation
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> OrientationChanged;

        /// <summary>
        /// Raise the event notifying the change of the orientation
        /// </summary>
        /// <param name="refOldValue">The old value of the orientation</param>
        /// <param name="refNewValue">The new value of the orientation</param>
        protected void RaiseOrientationChanged(double refOldValue, double refNewValue)
        {
            if (OrientationChanged != null)
            {
                OrientationChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region AllowRemoteControl
        /// <summary>
        /// Gets if the presentation can be controlled remotly
        /// </summary>
        public bool AllowRemoteControl
        {
            get
            {
                return m_bAllowRemoteControl;
            }
            set
            {
                if (m_bAllowRemoteControl != value)
                {
                    m_bAllowRemoteControl = value;
                    NotifyPropertyChanged("AllowRemoteControl");
                }
            }
        }

        /// <summary>
        /// Gives opportunity to observe changes made to the AllowRemoteControl property
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> AllowRemoteControlChanged;

        /// <summary>
        /// Raise the event notifying the change of the AllowRemoteControl
        /// </summary>
        /// <param name="refOldValue">The old value of the AllowRemoteControl</param>
        /// <param name="refNewValue">The new value of the AllowRemoteControl</param>
        protected void RaiseOrientationChanged(bool refOldValue, bool refNewValue)
        {
            if (AllowRemoteControlChanged != null)
            {
                AllowRemoteControlChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region ClipItems
        /// <summary>
        /// Gets if the items must be clipped
        /// </summary>
        public bool ClipItems
        {
            get
            {
                // Items are clipped everywhere except in design mode, which needs a runtime
                // service on the locator to be detected.
                if (ServicesLocator != null
                    && ServicesLocator.HasService<IIFWRuntimeService>()
                    && ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode)
                {
                    return false;
                }
                return true;
            }
        }
        #endregion
        #region PlayOnly
        /// <summary>
        /// Gets if the presentation is in player only
        /// </summary>
        public bool PlayOnly
        {
            get
            {
                return m_bPlayOnly;
            }
            set
            {
                if (m_bPlayOnly != value)
                {
                    m_bPlayOnly = value;
                    NotifyPropertyChanged("PlayOnly");
                }
            }
        }

        /// <summary>
        /// Gives opportunity to observe changes made to the PlayOnly property
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> PlayOnlyChanged;

        /// <summary>
        /// Raise the event notifying the change of the PlayOnly
        /// </summary>
        /// <param name="refOldValue">The old value of the PlayOnly</param>
        /// <param name="refNewValue">The new value of the PlayOnly</param>
        protected void RaisePlayOnlyChanged(bool refOldValue, bool refNewValue)
        {
            if (PlayOnlyChanged != null)
            {
                PlayOnlyChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region Platform
        /// <summary>
        /// The platform being used for this presentation
        /// </summary>
        public Platform Platform
        {
            get
            {
                return m_ePlatform;
            }
            set
            {
                Platform refOldValue = m_ePlatform;
                if (m_ePlatform != value)
                {
                    m_ePlatform = value;
                    NotifyPropertyChanged("Platform");
                    RaisePlatformChanged(refOldValue, m_ePlatform);
                }
            }
        }

        /// <summary>
        /// Gives opportunity to observe changes made to the platform
        /// </summary>
        public event IFWPropertyChangedEventHandler<Platform> PlatformChanged;

        /// <summary>
        /// Raise the event notifying the change of the platform
        /// </summary>
        /// <param name="refOldValue">The old value of the platform</param>
        /// <param name="refNewValue">The new value of the platform</param>
        protected void RaisePlatformChanged(Platform refOldValue, Platform refNewValue)
        {
            if (PlatformChanged != null)
            {
                PlatformChanged(this, new IFWPropertyChangedEventArgs<Platform>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region NavigateWithKeyboardEnabled
        /// <summary>
        /// Gets a value representing if the keyboard navigation is enabled or not
        /// </summary>
        public bool NavigateWithKeyboardEnabled
        {
            get
            {
                return m_refNavigateWithKeyboardEnabled;
            }
            set
            {
                bool refOldValue = m_refNavigateWithKeyboardEnabled;
                if (ValidateNavigateWithKeyboardEnabledChange(refOldValue, value))
                {
                    m_refNavigateWithKeyboardEnabled = value;

                    HandleNavigateWithKeyboardEnabledChanged(refOldValue, m_refNavigateWithKeyboardEnabled);
                    NotifyPropertyChanged("NavigateWithKeyboardEnabled");
                    RaiseNavigateWithKeyboardEnabledChanged(refOldValue, m_refNavigateWithKeyboardEnabled);
                }
            }
        }

        /// <summary>
        /// Gives opportunity to observe changes made to the NavigateWithKeyboardEnabled
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> NavigateWithKeyboardEnabledChanged;

        /// <summary>
        /// Raise the event notifying the change of the NavigateWithKeyboardEnabled
        /// </summary>
        /// <param name="refOldValue">The old value of the NavigateWithKeyboardEnabled</param>
        /// <param name="refNewValue">The new value of the NavigateWithKeyboardEnabled</param>
        protected void RaiseNavigateWithKeyboardEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (NavigateWithKeyboardEnabledChanged != null)
            {
                NavigateWithKeyboardEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Ask if we can validate the change of NavigateWithKeyboardEnabled
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">New requested value</param>
        /// <returns>If this value is different from the current NavigateWithKeyboardEnabled value</returns>
        protected virtual bool ValidateNavigateWithKeyboardEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// What to do when NavigateWithKeyboardEnabled value changed
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleNavigateWithKeyboardEnabledChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion
        #endregion
        #region AbstractVisualVM
        /// <summary>
        /// Gets the view if it has one
        /// </summary>
        public override IFWAbstractViewVM View
        {
            get { return null; }
        }
        #endregion

        #region IModelConsumer
        public object GetModel()
        {
            return Model;
        }

        public bool PauseSynchronization { get; set; }

        public bool InitialazingPropertiesFromModel { get; set; }

        public void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
            if (Model == null)
            {
                return;
            }

            switch (strModelPropertyNameToSynchronize)
            {
                case "Language":
                    Language = Model.Language;
                    break;
                case "KeyboardLanguage":
                    KeyboardLanguage = Model.KeyboardLanguage;
                    break;
                case "Name":
                    Name = Model.Name;
                    break;
                case "Width":
                    Width = Model.Width;
                    break;
                case "Height":
                    Height = Model.Height;
                    break;
                case "ShowLoadingIndicator":
                    // The loading indicator is set only when a runtime service is registered; a
                    // null or empty style leaves the current style as it is.
                    if (ServicesLocator != null && ServicesLocator.HasServiceForInterface<IIFWRuntimeService>())
                    {
                        ServicesLocator.Resolve<IIFWRuntimeService>().ShowLoadingIndicator = Model.ShowLoadingIndicator;
                    }
                    break;
                case "LoadingIndicatorStyle":
                    if (ServicesLocator != null && ServicesLocator.HasServiceForInterface<IIFWRuntimeService>() && !string.IsNullOrEmpty(Model.LoadingIndicatorStyle))
                    {
                        ServicesLocator.Resolve<IIFWRuntimeService>().LoadingIndicatorStyle = Model.LoadingIndicatorStyle;
                    }
                    break;
                case "AllowRemoteControl":
                    AllowRemoteControl = Model.AllowRemoteControl;
                    break;
                case "Templates":
                    if (Model.Templates != null)
                    {
                        // Init collection from Model
                        IFWTemplatesCollection refNewTemplates = null;

                        // Templates come either from inline template data or from a resource's
                        // templates; when neither is present, Templates is set to null, which
                        // clears any existing templates.
                        if (Model.Templates.Data is TemplatesCollectionModel)
                        {
                            refNewTemplates = PresentationHelper.PrepareTemplatesCollectionFromModel(Model.Templates.Data as TemplatesCollectionModel);
                        }
                        else if (Model.Templates is ResourcePropertyValueModel)
                        {
                            if (((ResourcePropertyValueModel)Model.Templates).Resource != null)
                            {
                                if (((ResourcePropertyValueModel)Model.Templates).Resource.Templates != null)
                                {
                                    refNewTemplates = PresentationHelper.PrepareTemplatesCollectionFromModel(((ResourcePropertyValueModel)Model.Templates).Resource.Templates);
                                }
                            }
                        }

                        if (refNewTemplates != null)
                        {
                            refNewTemplates.ServicesLocator = ServicesLocator;
                        }

                        Templates = refNewTemplates;
                    }
                    break;
                case "NavigateWithKeyboardEnabled":
                    NavigateWithKeyboardEnabled = Model.NavigateWithKeyboardEnabled;
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Methodes protegees
        /// <summary>
        /// Changing template data on the model rebuilds the whole templates collection.
        /// </summary>
        private void OnTemplatesDataChanged(IFWTreeViewModel refSource, IFWTreeEventArgs<object> refArgs)
        {
            SynchronizeVMFromModel("Templates");
        }

        protected Visuals.Layer.LayerVM CreateLayerVMItem(LayerModel refLayerModel)
        {
            // The helper may return null, and only a non-null layer receives a reference.
            var refLayerVM = PresentationHelper.AddLayerVM(refLayerModel, this);
            if (refLayerVM != null)
            {
                refLayerVM.AddReference();
            }
            return refLayerVM;
        }

        protected void FinalizeRemoveLayerVM(Visuals.Layer.LayerVM refLayerVM)
        {
            // The layer is removed through the helper before its reference is released, so the
            // helper still sees a live VM.
            PresentationHelper.RemoveLayerVM(refLayerVM.Model as LayerModel, this);
            refLayerVM.RemoveReference();
        }

        protected ScreenVM CreateScreenVMItem(SpaceModel refScreenModel)
        {
            var refScreenVM = new ScreenVM(ServicesLocator, refScreenModel);
            // The screen gets one reference here, and OnScreenAdded adds a second when it is added
            // to Screens; FinalizeRemoveScreenVM and OnScreenRemoved release them in pairs.
            refScreenVM.AddReference();
            Screens.Add(refScreenVM);
            // New screens start hidden; they are made visible only when navigation selects them.
            refScreenVM.IsVisible = false;
            return refScreenVM;
        }

        protected void FinalizeRemoveScreenVM(ScreenVM refScreenVM)
        {
            Screens.Remove(refScreenVM);
            refScreenVM.RemoveReference();
        }

        protected ResolvableVM CreateContractVMItem(ContractModel refContractModel)
        {
            var refResolvableVM = new ResolvableVM(ServicesLocator, refContractModel);
            refResolvableVM.AddReference();
            SharedContracts.Add(refResolvableVM);

            //Enregistrement dans la DomainComponentLibrary
            var refPlayerDomainComponentLibrary = ServicesLocator.Resolve<IPlayerDomainComponentsLibrary>();
            if (refPlayerDomainComponentLibrary != null)
            {
                refPlayerDomainComponentLibrary.AddDomainComponent(refContractModel.Name, refResolvableVM);
            }

            return refResolvableVM;
        }

        protected void FinalizeRemoveContractVM(ResolvableVM refResolvableVM)
        {
            SharedContracts.Remove(refResolvableVM);

            //Suppression de la DomainComponentLibrary
            var refPlayerDomainComponentLibrary = ServicesLocator.Resolve<IPlayerDomainComponentsLibrary>();
            // Unregistering needs the model name; when the VM's model is null the library entry is
            // left in place.
            if (refPlayerDomainComponentLibrary != null && refResolvableVM.Model != null)
            {
                refPlayerDomainComponentLibrary.RemoveDomainComponent(refResolvableVM.Model.Name);
            }

            refResolvableVM.RemoveReference();
        }

        protected ExternalAssetVM CreateConverterVMItem(ExternalConvertersModel refExternalAssetModel)
        {
            var refExternalAssetVM = new ExternalAssetVM(ServicesLocator, refExternalAssetModel);
            refExternalAssetVM.AddReference();
            Converters.Add(refExternalAssetVM);

            //Enregistrement dans la DomainComponentLibrary
            var refPlayerDomainComponentLibrary = ServicesLocator.Resolve<IPlayerDomainComponentsLibrary>();
            if (refPlayerDomainComponentLibrary != null)
            {
                refPlayerDomainComponentLibrary.AddDomainComponent(refExternalAssetModel.Name, refExternalAssetVM);
            }

            return refExternalAssetVM;
        }

        protected void FinalizeConverterVM(ExternalAssetVM refExternalAssetVM)
        {
            Converters.Remove(refExternalAssetVM);

            //Suppression de la DomainComponentLibrary
            var refPlayerDomainComponentLibrary = ServicesLocator.Resolve<IPlayerDomainComponentsLibrary>();
            if (refPlayerDomainComponentLibrary != null && refExternalAssetVM.Model != null && !string.IsNullOrEmpty(refExternalAssetVM.Model.Name))
            {
                refPlayerDomainComponentLibrary.RemoveDomainComponent(refExternalAssetVM.Model.Name);
            }

            refExternalAssetVM.RemoveReference();
        }

        protected ExternalAssetVM CreateExternalAssetVMItem(ExternalAssetModel refExternalAssetModel)
        {
            var refExternalAssetVM = new ExternalAssetVM(ServicesLocator, refExternalAssetModel);
            refExternalAssetVM.AddReference();
            ExternalAssets.Add(refExternalAssetVM);

            //Enregistrement dans la DomainComponentLibrary
            var refPlayerDomainComponentLibrary = ServicesLocator.Resolve<IPlayerDomainComponentsLibrary>();
            if (refPlayerDomainComponentLibrary != null)
            {
                refPlayerDomainComponentLibrary.AddDomainComponent(refExternalAssetModel.Name, refExternalAssetVM);
            }

            return refExternalAssetVM;
        }

        protected void FinalizeExternalAssetVM(ExternalAssetVM refExternalAssetVM)
        {
            ExternalAssets.Remove(refExternalAssetVM);

            //Suppression de la DomainComponentLibrary
            var refPlayerDomainComponentLibrary = ServicesLocator.Resolve<IPlayerDomainComponentsLibrary>();
            if (refPlayerDomainComponentLibrary != null && refExternalAssetVM.Model != null && !string.IsNullOrEmpty(refExternalAssetVM.Model.Name))
            {
                refPlayerDomainComponentLibrary.RemoveDomainComponent(refExternalAssetVM.Model.Name);
            }

            refExternalAssetVM.RemoveReference();
        }

        /// <summary>
        /// Déclenche le processus d'application des templates
        /// </summary>
        protected override IFWTemplatesApplyResult ApplyTemplates()
        {
            // Without templates, the empty result is returned and base.ApplyTemplates is not
            // called.
            IFWTemplatesApplyResult refResult = IFWTemplatesApplyResult.EmptyResult;

            if (Templates != null)
            {
                refResult = base.ApplyTemplates();

                //s'il y a des AffectedProperties, cela signifie qu'au moins une des propriétés de la
                //presentation a changé. Il faut donc mettre à jour le model pour repercuter les changements
                if (Model != null && !m_bSettingModel)
                {
                    if (refResult.AffectedProperties != null && refResult.AffectedProperties.Count > 0)
                    {
                        PresentationHelper.InitializeProperties(Model, this, IFWCompositePartTypes.Children, refResult.AffectedProperties);
                    }
                }
            }
            return refResult;
        }
        #endregion

        #region Methodes privees
        /// <summary>
        /// Gère le changement du services locator
        /// </summary>
        /// <param name="refOldValue">Ancien services locator</param>
        /// <param name="refNewValue">Nouveau services locator</param>
        protected override void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            base.HandleServicesLocatorChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                if (refOldValue.HasService<IModelVMCompositeMappingService>())
                {
                    refOldValue.Resolve<IModelVMCompositeMappingService>().Dispose();
                    refOldValue.Remove<IModelVMCompositeMappingService>();
                }

                refOldValue.Remove<IIFWTemporaryVisualsMappingService>();

                if (refOldValue.HasService<IIFWRuntimeService>())
                {
                    IPlayerRuntimeStatusService refOldRuntimeStatusService = refOldValue.Resolve<IIFWRuntimeService>() as IPlayerRuntimeStatusService;
                    if (refOldRuntimeStatusService != null)
                    {
                        refOldRuntimeStatusService.CurrentSpaceNameInDesignModeChanged -= OnPlayerStatusServiceCurrentSpaceNameInDesignModeChanged;
                    }
                }

                refOldValue.Remove<IIFWVisualNamingService>();
            }

            if (refNewValue != null)
            {
                if (refNewValue.HasService<IModelVMCompositeMappingService>())
                {
                    refNewValue.Resolve<IModelVMCompositeMappingService>().Dispose();
                    refNewValue.Remove<IModelVMCompositeMappingService>();
                }

                if (refNewValue.HasService<IPlayerContextService>())
                {
                    // The player context, when one is present, prepares the mapping service;
                    // otherwise a plain mapping service is used.
                    refNewValue.Add<IModelVMCompositeMappingService>(refNewValue.Resolve<IPlayerContextService>().PrepareCompositeMappingService(this));
                }
                else
                {
                    refNewValue.Add<IModelVMCompositeMappingService>(new ModelVMCompositeMappingService());
                }

                refNewValue.Remove<IIFWTemporaryVisualsMappingService>();
                refNewValue.Add<IIFWTemporaryVisualsMappingService>(new IFWTemporaryVisualsMappingService());

                if (refNewValue.HasService<IIFWRuntimeService>())
                {
                    IPlayerRuntimeStatusService refNewRuntimeStatusService = refNewValue.Resolve<IIFWRuntimeService>() as IPlayerRuntimeStatusService;
                    if (refNewRuntimeStatusService != null)
                    {
                        refNewRuntimeStatusService.CurrentSpaceNameInDesignModeChanged += OnPlayerStatusServiceCurrentSpaceNameInDesignModeChanged;
                    }
                }

                // The naming service is replaced with one bound to this presentation, so visual
                // names resolve within this tree.
                refNewValue.Remove<IIFWVisualNamingService>();
                refNewValue.Add<IIFWVisualNamingService>(new PlayerVisualNamingService(this));
            }
        }

        protected virtual void HandleLanguageChanged(string refOldValue, string refNewValue)
        {
            // Spécifie la langue courante
            PlayerRuntimeStatusHelper.SetRuntimeLanguage(ServicesLocator, refNewValue);
            CommandManager.InvalidateRequerySuggested();
        }

        protected virtual void HandlePresentationNameChanged(string refOldValue, string refNewValue)
        {
            //cela peut affecter le label de la présentation. CommandManager va faire des appels poussés à Label
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Teste si on peut valider le changement de langue
        /// </summary>
        /// <param name="refOldValue">Ancienne valeur</param>
        /// <param name="refRequestedValue">Nouvelle valeur</param>
        /// <returns>Si la nouvelle valeur est différente de l'ancienne valeur</returns>
        protected virtual bool ValidateLanguageChange(string refOldValue, string refRequestedValue)
        {
            // Language comparison ignores case, so "FR" and "fr" count as the same language and
            // raise no change; a null new value counts as no language, like "".
            return !string.Equals(refOldValue, refRequestedValue ?? "", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gère la modification de la longeur de la presentation
        /// </summary>
        /// <param name="refOldValue">Ancienne valeur</param>
        /// <param name="refNewValue">Nouvelle valeur</param>
        protected virtual void HandleWidthChanged(int refOldValue, int refNewValue)
        {
        }

        /// <summary>
        /// Teste si on peut valider le changement de la longueur
        /// </summary>
        /// <param name="refOldValue">Ancienne valeur</param>
        /// <param name="refRequestedValue">Nouvelle valeur</param>
        /// <returns>Si la nouvelle valeur est différente de l'ancienne valeur</returns>
        protected virtual bool ValidateWidthChange(int refOldValue, int refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Gère la modification de l'échelle de la presentation
        /// </summary>
        /// <param name="refOldValue">Ancienne valeur</param>
        /// <param name="refNewValue">Nouvelle valeur</param>
        protected virtual void HandleHeightChanged(int refOldValue, int refNewValue)
        {
        }

        /// <summary>
        /// Teste si on peut valider le changement de l'échelle
        /// </summary>
        /// <param name="refOldValue">Ancienne valeur</param>
        /// <param name="refRequestedValue">Nouvelle valeur</param>
        /// <returns>Si la nouvelle valeur est différente de l'ancienne valeur</returns>
        protected virtual bool ValidateHeightChange(int refOldValue, int refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Gère le changement du screen courant
        /// </summary>
        /// <param name="refOldValue">Ancien screen</param>
        /// <param name="refNewValue">Nouveau screen</param>
        protected virtual void HandleCurrentScreenChanged(ScreenVM refOldValue, ScreenVM refNewValue)
        {
        }

        /// <summary>
        /// Gère le changement de layer
        /// </summary>
        /// <param name="refOldValue">Ancien layer</param>
        /// <param name="refNewValue">Nouveau layer</param>
        protected void HandleAnyLayerChanged(CollectionVM refOldValue, CollectionVM refNewValue)
        {
            // The outgoing layer is hidden and released, and the incoming one is shown and
            // referenced, so each layer slot holds exactly one reference.
            if (refOldValue != null)
            {
                refOldValue.IsVisible = false;
                refOldValue.RemoveReference();
            }
            if (refNewValue != null)
            {
                refNewValue.IsVisible = true;
                refNewValue.AddReference();
            }

            // The child list is rebuilt on every layer or screen change so that GetChildrenCount
            // and GetChild match the current layers and screens.
            UpdateInternalVisuals();
        }

        /// <summary>
        /// Occurs when the view model receive a navigation request
        /// </summary>
        /// <param name="refSource">Sender of the event</param>
        /// <param name="e">Event arguments</param>
        protected void OnNavigationRequested(IFWTreeViewModel refSource, NavigationRequestedEventArgs e)
        {
            // Requests bubbling from a screen other than the current one are ignored, so a hidden
            // screen cannot navigate; requests from any other kind of source are always honoured.
            if (!(e.Source is ScreenVM) || e.Source == CurrentScreen)
            {
                DoNavigation(e.NavigationType, e.TargetScreenName, e.ScreenTransition);
            }
        }

        /// <summary>
        /// Requests coming from the navigation service skip the source check, because they do not
        /// travel through the tree.
        /// </summary>
        private void OnNavigationRequestedEvent(object sender, NavigationRequestedEventArgs e)
        {
            DoNavigation(e.NavigationType, e.TargetScreenName, e.ScreenTransition);
        }

        protected void OnChangeLanguageRequested(IFWTreeViewModel refSource, IFWTreeEventArgs<string> refArgs)
        {
            Language = refArgs.Param;
        }

        /// <summary>
        /// Occurs when the view model receive a flip presentation request
        /// </summary>
        /// <param name="e"></param>
        protected void OnFlipPresentationRequested(object resSource, FlipPresentationRequestedEventArgs e)
        {
            // Orientation toggles only between 0 and 180; any other value counts as not 0 and
            // becomes 0. The tolerant Equal is used because the value is a double.
            Orientation = IFWMathHelper.Equal(Orientation, 0) ? 180 : 0;

            // Tourne la presentation à l'écran
            if (VisualControl != null && VisualControl is IPresentationControl)
            {
                (VisualControl as IPresentationControl).DoFlipScreen(e.Duration);
            }
        }

        protected void OnCloseApplicationRequestedEvent(object sender, IFWTreeEventArgs e)
        {
            RaiseEvent(new IFWTreeEventArgs(IFWCommonEvents.CloseApplicationRequestedTreeEvent, this));
        }

        protected void OnScreenAdded(object sender, IFWGenericEventArgs<object> e)
        {
            var refScreen = (ScreenVM)e.Param;
            // The screen's services locator is replaced with the presentation's own, so screens
            // added from outside share the same services.
            refScreen.AddReference();
            refScreen.ServicesLocator = ServicesLocator;
            UpdateInternalVisuals();
        }

        protected void OnScreenRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            var refScreen = (ScreenVM)e.Param;
            refScreen.RemoveReference();
            UpdateInternalVisuals();
        }

        protected void OnPlayerStatusServiceCurrentSpaceNameInDesignModeChanged(object sender, IFWGenericEventArgs<string> e)
        {
            SetCurrentScreen(e.Param);
        }
        
        protected override void OnEventDispatched(IIFWComposite source, IFWDispatchedEventArgs args)
        {
            base.OnEventDispatched(source, args);

            if (args.Name == KeyboardTreeEventArgs.KeyPressedTreeEvent.Name)
            {
                // Keys are ignored in design mode; Resolve is called without HasService here, so
                // this assumes the runtime service is registered.
                if (ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode)
                    return;

                KeyboardTreeEventArgs refEventArgs = args.DispatchedEvent as KeyboardTreeEventArgs;

                // Arrow and page keys map onto sequence navigation with a 500 ms slide whose
                // direction matches the key, and Home returns to the start-up space with a
                // crossfade; all of these apply only when keyboard navigation is enabled.
                if (NavigateWithKeyboardEnabled && refEventArgs != null)
                {
                    if (refEventArgs.PressedKey == Key.Right ||
                        refEventArgs.PressedKey == Key.PageDown ||
                        refEventArgs.PressedKey == Key.Next)
                    {
                        ServicesLocator.Resolve<IPlayerNavigationService>().GoToNext(
                            "Slide", TimeSpan.FromMilliseconds(500).ToString(),
                            new Dictionary<string, string>() { { "Direction", "RightToLeft" } });
                    }
                    else if (refEventArgs.PressedKey == Key.Down)
                    {
                        ServicesLocator.Resolve<IPlayerNavigationService>().GoToNext(
                            "Slide", TimeSpan.FromMilliseconds(500).ToString(),
                            new Dictionary<string, string>() { { "Direction", "DownToUp" } });
                    }
                    else if (refEventArgs.PressedKey == Key.Left ||
                        refEventArgs.PressedKey == Key.PageUp ||
                        refEventArgs.PressedKey == Key.Prior)
                    {
                        ServicesLocator.Resolve<IPlayerNavigationService>().GoToPrevious(
                            "Slide", TimeSpan.FromMilliseconds(500).ToString(),
                            new Dictionary<string, string>() { { "Direction", "LeftToRight" } });
                    }
                    else if (refEventArgs.PressedKey == Key.Up)
                    {
                        ServicesLocator.Resolve<IPlayerNavigationService>().GoToPrevious(
                            "Slide", TimeSpan.FromMilliseconds(500).ToString(),
                            new Dictionary<string, string>() { { "Direction", "UpToDown" } });
                    }
                    else if (refEventArgs.PressedKey == Key.Home && Model != null
                        && Model.StartUpSpace != null && !string.IsNullOrWhiteSpace(Model.StartUpSpace.Name))
                    {
                        ServicesLocator.Resolve<IPlayerNavigationService>().GotoSpace(Model.StartUpSpace.Name,
                            "crossfade", TimeSpan.FromMilliseconds(500).ToString());
                    }
                }
                // Escape is checked outside the NavigateWithKeyboardEnabled test, so it exits even
                // when keyboard navigation is off.
                if (refEventArgs != null && refEventArgs.PressedKey == Key.Escape)
                {
                    ServicesLocator.Resolve<IPlayerNavigationService>().Exit();
                }
            }
        }
        
        /// <summary>
        /// Does a navigation
        /// </summary>
        /// <param name="refNavigationType">Type of navigation to do</param>
        /// <param name="strTargetScreenName">If the NavigationType is GoTo, the target screen name</param>
        /// <param name="refScreenTransition">The screen transition to use, or null</param>
        protected void DoNavigation(NavigationType refNavigationType, string strTargetScreenName, AbstractScreenTransition refScreenTransition)
        {
            // Resolves the target from the navigation type, optionally rebuilds an auto-reset
            // screen, updates history, makes the target visible and hands it to the presentation
            // control with the given transition.
            ScreenVM refTargetScreen = null;
            string strLogMsg = "";
            string strAlreadyDisplayedLogMsg = "";
            switch (refNavigationType)
            {
                // Navigation directe
                case NavigationType.Normal:
                    refTargetScreen = GetScreenByName(strTargetScreenName);
                    strLogMsg = "The navigation can't be performed";
                    // The message names the target, which is the current screen whenever it is used.
                    strAlreadyDisplayedLogMsg = "The navigation can't be performed because the space '" + strTargetScreenName + "' is already displayed";
                    break;
                // Navigation en arrière (dans l'historique)
                case NavigationType.Backward:
                    string strPreviousSpaceName = "";
                    // Entries whose screen no longer exists are popped and logged, then skipped,
                    // so one stale name does not block backward navigation; if every entry is
                    // stale the stack ends empty and the "history is empty" warning is logged.
                    while (refTargetScreen == null && PreviousScreens.Count > 0)
                    {
                        strPreviousSpaceName = PreviousScreens.Pop();
                        refTargetScreen = GetScreenByName(strPreviousSpaceName);
                        if (refTargetScreen == null)
                        {
                            IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "The navigation history contains an unknown space called '" + strPreviousSpaceName + "'", IFWLogPriority.High);
                        }
                    }
                    strLogMsg = "The navigation history is empty. Backward navigation isn't available.";
                    strAlreadyDisplayedLogMsg = "The backward navigation can't be performed because the space '" + strPreviousSpaceName + "' is already displayed";
                    break;
                // Navigation en avant (dans l'historique)
                case NavigationType.Forward:
                    string strNextSpaceName = "";
                    // Same skipping rule as the backward case, applied to the forward stack.
                    while (refTargetScreen == null && NextScreens.Count > 0)
                    {
                        strNextSpaceName = NextScreens.Pop();
                        refTargetScreen = GetScreenByName(strNextSpaceName);
                        if (refTargetScreen == null)
                        {
                            IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "The navigation history contains an unknown space called '" + strNextSpaceName + "'", IFWLogPriority.High);
                        }
                    }
                    strLogMsg = "The navigation history is empty. Forward navigation isn't available.";
                    strAlreadyDisplayedLogMsg = "The forward navigation can't be performed because the space '" + strNextSpaceName + "' is already displayed";
                    break;
                // Navigation en arrière (dans la séquence)
                case NavigationType.Previous:
                    string strPrevSpaceName = null;
                    // Sequence navigation needs both Model and CurrentScreen to be non-null; a
                    // false result or an empty name leaves the target null and only a warning is
                    // logged.
                    if (Model.Sequence.GetPreviousSpaceName(CurrentScreen.Name, out strPrevSpaceName))
                    {
                        if (!string.IsNullOrEmpty(strPrevSpaceName))
                        {
                            refTargetScreen = GetScreenByName(strPrevSpaceName);
                        }
                    }
                    strLogMsg = "There isn't any previous space for the space called '" + CurrentScreen.Name + "'.";
                    strAlreadyDisplayedLogMsg = "";
                    break;
                // Navigation en avant (dans la séquence)
                case NavigationType.Next:
                    string strNtSpaceName = null;
                    if (Model.Sequence.GetNextSpaceName(CurrentScreen.Name, out strNtSpaceName))
                    {
                        if (!string.IsNullOrEmpty(strNtSpaceName))
                        {
                            refTargetScreen = GetScreenByName(strNtSpaceName);
                        }
                    }
                    strLogMsg = "There isn't any next space for the space called '" + CurrentScreen.Name + "'.";
                    strAlreadyDisplayedLogMsg = "";
                    break;
            }

            // A missing target and a target equal to the current screen both only log and return,
            // so the history stacks are left unchanged.
            if (refTargetScreen == null)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, strLogMsg, IFWLogPriority.High);
                return;
            }

            if (refTargetScreen == CurrentScreen)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, strAlreadyDisplayedLogMsg, IFWLogPriority.High);
                return;
            }

            // When auto-reset is on, the target's model is removed and re-inserted at the same
            // index so the synchronized collection disposes the old ScreenVM and builds a fresh
            // one; the reference found before this block is stale afterwards, which is why the
            // target is looked up again in Screens by model.
            if (refTargetScreen.IsAutoResetEnabled)
            {
                SpaceModel refTargetScreenModel = refTargetScreen.Model;

                //calcul de l'index
                int nIndex = Model.Spaces.IndexOf(refTargetScreenModel);

                // The binding service is put in reset-space mode around the remove and insert pair
                // so bindings can tell a rebuild from a real deletion; Exit is only called when
                // Enter was called, and an exception between them leaves the mode entered.
                IPlayerBindingService refPlayerBindingService = null;

                if (ServicesLocator != null && ServicesLocator.HasService<IIFWBindingService>())
                {
                    refPlayerBindingService = ServicesLocator.Resolve<IIFWBindingService>() as IPlayerBindingService;
                    if (refPlayerBindingService != null)
                    {
                        refPlayerBindingService.EnterResetSpaceMode();
                    }
                }
                // The index must be taken before the removal; for example a space at index 2 of 5
                // is removed, leaving 4, then inserted back at 2 so the sequence order is
                // unchanged.
                Model.Spaces.Remove(refTargetScreenModel);
                //sinon tout est détruit, on insère pour que le synchrocollection reconstruise la spaceVM
                Model.Spaces.Insert(nIndex, refTargetScreenModel);

                //On récupère la spaceVM construite
                refTargetScreen = Screens.Where(item => item.Model == refTargetScreenModel).FirstOrDefault();

                if (refPlayerBindingService != null)
                {
                    refPlayerBindingService.ExitResetSpaceMode();
                }
            }

            // History is updated before CurrentScreen changes, because each push records the name
            // of the screen being left (a GoTo with no current screen leaves none to record);
            // GoTo, GoPrevious and GoNext start a new branch and so clear the forward stack, while
            // Backward and Forward move the current name onto the opposite stack.
            switch (refNavigationType)
            {
                // Navigation directe
                case NavigationType.Normal:
                case NavigationType.Previous:
                case NavigationType.Next:
                    if (CurrentScreen != null)
                    {
                        PreviousScreens.Push(CurrentScreen.Name);
                    }
                    NextScreens.Clear();
                    break;
                // Navigation en arrière (dans l'historique)
                case NavigationType.Backward:
                    NextScreens.Push(CurrentScreen.Name);
                    break;
                // Navigation en avant (dans l'historique)
                case NavigationType.Forward:
                    PreviousScreens.Push(CurrentScreen.Name);
                    break;
                default:
                    break;
            }

            if (refTargetScreen != null)
            {
                refTargetScreen.IsVisible = true;
            }
            CurrentScreen = refTargetScreen;

            // Navigation sur le screen courant
            if (VisualControl != null && VisualControl is IPresentationControl)
            {
                ((VisualControl as IPresentationControl)).DoNavigate(this.CurrentScreen, refScreenTransition, null);
            }
        }

        protected override void HandleVisualControlChanged(IIFWVisualControl refOldValue, IIFWVisualControl refNewValue)
        {
            base.HandleVisualControlChanged(refOldValue, refNewValue);

            // Only an IPresentationControl is accepted as the visual control, because navigation
            // and flipping cast to that interface.
            if (refNewValue != null && !(refNewValue is IPresentationControl))
            {
                throw new Exception("Invalid control for presentation");
            }
        }

        protected void UpdateInternalVisuals()
        {
            // Children are ordered bottom layer, top layer, then the screens in collection order;
            // for example, both layers plus three screens give indexes 0 and 1 for the layers and
            // 2 to 4 for the screens.
            m_lstInternalVisuals = new List<IFWVisualVM>();
            if (BottomLayer != null)
            {
                m_lstInternalVisuals.Add(BottomLayer);
            }
            if (TopLayer != null)
            {
                m_lstInternalVisuals.Add(TopLayer);
            }
            if (Screens != null)
            {
                m_lstInternalVisuals.AddRange(Screens);
            }
        }

        /// <summary>
        /// A null model leads to a null name, which clears the current screen.
        /// </summary>
        protected void SetCurrentScreen(SpaceModel refScreenModel)
        {
            string strSpaceName = null;
            if (refScreenModel != null)
            {
                strSpaceName = refScreenModel.Name;
            }
            SetCurrentScreen(strSpaceName);
        }

        protected void SetCurrentScreen(string refScreenName)
        {
            // An unknown or empty name sets CurrentScreen to null, and the control is still asked
            // to navigate, so it receives null.
            CurrentScreen = GetScreenByName(refScreenName);

            if (CurrentScreen != null)
            {
                CurrentScreen.IsVisible = true;
            }

            if (VisualControl != null && VisualControl is IPresentationControl)
            {
                (VisualControl as IPresentationControl).DoNavigate(CurrentScreen, null, null);
            }
        }
        #endregion

        private static readonly Dictionary<string, string> s_mapAnnotationConfigurationPropertyMapping = new Dictionary<string, string>
                {
                    { "AnnotationEraserIcon", "EraserIcon" }
                ,   { "AnnotationEraserIconSelected", "EraserIconSelected" }
                ,   { "AnnotationWipeIcon", "WipeIcon" }
                ,   { "AnnotationTakeSnapshotIcon", "TakeSnapshotIcon" }
                };
        /// <summary>
        /// Each pen name maps to two stroke size values and an opacity, which together identify the
        /// pen in the global annotation configuration.
        /// </summary>
        private static readonly Dictionary<string, Tuple<double, double, double>> s_mapAnnotationStrokeByName = new Dictionary<string, Tuple<double, double, double>>
                {
                    { "AnnotationPen", new Tuple<double,double,double>(5, 5, 1.0) }
                ,   { "AnnotationHighlighter", new Tuple<double,double,double>(12, 12, 0.7) }
                ,   { "AnnotationBrushLight", new Tuple<double,double,double>(20, 20, 0.7) }
                ,   { "AnnotationBrushLarge", new Tuple<double,double,double>(30, 30, 0.7) }
                };

        /// <summary>
        /// Set a value on a part of this composite based on its type and its name
        /// </summary>
        /// <param name="ePart">The part of the composite</param>
        /// <param name="strPropertyName">The name of the property</param>
        /// <param name="refValue">The value to set, can be a PropertyValueModel or something like Uri</param>
        /// <returns>true if the value was found and setted</returns>
        public override bool SetPartPropertyValue(IFWCompositePartTypes ePart, string strPropertyName, object refValue)
        {
            //Gère les propriétés de annotation configuration
            string strConfigName = null;
            // Annotation icon properties are matched by exact name and written to the global
            // annotation configuration; only a Uri or a PropertyValueModel is handled, and any
            // other value type falls through to the stroke checks and then to the base.
            if (s_mapAnnotationConfigurationPropertyMapping.TryGetValue(strPropertyName, out strConfigName))
            {
                if (refValue is Uri)
                {
                    IFWReflection.SetValueOfProperty(IFWAnnotationConfiguration.GlobalConfiguration, strConfigName, refValue);
                    return true;
                }
                else if (refValue is PropertyValueModel)
                {
                    PresentationHelper.SetPropertyFromPropertyValueModel(refValue as PropertyValueModel, IFWAnnotationConfiguration.GlobalConfiguration, strConfigName, this);
                    return true;
                }
            }
            // Stroke icons are matched by substring, so a name such as "AnnotationPenSelected"
            // matches "AnnotationPen"; the tuple gives the pen's two size values and its opacity,
            // for example 12, 12 and 0.7 for the highlighter.
            foreach (KeyValuePair<string, Tuple<double, double, double>> refAnnotationStrokeKVP in s_mapAnnotationStrokeByName)
            {
                if (strPropertyName.Contains(refAnnotationStrokeKVP.Key))
                {
                    Uri refStrokeUri = null;
                    if (refValue is Uri)
                    {
                        refStrokeUri = refValue as Uri;
                    }
                    else if (refValue is PropertyValueModel)
                    {
                        refStrokeUri = (refValue as PropertyValueModel).Data as Uri;
                    }
                    // A value that is not a usable Uri stops the stroke search and falls through
                    // to the base implementation.
                    if (refStrokeUri == null)
                        break;

                    if (strPropertyName.EndsWith("Selected"))
                    {
                        IFWAnnotationConfiguration.GlobalConfiguration.SetSelectedIconForPen(refAnnotationStrokeKVP.Value.Item1, refAnnotationStrokeKVP.Value.Item2, refAnnotationStrokeKVP.Value.Item3, refStrokeUri);
                        return true;
                    }
                    IFWAnnotationConfiguration.GlobalConfiguration.SetIconForPen(refAnnotationStrokeKVP.Value.Item1, refAnnotationStrokeKVP.Value.Item2, refAnnotationStrokeKVP.Value.Item3, refStrokeUri);
                    return true;
                }
            }
            return base.SetPartPropertyValue(ePart, strPropertyName, refValue);
        }
        #region Public helpers
        /// <summary>
        /// Gets a screen by its name
        /// </summary>
        /// <param name="strScreenName">name of the screen</param>
        /// <returns>The screen if it's found, else null</returns>
        public ScreenVM GetScreenByName(string strScreenName)
        {
            // An empty or null name returns null without searching; the match is exact and
            // case-sensitive, and the first matching screen wins.
            if (string.IsNullOrEmpty(strScreenName))
                return null;

            return Screens.Where(item => item.Name == strScreenName).FirstOrDefault();
        }

        public int GetChildrenCount()
        {
            return m_lstInternalVisuals.Count;
        }

        public IFWVisualVM GetChild(int nIndex)
        {
            // No bounds check is made; an index outside 0 to GetChildrenCount() - 1 throws.
            return m_lstInternalVisuals[nIndex];
        }

        public IFWVisualVM GetChild(string strName)
        {
            return m_lstInternalVisuals.Where(item => item.Name == strName).FirstOrDefault();
        }
        #endregion

        public override void Dispose()
        {
            // Désabonnement aux évènements
            NavigationRequested -= OnNavigationRequested;
            ChangeLanguageRequested -= OnChangeLanguageRequested;
            FlipPresentationRequested -= OnFlipPresentationRequested;

            // désabonnement au service de navigation
            if (m_refPlayerNavigationService != null)
            {
                m_refPlayerNavigationService.PresentationVM = null;
                m_refPlayerNavigationService.NavigationRequestedEvent -= OnNavigationRequestedEvent;
                m_refPlayerNavigationService.FlipApplicationRequestedEvent -= OnFlipPresentationRequested;
                m_refPlayerNavigationService.CloseApplicationRequestedEvent -= OnCloseApplicationRequestedEvent;
            }

            if (ServicesLocator != null && ServicesLocator.HasServiceForInterface<IIFWRuntimeService>())
            {
                // The runtime loading style is restored to "DefaultLoading" so it does not keep
                // this presentation's setting.
                ServicesLocator.Resolve<IIFWRuntimeService>().LoadingIndicatorStyle = "DefaultLoading";
            }

            // Setting Model to null runs HandleModelChanged, which disposes every synchronized
            // collection and so releases the child VMs before the layers and screens are cleared.
            Model = null;
            TopLayer = null;
            BottomLayer = null;

            if (Screens != null)
            {
                Screens.Clear();
                Screens = null;
            }
            
            base.Dispose();
        }
    }
}

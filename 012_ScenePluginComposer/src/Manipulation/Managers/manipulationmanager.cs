using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Assets.Common;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Visuals;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.Services;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.ViewModel.Master;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using Scene.Plugin.Composer.Controls;
using Scene.Plugin.Composer.DesignAttributes;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;

namespace Scene.Plugin.Composer.Manipulation.Managers
{
    /// <summary>
    /// Abstract Base class for all Manipulation Managers in the Scene Plug-In
    /// </summary>
    public abstract partial class ManipulationManager : IFWTreeViewModel
    {
        #region Members
        protected SceneViewportVM m_refViewport;
        protected IFWObservableCollection<Manipulator> m_refManipulators;
        protected IFWObservableCollection<ManipulationManager> m_refManipulationManagers;
        protected bool m_refIsActive;
        protected bool m_refIsTemporary = true;
        protected bool m_refIsAdornerVisible = true;
        protected IIFWViewControl m_refViewControl;
        protected ManipulationProcessor m_refManipulationProcessor;
        protected Dictionary<IFWContainableVisualVM, VisualManipulator> m_mapChildrenToManipulator = new Dictionary<IFWContainableVisualVM, VisualManipulator>();
        protected Dictionary<CollectionVM, ManipulationManager> m_mapCollectionToManipulationManager = new Dictionary<CollectionVM, ManipulationManager>();

        protected Dictionary<IFWContainableVisualVM, DesignLocalContainableVisualDefinitionVM> m_mapChildVisualToDefinition = new Dictionary<IFWContainableVisualVM, DesignLocalContainableVisualDefinitionVM>();
        protected Dictionary<DesignLocalContainableVisualDefinitionVM, List<IFWContainableVisualVM>> m_mapChildDefinitionToVisuals = new Dictionary<DesignLocalContainableVisualDefinitionVM, List<IFWContainableVisualVM>>();

        protected Dictionary<ContainableVisualModel, bool> m_mapVisualModelWaitingForManipulators = new Dictionary<ContainableVisualModel, bool>();

        // Services
        protected IIFWServicesLocator m_refServicesLocator;
        protected ISelectionService m_refSelectionService;
        protected SceneManipulationManagerVM m_refSceneManipulationManager;
        protected IComposerDesignLibrary m_refComposerDesignLibrary;

        private bool bHasBeenDisposed;
        #endregion

        #region Constructor
        public ManipulationManager()
        {
            Manipulators = new IFWObservableCollection<Manipulator>();
            ManipulationManagers = new IFWObservableCollection<ManipulationManager>();
        }
        #endregion
        
        #region Abstract Method
        protected abstract void UpdateManipulationProcessor();
        /// <summary>
        /// Called by DropItemVM to know if this manipulationmanager supports to host the dragged item
        /// </summary>
        /// <returns></returns>
        public abstract bool SupportsDrop();
        /// <summary>
        /// Called by DropItemVM to define the default rendering x &amp; y &amp; width &amp; height of the dropped item
        /// </summary>
        /// <param name="rctScreenRectangle"></param>
        /// <returns></returns>
        public abstract DesignPropertiesSet ConfigureScreenRectangleToCollection(Rect rctScreenRectangle);
        /// <summary>
        /// Called by DropItemVM for the default position and size of a child added in the collection.
        /// The given parent is the collection which calls the drop process
        /// </summary>
        /// <returns></returns>
        public abstract DesignPropertiesSet ConfigureItemAddedAtDefaultPosition(CollectionVM refPreviousCollectionParent, ContainableVisualModel refItemBeingAdded);
        /// <summary>
        /// Called by DropItemVM for the size of a child being dropped (default and given position)
        /// The given parent is the collection which calls the drop process
        /// </summary>
        /// <returns></returns>
        public abstract DesignPropertiesSet ConfigureItemAddedAtPosition(ContainableVisualModel refItemBeingAdded, Point ptAddingPosition);
        /// <summary>
        /// Called for the default size of an item being dropped
        /// </summary>
        /// <param name="refItemBeingAdded"></param>
        /// <returns></returns>
        public abstract DesignPropertiesSet ConfigureSizeOfItemAddedWithSource(ContainableVisualModel refItemBeingAdded);
        /// <summary>
        /// Called by DropItemVM when the user chooses to paste the added item with an offset otherwise than the given position
        /// </summary>
        /// <returns></returns>
        public abstract DesignPropertiesSet ConfigureItemWithOffset(ContainableVisualModel refItem,  Point ptOffset);
        #endregion
        
        #region Virtual Methods
        protected virtual void HandleViewControlChanged(IIFWViewControl refOldValue, IIFWViewControl refNewValue) { }
        protected virtual void HandleModelChanged(ContainableVisualModel refOldValue, ContainableVisualModel refNewValue) { }
        protected virtual void HandleAreTemplateManipulatorsEnabledChanged(bool refOldValue, bool refNewValue) { }
        protected virtual void HandleIsActiveChanged(bool refOldValue, bool refNewValue) { }
        protected virtual void HandleManipulationProcessorChanged(ManipulationProcessor refOldValue, ManipulationProcessor refNewValue)
        {
            // The previous processor is owned by this manager and is disposed on replacement;
            // overrides must call the base to keep that.
            if (refOldValue != null)
                refOldValue.Dispose();
        }
        #endregion


        #region Properties
        #region Viewport
        public SceneViewportVM Viewport
        {
            get
            {
                return m_refViewport;
            }

            internal set
            {
                SceneViewportVM refOldViewport = m_refViewport;
                if (m_refViewport != value)
                {
                    m_refViewport = value;
                    // Subclasses react before bindings and event listeners are told, so observers
                    // see already-updated state.
                    HandleViewportChanged(refOldViewport, m_refViewport);
                    NotifyPropertyChanged("Viewport");
                    RaiseViewportChanged(refOldViewport, m_refViewport);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<SceneViewportVM> ViewportChanged;
        protected void RaiseViewportChanged(SceneViewportVM refOldValue, SceneViewportVM refNewValue)
        {
            if (ViewportChanged != null)
                ViewportChanged(this, new IFWPropertyChangedEventArgs<SceneViewportVM>(refOldValue, refNewValue));
        }

        // Base class defines what to do
        protected virtual void HandleViewportChanged(SceneViewportVM refOldValue, SceneViewportVM refNewValue)
        {
        }
        #endregion
        #region Manipulators
        [IFWRegisterChildrenCollection]
        public IFWObservableCollection<Manipulator> Manipulators
        {
            get
            {
                return m_refManipulators;
            }

            set
            {
                IFWObservableCollection<Manipulator> oldManipulators = m_refManipulators;
                if (m_refManipulators != value)
                {
                    m_refManipulators = value;
                    HandleManipulatorsChanged(oldManipulators, value);
                    NotifyPropertyChanged("Manipulators");
                }
            }
        }
        #endregion
        #region ManipulationManagers
        [IFWRegisterChildrenCollection]
        public IFWObservableCollection<ManipulationManager> ManipulationManagers
        {
            get
            {
                return m_refManipulationManagers;
            }

            set
            {
                IFWObservableCollection<ManipulationManager> oldManipulationManagers = m_refManipulationManagers;
                if (m_refManipulationManagers != value)
                {
                    m_refManipulationManagers = value;
                    HandleManipulationManagersChanged(oldManipulationManagers, value);
                    NotifyPropertyChanged("ManipulationManagers");
                }
            }
        }
        #endregion
        #region IsActive
        public bool IsActive
        {
            get
            {
                return m_refIsActive;
            }

            set
            {
                bool bOldValue = m_refIsActive;
                if (m_refIsActive != value)
                {
                    m_refIsActive = value;
                    HandleIsActiveChanged(bOldValue, m_refIsActive);
                    NotifyPropertyChanged("IsActive");
                    RaiseIsActiveChanged(bOldValue, m_refIsActive);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsActiveChanged;
        protected void RaiseIsActiveChanged(bool refOldValue, bool refNewValue)
        {
            if (IsActiveChanged != null)
                IsActiveChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
        #endregion
        #region ViewControl
        public IIFWViewControl ViewControl
        {
            get
            {
                return m_refViewControl;
            }

            set
            {
                IIFWViewControl refOldViewControl = m_refViewControl;
                if (m_refViewControl != value)
                {
                    m_refViewControl = value;
                    HandleViewControlChanged(refOldViewControl, m_refViewControl);
                    NotifyPropertyChanged("ViewControl");
                    RaiseViewControlChanged(refOldViewControl, m_refViewControl);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IIFWViewControl> ViewControlChanged;
        protected void RaiseViewControlChanged(IIFWViewControl refOldValue, IIFWViewControl refNewValue)
        {
            if (ViewControlChanged != null)
                ViewControlChanged(this, new IFWPropertyChangedEventArgs<IIFWViewControl>(refOldValue, refNewValue));
        }
        #endregion
        #region IsAdornerVisible
        public bool IsAdornerVisible
        {
            get
            {
                return m_refIsAdornerVisible;
            }
            set
            {
                bool bOldValue = m_refIsAdornerVisible;
                if (m_refIsAdornerVisible != value)
                {
                    m_refIsAdornerVisible = value;
                    NotifyPropertyChanged("IsAdornerVisible");
                    RaiseIsAdornerVisibleChanged(bOldValue, m_refIsAdornerVisible);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> IsAdornerVisibleChanged;
        protected void RaiseIsAdornerVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsAdornerVisibleChanged != null)
                IsAdornerVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
        #endregion
        #region IsTemporary
        public bool IsTemporary
        {
            get { return m_refIsTemporary; }
            set
            {
                bool bOldValue = m_refIsTemporary;
                if (m_refIsTemporary != value)
                {
                    m_refIsTemporary = value;
                    NotifyPropertyChanged("IsTemporary");
                    RaiseIsTemporaryChanged(bOldValue, m_refIsTemporary);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsTemporaryChanged;
        protected void RaiseIsTemporaryChanged(bool refOldValue, bool refNewValue)
        {
            if (IsTemporaryChanged != null)
                IsTemporaryChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
        #endregion
        #region ManipulationProcessor
        public ManipulationProcessor ManipulationProcessor
        {
            get
            {
                return m_refManipulationProcessor;
            }
            set
            {
                ManipulationProcessor refOldManipulationProcessor = m_refManipulationProcessor;
                if (m_refManipulationProcessor != value)
                {
                    m_refManipulationProcessor = value;
                    HandleManipulationProcessorChanged(refOldManipulationProcessor, m_refManipulationProcessor);
                    NotifyPropertyChanged("ManipulationProcessor");
                    RaiseManipulationProcessorChanged(refOldManipulationProcessor, m_refManipulationProcessor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ManipulationProcessor> ManipulationProcessorChanged;
        protected void RaiseManipulationProcessorChanged(ManipulationProcessor refOldValue, ManipulationProcessor refNewValue)
        {
            if (ManipulationProcessorChanged != null)
                ManipulationProcessorChanged(this, new IFWPropertyChangedEventArgs<ManipulationProcessor>(refOldValue, refNewValue));
        }
        #endregion

        #region EditionRequested Event
        /// <summary>
        /// Event raised when an edition is requested for the ManipulationManager.
        /// </summary>
        public event ManipulationManagerEditionRequestedEventHandler EditionRequested
        {
            add { AddTreeEventHandler(ManipulationManagerEditionRequestedEventArgs.ManipulationManagerEditionRequestedEvent, value); }
            remove { RemoveTreeEventHandler(ManipulationManagerEditionRequestedEventArgs.ManipulationManagerEditionRequestedEvent, value); }
        }

        public void RaiseEditionRequested()
        {
            RaiseEvent(new ManipulationManagerEditionRequestedEventArgs(this, this));
        }
        #endregion

        /// <summary>
        /// Indicates if manipulators are available to move items
        /// </summary>
        public virtual bool ItemsSupportMove
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Indicates if manipulators are available to resize items
        /// </summary>
        public virtual bool ItemsSupportResize
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Indicates if manipulators are available to rotate items
        /// </summary>
        public virtual bool ItemsSupportRotate
        {
            get
            {
                return true;
            }
        }
        #endregion
        
        #region Event Managements

        #region Scene Model events

        /// <summary>
        /// Event raise by the DesignLocalContainableVisualDefinitionVM when the instance ID is automatically reset.
        /// Reset Manipulator.
        /// </summary>
        protected void OnVisualDefinitionRuntimeInstanceIdChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
            // The definition is looked up with the indexer, so a sender that was never registered
            // (or is not a DesignLocalContainableVisualDefinitionVM) throws here rather than being
            // ignored.
            List<IFWContainableVisualVM> childVisualsCopy = m_mapChildDefinitionToVisuals[sender as DesignLocalContainableVisualDefinitionVM].ToList();
            foreach (var child in childVisualsCopy)
            {
                UnregisterVisual(child);
                RegisterVisual(child);
            }
        }

        /// <summary>
        /// Event raised by the DesignLocalContainableVisualDefinitionVM when the overriding property fields have been merged with visual properties in the model.
        /// Update Manipulator's model if target DesignCompositeDefinitionVM is visual(common design LOD visual).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnVisualDefinitionConsolidationPerformed(object sender, EventArgs e)
        {
            // Copied for the same reason as above: re-registering each visual edits the
            // definition-to-visuals map during the loop.
            List<IFWContainableVisualVM> childVisualsCopy = m_mapChildDefinitionToVisuals[sender as DesignLocalContainableVisualDefinitionVM].ToList();
            foreach (var visual in childVisualsCopy)
            {
                // Unregister then register rebuilds the manipulator from the consolidated model;
                // the order matters because registering first would overwrite the map entry and
                // leave the old manipulator undisposed.
                UnregisterVisual(visual);
                RegisterVisual(visual);
            }
        }

        /// <summary>
        /// Event raise by the MasterView when its design definition is parsed.
        /// Update Manipulator's model if target DesignCompositeDefinitionVM is visual(common design LOD visual).
        /// When a new MasterView is being create
        /// Update position manipulators if target DesignCompositeDefinitionVM is visual(common design LOD visual).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void OnNonModelAssetViewChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractViewVM> args)
        {
            if (args.OldValue != null && args.OldValue is MasterViewVM)
            {
                UnregisterMasterView(args.OldValue as MasterViewVM);
            }

            if (args.NewValue != null && args.NewValue is MasterViewVM)
            {
                RegisterMasterView(args.NewValue as MasterViewVM);
            }
        }

        /// <summary>
        /// Event raised by a WPFViewControl when its RootVisual changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void OnMasterViewRootVisualChanged(object sender, IFWPropertyChangedEventArgs<IFWVisualVM> args)
        {
            if (args.OldValue != null && args.OldValue is IFWContainableVisualVM)
            {
                UnregisterVisual(args.OldValue as IFWContainableVisualVM);
            }

            if (args.NewValue != null && args.NewValue is IFWContainableVisualVM)
            {
                RegisterVisual(args.NewValue as IFWContainableVisualVM);
            }
        }
        #endregion
        
        #region DualModel Manager events

        #region Manipulator Manager events

        /// <summary>
        /// Event raised when a manipulator is added to one of the manager.
        /// </summary>
        protected void OnManipulatorItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            // Register
            m_refSceneManipulationManager.RegisterManipulator(e.Param as VisualManipulator);
        }


        /// <summary>
        /// Event raised when a manipulator is removed to one of the manager.
        /// </summary>
        protected void OnManipulatorItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            // Unregister
            m_refSceneManipulationManager.UnregisterManipulator(e.Param as VisualManipulator);
        }
        #endregion

        #region ManipulationManagers Manager events

        /// <summary>
        /// Event raised when a manipulation manager is added to one of the manager.
        /// </summary>
        protected void OnManipulationManagerItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            // Register
            m_refSceneManipulationManager.RegisterManipulationManager(e.Param as CollectionManipulationManager);
        }

        /// <summary>
        /// Event raised when a manipulation manager is removed to one of the manager.
        /// </summary>
        protected void OnManipulationManagerItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            // Unregister
            m_refSceneManipulationManager.UnregisterManipulationManager(e.Param as CollectionManipulationManager);
        }

        #endregion
        #endregion
        #endregion

        #region Manipulation Manager Methods


        private void HandleManipulatorsChanged(IFWObservableCollection<Manipulator> refOldValue, IFWObservableCollection<Manipulator> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnManipulatorItemAdded;
                refOldValue.ItemRemoved -= OnManipulatorItemRemoved;

                // Items in the replaced collection are unregistered from the scene manager and the
                // new ones registered, so the scene manager tracks only the current collection.
                foreach (Manipulator manipulator in refOldValue)
                    m_refSceneManipulationManager.UnregisterManipulator(manipulator as VisualManipulator);
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnManipulatorItemAdded;
                refNewValue.ItemRemoved += OnManipulatorItemRemoved;

                foreach (Manipulator manipulator in refNewValue)
                    m_refSceneManipulationManager.RegisterManipulator(manipulator as VisualManipulator);
            }
        }

        /// <summary>
        /// Method called to there is an update on ManipulationManager which contains in the ManipulationManagers collection.
        /// If this manager is detached from the Root, all its children should be detached as well
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        private void HandleManipulationManagersChanged(IFWObservableCollection<ManipulationManager> refOldValue, IFWObservableCollection<ManipulationManager> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnManipulationManagerItemAdded;
                refOldValue.ItemRemoved -= OnManipulationManagerItemRemoved;

                // Same swap as for manipulators; managers that are not
                // CollectionManipulationManager are passed as null.
                foreach (ManipulationManager manipulationManager in refOldValue)
                    m_refSceneManipulationManager.UnregisterManipulationManager(manipulationManager as CollectionManipulationManager);
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnManipulationManagerItemAdded;
                refNewValue.ItemRemoved += OnManipulationManagerItemRemoved;

                foreach (ManipulationManager manipulationManager in refNewValue)
                    m_refSceneManipulationManager.RegisterManipulationManager(manipulationManager as CollectionManipulationManager);
            }
        }

        /// <summary>
        /// Set/Initialize Services Locator and child manager (Position Manipulation Manager) and register events.
        /// Update Manipulation processor.
        /// </summary>
        /// <param name="refServicesLocator"></param>
        /// <param name="refSceneManipulationManager"></param>
        protected virtual void Initialize(IIFWServicesLocator refServicesLocator, SceneManipulationManagerVM refSceneManipulationManager)
        {
            // Initialize service
            m_refServicesLocator = refServicesLocator;

            // Services must be resolved here before Dispose or registration methods run, as those
            // use them without null checks.
            m_refSelectionService = m_refServicesLocator.Resolve<ISelectionService>();

            // Set the Scene Manipulation Manager
            m_refSceneManipulationManager = refSceneManipulationManager;

            // Listen to viewport change
            Viewport = refSceneManipulationManager.Viewport;

            // Get DesignLibrary
            m_refComposerDesignLibrary = m_refServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.DesignLibrary;

            // Register for selection changed
            m_refSelectionService.SelectionChanged += OnSelectionChanged;
        }

        /// <summary>
        /// Event raised when the selection has changed.
        /// </summary>
        protected void OnSelectionChanged(object sender, EventArgs e)
        {
            // Any selection change rebuilds the processor, since it depends on which manipulated
            // items are selected.
            UpdateManipulationProcessor();
        }

        protected void RegisterMasterView(MasterViewVM refMasterView)
        {
            if (refMasterView != null)
            {
                if (refMasterView.RootVisual != null && refMasterView.RootVisual is IFWContainableVisualVM)
                {
                    RegisterVisual(refMasterView.RootVisual as IFWContainableVisualVM);
                }

                // The handler is attached after the current root is registered, so later root
                // changes are followed without missing the present one.
                refMasterView.RootVisualChanged += OnMasterViewRootVisualChanged;
            }
        }

        protected void UnregisterMasterView(MasterViewVM refMasterView)
        {
            if (refMasterView != null)
            {
                if (refMasterView.RootVisual != null && refMasterView.RootVisual is IFWContainableVisualVM)
                {
                    UnregisterVisual(refMasterView.RootVisual as IFWContainableVisualVM);
                }

                // Detaching here stops root changes of a view no longer tracked from registering
                // visuals.
                refMasterView.RootVisualChanged -= OnMasterViewRootVisualChanged;
            }
        }

        /// <summary>
        /// Register a visual: follow its design definition, give it a manipulator and, for a
        /// collection, a child manipulation manager
        /// </summary>
        /// <param name="refVisual">visual</param>
        protected void RegisterVisual(IFWContainableVisualVM refVisual)
        {
            if (refVisual is IModelConsumer)
            {
                // The "MM_RV" reference is held while the visual is registered and released in
                // UnregisterVisual.
                DesignLocalContainableVisualDefinitionVM refDefinition = m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition((refVisual as IModelConsumer).GetModel() as CompositeModel, "MM_RV") as DesignLocalContainableVisualDefinitionVM;
                if (refDefinition != null)
                {
                    m_mapChildVisualToDefinition[refVisual] = refDefinition;

                    // The definition's events are listened to once, whatever the number of its visuals
                    if (!m_mapChildDefinitionToVisuals.ContainsKey(refDefinition))
                    {
                        m_mapChildDefinitionToVisuals[refDefinition] = new List<IFWContainableVisualVM>();
                        refDefinition.RuntimeInstanceIdChanged += OnVisualDefinitionRuntimeInstanceIdChanged;
                        refDefinition.ConsolidationPerformed += OnVisualDefinitionConsolidationPerformed;
                    }
                    m_mapChildDefinitionToVisuals[refDefinition].Add(refVisual);
                }
            }

            // Create the manipulator
            VisualManipulator refVisualManipulator = RegisterVisualManipulator(refVisual);

            // A collection also gets its own manager, which knows the manipulator of the collection
            if (refVisual is CollectionVM)
            {
                CollectionManipulationManager refCollectionManipulationManager = RegisterCollectionManipulationManager(refVisual as CollectionVM);
                if (refCollectionManipulationManager != null)
                {
                    refCollectionManipulationManager.CollectionManipulator = refVisualManipulator;
                }
            }
        }

        /// <summary>
        /// Unregister a visual registered by RegisterVisual
        /// </summary>
        /// <param name="refVisual">visual</param>
        protected void UnregisterVisual(IFWContainableVisualVM refVisual)
        {
            // The collection manager goes first: it still refers to the manipulator of the collection
            if (refVisual is CollectionVM)
            {
                UnregisterCollectionManipulationManager(refVisual as CollectionVM);
            }

            UnregisterVisualManipulator(refVisual);

            if (m_mapChildVisualToDefinition.ContainsKey(refVisual))
            {
                DesignLocalContainableVisualDefinitionVM refDefinition = m_mapChildVisualToDefinition[refVisual];
                m_mapChildVisualToDefinition.Remove(refVisual);

                List<IFWContainableVisualVM> lstVisuals = m_mapChildDefinitionToVisuals[refDefinition];
                lstVisuals.Remove(refVisual);

                // Stop listening once the definition has no registered visual left
                if (lstVisuals.Count == 0)
                {
                    refDefinition.RuntimeInstanceIdChanged -= OnVisualDefinitionRuntimeInstanceIdChanged;
                    refDefinition.ConsolidationPerformed -= OnVisualDefinitionConsolidationPerformed;
                    m_mapChildDefinitionToVisuals.Remove(refDefinition);
                }

                refDefinition.RemoveReference("MM_RV");
            }
        }

        /// <summary>
        /// Register a visual for manipulation
        /// </summary>
        /// <param name="refVisual">visual</param>
        /// <returns>visual manipulator</returns>
        protected virtual VisualManipulator RegisterVisualManipulator(IFWContainableVisualVM refVisual)
        {
            if (refVisual is IModelConsumer)
            {
                VisualManipulator refVisualManipulator = null;
                // The definition is fetched under the "MM_PMFC" reference key and released with
                // the same key below, so every successful lookup must reach RemoveReference
                // whether or not a manipulator is built.
                DesignLocalContainableVisualDefinitionVM refPMFCDefinition = m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition((refVisual as IModelConsumer).GetModel() as CompositeModel, "MM_PMFC") as DesignLocalContainableVisualDefinitionVM;
                if(refPMFCDefinition != null) 
                {
                    IVisualManipulatorScenePlugInDesignProperties refVisualManipulatorDesignProperties = m_refServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.DesignLibrary.GetCompositeDesignInfoProperties<IVisualManipulatorScenePlugInDesignProperties>(refPMFCDefinition);
                    if (refVisualManipulatorDesignProperties != null)
                    {
                        // Create a manipulator
                        refVisualManipulator = refVisualManipulatorDesignProperties.PrepareManipulatorForVisual(refVisual);
                        // HostManager is set before the manipulator joins Manipulators, so
                        // handlers reacting to the ItemAdded event already see its owner.
                        refVisualManipulator.HostManager = this;

                        // Store it
                        m_mapChildrenToManipulator[refVisual] = refVisualManipulator;

                        // Add it to manipulators
                        Manipulators.Add(refVisualManipulator);

                        // Set the viewport in the manipulator
                        refVisualManipulator.Viewport = Viewport;
                        // A model in m_mapVisualModelWaitingForManipulators was announced earlier;
                        // its first manipulator reports the add as already handled and the model
                        // is removed, so only one manipulator consumes each waiting entry.
                        bool isAddHandled = false;
                        if (m_mapVisualModelWaitingForManipulators.Count() != 0)
                        {
                            ContainableVisualModel refVisualModel = refVisualManipulator.Model;
                            if (m_mapVisualModelWaitingForManipulators.ContainsKey(refVisualModel))
                            {
                                isAddHandled = true;
                                m_mapVisualModelWaitingForManipulators.Remove(refVisualModel);
                            }
                        }
                        // Advertize the manager
                        RaiseEvent(new ManipulatorAddedEventArgs(this, refVisualManipulator, isAddHandled));
                    }
                    // Released even when no design properties were found, to balance the reference
                    // taken by GetDesignCompositeDefinition.
                    refPMFCDefinition.RemoveReference("MM_PMFC");
                }

                // Null when the visual's model has no "MM_PMFC" definition or no manipulator
                // design properties.
                return refVisualManipulator;
            }

            // Visuals that are not model consumers never get a manipulator.
            return null;
        }

        /// <summary>
        /// Unregister a visual for manipulation
        /// </summary>
        /// <param name="refVisual">visual</param>
        protected virtual void UnregisterVisualManipulator(IFWContainableVisualVM refVisual)
        {
            if (m_mapChildrenToManipulator.ContainsKey(refVisual))
            {
                // Get the manipulator
                VisualManipulator visualManipulator = m_mapChildrenToManipulator[refVisual];

                // Advertize the manager
                RaiseEvent(new ManipulatorRemovedEventArgs(this, visualManipulator));

                // Remove it from all collections
                visualManipulator.HostManager = null;

                // The removal event is raised first, while the manipulator still has its host and
                // viewport, and only then are they cleared, removed and disposed.
                visualManipulator.Viewport = null;

                // Remove it from the collection
                Manipulators.Remove(visualManipulator);

                // Dispose
                visualManipulator.Dispose();

                // Forget it
                m_mapChildrenToManipulator.Remove(refVisual);
            }
            
        }

        /// <summary>
        /// Register a collection for manipulation manager
        /// </summary>
        protected CollectionManipulationManager RegisterCollectionManipulationManager(CollectionVM refCollection)
        {
            if (refCollection != null)
            {
                // The cast to IModelConsumer throws for a collection that does not implement it;
                // the "MM_HCATS" reference is released right after the properties are read.
                DesignLocalCollectionDefinitionVM refDesignDefinition = m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition(((IModelConsumer)refCollection).GetModel() as CompositeModel, "MM_HCATS") as DesignLocalCollectionDefinitionVM;
                if (refDesignDefinition != null)
                {
                    ICollectionScenePlugInDesignProperties refCollectionDesignProperties = m_refComposerDesignLibrary.GetCompositeDesignInfoProperties<ICollectionScenePlugInDesignProperties>(refDesignDefinition);
                    refDesignDefinition.RemoveReference("MM_HCATS");

                    if (refCollectionDesignProperties != null)
                    {
                        CollectionManipulationManager refCollectionManipulationManager = refCollectionDesignProperties.GetManipulationManager(m_refSceneManipulationManager, refCollection);
                        if (refCollectionManipulationManager != null)
                        {
                            // Set the viewport in the manipulator
                            refCollectionManipulationManager.Viewport = Viewport;

                            // Store it
                            m_mapCollectionToManipulationManager[refCollection] = refCollectionManipulationManager;

                            // Add it to manipulators
                            ManipulationManagers.Add(refCollectionManipulationManager);
                            return refCollectionManipulationManager;
                        }
                    }
                }
            }

            // Null for a null collection, a missing definition, missing design properties, or when
            // the properties return no manager.
            return null;
        }

        /// <summary>
        /// Unregister a collection for manipulation manager
        /// </summary>
        protected void UnregisterCollectionManipulationManager(CollectionVM refCollection)
        {
            if (m_mapCollectionToManipulationManager.ContainsKey(refCollection))
            {
                // Get the collection manipulationmanager
                ManipulationManager collectionManipulationManager = m_mapCollectionToManipulationManager[refCollection];

                // Forget it
                m_mapCollectionToManipulationManager.Remove(refCollection);

                // Remove it from all collections
                ManipulationManagers.Remove(collectionManipulationManager);
                // Child managers are owned here: unregistering disposes them.
                collectionManipulationManager.Dispose();
            }
        }

        /// <summary>
        /// Called when an item is added to a collection thanks to Drag and drop.
        /// </summary>
        /// <param name="refSourceCollection">The collection manipulation manager which received the new item.</param>
        /// <param name="refItemBeingAdded">The item to add.</param>
        public virtual DesignPropertiesSet ConfigureItemMovedFromCollection(CollectionVM refSourceCollection, ContainableVisualModel refItemBeingAdded)
        {
            // By default a moved item is placed as if newly added at the default position;
            // overrides can keep its position.
            return ConfigureItemAddedAtDefaultPosition(refSourceCollection, refItemBeingAdded);
        }

        protected virtual ManipulationProcessor PrepareManipulationProcessor(List<VisualManipulator> refManipulators)
        {
            return null;
        }
        #endregion

        #region Model Helpers
        /// <summary>
        /// For internal use, add/override a property in the model.
        /// </summary>
        protected void SetModelProperty(VisualModel refModel, string strPropertyName, PartEnumType ePartType, string strPropertyValue)
        {
            // Set/Create the width if part property value is not binding
            PropertyModel refProperty = refModel.Properties.Where(element => element.Name == strPropertyName
                                                                                               && element.Type == ePartType).FirstOrDefault();

            // Binding, visual and external-asset values are left untouched, so an explicit value
            // never overwrites a link; such a property is neither replaced nor duplicated.
            if (refProperty != null && !(refProperty.Value is BindingPropertyValueModel) && !(refProperty.Value is VisualPropertyValueModel) && !(refProperty.Value is ExternalAssetPropertyValueModel))
            {
                refProperty.Value = new ValuePropertyValueModel() { ExplicitValue = strPropertyValue };
            }
            else if (refProperty == null)
            {
                // Only reached when no property with this name and part type exists, so the model
                // never holds two matching entries.
                refProperty = new PropertyModel() { Name = strPropertyName, Type = ePartType, Value = new ValuePropertyValueModel() { ExplicitValue = strPropertyValue } };
                refModel.Properties.Add(refProperty);
            }
        }

        /// <summary>
        /// Remove property from a model
        /// </summary>
        protected void RemoveModelProperty(VisualModel refModel, string strPropertyName, PartEnumType ePartType)
        {
            // Remove
            PropertyModel refProperty = refModel.Properties.Where(element => element.Name == strPropertyName
                                                                                               && element.Type == ePartType).FirstOrDefault();
            // Only the first match by name and part type is removed; a missing property is
            // ignored.
            if (refProperty != null)
            {
                refModel.Properties.Remove(refProperty);
            }
        }
        #endregion

        public virtual ManipulationManagerAdornerController GetAdornerController()
        {
            return null;
        }

        public override void Dispose()
        {
            // IsActive is cleared before detaching so HandleIsActiveChanged overrides run while
            // services are still set.
            bHasBeenDisposed = true;
            IsActive = false;

            // Detach from selection changed service
            m_refSelectionService.SelectionChanged -= OnSelectionChanged;
            m_refComposerDesignLibrary = null;
            m_refServicesLocator = null;

            // Setting Viewport to null raises ViewportChanged so listeners release the old
            // viewport.
            Viewport = null;

            // Unregister handler of Manipulator collection
            Manipulators.Clear();

            // Setting null disposes the current processor through
            // HandleManipulationProcessorChanged.
            ManipulationProcessor = null;
            
            base.Dispose();
        }
    }
}

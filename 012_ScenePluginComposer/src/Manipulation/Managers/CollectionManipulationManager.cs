/*
 * Tracks the items of one collection view-model so that the visuals shown in it can be
 * manipulated, and links that collection to its model and design composite. Setting Collection
 * starts a chain: HandleCollectionChanged subscribes to the realized-items list and sets Model,
 * whose handler sets DesignCollection, and each step takes or releases a named reference. A
 * realized item is registered (its visual registered and its VisualChanged followed) only while
 * active, while models wait for manipulators, or when forced. Activation turns clipping off on
 * Group and Pinboard ancestors, and deactivation turns it back on. As a manipulation intent client
 * it forwards intents to the ManipulationProcessor that UpdateManipulationProcessor builds from
 * the selected manipulators.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using SellaNex.Assets.Common;
using SellaNex.Assets.Composites;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.ViewModel.Visuals;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Assets.Collections;
using SellaNex.SystemCore.Reflection;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Visuals;
using SellaNex.Presentation.ViewModel.Services;
using SellaNex.Maths;
using SellaNex.Presentation.Model.Properties;
namespace Scene.Plugin.Composer.Manipulation.Managers
{
    public abstract partial class CollectionManipulationManager : ManipulationManager, IManipulationIntentClient
    {
        #region public properties

        #region CollectionVM
        /// <summary>
        /// Gets the Collection
        /// </summary>
        public CollectionVM Collection
        {
            get { return m_refCollection; }
            // Only Initialize and Dispose in this class assign it, and nothing happens unless the
            // new value differs by !=.
            internal set
            {
                // The old value is captured before the field is overwritten, so the handler and
                // the event both get the old and the new collection.
                CollectionVM refOldValue = m_refCollection;

                if (m_refCollection != value)
                {
                    m_refCollection = value;
                    // The handler runs before the notifications, and it sets Model. Listeners to
                    // Collection or CollectionChanged therefore already see the new collection's
                    // model.
                    HandleCollectionChanged(refOldValue, m_refCollection);

                    NotifyPropertyChanged("Collection");
                    RaiseCollectionChanged(refOldValue, m_refCollection);
                }
            }
        }

        /// <summary>
        /// Writing this field directly skips HandleCollectionChanged, which means no subscription,
        /// no reference counting and no item registration.
        /// </summary>
        protected CollectionVM m_refCollection;

        /// <summary>
        /// Occurs when Collection changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<CollectionVM> CollectionChanged;

        /// <summary>
        /// The event is invoked only when it has subscribers. It carries the old and the new value
        /// in that order.
        /// </summary>
        protected void RaiseCollectionChanged(CollectionVM refOldValue, CollectionVM refNewValue)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this,
                    new IFWPropertyChangedEventArgs<CollectionVM>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region CollectionModel
        /// <summary>
        /// Gets the Model
        /// </summary>
        public CollectionModel Model
        {
            get { return m_refModel; }
            // The setter is called from HandleCollectionChanged. Its handler swaps
            // DesignCollection, so Model and DesignCollection change together.
            protected set
            {
                CollectionModel refOldValue = m_refModel;

                if (m_refModel != value)
                {
                    m_refModel = value;
                    // This runs before NotifyPropertyChanged, so ModelChanged listeners see
                    // DesignCollection already matching the new model.
                    HandleModelChanged(refOldValue, m_refModel);

                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }

        protected CollectionModel m_refModel;

        /// <summary>
        /// Occurs when Model changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<CollectionModel> ModelChanged;

        protected void RaiseModelChanged(CollectionModel refOldValue, CollectionModel refNewValue)
        {
            if (ModelChanged != null)
            {
                ModelChanged(this,
                    new IFWPropertyChangedEventArgs<CollectionModel>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region DesignCollectionVM
        /// <summary>
        /// Gets the DesignCollection
        /// </summary>
        public DesignLocalCollectionVM DesignCollection
        {
            get { return m_refDesignCollection; }
            // The setter is assigned from HandleModelChanged, and its handler moves the "CMM_DC"
            // reference from the old design collection to the new one.
            internal set
            {
                DesignLocalCollectionVM refOldValue = m_refDesignCollection;

                if (m_refDesignCollection != value)
                {
                    m_refDesignCollection = value;
                    HandleDesignCollectionChanged(refOldValue, m_refDesignCollection);

                    NotifyPropertyChanged("DesignCollection");
                    RaiseDesignCollectionChanged(refOldValue, m_refDesignCollection);
                }
            }
        }

        protected DesignLocalCollectionVM m_refDesignCollection;

        /// <summary>
        /// Occurs when DesignCollection changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignLocalCollectionVM> DesignCollectionChanged;

        protected void RaiseDesignCollectionChanged(DesignLocalCollectionVM refOldValue, DesignLocalCollectionVM refNewValue)
        {
            if (DesignCollectionChanged != null)
            {
                DesignCollectionChanged(this,
                    new IFWPropertyChangedEventArgs<DesignLocalCollectionVM>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region bool IsGuidanceVisible
        /// <summary>
        /// Gets the IsGuidanceVisible
        /// </summary>
        public bool IsGuidanceVisible
        {
            get { return m_refIsGuidanceVisible; }
            // This flag has no Handle hook. A change only notifies and raises
            // IsGuidanceVisibleChanged.
            set
            {
                bool refOldValue = m_refIsGuidanceVisible;

                if (m_refIsGuidanceVisible != value)
                {
                    m_refIsGuidanceVisible = value;
                    NotifyPropertyChanged("IsGuidanceVisible");
                    RaiseIsGuidanceVisibleChanged(refOldValue, m_refIsGuidanceVisible);
                }
            }
        }

        /// <summary>
        /// The default is false, so guidance starts hidden.
        /// </summary>
        protected bool m_refIsGuidanceVisible;

        /// <summary>
        /// Occurs when IsGuidanceVisible changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsGuidanceVisibleChanged;

        protected void RaiseIsGuidanceVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsGuidanceVisibleChanged != null)
            {
                IsGuidanceVisibleChanged(this,
                    new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region string CollectionType
        /// <summary>
        /// Gets the CollectionType
        /// </summary>
        public string CollectionType
        {
            get { return m_refCollectionType; }
            set
            {
                // Only a change notifies. Initialize replaces the default with the composer
                // metadata's DisplayedName when that metadata exists.
                if (m_refCollectionType != value)
                {
                    m_refCollectionType = value;
                    NotifyPropertyChanged("CollectionType");
                }
            }
        }

        protected string m_refCollectionType = "Collection";
        #endregion

        #region VisualManipulator CollectionManipulator
        /// <summary>
        /// Gets the CollectionManipulator
        /// </summary>
        public VisualManipulator CollectionManipulator
        {
            get { return m_refCollectionManipulator; }
            // HandleCollectionManipulatorChanged is empty in this class, so a change only notifies
            // unless a subclass overrides the hook.
            internal set
            {
                VisualManipulator refOldValue = m_refCollectionManipulator;

                if (m_refCollectionManipulator != value)
                {
                    m_refCollectionManipulator = value;
                    HandleCollectionManipulatorChanged(refOldValue, m_refCollectionManipulator);

                    NotifyPropertyChanged("CollectionManipulator");
                    RaiseCollectionManipulatorChanged(refOldValue, m_refCollectionManipulator);
                }
            }
        }

        protected VisualManipulator m_refCollectionManipulator;

        /// <summary>
        /// Occurs when CollectionManipulator changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<VisualManipulator> CollectionManipulatorChanged;

        protected void RaiseCollectionManipulatorChanged(VisualManipulator refOldValue, VisualManipulator refNewValue)
        {
            if (CollectionManipulatorChanged != null)
            {
                CollectionManipulatorChanged(this,
                    new IFWPropertyChangedEventArgs<VisualManipulator>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region IIFWServicesLocator ServicesLocator
        /// <summary>
        /// Gets the ServicesLocator
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }
        #endregion

        #region VisualManipulator ReferenceManipulator
        /// <summary>
        /// Gets the VisualManipulator
        /// </summary>
        public VisualManipulator ReferenceManipulator
        {
            get
            {
                // This class has no reference manipulator, so the getter returns null.
                return null;
            }
        }
        #endregion

        #endregion

        #region members
        public const int c_nMaxAlignmentLinesCount = 40;

        protected List<IFWCollectionRealizedItemVM> m_lstLoadingRealizedItems = new List<IFWCollectionRealizedItemVM>();
        /// <summary>
        /// These are the realized items currently subscribed to. Only the presence of a key
        /// matters, since the stored value is always true. It stops an item from being subscribed
        /// twice and lets the same item be unsubscribed once.
        /// </summary>
        protected Dictionary<IFWCollectionRealizedItemVM, bool> m_mapRegisteredRealizedItems = new Dictionary<IFWCollectionRealizedItemVM, bool>();
        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionManipulationManager"/> class.
        /// </summary>
        public CollectionManipulationManager()
        {
        }
        #endregion

        #region public methods
        /// <summary>
        /// The order matters: ServicesLocator must be set before Collection, because setting
        /// Collection sets Model, and HandleModelChanged resolves IDesignCompositeManager through
        /// ServicesLocator. refCollection must be non-null, since its CollectionView is read right
        /// after.
        /// </summary>
        public virtual void Initialize(
            IIFWServicesLocator refServicesLocator,
            SceneManipulationManagerVM refSceneManipulationManager,
            CollectionVM refCollection)
        {
            base.Initialize(refServicesLocator, refSceneManipulationManager);

            ServicesLocator = refServicesLocator;

            Collection = refCollection;

            // When the "Composer" metadata is missing or is not an IFWComposerInfo, CollectionType
            // keeps its default "Collection".
            IFWComposerInfo infos = (Collection.CollectionView.Infos).GetMetadata("Composer") as IFWComposerInfo;

            if (infos != null)
            {
                this.CollectionType = infos.DisplayedName;
            }
        }

        /// <summary>
        /// No size properties are configured for an item added from a source, so the set returned
        /// is empty.
        /// </summary>
        public override DesignPropertiesSet ConfigureSizeOfItemAddedWithSource(ContainableVisualModel refItemBeingAdded)
        {
            return new DesignPropertiesSet();
        }

        protected void OnRealizedItemsItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            RegisterRealizedItem(e.Param as IFWCollectionRealizedItemVM);
        }

        protected void OnRealizedItemsItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            UnregisterRealizedItem(e.Param as IFWCollectionRealizedItemVM);
        }

        /// <summary>
        /// When a realized item swaps its visual, the old one is unregistered before the new one is
        /// registered, so manipulators follow the item's current visual. A null side, as when the
        /// visual is cleared, is skipped.
        /// </summary>
        protected void OnRealizedItemVisualChanged(object sender, IFWPropertyChangedEventArgs<IFWContainableVisualVM> args)
        {
            if (args.OldValue != null)
            {
                UnregisterVisual(args.OldValue);
            }

            if (args.NewValue != null)
            {
                RegisterVisual(args.NewValue);
            }
        }

        /// <summary>
        /// The old design collection is released first by assigning null. For a new model the
        /// design composite is fetched under the temporary reference "CMM_HMC". Assigning it adds
        /// "CMM_DC", and the temporary reference is dropped only afterwards. The net result is that
        /// one "CMM_DC" reference is held per model.
        /// </summary>
        protected virtual void HandleModelChanged(CollectionModel refOldValue, CollectionModel refNewValue)
        {
            if (refOldValue != null)
            {
                DesignCollection = null;
            }
            if (refNewValue != null)
            {
                DesignCollection = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refNewValue, "CMM_HMC") as DesignLocalCollectionVM;
                // This runs after the assignment, so the "CMM_DC" reference is already held when
                // the lookup reference is released.
                DesignCollection.RemoveReference("CMM_HMC");
            }
        }

        protected virtual void HandleDesignCollectionChanged(DesignLocalCollectionVM refOldValue, DesignLocalCollectionVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("CMM_DC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("CMM_DC");
            }
        }

        protected virtual void HandleCollectionChanged(CollectionVM refOldValue, CollectionVM refNewValue)
        {
            if (refOldValue != null)
            {
                // The old list's events are detached before anything else, so items added or
                // removed during cleanup no longer reach this manager.
                refOldValue.RealizedItems.ItemAdded -= OnRealizedItemsItemAdded;
                refOldValue.RealizedItems.ItemRemoved -= OnRealizedItemsItemRemoved;

                // Every realized item registered for the old collection is released with its visual
                foreach (IFWCollectionRealizedItemVM item in m_mapRegisteredRealizedItems.Keys.ToList())
                {
                    // The loop goes over a ToList copy of the keys because UnregisterRealizedItem
                    // removes entries from m_mapRegisteredRealizedItems while the loop runs.
                    UnregisterRealizedItem(item);
                }

                // Each collection held here gets one AddReference and one RemoveReference
                Model = null;
                // Model is cleared first, so the design collection is released while the old
                // collection is still referenced.
                refOldValue.RemoveReference(null);
            }

            if (refNewValue != null)
            {
                // A reference is taken before the model is read, matching the
                // RemoveReference(null) made when this collection is replaced.
                refNewValue.AddReference(null);
                Model = (refNewValue as IModelConsumer).GetModel() as CollectionModel;

                // The handlers are attached before existing items are registered, so items
                // realized from here on are also handled.
                refNewValue.RealizedItems.ItemAdded += OnRealizedItemsItemAdded;
                refNewValue.RealizedItems.ItemRemoved += OnRealizedItemsItemRemoved;

                // Items are registered only while active (see RegisterRealizedItem)
                foreach (IFWCollectionRealizedItemVM item in refNewValue.RealizedItems)
                {
                    RegisterRealizedItem(item);
                }
            }
        }

        /// <summary>
        /// This class does nothing on a manipulator change; it is a hook for subclasses.
        /// </summary>
        protected virtual void HandleCollectionManipulatorChanged(VisualManipulator refOldValue, VisualManipulator refNewValue)
        {
        }

        /// <summary>
        /// Here is the trace for true to false: refOldValue is true, so ClipItems is set to true on
        /// the ancestors, and the second branch is skipped. For false to true the reverse happens.
        /// Registered items are not unregistered on deactivation here.
        /// </summary>
        protected override void HandleIsActiveChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleIsActiveChanged(refOldValue, refNewValue);

            if (refOldValue)
            {
                // Lorsque je change de mode, et donc que ce manipulator n'est plus réalisé, je nettoie les différentes clipArea
                //  J'etais obligé de faire en 2 fois (true et false) sinon le dernier  élément restait clippé (erreur de design dans IFWIndexedCollectionView je crois)
                DefineClippingForHierarchy(true);
            }

            if (refNewValue)
            {
                // Collection must be set before activation. Items already in
                // m_mapRegisteredRealizedItems are skipped by RegisterRealizedItem, so this loop
                // is safe to repeat.
                foreach (IFWCollectionRealizedItemVM item in Collection.RealizedItems)
                {
                    RegisterRealizedItem(item);
                }

                // Lorsque je mets en place le clipping, je remet les clipArea propre
                DefineClippingForHierarchy(false);
            }
        }

        /// <summary>
        /// A duplicate call does nothing. When the manager is inactive, no model is waiting and
        /// registration is not forced, the item is not recorded, so a later call (for example on
        /// activation) registers it then. A pending entry in m_mapVisualModelWaitingForManipulators
        /// lets items register while inactive, so the awaited manipulator can appear.
        /// </summary>
        protected void RegisterRealizedItem(IFWCollectionRealizedItemVM refItem, bool bForceRegisterEvenInNotActive = false)
        {
            if (!m_mapRegisteredRealizedItems.ContainsKey(refItem))
            {
                if (IsActive || m_mapVisualModelWaitingForManipulators.Count() != 0 || bForceRegisterEvenInNotActive)
                {
                    // VisualChanged is subscribed before the current visual is registered, so a
                    // later replacement of the visual is tracked.
                    refItem.VisualChanged += OnRealizedItemVisualChanged;

                    if (refItem.Visual != null)
                    {
                        RegisterVisual(refItem.Visual);
                    }

                    m_mapRegisteredRealizedItems[refItem] = true;
                }
            }
        }

        /// <summary>
        /// Items that were never registered are ignored. Otherwise this undoes RegisterRealizedItem
        /// in reverse: it detaches the event, unregisters the visual and forgets the item.
        /// </summary>
        protected void UnregisterRealizedItem(IFWCollectionRealizedItemVM refItem)
        {
            if (m_mapRegisteredRealizedItems.ContainsKey(refItem))
            {
                refItem.VisualChanged -= OnRealizedItemVisualChanged;

                if (refItem.Visual != null)
                {
                    UnregisterVisual(refItem.Visual);
                }

                m_mapRegisteredRealizedItems.Remove(refItem);
            }
        }

        protected override void UpdateManipulationProcessor()
        {
            // A processor is built only when the selection belongs to this collection's Model. Any
            // other owner clears it.
            if (m_refSelectionService.SelectionOwner == Model)
            {
                // Check if there is at least one Manipulator that represents an element that should be manipulated
                var unfilteredSelection = from item in Manipulators.OfType<VisualManipulator>() where item.DesignComposite.IsSelected select item;

                // The query is deferred, so Count() and GroupBy each enumerate Manipulators again.
                if (unfilteredSelection.Count() != 0)
                {
                    // One manipulator is kept per design composite, the first one met. With
                    // selected manipulators for composites A, A and B, the list gets two entries:
                    // the first A and then B. This way a composite shown by several manipulators
                    // is moved only once.
                    var manipulatorsForComposite = unfilteredSelection.GroupBy(item => item.DesignComposite);

                    List<VisualManipulator> lstManipulatorsToBeManipulated = new List<VisualManipulator>();

                    foreach (var group in manipulatorsForComposite)
                    {
                        lstManipulatorsToBeManipulated.Add(group.First());
                    }

                    ManipulationProcessor = PrepareManipulationProcessor(lstManipulatorsToBeManipulated);
                }
                else
                {
                    ManipulationProcessor = null;
                }
            }
            else
            {
                ManipulationProcessor = null;
            }
        }

        /// <summary>
        /// The walk starts at Model and climbs through every CollectionModel ancestor until
        /// FindAncestor returns null. Only nodes whose Visual is "Group" or "Pinboard" are touched,
        /// through a group view or a scatter view. Take a Group inside a Pinboard: both get
        /// ClipItems set. With a null Model or no mapping service nothing is changed.
        /// </summary>
        protected void DefineClippingForHierarchy(bool bClipItems)
        {
            CollectionModel currentNode = Model;

            // m_refServicesLocator est peut etre non initialisé si le composer est en train de se lancer, tirer le message suivant si ce cas arrive:
            // Erreur lors de la notification de l'action PropertyChanged sur Value
            if (m_refServicesLocator != null && m_refServicesLocator.HasService<IModelVMCompositeMappingService>())
            {
                while (currentNode != null)
                {
                    // chercher tous ses ancestrales (pinboards and groups)
                    if (currentNode.Visual == "Group" ||
                        currentNode.Visual == "Pinboard")
                    {
                        IFWCompositeVM visual = null;

                        // When the mapping returns null or a VM without one of the two view types,
                        // both checks fail and the node is skipped.
                        visual = m_refServicesLocator.Resolve<IModelVMCompositeMappingService>().GetCompositeVM(currentNode);

                        if (visual is IFWContainableVisualVM && (visual as IFWContainableVisualVM).View is IFWGroupCollectionViewVM)
                        {
                            IFWGroupCollectionViewVM groupView = (visual as IFWContainableVisualVM).View as IFWGroupCollectionViewVM;

                            groupView.ClipItems = bClipItems;
                        }
                        else if (visual is IFWContainableVisualVM && (visual as IFWContainableVisualVM).View is IFWScatterViewCollectionViewVM)
                        {
                            IFWScatterViewCollectionViewVM pinboardView = (visual as IFWContainableVisualVM).View as IFWScatterViewCollectionViewVM;

                            pinboardView.ClipItems = bClipItems;
                        }
                    }

                    // When no CollectionModel ancestor is found the result is null, which ends the
                    // loop.
                    currentNode = currentNode.FindAncestor<CollectionModel>(false);
                }
            }
        }

        /// <summary>
        /// The runtime instance edited by default for a model is the one its design definition
        /// currently points to.
        /// </summary>
        protected object GetDefaultEditableRuntimeInstanceIDForModel(ContainableVisualModel refModel)
        {
            // The definition is fetched under the temporary reference "CMM_GDERI" and released as
            // soon as its RuntimeInstanceId is read. Null means there is no definition.
            object refRuntimeInstanceID = null;

            DesignLocalCompositeDefinitionVM refDefinition = m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition(refModel, "CMM_GDERI");
            if (refDefinition != null)
            {
                refRuntimeInstanceID = refDefinition.RuntimeInstanceId;
                refDefinition.RemoveReference("CMM_GDERI");
            }

            return refRuntimeInstanceID;
        }

        /// <summary>
        /// Null when the instance is not realized in this collection.
        /// </summary>
        protected IFWCollectionRealizedItemVM GetRealizedItemForRuntimeInstanceID(object refRuntimeInstanceID)
        {
            // Matching is by reference between the item's Visual and the runtime instance id.
            return Collection.RealizedItems.Where(item => item.Visual == refRuntimeInstanceID).FirstOrDefault();
        }

        protected virtual int GetPreferedDefaultItemIndex()
        {
            // The base returns the first position; subclasses may override it.
            return 0;
        }

        /// <summary>
        /// The search goes in three steps: an existing manipulator whose Visual is the runtime
        /// instance, then a realized item that is force-registered and whose manipulator is read
        /// from m_mapChildrenToManipulator, and finally, if asked, recording the model as waiting.
        /// The method returns null whenever no manipulator is available yet.
        /// </summary>
        public virtual Manipulator GetDefaultEditionManipulatorForModel(ContainableVisualModel refContainableVisualModel, bool bNotifyManipulatorReady = false)
        {
            object refRuntimeInstanceID = GetDefaultEditableRuntimeInstanceIDForModel(refContainableVisualModel);

            if (refRuntimeInstanceID != null)
            {
                Manipulator refFoundManipulator = Manipulators.Where(item => (item as VisualManipulator).Visual == refRuntimeInstanceID).FirstOrDefault();

                if (refFoundManipulator == null)
                {
                    IFWCollectionRealizedItemVM refItem = GetRealizedItemForRuntimeInstanceID(refRuntimeInstanceID);

                    if (refItem != null)
                    {
                        // Forcing lets the item register even while this manager is inactive.
                        RegisterRealizedItem(refItem, true);

                        if (m_mapChildrenToManipulator.ContainsKey(refRuntimeInstanceID as IFWContainableVisualVM))
                        {
                            return m_mapChildrenToManipulator[refRuntimeInstanceID as IFWContainableVisualVM];
                        }
                    }
                    else
                    {
                        if (bNotifyManipulatorReady)
                        {
                            // Repeated requests for one model overwrite the same entry. Any entry
                            // makes RegisterRealizedItem register items while inactive.
                            m_mapVisualModelWaitingForManipulators[refContainableVisualModel] = true;
                        }
                    }
                }
                else
                {
                    return refFoundManipulator;
                }
            }

            return null;
        }

        /// <summary>
        /// This works like GetDefaultEditionManipulatorForModel but for child collection managers.
        /// It matches a manager's Collection against the runtime instance and then reads from
        /// m_mapCollectionToManipulationManager. Nothing is recorded as waiting, so a miss simply
        /// returns null.
        /// </summary>
        public virtual ManipulationManager GetDefaultEditionManipulationManagerForModel(CollectionModel refCollectionModel)
        {
            object refRuntimeInstanceID = GetDefaultEditableRuntimeInstanceIDForModel(refCollectionModel);

            if (refRuntimeInstanceID != null)
            {
                ManipulationManager refFoundManagers = ManipulationManagers.Where(item => (item as CollectionManipulationManager).Collection == refRuntimeInstanceID).FirstOrDefault();

                if (refFoundManagers == null)
                {
                    IFWCollectionRealizedItemVM refItem = GetRealizedItemForRuntimeInstanceID(refRuntimeInstanceID);

                    if (refItem != null)
                    {
                        RegisterRealizedItem(refItem, true);

                        if (m_mapCollectionToManipulationManager.ContainsKey(refRuntimeInstanceID as CollectionVM))
                        {
                            return m_mapCollectionToManipulationManager[refRuntimeInstanceID as CollectionVM];
                        }
                    }
                }
                else
                {
                    return refFoundManagers;
                }
            }

            return null;
        }

        public FrameworkElement GetManipulationReference()
        {
            // The result is null when ViewControl is not a FrameworkElement.
            return ViewControl as FrameworkElement;
        }

        public ManipulationProcessor GetManipulationProcessor()
        {
            return ManipulationProcessor;
        }

        public void HandleManipulationStarted(IManipulationIntent refManipulationIntent)
        {
            // This and the next two forwards use ManipulationProcessor as it stands.
            // UpdateManipulationProcessor sets one only while this Model owns the selection and a
            // selected manipulator exists.
            ManipulationProcessor.StartManipulation(refManipulationIntent);
        }

        public void HandleManipulationIntended(IManipulationIntent refManipulationIntent)
        {
            ManipulationProcessor.ExecuteManipulationIntent(refManipulationIntent);
        }

        public void HandleManipulationCompleted(IManipulationIntent refManipulationIntent)
        {
            ManipulationProcessor.StopManipulation(refManipulationIntent);
        }

        public bool HandleClickPressedInteraction()
        {
            // The click, release and double-click interactions all return false; this client takes
            // no action on them.
            return false;
        }

        public bool HandleClickReleasedInteraction()
        {
            return false;
        }

        public bool HandleDoubleClickInteraction()
        {
            return false;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            // Clearing Collection first runs HandleCollectionChanged. That detaches the list
            // events, unregisters every item, clears Model and DesignCollection (releasing
            // "CMM_DC") and releases the collection's reference, all before base disposal.
            Collection = null;

            base.Dispose();
        }
        #endregion

        /// <summary>
        /// Returns the double value of a property, looked up by name inside a visual value;
        /// 0 when the property is missing, cannot be parsed, or has a value type that is not handled.
        /// </summary>
        protected double GetDoubleValueForProperty(PropertyModel refPropertyModel, string refPropertyName)
        {
            // A null property returns 0. That also ends a recursion whose named property is
            // missing from the composite.
            if (refPropertyModel == null)
                return 0;

            if (refPropertyModel.Value is ValuePropertyValueModel)
            {
                double d = 0;
                // Parsing uses the invariant culture with NumberStyles.Any, so an explicit value
                // of "1.5" gives 1.5 whatever the UI culture is. A failed parse falls through to
                // the final return of 0.
                if (IFWMathHelper.TryConvertToDouble((refPropertyModel.Value as ValuePropertyValueModel).ExplicitValue, out d, CultureInfo.InvariantCulture, NumberStyles.Any))
                    return d;
            }
            else if (refPropertyModel.Value is VisualPropertyValueModel)
            {
                // For a visual value holding a CompositeModel, the same property name is looked up
                // inside that composite and resolved recursively. This continues through as many
                // nested visual values as there are.
                var data = (refPropertyModel.Value as VisualPropertyValueModel).Data;
                if (data is CompositeModel)
                    return GetDoubleValueForProperty((data as CompositeModel).Properties.FirstOrDefault(x => x.Name == refPropertyName), refPropertyName);
            }
            return 0;
        }
    }
}

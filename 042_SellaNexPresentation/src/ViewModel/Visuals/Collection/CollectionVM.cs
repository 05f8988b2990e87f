/*
 * A view model for a collection visual that mirrors a CollectionModel and keeps its own state in
 * step with it. Assigning Model tears down what belonged to the old model: its templates
 * subscription, its mapping, its Properties, its Attachments and its synchronized provider
 * collection. It then builds these again for the new model and pulls templates, name, visual,
 * style, container and container style through SynchronizeVMFromModel while m_bSettingModel is
 * set. Provider view models are created by AddCollectionItemProvider at the model's index and
 * released by FinalizeRemoveCollectionItemProviderVM. A newly attached container is bound, its
 * open state is watched, and templates and container properties are applied to it, unless a model
 * assignment is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using SellaNex.SystemCore;
using SellaNex.Presentation.ViewModel.Mapping;
using SellaNex.Presentation.ViewModel.Visuals.Asset;
using SellaNex.Behaviors;
using SellaNex.Common;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Templates;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Helpers;
using SellaNex.Assets.Visuals;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Templates;
using SellaNex.Assets.Templates.Generic;
using SellaNex.Assets.Services;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Attachments;
using SellaNex.Assets.Common;
using SellaNex.MVVM.ViewModel.TreeViewModel;

using SellaNex.Assets.Composites;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.ViewModel.Visuals.Attachments;
using SellaNex.Presentation.ViewModel.Visuals.Properties;

namespace SellaNex.Presentation.ViewModel.Visuals.Collection
{
    /// <summary>
    /// ViewModel class of collection.
    /// </summary>
    public class CollectionVM : IFWCollectionVM, IMasterCompliantVisual, IContextProvider, IModelConsumer<CollectionModel>
    {
        #region IsMasterRoot
        /// <summary>
        /// When true, HandleContainerInterfaceChanged leaves the container's Visual untouched, and
        /// OnEventDispatched stops container events that this instance raised itself.
        /// </summary>
        protected bool m_refIsMasterRoot;

        /// <summary>
        /// Gets or sets a value that indicates whether this instance is the master root visual 
        /// associated with its container.
        /// </summary>
        public bool IsMasterRoot
        {
            get { return m_refIsMasterRoot; }

            set
            {
                // The old value is captured before the field is overwritten, so that the handler
                // and the event receive both values.
                bool refOldValue = m_refIsMasterRoot;

                if (m_refIsMasterRoot != value)
                {
                    m_refIsMasterRoot = value;
                    // The order matters: the virtual handler runs first, then the generic
                    // notification, then the typed event, so subscribers see any state the handler
                    // has already updated.
                    HandleIsMasterRootChanged(refOldValue, m_refIsMasterRoot);
                    NotifyPropertyChanged("IsMasterRoot");
                    RaiseIsMasterRootChanged(refOldValue, m_refIsMasterRoot);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsMasterRootChanged;
        protected void RaiseIsMasterRootChanged(bool refOldValue, bool refNewValue)
        {
            // Nothing is raised when no handler is attached.
            if (IsMasterRootChanged != null)
            {
                IsMasterRootChanged(
                    this,
                    new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion IsMasterRoot

        #region Context
        /// <summary>
        /// The context object field.
        /// </summary>
        protected object m_refContext;

        /// <summary>
        /// Gets or sets the context of this instance.
        /// </summary>
        public object Context
        {
            get { return m_refContext; }

            set
            {
                // The old value is kept so that HandleContextChanged and ContextChanged receive
                // both values.
                object refOldValue = m_refContext;

                // Because the type is object, this compares references, so two distinct but equal
                // values still count as a change.
                if (m_refContext != value)
                {
                    m_refContext = value;
                    // Unlike IsMasterRoot and Model, a context change raises only ContextChanged
                    // and no generic property notification.
                    HandleContextChanged(refOldValue, m_refContext);
                    RaiseContextChanged(refOldValue, m_refContext);
                }
            }
        }

        /// <summary>
        /// Raised when the Context property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<object> ContextChanged;
        protected void RaiseContextChanged(object refOldValue, object refNewValue)
        {
            if (ContextChanged != null)
            {
                ContextChanged(
                    this,
                    new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
            }
        }
        #endregion Context

        /// <summary>
        /// This hook is empty here; it runs before the notifications for IsMasterRoot.
        /// </summary>
        protected virtual void HandleIsMasterRootChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// The synchronized items collection.
        /// </summary>
        protected IFWSynchronizedCollection<CollectionItemProviderModel, IFWCollectionItemProviderVM> m_refSyncItemsCollection;

        #region Ctors - Dtors
        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionVM"/> class.
        /// </summary>
        public CollectionVM()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">The ServicesLocator.</param>
        public CollectionVM(IIFWServicesLocator refServicesLocator)
            : this()
        {
            // The three-argument constructor chains here, so the locator is set before Context and
            // Model. HandleModelChanged needs it for mapping, and the sync steps need it to
            // resolve libraries.
            ServicesLocator = refServicesLocator;
        }
        #endregion Ctors - Dtors

        /// <summary>
        /// This handles removal requests from temporary visuals that were subscribed through
        /// RegisterTemporaryVisualVM. It unsubscribes the sender, then removes the provider that
        /// holds that visual.
        /// </summary>
        protected void OnRemoveTemporaryVisualRequested(object sender, EventArgs e)
        {
            IFWContainableVisualVM visual = sender as IFWContainableVisualVM;
            // Senders that are not containable visuals are ignored.
            if (visual == null)
                return;

            // The handler is detached first, so a later request from the same visual does not
            // reach this collection again.
            if (sender is AssetVM)
            {
                AssetVM avm = visual as AssetVM;
                avm.RemoveTemporaryVisualRequested -= OnRemoveTemporaryVisualRequested;
            }

            else if (sender is CollectionVM)
            {
                CollectionVM cvm = visual as CollectionVM;
                cvm.RemoveTemporaryVisualRequested -= OnRemoveTemporaryVisualRequested;
            }

            // This finds the first visual provider whose Visual is the sender itself; providers of
            // other kinds are skipped by the null checks.
            var itemToRemove = Providers.Where(p => (p as IFWVisualCollectionItemProviderVM) != null &&
                                                    (p as IFWVisualCollectionItemProviderVM).Visual == visual)
                                      .Select(p => p as IFWVisualCollectionItemProviderVM)
                                      .FirstOrDefault();
            Providers.Remove(itemToRemove);
        }

        /// <summary>
        /// After the base dispatch, propagation is stopped in two cases, and all other events keep
        /// propagating.
        /// </summary>
        protected override void OnEventDispatched(IIFWComposite source, IFWDispatchedEventArgs refDispatchedEventArgs)
        {
            base.OnEventDispatched(source, refDispatchedEventArgs);

            // While properties are being initialized from the model, "Hidden" events go no
            // further, so loading values does not spread as if it were a user change.
            if (InitialazingPropertiesFromModel && refDispatchedEventArgs.Name == "Hidden")
            {
                refDispatchedEventArgs.IsPropagating = false;
            }

            // A master root stops container events that it raised itself, since it does not own
            // the container's Visual.
            if (IsMasterRoot && refDispatchedEventArgs.PartType == IFWCompositePartTypes.Container && refDispatchedEventArgs.OriginalSource == this)
            {
                refDispatchedEventArgs.IsPropagating = false;
            }
        }

        /// <summary>
        /// This hook is empty here; it runs before ContextChanged is raised.
        /// </summary>
        protected virtual void HandleContextChanged(object refOldValue, object refNewValue)
        {
        }

        /// <summary>
        /// Child names are compared case-insensitively through ToLowerInvariant; for example,
        /// "header" finds a child named "Header". A null argument, or a child with a null name,
        /// throws from ToLowerInvariant.
        /// </summary>
        public IFWVisualVM GetChild(string strVisualName)
        {
            foreach (IFWCollectionItemProviderVM item in Providers)
            {
                IFWVisualCollectionItemProviderVM itemConvert = item as IFWVisualCollectionItemProviderVM;
                if (itemConvert != null && itemConvert.Visual != null)
                {
                    if (itemConvert.Visual.Name.ToLowerInvariant() == (strVisualName.ToLowerInvariant()))
                        return itemConvert.Visual;
                }
            }

            // The collection's own name is checked only after no child matched, so a child with
            // the same name as the collection is returned instead of the collection.
            if (Name.ToLowerInvariant() == strVisualName.ToLowerInvariant())
                return this;

            return null;
        }

        /// <summary>
        /// Only AssetVM and CollectionVM visuals are subscribed, and any other type is silently
        /// ignored. A subscribed visual raises its request when it is temporary and its container
        /// closes.
        /// </summary>
        public void RegisterTemporaryVisualVM(IFWContainableVisualVM visual)
        {
            if (visual is AssetVM)
            {
                AssetVM avm = visual as AssetVM;
                avm.RemoveTemporaryVisualRequested += OnRemoveTemporaryVisualRequested;
            }

            else if (visual is CollectionVM)
            {
                CollectionVM cvm = visual as CollectionVM;
                cvm.RemoveTemporaryVisualRequested += OnRemoveTemporaryVisualRequested;
            }
        }

        public override void Dispose()
        {
            // Setting Model to null runs the teardown in HandleModelChanged, which disposes
            // Properties, Attachments and the synchronized collection before the base disposal.
            Model = null;
            base.Dispose();
        }

        #region Model
        /// <summary>
        /// The model field.
        /// </summary>
        protected CollectionModel m_refModel;

        /// <summary>
        /// Gets or sets the collection model.
        /// </summary>
        public CollectionModel Model
        {
            get { return m_refModel; }

            set
            {
                CollectionModel refOldValue = m_refModel;

                if (m_refModel != value)
                {
                    m_refModel = value;
                    // The handler runs before the notifications, so Properties, Attachments and
                    // the provider collection already exist when listeners react.
                    HandleModelChanged(refOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }

        /// <summary>
        /// Raised when the Model property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<CollectionModel> ModelChanged;
        protected void RaiseModelChanged(CollectionModel refOldValue, CollectionModel refNewValue)
        {
            if (ModelChanged != null)
            {
                ModelChanged(
                    this,
                    new IFWPropertyChangedEventArgs<CollectionModel>(refOldValue, refNewValue));
            }
        }
        #endregion Model

        #region Properties
        /// <summary>
        /// The properties field.
        /// </summary>
        protected IPProperties<CollectionModel> m_refProperties;

        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        public IPProperties<CollectionModel> Properties
        {
            get { return m_refProperties; }

            set
            {
                // No old-value event is raised here; HandleModelChanged disposes the previous
                // instance before clearing it.
                if (m_refProperties != value)
                {
                    m_refProperties = value;
                    NotifyPropertyChanged("Properties");
                }
            }
        }
        #endregion Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">The ServicesLocator.</param>
        /// <param name="refContext">The context.</param>
        /// <param name="refLayerModel">The collection model.</param>
        public CollectionVM(IIFWServicesLocator refServicesLocator, object refContext, CollectionModel refLayerModel)
            : this(refServicesLocator)
        {
            // Context is set before Model so that it is already available to
            // AddCollectionItemProvider, which hands it to each visual provider view model built
            // for the model.
            Context = refContext;
            Model = refLayerModel;
        }

        /// <summary>
        /// Called when one of the templates has changed.
        /// </summary>
        /// <param name="refSource">The source of event.</param>
        /// <param name="refArgs">The event argument.</param>
        private void OnTemplatesDataChanged(IFWTreeViewModel refSource, IFWTreeEventArgs<object> refArgs)
        {
            // A template change re-runs only the "Templates" branch, which rebuilds Templates from
            // the model.
            SynchronizeVMFromModel("Templates");
        }

        /// <summary>
        /// When the container closes and this collection is temporary, it asks to be removed. A
        /// parent that registered it through RegisterTemporaryVisualVM handles that request.
        /// Opening and opened states are ignored.
        /// </summary>
        protected virtual void OnResultingContainerStateChanged(object sender, IFWPropertyChangedEventArgs<IFWClosableState> args)
        {
            switch (args.NewValue)
            {
                case IFWClosableState.Closed:
                    {
                        if (IsTemporary)
                        {
                            RaiseRemoveTemporaryVisualRequested();
                        }
                    }
                    break;

                case IFWClosableState.Opened:
                case IFWClosableState.Opening:
                default:
                    break;
            }
        }

        /// <summary>
        /// Occurs when container changed.
        /// </summary>
        /// <param name="refOldValue">Old value of the container view model.</param>
        /// <param name="refNewValue">New value of the container view model.</param>
        protected override void HandleContainerInterfaceChanged(IFWContainerVM refOldValue, IFWContainerVM refNewValue)
        {
            if (refOldValue != null)
            {
                // The old container is taken off screen and unbound before its reference is
                // released.
                refOldValue.IsOnScreen = false;
                UnbindFromPart(IFWCompositePartTypes.Container, refOldValue);

                // A master root never set itself as the container's Visual, so it does not clear
                // it.
                if (!IsMasterRoot)
                    refOldValue.Visual = null;

                // This balances the AddReference made when the container was attached.
                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference();
                // The container counts as on screen only if a visual control already exists.
                refNewValue.IsOnScreen = (VisualControl != null);
                BindToPart(IFWCompositePartTypes.Container, refNewValue);

                if (!IsMasterRoot)
                    refNewValue.Visual = this;
            }

            // The state subscription moves only after the binding is done, so the old container no
            // longer drives removal requests.
            if (refOldValue != null)
            {
                refOldValue.ResultingOpeningStateChanged -= OnResultingContainerStateChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.ResultingOpeningStateChanged += OnResultingContainerStateChanged;

                // While HandleModelChanged is assigning a model, this step is skipped, because
                // that method runs its own full sync. Otherwise templates are applied and the
                // container-part properties are initialized for the new container.
                if (Model != null && m_bSettingModel == false)
                {
                    if (Templates != null)
                    {
                        ApplyTemplates();
                    }

                    PresentationHelper.InitializeProperties(Model, this, IFWCompositePartTypes.Container);
                }
            }
        }

        /// <summary>
        /// Creates a collection item provider view model.
        /// </summary>
        /// <param name="refCollectionItemProviderModel">The collection item provider model.</param>
        /// <returns>The collection item provider view model.</returns>
        protected IFWCollectionItemProviderVM CreateCollectionItemProviderVMItem(CollectionItemProviderModel refCollectionItemProviderModel)
        {
            // This is the factory the synchronized collection calls for each model provider. A
            // reference is added only when a view model was created; unsupported model types yield
            // null.
            IFWCollectionItemProviderVM refRetVal = AddCollectionItemProvider(refCollectionItemProviderModel);
            if (refRetVal != null)
            {
                refRetVal.AddReference();
            }

            return refRetVal;
        }

        /// <summary>
        /// Finalizes the remove of collection item provider view model.
        /// </summary>
        /// <param name="refCollectionItemProviderVM">The collection item provider view model.</param>
        protected void FinalizeRemoveCollectionItemProviderVM(IFWCollectionItemProviderVM refCollectionItemProviderVM)
        {
            // The reference is released before the view model leaves Providers, mirroring the
            // AddReference made in CreateCollectionItemProviderVMItem.
            refCollectionItemProviderVM.RemoveReference();
            Providers.Remove(refCollectionItemProviderVM);
        }

        protected IFWCollectionItemProviderVM AddCollectionItemProvider(CollectionItemProviderModel refCollectionItemProviderModel)
        {
            // The model's index is used so the view model order mirrors the model. For example,
            // index 2 with five existing providers inserts at 2, while index 2 with two providers
            // appends.
            int index = Model.Providers.IndexOf(refCollectionItemProviderModel);
            IFWCollectionItemProviderVM itemProviderVM = null;

            // Only visual and data-source provider models are handled. For any other kind, nothing
            // is added and null is returned.
            if (refCollectionItemProviderModel is VisualCollectionItemProviderModel)
            {
                // Only visual providers receive Context.
                itemProviderVM = new VisualCollectionItemProviderVM(ServicesLocator, Context, refCollectionItemProviderModel as VisualCollectionItemProviderModel);
            }
            else if (refCollectionItemProviderModel is DataSourceCollectionItemProviderModel)
            {
                itemProviderVM = new DataSourceCollectionItemProviderVM(ServicesLocator, refCollectionItemProviderModel as DataSourceCollectionItemProviderModel);
            }

            if (itemProviderVM != null)
            {
                if (index >= Providers.Count)
                    Providers.Add(itemProviderVM);
                else
                    Providers.Insert(index, itemProviderVM);
            }


            return itemProviderVM;
        }


        protected override IFWTemplatesApplyResult ApplyTemplates()
        {
            // Without templates, the empty result is returned and nothing is applied.
            IFWTemplatesApplyResult result = IFWTemplatesApplyResult.EmptyResult;

            if (Templates != null)
            {
                result = base.ApplyTemplates();

                // Affected parts are re-synchronized from the model, but not during a model
                // assignment, since HandleModelChanged syncs Style, Container and ContainerStyle
                // itself after this runs.
                if (Model != null && m_bSettingModel == false)
                {
                    if (result.AffectsStyle)
                        SynchronizeVMFromModel("Style");

                    if (result.AffectsContainer)
                        SynchronizeVMFromModel("Container");

                    if (result.AffectsContainerStyle)
                        SynchronizeVMFromModel("ContainerStyle");

                    // Only the properties the templates touched are re-initialized, not the whole
                    // template part.
                    if (result.AffectedProperties != null && result.AffectedProperties.Count > 0)
                        PresentationHelper.InitializeProperties(Model, this, IFWCompositePartTypes.Templates, result.AffectedProperties);
                }
            }

            return result;
        }

        /// <summary>
        /// Handles the model changed.
        /// </summary>
        /// <param name="refOldValue">The old model value.</param>
        /// <param name="refNewValue">The new model value.</param>
        protected virtual void HandleModelChanged(CollectionModel refOldValue, CollectionModel refNewValue)
        {
            // The old model is released in reverse of setup: the event, the mapping, then the
            // disposable helpers, each nulled so a later teardown skips it.
            if (refOldValue != null)
            {
                if (refOldValue.Templates != null)
                {
                    refOldValue.Templates.DataChanged -= OnTemplatesDataChanged;
                }

                // Temporary instances are never mapped, so they are not unmapped either.
                if (ServicesLocator != null && !IsTemporary)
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

                if (m_refSyncItemsCollection != null)
                {
                    m_refSyncItemsCollection.Dispose();
                    m_refSyncItemsCollection = null;
                }
            }

            if (refNewValue != null)
            {
                if (refNewValue.Templates != null)
                {
                    // Later template edits in the model reach OnTemplatesDataChanged.
                    refNewValue.Templates.DataChanged += OnTemplatesDataChanged;
                }

                if (ServicesLocator != null && !IsTemporary)
                    ModelVMCompositeMappingServiceHelper.AddMapping(ServicesLocator, refNewValue, this);

                Properties = new IPProperties<CollectionModel>(this, refNewValue);
                Attachments = new IPAttachments(this, refNewValue);

                // This collection follows the model's "Providers" property, creating view models
                // through CreateCollectionItemProviderVMItem and releasing them through
                // FinalizeRemoveCollectionItemProviderVM.
                m_refSyncItemsCollection = new IFWSynchronizedCollection<CollectionItemProviderModel, IFWCollectionItemProviderVM>(
                    refNewValue,
                    "Providers",
                    CreateCollectionItemProviderVMItem,
                    FinalizeRemoveCollectionItemProviderVM);

                // The flag keeps ApplyTemplates and HandleContainerInterfaceChanged from
                // re-syncing parts that the steps below handle.
                m_bSettingModel = true;

                // The order matters. Templates must exist before "Visual", whose ApplyTemplates
                // call needs them, and "Style" needs the CollectionView that "Visual" creates.
                SynchronizeVMFromModel("Templates");
                SynchronizeVMFromModel("Name");
                SynchronizeVMFromModel("Visual");
                SynchronizeVMFromModel("Style");
                SynchronizeVMFromModel("Container");
                SynchronizeVMFromModel("ContainerStyle");

                // Template-part properties are initialized once all parts are in place.
                PresentationHelper.InitializeProperties(refNewValue, this, IFWCompositePartTypes.Templates);

                m_bSettingModel = false;
            }
        }

        public object GetModel()
        {
            return Model;
        }

        /// <summary>
        /// The identifier that indicates whether the presentation model changes are 
        /// synchronized with the application model.
        /// </summary>
        public bool PauseSynchronization { get; set; }

        /// <summary>
        /// OnEventDispatched reads this flag to stop "Hidden" events during initialization.
        /// </summary>
        public bool InitialazingPropertiesFromModel { get; set; }

        /// <summary>
        /// The setting model field.
        /// </summary>
        protected bool m_bSettingModel = false;

        /// <summary>
        /// Nothing happens without a model, and unknown property names fall through the switch with
        /// no effect.
        /// </summary>
        public void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
            if (Model == null)
                return;

            switch (strModelPropertyNameToSynchronize)
            {
                case "Name":
                    {
                        // An empty model name leaves the current Name unchanged.
                        if (!string.IsNullOrEmpty(Model.Name))
                        {
                            this.Name = Model.Name;
                        }
                    }
                    break;

                case "Style":
                    {
                        if (!string.IsNullOrEmpty(Model.Style))
                        {
                            if (CollectionView != null)
                            {
                                // The style is looked up by the view's runtime type and the
                                // model's style name, so a name valid for one view type may be
                                // missing for another.
                                IFWStyleInfos refStyle = ServicesLocator.Resolve<IIFWStylesLibrary>().GetStyleByName(CollectionView.GetType(), Model.Style);

                                if (refStyle != null)
                                {
                                    IFWCollectionViewVM collectionView = CollectionView;
                                    if (collectionView != null)
                                        collectionView.Style = refStyle;
                                }
                                else
                                {
                                    // A missing style only logs a warning and leaves the current
                                    // view style in place.
                                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "The style " + Model.Style + " can't be found for the '" + View.Infos.Name + "' view of collection '" + Name + "'.", IFWLogPriority.Medium);
                                }
                            }
                            else
                            {
                                // Without a collection view, there is nothing to style, so only a
                                // warning is logged.
                                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "The style " + Model.Style + " can't be applied on collection '" + Model.Name + "', for it doesn't define any collection view.", IFWLogPriority.Medium);
                            }
                        }
                    }
                    break;

                case "Visual":
                    {
                        IFWCollectionViewInfos refViewInfos = null;
                        bool bUsedDefaultView = false;

                        // An empty or unknown visual name falls back to the library's default
                        // view. For example, an empty Model.Visual takes the default view and logs
                        // the warning with an empty name.
                        if (!string.IsNullOrEmpty(Model.Visual))
                        {
                            refViewInfos =
                                ServicesLocator.Resolve<IIFWCollectionViewsLibrary>().GetInfos(Model.Visual);
                        }

                        if (refViewInfos == null)
                        {
                            bUsedDefaultView = true;
                            refViewInfos =
                                ServicesLocator.Resolve<IIFWCollectionViewsLibrary>().GetDefaultCollectionView();
                        }

                        if (refViewInfos != null)
                        {
                            // A new view is created on every sync. Templates are then reapplied
                            // and visual-part properties initialized against it before
                            // ViewInfosInitialized is raised.
                            CollectionView = ServicesLocator.Resolve<IIFWCollectionViewsLibrary>().Create(refViewInfos);

                            if (Templates != null)
                            {
                                ApplyTemplates();
                            }

                            PresentationHelper.InitializeProperties(Model, this, IFWCompositePartTypes.Visual);
                            HasVisualBeenSetByModel = true;

                            if (bUsedDefaultView)
                            {
                                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "The collection '" + Model.Name + "' has been added with the default visual (the visual '" + Model.Visual + "' doesn't exist).", IFWLogPriority.Low);
                            }

                            RaiseViewInfosInitialized();
                        }
                        else
                        {
                            // This is reached only when even the default view is unavailable;
                            // CollectionView is left as it was.
                            IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "The collection '" + Model.Name + "' can't be added, because of its wrong visual name.", IFWLogPriority.Low);
                        }
                    }
                    break;

                case "Container":
                    {
                        // Temporary collections skip container selection, and an empty name leaves
                        // the current variation unchanged.
                        if (!string.IsNullOrEmpty(Model.Container) && !IsTemporary)
                        {
                            IFWContainerVariationInfos refContainerInfos = ServicesLocator.Resolve<IIFWContainersLibrary>().GetContainerVariationInfos(Model.Container);

                            if (refContainerInfos != null)
                            {
                                // Only the variation type is taken from the looked-up infos.
                                DesiredContainerVariation = refContainerInfos.Type;
                            }
                            else
                            {
                                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "The container variation '" + Model.Container + "' can't be found for the collection '" + Name + "'.", IFWLogPriority.Low);
                            }
                        }
                    }
                    break;

                case "ContainerStyle":
                    {
                        // As with Container, temporary collections and empty names leave the
                        // desired style unchanged.
                        if (!string.IsNullOrEmpty(Model.ContainerStyle) && !IsTemporary)
                        {
                            DesiredContainerStyle = Model.ContainerStyle;
                        }
                    }
                    break;

                case "Templates":
                    {
                        // A null model Templates leaves Templates untouched. Otherwise inline
                        // template data wins over a resource's templates, and if neither applies,
                        // Templates becomes null.
                        if (Model.Templates != null)
                        {
                            IFWTemplatesCollection vmTemplates = null;

                            if (Model.Templates.Data is TemplatesCollectionModel)
                            {
                                vmTemplates = PresentationHelper.PrepareTemplatesCollectionFromModel(Model.Templates.Data as TemplatesCollectionModel);
                            }
                            else if (Model.Templates is ResourcePropertyValueModel &&
                                     (Model.Templates as ResourcePropertyValueModel).Resource != null &&
                                     (Model.Templates as ResourcePropertyValueModel).Resource.Templates != null)
                            {
                                vmTemplates = PresentationHelper.PrepareTemplatesCollectionFromModel((Model.Templates as ResourcePropertyValueModel).Resource.Templates);
                            }

                            if (vmTemplates != null)
                            {
                                vmTemplates.ServicesLocator = ServicesLocator;
                                foreach (IFWTemplate refTemplate in vmTemplates.GetTemplates())
                                {
                                    // Each template is marked not to propagate before the
                                    // collection is assigned.
                                    refTemplate.PropagateTemplate = false;
                                }
                            }
                                
                            Templates = vmTemplates;
                        }
                    }
                    break;
            }
        }
    }
}

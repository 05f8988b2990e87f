/*
 * Keeps a designer view model for one presentation in step with its PresentationModel. When the
 * model is replaced, HandleModelChanged tears down and rebuilds four synchronized view-model
 * collections over the model's ExternalAssets, CMSItems, Contracts and Converters lists, plus a
 * RootSequence wrapper. The Evaluate/Create/Finalize callbacks of those collections hand the
 * newest view model back through the m_refLast* fields to the public Create* methods.
 * HandleDefinitionChanged wires catalog-update and folder-change events and a FileSystemWatcher on
 * the snapshots folder, which refreshes space thumbnails on the main thread. Changes to the
 * converters providers rebuild ConvertersDefinitions, and catalog updates add or remove external
 * assets and converters to match the catalog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Infos;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Helpers;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Helpers;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using System.IO;
using SellaNex.Composer.Common.ExternalAssets;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Assets.Services;
using ExcelSheet = SellaNex.Assets.ExternalAssets.Protocols.Excel.IFWExternalAssetExcelSheetWrapper;
using SellaNex.IO;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Several members cast Model to PresentationModel and Definition to
    /// DesignLocalPresentationDefinitionVM without a type check, so they depend on Initialise
    /// having accepted a PresentationModel and on the definition being of that view-model type.
    /// </summary>
    public class DesignLocalPresentationVM : DesignLocalVisualVM
    {
        /// <summary>
        /// View-model mirror of the model's "ExternalAssets" list, created anew in
        /// HandleModelChanged for every new model. Items held here carry a "DLP_R" reference that
        /// is added and removed through HandleExternalAssetsChanged and the ItemAdded/ItemRemoved
        /// handlers.
        /// </summary>
        protected IFWSynchronizedCollection<ExternalAssetModel, DesignLocalExternalAssetVM> m_refExternalAssets;
        public IFWSynchronizedCollection<ExternalAssetModel, DesignLocalExternalAssetVM> ExternalAssets
        {
            get
            {
                return m_refExternalAssets;
            }
            set
            {
                IFWSynchronizedCollection<ExternalAssetModel, DesignLocalExternalAssetVM> refOldValue = m_refExternalAssets;
                // Reference comparison: assigning the instance already held does nothing, so items
                // are not re-tagged and no notifications fire.
                if (m_refExternalAssets != value)
                {
                    m_refExternalAssets = value;
                    // The Handle step runs before both notifications, so by the time
                    // PropertyChanged and ExternalAssetsChanged reach listeners, the items already
                    // carry their references and the item events are already subscribed.
                    HandleExternalAssetsChanged(refOldValue, m_refExternalAssets);
                    NotifyPropertyChanged("ExternalAssets");
                    RaiseExternalAssetsChanged(refOldValue, m_refExternalAssets);
                }
            }
        }

        /// <summary>
        /// Typed change event carrying both the previous and the new collection, raised after the
        /// generic PropertyChanged notification.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<ExternalAssetModel, DesignLocalExternalAssetVM>> ExternalAssetsChanged;

        protected void RaiseExternalAssetsChanged(IFWSynchronizedCollection<ExternalAssetModel, DesignLocalExternalAssetVM> refOldValue, IFWSynchronizedCollection<ExternalAssetModel, DesignLocalExternalAssetVM> refNewValue)
        {
            // With no subscribers the event is null and raising it does nothing.
            if (ExternalAssetsChanged != null)
            {
                ExternalAssetsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<ExternalAssetModel, DesignLocalExternalAssetVM>>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// Mirror of the model's "CMSItems" list; its items get the same "DLP_R" reference handling
        /// as the external assets.
        /// </summary>
        protected IFWSynchronizedCollection<CMSModel, DesignCmsDataStoreVM> m_refCmsDataStores;
        public IFWSynchronizedCollection<CMSModel, DesignCmsDataStoreVM> CmsDataStores
        {
            get
            {
                return m_refCmsDataStores;
            }
            set
            {
                IFWSynchronizedCollection<CMSModel, DesignCmsDataStoreVM> refOldValue = m_refCmsDataStores;
                if (m_refCmsDataStores != value)
                {
                    m_refCmsDataStores = value;
                    // Moves the "DLP_R" reference and the item event handlers from the old
                    // collection to the new one before listeners are told.
                    HandleCmsDataStoresChanged(refOldValue, m_refCmsDataStores);
                    NotifyPropertyChanged("CmsDataStores");
                    RaiseCmsDataStoresChanged(refOldValue, m_refCmsDataStores);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<CMSModel, DesignCmsDataStoreVM>> CmsDataStoresChanged;

        protected void RaiseCmsDataStoresChanged(IFWSynchronizedCollection<CMSModel, DesignCmsDataStoreVM> refOldValue, IFWSynchronizedCollection<CMSModel, DesignCmsDataStoreVM> refNewValue)
        {
            if (CmsDataStoresChanged != null)
            {
                CmsDataStoresChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<CMSModel, DesignCmsDataStoreVM>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Mirror of the model's "Contracts" list. EvaluateDesignSharedContractCreation filters it,
        /// so it can hold fewer items than the model, keeping only contracts whose Composer
        /// metadata is browsable.
        /// </summary>
        protected IFWSynchronizedCollection<ContractModel, DesignLocalSharedContractVM> m_refSharedContracts;
        public IFWSynchronizedCollection<ContractModel, DesignLocalSharedContractVM> SharedContracts
        {
            get
            {
                return m_refSharedContracts;
            }
            set
            {
                IFWSynchronizedCollection<ContractModel, DesignLocalSharedContractVM> refOldValue = m_refSharedContracts;
                if (m_refSharedContracts != value)
                {
                    m_refSharedContracts = value;
                    // Same order as the other collection properties: re-tag items, then
                    // PropertyChanged, then the typed event.
                    HandleSharedContractsChanged(refOldValue, m_refSharedContracts);
                    NotifyPropertyChanged("SharedContracts");
                    RaiseSharedContractsChanged(refOldValue, m_refSharedContracts);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<ContractModel, DesignLocalSharedContractVM>> SharedContractsChanged;

        protected void RaiseSharedContractsChanged(IFWSynchronizedCollection<ContractModel, DesignLocalSharedContractVM> refOldValue, IFWSynchronizedCollection<ContractModel, DesignLocalSharedContractVM> refNewValue)
        {
            if (SharedContractsChanged != null)
            {
                SharedContractsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<ContractModel, DesignLocalSharedContractVM>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Mirror of the model's "Converters" list. Its keys are ExternalConvertersModel, but its
        /// items are the same DesignLocalExternalAssetVM type as external assets. Its items do not
        /// get "DLP_R"; instead, each item change rebuilds ConvertersDefinitions.
        /// </summary>
        protected IFWSynchronizedCollection<ExternalConvertersModel, DesignLocalExternalAssetVM> m_refConvertersProviders;
    
        public IFWSynchronizedCollection<ExternalConvertersModel, DesignLocalExternalAssetVM> ConvertersProviders
        {
            get
            {
                return m_refConvertersProviders;
            }
            set
            {
                IFWSynchronizedCollection<ExternalConvertersModel, DesignLocalExternalAssetVM> refOldValue = m_refConvertersProviders;
                if (m_refConvertersProviders != value)
                {
                    m_refConvertersProviders = value;
                    // Re-subscribes the add/remove handlers and rebuilds ConvertersDefinitions,
                    // even when the new value is null.
                    HandleConvertersProvidersChanged(refOldValue, m_refConvertersProviders);
                    NotifyPropertyChanged("ConvertersProviders");
                    RaiseConvertersProvidersChanged(refOldValue, m_refConvertersProviders);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<ExternalConvertersModel, DesignLocalExternalAssetVM>> ConvertersProvidersChanged;

        protected void RaiseConvertersProvidersChanged(IFWSynchronizedCollection<ExternalConvertersModel, DesignLocalExternalAssetVM> refOldValue, IFWSynchronizedCollection<ExternalConvertersModel, DesignLocalExternalAssetVM> refNewValue)
        {
            if (ConvertersProvidersChanged != null)
            {
                ConvertersProvidersChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<ExternalConvertersModel, DesignLocalExternalAssetVM>>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// Filtered list of the converter definitions that this presentation may use. The
        /// constructor creates it, and UpdatePresentationConverters clears and refills it in place,
        /// so bindings to the same instance see the updates.
        /// </summary>
        protected IFWObservableCollection<DesignConverterDefinitionVM> m_refConvertersDefinitions;
        public IFWObservableCollection<DesignConverterDefinitionVM> ConvertersDefinitions
        {
            get
            {
                return m_refConvertersDefinitions;
            }
            set
            {
                IFWObservableCollection<DesignConverterDefinitionVM> refOldValue = m_refConvertersDefinitions;
                if (m_refConvertersDefinitions != value)
                {
                    m_refConvertersDefinitions = value;
                    // Triggers UpdatePresentationConverters, which starts with Clear() on this
                    // property, so the collection assigned here must not be null.
                    HandleConvertersDefinitionsChanged(refOldValue, m_refConvertersDefinitions);
                    NotifyPropertyChanged("ConvertersDefinitions");
                    RaiseConvertersDefinitionsChanged(refOldValue, m_refConvertersDefinitions);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignConverterDefinitionVM>> ConvertersDefinitionsChanged;

        protected void RaiseConvertersDefinitionsChanged(IFWObservableCollection<DesignConverterDefinitionVM> refOldValue, IFWObservableCollection<DesignConverterDefinitionVM> refNewValue)
        {
            if (ConvertersDefinitionsChanged != null)
            {
                ConvertersDefinitionsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignConverterDefinitionVM>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Design wrapper around PresentationModel.Sequence. A new wrapper is built whenever the
        /// model or its sequence changes, and it is never reused across sequences. The wrapper
        /// currently held carries a "DLP_RS" reference.
        /// </summary>
        protected DesignLocalSequenceVM m_refRootSequence;
        public DesignLocalSequenceVM RootSequence
        {
            get
            {
                return m_refRootSequence;
            }
            set
            {
                DesignLocalSequenceVM refOldValue = m_refRootSequence;
                if (m_refRootSequence != value)
                {
                    m_refRootSequence = value;
                    // Moves the "DLP_RS" reference from the previous wrapper to the new one before
                    // the notifications.
                    HandleRootSequenceChanged(refOldValue, m_refRootSequence);
                    NotifyPropertyChanged("RootSequence");
                    RaiseRootSequenceChanged(refOldValue, m_refRootSequence);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignLocalSequenceVM> RootSequenceChanged;

        protected void RaiseRootSequenceChanged(DesignLocalSequenceVM refOldValue, DesignLocalSequenceVM refNewValue)
        {
            if (RootSequenceChanged != null)
            {
                RootSequenceChanged(this, new IFWPropertyChangedEventArgs<DesignLocalSequenceVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Backing field for a flag that is persisted in the model as a composer extension named
        /// "HasActionTargetTreeBeenManipulated". HandleModelChanged loads it, and
        /// ValidateHasActionTargetTreeBeenManipulated switches it to true.
        /// </summary>
        protected bool m_refHasActionTargetTreeBeenManipulated;
        public bool HasActionTargetTreeBeenManipulated
        {
            get
            {
                return m_refHasActionTargetTreeBeenManipulated;
            }
            // Unlike the other setters, this one asks the virtual
            // ValidateHasActionTargetTreeBeenManipulatedChange hook, so subclasses can veto a
            // change. Only this class and its subclasses can write the flag.
            protected set
            {
                bool refOldValue = m_refHasActionTargetTreeBeenManipulated;
                // With the default validation, assigning the current value (e.g. false over false)
                // is rejected, so no handler or event runs.
                if (ValidateHasActionTargetTreeBeenManipulatedChange(refOldValue, value) == true)
                {
                    m_refHasActionTargetTreeBeenManipulated = value;
                    HandleHasActionTargetTreeBeenManipulatedChanged(refOldValue, m_refHasActionTargetTreeBeenManipulated);
                    NotifyPropertyChanged("HasActionTargetTreeBeenManipulated");
                    RaiseHasActionTargetTreeBeenManipulatedChanged(refOldValue, m_refHasActionTargetTreeBeenManipulated);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> HasActionTargetTreeBeenManipulatedChanged;

        protected void RaiseHasActionTargetTreeBeenManipulatedChanged(bool refOldValue, bool refNewValue)
        {
            if (HasActionTargetTreeBeenManipulatedChanged != null)
            {
                HasActionTargetTreeBeenManipulatedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Override point: returning false blocks the assignment and every notification. The
        /// default accepts only a real change of value.
        /// </summary>
        protected virtual bool ValidateHasActionTargetTreeBeenManipulatedChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Empty hook called after the field is written and before PropertyChanged and the typed
        /// event are raised.
        /// </summary>
        protected virtual void HandleHasActionTargetTreeBeenManipulatedChanged(bool refOldValue, bool refNewValue)
        {

        }

        /// <summary>
        /// Stored on the definition view model, not on this object. A null or differently typed
        /// Definition makes both accessors throw NullReferenceException.
        /// </summary>
        public bool PlayOnly
        {
            get { return ((this.Definition as DesignLocalPresentationDefinitionVM).PlayOnly); }
            set { (this.Definition as DesignLocalPresentationDefinitionVM).PlayOnly = value; }
        }

        /// <summary>
        /// Forwards to the PresentationModel's Platform, so Model must already be a
        /// PresentationModel.
        /// </summary>
        public Platform Platform
        {
            get { return (this.Model as PresentationModel).Platform; }
            set { (this.Model as PresentationModel).Platform = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DesignLocalPresentationVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // Assigning through the property runs UpdatePresentationConverters at once. With no
            // Definition or ConvertersProviders yet, that call just leaves the new collection
            // empty.
            this.ConvertersDefinitions = new IFWObservableCollection<DesignConverterDefinitionVM>();
        }

        /// <summary>
        /// Catalog updates are marshalled to the main thread. The undo manager is turned off while
        /// the sync edits the model, so those edits are not recorded. The undo and redo stacks are
        /// cleared afterwards, so no undo step reaches back across the update.
        /// </summary>
        protected void OnCatalogUpdated(object sender, IFWGenericEventArgs<DesignCatalogVM> args)
        {
            this.ServicesLocator.Resolve<IIFWInvokationService>().InvokeOnMainThread(() =>
                {
                    UndoHelper.DisableUndoManager(this.ServicesLocator);
                    this.UpdateExternalAssetsAndConvertersProvidersFromCatalog(args.Param);
                    UndoHelper.EnableUndoManager(this.ServicesLocator);
                    UndoHelper.ClearUndoRedoStacks(this.ServicesLocator);
                },
                IFWInvokationPriorities.eNormal);
        }

        /// <summary>
        /// Shared ItemAdded handler for ExternalAssets, CmsDataStores and SharedContracts. It gives
        /// each newly added view model the same "DLP_R" reference that HandleXChanged gives to
        /// items already present.
        /// </summary>
        protected void OnReferencableCollectionItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as IFWViewModel).AddReference("DLP_R");
        }

        /// <summary>
        /// Counterpart of the add handler. It drops the "DLP_R" reference when an item leaves one
        /// of the three referencable collections.
        /// </summary>
        protected void OnReferencableCollectionItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as IFWViewModel).RemoveReference("DLP_R");
        }

        /// <summary>
        /// Any provider added to ConvertersProviders can make more external converter definitions
        /// available, so the filtered list is rebuilt.
        /// </summary>
        protected void OnConverterProvidersItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            this.UpdatePresentationConverters();
        }

        /// <summary>
        /// Removing a provider rebuilds the list, so the converters that only this provider
        /// supplied disappear from ConvertersDefinitions.
        /// </summary>
        protected void OnConverterProviderItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            this.UpdatePresentationConverters();
        }
        
        /// <summary>
        /// Ignores the event arguments and reads the sequence back from the model. A null model or
        /// a null sequence clears RootSequence, and the setter then releases the old wrapper's
        /// "DLP_RS" reference.
        /// </summary>
        protected void OnSequenceChanged(object sender, IFWPropertyChangedEventArgs<SequenceModel> args)
        {
            if (this.Model != null && (this.Model as PresentationModel).Sequence != null)
            {
                this.RootSequence = new DesignLocalSequenceVM(this.ServicesLocator, (this.Model as PresentationModel).Sequence);
            }
            else
            {
                this.RootSequence = null;
            }
        }

        /// <summary>
        /// A folder change can affect every thumbnail, so NotifySpaceThumbnailUpdated is called
        /// with no file name.
        /// </summary>
        protected void OnPresentationFolderChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            this.NotifySpaceThumbnailUpdated();
        }

        /// <summary>
        /// FileSystemWatcher raises its events off the UI thread, so the refresh is posted to the
        /// main thread. The filter is case-insensitive on the full path: "Snap\\A.JPG" passes,
        /// while "a.jpeg" and "a.png" are ignored. The locator checks skip events once services are
        /// no longer available.
        /// </summary>
        protected void OnThumbnailsWatcherFileCreated(object sender, FileSystemEventArgs e)
        {
            if (this.ServicesLocator != null && this.ServicesLocator.HasService<IIFWInvokationService>() && e.FullPath.ToLower().EndsWith(".jpg"))
            {
                this.ServicesLocator.Resolve<IIFWInvokationService>().InvokeOnMainThread(() =>
                {
                    this.NotifySpaceThumbnailUpdated(e.FullPath);
                });
            }
        }

        /// <summary>
        /// Same .jpg filter and main-thread dispatch as for created files, with the deleted file's
        /// path passed on.
        /// </summary>
        protected void OnThumbnailsWatcherFileDeleted(object sender, FileSystemEventArgs e)
        {
            if (this.ServicesLocator != null && this.ServicesLocator.HasService<IIFWInvokationService>() && e.FullPath.ToLower().EndsWith(".jpg"))
            {
                this.ServicesLocator.Resolve<IIFWInvokationService>().InvokeOnMainThread(() =>
                {
                    this.NotifySpaceThumbnailUpdated(e.FullPath);
                });
            }
        }

        /// <summary>
        /// Change events come from the Attributes and Size notify filters set on the watcher.
        /// Last-write time is not among them.
        /// </summary>
        protected void OnThumbnailsWatcherFileChanged(object sender, FileSystemEventArgs e)
        {
            if (this.ServicesLocator != null && this.ServicesLocator.HasService<IIFWInvokationService>() && e.FullPath.ToLower().EndsWith(".jpg"))
            {
                this.ServicesLocator.Resolve<IIFWInvokationService>().InvokeOnMainThread(() =>
                {
                    this.NotifySpaceThumbnailUpdated(e.FullPath);
                });
            }
        }

        /// <summary>
        /// Only the new path (FullPath) is checked and forwarded. Renaming a .jpg to another
        /// extension therefore triggers no refresh.
        /// </summary>
        protected void OnThumbnailsWatcherFileRenamed(object sender, RenamedEventArgs e)
        {
            if (this.ServicesLocator != null && this.ServicesLocator.HasService<IIFWInvokationService>() && e.FullPath.ToLower().EndsWith(".jpg"))
            {
                this.ServicesLocator.Resolve<IIFWInvokationService>().InvokeOnMainThread(() =>
                {
                    this.NotifySpaceThumbnailUpdated(e.FullPath);
                });
            }
        }

        /// <summary>
        /// The base class updates first. The old definition then loses the watcher and its catalog
        /// and folder subscriptions, and the new one gets them. Both values are cast to
        /// DesignLocalPresentationDefinitionVM without a check.
        /// </summary>
        protected override void HandleDefinitionChanged(DesignCompositeDefinitionVM refOldValue, DesignCompositeDefinitionVM refNewValue)
        {
            base.HandleDefinitionChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                // Handlers are removed before Dispose, and the field is set to null, so a late
                // event from the old folder cannot reach this VM and a failed setup below leaves
                // no stale watcher.
                if (this.m_refSnapshotFolderWatcher != null)
                {
                    this.m_refSnapshotFolderWatcher.Created -= this.OnThumbnailsWatcherFileCreated;
                    this.m_refSnapshotFolderWatcher.Deleted -= this.OnThumbnailsWatcherFileDeleted;
                    this.m_refSnapshotFolderWatcher.Changed -= this.OnThumbnailsWatcherFileChanged;
                    this.m_refSnapshotFolderWatcher.Renamed -= this.OnThumbnailsWatcherFileRenamed;
                    this.m_refSnapshotFolderWatcher.Dispose();
                    this.m_refSnapshotFolderWatcher = null;
                }

                if ((refOldValue as DesignLocalPresentationDefinitionVM).AvailableCatalogs != null)
                {
                    (refOldValue as DesignLocalPresentationDefinitionVM).AvailableCatalogs.CatalogUpdated -= this.OnCatalogUpdated;
                }

                if ((refOldValue as DesignLocalPresentationDefinitionVM).PresentationFolders != null)
                {
                    (refOldValue as DesignLocalPresentationDefinitionVM).PresentationFolders.PresentationFolderChanged -= this.OnPresentationFolderChanged;
                }
            }
            if (refNewValue != null)
            {
                // The folder and catalog subscriptions are made before the watcher setup, so they
                // are in place even if the watcher setup fails.
                if ((refNewValue as DesignLocalPresentationDefinitionVM).PresentationFolders != null)
                {
                    (refNewValue as DesignLocalPresentationDefinitionVM).PresentationFolders.PresentationFolderChanged += this.OnPresentationFolderChanged;
                }

                if ((refNewValue as DesignLocalPresentationDefinitionVM).AvailableCatalogs != null)
                {
                    (refNewValue as DesignLocalPresentationDefinitionVM).AvailableCatalogs.CatalogUpdated += this.OnCatalogUpdated;
                }

                // The snapshots folder is created if it is missing, so the watcher has a directory
                // to observe. If anything here throws, for example because PresentationFolders is
                // null or the path is invalid, the exception is swallowed and the watcher stays
                // null. Thumbnails then refresh only through folder-change events.
                try
                {
                    string strAbsoluteFolder = (refNewValue as DesignLocalPresentationDefinitionVM).PresentationFolders.GetAbsoluteSnapshotsFolder();
                    if (!Directory.Exists(strAbsoluteFolder))
                    {
                        Directory.CreateDirectory(strAbsoluteFolder);
                    }

                    // Watches every file under the folder, subfolders included. The .jpg filtering
                    // happens in the handlers rather than in this pattern.
                    this.m_refSnapshotFolderWatcher = new FileSystemWatcher(strAbsoluteFolder, @"*.*");
                    this.m_refSnapshotFolderWatcher.IncludeSubdirectories = true;
                    this.m_refSnapshotFolderWatcher.NotifyFilter = (NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size);

                    this.m_refSnapshotFolderWatcher.Created += this.OnThumbnailsWatcherFileCreated;
                    this.m_refSnapshotFolderWatcher.Deleted += this.OnThumbnailsWatcherFileDeleted;
                    this.m_refSnapshotFolderWatcher.Changed += this.OnThumbnailsWatcherFileChanged;
                    this.m_refSnapshotFolderWatcher.Renamed += this.OnThumbnailsWatcherFileRenamed;

                    // Raising is enabled last, after all four handlers are attached, so no event
                    // can fire before they are in place.
                    this.m_refSnapshotFolderWatcher.EnableRaisingEvents = true;
                }
                catch (Exception)
                {
                    this.m_refSnapshotFolderWatcher = null;
                }
            }
        }

        /// <summary>
        /// Watcher owned by this VM. HandleDefinitionChanged replaces it on each definition change
        /// and disposes the previous one.
        /// </summary>
        protected FileSystemWatcher m_refSnapshotFolderWatcher;

        /// <summary>
        /// Keeps the "DLP_R" references balanced. Items in the outgoing collection lose theirs, and
        /// its events are detached. The incoming collection's events are attached first, and then
        /// its existing items are tagged, so items present at assignment and items added later are
        /// both covered.
        /// </summary>
        protected virtual void HandleExternalAssetsChanged(IFWSynchronizedCollection<ExternalAssetModel, DesignLocalExternalAssetVM> refOldValue, IFWSynchronizedCollection<ExternalAssetModel, DesignLocalExternalAssetVM> refNewValue)
        {
            if (refOldValue != null)
            {
                foreach (DesignLocalExternalAssetVM entry in refOldValue)
                {
                    entry.RemoveReference("DLP_R");
                }

                refOldValue.ItemAdded -= this.OnReferencableCollectionItemAdded;
                refOldValue.ItemRemoved -= this.OnReferencableCollectionItemRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += this.OnReferencableCollectionItemAdded;
                refNewValue.ItemRemoved += this.OnReferencableCollectionItemRemoved;

                foreach (DesignLocalExternalAssetVM entry in refNewValue)
                {
                    entry.AddReference("DLP_R");
                }
            }
        }

        /// <summary>
        /// Same reference and event bookkeeping as for external assets, applied to CMS data store
        /// view models.
        /// </summary>
        protected virtual void HandleCmsDataStoresChanged(IFWSynchronizedCollection<CMSModel, DesignCmsDataStoreVM> refOldValue, IFWSynchronizedCollection<CMSModel, DesignCmsDataStoreVM> refNewValue)
        {
            if (refOldValue != null)
            {
                foreach (DesignCmsDataStoreVM entry in refOldValue)
                {
                    entry.RemoveReference("DLP_R");
                }

                refOldValue.ItemAdded -= this.OnReferencableCollectionItemAdded;
                refOldValue.ItemRemoved -= this.OnReferencableCollectionItemRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += this.OnReferencableCollectionItemAdded;
                refNewValue.ItemRemoved += this.OnReferencableCollectionItemRemoved;

                foreach (DesignCmsDataStoreVM entry in refNewValue)
                {
                    entry.AddReference("DLP_R");
                }
            }
        }

        /// <summary>
        /// Same reference and event bookkeeping, applied to shared contract view models.
        /// </summary>
        protected virtual void HandleSharedContractsChanged(IFWSynchronizedCollection<ContractModel, DesignLocalSharedContractVM> refOldValue, IFWSynchronizedCollection<ContractModel, DesignLocalSharedContractVM> refNewValue)
        {
            if (refOldValue != null)
            {
                foreach (DesignLocalSharedContractVM entry in refOldValue)
                {
                    entry.RemoveReference("DLP_R");
                }

                refOldValue.ItemAdded -= this.OnReferencableCollectionItemAdded;
                refOldValue.ItemRemoved -= this.OnReferencableCollectionItemRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += this.OnReferencableCollectionItemAdded;
                refNewValue.ItemRemoved += this.OnReferencableCollectionItemRemoved;

                foreach (DesignLocalSharedContractVM entry in refNewValue)
                {
                    entry.AddReference("DLP_R");
                }
            }
        }

        /// <summary>
        /// Converter providers get no "DLP_R" reference. Only their add/remove events are rewired,
        /// and the converter list is rebuilt, which also happens when both values are null.
        /// </summary>
        protected virtual void HandleConvertersProvidersChanged(IFWSynchronizedCollection<ExternalConvertersModel, DesignLocalExternalAssetVM> refOldValue, IFWSynchronizedCollection<ExternalConvertersModel, DesignLocalExternalAssetVM> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= this.OnConverterProvidersItemAdded;
                refOldValue.ItemRemoved -= this.OnConverterProviderItemRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += this.OnConverterProvidersItemAdded;
                refNewValue.ItemRemoved += this.OnConverterProviderItemRemoved;
            }
            this.UpdatePresentationConverters();
        }

        /// <summary>
        /// Replacing the whole definitions collection refills the new instance from the current
        /// providers.
        /// </summary>
        protected virtual void HandleConvertersDefinitionsChanged(IFWObservableCollection<DesignConverterDefinitionVM> refOldValue, IFWObservableCollection<DesignConverterDefinitionVM> refNewValue)
        {
            this.UpdatePresentationConverters();
        }

        /// <summary>
        /// Old-model teardown runs before new-model setup. The root sequence is released, and each
        /// collection is disposed and then set to null. Setting it to null runs its Handle step
        /// with a null new value, which detaches item events and, for three of the collections,
        /// removes the "DLP_R" references.
        /// </summary>
        protected override void HandleModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            base.HandleModelChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                PresentationModel oldPresentationModel = (refOldValue as PresentationModel);

                // Cleared before the SequenceChanged handler is detached, so the old wrapper
                // releases its "DLP_RS" reference even though the old model keeps its sequence.
                this.RootSequence = null;
                oldPresentationModel.SequenceChanged -= this.OnSequenceChanged;

                if (this.ExternalAssets != null)
                {
                    ExternalAssets.Dispose();
                    this.ExternalAssets = null;
                }

                if (this.CmsDataStores != null)
                {
                    CmsDataStores.Dispose();
                    this.CmsDataStores = null;
                }

                if (this.SharedContracts != null)
                {
                    SharedContracts.Dispose();
                    this.SharedContracts = null;
                }

                if (this.ConvertersProviders != null)
                {
                    ConvertersProviders.Dispose();
                    this.ConvertersProviders = null;
                }
            }
            if (refNewValue != null)
            {
                // The cast is unchecked. Initialise rejects non-presentation models, which makes
                // the cast safe to rely on for models set through it.
                PresentationModel newPresentationModel = (refNewValue as PresentationModel);

                // Without a sequence, RootSequence keeps the null set during teardown, or its
                // initial null. OnSequenceChanged fills it in later.
                if (newPresentationModel.Sequence != null)
                {
                    this.RootSequence = new DesignLocalSequenceVM(this.ServicesLocator, newPresentationModel.Sequence);
                }
                newPresentationModel.SequenceChanged += this.OnSequenceChanged;

                // Each synchronized collection gets the model, the name of the model's list
                // property, and three callbacks: a filter, a factory and a finaliser. Assigning
                // through the property tags the items it already holds and hooks its add/remove
                // events.
                this.ExternalAssets = new IFWSynchronizedCollection<ExternalAssetModel, DesignLocalExternalAssetVM>(
                    refNewValue,
                    "ExternalAssets",
                    EvaluateDesignExternalAssetCreation,
                    CreateDesignExternalAsset,
                    FinalizeDesignExternalAsset);
                this.CmsDataStores = new IFWSynchronizedCollection<CMSModel, DesignCmsDataStoreVM>(
                    refNewValue,
                    "CMSItems",
                    EvaluateDesignCmsDataStoreCreation,
                    CreateDesignCmsDataStore,
                    FinalizeDesignCmsDataStore);
                this.SharedContracts = new IFWSynchronizedCollection<ContractModel, DesignLocalSharedContractVM>(
                    refNewValue,
                    "Contracts",
                    EvaluateDesignSharedContractCreation,
                    CreateDesignSharedContract,
                    FinalizeDesignSharedContract);

                // Assigning this collection also rebuilds ConvertersDefinitions, through
                // HandleConvertersProvidersChanged.
                this.ConvertersProviders = new IFWSynchronizedCollection<ExternalConvertersModel, DesignLocalExternalAssetVM>(
                    refNewValue,
                    "Converters",
                    EvaluateDesignConvertersProviderCreation,
                    CreateDesignConvertersProvider,
                    FinalizeDesignConvertersProvider);

                // Restores the persisted flag. The value is compared after ToLower, so "true",
                // "True" and "TRUE" all mean true, and any other text or a missing extension gives
                // false.
                ComposerExtensionModel newExtension = this.Model.ComposerExtensions.Where(item => item.Name == "HasActionTargetTreeBeenManipulated").FirstOrDefault();
                if (newExtension != null)
                {
                    this.HasActionTargetTreeBeenManipulated = (newExtension.Value.ToLower() == "true");
                }
                else
                {
                    this.HasActionTargetTreeBeenManipulated = false;
                }
            }
        }

        /// <summary>
        /// The "DLP_RS" tag is separate from "DLP_R", so a sequence wrapper's reference from this
        /// VM is tracked apart from the collection items.
        /// </summary>
        protected virtual void HandleRootSequenceChanged(DesignLocalSequenceVM refOldValue, DesignLocalSequenceVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("DLP_RS");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("DLP_RS");
            }
        }

        /// <summary>
        /// A null file name means "refresh generally", as used for folder changes. With no root
        /// sequence the call does nothing.
        /// </summary>
        protected void NotifySpaceThumbnailUpdated(string strModifiedThumbnailName = null)
        {
            if (RootSequence != null)
            {
                this.RootSequence.NotifySpaceThumbnailUpdated(strModifiedThumbnailName);
            }
        }

        /// <summary>
        /// Resets m_refLastDesignExternalAsset before each candidate, so a rejected candidate
        /// leaves it null and CreateExternalAsset then returns null. Candidates are accepted only
        /// while the definition has AvailableCatalogs.
        /// </summary>
        protected bool EvaluateDesignExternalAssetCreation(ExternalAssetModel refCandidate)
        {
            m_refLastDesignExternalAsset = null;

            return (this.Definition as DesignLocalPresentationDefinitionVM).AvailableCatalogs != null;
        }

        /// <summary>
        /// Handoff slot: the factory callback stores the view model it produced, and
        /// CreateExternalAsset reads it right after adding the model to the presentation. That
        /// works only if the synchronized collection calls the factory during that Add.
        /// </summary>
        protected DesignLocalExternalAssetVM m_refLastDesignExternalAsset;

        protected DesignLocalExternalAssetVM CreateDesignExternalAsset(ExternalAssetModel refExternalAssetModel)
        {
            // The composite manager hands out the view model under the temporary tag "DLPr_CrDEA".
            // FinalizeDesignExternalAsset removes that tag again.
            DesignLocalExternalAssetVM result = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refExternalAssetModel, "DLPr_CrDEA") as DesignLocalExternalAssetVM;
            m_refLastDesignExternalAsset = result;
            return result;
        }

        protected void FinalizeDesignExternalAsset(DesignLocalExternalAssetVM refItem)
        {
            refItem.RemoveReference("DLPr_CrDEA");
        }

        protected DesignCmsDataStoreVM m_refLastDesignCmsDataStore;

        /// <summary>
        /// Every CMS model is accepted. The handoff slot is cleared first, in the same way as for
        /// external assets.
        /// </summary>
        protected bool EvaluateDesignCmsDataStoreCreation(CMSModel refCandidate)
        {
            m_refLastDesignCmsDataStore = null;

            return true;
        }

        protected DesignCmsDataStoreVM CreateDesignCmsDataStore(CMSModel refCMSModel)
        {
            // Built directly instead of through the composite manager, so no temporary tag is
            // taken and the finaliser below has nothing to release.
            DesignCmsDataStoreVM result = new DesignCmsDataStoreVM(ServicesLocator, refCMSModel);
            m_refLastDesignCmsDataStore = result;
            return result;
        }

        protected void FinalizeDesignCmsDataStore(DesignCmsDataStoreVM refItem)
        {
            // Nothing to do ...
        }

        protected DesignLocalSharedContractVM m_refLastDesignSharedContract;

        /// <summary>
        /// A contract is accepted only when its Domain is non-empty, the contracts library returns
        /// infos for it, and the "Composer" metadata is an IFWComposerInfo with IsBrowsable true.
        /// An empty domain, an unknown domain, missing metadata and IsBrowsable false all give
        /// false.
        /// </summary>
        protected bool EvaluateDesignSharedContractCreation(ContractModel refCandidate)
        {
            m_refLastDesignSharedContract = null;

            if (refCandidate != null && !string.IsNullOrEmpty(refCandidate.Domain))
            {
                IFWContractInfos contractInfos = this.ServicesLocator.Resolve<IIFWContractsLibrary>().GetInfos(refCandidate.Domain);
                if (contractInfos != null)
                {
                    var composerInfos = contractInfos.GetMetadata("Composer") as IFWComposerInfo;

                    if (composerInfos != null && composerInfos.IsBrowsable == true)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        protected DesignLocalSharedContractVM CreateDesignSharedContract(ContractModel refContractModel)
        {
            // Temporary "DLPr_CrDSC" tag, released in FinalizeDesignSharedContract. The result is
            // also stored for CreateSharedContract to read.
            DesignLocalSharedContractVM result = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refContractModel, "DLPr_CrDSC") as DesignLocalSharedContractVM;
            m_refLastDesignSharedContract = result;
            return m_refLastDesignSharedContract;
        }

        protected void FinalizeDesignSharedContract(DesignLocalSharedContractVM refItem)
        {
            refItem.RemoveReference("DLPr_CrDSC");
        }

        /// <summary>
        /// Same catalog condition as for external assets. No handoff slot is used, because
        /// CreateConvertersProvider returns nothing.
        /// </summary>
        protected bool EvaluateDesignConvertersProviderCreation(ExternalConvertersModel refCandidate)
        {
            return (this.Definition as DesignLocalPresentationDefinitionVM).AvailableCatalogs != null;
        }

        protected DesignLocalExternalAssetVM CreateDesignConvertersProvider(ExternalConvertersModel refConverterModel)
        {
            // Temporary "DLPr_CrDC" tag, released by FinalizeDesignConvertersProvider.
            return this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refConverterModel, "DLPr_CrDC") as DesignLocalExternalAssetVM;
        }

        protected void FinalizeDesignConvertersProvider(DesignLocalExternalAssetVM refItem)
        {
            refItem.RemoveReference("DLPr_CrDC");
        }
        
        /// <summary>
        /// Appends "(n)" until the name is free among ExternalAssets instance names. For a type
        /// named "Meteo" with "Meteo" and "Meteo(1)" taken, it returns "Meteo(2)".
        /// ConvertersProviders names are not checked, and ExternalAssets must not be null.
        /// </summary>
        protected string FindNewExternalAssetInstanceName(DesignCatalogExternalAssetVM refExternalAssetType)
        {
            int iIndex = 0;
            string strResult = refExternalAssetType.Name;
            while (this.GetExternalAsset(strResult) != null)
            {
                iIndex++;
                strResult = refExternalAssetType.Name + "(" + iIndex + ")";
            }
            return strResult;
        }

        /// <summary>
        /// Reconciles an asset's dependency list with the files on disk. Dependencies whose local
        /// file no longer exists are dropped. Then every file in the descriptor's folder with an
        /// authorized extension that lies under the external-assets root is added, unless it is
        /// already listed. It runs only when DescriptorPath.Data is a Uri. Exceptions inside the
        /// try are logged at high priority, not rethrown.
        /// </summary>
        private void EmbedExternalAssetsFiles(ExternalAssetModel refExternalAssetModel)
        {
                // Read before the try, so a null Definition or PresentationFolders throws to the
                // caller instead of being logged.
                string strExternalAssetsRoot = (Definition as DesignLocalPresentationDefinitionVM).PresentationFolders.ExternalAssetsRootFolder;
            try
            {
                if (
                    refExternalAssetModel != null &&
                    refExternalAssetModel.DescriptorPath != null &&
                    refExternalAssetModel.DescriptorPath.Data is Uri)
                {
                    Uri refDescriptorPath = (refExternalAssetModel.DescriptorPath.Data as Uri);
                    string strExternalAssetDescriptorFolder = System.IO.Path.GetDirectoryName(refDescriptorPath.LocalPath);

                    // A null list is replaced by a new one, which is assigned back at the end. The
                    // existing list is edited in place.
                    IFWObservableCollectionEx<ResourceDependencyModel> refNewDependencies = refExternalAssetModel.Dependencies ?? new IFWObservableCollectionEx<ResourceDependencyModel>();
                    // Removes any dependency whose file doesn't exist.
                    List<ResourceDependencyModel> lstToRemove = new List<ResourceDependencyModel>();
                    // Missing-file dependencies are collected during the loop and removed after
                    // it, not while the list is being enumerated.
                    foreach (var refDependency in refNewDependencies)
                    {
                        if (refDependency != null && refDependency.URI is DataUriValueModel && (refDependency.URI as DataUriValueModel).Data is Uri)
                        {
                            string strDataPath = ((refDependency.URI as DataUriValueModel).Data as Uri).LocalPath;

                            // Dependencies with an empty local path, or whose URI is not a
                            // DataUriValueModel holding a Uri, are kept untouched.
                            if (!string.IsNullOrEmpty(strDataPath))
                            {
                                if (!File.Exists(strDataPath))
                                    lstToRemove.Add(refDependency);
                            }
                        }
                    }
                    foreach (var refDependency in lstToRemove)
                    {
                        refNewDependencies.Remove(refDependency);
                    }

                    string[] arrFilesPath = IFWFileHelper.GetFiles(strExternalAssetDescriptorFolder, true);
                    if (arrFilesPath != null)
                    {
                        foreach (string strFilePath in arrFilesPath)
                        {
                            string strExtension = System.IO.Path.GetExtension(strFilePath);
                            // The extension is lower-cased with the invariant culture before the
                            // lookup, so ".PNG" is checked as ".png". Files without an extension
                            // are skipped.
                            if (!string.IsNullOrEmpty(strExtension) && PresentationModelHelper.AUTHORIZED_IA_EXTENSIONS.Contains(strExtension.ToLowerInvariant()))
                            {
                                Uri refFileUri = new Uri(strFilePath);
                                if (refFileUri != null && refFileUri.LocalPath.Contains(strExternalAssetsRoot))
                                {
                                    // The relative path starts at the first occurrence of the root
                                    // folder text. With root "ExternalAssets" and the file
                                    // "C:\\P\\Res\\ExternalAssets\\Meteo\\icon.png", it becomes
                                    // "ExternalAssets/Meteo/icon.png" after the slash replacement
                                    // below.
                                    string strFileRelativePath = refFileUri.LocalPath.Substring(refFileUri.LocalPath.IndexOf(strExternalAssetsRoot));
                                    strFileRelativePath = strFileRelativePath.Replace("\\", "/");

                                    // Deduplicates on the exact, case-sensitive forward-slash
                                    // path. Entries built by GetURIFromPath use the same form, so
                                    // the catalog and descriptor dependencies added earlier are
                                    // not listed twice.
                                    ResourceDependencyModel refDependency = refNewDependencies.Where(item => (item.URI is DataUriValueModel) && (item.URI as DataUriValueModel).DataRelativePath == strFileRelativePath).FirstOrDefault();
                                    if (refDependency == null)
                                    {
                                        // Add the new dependency ...
                                        refNewDependencies.Add(
                                            new ResourceDependencyModel()
                                            {
                                                URI = GetURIFromPath(strFilePath),
                                            });
                                    }
                                }
                            }
                        }
                    }

                    // Reassigning matters when the model started with null Dependencies. Otherwise
                    // it sets the same edited instance again.
                    refExternalAssetModel.Dependencies = refNewDependencies;
                }
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, @"An error has occured while trying to embed files for external asset. " + ex.Message, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
            }
        }
        /// <summary>
        /// Turns an absolute path into a DataUriValueModel relative to the first occurrence of
        /// ExternalAssetsRootFolder, using forward slashes, by the same rule as in
        /// EmbedExternalAssetsFiles. It returns null when the path does not contain that folder
        /// text.
        /// </summary>
        private PropertyValueModel GetURIFromPath(string refPath)
        {
            FoldersDefinition refFolders = (Definition as DesignLocalPresentationDefinitionVM).PresentationFolders;
            int iIndex = refPath.IndexOf(refFolders.ExternalAssetsRootFolder);
            if (iIndex != -1)
            {
                string strRelativePath = refPath.Substring(iIndex);
                return new DataUriValueModel()
                {
                    DataRelativePath = strRelativePath.Replace("\\", "/"),
                };
            }
            return null;
        }

        /// <summary>
        /// Walks the whole tree recursively. For each CollectionModel node, it seeds the
        /// "IsExpandedInBindingViews" and "IsExpandedInTriggerActionsView" extensions from
        /// "IsExpanded", and only when they are missing, so per-view states already set are kept. A
        /// missing "IsExpanded" counts as false.
        /// </summary>
        protected void InitializeTreeOpeningStates(IFWTreeViewModel refTreeViewModel)
        {
            if (refTreeViewModel is CollectionModel)
            {
                ComposerExtensionModel refOpeningState = ((refTreeViewModel as CompositeModel).ComposerExtensions.Where(item => item.Name == "IsExpanded")).FirstOrDefault();
                // bool.Parse accepts "true" or "false" in any case and throws FormatException on
                // other text, which would stop the walk.
                bool bOpeningState = refOpeningState != null ? bool.Parse(refOpeningState.Value) : false;

                ComposerExtensionModel refFlowViewOpeningState = ((refTreeViewModel as CompositeModel).ComposerExtensions.Where(item => item.Name == "IsExpandedInBindingViews")).FirstOrDefault();
                if (refFlowViewOpeningState == null)
                {
                    (refTreeViewModel as CompositeModel).ComposerExtensions.Add(
                    new ComposerExtensionModel()
                    {
                        Name = "IsExpandedInBindingViews",
                        Value = bOpeningState.ToString()
                    });
                }

                ComposerExtensionModel refTriggerActionsOpeningState = ((refTreeViewModel as CompositeModel).ComposerExtensions.Where(item => item.Name == "IsExpandedInTriggerActionsView")).FirstOrDefault();
                if (refTriggerActionsOpeningState == null)
                {
                    (refTreeViewModel as CompositeModel).ComposerExtensions.Add(
                    new ComposerExtensionModel()
                    {
                        Name = "IsExpandedInTriggerActionsView",
                        Value = bOpeningState.ToString()
                    });
                }
            }

            foreach (var childEntry in refTreeViewModel.Children)
            {
                InitializeTreeOpeningStates(childEntry);
            }
        }

        /// <summary>
        /// Rebuilds the converter definitions available in the presentation: the native ones
        /// and those whose provider is one of the presentation's converters providers.
        /// </summary>
        protected void UpdatePresentationConverters()
        {
            // The list is cleared first, so with no Definition or no providers it ends up empty
            // rather than stale.
            ConvertersDefinitions.Clear();

            if (Definition != null && ConvertersProviders != null)
            {
                // Provider names are taken from ExternalAssetType.Summary.Name, skipping missing
                // or blank ones. Native definitions are always kept, and external ones only when
                // their ExternalAssetName matches a provider. With one provider "MathConv", an
                // external definition from "MathConv" is added and one from "TextConv" is not.
                // Definitions of any other type are left out.
                List<string> convertersProviderNames = ConvertersProviders.Where(item => item.ExternalAssetType != null && item.ExternalAssetType.Summary != null && !string.IsNullOrWhiteSpace(item.ExternalAssetType.Summary.Name)).Select(item => item.ExternalAssetType.Summary.Name).ToList();

                foreach (DesignConverterDefinitionVM refConverterDefinition in (Definition as DesignLocalPresentationDefinitionVM).AvailableConvertersDefinitions)
                    if (refConverterDefinition is DesignNativeConverterDefinitionVM || (refConverterDefinition is DesignExternalAssetConverterDefinitionVM && convertersProviderNames.Contains((refConverterDefinition as DesignExternalAssetConverterDefinitionVM).ExternalAssetName)))
                        ConvertersDefinitions.Add(refConverterDefinition);
            }
        }

        /// <summary>
        /// Accepts only a PresentationModel. Anything else throws before the base class is
        /// initialised, which is why the rest of the class can cast Model without checking.
        /// </summary>
        public override void Initialise(CompositeModel refCompositeModel)
        {
            if (refCompositeModel is PresentationModel)
                base.Initialise(refCompositeModel);
            else
                throw new Exception("Not a presentation model !");
        }

        /// <summary>
        /// A presentation offers no visual style definitions: a new empty list is returned on each
        /// call, whatever the argument.
        /// </summary>
        public override List<AbstractDesignVisualStyleDefinition> GetAvailableVisualStyleDefinitions(bool bIncludeNonBrowsable = false)
        {
            return new List<AbstractDesignVisualStyleDefinition>();
        }

        /// <summary>
        /// Persists the flag as the "HasActionTargetTreeBeenManipulated" extension, updating it or
        /// creating it with "true". The property is then set, with events raised only if it was
        /// false. Finally the per-view opening states are seeded across the whole model tree.
        /// </summary>
        public void ValidateHasActionTargetTreeBeenManipulated()
        {
            ComposerExtensionModel refExtension = this.Model.ComposerExtensions.Where(item => item.Name == "HasActionTargetTreeBeenManipulated").FirstOrDefault();
            if (refExtension != null)
                refExtension.Value = "true";
            else
                this.Model.ComposerExtensions.Add(new ComposerExtensionModel() { Name = "HasActionTargetTreeBeenManipulated", Value = "true" });

            this.HasActionTargetTreeBeenManipulated = true;

            InitializeTreeOpeningStates(this.Model);
        }

        /// <summary>
        /// First external asset whose instance name matches, or null. ExternalAssets must have been
        /// built by HandleModelChanged first.
        /// </summary>
        public DesignLocalExternalAssetVM GetExternalAsset(string strName)
        {
            return this.ExternalAssets.Where(item => item.Name == strName).FirstOrDefault();
        }

        /// <summary>
        /// Matches on ExternalAssetName, the catalog type name, rather than on the instance name.
        /// When several instances share a type, the first one found is returned.
        /// </summary>
        public DesignLocalExternalAssetVM GetExternalAssetByOriginalName(string strOriginalName)
        {
            return this.ExternalAssets.Where(item => item.Model is ExternalAssetModel && (item.Model as ExternalAssetModel).ExternalAssetName == strOriginalName).FirstOrDefault();
        }

        /// <summary>
        /// Matches by model reference, so only the exact CMSModel instance held by a view model is
        /// found.
        /// </summary>
        public DesignCmsDataStoreVM GetCmsDataStore(CMSModel refCmsModel)
        {
            return CmsDataStores.Where(item => item.Model == refCmsModel).FirstOrDefault();
        }

        public DesignLocalExternalAssetVM GetConvertersProviders(string strName)
        {
            return this.ConvertersProviders.Where(item => item.Name == strName).FirstOrDefault();
        }

        /// <summary>
        /// True only when the definition is currently in the filtered ConvertersDefinitions list,
        /// that is, native or supplied by a current provider.
        /// </summary>
        public bool IsConverterAvailableInPresentation(DesignConverterDefinitionVM refConverterDefinition)
        {
            return this.ConvertersDefinitions.Contains(refConverterDefinition);
        }

        /// <summary>
        /// For an external converter not yet available, it deploys the catalog of its provider into
        /// the presentation's external-assets folder, registers the deployed catalog, and creates a
        /// converters provider from it. When the synchronized ConvertersProviders picks up the new
        /// model, its ItemAdded handler rebuilds ConvertersDefinitions. It returns true on every
        /// path, whether or not a provider was created.
        /// </summary>
        public bool EmbedConverterInPresentation(DesignConverterDefinitionVM refConverterDefinition)
        {
            if (!IsConverterAvailableInPresentation(refConverterDefinition) && refConverterDefinition is DesignExternalAssetConverterDefinitionVM)
            {
                DesignExternalAssetConverterDefinitionVM refDesignExternalAssetConverterDefinition = refConverterDefinition as DesignExternalAssetConverterDefinitionVM;
                var bridge = this.ServicesLocator.Resolve<IPresentationService>().ExternalAssetsRepository;
                var refComposerCatalogDescriptor = bridge.GetCatalogByConvertersProviderName(refDesignExternalAssetConverterDefinition.ExternalAssetName);

                string strPath = (Definition as DesignLocalPresentationDefinitionVM).PresentationFolders.GetAbsoluteExternalAssetsFolder();

                string strDeployedPath = bridge.Deploy(refComposerCatalogDescriptor, strPath);

                DesignCatalogVM refcatalog = null;
                // A null deployment path skips registration. The method then adds no provider but
                // still returns true.
                if (strDeployedPath != null)
                {
                    refcatalog = (Definition as DesignLocalPresentationDefinitionVM).AvailableCatalogs.RegisterAvailableCatalog(strDeployedPath);
                }

                if (refcatalog != null)
                {
                    DesignCatalogExternalAssetVM refExternalAssetType = refcatalog.GetExternalAsset(refDesignExternalAssetConverterDefinition.ExternalAssetName);

                    CreateConvertersProvider(refExternalAssetType);
                }

                return true;
            }
            return true;
        }

        /// <summary>
        /// Builds a new ExternalAssetModel with a unique instance name, the catalog file as
        /// descriptor, and dependencies on the catalog file, the descriptor's own dependencies and
        /// the icon. EmbedExternalAssetsFiles then reconciles the list with disk, and the model is
        /// added to the presentation. The returned view model comes from the handoff slot, so it is
        /// null when the catalog condition rejected the candidate.
        /// </summary>
        public DesignLocalExternalAssetVM CreateExternalAsset(DesignCatalogExternalAssetVM refExternalAssetType)
        {
            string strNewInstanceName = this.FindNewExternalAssetInstanceName(refExternalAssetType);

            ExternalAssetModel refNewModel = new ExternalAssetModel();
            refNewModel.Name = strNewInstanceName;
            
            var refCatalogPath = refExternalAssetType.Catalog.GetCatalogFileReference();
            refNewModel.DescriptorPath = refCatalogPath;
            refNewModel.ExternalAssetName = refExternalAssetType.Summary.Name;
            
            IFWObservableCollectionEx<ResourceDependencyModel> refNewDependencies = new IFWObservableCollectionEx<ResourceDependencyModel>();
            refNewDependencies.Add(
                new ResourceDependencyModel()
                {
                    URI = GetURIFromPath((refCatalogPath.Data as Uri).LocalPath),
                });

            // Add descriptor dependencies ...
            var refDescDependencies = refExternalAssetType.Catalog.Descriptor.Dependencies;
            if (refDescDependencies != null)
            {
                foreach (Uri refUri in refDescDependencies)
                {
                    refNewDependencies.Add(
                        new ResourceDependencyModel()
                        {
                            URI = GetURIFromPath(refUri.OriginalString),
                        });
                }
            }

            // Add the icon as a dependency
            try
            {
                // LocalPath throws InvalidOperationException for a relative Uri, and Icon may be
                // null. The surrounding try skips the icon dependency in those cases, and a null
                // result from GetURIFromPath is skipped too.
                var iconDependency = GetURIFromPath(refExternalAssetType.Icon.LocalPath);
                if (iconDependency != null)
                {
                    refNewDependencies.Add(
                        new ResourceDependencyModel()
                        {
                            URI = iconDependency,
                        });
                }
            }
            catch (Exception) { }

            // Assigned before embedding, so EmbedExternalAssetsFiles starts from these entries and
            // adds only the files of the descriptor folder that are not already listed.
            refNewModel.Dependencies = refNewDependencies;

            // Embed dependencies ...
            EmbedExternalAssetsFiles(refNewModel);

            // Register the new external asset definition ...
            (Model as PresentationModel).ExternalAssets.Add(refNewModel);

            // Select the new external asset model in order to activate external asset area ...
            if (m_refLastDesignExternalAsset != null && m_refLastDesignExternalAsset.Definition != null)
            {
                // Selects the model, not the view model, and only when the new view model has a
                // Definition.
                this.ServicesLocator.Resolve<ISelectionService>().Select(m_refLastDesignExternalAsset.Model, true);
            }
            return m_refLastDesignExternalAsset;

        }
        
        /// <summary>
        /// Adding the model to CMSItems is expected to run CreateDesignCmsDataStore, which fills
        /// m_refLastDesignCmsDataStore. That view model itself is then selected and returned. If
        /// the slot stays empty, the method returns null.
        /// </summary>
        public DesignCmsDataStoreVM CreateCmsDataStore(CMSModel refCMSModel)
        {
            (Model as PresentationModel).CMSItems.Add(refCMSModel);

            // Select the new data store ...
            if (m_refLastDesignCmsDataStore != null)
            {
                this.ServicesLocator.Resolve<ISelectionService>().Select(m_refLastDesignCmsDataStore, true);
                return m_refLastDesignCmsDataStore;
            }
            return null;
        }

        public DesignLocalSharedContractVM CreateSharedContract(ContractModel refContractModel)
        {
            // A non-browsable contract is still added to the model, but the filter rejects it, the
            // slot stays null and the method returns null.
            if (this.Model != null && this.Model is PresentationModel)
            {
                (Model as PresentationModel).Contracts.Add(refContractModel);

                // Select the new shared contract instance in order to activate model definition VM
                if (m_refLastDesignSharedContract != null)
                {
                    this.ServicesLocator.Resolve<ISelectionService>().Select(m_refLastDesignSharedContract, true);
                    return m_refLastDesignSharedContract;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Like CreateExternalAsset, but the name is the catalog type's Name with no "(n)" suffix,
        /// nothing is selected and nothing is returned. The provider view model reaches
        /// ConvertersProviders through the "Converters" synchronization.
        /// </summary>
        public void CreateConvertersProvider(DesignCatalogExternalAssetVM refExternalAssetType)
        {
            ExternalConvertersModel refNewModel = new ExternalConvertersModel();
            string strNewInstanceName = refExternalAssetType.Name;
            refNewModel.Name = strNewInstanceName;

            var refCatalogPath = refExternalAssetType.Catalog.GetCatalogFileReference();
            refNewModel.DescriptorPath = refCatalogPath;
            refNewModel.ExternalAssetName = refExternalAssetType.Summary.Name;

            IFWObservableCollectionEx<ResourceDependencyModel> refNewDependencies = new IFWObservableCollectionEx<ResourceDependencyModel>();
            refNewDependencies.Add(
                new ResourceDependencyModel()
                {
                    URI = GetURIFromPath((refCatalogPath.Data as Uri).LocalPath),
                });

            // Add descriptor dependencies ...
            var refDescDependencies = refExternalAssetType.Catalog.Descriptor.Dependencies;
            if (refDescDependencies != null)
            {
                foreach (Uri refUri in refDescDependencies)
                {
                    refNewDependencies.Add(
                        new ResourceDependencyModel()
                        {
                            URI = GetURIFromPath(refUri.OriginalString),
                        });
                }
            }

            // Add the icon as a dependency
            try
            {
                // Unlike CreateExternalAsset, the icon entry is added without a null check on the
                // computed URI. Only exceptions are skipped.
                refNewDependencies.Add(
                new ResourceDependencyModel()
                {
                    URI = GetURIFromPath(refExternalAssetType.Icon.LocalPath),
                });
            }
            catch (Exception) { }

            // Set before EmbedExternalAssetsFiles, so the catalog and descriptor entries are kept
            // unless their files are missing.
            refNewModel.Dependencies = refNewDependencies;

            // Embed dependencies ...
            EmbedExternalAssetsFiles(refNewModel);

            // Register the new external asset definition ...
            (Model as PresentationModel).Converters.Add(refNewModel);
        }

        /// <summary>
        /// Finds the model by instance name. ModelCleaner processes the presentation with the asset
        /// registered as deprecated before the asset is removed. Selecting the currently selected
        /// space again refreshes the selection after the removal. An unknown name does nothing.
        /// </summary>
        public void DeleteExternalAsset(DesignLocalExternalAssetVM refExternalAsset)
        {
            ExternalAssetModel refExtAsset = (Model as PresentationModel).GetExternalAssetByName(refExternalAsset.Name);
            if (refExtAsset != null)
            {
                // The cleaner works on the presentation model held by IPresentationService, not on
                // this VM's Model.
                ModelCleaner refModelCleaner = new ModelCleaner(this.ServicesLocator, this.ServicesLocator.Resolve<IPresentationService>().PresentationModel);
                refModelCleaner.RegisterDeprecatedModel(refExtAsset);
                refModelCleaner.Process(true);

                (Model as PresentationModel).RemoveExternalAsset(refExtAsset);

                // Select new space ...
                SpaceModel refSelectedSpace = this.ServicesLocator.Resolve<ISelectionService>().GetSelectedSpace();
                if (refSelectedSpace != null)
                {
                    this.ServicesLocator.Resolve<ISelectionService>().Select(refSelectedSpace, true);
                }
            }
        }

        /// <summary>
        /// The cleaner runs first, and the CMS model is removed afterwards. No null checks are made
        /// and no reselection is done, unlike the external asset and contract deletions.
        /// </summary>
        public void DeleteCmsDataStore(DesignCmsDataStoreVM refCmsDataStore)
        {
            ModelCleaner refModelCleaner = new ModelCleaner(this.ServicesLocator, this.ServicesLocator.Resolve<IPresentationService>().PresentationModel);
            refModelCleaner.RegisterDeprecatedModel(refCmsDataStore.Model);
            refModelCleaner.Process(true);

            (Model as PresentationModel).RemoveCMS(refCmsDataStore.Model);
        }

        public void DeleteSharedContract(DesignLocalSharedContractVM refSharedContract)
        {
            // A null argument, or a view model whose Model is not a ContractModel, is ignored.
            if (refSharedContract != null && refSharedContract.Model is ContractModel)
            {
                ModelCleaner refModelCleaner = new ModelCleaner(this.ServicesLocator, this.ServicesLocator.Resolve<IPresentationService>().PresentationModel);
                refModelCleaner.RegisterDeprecatedModel(refSharedContract.Model);
                refModelCleaner.Process(true);

                (Model as PresentationModel).RemoveContract(refSharedContract.Model as ContractModel);

                // Select new space ...
                SpaceModel refSelectedSpace = this.ServicesLocator.Resolve<ISelectionService>().GetSelectedSpace();
                if (refSelectedSpace != null)
                {
                    this.ServicesLocator.Resolve<ISelectionService>().Select(refSelectedSpace, true);
                }
            }
        }

        /// <summary>
        /// Makes the presentation match a catalog. Existing external assets and converters whose
        /// descriptor string equals the catalog's are grouped by ExternalAssetName. Each catalog
        /// type without a group is created, and a type that has a group only consumes it. Groups
        /// left over are removed. With types {A, B} and existing {A, C}: B is created, A is kept
        /// unchanged, and C is removed.
        /// </summary>
        public void UpdateExternalAssetsAndConvertersProvidersFromCatalog(DesignCatalogVM refCatalog)
        {
            // Clears the selection first, before any selected asset can be removed below.
            this.ServicesLocator.Resolve<ISelectionService>().UnselectAll(false);
            var refExternalAssetTypes = refCatalog.ExternalAssets;
            string strCatalogPath = refCatalog.GetCatalogFileReference().Data.ToString();

            Dictionary<string, List<ExternalAssetModel>> oldEAsByNamesList = new Dictionary<string, List<ExternalAssetModel>>();

            var presentation = Model as PresentationModel;
            // Converters are put in the same list as ExternalAssetModel, so one pass handles both
            // kinds.
            var allEAsAndConverters = presentation.ExternalAssets.ToList();
            allEAsAndConverters.AddRange(presentation.Converters.ToList());

            foreach (var ea in allEAsAndConverters)
            {
                // Matching compares the string form of the descriptor data. An asset whose
                // descriptor is written differently is not treated as part of this catalog.
                if (ea.DescriptorPath.Data.ToString() == strCatalogPath)
                {
                    if (!oldEAsByNamesList.ContainsKey(ea.ExternalAssetName))
                        oldEAsByNamesList[ea.ExternalAssetName] = new List<ExternalAssetModel>();
                    oldEAsByNamesList[ea.ExternalAssetName].Add(ea);
                }
            }

            foreach (var extAssetType in refExternalAssetTypes)
            {
                // Several instances of the same type form one group. They are all kept while the
                // type exists and all removed when it disappears.
                if (!oldEAsByNamesList.ContainsKey(extAssetType.Summary.Name))
                {
                    var catalogRef = GetURIFromPath((extAssetType.Catalog.GetCatalogFileReference().Data as Uri).LocalPath);
                    // Types whose catalog file lies outside the external-assets root get a null
                    // reference here and are skipped, so nothing is created for them.
                    if(catalogRef != null)
                    {
                        ExternalAssetModel externalAsset = null;
                        // Converters keep the type's plain Name. Regular assets get a unique
                        // instance name such as "Meteo(1)".
                        if (extAssetType.Summary.IsConverter)
                        {
                            externalAsset = new ExternalConvertersModel();
                            externalAsset.Name = extAssetType.Name;
                        }
                        else
                        {
                            externalAsset = new ExternalAssetModel();
                            externalAsset.Name = FindNewExternalAssetInstanceName(extAssetType);
                        }

                        externalAsset.DescriptorPath = refCatalog.GetCatalogFileReference();
                        externalAsset.ExternalAssetName = extAssetType.Summary.Name;
            
                        IFWObservableCollectionEx<ResourceDependencyModel> refNewDependencies = new IFWObservableCollectionEx<ResourceDependencyModel>();
                        refNewDependencies.Add(
                            new ResourceDependencyModel()
                            {
                                URI = catalogRef,
                            });

                        // Add descriptor dependencies ...
                        var refDescDependencies = extAssetType.Catalog.Descriptor.Dependencies;
                        if (refDescDependencies != null)
                        {
                            foreach (Uri refUri in refDescDependencies)
                            {
                                var uriModel = GetURIFromPath(refUri.OriginalString);
                                if (uriModel != null)
                                {
                                    refNewDependencies.Add(
                                        new ResourceDependencyModel()
                                        {
                                            URI = uriModel,
                                        });
                                }
                            }
                        }

                        // A relative icon Uri is skipped, because LocalPath would throw on it.
                        if (extAssetType.Icon.IsAbsoluteUri)
                        {
                            var iconUri = GetURIFromPath(extAssetType.Icon.LocalPath);
                            if (iconUri != null)
                            {
                                refNewDependencies.Add(
                                    new ResourceDependencyModel()
                                    {
                                        URI = iconUri,
                                    });
                            }
                        }

                        externalAsset.Dependencies = refNewDependencies;

                        // Embed dependencies ...
                        EmbedExternalAssetsFiles(externalAsset);

                        // The new model goes into Converters or ExternalAssets according to its
                        // runtime type, matching the removal logic below.
                        if (externalAsset is ExternalConvertersModel)
                        {
                            (Model as PresentationModel).Converters.Add(externalAsset as ExternalConvertersModel);
                        }
                        else
                        {
                            (Model as PresentationModel).ExternalAssets.Add(externalAsset);
                        }
                    }

                }
                else
                {
                    // Removing the group marks those existing models as still present, so they
                    // survive the cleanup loop.
                    oldEAsByNamesList.Remove(extAssetType.Summary.Name);
                }
            }

            foreach (var eaName in oldEAsByNamesList.Keys)
            {
                foreach (var ea in oldEAsByNamesList[eaName])
                {
                    if (ea is ExternalConvertersModel)
                    {
                        presentation.RemoveConverter(ea as ExternalConvertersModel);
                    }
                    else
                    {
                        presentation.RemoveExternalAsset(ea);
                    }
                }
            }
            
            // After the batch of model edits, both view-model collections are asked to
            // resynchronise with their model lists.
            ExternalAssets.UpdateItemsSynchronisation();
            ConvertersProviders.UpdateItemsSynchronisation();

            // Runs the cleaner with nothing registered as deprecated, over the whole presentation
            // held by the service.
            ModelCleaner refModelCleaner = new ModelCleaner(this.ServicesLocator, this.ServicesLocator.Resolve<IPresentationService>().PresentationModel);
            refModelCleaner.Process(true); 
        }

        /// <summary>
        /// Moves an asset with an absolute descriptor into the presentation's folders. If a newer
        /// descriptor exists, the dependencies are rebuilt from the files of that version. The
        /// descriptor is copied in if it is not there yet, and its catalog registered.
        /// DescriptorPath and explicit dependencies are then rewritten as paths relative to the
        /// resources folder, with missing files copied. It returns false on any exception, possibly
        /// after a partial copy.
        /// </summary>
        public bool ImportAndUpdateExternalAssetOrConvertersProviderDependencies(ExternalAssetModel refExternalAssetModel)
        {
            try
            {
                FoldersDefinition presentationFolders = (this.Definition as DesignLocalPresentationDefinitionVM).PresentationFolders;
                // Only explicit, absolute descriptors are imported. A descriptor that is already
                // relative skips straight to the converter refresh.
                if (refExternalAssetModel.DescriptorPath.Data != null && refExternalAssetModel.DescriptorPath is ExplicitUriValueModel)
                {
                    var uriData = (refExternalAssetModel.DescriptorPath as ExplicitUriValueModel).ExplicitUri;
                    var currentDescFolder = uriData.LocalPath;
                    var lastVersionDescPath = new ExternalAssetBridge(ServicesLocator).GetDescriptorPathForLastVersionOfExternalAsset(refExternalAssetModel);
                    // currentDescFolder holds the local path of the current descriptor file. When
                    // the latest version has the same path, the existing dependencies are kept and
                    // only transposed below.
                    if (lastVersionDescPath != currentDescFolder)
                    {
                        // Remove entire dependencies
                        refExternalAssetModel.Dependencies.Clear();

                        // Get dependencies files
                        string lastDescFolder = System.IO.Path.GetDirectoryName(lastVersionDescPath);
                        // Each file found becomes an absolute ExplicitUri dependency, which the
                        // loop below transposes into the presentation's folder.
                        string[] dependenciesFiles = IFWFileHelper.GetFiles(lastDescFolder, true);
                        if(dependenciesFiles != null)
                        {
                            // Add dependencies files in absolute path.
                            foreach(string description in dependenciesFiles)
                            {
                                Uri refFileUri = new Uri(description);
                                if(refFileUri != null)
                                {
                                    ExplicitUriValueModel explicitUriModel = new ExplicitUriValueModel() { ExplicitUri = refFileUri };
                                    refExternalAssetModel.Dependencies.Add(new ResourceDependencyModel() { URI = explicitUriModel });
                                }
                            }
                        }
                    }

                    string extAssetFolder = System.IO.Path.GetDirectoryName(lastVersionDescPath);
                    //Create the relative sub folder path only with the name of the subfolders
                    var pathParts = extAssetFolder.Split(new char[]{'/','\\'});
                    var extAssetSubFolderName = pathParts.LastOrDefault(item => !string.IsNullOrWhiteSpace(item));
                    //Get the name of the file containing the description itself
                    string extAssetDescName = System.IO.Path.GetFileName(lastVersionDescPath);

                    var externalAssetsFolderPath = presentationFolders.GetAbsoluteExternalAssetsFolder();

                    //Path where the external asset will be copied
                    //If the descriptor does not exist there yet, copy it and register its catalog
                    //If it already exists, it is kept
                    string externalAssetInPresentationFolderPath = externalAssetsFolderPath + "\\" + extAssetSubFolderName;
                    string externalAssetDescPath = externalAssetInPresentationFolderPath + "\\" + extAssetDescName;
                    // A descriptor already present is kept as it is, not overwritten, and its
                    // catalog is registered only on this first copy.
                    if (!System.IO.File.Exists(externalAssetDescPath))
                    {
                        System.IO.Directory.CreateDirectory(externalAssetInPresentationFolderPath);
                        System.IO.File.Copy(lastVersionDescPath, externalAssetDescPath);

                        (Definition as DesignLocalPresentationDefinitionVM).AvailableCatalogs.RegisterAvailableCatalog(externalAssetDescPath);
                    }

                    // Made relative by stripping "<resources folder>\\" with Replace. For
                    // resources "C:\\P\\Res", the result is "ExternalAssets\\Meteo\\meteo.xml",
                    // with backslashes kept. If the external-assets folder is not under the
                    // resources folder, the path stays absolute.
                    string relativeAssetDescFromResourcesFolderPath = externalAssetDescPath.Replace(presentationFolders.GetAbsoluteResourcesFolder() + "\\", "");
                    refExternalAssetModel.DescriptorPath = new DataUriValueModel() { ServicesLocator = ServicesLocator, DataRelativePath = relativeAssetDescFromResourcesFolderPath };

                    foreach (var dependency in refExternalAssetModel.Dependencies)
                    {
                        if (dependency.URI is ExplicitUriValueModel)
                        {
                            string depPath = (dependency.URI as ExplicitUriValueModel).ExplicitUri.LocalPath;
                            string depFolder = System.IO.Path.GetDirectoryName(depPath);
                            string depFile = System.IO.Path.GetFileName(depPath);

                            // Transposes by text replacement of the source folder with the target
                            // folder. "C:\\Lib\\Meteo\\img" becomes "<external assets
                            // folder>\\Meteo\\img".
                            string depFolderTransposedInPresResouceFolder = depFolder.Replace(extAssetFolder, externalAssetInPresentationFolderPath);
                            string depPathTransposedInPresResourcesFolder = depFolderTransposedInPresResouceFolder + "\\" + depFile;
                            // The descriptor itself is skipped because it was copied above, and
                            // files already present are not overwritten.
                            if (!System.IO.File.Exists(depPathTransposedInPresResourcesFolder) && depPath != lastVersionDescPath)
                            {
                                System.IO.Directory.CreateDirectory(depFolderTransposedInPresResouceFolder);
                                System.IO.File.Copy(depPath, depPathTransposedInPresResourcesFolder);
                            }

                            // Every explicit dependency is rewritten to a relative
                            // DataUriValueModel, whether it was copied now or existed before.
                            string relativeDepPathFromResourceFolder = depPathTransposedInPresResourcesFolder.Replace(presentationFolders.GetAbsoluteResourcesFolder() + "\\", "");
                            dependency.URI = new DataUriValueModel() { ServicesLocator = ServicesLocator, DataRelativePath = relativeDepPathFromResourceFolder };
                        }
                    }
                }

                // Converters providers also refresh the definition's available converter
                // definitions, which in turn feed UpdatePresentationConverters.
                if (refExternalAssetModel is ExternalConvertersModel)
                {
                    (Definition as DesignLocalPresentationDefinitionVM).InitializeOrUpdateAvailableConverterDefinitions();
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void DeleteSpace(DesignLocalSpaceVM refSpace)
        {
            SpaceModel refSpaceModel = refSpace.Model as SpaceModel;
            // Only spaces that belong to this presentation are cleaned and removed. Others are
            // ignored.
            if ((Model as PresentationModel).Spaces.Contains(refSpaceModel))
            {
                // Unlike the other deletions, the cleaner here works on this VM's Model rather
                // than on the service's presentation model.
                ModelCleaner refModelCleaner = new ModelCleaner(this.ServicesLocator, (Model as PresentationModel));
                refModelCleaner.RegisterDeprecatedModel(refSpaceModel);
                refModelCleaner.Process(true);

                (Model as PresentationModel).RemoveSpace(refSpaceModel);
            }
        }

        /// <summary>
        /// Gets additional information about an excel resource
        /// </summary>
        /// <param name="strExcelDescriptorPath">excel descriptor path</param>
        /// <returns>The informations about the resource</returns>
        public string GetExcelInfos(string strExcelDescriptorPath)
        {
            // Returns an empty string when the descriptor manager service is not available.
            string strRes = string.Empty;

            if (this.ServicesLocator != null && this.ServicesLocator.HasService<IIFWExternalAssetDescriptorManager>())
            {
                IIFWExternalAssetDescriptorManager descriptorManager = this.ServicesLocator.Resolve<IIFWExternalAssetDescriptorManager>();
                
                // Resolve external asset descriptor.
                IIFWExternalAssetDescriptor descriptor = descriptorManager.ReadDescriptor(new Uri(strExcelDescriptorPath, UriKind.RelativeOrAbsolute), false);

                // The descriptor is read from the given path, relative or absolute, and wrapped so
                // that its sheets are exposed as ExternalAssets.
                ComposerCatalogDescriptor refCatalogDescriptor = new ComposerCatalogDescriptor(descriptor);

                // Retrieve all the sheets in the asset descriptor
                int nbSheets = 0;
                IFWObservableCollection<ComposerExternalAssetDescriptor> refExternalAssetsDescriptors = new IFWObservableCollection<ComposerExternalAssetDescriptor>();
                if (refCatalogDescriptor != null)
                {
                    refExternalAssetsDescriptors = refCatalogDescriptor.ExternalAssets;
                    nbSheets = refCatalogDescriptor.ExternalAssets.Count;
                    // For two sheets the prefix is "2sheets". Zero sheets leave it empty.
                    strRes = nbSheets > 0 ? nbSheets + "sheets" : "" ;
                }

                // Retrieve the the design catalog for the sheet to retrieve the data next.
                DesignCatalogVM designCatalog = (this.Definition as DesignLocalPresentationDefinitionVM).AvailableCatalogs.GetDesignCatalogByName(refCatalogDescriptor.Name);

                // Sizes are added only when a design catalog with the descriptor's name is
                // registered and the descriptor lists at least one sheet.
                if (designCatalog != null && refExternalAssetsDescriptors != null && (refExternalAssetsDescriptors.Count > 0))
                {
                    string strSheetSizes = string.Empty;
                    foreach (var desc in refExternalAssetsDescriptors)
                    {
                        // Looks up the sheet by its type name, so the first instance of that sheet
                        // in the presentation is measured.
                        DesignLocalExternalAssetVM externalAsset = this.GetExternalAssetByOriginalName(desc.Summary.Name);

                        if (externalAsset != null)
                        {
                            // A sheet is measured only when its "Rows" property currently holds an
                            // Excel sheet wrapper. Columns come from ColumnHeaders, counted as 0
                            // when that is null, and rows from the wrapper's Count.
                            var property = externalAsset.GetProperty("Rows");
                            if (property != null && property.CurrentValue is ExcelSheet)
                            {
                                ExcelSheet excelSheet = property.CurrentValue as ExcelSheet;
                                int nbColumns = 0;
                                if (excelSheet.ColumnHeaders != null)
                                    nbColumns = excelSheet.ColumnHeaders.Count;

                                var nbRows = excelSheet.Count;
                                // Each measured sheet appends, for example, " | 3columns x
                                // 10rows". With two sheets the final text could read "2sheets |
                                // 3columns x 10rows | 5columns x 4rows".
                                strSheetSizes += " | " + nbColumns + "columns x " + nbRows + "rows";
                            }
                        }
                    }
                    strRes += strSheetSizes;
                }
            }

            return strRes;
        }

        public DesignLocalSequenceVM GetDesignSequence(SequenceItemModel refSequence, string strDesignSequenceReferenceTag)
        {
            // Delegates the search to the root sequence tree and returns null when there is no
            // sequence.
            if (RootSequence != null)
            {
                return this.RootSequence.GetDesignSequence(refSequence, strDesignSequenceReferenceTag);
            }
            return null;
        }

        public void PrepareExperienceForSaving()
        {
            // Forwards to PresentationModelHelper, passing Model as a PresentationModel.
            PresentationModelHelper.PrepareExperienceForSaving(this.ServicesLocator, this.Model as PresentationModel);
        }

        /// <summary>
        /// Local implementation of the IDisposable interface
        /// </summary>
        public override void Dispose()
        {
            // Call the base class implementation.
            base.Dispose();
        }
    }
}

/*
 * Presents a file-system directory as a collection of domain components, one per top-level file,
 * resolved through the URI resolver service. Changing Source updates DirectoryExists, which drives
 * the state machine; entering the nominal state rebuilds the item list and then starts watching
 * the directory. Watcher events are posted to the WPF dispatcher and add or remove single items
 * through two dictionaries that map full file paths to components and back. Every change to Items
 * is relayed as count, added, removed or reset tree events, and items are handed out by index
 * through GetData.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;

using SellaNex.Assets.Collections.Contracts;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Contracts.EventArgs;
using SellaNex.Assets.Services;
using SellaNex.Assets.Services.UriResolving;
using SellaNex.Assets.Requestors;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.States;

using SellaNex.ServicesLocator.Interfaces.FileWatcher;
using SellaNex.ServicesLocator.Interfaces.Logger;

using SellaNex.Attributes;

namespace SellaNex.Assets.Collections.DomainComponents
{
    /// <summary>
    /// View model that turns a directory into a list of resolved file components and keeps it in
    /// step with file creations, deletions and renames. Consumers see the list both as an
    /// observable collection and as an indexed data source. Reference counts are added to
    /// components as they enter Items and released as they leave it.
    /// </summary>
    [IFWDomainComponentDefinition(Name = "Directory", DefaultContractType = typeof(IIFWDirectoryContract))]
    public class IFWDirectoryDCVM : IFWDataVM, IIFWDirectoryContract
    {
        #region Public inner members

        #region IIFWRequestor

        /// <summary>
        /// Backing field for RequestState; it is set to eRequesting while the directory is scanned
        /// and to eError when any file cannot be resolved.
        /// </summary>
        protected IFWRequestorStates m_refRequestState;

        /// <summary>
        /// The setter runs validation, then the handler hook, then the property notification, then
        /// the typed event. Assigning the current value does nothing, so repeated eError
        /// assignments raise only one change.
        /// </summary>
        [IstarSync(skip = true)]
        [IFWViewModelInterfaceProperty]
        public IFWRequestorStates RequestState
        {
            get { return m_refRequestState; }
            set 
            {
                IFWRequestorStates refOldValue = m_refRequestState;
                if (ValidateRequestStateChange(refOldValue, value))
                {
                    m_refRequestState = value;
                    HandleRequestStateChanged(refOldValue, m_refRequestState);
                    NotifyPropertyChanged("RequestState");
                    RaiseRequestStateChanged(refOldValue, m_refRequestState);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWRequestorStates> RequestStateChanged;
        protected void RaiseRequestStateChanged(IFWRequestorStates refOldValue, IFWRequestorStates refNewValue)
        {
            if (RequestStateChanged != null)
                RequestStateChanged(this, new IFWPropertyChangedEventArgs<IFWRequestorStates>(refOldValue, refNewValue));
        }
        protected virtual void HandleRequestStateChanged(IFWRequestorStates refOldValue, IFWRequestorStates refNewValue)
        {

        }
        /// <summary>
        /// The default rule accepts any value that differs from the current one. Overrides can add
        /// transition rules.
        /// </summary>
        protected virtual bool ValidateRequestStateChange(IFWRequestorStates refOldValue, IFWRequestorStates refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        #endregion

        #region IIFWContractCollection

        /// <summary>
        /// Backing field for Items. The setter moves the reference-count and collection-change
        /// subscriptions from the old collection to the new one.
        /// </summary>
        protected IFWObservableCollection<IIFWContract> m_refItems;
        
        [IstarSync(skip = true)]
        [IFWViewModelInterfaceProperty]
        public IFWObservableCollection<IIFWContract> Items
        {
            get { return m_refItems; }
            set 
            {
                IFWObservableCollection<IIFWContract> refOldValue = m_refItems;
                if (ValidateItemsChange(refOldValue, value))
                {
                    m_refItems = value;
                    HandleItemsChanged(refOldValue, m_refItems);
                    NotifyPropertyChanged("Items");
                    RaiseItemsChanged(refOldValue, m_refItems);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<IIFWContract>> ItemsChanged;
        protected void RaiseItemsChanged(IFWObservableCollection<IIFWContract> refOldValue, IFWObservableCollection<IIFWContract> refNewValue)
        {
            if (ItemsChanged != null)
                ItemsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IIFWContract>>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Detaches the three handlers from the outgoing collection. It then adds one reference to
        /// each item already in the incoming collection and attaches the handlers. Items added
        /// later get their reference from OnItemAdded instead, so no item is counted twice.
        /// </summary>
        protected virtual void HandleItemsChanged(IFWObservableCollection<IIFWContract> refOldValue, IFWObservableCollection<IIFWContract> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= new EventHandler<IFWGenericEventArgs<object>>(OnItemAdded);
                refOldValue.ItemRemoved -= new EventHandler<IFWGenericEventArgs<object>>(OnItemRemoved);
                refOldValue.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnItemsCollectionChanged);
            }
            if (refNewValue != null)
            {
                foreach (IIFWContract refContract in refNewValue)
                    refContract.AddReference();

                refNewValue.ItemAdded += new EventHandler<IFWGenericEventArgs<object>>(OnItemAdded);
                refNewValue.ItemRemoved += new EventHandler<IFWGenericEventArgs<object>>(OnItemRemoved);
                refNewValue.CollectionChanged += new NotifyCollectionChangedEventHandler(OnItemsCollectionChanged);
            }
        }
        protected virtual bool ValidateItemsChange(IFWObservableCollection<IIFWContract> refOldValue, IFWObservableCollection<IIFWContract> refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        #region IIFWDirectoryContract

        /// <summary>
        /// Backing field for DirectoryExists. It is computed only in HandleSourceChanged, from
        /// Directory.Exists on the source's local path.
        /// </summary>
        protected bool m_bDirectoryExists;

        /// <summary>
        /// Follows the same order as the other setters: hook, notification, event. Here the hook
        /// calls UpdateState, so a flip in existence lets the state machine re-evaluate through
        /// ComputeDesiredState.
        /// </summary>
        [IstarSync(skip = true)]
        public bool DirectoryExists
        {
            get { return m_bDirectoryExists; }
            set
            {
                bool refOldValue = m_bDirectoryExists;
                if (m_bDirectoryExists != value)
                {
                    m_bDirectoryExists = value;
                    HandleDirectoryExistsChanged(refOldValue, m_bDirectoryExists);
                    NotifyPropertyChanged("DirectoryExists");
                    RaiseDirectoryExistsChanged(refOldValue, m_bDirectoryExists);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> DirectoryExistsChanged;

        protected void RaiseDirectoryExistsChanged(bool refOldValue, bool refNewValue)
        {
            if (DirectoryExistsChanged != null)
                DirectoryExistsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
        #endregion
        #endregion

        #endregion

        #region Protected inner members

        #region IIFWContractCollection implementation

        /// <summary>
        /// Reads straight from Items, so it throws if it is called after Dispose has set Items to
        /// null.
        /// </summary>
        public long Count
        {
            get { return Items.Count; }
        }
        /// <summary>
        /// Items are always addressed from index 0, so the window seen by GetData starts at zero.
        /// </summary>
        public long StartIndex
        {
            get { return 0; }
        }
        
        /// <summary>
        /// This and the following events are routed tree events, stored through AddTreeEventHandler
        /// under their static event key rather than as plain delegates.
        /// </summary>
        public event IFWTreeEventHandler<IFWCountChangedEventArgs> CountChanged
        {
            add { AddTreeEventHandler(IFWCountChangedEventArgs.Event, value); }
            remove { RemoveTreeEventHandler(IFWCountChangedEventArgs.Event, value); }
        }
        protected void RaiseCountChanged()
        {
            RaiseEvent(new IFWCountChangedEventArgs(this, Count));
        }
        public event IFWTreeEventHandler<IFWDataAddedEventArgs> DataAdded
        {
            add { AddTreeEventHandler(IFWDataAddedEventArgs.Event, value); }
            remove { RemoveTreeEventHandler(IFWDataAddedEventArgs.Event, value); }
        }
        protected void RaiseDataAdded(long nStartIndex, long nItemsCount)
        {
            RaiseEvent(new IFWDataAddedEventArgs(this, nStartIndex, nItemsCount));
        }
        public event IFWTreeEventHandler<IFWDataRemovedEventArgs> DataRemoved
        {
            add { AddTreeEventHandler(IFWDataRemovedEventArgs.Event, value); }
            remove { RemoveTreeEventHandler(IFWDataRemovedEventArgs.Event, value); }
        }
        protected void RaiseDataRemoved(long nStartIndex, long nItemsCount)
        {
            RaiseEvent(new IFWDataRemovedEventArgs(this, nStartIndex, nItemsCount));
        }
        public event IFWTreeEventHandler<IFWDataResetEventArgs> DataReset
        {
            add { AddTreeEventHandler(IFWDataResetEventArgs.Event, value); }
            remove { RemoveTreeEventHandler(IFWDataResetEventArgs.Event, value); }
        }
        protected void RaiseDataReset()
        {
            RaiseEvent(new IFWDataResetEventArgs(this));
        }

        #endregion

        /// <summary>
        /// Watcher shared through the file-watchers service. It holds one reference that is taken
        /// in AddFileWatcherOnSource and released in DisposeFileWatcher.
        /// </summary>
        protected IFWFileWatcher m_refFileWatcher = null;

        /// <summary>
        /// Keys are normalized with Path.GetFullPath, which lets watcher paths and enumerated paths
        /// match, and it turns a second create for the same path into a no-op.
        /// </summary>
        protected Dictionary<string, IIFWContract> m_mapFilePathToDomainComponent = new Dictionary<string, IIFWContract>();
        /// <summary>
        /// Reverse of the path map. CleanUpAssets uses it to find each item's path key so both maps
        /// can be emptied.
        /// </summary>
        protected Dictionary<IIFWContract, string> m_mapDomainComponentToFileName = new Dictionary<IIFWContract, string>();

        #endregion

        #region Ctor
        /// <summary>
        /// Assigning through the property runs HandleItemsChanged, so the handlers are attached
        /// from the start.
        /// </summary>
        public IFWDirectoryDCVM()
        {
            Items = new IFWObservableCollection<IIFWContract>();
        }
        #endregion

        #region IFWDataVM implementation
        /// <summary>
        /// DirectoryExists is updated before the base handler runs. A relative, non-file or null
        /// URI counts as missing, and a missing directory is logged at low priority. The log
        /// message uses LocalPath for an absolute URI and OriginalString otherwise.
        /// </summary>
        protected override void HandleSourceChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (refNewValue != null && refNewValue.IsAbsoluteUri && refNewValue.IsFile)
            {
                DirectoryExists = Directory.Exists(refNewValue.LocalPath);
            }
            else
            {
                DirectoryExists = false;
            }

            if (!DirectoryExists)
            {
                string strLogMessage = null;
                if (refNewValue != null)
                {
                    strLogMessage = refNewValue.IsAbsoluteUri
                        ? "Directory '" + refNewValue.LocalPath + "' does not exist"
                        : "Directory '" + refNewValue.OriginalString + "' does not exist";
                }
                else
                {
                    strLogMessage = "Undefined value for new directory";
                }
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strLogMessage, IFWLogPriority.Low);
            }

            base.HandleSourceChanged(refOldValue, refNewValue);
        }
        /// <summary>
        /// Rebuilds only when the state changes kind. That covers null to non-null, non-null to
        /// null, or a different state type; a new instance of the same type does nothing. The
        /// watcher is always dropped first, and it is re-created only for the nominal state, after
        /// the list has been rebuilt from disk.
        /// </summary>
        protected override void HandleStateChanged(IFWAbstractStateVM refOldValue, IFWAbstractStateVM refNewValue)
        {
            base.HandleStateChanged(refOldValue, refNewValue);

            if (refOldValue == null && refNewValue != null 
                || refOldValue != null && refNewValue == null 
                || (refOldValue != null && refNewValue != null && refOldValue.GetType() != refNewValue.GetType()))
            {
                DisposeFileWatcher();
                if (refNewValue is IFWNominalStateVM)
                {
                    UpdateAssetsList();
                    AddFileWatcherOnSource();
                }
            }
        }
        /// <summary>
        /// Downgrades an otherwise nominal state to an error state when the directory is missing.
        /// Other states from the base class pass through unchanged.
        /// </summary>
        protected override IFWAbstractStateVM ComputeDesiredState()
        {
            IFWAbstractStateVM refDesiredState = base.ComputeDesiredState();

            if (refDesiredState is IFWNominalStateVM)
            {
                if (false == DirectoryExists)
                    refDesiredState = new IFWErrorStateVM("Directory not found !");
            }

            return refDesiredState;
        }
        #endregion

        #region Handling sensitive properties modifications
        /// <summary>
        /// Hook for the DirectoryExists setter. It asks the state machine to recompute, which can
        /// end up in HandleStateChanged and a rebuild.
        /// </summary>
        protected virtual void HandleDirectoryExistsChanged(bool refOldValue, bool refNewValue)
        {
            UpdateState();
        }
        #endregion

        #region IIFWDirectoryContract implementation
        /// <summary>
        /// Full rescan: clears all items, then resolves every file directly inside the source
        /// directory, without subdirectories. RequestState goes to eRequesting first and becomes
        /// eResolved only if no file set eError along the way. For example, with three files where
        /// the second fails to resolve, two items are added and the state stays eError.
        /// </summary>
        protected void UpdateAssetsList()
        {
            // Clean up previously built assets
            CleanUpAssets();

            // Exit if source directory does not exist
            if (false == DirectoryExists)
                return;

            // Analyse source directory
            string strSourcePath = Source.LocalPath;
            // Set before enumeration so that CreateAssetForFile can mark a failure that the final
            // check below will keep.
            RequestState = IFWRequestorStates.eRequesting;
            DirectoryInfo refSourceDirectory = new DirectoryInfo(strSourcePath);
            // Existence is checked again because the directory can vanish between the
            // DirectoryExists check and the scan.
            if (refSourceDirectory.Exists)
            {
                // Create asset for each file
                foreach (FileInfo refFile in refSourceDirectory.EnumerateFiles())
                {
                    CreateAssetForFile(refFile);
                }
            }
            if (RequestState == IFWRequestorStates.eRequesting)
                RequestState = IFWRequestorStates.eResolved;
        }
        /// <summary>
        /// Overload for directory enumeration; it passes the file's full name to the string
        /// version.
        /// </summary>
        protected void CreateAssetForFile(FileInfo refFile)
        {
            CreateAssetForFile(refFile.FullName);
        }
        /// <summary>
        /// Resolves one file path into a domain component and appends it to Items. A path that is
        /// already mapped, or maps set to null by Dispose, make the call a no-op. It takes the
        /// first compliant resolution only. No resolution, a null result, or a result without a
        /// component sets RequestState to eError, and nothing resets it until UpdateAssetsList runs
        /// again.
        /// </summary>
        protected void CreateAssetForFile(string strFileName)
        {
            string strFilePath = Path.GetFullPath(strFileName);
            if (m_mapFilePathToDomainComponent != null 
                && m_mapDomainComponentToFileName != null 
                && false == m_mapFilePathToDomainComponent.ContainsKey(strFilePath))
            {
                IIFWUriResolver refUriResolver = ServicesLocator.Resolve<IIFWUriResolver>();
                IFWUriResolutionConfiguration refUriResolutionConfiguration = new IFWUriResolutionConfiguration(true, false);
                Uri refFileUri = new Uri(strFilePath);
                var lstResolutions = refUriResolver.GetCompliantResolutions(refFileUri, null, refUriResolutionConfiguration);

                if (lstResolutions != null && lstResolutions.Count > 0)
                {
                    IFWUriResolutionInfos refResolutionInfos = lstResolutions[0];
                    IFWUriResolutionResult refResolutionResult = refUriResolver.Resolve(refResolutionInfos);
                    if (null != refResolutionResult)
                    {
                        if (null != refResolutionResult.DomainComponent)
                        {
                            IIFWContract refDomainComponent = refResolutionResult.DomainComponent;
                            // Both maps and Items are updated together, so RemoveAssetForFile and
                            // CleanUpAssets can find the entry from either side.
                            m_mapFilePathToDomainComponent[strFilePath] = refDomainComponent;
                            m_mapDomainComponentToFileName[refDomainComponent] = strFilePath;
                            Items.Add(refDomainComponent);
                        }
                        else
                        {
                            RequestState = IFWRequestorStates.eError;
                        }
                        // The resolution result is disposed once its component has been taken; the
                        // component itself stays in Items.
                        refResolutionResult.Dispose();
                    }
                    else
                    {
                        RequestState = IFWRequestorStates.eError;
                    }
                }
                else
                {
                    RequestState = IFWRequestorStates.eError;
                }
            }
        }
        /// <summary>
        /// Removes the component mapped to the normalized path from both maps and from Items; the
        /// removal from Items releases its reference through OnItemRemoved. An unknown path, or
        /// maps set to null, make this a no-op.
        /// </summary>
        protected void RemoveAssetForFile(string strFileName)
        {
            string strFilePath = Path.GetFullPath(strFileName);
            if (m_mapFilePathToDomainComponent != null
                && m_mapDomainComponentToFileName != null
                && m_mapFilePathToDomainComponent.ContainsKey(strFilePath))
            {
                IIFWContract refDomainComponent = m_mapFilePathToDomainComponent[strFilePath];
                m_mapDomainComponentToFileName.Remove(refDomainComponent);
                m_mapFilePathToDomainComponent.Remove(strFilePath);
                Items.Remove(refDomainComponent);
            }
        }
        /// <summary>
        /// Removes every item's entries from both maps, then clears Items. It looks up each item in
        /// the reverse map with the indexer, so an item in Items without a map entry makes it throw
        /// KeyNotFoundException.
        /// </summary>
        protected void CleanUpAssets()
        {
            foreach (IIFWContract refDomainComponent in Items)
            {
                string strFileName = m_mapDomainComponentToFileName[refDomainComponent];
                m_mapDomainComponentToFileName.Remove(refDomainComponent);
                m_mapFilePathToDomainComponent.Remove(strFileName);
            }
            if (m_mapFilePathToDomainComponent.Count() != 0
                || m_mapFilePathToDomainComponent.Count() != 0)
            {
                throw new System.Exception("Inconcistancy in IFWDirectoryVM internal maps !");
            }
            Items.Clear();
        }
        #endregion

        #region File watcher management
        /// <summary>
        /// Gets a watcher for the source directory from the service and subscribes to created,
        /// deleted and renamed events. A null source or a missing directory only writes a console
        /// message. Without a services locator or the watcher service, nothing is watched, so the
        /// list changes only on a rescan.
        /// </summary>
        protected void AddFileWatcherOnSource()
        {
            if (Source == null || System.IO.Directory.Exists(Source.IsAbsoluteUri ? Source.LocalPath : Source.OriginalString) == false)
            {
                System.Console.WriteLine("IFWDirectoryRenderer::AddFileWatcher : the source is empty");
            }
            else
            {
                if (ServicesLocator != null && ServicesLocator.HasService<IIFWFileWatchersService>())
                {
                    IIFWFileWatchersService refFileWatchersService = this.ServicesLocator.Resolve<IIFWFileWatchersService>();
                    m_refFileWatcher = refFileWatchersService.GetFileWatcher(Source.IsAbsoluteUri ? Source.LocalPath : Source.OriginalString);
                    m_refFileWatcher.AddReference();
                    m_refFileWatcher.Created += OnFileWatcherCreated;
                    m_refFileWatcher.Deleted += OnFileWatcherDeleted;
                    m_refFileWatcher.Renamed += OnFileWatcherRenamed;
                }
            }
        }

        /// <summary>
        /// Unsubscribes the handlers before releasing the reference and clearing the field, so
        /// calling it twice, or with no watcher, is harmless.
        /// </summary>
        protected void DisposeFileWatcher()
        {
            if (m_refFileWatcher != null)
            {
                m_refFileWatcher.Created -= OnFileWatcherCreated;
                m_refFileWatcher.Deleted -= OnFileWatcherDeleted;
                m_refFileWatcher.Renamed -= OnFileWatcherRenamed;
                m_refFileWatcher.RemoveReference();
                m_refFileWatcher = null;
            }
        }

        /// <summary>
        /// True when the path is not an existing directory and its parent directory equals the
        /// source path as an exact string. For example, with source C:\Assets, the path
        /// C:\Assets\a.png gives C:\Assets and returns true, while C:\Assets\sub\b.png gives
        /// C:\Assets\sub and returns false. A deleted file passes because Directory.Exists is false
        /// for it.
        /// </summary>
        protected bool IsFileInDirectory(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return false;
            else if (Source == null)
                return false;

            System.Uri refUriFromFilePath = new Uri(filePath, UriKind.RelativeOrAbsolute);
            string strLocalDirectoryPath = refUriFromFilePath.IsAbsoluteUri ? refUriFromFilePath.LocalPath : refUriFromFilePath.OriginalString;
            string strLocalSourcePath = Source.IsAbsoluteUri ? Source.LocalPath : Source.OriginalString;

            return false == Directory.Exists(strLocalDirectoryPath)
                && strLocalSourcePath == Path.GetDirectoryName(strLocalDirectoryPath);
        }
        #endregion

        #region File watcher event handling

        /// <summary>
        /// A rename is handled as a create of the new path followed by a remove of the old one.
        /// Both calls are queued at the same dispatcher priority, and each side is checked on its
        /// own, so a file moved into or out of the directory produces only one of the two.
        /// </summary>
        protected void OnFileWatcherRenamed(object sender, RenamedEventArgs e)
        {
            // Work is posted to the WPF application dispatcher rather than run in the watcher
            // callback, so the maps and Items change on the dispatcher thread. The call returns
            // before the asset exists.
            if (IsFileInDirectory(e.FullPath))
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action<string>)CreateAssetForFile, e.FullPath);
            if (IsFileInDirectory(e.OldFullPath))
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action<string>)RemoveAssetForFile, e.OldFullPath);
        }
        /// <summary>
        /// Queues resolution of a newly created file that lies directly in the source directory.
        /// </summary>
        protected void OnFileWatcherCreated(object sender, FileSystemEventArgs e)
        {
            if (IsFileInDirectory(e.FullPath))
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action<string>)CreateAssetForFile, e.FullPath);
        }
        /// <summary>
        /// Queues removal of a deleted file's component. Paths that were never mapped are ignored
        /// later by RemoveAssetForFile.
        /// </summary>
        protected void OnFileWatcherDeleted(object sender, FileSystemEventArgs e)
        {
            if (IsFileInDirectory(e.FullPath))
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action<string>)RemoveAssetForFile, e.FullPath);
        }
        #endregion

        #region Items management and events
        /// <summary>
        /// Adds one reference to each contract added to Items; entries that are not contracts are
        /// ignored.
        /// </summary>
        protected void OnItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            IIFWContract referencable = e.Param as IIFWContract;
            if (referencable == null)
                return;

            referencable.AddReference();
        }

        /// <summary>
        /// Counterpart of OnItemAdded: it releases the reference of a contract that leaves Items.
        /// </summary>
        protected void OnItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            IIFWContract referencable = e.Param as IIFWContract;
            if (referencable == null)
                return;

            referencable.RemoveReference();
        }

        /// <summary>
        /// CountChanged is raised on every change, before the specific event. Add and Remove carry
        /// their starting index and item count. Move, Replace and Reset collapse into a single
        /// DataReset, so listeners must reload in those cases.
        /// </summary>
        protected void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaiseCountChanged();
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                RaiseDataAdded(e.NewStartingIndex, e.NewItems.Count);
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                RaiseDataRemoved(e.OldStartingIndex, e.OldItems.Count);
            }
            else if (e.Action == NotifyCollectionChangedAction.Move
                || e.Action == NotifyCollectionChangedAction.Replace
                || e.Action == NotifyCollectionChangedAction.Reset)
            {
                RaiseDataReset();
            }
        }
        #endregion

        #region IIFWDataContract
        /// <summary>
        /// Synchronous, callback-based read of a window of items. The callback runs before the
        /// method returns, which leaves no pending query for CancelRequest to stop. The end is
        /// clipped to Items.Count: with 5 items, start 3 and count 10, the bound is Min(13, 5) = 5
        /// and indexes 3 and 4 come back. A start of 5 or more reports Failure with a null list,
        /// while a count of 0 with a valid start succeeds with an empty list.
        /// </summary>
        public void GetData(long nQueryId, long nStartIndex, long nItemsCount, DataRetrievedDelegate dlgCallback)
        {
            if (nStartIndex < Items.Count)
            {
                List<IIFWContract> refResultDomainComponentsList = new List<IIFWContract>();
                for(long nCurrentStartIndex = nStartIndex ; nCurrentStartIndex < System.Math.Min( nStartIndex + nItemsCount, Items.Count) ; ++nCurrentStartIndex)
                {
                    refResultDomainComponentsList.Add(Items[(int)nCurrentStartIndex]);
                }
                dlgCallback(nQueryId, GetDataResults.eSuccess, nStartIndex, refResultDomainComponentsList);
            }
            else 
            {
                dlgCallback(nQueryId, GetDataResults.Failure, nStartIndex, null);
            }
        }
        /// <summary>
        /// Same clipping as the callback overload, but it returns the list directly, and null when
        /// the start is past the end.
        /// </summary>
        public List<IIFWContract> GetData(long nStartIndex, long nItemsCount)
        {
            if (nStartIndex < Items.Count)
            {
                List<IIFWContract> refResultDomainComponentsList = new List<IIFWContract>();
                for (long nCurrentStartIndex = nStartIndex; nCurrentStartIndex < System.Math.Min(nStartIndex + nItemsCount, Items.Count); ++nCurrentStartIndex)
                {
                    refResultDomainComponentsList.Add(Items[(int)nCurrentStartIndex]);
                }
                return refResultDomainComponentsList;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Reads a single item through GetData. Both an out-of-range index and an empty result come
        /// back as null.
        /// </summary>
        public object GetItemAt(long nIndex)
        {
            List<IIFWContract> lstItems = GetData(nIndex, 1);
            return lstItems != null ? lstItems.FirstOrDefault() : null;
        }
        /// <summary>
        /// Left empty; GetData has already answered by the time a query id exists.
        /// </summary>
        public void CancelRequest(long nQueryId)
        {
        }
        #endregion

        #region Disposable implementation
        /// <summary>
        /// Stops watching first, so no new dispatcher work is queued. It then clears and nulls
        /// Items, which detaches the collection handlers through the setter, and nulls both maps.
        /// With the maps gone, already queued create or remove calls return without touching Items.
        /// </summary>
        public override void Dispose()
        {
            DisposeFileWatcher();
            if (Items != null)
            {
                Items.Clear();
                Items = null;
            }
            if (m_mapFilePathToDomainComponent != null)
            {
                m_mapFilePathToDomainComponent.Clear();
                m_mapFilePathToDomainComponent = null;
            }
            if (m_mapDomainComponentToFileName != null)
            {
                m_mapDomainComponentToFileName.Clear();
                m_mapDomainComponentToFileName = null;
            }
            base.Dispose();
        }
        #endregion
    }
}

/*
 * Keeps a library of DesignResourceDefinition wrappers in step with the resource models of the
 * open presentation. It also adds, imports, deduplicates and removes the files behind those
 * models. The presentation service's parsed event runs Initialize, which reloads and purges the
 * persisted deletion queue, wraps every model, then follows the model collection, a file watcher
 * and tree changes; the cleared event undoes this. New paths pass a name-and-size duplicate check
 * that can ask the user to replace or duplicate. PSD files go through node.exe in a temporary
 * folder, and their PNG output becomes data-URI resources. Removed files are only queued, in
 * memory and on disk, and deleted at the next purge.
 */
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Librairies;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Services.Services.ResourcesLibrary.Utils; 
using SellaNex.Controls.Helpers.Image;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common;
using SellaNex.Network;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.FileWatcher;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Threading;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Properties;


namespace SellaNex.Composer.Services
{
    /// <summary>
    /// Implements IResourcesLibraryService over the presentation exposed by IPresentationService.
    /// Most of the state below belongs to the open presentation and is rebuilt by Initialize after
    /// each parse.
    /// </summary>
    public class ResourcesLibraryService : IFWDisposableObject, IResourcesLibraryService
    {
        /// <summary>
        /// File name of the deletion queue. Initialize and ChangeProjectLocation join it to the
        /// absolute resources folder to form m_strSerializePath, so the queue lives inside the
        /// project's resources folder.
        /// </summary>
        private const string c_FILES_TO_REMOVE = "toBeRemoved.txt";

        #region Fields

        private List<DesignResourceFamily> m_refResourceKindList = new List<DesignResourceFamily>();
        /// <summary>
        /// Absolute paths queued for deletion, kept alongside m_refObjectToSerialize, which holds
        /// the same entries with their resource keys and is written to disk after each change.
        /// CheckForUndoResourceRemoval searches this list to bring a file back when a removed
        /// resource reappears, and the marking methods lock on it.
        /// </summary>
        private List<string> m_refResourceToRemove = new List<string>();

        /// <summary>
        /// Importer script, runtime executable and per-import temporary output folder.
        /// PreparePhotoshopImporting fills all three, and ImportFromPhotoshop returns an empty list
        /// without launching anything while any of them is still empty.
        /// </summary>
        private string m_strLaunchJSPath = string.Empty;
        private string m_strNodeJSProcessPath = string.Empty;
        private string m_strTemporaryPhotoshopDirectoryPath = string.Empty;

        /// <summary>
        /// True when the current PSD import must go into a newly created, uniquely named folder.
        /// PreparePhotoshopImporting sets it from the duplicate check, and ImportFromPhotoshop
        /// clears it once it has made that folder.
        /// </summary>
        private bool m_bIsFirstPhotoshopImport = true;
        /// <summary>
        /// Folder that holds the resources of an earlier import of the same PSD (same name and
        /// size), found by PreparePhotoshopImporting. The re-import branch of ImportFromPhotoshop
        /// writes into it and then empties it.
        /// </summary>
        private string m_strExistingPhotoshopFolder = string.Empty;

        /// <summary>
        /// Set while a background refresh is queued by AddPendingRefreshAction. Further tree change
        /// notifications are dropped until the queued action has run and cleared it.
        /// </summary>
        private bool m_bIsRefreshPending;

        private IPresentationService refPresentationService;

        /// <summary>
        /// Resolved at the end of Initialize. The embed failure path of AddResource and
        /// RaiseCopyFailed both report through it, so they expect Initialize to have run.
        /// </summary>
        private IFileExceptionService m_refFileExceptionSvc;
        /// <summary>
        /// The serializer writes m_refObjectToSerialize, the persisted form of the deletion queue,
        /// to m_strSerializePath. Entries carry a key and an absolute path and are removed by key,
        /// and every change is written straight back to the file.
        /// </summary>
        private Serializer m_refSerializer;
        private ObjectToSerialize m_refObjectToSerialize;
        private string m_strSerializePath;
        /// <summary>
        /// Guard that makes DeleteUnusedResources return at once when it is entered again before an
        /// earlier call has finished.
        /// </summary>
        private bool IsProcessing;

        /// <summary>
        /// Collects the importer's standard output lines that carry a "Warning: " prefix, gathered
        /// by OnConsoleOutputDataReceived as a dash list. The exit code 1 messages include this
        /// text when it is not empty.
        /// </summary>
        private string strPhotoshopErrorDetails = string.Empty;
        /// <summary>
        /// Progress dialog for the running PSD import. It is null when the services locator has no
        /// waiting dialog service; progress lines are then still parsed but not shown.
        /// </summary>
        private IWaitingDialogService m_refWaitingService;

        /// <summary>
        /// Side outputs of RetrieveExistingResourceForInfos: whether the requested name collided
        /// with an existing one, the first same-named wrapper (the target of a Replace choice) and,
        /// for PSD names, the wrapper whose Photoshop extension matched. Callers reset them before
        /// each lookup because the lookup only ever sets them.
        /// </summary>
        private bool m_bIsNameResourceExisting = false;
        private DesignResourceDefinition m_refResourceToReplace = null;
        private DesignResourceDefinition m_refPhotoshopResourceToReplace = null;
        /// <summary>
        /// Set by DuplicateResource just before it re-enters AddResource or AddIconResource. The
        /// nested GetExistingResource then skips the replace-or-duplicate dialog once and clears
        /// the flag.
        /// </summary>
        private bool bForceAddResource = false;
        /// <summary>
        /// Mode of the current PSD import, chosen in PreparePhotoshopImporting.
        /// AddPhotoshopResources resets both flags when it finishes, so each mode lasts for a
        /// single import.
        /// </summary>
        private bool m_refIsPhotoshopReplacing = false;
        private bool m_refIsPhotoshopDuplicating = false;
        /// <summary>
        /// Name, byte size and UTC write time of the PSD being imported. These values are stored on
        /// each generated resource as the composer extension named Photoshop, so later imports can
        /// recognise the document.
        /// </summary>
        private PhotoshopExtensionInfos m_refPhotoshopExtensionInfos = null;
        /// <summary>
        /// Non-fatal outcome of an exit code 1 import. AddPhotoshopResources shows it after the
        /// progress dialog closes and then clears it.
        /// </summary>
        private PhotoshopImporterException m_refPhotoshopImporterWarning = null;

        #endregion

        #region Events
        public event System.EventHandler ResourcesChanged;
        /// <summary>
        /// Raised for model collection changes (deferred on the UI dispatcher when one exists) and
        /// for every StatusChanged of a wrapped resource.
        /// </summary>
        public void raiseResourcesChanged()
        {
            if (ResourcesChanged != null)
            {
                ResourcesChanged(this, new EventArgs());
            }           
        }

        /// <summary>
        /// Reports a copy failure through the file exception service that Initialize resolves.
        /// </summary>
        public void RaiseCopyFailed(Exception e)
        {            
             m_refFileExceptionSvc.InformFileError("Unable to add resource", e as SystemException);           
        }

        public event System.EventHandler CleanUnusedContentEvent;
        /// <summary>
        /// Lets callers ask listeners to clean unused content. The service only raises this event;
        /// it never handles it itself.
        /// </summary>
        public void RaiseCleanUnusedContent()
        {
            if (CleanUnusedContentEvent != null)
            {
                CleanUnusedContentEvent(this, new EventArgs());
            }
        }
        #endregion events

        #region Properties

		/// <summary>
		/// Replacing the collection moves the ItemAdded and ItemRemoved handlers from the old
		/// collection to the new one. Every wrapper therefore gets AddReference when it enters and
		/// RemoveReference when it leaves. Assigning the instance already held does nothing.
		/// </summary>
		public IFWObservableCollection<DesignResourceDefinition> Resources
        {
            get { return m_lstResources; }
            set
            {
                if (value != m_lstResources)
                {
                    if (m_lstResources != null)
                    {
                        m_lstResources.ItemAdded -= new EventHandler<IFWGenericEventArgs<object>>(OnResourcesItemAdded);
                        m_lstResources.ItemRemoved -= new EventHandler<IFWGenericEventArgs<object>>(OnResourcesItemRemoved);
                    }

                    m_lstResources = value;

                    if (m_lstResources != null)
                    {
                        m_lstResources.ItemAdded += new EventHandler<IFWGenericEventArgs<object>>(OnResourcesItemAdded);
                        m_lstResources.ItemRemoved += new EventHandler<IFWGenericEventArgs<object>>(OnResourcesItemRemoved);
                    }
                }
            }
        }

        /// <summary>
        /// Every collaborating service is resolved through this locator at call time rather than
        /// being cached, except the presentation service and the file exception service.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; set; }

        /// <summary>
        /// Manage the behavior at document opening.
        /// If AutoEmbed true, the referenced resources in document are embedded automatically.
        /// Other case, is the responsibility of the manipulated.
        /// </summary>
        public bool AutoEmbed
        {
            get {
                // Backed by m_refAutoEmbed, which starts true and changes only through the private
                // setter. Models that arrive after Initialize are therefore embedded unless they
                // already use a local URI.
                return m_refAutoEmbed;
            }
            private set
            {
                m_refAutoEmbed = value;
            }
        }

        /// <summary>
        /// Gets/sets for the watcher. Alerts for create, modify & delete file in directory.
        /// </summary>
        protected IFWFileWatcher Watcher
        {
            get
            {
                return m_refWatcher;
            }

            set
            {
                // The change goes through ValidateWatcherChange first and then through
                // HandleWatcherChanged, which detaches and releases the old watcher before
                // attaching the new one. Assigning null just releases the current watcher.
                IFWFileWatcher refOldValue = m_refWatcher;
                if (ValidateWatcherChange(refOldValue, value))
                {
                    m_refWatcher = value;
                    HandleWatcherChanged(refOldValue, m_refWatcher);
                }
            }
        }

        #endregion

        #region Constructor & destructor

        /// <summary>
        /// Creates an empty library and hooks the presentation service: ParsedEvent runs Initialize
        /// and ClearedEvent runs Clear. The library therefore fills only after a presentation is
        /// parsed. IPresentationService must already be registered, since it is resolved and used
        /// here at once.
        /// </summary>
        public ResourcesLibraryService(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;

            Resources = new IFWObservableCollection<DesignResourceDefinition>();            

            refPresentationService = ServicesLocator.Resolve<IPresentationService>();
            refPresentationService.ParsedEvent += OnPresentationService_ParsedEvent;
            refPresentationService.ClearedEvent += OnPresentationService_ClearedEvent;         
            m_refSerializer = new Serializer();
            m_refObjectToSerialize = new ObjectToSerialize();
        }

        /// <summary>
        /// Handles deletions under the watched resources folder. If the deleted entry's name,
        /// relative to the watched folder, starts with the local directory name of any known
        /// family, every resource is refreshed synchronously on the UI dispatcher. Example: with a
        /// family folder F, deleting F\a.png triggers the refresh, while deleting a root file with
        /// another name does not. Exceptions are caught here and go no further.
        /// </summary>
        private void OnWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            try
            {
                var resourceFamilyLibrary = ServicesLocator.Resolve<IResourceFamilyLibrary>();
                bool exist = false;
                foreach (var designResourceFamily in resourceFamilyLibrary.ListAvailableResourceFamily())
                {
                    if (e.Name.StartsWith(designResourceFamily.LocalDirectoryName))
                    {
                        exist = true;
                    }
                }
                    
                // Without a running Application there is no dispatcher, so no refresh happens.
                if (exist && Application.Current != null && Application.Current.Dispatcher != null)
                {
                    Dispatcher dispatcher = Application.Current.Dispatcher;

                    dispatcher.Invoke(new Action(() =>
                    {
                        RefrechResource();
                    }));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Refreshes a snapshot taken with ToList, so the loop never enumerates the live collection
        /// while refreshes run.
        /// </summary>
        private void RefrechResource()
        {
            if(m_lstResources != null)
            {
                m_lstResources.ToList().ForEach(x => { x.Refresh();});
            }
        }

        /// <summary>
        /// Pairs with UpdateResourcesStatus. After Clear, the tree change handlers it attached are
        /// removed, so the next Initialize can attach them again without adding a second
        /// subscription.
        /// </summary>
        private void OnPresentationService_ClearedEvent(object sender, EventArgs e)
        {
            Clear();

            // These handlers are attached only when an Application exists, and removing a handler
            // that was never attached has no effect.
            refPresentationService.PresentationModel.ModelCollectionItemAdded -= PresentationModel_ModelCollectionItemAdded;
            refPresentationService.PresentationModel.ModelCollectionItemRemoved -= PresentationModel_ModelCollectionItemRemoved;
        }

        /// <summary>
        /// Rebuilds the library for the presentation that has just been parsed.
        /// </summary>
        protected void OnPresentationService_ParsedEvent(object sender, EventArgs e)
        {
            Initialize();
        }
        #endregion constructor

        #region Public Methods


        /// <summary>
        /// 1) Call refresh on every resource in m_lstResources to ensure the actual state of resources in the Resource Library.
        /// 2) If the application who launch the service has an UI, subscribe to the ItemAdded and ItemRemoved of ModelCollectionItemOf Resources.
        /// </summary>
        protected void UpdateResourcesStatus()
        {
            foreach (DesignResourceDefinition refResource in Resources)
            {
                refResource.Refresh();
            }

            //Subscribe ItemAdded and ItemRemoved of ModelCollectionItemOf Resources.
            if(Application.Current != null)
            {
                // Attached only when an Application exists, because both handlers queue their work
                // on Application.Current.Dispatcher.
                refPresentationService.PresentationModel.ModelCollectionItemAdded += PresentationModel_ModelCollectionItemAdded;
                refPresentationService.PresentationModel.ModelCollectionItemRemoved += PresentationModel_ModelCollectionItemRemoved;
            }
        }

        /// <summary>
        /// On a tree removal only resources still marked IsReferenced are refreshed, while an
        /// addition refreshes every resource. In both cases the work is coalesced through
        /// AddPendingRefreshAction.
        /// </summary>
        private void PresentationModel_ModelCollectionItemRemoved(SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel refSource, SellaNex.Presentation.Model.Common.ModelCollectionItemRemovedEventArgs refArgs)
        {
            AddPendingRefreshAction(() =>
            {          
                foreach (DesignResourceDefinition refResource in m_lstResources.Where(res => res.IsReferenced))
                {
                    refResource.Refresh();
                }            
            });
        }

        private void PresentationModel_ModelCollectionItemAdded(SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel refSource, SellaNex.Presentation.Model.Common.ModelCollectionItemAddedEventArgs refArgs)
        {
            AddPendingRefreshAction(() =>
            {
                foreach (DesignResourceDefinition refResource in m_lstResources)
                {
                    refResource.Refresh();
                }
            });
        }

        /// <summary>
        /// Coalesces bursts of tree changes into one refresh at Background priority. The first call
        /// sets the flag and queues its action with a flag reset appended to it. Every call made
        /// before that action runs is dropped, along with its own action. Example: pasting ten
        /// elements raises ten additions but runs only one refresh. If a removal comes first in the
        /// burst, its referenced-only refresh is the one that runs. Application.Current must be
        /// non-null here.
        /// </summary>
        private void AddPendingRefreshAction(Action action)
        {
            if (!m_bIsRefreshPending)
            {
                m_bIsRefreshPending = true;

                // Appending to the delegate makes the reset run after the refresh, on the
                // dispatcher, so the first change after the refresh queues a new one.
                action += () => m_bIsRefreshPending = false;

                Application.Current.Dispatcher.BeginInvoke(action, DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Mirrors the presentation's resource model collection into Resources. Added models are
        /// wrapped, and they are embedded only when AutoEmbed is on and their value is not a local
        /// URI; removed models lose their wrapper. Other actions, such as reset, replace or move,
        /// change nothing here but still raise ResourcesChanged.
        /// </summary>
        private void ModelResources_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (Resources == null)
                Resources = new IFWObservableCollection<DesignResourceDefinition>();

            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                // Each new item is cast to ResourceModel, so the collection is expected to hold
                // nothing else.
                foreach (ResourceModel refResourceModel in e.NewItems)
                {
                    if(refResourceModel.DefaultValue is LocalUriValueModel)
                        AddResource(refResourceModel, false);
                    else
                        AddResource(refResourceModel, AutoEmbed);
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (ResourceModel refResourceModel in e.OldItems)
                {
                    RemoveResource(refResourceModel);
                }
            }

            // With a UI, the event is queued at Background priority, so listeners see the library
            // after the current dispatcher work has finished. Without a UI it fires at once.
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke(
                              new Action(() =>
                              {
                                  raiseResourcesChanged();
                              }),
                           System.Windows.Threading.DispatcherPriority.Background);
            }
            else
            {
                raiseResourcesChanged();
            }
        }

        /// <summary>
        /// Finds the wrapper by model reference. StatusChanged is detached before removal so the
        /// dropped wrapper no longer raises ResourcesChanged. A model that never got a wrapper,
        /// such as a "photoshop" typed model, is only logged.
        /// </summary>
        private void RemoveResource(ResourceModel refResourceModel)
        {

            DesignResourceDefinition resourceToDelete = Resources.Where(resource => resource.Model == refResourceModel).FirstOrDefault();

            if (resourceToDelete != null)
            {
                resourceToDelete.StatusChanged -= resource_StatusChanged;
                Resources.Remove(resourceToDelete);                
            }
            else
            {
                IFWLoggerHelper.WriteGeneralEntry(this.ServicesLocator, "Unable to find the resource " + refResourceModel.Key + " to remove it", IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// Used by Initialize to wrap the models already present. Nothing is embedded at that
        /// point, whatever AutoEmbed says.
        /// </summary>
        private void AddResource(ResourceModel refResourceModel)
        {
            AddResource(refResourceModel, false); //refresh or initialize (the boolean is for autoembed)
        }

        /// <summary>
        /// Wraps a model in a DesignResourceDefinition and adds it to Resources. Only models of
        /// type "uri" (in any case) whose value is a local, explicit or data URI are accepted.
        /// Everything else, including the "photoshop" models built by
        /// AddPhotoshopAsBackgroundResource, is skipped without notice.
        /// </summary>
        private void AddResource(ResourceModel refResourceModel, bool Embed)
        {
            //Remove resources like PSD
            if (refResourceModel.Type.ToLowerInvariant() != "uri")
                return;

            // The accepted value types are exactly the three URI forms that AreDirectoriesTheSame
            // and the PSD code also read paths from.
            if (refResourceModel.DefaultValue is LocalUriValueModel || refResourceModel.DefaultValue is ExplicitUriValueModel || refResourceModel.DefaultValue is DataUriValueModel)
            {
                DesignResourceDefinition refNewResource = new DesignResourceDefinition(ServicesLocator, refResourceModel);

                // Subscribed before CheckForUndoResourceRemoval and Embed, so any status change
                // they cause already raises ResourcesChanged.
                refNewResource.StatusChanged += new IFWPropertyChangedEventHandler<ResourceDefinitionStatus>(resource_StatusChanged);

                // Runs before the wrapper joins Resources. A file queued for deletion by an
                // earlier removal is therefore taken off the queue, and moved back if needed,
                // before anything uses the wrapper.
                CheckForUndoResourceRemoval(refNewResource);
                
                // Data URI values are never embedded, and local URIs already arrive with Embed
                // false from ModelResources_CollectionChanged. Example: an explicit URI model
                // added while AutoEmbed is on is embedded, while a data URI model is added as it
                // is.
                if (Embed && ! refResourceModel.DefaultValue.GetType().Equals(typeof(DataUriValueModel))) //embed only the resources coming from the external folder! if its already embedded, no need to embed
                {
                    try
                    {
                        refNewResource.Embed(true);                       
                    }
                    catch (IOException ex)
                    {
                        // On an IO or access failure, the wrapper is unsubscribed and dropped
                        // without joining Resources, and the user is told through the file
                        // exception service. The model itself stays in the presentation.
                        refNewResource.StatusChanged -= new IFWPropertyChangedEventHandler<ResourceDefinitionStatus>(resource_StatusChanged);
                        m_refFileExceptionSvc.InformFileError("Unable to add resource", ex);
                        return;
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        refNewResource.StatusChanged -= new IFWPropertyChangedEventHandler<ResourceDefinitionStatus>(resource_StatusChanged);
                        m_refFileExceptionSvc.InformFileError("Unable to add resource", ex);
                        return;
                    }
                }

                Resources.Add(refNewResource);
            }
        }

        /// <summary>
        /// Undoes a pending deletion when a resource comes back. If the resource's exact local path
        /// is queued, the entry leaves both queues and the file stays where it is. Otherwise, for a
        /// resource with a model, the queue is searched for a path containing the file name without
        /// extension whose file has the model's Length. That file leaves the queue and is moved
        /// back to the resource's path.
        /// </summary>
        private void CheckForUndoResourceRemoval(DesignResourceDefinition resource)
        {
            if (resource.Source != null && m_refResourceToRemove.Contains(resource.Source.LocalPath))
            {
                m_refResourceToRemove.Remove(resource.Source.LocalPath);
                // Entries in the serialized queue are removed by resource key, so this works only
                // when the key matches the one used when the entry was marked.
                m_refObjectToSerialize.Remove(resource.Key);
                try
                {
                    m_refSerializer.SerializeObject(m_strSerializePath, m_refObjectToSerialize);
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Error removing" + m_strSerializePath, ex, IFWLogPriority.High);
                }
            }
            //if a file have been removed and its DesignResourceDefinition is still in the resources model.
            else if (resource.Source != null && resource.Model != null)
            {
                // Takes the first match in queue order. Example: for photo.jpg with Length 2048, a
                // queued C:\Res\old_photo.jpg of 2048 bytes matches, while one of 1000 bytes is
                // passed over.
                string sourcePath = String.Empty;
                string fileName = Path.GetFileNameWithoutExtension(resource.Source.LocalPath);

                //Check the first of the remove entries.
                foreach (var path in m_refResourceToRemove)
                {
                    if (path.Contains(fileName))
                    {
                        if (File.Exists(path))
                        {
                            FileInfo info = new FileInfo(path);
                            if (info != null && info.Length == resource.Model.Length)
                            {
                                //Same size
                                sourcePath = path;
                                break;
                            }
                        }
                    }
                }

                // An empty sourcePath means no queued file matched by name and size, so nothing
                // changes.
                if (!String.IsNullOrEmpty(sourcePath))
                {
                    m_refResourceToRemove.Remove(sourcePath);
                    m_refObjectToSerialize.Remove(resource.Key);
                    try
                    {
                        m_refSerializer.SerializeObject(m_strSerializePath, m_refObjectToSerialize);
                    }
                    catch (Exception ex)
                    {
                        IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Error removing" + m_strSerializePath, ex, IFWLogPriority.High);
                    }
                    //Check if the ressource exist in the resources folder, else we need to move back the resource.
                    try
                    {
                        // When the original path is taken again, the file returns under a unique
                        // name such as photo_1.jpg, and ContentFinalize points the resource at
                        // that new path.
                        string destinationPath = resource.Source.LocalPath;
                        bool bIsRenaming = false;
                        if (File.Exists(destinationPath))
                        {
                            bIsRenaming = true;
                            destinationPath = MakeUniqueFilePath(resource.Source.LocalPath);
                        }
                        if (this.ServicesLocator != null && this.ServicesLocator.HasService<IPresentationService>())
                        {
                            string strProjectResourceFolder = this.ServicesLocator.Resolve<IPresentationService>().PresentationFolders.GetAbsoluteResourcesFolder();
                            string strProjectExportAssetFolder = this.ServicesLocator.Resolve<IPresentationService>().PresentationFolders.GetAbsoluteExternalAssetsFolder();
                            // The move happens only when both paths lie inside the project
                            // resources folder and the destination is not inside the external
                            // assets folder. Otherwise the entry is still dequeued, but the file
                            // stays where it is.
                            if (IFWFileHelper.IsPathIncluded(strProjectResourceFolder, sourcePath) && IFWFileHelper.IsPathIncluded(strProjectResourceFolder, destinationPath) && !IFWFileHelper.IsPathIncluded(strProjectExportAssetFolder, destinationPath))
                            {
                                File.Move(sourcePath, destinationPath);
                                if (bIsRenaming)
                                {
                                    resource.ContentFinalize(destinationPath, null);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Error while trying to undo resource removal: " + resource.Source.LocalPath + ". ", ex, IFWLogPriority.High);
                    }
                }
            }
        }
		
        /// <summary>
        /// Duplicate check shared by AddResource and AddIconResource. It returns the existing model
        /// when RetrieveExistingResourceForInfos finds the same content, so the caller reuses that
        /// model. When only the name collides, it shows the replace-or-duplicate dialog and sets
        /// bShouldContinue to false, which makes the dialog's result final. With bForceAddResource
        /// set, the collision is ignored once, and null with bShouldContinue true lets the caller
        /// add a new model.
        /// </summary>
        private ResourceModel GetExistingResource(string path, long refFileLength, bool bIsDirectory, out bool bShouldContinue, bool bIsIconResource = false)
        {
            bShouldContinue = true;
            // Reset here because RetrieveExistingResourceForInfos only sets these values and never
            // clears them.
            m_bIsNameResourceExisting = false;
            m_refResourceToReplace = null;

            ResourceModel refReturnedModel = RetrieveExistingResourceForInfos(path, refFileLength, bIsDirectory);
            if (refReturnedModel != null)
            {
                return refReturnedModel;
            }

            // A name collision alone is not enough: a same-named wrapper with a model must also
            // have been found to act as the Replace target.
            if (m_bIsNameResourceExisting && m_refResourceToReplace != null)
            {
                if (!bForceAddResource)
                {
                    m_bIsNameResourceExisting = false;
                    bShouldContinue = false;
                    return ShowReplaceDuplicatePopup(path, bIsIconResource);
                }
                else
                    bForceAddResource = false;
            }
            return null;
        }

        /// <summary>
        /// Any status change of a wrapped resource is reported as a library change.
        /// </summary>
        private void resource_StatusChanged(object sender, IFWPropertyChangedEventArgs<ResourceDefinitionStatus> args)
        {
            raiseResourcesChanged();
        }

        /// <summary>
        /// Registers a PSD file itself as a "photoshop" resource model whose data URI is relative
        /// to the project. The relative path starts where PhotoshopRootFolder first appears in the
        /// full path, with backslashes turned into slashes. A path that does not contain that root
        /// returns null and adds nothing. Example: with root PS, C:\Proj\Res\PS\Logo\bg.psd gives
        /// PS/Logo/bg.psd and the name bg.
        /// </summary>
        private ResourceModel AddPhotoshopAsBackgroundResource(string strPhotoshopFilePath)
        {
            if (string.IsNullOrEmpty(strPhotoshopFilePath)) return null;

            string newKey = string.Format("{0}", Guid.NewGuid().ToString());

            // A fresh GUID key is checked against Resources before use. Any missing part of the
            // presentation service also leads to null.
            if (Resources.Where(resource => resource.Key == newKey).ToList().Count == 0 && refPresentationService != null && refPresentationService.PresentationModel != null && refPresentationService.PresentationModel.Resources != null && refPresentationService.PresentationFolders != null)
            {
                string strPictureRelativePath = "";
                string strPhotoshopRootFolder = refPresentationService.PresentationFolders.PhotoshopRootFolder;
                
                if (strPhotoshopFilePath.Contains(strPhotoshopRootFolder))
                {
                    strPictureRelativePath = strPhotoshopFilePath.Substring(strPhotoshopFilePath.IndexOf(strPhotoshopRootFolder));
                }

                if (!string.IsNullOrEmpty(strPictureRelativePath))
                {
                    ResourceModel refNewResource = new ResourceModel()
                    {
                        Key = newKey,
                        Type = "photoshop",
                        DefaultValue = new DataUriValueModel() { ServicesLocator = this.ServicesLocator, DataRelativePath = strPictureRelativePath.Replace("\\","/") },
                        Name = Path.GetFileNameWithoutExtension(strPictureRelativePath)
                    };

                    if (File.Exists(strPhotoshopFilePath))
                    {
                        FileInfo info = new FileInfo(strPhotoshopFilePath);
                        refNewResource.Length = info.Length;
                        refNewResource.LastModificationDate = info.LastWriteTimeUtc;
                    }
                    // Added straight to the presentation's collection. Since its type is not
                    // "uri", ModelResources_CollectionChanged never wraps it into Resources.
                    refPresentationService.PresentationModel.Resources.Add(refNewResource);
                    return refNewResource;
                }
            }

            return null;
        }
		
        /// <summary>
        /// Runs the external importer on a PSD, copies the output into the project's PSD folder and
        /// returns the destination paths of the PNG files only. It runs on a worker task started by
        /// AddPhotoshopResources, after PreparePhotoshopImporting has set the paths and the import
        /// mode. Every failure surfaces as a PhotoshopImporterException, which
        /// OnAsynchronousAddResourcesException displays.
        /// </summary>
        private List<string> ImportFromPhotoshop(string strOriginalPSDPath)
        {
            if (string.IsNullOrEmpty(m_strNodeJSProcessPath) || string.IsNullOrEmpty(m_strLaunchJSPath) || string.IsNullOrEmpty(m_strTemporaryPhotoshopDirectoryPath))
            {
                return new List<string>();
            }

            List<string> importedFilesPath = new List<string>();
            List<string> importedFilesPathResult = new List<string>();

            // The script, the PSD (-f) and the output folder (-d) are each quoted so paths with
            // spaces stay single arguments. The executable's own folder is the working directory,
            // and both output streams are redirected.
            Process pProcess = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = m_strNodeJSProcessPath,
                    Arguments = "\"" + m_strLaunchJSPath + "\" -f \"" + strOriginalPSDPath + "\" -d \"" + m_strTemporaryPhotoshopDirectoryPath + "\" -th false",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WorkingDirectory = Path.GetDirectoryName(m_strNodeJSProcessPath),
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };

            strPhotoshopErrorDetails = string.Empty;
            m_refPhotoshopImporterWarning = null;
            // Standard output is read asynchronously for progress and warnings, while standard
            // error is read to the end on this thread. Reading it before WaitForExit keeps a full
            // error pipe from stalling the child process.
            pProcess.OutputDataReceived += OnConsoleOutputDataReceived;
            pProcess.Start();
            pProcess.BeginOutputReadLine();
            var errors = pProcess.StandardError.ReadToEnd();
            pProcess.WaitForExit();
            // Any text on standard error counts as failure, whatever the exit code. Only an empty
            // error stream lets the exit code decide.
            if (string.IsNullOrEmpty(errors))
            {
                // ManagePhotoshopImporterErrors either returns the files in the temp folder or
                // throws.
                var resultsImported = ManagePhotoshopImporterErrors(pProcess.ExitCode, m_strTemporaryPhotoshopDirectoryPath, strOriginalPSDPath);
                if (resultsImported != null && resultsImported.Count > 0)
                { 
                    // A successful import is reported with code 0 and the PSD path. Failures below
                    // are reported with -1 and the error text.
                    ServicesLocator.Resolve<IIFSClientService>().SendReport("PHOTOSHOP", 0, strOriginalPSDPath);
                    importedFilesPath = resultsImported;
                }
                else
                    return new List<string>();
            }
            else
            {
                ServicesLocator.Resolve<IIFSClientService>().SendReport("PHOTOSHOP", -1, errors);
                // Out-of-memory output gets a size-specific message, and any other error text gets
                // the generic retry message. Both are logged first.
                if(errors.Contains("process out of memory"))
                {
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Unable to import Photoshop file from " + strOriginalPSDPath + ". " + errors, IFWLogPriority.High);
                    throw new PhotoshopImporterException()
                    {
                        Title = "Unsuccessful Photoshop Document Import",
                        Message = "The file you are trying to import is too big to be imported. For guidance, see [url=http://support.example/kb/how-to/import-photoshop-files]our Knowledge Base[/url].",
                        Icon = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                        Details = null,
                        Actions = new MessageBoxAction[] { MessageBoxAction.OK }
                    }; 
                }

                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Unable to import Photoshop file from " + strOriginalPSDPath + ". " + errors, IFWLogPriority.High);
                throw new PhotoshopImporterException()
                {
                    Title = "Unsuccessful Photoshop Document Import",
                    Message = "Unable to import the Photoshop file. Please try again.",
                    Icon = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                    Details = null,
                    Actions = new MessageBoxAction[] { MessageBoxAction.OK }
                };
            }

            // Ensures the project's PSD folder exists before a subfolder for this document is
            // chosen below.
            string strComposerRootFolder = refPresentationService.PresentationFolders.GetAbsoluteResourcesFolder();
            string strPhotoshopFolder = refPresentationService.PresentationFolders.GetAbsolutePhotoshopFolder();
            if (!Directory.Exists(strPhotoshopFolder))
            {
                Directory.CreateDirectory(strPhotoshopFolder);
            }

            FileInfo info = new FileInfo(strOriginalPSDPath);
            string psdName = Path.GetFileNameWithoutExtension(info.Name);
            // Chooses the destination folder by import mode. A first import (a new PSD, or
            // Duplicate chosen) gets a fresh folder named after the PSD and numbered if taken,
            // e.g. Logo and then Logo_1. Replace uses the folder named after the PSD, or the
            // folder of a resource generated from a PSD of the same name. A re-import of the same
            // PSD uses the existing folder found by PreparePhotoshopImporting when it differs.
            if (m_bIsFirstPhotoshopImport)
            {
                m_bIsFirstPhotoshopImport = false;
                DirectoryInfo photoshopDir = MakeUniqueFolder(strPhotoshopFolder, psdName);
                strPhotoshopFolder = photoshopDir.FullName;
                if (!Directory.Exists(strPhotoshopFolder))
                {
                    Directory.CreateDirectory(strPhotoshopFolder);
                }
                if (m_refIsPhotoshopDuplicating)
                {
                    // When duplicating, the numbered folder name becomes the document name. A
                    // second Logo.psd is then recorded as Logo_1.psd in the extension and counts
                    // as a separate document in later checks.
                    psdName = photoshopDir.Name;
                }
                m_refPhotoshopExtensionInfos.Name = psdName + info.Extension;
            }
            else if(m_refIsPhotoshopReplacing)
            {
                strPhotoshopFolder = Path.Combine(strPhotoshopFolder, psdName);
                if (!Directory.Exists(strPhotoshopFolder))
                {
                    Directory.CreateDirectory(strPhotoshopFolder);
                }
                // Replace mode stamps the new PSD size and write time onto the Photoshop extension
                // of every resource made from a PSD of this name. It creates the Length and
                // LastModificationDate attributes if they are missing, so the next import of this
                // file matches by size.
                foreach (var resource in Resources)
                {
                    if(resource.Model!=null)
                    {
                        ComposerExtensionModel ext = resource.Model.ComposerExtensions.Where(extension => extension.Name == "Photoshop").FirstOrDefault();
                        if(ext !=null && ext.Value.Equals(m_refPhotoshopExtensionInfos.Name))
                        {
                            string strHoldResourceFolder = Path.GetDirectoryName(resource.Source.LocalPath);
                            if (resource.Source != null && IFWFileHelper.IsPathIncluded(strComposerRootFolder, resource.Source.LocalPath) && !string.IsNullOrEmpty(strHoldResourceFolder) && strPhotoshopFolder != strHoldResourceFolder)
                            {
                                // Follows an existing resource into its own folder when that
                                // folder lies inside the resources folder, so replaced layers land
                                // beside the files they replace.
                                strPhotoshopFolder = strHoldResourceFolder;
                            }

                            ComplexExtensionAttributeModel lengthExtensionAttribute = ext.ComplexAttributes.Where(extension => extension.Key == "Length").FirstOrDefault();
                            if (lengthExtensionAttribute != null)
                            {
                                lengthExtensionAttribute.Value = m_refPhotoshopExtensionInfos.Length.ToString();
                            }
                            else
                            {
                                ext.ComplexAttributes.Add(new ComplexExtensionAttributeModel()
                                {
                                     Key = "Length",
                                     Value = m_refPhotoshopExtensionInfos.Length.ToString()
                                });
                            }

                            ComplexExtensionAttributeModel lastModificationExtensionAttribute = ext.ComplexAttributes.Where(extension => extension.Key == "LastModificationDate").FirstOrDefault();
                            if (lastModificationExtensionAttribute != null)
                            {
                                lastModificationExtensionAttribute.Value = m_refPhotoshopExtensionInfos.LastModificationDate.ToString();
                            }
                            else
                            {
                                ext.ComplexAttributes.Add(new ComplexExtensionAttributeModel()
                                {
                                    Key = "LastModificationDate",
                                    Value = m_refPhotoshopExtensionInfos.LastModificationDate.ToString()
                                });
                            }
                        }
                    }
                }
            }
            else
            {
                strPhotoshopFolder = Path.Combine(strPhotoshopFolder, psdName);
                if (!string.IsNullOrEmpty(m_strExistingPhotoshopFolder) && strPhotoshopFolder != m_strExistingPhotoshopFolder)
                {
                    strPhotoshopFolder = m_strExistingPhotoshopFolder;
                    m_strExistingPhotoshopFolder = string.Empty;
                }
            }

            // Copies every file the importer left in the temp folder, not only PNGs, overwriting
            // any existing file. Only PNG destinations are returned. A failure on one file is
            // ignored and the loop moves on.
            if (importedFilesPath != null && importedFilesPath.Count > 0)
            {
                foreach (string imagePath in importedFilesPath)
                {
                    string fileName = Path.GetFileNameWithoutExtension(imagePath);
                    string extension = Path.GetExtension(imagePath);
                    string strDestinationFilePath = Path.Combine(strPhotoshopFolder, fileName + extension);
                    try
                    {

                        // When a PNG being replaced already exists, the old file is first moved
                        // aside under a temporary name, e.g. layer.png becomes layer_$!1.png. The
                        // resource whose data path equals the new file's relative path then drops
                        // its dependencies and has the moved-aside file queued for deletion under
                        // its key. Finally the new file is copied in and the image cache entry for
                        // its URI is refreshed.
                        if (strDestinationFilePath.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase) && File.Exists(strDestinationFilePath) && m_refIsPhotoshopReplacing)
                        {
                            string strRenamedFilePath = MakeTemporaryUniqueFilePath(strDestinationFilePath);
                            // Both paths must stay inside the chosen PSD folder. Otherwise this
                            // file is neither moved nor copied.
                            if (IFWFileHelper.IsPathIncluded(strPhotoshopFolder, strDestinationFilePath) && IFWFileHelper.IsPathIncluded(strPhotoshopFolder, strRenamedFilePath))
                            {
                                File.Move(strDestinationFilePath, strRenamedFilePath);
                                DesignResourceDefinition refResourceToRefresh = null;
                                foreach (var resource in Resources)
                                {
                                    if (resource.Model != null && resource.Model.DefaultValue is DataUriValueModel && strDestinationFilePath.Contains(strComposerRootFolder))
                                    {
                                        string refResourcePath = (resource.Model.DefaultValue as DataUriValueModel).DataRelativePath;
                                        string resourceImagePath = "";
                                        string strPhotoshopRootFolder = refPresentationService.PresentationFolders.PhotoshopRootFolder;
                                        if (strDestinationFilePath.Contains(strPhotoshopRootFolder))
                                        {
                                            resourceImagePath = strDestinationFilePath.Substring(strDestinationFilePath.IndexOf(strPhotoshopRootFolder));
                                            resourceImagePath = resourceImagePath.Replace("\\", "/");
                                        }

                                        // Matching is by exact relative path with forward slashes,
                                        // the same form AddPhotoshopResources stores in
                                        // DataRelativePath. If several resources match, the last
                                        // one wins.
                                        if (refResourcePath == resourceImagePath)
                                        {
                                            refResourceToRefresh = resource;
                                        }
                                    }
                                }
                                if (refResourceToRefresh != null)
                                {
                                    refResourceToRefresh.Model.Dependencies.Clear();
                                    MarkResourceRemoved(new Uri(strRenamedFilePath), refResourceToRefresh.Key);
                                }
                                // Copied only after the old file has moved aside, so the overwrite
                                // never touches the file still queued for deletion.
                                File.Copy(imagePath, strDestinationFilePath, true);
                                IFWImagesManager.Singleton.ForceRefreshImage(new Uri(strDestinationFilePath));
                            }
                        }
                        else
                        {
                            File.Copy(imagePath, strDestinationFilePath, true);
                        }
                        if (strDestinationFilePath.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase))
                        {
                            importedFilesPathResult.Add(strDestinationFilePath);
                        }
                    }
                    catch { /*Nothing to do, just continue*/ }
                }
            }

            return importedFilesPathResult;
        }

        /// <summary>
        /// Maps the importer's exit code either to the list of files in the temp output folder or
        /// to a PhotoshopImporterException with a user message, and logs each failure. Code 0
        /// succeeds when at least one PNG exists. Code 1 also succeeds with a PNG but records a
        /// warning. Codes 0 or 1 without a PNG, code 2, codes -1 to -8 and any other value throw.
        /// The PNG listing runs first, so the folder must exist.
        /// </summary>
        private List<string> ManagePhotoshopImporterErrors(int nImporterExitCode, string strPhotoshopImportFolder, string strOriginalPSDPath)
        {
            List<string> importedFilesPath = new List<string>();

            string[] temprorayImportedPNGFiles = Directory.GetFiles(strPhotoshopImportFolder, "*.png");
            switch (nImporterExitCode)
            {
                // Every case returns or throws, so no case falls through to the next.
                case 2:
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Photoshop Importer error 2:  One or more images have not been generated; " + strOriginalPSDPath + ".", IFWLogPriority.High);
                    throw new PhotoshopImporterException()
                    {
                        Title = "Unsuccessful Photoshop Document Import",
                        Message = "The import process failed to work successfully. Please try again. If it still doesn't work, [url=http://support.example/discussions]contact our Technical Support team[/url].",
                        Icon = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                        Details = null,
                        Actions = new MessageBoxAction[] { MessageBoxAction.OK }
                    };
                case 1:
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Photoshop Importer error 1:  Generated images can have errors comparing to the Photoshop file; " + strOriginalPSDPath + ". Details: " + strPhotoshopErrorDetails + ". ", IFWLogPriority.High);
                    // With code 1 and some output, every file in the folder is returned, and the
                    // warning waits in m_refPhotoshopImporterWarning until AddPhotoshopResources
                    // shows it after the import. Gathered warning lines are added to the text when
                    // there are any. Without any PNG, code 1 throws instead.
                    if (temprorayImportedPNGFiles != null && temprorayImportedPNGFiles.Count() > 0)
                    {
                        var importedFiles = Directory.GetFiles(strPhotoshopImportFolder);
                        foreach (var file in importedFiles)
                        {
                            importedFilesPath.Add(file);
                        }
                        if (string.IsNullOrEmpty(strPhotoshopErrorDetails))
                        {
                            m_refPhotoshopImporterWarning = new PhotoshopImporterException()
                            {
                                Title = "Unsuccessful Photoshop Document Import",
                                Message = "One or more layers in your Photoshop document included unsupported effects.\n\nThe original document was untouched, visit [url=http://support.example/kb/how-to/import-photoshop-files]our Knowledge Base[/url] for more details.",
                                Icon = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/warning.png",
                                Details = null,
                                Actions = new MessageBoxAction[] { MessageBoxAction.OK }
                            };
                        }
                        else
                        {
                            m_refPhotoshopImporterWarning = new PhotoshopImporterException()
                            {
                                Title = "Unsuccessful Photoshop Document Import",
                                Message = "One or more layers in your Photoshop document included unsupported effects.\n\n" + strPhotoshopErrorDetails + "\n\nThe original document was untouched, visit [url=http://support.example/kb/how-to/import-photoshop-files]our Knowledge Base[/url] for more details.",
                                Icon = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/warning.png",
                                Details = null,
                                Actions = new MessageBoxAction[] { MessageBoxAction.OK }
                            };
                        }

                        return importedFilesPath;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(strPhotoshopErrorDetails))
                        {
                            throw new PhotoshopImporterException()
                            {
                                Title = "Unsuccessful Photoshop Document Import",
                                Message = "The import process failed due to unsupported effects applied to layers.\n\nPlease visit [url=http://support.example/kb/how-to/import-photoshop-files]our Knowledge Base[/url] for guidance.",
                                Icon = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                                Details = null,
                                Actions = new MessageBoxAction[] { MessageBoxAction.OK }
                            };
                        }
                        else
                        {
                            throw new PhotoshopImporterException()
                            {
                                Title = "Unsuccessful Photoshop Document Import",
                                Message = "The import process failed due to unsupported effects applied to layers.\n\n" + strPhotoshopErrorDetails + "\n\nPlease visit [url=http://support.example/kb/how-to/import-photoshop-files]our Knowledge Base[/url] for guidance.",
                                Icon = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                                Details = null,
                                Actions = new MessageBoxAction[] { MessageBoxAction.OK }
                            };
                        }
                    }
                case 0:
                    // Code 0 without any PNG is treated as a document with no layers marked for
                    // export, and the message asks for layer names that end in .png.
                    if (temprorayImportedPNGFiles != null && temprorayImportedPNGFiles.Count() > 0)
                    {
                        var importedFiles = Directory.GetFiles(strPhotoshopImportFolder);
                        foreach (var file in importedFiles)
                        {
                            importedFilesPath.Add(file);
                        }
                        return importedFilesPath;
                    }
                    else
                    {
                        IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Photoshop Importer error 0:  No image has been generated; " + strOriginalPSDPath + ".", IFWLogPriority.High);
                        throw new PhotoshopImporterException()
                        {
                            Title = "Unsuccessful Photoshop Document Import",
                            Message = "Could not find any tagged layer or group in the Photoshop Document. Please update the name of layers you want to import with the \".png\" extension.\n\nSee [url=http://support.example/kb/how-to/import-photoshop-files]this article[/url] for more details.",
                            Icon = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/warning.png",
                            Details = null,
                            Actions = new MessageBoxAction[] { MessageBoxAction.OK }
                        };
                    }
                case -1:
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Photoshop Importer error -1:  Unknown error; " + strOriginalPSDPath + ".", IFWLogPriority.High);
                    throw new PhotoshopImporterException()
                    {
                        Title = "Unsuccessful Photoshop Document Import",
                        Message = "Unable to import the Photoshop file. Please try again.",
                        Icon = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                        Details = null,
                        Actions = new MessageBoxAction[] { MessageBoxAction.OK }
                    };
                case -2:
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Photoshop Importer error -2:  Incorrect arguments to the Photoshop Importer process; " + strOriginalPSDPath + ".", IFWLogPriority.High);
                    throw new PhotoshopImporterException()
                    {
                        Title = "Unsuccessful Photoshop Document Import",
                        Message = "Arguments passed to the Photoshop Document Importer tool appear to be incorrect. Please [url=http://support.example/discussions]contact our Technical Support team[/url].",
                        Icon = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                        Details = null,
                        Actions = new MessageBoxAction[] { MessageBoxAction.OK }
                    };
                case -3:
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Photoshop Importer error -3:  Could not access the file path; " + strOriginalPSDPath + ".", IFWLogPriority.High);
                    throw new PhotoshopImporterException()
                    {
                        Title = "Unsuccessful Photoshop Document Import",
                        Message = "Access was denied for the file: " + strOriginalPSDPath + ". Please ensure the file and file location are not locked and then try again.",
                        Icon = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                        Details = null,
                        Actions = new MessageBoxAction[] { MessageBoxAction.OK }
                    };
                case -4:
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Photoshop Importer error -4:  File doesn't have the right format; " + strOriginalPSDPath + ".", IFWLogPriority.High);
                    throw new PhotoshopImporterException()
                    {
                        Title = "Unsuccessful Photoshop Document Import",
                        Message = "Looks like you're trying to import something other than a Photoshop document. Please try again.",
                        Icon = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                        Details = null,
                        Actions = new MessageBoxAction[] { MessageBoxAction.OK }
                    };
                case -5:
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Photoshop Importer error -5:  Unvalid .psd file; " + strOriginalPSDPath + ".", IFWLogPriority.High);
                    throw new PhotoshopImporterException()
                    {
                        Title = "Unsuccessful Photoshop Document Import",
                        Message = "The file you are trying to import is not a valid Photoshop document. Please try again.\nIf you continue to have problems, [url=http://support.example/discussions]contact our Technical Support team[/url].",
                        Icon = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                        Details = null,
                        Actions = new MessageBoxAction[] { MessageBoxAction.OK }
                    };
                case -6:
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Photoshop Importer error -6:  The Photoshop Importer tool can't read the file; " + strOriginalPSDPath + ".", IFWLogPriority.High);
                    throw new PhotoshopImporterException()
                    {
                        Title = "Unsuccessful Photoshop Document Import",
                        Message = "The file you are trying to import can't be read. It's probably because one or more layers/groups have an excessive size. Please [url=http://support.example/discussions]contact Technical Support[/url] for assistance.",
                        Icon = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                        Details = null,
                        Actions = new MessageBoxAction[] { MessageBoxAction.OK }
                    };
                case -7:
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Photoshop Importer error -7:  The file contains color types that the Photoshop Importer tool doesn't support; " + strOriginalPSDPath + ".", IFWLogPriority.High);
                    throw new PhotoshopImporterException()
                    {
                        Title = "Unsuccessful Photoshop Document Import",
                        Message = "The Photoshop file contains unsupported color types. Please visit [url=http://support.example/kb/how-to/import-photoshop-files]our Knowledge Base[/url] for guidance.",
                        Icon = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                        Details = null,
                        Actions = new MessageBoxAction[] { MessageBoxAction.OK }
                    };
                case -8:
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Photoshop Importer error -8:  The file contains image data compressed in a way that the the Photoshop Importer tool doesn't support; " + strOriginalPSDPath + ".", IFWLogPriority.High);
                    throw new PhotoshopImporterException()
                    {
                        Title = "Unsuccessful Photoshop Document Import",
                        Message = "The Photoshop file contains image data using an unsupported compression algorithm. Please visit our [url=http://support.example/kb/how-to/import-photoshop-files]our Knowledge Base[/url] for guidance.",
                        Icon = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                        Details = null,
                        Actions = new MessageBoxAction[] { MessageBoxAction.OK }
                    };
                default:
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Photoshop Importer unknown error: " + strOriginalPSDPath + ".", IFWLogPriority.High);
                    throw new PhotoshopImporterException()
                    {
                        Title = "Unsuccessful Photoshop Document Import",
                        Message = "Unable to import the Photoshop file. Please try again.",
                        Icon = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                        Details = null,
                        Actions = new MessageBoxAction[] { MessageBoxAction.OK }
                    };
            }
        }

        /// <summary>
        /// Creates an unique folder if it already exists
        /// </summary>
        /// <param name="strDestinationFolder"></param>
        /// <param name="strFolderName"></param>
        /// <returns>Folder's name</returns>
        protected DirectoryInfo MakeUniqueFolder(string strDestinationFolder, string strFolderName)
        {
            // Returns the first free name among Name, Name_1, Name_2 and so on, without creating
            // it; callers create the folder. Example: if Logo and Logo_1 exist, the result is
            // Logo_2.
            string destinationFolder = Path.Combine(strDestinationFolder, strFolderName);
            int i = 1;
            while (true)
            {
                if (!Directory.Exists(destinationFolder))
                {
                    return new DirectoryInfo(destinationFolder);
                }
                destinationFolder = Path.Combine(strDestinationFolder, strFolderName + "_" + i);
                ++i;
            }
        }

        /// <summary>
        /// Parses the importer's standard output lines as they arrive on the process's reader
        /// thread. "Percent: 42" sets the progress dialog to 42, and a non-numeric value is
        /// ignored. "Warning: x" followed by "Warning: y" builds "- x\n- y" in
        /// strPhotoshopErrorDetails. Other lines, including the null that ends the stream, are
        /// ignored.
        /// </summary>
        private void OnConsoleOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            int nPourcent = -1;
            if (!string.IsNullOrEmpty(e.Data) && e.Data.StartsWith("Percent: "))
            {
                string strPourcent = e.Data.Replace("Percent: ", "");
                if (int.TryParse(strPourcent, out nPourcent) && m_refWaitingService != null)
                {
                    m_refWaitingService.SetProgress(nPourcent);
                }
            }
            else if (!string.IsNullOrEmpty(e.Data) && e.Data.StartsWith("Warning: "))
            {
                string strPsWarning = e.Data.Replace("Warning: ", "");
                if (string.IsNullOrEmpty(strPhotoshopErrorDetails))
                {
                    strPhotoshopErrorDetails = "- " + strPsWarning;
                }
                else
                {
                    strPhotoshopErrorDetails += "\n- " + strPsWarning;
                }
            }
        }

        /// <summary>
        /// Continuation for faulted import tasks. The task's AggregateException is unwrapped to its
        /// inner exception. A PhotoshopImporterException is shown with its own title, message, icon
        /// and actions, and anything else with a generic failure message. The dialog goes through
        /// Application.Current.Dispatcher because the continuation can run off the UI thread. The
        /// full exception is logged in both cases.
        /// </summary>
        protected void OnAsynchronousAddResourcesException(System.Threading.Tasks.Task task)
        {
            if (task == null) return;

            if(task.IsFaulted)
            {
                // InnerException holds only the first inner exception; the import task runs a
                // single delegate, so there is one.
                if(task.Exception!=null && task.Exception.InnerException is PhotoshopImporterException)
                {
                    PhotoshopImporterException refPhotoshopImporterException = task.Exception.InnerException as PhotoshopImporterException;

                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        if(this.ServicesLocator.HasService<IDialogService>())
                        {
                            this.ServicesLocator.Resolve<IDialogService>().ShowMessageBox(refPhotoshopImporterException.Title, refPhotoshopImporterException.Message, refPhotoshopImporterException.Icon, refPhotoshopImporterException.Details, refPhotoshopImporterException.Actions);
                        }
                    }));
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        if (this.ServicesLocator.HasService<IDialogService>())
                        {
                            this.ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Unsuccessful Photoshop Document Import", "Unable to import the Photoshop file. Please try again.", "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", null, new MessageBoxAction[] { MessageBoxAction.OK });
                        }
                    }));
                }

                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Unable to import Photoshop file. Exception: " + task.Exception, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Function called before a synchronous photoshop import.
        /// </summary>
        /// <param name="strOriginalPSDPath"></param>
        /// <returns>
        /// False if something goes wrong. Thus the process to import photoshop has to be stopped.
        /// </returns>
        private bool PreparePhotoshopImporting(string strOriginalPSDPath)
        {
            // Resets the mode, so every import starts as a first import unless the duplicate check
            // below decides otherwise.
            m_bIsFirstPhotoshopImport = true;
            m_refIsPhotoshopDuplicating = false;

            #region SearchExistingResourceForPsd
            FileInfo info = new FileInfo(strOriginalPSDPath);
            string psdName = Path.GetFileNameWithoutExtension(info.Name);
            string composerRootFolder = refPresentationService.PresentationFolders.GetAbsoluteResourcesFolder();
            m_refPhotoshopExtensionInfos = new PhotoshopExtensionInfos()
            {
                Name = psdName + info.Extension,
                Length = info.Length,
                LastModificationDate = info.LastWriteTimeUtc
            };

            m_bIsNameResourceExisting = false;
            m_strExistingPhotoshopFolder = string.Empty;
            m_refPhotoshopResourceToReplace = null;

            // This lookup has three outcomes. A match on both name and size means a re-import into
            // the folder of the matching resource, when that folder is inside the resources
            // folder. A matching name with different content lets the user pick Replace, Duplicate
            // or Cancel. No match means a first import into a new folder.
            ResourceModel refReturnedModel = RetrieveExistingResourceForInfos(strOriginalPSDPath, info.Length, false);
            if (refReturnedModel != null)
            {
                m_bIsFirstPhotoshopImport = false;
                var resourceCorresponding = GetResourceByModel(refReturnedModel);
                if(resourceCorresponding != null)
                {
                    if(resourceCorresponding.Source != null && IFWFileHelper.IsPathIncluded(composerRootFolder, resourceCorresponding.Source.LocalPath))
                    {
                        // Remembered for ImportFromPhotoshop and for the folder seeding below.
                        m_strExistingPhotoshopFolder = Path.GetDirectoryName(resourceCorresponding.Source.LocalPath);
                    }
                }
            }
            else if (m_bIsNameResourceExisting)
            {
                m_bIsNameResourceExisting = false;

                bool bHasBeenCanceled = false;
                // The dialog's actions set the flags. ShowMessageBox must have run the chosen
                // action by the time it returns, since bHasBeenCanceled is read right after the
                // call. Cancel is the default action.
                this.ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Import Warning – Duplicate File", "A Photoshop document with the same name already exists in your experience. How would you like to proceed?", "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/question.png", null, new MessageBoxAction[] {
                    new MessageBoxAction()
                    {
                        DisplayName = "Replace",
                        Name = "ReplaceResource",
                        Action = delegate() {
                            m_refIsPhotoshopReplacing = true;
                            m_bIsFirstPhotoshopImport = false;
                            return true;
                        }
                    },
                    new MessageBoxAction()
                    {
                        DisplayName = "Duplicate",
                        Name = "DuplicateResource",
                        Action = delegate() {
                            m_bIsFirstPhotoshopImport = true;
                            m_refIsPhotoshopDuplicating = true;
                            return true;
                        }
                    },
                    new MessageBoxAction() {
                        Name = "CancelImport",
                        DisplayName = "Cancel Import",
                        IsDefaultAction = true,
                        Action = delegate()
                        {
                            bHasBeenCanceled = true;
                            return true;
                        }
                    }
                });
                if (bHasBeenCanceled)
                {
                    return false;
                }
            }
            else
            {
                m_bIsFirstPhotoshopImport = true;
            }
            #endregion

            // The importer script is expected in a PhotoshopImporter folder next to the entry
            // assembly, and node.exe directly beside the assembly. If either is missing, the user
            // is told and the import stops.
            m_strLaunchJSPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "PhotoshopImporter", "launch.js");
            if (!File.Exists(m_strLaunchJSPath))
            {
                this.ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Unsuccessful Photoshop Document Import", "The Photoshop importer could not be launched.\nPlease [url=http://support.example/discussions]contact Technical Support[/url] for assistance.", "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", null, new MessageBoxAction[] { MessageBoxAction.OK });
                IFWLoggerHelper.WriteErrorEntry(null, "Can't find photoshop importer process launch.js : '" + m_strLaunchJSPath + "'.", IFWLogPriority.High);
                return false;
            }
            m_strNodeJSProcessPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "node.exe");
            if (!File.Exists(m_strNodeJSProcessPath))
            {
                this.ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Unsuccessful Photoshop Document Import", "The Photoshop importer could not be launched.\nPlease [url=http://support.example/discussions]contact Technical Support[/url] for assistance.", "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", null, new MessageBoxAction[] { MessageBoxAction.OK });
                IFWLoggerHelper.WriteErrorEntry(null, "Can't find node.exe process : '" + m_strNodeJSProcessPath + "'.", IFWLogPriority.High);
                return false;
            }
            // Each import writes into its own numbered subfolder of the session temp folder, e.g.
            // Logo and then Logo_1 for a second import of Logo.psd in the same session.
            var strUserTempFolder = IFWFileHelper.GetSessionTempDirectory("Photoshop");
            DirectoryInfo importDirectory = MakeUniqueFolder(strUserTempFolder, psdName);
            m_strTemporaryPhotoshopDirectoryPath = importDirectory.FullName;
            if (!Directory.Exists(m_strTemporaryPhotoshopDirectoryPath))
            {
                Directory.CreateDirectory(m_strTemporaryPhotoshopDirectoryPath);
            }

            //Synchronize folders
            if(m_bIsFirstPhotoshopImport)
            {
                // A first import, including Duplicate, has no existing folder to seed.
                return true;
            }
            else
            {
                // The folder choice mirrors ImportFromPhotoshop. The known existing folder wins.
                // Otherwise, for Replace, the folder of the PSD resource to replace is used when
                // it lies inside the resources folder. Otherwise the default folder named after
                // the PSD is used.
                string strPhotoshopFolder = refPresentationService.PresentationFolders.GetAbsolutePhotoshopFolder();
                strPhotoshopFolder = Path.Combine(strPhotoshopFolder, psdName);
                if (!string.IsNullOrEmpty(m_strExistingPhotoshopFolder) && strPhotoshopFolder != m_strExistingPhotoshopFolder)
                {
                    strPhotoshopFolder = m_strExistingPhotoshopFolder;
                }
                else if (m_refIsPhotoshopReplacing || m_refIsPhotoshopDuplicating)
                {
                    if (m_refPhotoshopResourceToReplace != null && m_refPhotoshopResourceToReplace.Source != null && IFWFileHelper.IsPathIncluded(composerRootFolder, m_refPhotoshopResourceToReplace.Source.LocalPath))
                    {
                        string strHoldResourceFolder = Path.GetDirectoryName(m_refPhotoshopResourceToReplace.Source.LocalPath);
                        if (!string.IsNullOrEmpty(strHoldResourceFolder) && strPhotoshopFolder != strHoldResourceFolder)
                        {
                            strPhotoshopFolder = strHoldResourceFolder;
                        }
                        m_refPhotoshopResourceToReplace = null;
                    }
                }

                if (!Directory.Exists(strPhotoshopFolder))
                {
                    Directory.CreateDirectory(strPhotoshopFolder);
                }
                else
                {
                    // The files already in the document's project folder are copied into the temp
                    // output folder. Existing names are not overwritten and failures are skipped.
                    // ManagePhotoshopImporterErrors then lists these files along with the
                    // importer's new output.
                    string[] temprorayImportedFiles = Directory.GetFiles(strPhotoshopFolder);
                    foreach (var file in temprorayImportedFiles)
                    {
                        try
                        {
                            string strFileName = Path.GetFileName(file);
                            string strDestinationPath = Path.Combine(m_strTemporaryPhotoshopDirectoryPath, strFileName);
                            File.Copy(file, strDestinationPath);
                        }
                        catch { }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Looks for a resource that already holds the same content as strPath and returns its
        /// model, or null. As side effects, it sets m_bIsNameResourceExisting on any name
        /// collision, m_refResourceToReplace to the first same-named wrapper, and
        /// m_refPhotoshopResourceToReplace for PSD collisions. It returns null at once for an empty
        /// path or an empty library.
        /// </summary>
        private ResourceModel RetrieveExistingResourceForInfos(string strPath, long refFileLength, bool bIsDirectory)
        {
            if (!string.IsNullOrEmpty(strPath) && Resources != null && (Resources != null && Resources.Count > 0))
            {
                string fileName = Path.GetFileName(strPath);
                // A directory path that ends in a separator has no file name, so its last folder
                // name is used instead. A file path without a name returns null.
                if (string.IsNullOrEmpty(fileName))
                {
                    if (bIsDirectory)
                    {
                        fileName = Path.GetFileName(Path.GetDirectoryName(strPath));
                        if (string.IsNullOrEmpty(fileName))
                            return null;
                    }
                    else
                        return null;
                }

                List<string> fileNamesWithoutExt = new List<string>();

                var listFileNameExisting = new List<string>();
                var listDirNameExisting = new List<string>();
                var listDeepZoomImageNameExisting = new List<string>();

                // Names are compared ignoring case: ordinary files by their name without
                // extension, and directories and deep zoom images by their whole name.
                listFileNameExisting = Resources.Where(resource => resource.Family != null && resource.Family.Name != "Directory" && resource.Family.Name != "Deep Zoom image" && resource.Name != null && Path.GetFileNameWithoutExtension(resource.Name) !=null ).Select(resource => Path.GetFileNameWithoutExtension(resource.Name).ToLowerInvariant()).ToList();
                listDirNameExisting = Resources.Where(resource => resource.Family != null && resource.Family.Name == "Directory" && resource.Name != null).Select(resource => resource.Name.ToLowerInvariant()).ToList();
                listDeepZoomImageNameExisting = Resources.Where(resource => resource.Family != null && resource.Family.Name == "Deep Zoom image" && resource.Name != null).Select(resource => resource.Name.ToLowerInvariant()).ToList();

                fileNamesWithoutExt.AddRange(listFileNameExisting);
                fileNamesWithoutExt.AddRange(listDirNameExisting);
                fileNamesWithoutExt.AddRange(listDeepZoomImageNameExisting);


                string fileNameToTest = string.Empty;
                string strFileExtension = string.Empty;                    

                if (!bIsDirectory)
                {
                    fileNameToTest = Path.GetFileNameWithoutExtension(fileName);
                    strFileExtension = Path.GetExtension(fileName);
                }
                else
                {
                    fileNameToTest = fileName;
                    strFileExtension = "";
                }

                List<string> fileAlreadyAdded = new List<string>();

                // Walks the chain of numbered names. For photo.jpg, with photo and photo_1 taken,
                // it tests photo, then photo_1, then photo_2, which is free. That leaves
                // fileAlreadyAdded holding photo and photo_1 as candidates that may hold the same
                // content.
                int i = 1;
                //Rename the resource if resource name already used.
                while (fileNamesWithoutExt.Contains(fileNameToTest.ToLowerInvariant()))
                {
                    m_bIsNameResourceExisting = true;
                    fileAlreadyAdded.Add(fileNameToTest);
                    if (!bIsDirectory)
                    {
                        fileNameToTest = Path.GetFileNameWithoutExtension(fileName) + "_" + i;
                    }
                    else
                    {
                        fileNameToTest = fileName + "_" + i;
                    }
                    ++i;
                }

                // For each candidate name plus the new file's extension, the first wrapper with a
                // model becomes the Replace target. A wrapper whose model Length equals
                // refFileLength is returned; for a directory, the same file set also counts.
                // Example: a 2048-byte photo.jpg, checked against photo.jpg of 3000 bytes and
                // photo_1.jpg of 2048 bytes, returns the photo_1.jpg model.
                foreach (var name in fileAlreadyAdded)
                {
                    List<DesignResourceDefinition> resourcesFileNameAlreadyUsed = Resources.Where(resource => resource.Name !=null && resource.Name.Equals(name + strFileExtension,StringComparison.InvariantCultureIgnoreCase)).ToList();
                    if (resourcesFileNameAlreadyUsed != null && resourcesFileNameAlreadyUsed.Count > 0)
                    {
                        foreach (var resource in resourcesFileNameAlreadyUsed)
                        {
                            if (resource != null && resource.Model != null)
                            {
                                if (m_refResourceToReplace == null)
                                {
                                    m_refResourceToReplace = resource;
                                }

                                if (resource.Model.Length == refFileLength)
                                {
                                    //Same size, same name, same resources.
                                    return resource.Model;
                                }
                                else if (bIsDirectory && resource.Family != null && resource.Family.Name == "Directory" && resource.Model.Dependencies != null && AreDirectoriesTheSame(strPath, resource.Model))
                                {
                                    //Same directory but another files are included
                                    return resource.Model;
                                }
                            }
                        }
                        continue;
                    }

                    // Deep zoom files (ending in xml or dzi) are named without an extension in the
                    // library. When no name-plus-extension match exists, the bare name is tried
                    // against deep zoom resources.
                    if (s_rexDeepZoomFilter.Match(strPath).Success)
                    {
                        List<DesignResourceDefinition> resourcesDeepZoomNameAlreadyUsed = Resources.Where(resource => resource.Family != null && resource.Family.Name=="Deep Zoom image" && resource.Name != null && resource.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)).ToList();
                        if (resourcesDeepZoomNameAlreadyUsed != null && resourcesDeepZoomNameAlreadyUsed.Count > 0)
                        {
                            var deepZoomResource = resourcesDeepZoomNameAlreadyUsed.FirstOrDefault();
                            if (deepZoomResource != null && deepZoomResource.Model != null)
                            {
                                if (m_refResourceToReplace == null)
                                {
                                    m_refResourceToReplace = deepZoomResource;
                                }

                                if (deepZoomResource.Model.Length == refFileLength)
                                {
                                    //Same image deep zoom ! 
                                    return deepZoomResource.Model;
                                }
                            }
                        }
                    }
                }

                // PSD files are also compared with the original document names stored in Photoshop
                // composer extensions, since the document itself is not a library resource. A
                // colliding name whose extension has a Length attribute equal to the file size
                // returns the model that carries that extension.
                if (strPath.EndsWith(".psd",StringComparison.InvariantCultureIgnoreCase) && refPresentationService != null && refPresentationService.PresentationModel != null && refPresentationService.PresentationModel.Resources != null && refPresentationService.PresentationModel.Resources.Count > 0)
                {
                    List<string> listPsdFileNamesExisting = new List<string>();
                    foreach (ResourceModel existingExtension in refPresentationService.PresentationModel.Resources)
                    {
                        ComposerExtensionModel photoshopExtension = existingExtension.ComposerExtensions.Where(extension => extension.Name == "Photoshop").FirstOrDefault();
                        if (photoshopExtension != null)
                        {
                            string strOriginalFileName = Path.GetFileNameWithoutExtension(photoshopExtension.Value);
                            if (strOriginalFileName != null && !listPsdFileNamesExisting.Contains(strOriginalFileName.ToLowerInvariant()))
                            {
                                listPsdFileNamesExisting.Add(strOriginalFileName.ToLowerInvariant());
                            }
                        }
                    }

                    List<string> alreadyExistingNameList = new List<string>();
                    fileNameToTest = Path.GetFileNameWithoutExtension(fileName);

                    i = 1;
                    //Rename the resource if resource name already used.
                    while (listPsdFileNamesExisting.Contains(fileNameToTest.ToLowerInvariant()))
                    {
                        m_bIsNameResourceExisting = true;
                        alreadyExistingNameList.Add(fileNameToTest);
                        fileNameToTest = Path.GetFileNameWithoutExtension(fileName) + "_" + i;
                        ++i;
                    }

                    foreach (string name in alreadyExistingNameList)
                    {
                        foreach (ResourceModel existingExtension in refPresentationService.PresentationModel.Resources)
                        {
                            ComposerExtensionModel photoshopExtension = existingExtension.ComposerExtensions.Where(extension => extension.Name == "Photoshop").FirstOrDefault();
                            if (photoshopExtension != null)
                            {
                                if (name.Equals(Path.GetFileNameWithoutExtension(photoshopExtension.Value), StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // The extension's wrapper becomes the PSD Replace target only
                                    // when no library wrapper was found as a target by name.
                                    if (m_refResourceToReplace == null)
                                    {
                                        var resourceRelativeToExistingExtension = GetResourceByModel(existingExtension);
                                        m_refPhotoshopResourceToReplace = resourceRelativeToExistingExtension;
                                    }

                                    ComplexExtensionAttributeModel lengthExtensionAttribute = photoshopExtension.ComplexAttributes.Where(extension => extension.Key == "Length").FirstOrDefault();
                                    if (lengthExtensionAttribute != null && lengthExtensionAttribute.Value.Equals(refFileLength.ToString()))
                                    {
                                        return existingExtension;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Asks the user how to handle a name collision. Replace points m_refResourceToReplace at
        /// the new path inside the dialog action and then returns null. Duplicate returns the model
        /// added under a new name by DuplicateResource after the dialog closes. Cancel, the
        /// default, returns null. The Replace target is cleared on every path.
        /// </summary>
        private ResourceModel ShowReplaceDuplicatePopup(string strPath, bool bIsIconResource = false)
        {
            bool bIsDuplicating = false;
            string fileName = Path.GetFileName(strPath);
            this.ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Warning – Duplicate Resource", "A resource with the name \"" + fileName + "\" already exists in your experience. How would you like to proceed?", "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/question.png", null, new MessageBoxAction[] {
                    new MessageBoxAction()
                    {
                        DisplayName = "Replace",
                        Name = "ReplaceResource",
                        Action = delegate() {
                            ReplaceResource(strPath);
                            return true;
                        }
                    },
                    new MessageBoxAction()
                    {
                        DisplayName = "Duplicate",
                        Name = "DuplicateResource",
                        Action = delegate() {
                            bIsDuplicating = true;
                            return true;
                        }
                    },
                    new MessageBoxAction() {
                        Name = "CancelImport",
                        DisplayName = "Cancel Import",
                        IsDefaultAction = true,
                        Action = delegate()
                        {
                            return true;
                        }
                    }
                });

            if (bIsDuplicating)
            {
                return DuplicateResource(strPath,bIsIconResource);
            }
            m_refResourceToReplace = null;
            return null;
        }

        /// <summary>
        /// Swaps the URI of the chosen existing resource to the new file and refreshes all
        /// resources. Elements using that resource keep its key and now show the new file.
        /// </summary>
        private void ReplaceResource(string strPath)
        {
            if(m_refResourceToReplace != null)
            {                
                m_refResourceToReplace.ReplaceUri(strPath);

                Refresh();

                m_refResourceToReplace = null;
            }
        }

        /// <summary>
        /// Forces one more pass through AddResource or AddIconResource. bForceAddResource makes the
        /// nested duplicate check skip the dialog, so the file is added as a new model with a fresh
        /// GUID key.
        /// </summary>
        private ResourceModel DuplicateResource(string strPath, bool bIsIconResource=false)
        {
            bForceAddResource = true;
            ResourceModel refAddedModel;
            if (!bIsIconResource)
            {
                refAddedModel = AddResource(strPath);
            }
            else
            {
                refAddedModel = AddIconResource(strPath);
            }
            m_refResourceToReplace = null;
            return refAddedModel;
        }
		
	    /// <summary>
	    /// Pairs this AddReference with the RemoveReference in OnResourcesItemRemoved, using the
	    /// same tag.
	    /// </summary>
	    protected void OnResourcesItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            DesignResourceDefinition refResource = e.Param as DesignResourceDefinition;
            if (refResource != null)
            {
                refResource.AddReference("RLS_RI");
            }
        }

        /// <summary>
        /// Also detaches StatusChanged, so a wrapper removed by any route stops raising
        /// ResourcesChanged.
        /// </summary>
        protected void OnResourcesItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            DesignResourceDefinition refResource = e.Param as DesignResourceDefinition;
            if (refResource != null)
            {
                refResource.StatusChanged -= resource_StatusChanged;
                refResource.RemoveReference("RLS_RI");
                refResource = null;
            }
        }
		
        #endregion
        #region Add resource
        /// <summary>
        /// Adds a file or directory at an absolute path as an explicit-URI model in the
        /// presentation and returns it. ModelResources_CollectionChanged then wraps the model and
        /// may embed it. An existing model with the same content is returned instead. A
        /// caller-supplied strKey replaces the GUID key.
        /// </summary>
        public ResourceModel AddResource(string path, string strKey = "")
        {
            string newKey = string.IsNullOrEmpty(strKey) ? string.Format("{0}", Guid.NewGuid().ToString()) : strKey;
            if (refPresentationService.PresentationModel != null)
            {
                // long.MinValue and DateTime.MinValue mark values that could not be read. A
                // directory gets a write time but no Length, and a missing path gets neither;
                // unread values are left unset on the model.
                long refFileLength = long.MinValue;
                DateTime lastModificationDate = DateTime.MinValue;
                bool bIsDirectory = false;

                try
                {
                    if (File.Exists(path))
                    {
                        FileInfo info = new FileInfo(path);
                        refFileLength = info.Length;
                        lastModificationDate = info.LastWriteTimeUtc;
                    }
                    else if (Directory.Exists(path))
                    {
                        bIsDirectory = true;
                        DirectoryInfo info = new DirectoryInfo(path);
                        lastModificationDate = info.LastWriteTimeUtc;
                    }
                }
                catch (Exception e)
                {
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Error reading resource file info", e, IFWLogPriority.High);
                }

                bool bShouldContinue = true;
                // Possible outcomes: an existing model (the same content, or the duplicate added
                // from the dialog) is returned. After Replace or Cancel, bShouldContinue is false
                // and null is returned. Otherwise a new model is built below.
                ResourceModel refReturnedModel = GetExistingResource(path, refFileLength, bIsDirectory, out bShouldContinue);
               
                if (refReturnedModel != null)
                {                   
                    return refReturnedModel;
                }
                if (!bShouldContinue)
                {
                    return null;
                }


                // If the key is already used by a model, nothing is added and null is returned.
                // This can only happen with a caller-supplied key.
                if (refPresentationService.PresentationModel.Resources.Where(resource => resource.Key == newKey).ToList().Count == 0)
                {
                    // new Uri(path) requires an absolute path; a relative one throws
                    // UriFormatException here.
                    ResourceModel refNewResource = new ResourceModel()
                    {
                        Key = newKey,
                        Type = "uri",
                        DefaultValue = new ExplicitUriValueModel() { ExplicitUri = new Uri(path) },
                    };
                    if (refFileLength != long.MinValue)
                    {
                        refNewResource.Length = refFileLength;
                    }
                    if (lastModificationDate != DateTime.MinValue)
                    {
                        refNewResource.LastModificationDate = lastModificationDate;
                    }
                    refPresentationService.AddResource(refNewResource);

                    return refNewResource;
                }
            }
            return null;
        }

        /// <summary>
        /// Same flow as AddResource(string, string), except that the model is tagged icon through
        /// Infos. The Duplicate choice also calls back into this method, so the copy stays an icon.
        /// </summary>
        public ResourceModel AddIconResource(string path, string strKey = "")
        {
            string newKey = string.IsNullOrEmpty(strKey) ? string.Format("{0}", Guid.NewGuid().ToString()) : strKey;
            if (refPresentationService.PresentationModel != null)
            {
                long refFileLength = long.MinValue;
                DateTime lastModificationDate = DateTime.MinValue;
                bool bIsDirectory = false;

                try
                {
                    if (File.Exists(path))
                    {
                        FileInfo info = new FileInfo(path);
                        refFileLength = info.Length;
                        lastModificationDate = info.LastWriteTimeUtc;
                    }
                    else if (Directory.Exists(path))
                    {
                        bIsDirectory = true;
                        DirectoryInfo info = new DirectoryInfo(path);
                        lastModificationDate = info.LastWriteTimeUtc;
                    }
                }
                catch (Exception e)
                {
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Error reading resource file info", e, IFWLogPriority.High);
                }

                bool bShouldContinue = true;
                ResourceModel refReturnedModel = GetExistingResource(path, refFileLength, bIsDirectory, out bShouldContinue, true);
                if (refReturnedModel != null)
                {
                    return refReturnedModel;
                }
                if (!bShouldContinue)
                {
                    return null;
                }


                if (refPresentationService.PresentationModel.Resources.Where(resource => resource.Key == newKey).ToList().Count == 0)
                {
                    ResourceModel refNewResource = new ResourceModel()
                    {
                        Key = newKey,
                        Type = "uri",
                        Infos = new Dictionary<string, string>() { { "Tags", "icon" } },
                        DefaultValue = new ExplicitUriValueModel() { ExplicitUri = new Uri(path) },

                    };
                    if (refFileLength != long.MinValue)
                    {
                        refNewResource.Length = refFileLength;
                    }
                    if (lastModificationDate != DateTime.MinValue)
                    {
                        refNewResource.LastModificationDate = lastModificationDate;
                    }

                    refPresentationService.AddResource(refNewResource);

                    return refNewResource;
                }
            }
            return null;
        }

        /// <summary>
        /// Imports a PSD and returns the resource models for its exported PNG layers.
        /// PreparePhotoshopImporting picks the mode and folders, and ImportFromPhotoshop runs on a
        /// worker task while this thread polls every 500 ms. A continuation turns each PNG path
        /// into a new data-URI model or an existing one, and new models are added to the
        /// presentation at the end. Any failure shows a dialog and yields an empty list.
        /// </summary>
        public List<ResourceModel> AddPhotoshopResources(string strOriginalPSDPath)
        {
            if(!PreparePhotoshopImporting(strOriginalPSDPath))
            {
                //Something went wrong, the import process has to be stopped.
                return new List<ResourceModel>();
            }

            // Cleared first, so a dialog from an earlier import is never updated by this one's
            // progress lines.
            m_refWaitingService = null;
            if (this.ServicesLocator.HasService<IWaitingDialogService>())
            {
                m_refWaitingService = this.ServicesLocator.Resolve<IWaitingDialogService>();
                m_refWaitingService.Show();
                m_refWaitingService.SetState("Importing Photoshop file");
                m_refWaitingService.SetProgressVisibility(true);
                m_refWaitingService.SetProgress(0);
            }

            // The calling thread blocks in this loop until the import task ends. Meanwhile the
            // progress dialog is updated from the importer's output thread.
            Task<List<string>> addFromPhotoshopTask = System.Threading.Tasks.Task.Factory.StartNew(() => ImportFromPhotoshop(strOriginalPSDPath));
            while (!addFromPhotoshopTask.IsCompleted)
            {
                System.Threading.Thread.Sleep(500);
            }

            // Runs only when the import task faults, to show its error.
            addFromPhotoshopTask.ContinueWith(OnAsynchronousAddResourcesException, TaskContinuationOptions.OnlyOnFaulted);

            // Because of NotOnFaulted, if the import task faulted this continuation never runs and
            // ends Canceled. The status check at the end turns that state into an empty result. In
            // the dictionary, true means a model to add and false means an existing model reused
            // as it is.
            Task<Dictionary<ResourceModel, bool>> tasks = addFromPhotoshopTask.ContinueWith(delegate (System.Threading.Tasks.Task<List<string>> task)
            {
                if (task != null && task.IsCompleted && task.Result != null)
                {
                    var resourcesToAdd = task.Result;

                    Dictionary<ResourceModel, bool> resourcesAddedDic = new Dictionary<ResourceModel, bool>();

                    foreach (string imagePath in resourcesToAdd)
                    {
                        string newKey = string.Format("{0}", Guid.NewGuid().ToString());
                        if (refPresentationService != null && refPresentationService.PresentationModel != null && refPresentationService.PresentationModel.Resources != null && File.Exists(imagePath))
                        {
                            long refFileLength = long.MinValue;
                            DateTime lastModificationDate = DateTime.MinValue;

                            try
                            {
                                FileInfo info = new FileInfo(imagePath);
                                refFileLength = info.Length;
                                lastModificationDate = info.LastWriteTimeUtc;
                            }
                            catch (Exception e)
                            {
                                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Error reading resource file info", e, IFWLogPriority.High);
                            }

                            // Reset for each PNG, since RetrieveExistingResourceForInfos only sets
                            // these values.
                            m_bIsNameResourceExisting = false;
                            m_refResourceToReplace = null;

                            ResourceModel refReturnedModel = RetrieveExistingResourceForInfos(imagePath, refFileLength, false);
                            // A plain re-import reuses a model with the same name and size. In
                            // Replace mode, a PNG whose name collides with an existing resource is
                            // skipped, because ImportFromPhotoshop already overwrote that file in
                            // place. Everything else, including every PNG of a Duplicate import,
                            // becomes a new model.
                            if (!m_refIsPhotoshopDuplicating && !m_refIsPhotoshopReplacing && refReturnedModel != null)
                            {
                                //Already exist, do not add it to the model, just check if we have to add the layer extension.
                                if (!resourcesAddedDic.ContainsKey(refReturnedModel))
                                    resourcesAddedDic.Add(refReturnedModel, false);
                                continue;
                            }
                            else if (m_refIsPhotoshopReplacing && m_refResourceToReplace != null && m_refResourceToReplace.Model != null)
                            {
                                m_refResourceToReplace = null;
                                continue;
                            }
                            else
                            {
                                // Add photoshop picture as resource 
                                if (refPresentationService.PresentationModel.Resources.Where(resource => resource.Key == newKey).ToList().Count == 0)
                                {
                                    string strResourceRelativePath = "";
                                    string strPhotoshopRootFolder = refPresentationService.PresentationFolders.PhotoshopRootFolder;
                                    // The relative path starts where PhotoshopRootFolder first
                                    // appears in the PNG path and uses forward slashes. A PNG
                                    // outside that root gets no model.
                                    if (imagePath.Contains(strPhotoshopRootFolder))
                                    {
                                        strResourceRelativePath = imagePath.Substring(imagePath.IndexOf(strPhotoshopRootFolder));
                                    }

                                    if (!string.IsNullOrEmpty(strResourceRelativePath))
                                    {
                                        ResourceModel refNewResource = new ResourceModel()
                                        {
                                            Key = newKey,
                                            Type = "uri",
                                            DefaultValue = new DataUriValueModel() { ServicesLocator = this.ServicesLocator, DataRelativePath = strResourceRelativePath.Replace("\\","/") }
                                        };
                                        if (refFileLength != long.MinValue)
                                        {
                                            refNewResource.Length = refFileLength;
                                        }
                                        if (lastModificationDate != DateTime.MinValue)
                                        {
                                            refNewResource.LastModificationDate = lastModificationDate;
                                        }
                                        // Every new layer records its source PSD's name, size and
                                        // write time in the Photoshop extension. Later duplicate
                                        // checks read these values, and Replace mode updates them.
                                        if (m_refPhotoshopExtensionInfos != null)
                                        {
                                            var complexAttributes = new List<ComplexExtensionAttributeModel>();
                                            complexAttributes.Add(new ComplexExtensionAttributeModel() { Key = "Length", Value = m_refPhotoshopExtensionInfos.Length.ToString() });
                                            complexAttributes.Add(new ComplexExtensionAttributeModel() { Key = "LastModificationDate", Value = m_refPhotoshopExtensionInfos.LastModificationDate.ToString() });
                                            refNewResource.ComposerExtensions.Add(new ComposerExtensionModel() { Name = "Photoshop", Value = m_refPhotoshopExtensionInfos.Name, ComplexAttributes = complexAttributes});
                                        }

                                        if (!resourcesAddedDic.ContainsKey(refNewResource))
                                            resourcesAddedDic.Add(refNewResource, true);
                                    }
                                }
                            }
                        }
                    }
                    return resourcesAddedDic;
                }
                return null;
            }, TaskContinuationOptions.NotOnFaulted);

            tasks.ContinueWith(OnAsynchronousAddResourcesException, TaskContinuationOptions.OnlyOnFaulted);

            // Waits for the model-building continuation. While it runs, the dialog text switches
            // to adding resources and progress is hidden.
            while (!tasks.IsCompleted)
            {
                System.Threading.Thread.Sleep(500);
                if (m_refWaitingService != null)
                {
                    m_refWaitingService.SetProgressVisibility(false);
                    m_refWaitingService.SetState("Adding resources.");
                }
            }
            if (m_refWaitingService != null)
            {
                m_refWaitingService.SetProgressVisibility(false);
                m_refWaitingService.Close();
            }

            // A warning from an exit code 1 import appears only after the progress dialog has
            // closed, and only when a dialog service exists.
            if (m_refPhotoshopImporterWarning != null)
            {
                if (this.ServicesLocator.HasService<IDialogService>())
                {
                    this.ServicesLocator.Resolve<IDialogService>().ShowMessageBox(m_refPhotoshopImporterWarning.Title, m_refPhotoshopImporterWarning.Message, m_refPhotoshopImporterWarning.Icon, m_refPhotoshopImporterWarning.Details, m_refPhotoshopImporterWarning.Actions);
                    m_refPhotoshopImporterWarning = null;
                }
            }

            // Replace and Duplicate modes last for a single import.
            m_refIsPhotoshopReplacing = false;
            m_refIsPhotoshopDuplicating = false;

            var result = new List<ResourceModel>();
            // Also rules out the Canceled state caused by a faulted import. Only entries marked
            // true are added to the presentation; reused models are returned without being added
            // again.
            if (tasks.Status != TaskStatus.Canceled && tasks.Status != TaskStatus.Faulted)
            {
                foreach (KeyValuePair<ResourceModel, bool> resource in tasks.Result)
                {
                    if (resource.Value)
                    {
                        refPresentationService.AddResource(resource.Key);
                    }
                    result.Add(resource.Key);
                }
                return result;
            }
            return new List<ResourceModel>();
        }

        /// <summary>
        /// Decides whether a directory on disk holds the same files as a directory resource model.
        /// Only files whose names end in an extension listed in s_rexDirectoryFilter are counted,
        /// searched through all subfolders. Each dependency must match a counted file by exact,
        /// case-sensitive name, byte length and UTC write time, and both counts must be equal.
        /// </summary>
        private bool AreDirectoriesTheSame(string strPath, ResourceModel refResourceModel)
        {
            if (!Directory.Exists(strPath))
            {
                return false;
            }
            DirectoryInfo info = new DirectoryInfo(strPath);
            List<FileInfo> filesFromPath = info.GetFiles("*", SearchOption.AllDirectories).ToList();
            List<FileInfo> filesToRemove = new List<FileInfo>();
            string strExtension;
            foreach (FileInfo file in filesFromPath)
            {
                strExtension = Path.GetExtension(file.FullName).ToLowerInvariant();
                if (!s_rexDirectoryFilter.Match(strExtension).Success)
                {
                    filesToRemove.Add(file);
                }
            }
            foreach (FileInfo file in filesToRemove)
            {
                filesFromPath.Remove(file);
            }

            // Two cases count as the same: an empty folder against a model without a dependency
            // list, and any folder against a model with an empty dependency list. Example: a
            // folder holding only notes.txt counts as empty. A folder with a.jpg and b.mp3 matches
            // a model listing both files with equal sizes and times.
            if (filesFromPath == null || (filesFromPath != null && filesFromPath.Count() == 0 && refResourceModel.Dependencies == null) || (refResourceModel.Dependencies != null && refResourceModel.Dependencies.Count() == 0))
            {
                //Empty directory dragged and dropped. This directory already exist so we take it.
                return true;
            }
            else if (filesFromPath != null && filesFromPath.Count > 0 && refResourceModel.Dependencies != null && refResourceModel.Dependencies.Count > 0 && filesFromPath.Count == refResourceModel.Dependencies.Count)
            {
                var dependencies = refResourceModel.Dependencies;
                foreach (ResourceDependencyModel dependencyModel in dependencies)
                {
                    bool bExist = false;
                    if (dependencyModel != null)
                    {
                        string strFileName = string.Empty;
                        string strExplicitUrl;
                        string strDataUrl;
                        string strLocalUrl;
                        // The file name comes from whichever URI form the dependency uses. A
                        // dependency without a file name, or a null dependency, makes the
                        // directories differ.
                        if (dependencyModel.URI is ExplicitUriValueModel)
                        {
                            strExplicitUrl = (dependencyModel.URI as ExplicitUriValueModel).ExplicitUri.LocalPath;
                            strFileName = Path.GetFileName(strExplicitUrl);
                        }
                        else if (dependencyModel.URI is DataUriValueModel)
                        {
                            strDataUrl = (dependencyModel.URI as DataUriValueModel).DataRelativePath;
                            strFileName = Path.GetFileName(strDataUrl);
                        }
                        else if (dependencyModel.URI is LocalUriValueModel)
                        {
                            strLocalUrl = (dependencyModel.URI as LocalUriValueModel).LocalRelativePath;
                            strFileName = Path.GetFileName(strLocalUrl);
                        }
                        if (!string.IsNullOrEmpty(strFileName))
                        {
                            foreach (FileInfo file in filesFromPath)
                            {
                                // Only name and length are compared here; the write time check
                                // below must also pass before the dependency counts as found.
                                if (string.Equals(file.Name, strFileName) && file.Length == dependencyModel.Length)
                                {
                                    DateTime itemLastWriteDate = file.LastWriteTimeUtc;
                                    if (dependencyModel.LastModificationDate != null && itemLastWriteDate == dependencyModel.LastModificationDate)
                                    {
                                        bExist = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }

                    if (bExist == false)
                    {
                        // This file doesn't exist in the second directory so they are not equals. 
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        #endregion init
        
        #region Tools

        /// <summary>
        /// Removes a resource model from the presentation and returns the service's result. When no
        /// other wrapper shares the source URI, the file is first renamed by RenameOldResource and
        /// queued for deletion. It is then deleted at the next purge rather than now, and
        /// CheckForUndoResourceRemoval can still bring it back. Example: two wrappers on the same
        /// photo.jpg give a count of 2, so the file stays.
        /// </summary>
        public bool RemoveResource(DesignResourceDefinition resource)
        {
            // a resource used several times must not be marked for deletion when only one occurrence is removed
            bool hasOtherOccurences = false;

            hasOtherOccurences = (GetResourceOccurences(resource) > 1);

            if (!hasOtherOccurences)
            {
                // for duplicate name (photo.jpg / photo_1.jpg) change actual name, mark it and delete it at closing
                string strComposerRootFolder = refPresentationService.PresentationFolders.GetAbsoluteResourcesFolder();
                resource.RenameOldResource(strComposerRootFolder);
                
                 MarkResourceRemoved(resource); 
            }          

            return refPresentationService.RemoveResource(resource.Model);
        }

        /// <summary>
        /// Counts wrappers whose Source equals the given one; Uri equality compares the URIs, not
        /// the instances. The given resource counts itself when it is in the library.
        /// </summary>
        public int GetResourceOccurences(DesignResourceDefinition resource)
        {
            int occurences = 0;
            foreach (var resourceDefinition in Resources)
            {
                if (resourceDefinition != null && resourceDefinition.Source != null && resourceDefinition.Source == resource.Source)
                {
                    occurences++;
                }
            }
            return occurences;
        }

        /// <summary>
        /// Mark &amp; serialize a resource for deletion when document gets closed
        /// </summary>
        /// <param name="resource"></param>
		public void MarkResourceRemoved(DesignResourceDefinition resource)
		{
			// An existing resources folder is required; otherwise only a warning is logged. A
			// source inside the folder is queued in memory and on disk at once, under the resource
			// key. A source outside the folder is never deleted itself; MarkDependenciesRemoved
			// queues the project folder holding its copied dependencies instead.
			string strComposerRootFolder = refPresentationService.PresentationFolders.GetAbsoluteResourcesFolder();
			if (string.IsNullOrWhiteSpace(strComposerRootFolder))
            {
				IFWLoggerHelper.WriteWarningEntry(null, "Can't mark a file to be removed without knowing the current project resource folder.");
                return;
            }
            if (!Directory.Exists(strComposerRootFolder))
            {
				IFWLoggerHelper.WriteWarningEntry(null, "Can't mark a file to be removed without having a project resource folder.");
                return;
            }
            
            if (resource.Source != null && resource.Source.LocalPath != null)
            {
                bool bIsInSameDirectory = IFWFileHelper.IsPathIncluded(strComposerRootFolder, resource.Source.LocalPath);
                if (bIsInSameDirectory)
                {
              	  // The lock serialises queue changes with the other marking methods, and the
              	  // whole queue file is rewritten on each change.
              	  lock (m_refResourceToRemove)
                  {                        
                    m_refResourceToRemove.Add(resource.Source.LocalPath);
                    m_refObjectToSerialize.Add(new FileToRemove(resource.Key, resource.Source.LocalPath));
                    try
                    {
                        m_refSerializer.SerializeObject(m_strSerializePath, m_refObjectToSerialize);
                    }
                    catch (Exception ex)
                    {
                        IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Error marking resource to be removed" + m_strSerializePath, ex, IFWLogPriority.High);
                    }
                  }
                }
                else
                {
                    //The resource is not in the project resource folder but it can have dependencies in the project which are not references by dependencies model
                    //Example: one edd link to other edd, both are in external folder.
                    //We need to delete the content of the other edd, no matter where it's located.
                    MarkDependenciesRemoved(resource, strComposerRootFolder, resource.Source.LocalPath);
                }
            }
         }

        /// <summary>
        /// Removes every resource that is not referenced, between a start and a stop of undo action
        /// recording named Clean unused resource. The loop works on a copy of the unreferenced set,
        /// so it stays valid even if a removal changes Resources while it runs.
        /// </summary>
        public void CleanUnusedResources()
        {
            UndoHelper.TryStartActionRecording(this.ServicesLocator, "Clean unused resource", null , false);
            List<DesignResourceDefinition> resourcesToDelete = new List<DesignResourceDefinition>(this.Resources.Where(item => !item.IsReferenced));
            foreach (DesignResourceDefinition resource in resourcesToDelete)
            {
                RemoveResource(resource);
            }
            resourcesToDelete.Clear();
            UndoHelper.TryStopActionRecording(this.ServicesLocator);
        }

        /// <summary>
        /// Variant for a bare URI and key, used for PNG layers moved aside during a PSD replace.
        /// Unlike the public overload, it skips a path outside the resources folder without looking
        /// for dependencies.
        /// </summary>
        private void MarkResourceRemoved(Uri refSource, string strKey)
        {
            string strComposerRootFolder = refPresentationService.PresentationFolders.GetAbsoluteResourcesFolder();
            if (string.IsNullOrWhiteSpace(strComposerRootFolder))
            {
                IFWLoggerHelper.WriteWarningEntry(null, "Can't mark a file to be removed without knowing the current project resource folder.");
                return;
            }
            if (!Directory.Exists(strComposerRootFolder))
            {
                IFWLoggerHelper.WriteWarningEntry(null, "Can't mark a file to be removed without having a project resource folder.");
                return;
            }

            if (refSource != null && refSource.LocalPath != null)
            {
                bool bIsInSameDirectory = IFWFileHelper.IsPathIncluded(strComposerRootFolder, refSource.LocalPath);
                if (bIsInSameDirectory)
                {
                    lock (m_refResourceToRemove)
                    {
                        m_refResourceToRemove.Add(refSource.LocalPath);
                        m_refObjectToSerialize.Add(new FileToRemove(strKey, refSource.LocalPath));
                        try
                        {
                            m_refSerializer.SerializeObject(m_strSerializePath, m_refObjectToSerialize);
                        }
                        catch (Exception ex)
                        {
                            IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Error marking resource to be removed" + m_strSerializePath, ex, IFWLogPriority.High);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a resource kept outside the project to the project folder that holds its copied
        /// dependencies, and queues that folder. A directory maps to Collection\&lt;name&gt;. A
        /// deep zoom file or 3D model file maps to DeepZoom\ or Object3D\ plus the name of the
        /// folder containing the file. Example: D:\Assets\Tour\tour.dzi maps to
        /// &lt;resources&gt;\DeepZoom\Tour.
        /// </summary>
        public void MarkDependenciesRemoved(DesignResourceDefinition resource, string strProjectResourceFolder, string strOriginalPath)
        {
            string strSourcePath = "";
            if(Directory.Exists(strOriginalPath))
            {
                DirectoryInfo info = new DirectoryInfo(strOriginalPath);
                string fileName = info.Name;

                strSourcePath = Path.Combine(strProjectResourceFolder, "Collection", fileName);
            }
            else if (File.Exists(strOriginalPath)) //file exists
            {
                if(s_rexDeepZoomFilter.Match(strOriginalPath).Success)
                {
                    //DeepZooms can have dependencies in a folder who have same name as the file.
                    strOriginalPath = Path.GetDirectoryName(strOriginalPath);
                    DirectoryInfo info = new DirectoryInfo(strOriginalPath);
                    string fileName = info.Name;
                    strSourcePath = Path.Combine(strProjectResourceFolder, "DeepZoom", fileName);
                }
                if(s_rexObject3DFilter.Match(strOriginalPath).Success)
                {
                    //Object3D can have dependencies in a folder who have same name as the file.
                    strOriginalPath = Path.GetDirectoryName(strOriginalPath);
                    DirectoryInfo info = new DirectoryInfo(strOriginalPath);
                    string fileName = info.Name;
                    strSourcePath = Path.Combine(strProjectResourceFolder, "Object3D", fileName);
                }
            }

            // Nothing is queued when the path is empty (not a directory, nor a matching file) or
            // lies outside the resources folder.
            if (!string.IsNullOrEmpty(strSourcePath) && IFWFileHelper.IsPathIncluded(strProjectResourceFolder, strSourcePath))
            {
                lock (m_refResourceToRemove)
                {
                    m_refResourceToRemove.Add(strSourcePath);
                    m_refObjectToSerialize.Add(new FileToRemove(resource.Key, strSourcePath));
                    try
                    {
                        m_refSerializer.SerializeObject(m_strSerializePath, m_refObjectToSerialize);
                    }
                    catch (Exception ex)
                    {
                        IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Error marking dependency to be removed" + m_strSerializePath, ex, IFWLogPriority.High);
                    }
                }
            }
        }

        /// <summary>
        /// Try to find a resource from the key in the resource library
        /// </summary>
        /// <param name="strKey"></param>
        /// <returns></returns>
        public DesignResourceDefinition GetResourceByKey(string strKey)
        {
            return Resources.Where(item => item.Key == strKey).FirstOrDefault();
        }

        /// <summary>
        /// Purges the deletion queue. Each entry is deleted through IFileService, scoped to
        /// projectResourceFolder, and only entries whose file or folder was actually deleted leave
        /// the queue, which is then written back. Entries whose path no longer exists stay queued,
        /// and m_refResourceToRemove is left as it is. With bClosingPresentation true, the queue
        /// path is cleared afterwards.
        /// </summary>
        public void DeleteUnusedResources(bool bClosingPresentation, string projectResourceFolder)
        {
            // A call that arrives while an earlier one is still running returns without doing
            // anything.
            if (!IsProcessing)
            {
                IsProcessing = true;

                if (!string.IsNullOrEmpty(m_strSerializePath))
                {
                    IFileService refFileService = this.ServicesLocator.Resolve<IFileService>();

                    List<FileToRemove> refSuccededDeleteList = new List<FileToRemove>();

                    lock (m_refObjectToSerialize)
                    {
                        foreach (FileToRemove element in m_refObjectToSerialize.FilesToRemove)
                        {
                            string strFilePath = element.path;

                            try
                            {
                                //Case of deep zoom, we need to remove the folder and the .xml file :/
                                if (s_rexDeepZoomFilter.Match(strFilePath).Success || s_rexObject3DFilter.Match(strFilePath).Success || s_rexUnityApplicationFilter.Match(strFilePath).Success)
                                {
                                    // Deep zoom, 3D model and .ifu entries stand for their whole
                                    // containing folder, so that folder is deleted instead of the
                                    // single file.
                                    strFilePath = Path.GetDirectoryName(strFilePath);
                                }

                                if (File.Exists(Path.GetFullPath(strFilePath)))
                                {
                                    // A PDF made from an office file is named like
                                    // report.docx.pdf. Stripping .pdf gives report.docx, which is
                                    // deleted too when it exists.
                                    if (s_rexPdfFilter.Match(strFilePath).Success)
                                    {
                                        //Remove the original pdf file of the office file converted to pdf
                                        string origPdfFile = Path.Combine(Path.GetDirectoryName(strFilePath), Path.GetFileNameWithoutExtension(strFilePath));
                                        if (File.Exists(origPdfFile) && !refFileService.DeleteFile(origPdfFile, projectResourceFolder))
                                        {
                                            IFWLoggerHelper.WriteGeneralEntry(this.ServicesLocator, "Unable to remove the original office file :" + origPdfFile, IFWLogPriority.Medium);
                                        }
                                    }

                                    // A .swf file may have a companion named with .html appended,
                                    // e.g. intro.swf.html, which is deleted alongside it.
                                    if (s_rexFlashFilter.Match(strFilePath).Success)
                                    {
                                        //Remove the html file of the office file converted to html
                                        string origHtmlFile = strFilePath + ".html";
                                        if (File.Exists(origHtmlFile) && !refFileService.DeleteFile(origHtmlFile, projectResourceFolder))
                                        {
                                            IFWLoggerHelper.WriteGeneralEntry(this.ServicesLocator, "Unable to remove the html flash file :" + origHtmlFile, IFWLogPriority.Medium);
                                        }
                                    }
                                    //Delete the file
                                    if (!refFileService.DeleteFile(strFilePath, projectResourceFolder))
                                    {
                                        IFWLoggerHelper.WriteGeneralEntry(this.ServicesLocator, "Unable to remove the file :" + strFilePath, IFWLogPriority.Medium);
                                    }
                                    else
                                    {
                                        refSuccededDeleteList.Add(element);
                                    }
                                }
                                else if (Directory.Exists(strFilePath))
                                {
                                    if (!refFileService.DeleteFolder(strFilePath, projectResourceFolder))
                                    {
                                        IFWLoggerHelper.WriteGeneralEntry(this.ServicesLocator, "Unable to remove the directory :" + strFilePath, IFWLogPriority.Medium);
                                    }
                                    else
                                    {
                                        refSuccededDeleteList.Add(element);
                                    }
                                }
                            }
                            catch (PathTooLongException ex)
                            {
                                IFWLoggerHelper.WriteGeneralEntry(this.ServicesLocator, "Unable to remove the file :" + strFilePath + ". " + ex, IFWLogPriority.Medium);
                            }
                        }
                    }

                    // Entries are removed by key after the loop, since the queue cannot change
                    // while it is being enumerated.
                    foreach (FileToRemove element in refSuccededDeleteList)
                    {
                        m_refObjectToSerialize.Remove(element.guid);
                    }
                    try
                    {
                        m_refSerializer.SerializeObject(m_strSerializePath, m_refObjectToSerialize);
                    }
                    catch (Exception ex)
                    {
                        IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Error saving " + m_strSerializePath, ex, IFWLogPriority.High);
                    }

                }
                // Only a closing call clears the path; the purge at Initialize keeps it so later
                // removals can still be queued.
                if (bClosingPresentation)
                {
                    m_strSerializePath = null;
                }
                IsProcessing = false;
            }
        }

        /// <summary>
        /// Takes the entry for strPath out of the serialized queue. The file on disk is updated
        /// only at the next write, and m_refResourceToRemove keeps the path.
        /// </summary>
        public void UpdateRemovedResourcesList(string strPath)
        {
            lock (m_refObjectToSerialize)
            {
                FileToRemove refFileToRemove = m_refObjectToSerialize.GetByPath(strPath);
                if (refFileToRemove != null)
                {
                    m_refObjectToSerialize.Remove(refFileToRemove.guid);
                }
            }
        }

        /// <summary>
        /// Looks up a wrapper by exact FilePath string and returns it, or null.
        /// </summary>
        public DesignResourceDefinition IsResourceFileExists(string strPath)
        {
            return Resources.Where(item => item.FilePath == strPath).FirstOrDefault();
        }

        /// <summary>
        /// Returns resources of the property's family that pass its optional filter. With
        /// bIncludeResources true, icon resources are kept as well; with false, they are left out.
        /// </summary>
        public List<DesignResourceDefinition> GetResources(IResourcePropertyDefinition refResourcePropertyDefinition, bool bIncludeResources)
        {
            string strFamilyName = GetFamilyNameFromDesignPropertyModel(refResourcePropertyDefinition);
            if(bIncludeResources)
            {
                return Resources.Where(item => item.Family.Name == strFamilyName && (refResourcePropertyDefinition.AssociatedResourceFilter == null || refResourcePropertyDefinition.AssociatedResourceFilter.Invoke(item))).ToList();
            }
            else
            {
                return Resources.Where(item => item.Family.Name == strFamilyName && (refResourcePropertyDefinition.AssociatedResourceFilter == null || refResourcePropertyDefinition.AssociatedResourceFilter.Invoke(item)) && !item.IsIconResource).ToList();
            }
        }

        /// <summary>
        /// Same family and filter test as GetResources, but keeps only icon resources.
        /// </summary>
        public List<DesignResourceDefinition> GetIconResources(IResourcePropertyDefinition refPropertyDefinition)
        {
            string strFamilyName = GetFamilyNameFromDesignPropertyModel(refPropertyDefinition);
            return Resources.Where(item => item.Family.Name == strFamilyName && (refPropertyDefinition.AssociatedResourceFilter == null || refPropertyDefinition.AssociatedResourceFilter.Invoke(item)) && item.IsIconResource).ToList();
        }

        public List<DesignResourceDefinition> GetResourcesByFamilyName(string strFamilyName)
        {
            return Resources.Where(item => item.Family.Name == strFamilyName && !item.IsIconResource).ToList();
        }

        /// <summary>
        /// Looks up a wrapper by model reference, to go from a presentation model to its
        /// DesignResourceDefinition.
        /// </summary>
        public DesignResourceDefinition GetResourceByModel(ResourceModel valueModel)
        {
            return Resources.Where(item => item.Model == valueModel).FirstOrDefault();
        }

        /// <summary>
        /// Builds the library for the presentation that has just been parsed. It loads the deletion
        /// queue left in the resources folder and purges it, wraps every current model without
        /// embedding, then follows model collection changes, deletions in the resources folder and
        /// tree changes. If the queue file cannot be read or purged, the error is logged and the
        /// queue file itself is deleted, so the next load does not find it.
        /// </summary>
        public void Initialize()
        {
            string resourcesFolder = refPresentationService.PresentationFolders.GetAbsoluteResourcesFolder();

            m_strSerializePath = Path.Combine(resourcesFolder, c_FILES_TO_REMOVE);
            if (File.Exists(m_strSerializePath))
            {
                try
                {
                    // Replaces the empty queue created in the constructor, so entries left from an
                    // earlier session are purged here.
                    m_refObjectToSerialize = m_refSerializer.DeSerializeObject(m_strSerializePath);
                    DeleteUnusedResources(false, refPresentationService.PresentationFolders.GetAbsoluteResourcesFolder());
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Cannot delete unused resources, skipping...", ex, IFWLogPriority.High);
                    IFileService refFileService = this.ServicesLocator.Resolve<IFileService>();
                    if (refFileService != null)
                    {
                        if (!refFileService.DeleteFile(m_strSerializePath, resourcesFolder))
                        {
                            IFWLoggerHelper.WriteGeneralEntry(this.ServicesLocator, "Unable to remove the ToBeRemoved.txt file : " + m_strSerializePath, IFWLogPriority.Medium);
                        }
                        else
                        {
                            IFWLoggerHelper.WriteGeneralEntry(this.ServicesLocator, "The ToBeRemoved.txt file was correctly removed " + m_strSerializePath, IFWLogPriority.Medium);
                        }
                    }
                }
            }

            // Guards against an earlier assignment of null, so the loop below always has a
            // collection to fill.
            if (Resources == null)
                Resources = new IFWObservableCollection<DesignResourceDefinition>();

            foreach (ResourceModel refResourceModel in refPresentationService.PresentationModel.Resources)
            {
                AddResource(refResourceModel);
            }

            // Subscribed only after the initial loop, so existing models are not wrapped a second
            // time.
            refPresentationService.PresentationModel.Resources.CollectionChanged += ModelResources_CollectionChanged;
            // The watcher path gets a trailing backslash. The existence check lets a services
            // locator without a watcher service work while the folder is absent.
            string strComposerRootFolder = refPresentationService.PresentationFolders.GetAbsoluteResourcesFolder() + "\\";
            
			//For unit test, we can have a service locator without files watcher
			if(Directory.Exists(strComposerRootFolder))
			{
				Watcher = this.ServicesLocator.Resolve<IIFWFileWatchersService>().GetFileWatcher(strComposerRootFolder);
			}

            UpdateResourcesStatus();
			
            // Resolved last. AddResource needs it only for embedding, which the initial loop never
            // does.
            m_refFileExceptionSvc = this.ServicesLocator.Resolve<IFileExceptionService>();
        }


        /// <summary>
        /// Repoints the deletion queue after the project's resources folder moves. The queue file
        /// path, every serialized entry and every in-memory path that start with the old folder are
        /// rewritten to the new one, and the queue is saved at the new location. Example:
        /// C:\Old\Res\a.png, with old folder C:\Old\Res and new folder D:\New\Res, becomes
        /// D:\New\Res\a.png. The watcher is then rebuilt on the folder the presentation reports.
        /// </summary>
        public void ChangeProjectLocation(string oldAbsoluteResourcesFolder, string newAbsoluteResourcesFolder)
        {
            m_strSerializePath = Path.Combine(newAbsoluteResourcesFolder, c_FILES_TO_REMOVE);

           try
           {
                if (m_refObjectToSerialize != null)
                {
                    lock (m_refObjectToSerialize)
                    {
                        foreach (FileToRemove file in m_refObjectToSerialize.FilesToRemove)
                        {
                            // Prefix test, so paths outside the old folder stay as they are.
                            if (file.path.StartsWith(oldAbsoluteResourcesFolder))
                            {
                                file.path = file.path.Replace(oldAbsoluteResourcesFolder, newAbsoluteResourcesFolder);
                            }
                        }
                        m_refSerializer.SerializeObject(m_strSerializePath, m_refObjectToSerialize);
                    }
                }

                if (m_refResourceToRemove != null)
                {
                   lock (m_refResourceToRemove)
                   {
                        List<string> filesToRemove = m_refResourceToRemove.Where(path => path.StartsWith(oldAbsoluteResourcesFolder)).ToList();
                        // Iterates a copy, because entries are removed and re-added in the list
                        // being changed.
                        foreach (string file in filesToRemove)
                        {
                            m_refResourceToRemove.Remove(file);
                            m_refResourceToRemove.Add(file.Replace(oldAbsoluteResourcesFolder, newAbsoluteResourcesFolder));
                        }
                   }
                }
           }
           catch (Exception ex)
           {
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator,"Fail to change location of files to be removed.", ex, IFWLogPriority.High);
           }


            Watcher = null;
            string strComposerRootFolder = refPresentationService.PresentationFolders.GetAbsoluteResourcesFolder() + "\\";
            if (Directory.Exists(strComposerRootFolder))
            {
                Watcher = this.ServicesLocator.Resolve<IIFWFileWatchersService>().GetFileWatcher(strComposerRootFolder);
            }



        }

        /// <summary>
        /// Releases the watcher, stops following the model collection and empties Resources. The
        /// tree change handlers are removed separately, in OnPresentationService_ClearedEvent.
        /// </summary>
        public void Clear()
        {
            Watcher = null;

            if (refPresentationService != null && refPresentationService.PresentationModel != null && refPresentationService.PresentationModel.Resources != null)
                refPresentationService.PresentationModel.Resources.CollectionChanged -= ModelResources_CollectionChanged;

            if (Resources != null)
                Resources.Clear();
        }

        /// <summary>
        /// Refresh all of the resource. 
        /// </summary>
        public void Refresh()
        {
            foreach (DesignResourceDefinition refResource in Resources)
            {
                refResource.Refresh();
            }
        }

        /// <summary>
        /// Create a unique path. If the file already exist, rename the file. For example image.jpg became image_1.jpg.
        /// </summary>
        /// <param name="path">A path with the filename.</param>
        /// <returns>A unique path.</returns>
        public string MakeUniqueFilePath(string path, bool isDirectory = false)
        {
            // Numbers from 1 upward until a free path is found. With isDirectory, the whole last
            // segment is kept and Directory.Exists is used. Example: if image.jpg and image_1.jpg
            // exist, image_2.jpg is returned. A path that is already free is returned unchanged.
            string folderPath = Path.GetDirectoryName(path);
            string filename = "";
            string extension = "";
            if (isDirectory)
            {
                filename = Path.GetFileName(path);
            }
            else
            {
                filename = Path.GetFileNameWithoutExtension(path);
                extension = Path.GetExtension(path);
            }
            int i = 1;
            while (true)
            {
                if (isDirectory)
                {
                    if (!Directory.Exists(path))
                    {
                        return path;
                    }
                }
                else if (!File.Exists(path))
                {
                    return path;
                }

                if (folderPath != null)
                {
                    path = Path.Combine(folderPath, filename + "_" + i + extension);
                }
                ++i;
            }
        }

        /// <summary>
        /// Same numbering as MakeUniqueFilePath, but with a _$! infix, so these names stay apart
        /// from the _1, _2 names given to duplicates. ImportFromPhotoshop uses it to move an old
        /// layer aside before overwriting.
        /// </summary>
        public string MakeTemporaryUniqueFilePath(string path, bool isDirectory = false)
        {
            string folderPath = Path.GetDirectoryName(path);
            string filename = "";
            string extension = "";
            if (isDirectory)
            {
                filename = Path.GetFileName(path);
            }
            else
            {
                filename = Path.GetFileNameWithoutExtension(path);
                extension = Path.GetExtension(path);
                // An office-to-PDF name keeps both extensions together: report.docx.pdf becomes
                // report_$!1.docx.pdf rather than report.docx_$!1.pdf.
                if(s_rexOfficeFilter.Match(filename).Success && s_rexPdfFilter.Match(extension).Success)
                {
                    extension = Path.GetExtension(filename) + extension;
                    filename = Path.GetFileNameWithoutExtension(filename);
                }
            }
            int i = 1;
            while (true)
            {
                if (isDirectory)
                {
                    if (!Directory.Exists(path))
                    {
                        return path;
                    }
                }
                else if (!File.Exists(path))
                {
                    return path;
                }

                if (folderPath != null)
                {
                    path = Path.Combine(folderPath, filename + "_$!" + i + extension);
                }
                ++i;
            }
        }
        #endregion tools

        #region Extensions Management
        /// <summary>
        /// Builds a file dialog filter pair: the family name, " files|", then the family's pattern.
        /// For a family named F with pattern *.a;*.b, the result is "F files|*.a;*.b".
        /// </summary>
        public string GetFiltersWithDescriptionForExtension(string strExtension)
        {
            IResourceFamilyLibrary refResourceFamilyLibrary = this.ServicesLocator.Resolve<IResourceFamilyLibrary>();
            DesignResourceFamily refFamily = refResourceFamilyLibrary.GetResourceFamilyByExtension(strExtension);
            return refFamily.Name + " files|" + refFamily.ExtensionsFilter;
        }

        public string GetFiltersWithDescription(IResourcePropertyDefinition refResourcePropertyDefinition)
        {
            IResourceFamilyLibrary refResourceFamilyLibrary = this.ServicesLocator.Resolve<IResourceFamilyLibrary>();
            string strFamilyName = GetFamilyNameFromDesignPropertyModel(refResourcePropertyDefinition);
            DesignResourceFamily refFamily = refResourceFamilyLibrary.GetResourceFamilyByName(strFamilyName);
            return refFamily.Name + " files|" + refFamily.ExtensionsFilter;
        }

        public string GetFiltersWithDescriptionForFamilyName(string strFamilyName)
        {
            IResourceFamilyLibrary refResourceFamilyLibrary = this.ServicesLocator.Resolve<IResourceFamilyLibrary>();
            DesignResourceFamily refFamily = refResourceFamilyLibrary.GetResourceFamilyByName(strFamilyName);
            return refFamily.Name + " files|" + refFamily.ExtensionsFilter;
        }

        /// <summary>
        /// Builds a full dialog filter. It starts with an "All files" entry whose pattern is every
        /// non-empty family pattern appended with nothing between them, followed by one
        /// name-and-pattern pair per family. Families with an empty pattern are left out of both
        /// parts.
        /// </summary>
        public string GetAllFiltersWithDescription()
        {
            IResourceFamilyLibrary refResourceFamilyLibrary = this.ServicesLocator.Resolve<IResourceFamilyLibrary>();
            string filter = "All files|";
            foreach (DesignResourceFamily knownResourceFamily in refResourceFamilyLibrary.ListAvailableResourceFamily())
            {
                if (knownResourceFamily.ExtensionsFilter != string.Empty)
                    filter += knownResourceFamily.ExtensionsFilter;
            }

            foreach (DesignResourceFamily knownResourceFamily in refResourceFamilyLibrary.ListAvailableResourceFamily())
            {
                if (knownResourceFamily.ExtensionsFilter != string.Empty) // only add version that are not empty
                {
                    filter = filter + "|" + knownResourceFamily.Name;
                    filter = filter + "|" + knownResourceFamily.ExtensionsFilter;
                }
            }
            return filter;
        }

        /// <summary>
        /// Splits each family pattern on * and cuts each piece at its first semicolon. Example:
        /// *.png;*.jpg gives .png and .jpg, and empty pieces are skipped.
        /// </summary>
        public List<string> GetAllExtensions()
        {
            IResourceFamilyLibrary refResourceFamilyLibrary = this.ServicesLocator.Resolve<IResourceFamilyLibrary>();
            List<string> result = new List<string>();
            foreach (DesignResourceFamily knownResourceFamily in refResourceFamilyLibrary.ListAvailableResourceFamily())
            {
                if (knownResourceFamily.ExtensionsFilter != string.Empty) // only add version that are not empty
                {
                    // Splitting on * leaves an empty first piece before the first pattern; the
                    // check below drops it.
                    var extensionArray = knownResourceFamily.ExtensionsFilter.Split('*');
                    foreach (var extension in extensionArray)
                    {
                        if (extension != string.Empty)
                        {
                            int stringLength = extension.IndexOf(';');
                            if (stringLength > -1)
                            {
                                result.Add(extension.Remove(stringLength));
                            }
                            else
                            {
                                result.Add(extension);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Tolerates null: a null definition yields a null family name.
        /// </summary>
        protected string GetFamilyNameFromDesignPropertyModel(IResourcePropertyDefinition refDefinition)
        {
            if (refDefinition != null)
            {
                return refDefinition.AssociatedResourceFamilyName;
            }
            return null;
        }
        #endregion Extensions Management

        /// <summary>
        /// Overridable gate for Watcher. By default a change is made only when the new watcher
        /// differs from the current one.
        /// </summary>
        protected virtual bool ValidateWatcherChange(IFWFileWatcher refOldValue, IFWFileWatcher refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Detaches and releases the old watcher before taking a reference to the new one and
        /// attaching OnWatcher_Deleted. The Deleted handler is attached and removed only here.
        /// </summary>
        protected virtual void HandleWatcherChanged(IFWFileWatcher refOldValue, IFWFileWatcher refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.Deleted -= OnWatcher_Deleted;
                refOldValue.RemoveReference(null);
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference(null);
                refNewValue.Deleted += OnWatcher_Deleted;
            }
        }

        /// <summary>
        /// Releases the watcher first, then runs the base disposal, then Clear, which detaches from
        /// the model collection and empties Resources.
        /// </summary>
        public override void Dispose()
        {
            Watcher = null;
            base.Dispose();

            Clear();
        }

        #region Attributs

        //The resources library available type
        public static readonly Regex s_rexImagesFilter = new Regex(".*(jpg|jpeg|png|bmp|gif)$", RegexOptions.IgnoreCase);
        /// <summary>
        /// These filters test the trailing letters of a whole path or extension, ignoring case and
        /// requiring no dot, so s_rexPdfFilter matches both report.docx.pdf and .pdf.
        /// s_rexPdfFilter and s_rexOfficeFilter lack the leading .*, but Match searches anywhere,
        /// so they behave the same way.
        /// </summary>
        public static readonly Regex s_rexFlashFilter = new Regex(".*(swf)$", RegexOptions.IgnoreCase);
        public static readonly Regex s_rexVideosFilter = new Regex(".*(wmv|avi|mp4|webm|mkv|flv|mov)$", RegexOptions.IgnoreCase);
        public static readonly Regex s_rexDocumentsFilter = new Regex(".*(xps)$", RegexOptions.IgnoreCase);
        public static readonly Regex s_rexPdfFilter = new Regex("(pdf)$", RegexOptions.IgnoreCase);
        public static readonly Regex s_rexOfficeFilter = new Regex("(doc|docx|ppt|pptx|xls|xlsx)$", RegexOptions.IgnoreCase);
        public static readonly Regex s_rexObject3DFilter = new Regex(".*(xaml|obj|3ds|fbx|dae|x|stl|ply|raw|lwo|lws|lxo|ase|ifc|xgl|zgl|dxf|ac|ms3d|cob|scn|bvh|csm|irrmesh|irr|mdl|md2|md3|pk3|mdc|md5|smd|vta|m3|3d|b3d|q3d|q3s|nff|off|ter|hmp|ndo)$", RegexOptions.IgnoreCase);
        public static readonly Regex s_rexUnityApplicationFilter = new Regex(".*(ifu)$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Deep zoom test used by the duplicate lookup, the dependency folder mapping and the
        /// purge; any path ending in xml or dzi counts.
        /// </summary>
        public static readonly Regex s_rexDeepZoomFilter = new Regex(".*(xml|dzi)$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Media extensions that AreDirectoriesTheSame counts when comparing a folder with a
        /// directory resource; files with other extensions are ignored there.
        /// </summary>
        public static readonly Regex s_rexDirectoryFilter = new Regex(".*(jpg|jpeg|png|bmp|gif|swf|wmv|avi|mp4|webm|mkv|flv|mov|xps|pdf|mp3|wav|cda|aif|aifc|aiff|mid|wma)$", RegexOptions.IgnoreCase);
		
        /// <summary>
        /// Backing collection for Resources. Assign it through the property so the item handlers
        /// follow the new collection.
        /// </summary>
        protected IFWObservableCollection<DesignResourceDefinition> m_lstResources;
        protected IFWFileWatcher m_refWatcher;
         /// <summary>
         /// Defaults to true, so models added after Initialize are embedded unless they use a local
         /// URI.
         /// </summary>
         protected bool m_refAutoEmbed = true;
		
        #endregion
    }
}

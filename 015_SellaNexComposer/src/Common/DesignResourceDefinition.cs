/*
 * Wraps a ResourceModel for the designer, deriving its display name, file name, source Uri,
 * status, family, size and thumbnail from the model's default value, and keeping the model in step
 * when the resource is renamed, replaced or embedded into the presentation's resources folder. The
 * constructor resolves the resources library service, fills these properties through UpdateSource,
 * and runs UpdateSource again whenever the model's runtime data becomes an absolute Uri. Embed
 * starts an asynchronous copy through the family's copy task. OnCopyTaskCompleted then either
 * queues the family's converter (finishing in OnConvertCompleted) or calls ContentFinalize
 * directly, which points the model at the copied file and marks it Available. Writes to the
 * model's default value are bracketed by UndoHelper.DisableUndoManager and EnableUndoManager.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Text.RegularExpressions;

using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Helpers;
using SellaNex.Presentation.Common.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Extensibility.Librairies;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Controls.Helpers.Image;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Events;
using SellaNex.IO;
using SellaNex.Helpers.MediaInfos;

using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.ServicesLocator.Interfaces;

using SellaNex.Network;

#endregion

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Design-time shared definition for a resource
using Microsoft.Windows.Controls;
    /// </summary>
    public class DesignResourceDefinition : IFWViewModel
    {
        #region Constants

        // Object 3D file format filters
        private static readonly Regex s_rexObject3DFilter = new Regex(
        ".*(xaml|obj|3ds|fbx|dae|x|stl|ply|raw|lwo|lws|lxo|ase|ifc|xgl|zgl|dxf|ac|ms3d|cob|scn|bvh|csm|irrmesh|irr|mdl|md2|md3|pk3|mdc|md5|smd|vta|m3|3d|b3d|q3d|q3s|nff|off|ter|hmp|ndo)$",
        RegexOptions.IgnoreCase);

        /// <summary>
        /// Matches paths whose last characters are "xml" or "dzi", ignoring case. No dot is
        /// required before the suffix, so only the ending is tested. RenameOldResource uses it,
        /// together with the 3D filter above, to leave such resources where they are.
        /// </summary>
        private static readonly Regex s_rexDeepZoomFilter = new Regex(
          ".*(xml|dzi)$",
          RegexOptions.IgnoreCase);

        /// <summary>
        /// Public and matched on the ending only, ignoring case. ContentFinalize uses it to refresh
        /// the model's length and date for PDF files. RenameOldResource uses it to also move the
        /// companion path that shares the file's name without extension.
        /// </summary>
        public static readonly Regex s_rexPdfFilter = new Regex(
          "(pdf)$",
          RegexOptions.IgnoreCase);
        #endregion
        
        #region Fields

        /// <summary>
        /// Stores the delegate command to edit the name
        /// </summary>
        protected IFWDelegateCommand m_cmdNameEditedCommand;

        /// <summary>
        /// Store the <see cref="IContentConverter"/> currently used for asynchronous conversion
        /// </summary>
        protected IContentConverter m_refConverter;

        /// <summary>
        /// Store the <see cref="IAsyncCopyTask"/> currently used for asynchronous copy
        /// </summary>
        protected IAsyncCopyTask m_refCopyTask;

        /// <summary>
        /// Indicates whether name can be changed or not
        /// </summary>
        protected bool m_bIsNameLocked;

        /// <summary>
        /// Resolved once in the constructor, and only when the locator offers the service.
        /// Otherwise it stays null, which is why every use below checks it first.
        /// </summary>
        IResourcesLibraryService m_refResourcesLibraryService = null;

        /// <summary>
        /// Stores the identifier
        /// </summary>
        protected String m_strKey;

        /// <summary>
        /// Stores the source type of the resource
        /// </summary>
        protected ResourceDefinitionType m_strSourceType;

        /// <summary>
        /// Stores the display name of the resource
        /// </summary>
        protected String m_strName;

        /// <summary>
        /// Stores the file name of the resource
        /// </summary>
        protected String m_strFileName;

        /// <summary>
        /// Stores the file path of the resource
        /// </summary>
        protected String m_strFilePath;

        /// <summary>
        /// Stores the source of the resource
        /// </summary>
        protected Uri m_refSource;

        /// <summary>
        /// Stores the original size of the resource 
        /// </summary>
        protected Size m_refOriginalSize = Size.Empty;

        /// <summary>
        /// Stores the status of the resource
        /// </summary>
        protected ResourceDefinitionStatus m_refStatus;

        /// <summary>
        /// Stores the local path of the resource (when available)
        /// </summary>
        protected String m_strLocalPath;

        /// <summary>
        /// Stores the model associated with the resource
        /// </summary>
        protected ResourceModel m_refModel;

        /// <summary>
        /// Stores the family the resource belongs to
        /// </summary>
        protected DesignResourceFamily m_refFamily;

        /// <summary>
        /// Stores whether the resource is referenced in the presentation
        /// </summary>
        protected bool m_refIsReferenced;

        /// <summary>
        /// Stores the thumbnail of the resource
        /// </summary>
        protected Uri m_refThumbnail;

        /// <summary>
        /// Stores whether is the resource is an icon or not
        /// </summary>
        protected bool m_refIsIconResource;

        #endregion

        #region Properties

        /// <summary>
        /// Built in the constructor from ExecuteNameEditedCommand. Its can-execute check always
        /// returns true, so a bound control never disables it.
        /// </summary>
        public virtual IFWDelegateCommand NameEditedCommand
        {
            get { return m_cmdNameEditedCommand; }
        }

        #endregion

        #region Construction/Destruction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="servicesLocator"><see cref="IIFWServicesLocator"/> instance containing all required services</param>
        /// <param name="model">Actual model the resource represents</param>
        public DesignResourceDefinition(IIFWServicesLocator servicesLocator, ResourceModel model)
        {
            // Assigned first because the library service lookup and UpdateSource below both
            // resolve services through it.
            ServicesLocator = servicesLocator;

            {
                // Setting Model runs HandleModelChanged, which sets IsIconResource from the
                // model's tags before UpdateSource chooses folders. The model must be non-null,
                // because Key is read from it on the next line.
                Model = model;
                Key = Model.Key;
            }

            // HasService is checked before Resolve, so a locator without the library service
            // leaves the field null instead of failing.
            if (ServicesLocator != null && ServicesLocator.HasService<IResourcesLibraryService>())
            {
                m_refResourcesLibraryService = ServicesLocator.Resolve<IResourcesLibraryService>();
            }

            // Runs only after Model and the library service are in place, since it reads the
            // model's default value and may update the service's removed list.
            UpdateSource();

            // Detached again in Dispose before the model reference is cleared.
            Model.RuntimeDataChanged += Model_RuntimeDataChanged;

            m_cmdNameEditedCommand = new IFWDelegateCommand(ExecuteNameEditedCommand, CanExecuteNameEditedCommand);
        }

        /// <summary>
        /// Re-derives every property only when the new runtime data is an absolute Uri. A null
        /// value or a relative Uri leaves the current source, name and status untouched. NewValue
        /// is cast directly to Uri, so the event is expected to carry Uri values.
        /// </summary>
        void Model_RuntimeDataChanged(IFWTreeViewModel refSource, IFWRuntimeDataChangedEventArgs refArgs)
        {
            if (refArgs.NewValue != null && ((Uri)refArgs.NewValue).IsAbsoluteUri)
            {
                UpdateSource();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Renames the embedded file of this resource. If only this definition uses the current
        /// file, that file is first moved to a temporary name. The family's copy task then supplies
        /// the final path, dependency Uris are rewritten from the old base name to the new one, and
        /// the model gets a new data-relative Uri. An empty name or the current FileName does
        /// nothing.
        /// </summary>
        protected void ExecuteNameEditedCommand(object objArguments)
        {
            // The as-cast gives null for any non-string argument.
            var strNewName = objArguments as String;

            if (strNewName != FileName && strNewName != "")
            {
                // The old base name without extension is what dependency paths contain as a folder
                // segment. For example "clip.mp4" gives "clip", so "clip/part1.jpg" later becomes
                // "newname/part1.jpg".
                string oldFileName = Path.GetFileNameWithoutExtension(FileName);
                // FileName is updated before any file work, and also when Family is null and
                // nothing else happens.
                FileName = strNewName;

                String strDataPath = ServicesLocator.Resolve<IPresentationService>().PresentationFolders.GetAbsoluteResourcesFolder();

                if (Family != null)
                {
                    // This is the first candidate target, for example
                    // "<resources>\Images\newname.png". The copy task may replace it below.
                    String strPath = Path.Combine(strDataPath, Family.LocalDirectoryName, strNewName);

                    bool bIsMultipleOccurency = false;

                    if (m_refResourcesLibraryService != null)
                    {
                        // More than one occurrence means another definition shares the file. In
                        // that case the file is neither moved aside nor marked removed.
                        bIsMultipleOccurency = (m_refResourcesLibraryService.GetResourceOccurences(this) > 1);
                    }

                    if (!bIsMultipleOccurency)
                    {
                        // RenameOldResource also reassigns Source to the temporary path. FilePath,
                        // read from Source below, therefore names the moved file.
                        RenameOldResource(strDataPath);
                        if (m_refResourcesLibraryService != null)
                        {
                            m_refResourcesLibraryService.MarkResourceRemoved(this);
                        }
                    }

                    FilePath = Source.LocalPath;
                    // This copy task is not run. It is only asked for the rename path and whether
                    // it keeps files in a subdirectory.
                    IAsyncCopyTask refCopyTask = Family.CreateCopyTask(strDataPath);

                    if (refCopyTask != null)
                    {

                        // Retrieve the actual path we will use for the copy
                        try
                        {
                            // Use the copy module to retrieve the dataUri to use
                            strPath = refCopyTask.GetRenamePath(FilePath, strPath);
                        }
                        catch (Exception)
                        {
                            // The copy failed, so the steps below keep the resource on the file it
                            // was read from, and that file is taken off the list removed on close.
                            Status = ResourceDefinitionStatus.NotFound;
                            // In the fallback, the target path and the new name both fall back to
                            // the file the resource was read from.
                            strPath = FilePath;
                            strNewName = Path.GetFileName(FilePath);
                            if (m_refResourcesLibraryService != null)
                            {
                                m_refResourcesLibraryService.UpdateRemovedResourcesList(FilePath);
                            }
                        }
                    }

                    // Only text followed by "/" is replaced, so a file whose name merely contains
                    // the old base name is not altered. Explicit Uris are rebuilt from their
                    // AbsolutePath.
                    foreach (ResourceDependencyModel refDependency in this.Model.Dependencies)
                    {
                        // The base name of the final new name is the same on every pass of the
                        // loop.
                        string newFileName = Path.GetFileNameWithoutExtension(strNewName);
                        if (refDependency.URI is ExplicitUriValueModel)
                        {
                            var uri = (refDependency.URI as ExplicitUriValueModel).ExplicitUri.AbsolutePath;

                            (refDependency.URI as ExplicitUriValueModel).ExplicitUri = new Uri(uri.Replace(oldFileName + "/", newFileName + "/"));
                        }
                        else if (refDependency.URI is DataUriValueModel)
                        {
                            (refDependency.URI as DataUriValueModel).DataRelativePath = (refDependency.URI as DataUriValueModel).DataRelativePath.Replace(oldFileName + "/", newFileName + "/");
                        }
                        else if (refDependency.URI is LocalUriValueModel)
                        {
                            (refDependency.URI as LocalUriValueModel).LocalRelativePath = (refDependency.URI as LocalUriValueModel).LocalRelativePath.Replace(oldFileName + "/", newFileName + "/");
                        }
                    }

                    DataUriValueModel refNewUri = new DataUriValueModel() { ServicesLocator = this.ServicesLocator };
                    // When the copy task uses a subdirectory, the relative path keeps the file's
                    // immediate parent folder. For example "…\Images\newname\newname.html" gives
                    // "Images\newname\newname.html". Otherwise it gives "Images\newname.png".
                    if (!refCopyTask.HasSubdirectory())
                    {
                        strNewName = Path.GetFileName(strPath);
                        refNewUri.DataRelativePath = Path.Combine(Family.LocalDirectoryName, strNewName);
                        Source = new Uri(strPath);
                    }
                    else
                    {
                        strNewName = Path.GetFileName(strPath);
                        var strDir = Path.GetFileName(Path.GetDirectoryName(strPath));
                        refNewUri.DataRelativePath = Path.Combine(Family.LocalDirectoryName, strDir + "\\" + strNewName);
                        Source = new Uri(strPath);
                    }                    

                    // The displayed name comes from the family's formatting of the final path, not
                    // from the raw argument.
                    Name = Family.GetDisplayedName(strPath);

                    // The new default value is written with the undo manager disabled, as in the
                    // other flows of this class.
                    UndoHelper.DisableUndoManager(this.ServicesLocator);
                    Model.DefaultValue = refNewUri;
                    UndoHelper.EnableUndoManager(this.ServicesLocator);

                    // The status ends as Available whichever branch ran above, including the catch
                    // fallback that set NotFound.
                    Status = ResourceDefinitionStatus.Available;
                }
            }
        }

        /// <summary>
        /// Always true, so the rename command is never disabled by its state.
        /// </summary>
        protected bool CanExecuteNameEditedCommand(object objArguments)
        {
            return true;
        }

        #endregion
        #region Properties


        /// <summary>
        /// Gets/Sets the <see cref="IIFWServicesLocator"/> associated to the current <see cref="DesignResourceDefinition"/> instance
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; set; }

        /// <summary>
        /// Gets/Sets the identifier 
        /// </summary>
        public String Key
        {
            // Key is copied from the model in the constructor and raises no change notification.
            get { return m_strKey; }
            set
            {
                if (value != m_strKey)
                {
                    m_strKey = value;
                }
            }
        }

        /// <summary>
        /// Gets/Sets the source definition type (file or directory)
        /// </summary>
        public ResourceDefinitionType SourceType
        {
            // Set by UpdateSource from what exists on disk. ReplaceUri branches on it, using the
            // current value rather than the type of the new path.
            get { return m_strSourceType; }
            set
            {
                if (value != m_strSourceType)
                {
                    m_strSourceType = value;
                    NotifyPropertyChanged("SourceType");
                }
            }
        }

        /// <summary>
        /// Gets/Sets the name of the resource definition as displayed to the end-user
        /// </summary>
        public string Name
        {
            // While m_bIsNameLocked is set (from Embed's placeholder step until
            // OnCopyTaskCompleted), assignments are ignored without notice. A real change raises
            // PropertyChanged and then NameChanged with the old and new values.
            get { return m_strName; }
            set
            {
                var strOldName = m_strName;
                if (value != m_strName && !m_bIsNameLocked)
                {
                    m_strName = value;
                    NotifyPropertyChanged("Name");
                    RaiseNameChanged(strOldName, m_strName);
                }
            }
        }

        /// <summary>
        /// Name changed event
        /// </summary>
        public event IFWPropertyChangedEventHandler<String> NameChanged;

        /// <summary>
        /// The null check avoids invoking the event when no handler is attached.
        /// </summary>
        protected void RaiseNameChanged(string refOldValue, String refNewValue)
        {
            if (NameChanged != null)
            {
                NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }


        /// <summary>
        /// Gets/Sets the fileName of the resource definition
        /// </summary>
        public string FileName
        {
            // FileName is the last path segment from GetUriFileName, or the edited name in
            // ExecuteNameEditedCommand.
            get { return m_strFileName; }
            set
            {
                if (value != m_strFileName)
                {
                    m_strFileName = value;
                    NotifyPropertyChanged("FileName");
                }
            }
        }

        /// <summary>
        /// Gets/Sets the filePath of the resource definition
        /// </summary>
        public string FilePath
        {
            // Holds the path the copy reads from (Embed) or the target inside the presentation
            // (ReplaceUri). It raises no notification.
            get { return m_strFilePath; }
            set
            {
                if (value != m_strFilePath)
                {
                    m_strFilePath = value;
                }
            }
        }

        /// <summary>
        /// Gets/Sets the source of the resource definition in the filesystem
        /// </summary>
        public Uri Source
        {
            // Order on change: the HandleSourceChanged hook, then PropertyChanged, then
            // SourceChanged. Last, Thumbnail is cleared, so the next read of Thumbnail rebuilds it
            // for the new source.
            get { return m_refSource; }
            set
            {
                Uri refOldValue = m_refSource;
                if (m_refSource != value)
                {
                    m_refSource = value;

                    HandleSourceChanged(refOldValue, m_refSource);

                    NotifyPropertyChanged("Source");
                    RaiseSourceChanged(refOldValue, m_refSource);

                    Thumbnail = null;
                }
            }
        }

        /// <summary>
        /// Occurens when the source path has chagned
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> SourceChanged;

        /// <summary>
        /// Passes the previous and current Uri to SourceChanged handlers, if any are attached.
        /// </summary>
        protected void RaiseSourceChanged(Uri refOldValue, Uri refNewValue)
        {
            if (SourceChanged != null)
            {
                SourceChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// An empty hook for derived classes. It runs after the field is updated and before any
        /// notification.
        /// </summary>
        protected virtual void HandleSourceChanged(Uri refOldValue, Uri refNewValue)
        {

        }

        /// <summary>
        /// Get/Sets the status of the resource definition
        /// </summary>
        public ResourceDefinitionStatus Status
        {
            // ValidateStatusChange decides whether the assignment takes effect. By default an
            // equal value is rejected, so re-setting the same status raises nothing.
            // HandleStatusChanged runs before the notifications.
            get { return m_refStatus; }
            set
            {
                ResourceDefinitionStatus refOldValue = m_refStatus;

                if (ValidateStatusChange(refOldValue, value))
                {
                    m_refStatus = value;

                    HandleStatusChanged(refOldValue, m_refStatus);

                    NotifyPropertyChanged("Status");
                    RaiseStatusChanged(refOldValue, m_refStatus);
                }
            }
        }

        /// <summary>
        /// Occurs when the status has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<ResourceDefinitionStatus> StatusChanged;

        /// <summary>
        /// Passes the old and new status to StatusChanged handlers, if any are attached.
        /// </summary>
        protected void RaiseStatusChanged(ResourceDefinitionStatus refOldValue, ResourceDefinitionStatus refNewValue)
        {
            if (StatusChanged != null)
            {
                StatusChanged(this, new IFWPropertyChangedEventArgs<ResourceDefinitionStatus>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Checks whether the required status change
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refRequestedValue"></param>
        /// <returns></returns>
        protected virtual bool ValidateStatusChange(ResourceDefinitionStatus refOldValue, ResourceDefinitionStatus refRequestedValue)
        {
            // Derived classes can override this to refuse particular transitions. Here it only
            // filters out assignments that do not change the value.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Leaving Available clears the thumbnail. Because CreateThumbnail also returns early
        /// unless the status is Available, the thumbnail stays empty until the resource is
        /// available again.
        /// </summary>
        protected virtual void HandleStatusChanged(ResourceDefinitionStatus refOldValue, ResourceDefinitionStatus refNewValue)
        {
            if (refNewValue != ResourceDefinitionStatus.Available)
            {
                Thumbnail = null;
            }
        }

        /// <summary>
        /// Get/Sets the local path of the resource definition
        /// </summary>
        public string LocalPath
        {
            // Set by Embed to the destination folder of the copy. It is also the output folder
            // handed to the converter pool.
            get { return m_strLocalPath; }
            set
            {
                if (value != m_strLocalPath)
                {
                    m_strLocalPath = value;
                }
            }
        }

        /// <summary>
        /// Gets/Sets the <see cref="ResourceModel"/> associated to the resource definition
        /// </summary>
        public ResourceModel Model
        {
            // HandleModelChanged runs only on an actual change, including Dispose's assignment of
            // null.
            get { return m_refModel; }
            set
            {
                ResourceModel refOldValue = m_refModel;
                if (value != m_refModel)
                {
                    m_refModel = value;

                    HandleModelChanged(refOldValue, m_refModel);
                }
            }
        }

        /// <summary>
        /// Sets IsIconResource when the model's infos hold a "Tags" entry containing "icon" in any
        /// case. For example "UI, Icons" gives true. Without a Tags entry the flag keeps its
        /// previous value.
        /// </summary>
        private void HandleModelChanged(ResourceModel refOldValue, ResourceModel refNewValue)
        {
            string strTags;
            if (refNewValue != null && refNewValue.Infos != null && refNewValue.Infos.TryGetValue("Tags", out strTags))
            {
                IsIconResource = (strTags != null && strTags.ToLowerInvariant().Contains("icon"));
            }
        }

        /// <summary>
        /// Gets/Sets the <see cref="DesignResourceFamily"/> associated to the resource definition
        /// </summary>
        public DesignResourceFamily Family
        {
            // Family supplies the folder name, the copy task, the converter, the display name and
            // the thumbnail. Most flows in this class assume it is set.
            get { return m_refFamily; }
            set
            {
                if (m_refFamily != value)
                {
                    m_refFamily = value;
                    NotifyPropertyChanged("Family");
                }
            }
        }

        /// <summary>
        /// Gets/Sets whether the resource definition is referenced in the Presentation
        /// </summary>
        public bool IsReferenced
        {
            // Refresh recomputes this from the model's reference count. IsReferencedChanged is
            // raised only when the value flips.
            get { return m_refIsReferenced; }
            set
            {
                bool refOldValue = m_refIsReferenced;
                if (refOldValue != value)
                {
                    m_refIsReferenced = value;
                    NotifyPropertyChanged("IsReferenced");
                    RaiseIsReferencedChanged(refOldValue, m_refIsReferenced);
                }
            }
        }

        /// <summary>
        /// Occurs when the referenced property changes
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsReferencedChanged;

        protected void RaiseIsReferencedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsReferencedChanged != null)
            {
                IsReferencedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Gets/Sets the original size of this resource.
        /// </summary>
        public Size OriginalSize
        {
            // Starts as Size.Empty. The video branch of UpdateOriginalSize writes the field
            // directly from a callback and raises the notification itself.
            get { return m_refOriginalSize; }
            set
            {
                if (m_refOriginalSize != value)
                {
                    m_refOriginalSize = value;
                    NotifyPropertyChanged("OriginalSize");
                }
            }
        }

        /// <summary>
        /// Gets/Sets the thumbnail content associated to the design definition
        /// </summary>
        public Uri Thumbnail
        {
            // Reading the thumbnail while it is null asks the family to create one through
            // CreateThumbnail. If nothing gets stored, every read tries again.
            get
            {
                if (m_refThumbnail == null)
                {
                    CreateThumbnail();
                }

                return m_refThumbnail;
            }
            // Goes through the same validate, handle, notify and raise sequence as Status.
            // Assigning null when the field is already null does nothing.
            set
            {
                Uri refOldValue = m_refThumbnail;
                if (ValidateThumbnailChange(refOldValue, value))
                {
                    m_refThumbnail = value;

                    HandleThumbnailChanged(refOldValue, m_refThumbnail);

                    NotifyPropertyChanged("Thumbnail");
                    RaiseThumbnailChanged(refOldValue, m_refThumbnail);
                }
            }
        }

        /// <summary>
        /// Occurs when the <see cref="Thumbnail"/> property changes
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> ThumbnailChanged;

        /// <summary>
        /// Passes the old and new thumbnail Uri to ThumbnailChanged handlers, if any are attached.
        /// </summary>
        protected void RaiseThumbnailChanged(Uri refOldValue, Uri refNewValue)
        {
            if (ThumbnailChanged != null)
            {
                ThumbnailChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// By default only real changes pass. Derived classes may narrow this.
        /// </summary>
        protected virtual bool ValidateThumbnailChange(Uri refOldValue, Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// An empty hook that runs after the field is stored and before the notifications.
        /// </summary>
        protected virtual void HandleThumbnailChanged(Uri refOldValue, Uri refNewValue)
        {

        }

        /// <summary>
        /// Gets/Sets whether the resource is an icon or not
        /// </summary>
        public bool IsIconResource
        {
            // Switches the target folder from the family folder to the style icons folder in
            // ReplaceUri, Embed and ContentFinalize.
            get
            {
                return m_refIsIconResource;
            }

            set
            {
                if (value != m_refIsIconResource)
                {
                    m_refIsIconResource = value;
                    NotifyPropertyChanged("IsIconResource");
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the extension of the default value's data-relative path, for example ".png" for
        /// "Images/a.png". If the default value is not a DataUriValueModel, it shows a message and
        /// returns the literal "Error", which callers must check for.
        /// </summary>
        public string GetExtension()
        {
            DataUriValueModel dataUri = new DataUriValueModel();

            dataUri = Model.DefaultValue as DataUriValueModel;
            if (dataUri != null)
            {
               return Path.GetExtension(dataUri.DataRelativePath);  
            }

            // This branch is the one reached before ContentFinalize has stored a data-relative
            // Uri. The message shown to the user describes it as a copy still in progress.
            Microsoft.Windows.Controls.MessageBox.Show("Unable to replace resource because it is still being copied to this project. Please try again later.", "TelveFen Composer", MessageBoxButton.OK, MessageBoxImage.Hand);
            return "Error";
        }
        /// <summary>
        /// Replaces the resource definition URI with a new one
        /// </summary>
        /// <param name="strNewPath"></param>
        public void ReplaceUri(string strNewPath)
        {
            // Points this definition at a new file or folder and copies it into the presentation.
            // An empty string does nothing. Dependencies are rebuilt, a collision gets a unique
            // name, and the model receives the new relative Uri, length and modification date.
            if (strNewPath != "")
            {
                String strDataPath = ServicesLocator.Resolve<IPresentationService>().PresentationFolders.GetAbsoluteResourcesFolder();

                string strNewPresentationPath;

                DataUriValueModel refNewUri = new DataUriValueModel() { ServicesLocator = this.ServicesLocator };

                // Existing dependencies are dropped first. The directory branch refills them
                // through CopyFilesInFolder, and the file branch through the copy completion of
                // Embed.
                Model.Dependencies.Clear();

                // These minimum values remain if the path exists as neither file nor folder, or if
                // reading fails, and they are still written to the model below. A folder only
                // updates the date, so its length stays long.MinValue.
                long fileLength = long.MinValue;
                DateTime lastWriteTimeUtc = DateTime.MinValue;
                try
                {
                    if (File.Exists(strNewPath))
                    {
                        FileInfo fileInfo = new FileInfo(strNewPath);

                        fileLength = fileInfo.Length;
                        lastWriteTimeUtc = fileInfo.LastWriteTimeUtc;
                    }
                    else if (Directory.Exists(strNewPath))
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(strNewPath);
                        lastWriteTimeUtc = dirInfo.LastWriteTimeUtc;
                    }
                }
                catch (Exception ex)
                {
                    // Errors here are logged and the replacement goes on with the defaults above.
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error reading resource file info", ex, IFWLogPriority.High);
                }

                if (SourceType == ResourceDefinitionType.Directory)
                {
                    // For a path with a trailing separator, such as "C:\in\pics\", GetFileName
                    // returns an empty string. The name is then taken from the parent, so
                    // GetDirectoryName gives "C:\in\pics" and GetFileName gives "pics".
                    string strNewName = Path.GetFileName(strNewPath);
                    if (string.IsNullOrEmpty(strNewName))
                    {
                        strNewName = Path.GetFileName(Path.GetDirectoryName(strNewPath));
                    }
                    strNewPresentationPath = Path.Combine(strDataPath, Family.LocalDirectoryName, strNewName);

                    // An existing folder of the same name gets a unique name from the service,
                    // where true marks it as a directory. Without the service, files are copied
                    // into the existing folder.
                    if (Directory.Exists(strNewPresentationPath))
                    {
                        if (m_refResourcesLibraryService != null)
                        {
                            strNewPresentationPath = m_refResourcesLibraryService.MakeUniqueFilePath(strNewPresentationPath, true);
                        }

                        strNewName = Path.GetFileName(strNewPresentationPath);
                    }
                    refNewUri.DataRelativePath = Path.Combine(Family.LocalDirectoryName, strNewName);
                    if (m_refResourcesLibraryService != null)
                    {

                        bool bIsMultipleOccurency = false;

                        // The old resource is marked removed only when no other definition shares
                        // it.
                        bIsMultipleOccurency = (m_refResourcesLibraryService.GetResourceOccurences(this) > 1);
                        if (!bIsMultipleOccurency)
                        {
                            m_refResourcesLibraryService.MarkResourceRemoved(this);
                        }
                    }

                    // CreateDirectory does nothing if the folder already exists.
                    Directory.CreateDirectory(strNewPresentationPath);
                    // Copies recursively, flattening subfolders into the single destination
                    // folder, and adds a dependency for each copied file.
                    CopyFilesInFolder(strNewPath, strNewPresentationPath);

                    // In this branch Source is left unchanged. Only Name, and further down
                    // FilePath and the model's Uri, reflect the new folder.
                    Name = strNewName;
                }
                else
                {
                    string strNewName = Path.GetFileName(strNewPath);
                    string imagesFolder = this.ServicesLocator.Resolve<IPresentationService>().PresentationFolders.GetAbsoluteStyleIconsFolder();
                    // Icon resources go to the style icons folder when one is configured.
                    // Everything else goes to the family folder.
                    string strLocalFamilyDirectory = (IsIconResource == true && string.IsNullOrEmpty(imagesFolder) == false) ? imagesFolder : Family.LocalDirectoryName;
                    strNewPresentationPath = Path.Combine(strDataPath, strLocalFamilyDirectory, strNewName);

                    bool bIsMultipleOccurency = false;
                    if (m_refResourcesLibraryService != null)
                    {
                        // More than one occurrence means the current file is shared, so it is
                        // neither moved aside nor marked removed below.
                        bIsMultipleOccurency = (m_refResourcesLibraryService.GetResourceOccurences(this) > 1); 
                    }

                    // On a name clash, this definition's current file is moved to a temporary name
                    // (when not shared), and the new copy gets a unique name from the service.
                    if (File.Exists(strNewPresentationPath))
                    {
                        if (!bIsMultipleOccurency)
                        {
                            RenameOldResource(strDataPath);
                        }

                        if (m_refResourcesLibraryService != null)
                        {
                            strNewPresentationPath = m_refResourcesLibraryService.MakeUniqueFilePath(strNewPresentationPath, false);
                        }

                        strNewName = Path.GetFileName(strNewPresentationPath);
                    }
                    refNewUri.DataRelativePath = Path.Combine(strLocalFamilyDirectory, strNewName);

                    if (m_refResourcesLibraryService != null)
                    {
                        if (!bIsMultipleOccurency)
                        {
                            m_refResourcesLibraryService.MarkResourceRemoved(this);
                        }
                    }

                    // Source must point at the new external file before Embed, because Embed
                    // copies from Source.LocalPath.
                    Source = new Uri(strNewPath);

                    IResourceFamilyLibrary refServices = ServicesLocator.Resolve<IResourceFamilyLibrary>();
                    // The family is looked up again so the copy task and converter match the new
                    // file type.
                    Family = refServices.GetResourceFamilyForUri(Source);

                    // Passing false skips the family's placeholder media, so the name is not
                    // locked during the copy. The copy runs asynchronously, and ContentFinalize
                    // later replaces the default value written below.
                    Embed(false);

                    Name = strNewName;
                }

                // This overwrites the value Embed stored, so after the call FilePath names the
                // destination inside the presentation.
                FilePath = strNewPresentationPath;

                // Model length and date come from the values captured before the copy.
                UndoHelper.DisableUndoManager(this.ServicesLocator);
                Model.DefaultValue = refNewUri;
                Model.Length = fileLength;
                Model.LastModificationDate = lastWriteTimeUtc;
                UndoHelper.EnableUndoManager(this.ServicesLocator);
            }
        }

        /// <summary>
        /// Copies Source into the presentation's resources through the family's copy task. It picks
        /// LocalPath (style icons folder or family folder), creates that folder, and prepares a
        /// converter. When useDefaultResource is set and the family has default media, it shows
        /// that media as a placeholder and locks the name. It then sets Copying and starts the
        /// copy. Nothing happens without a family.
        /// </summary>
        public void Embed(bool useDefaultResource = true)
        {
            // Get ressource dir in telvefen
            String strDataPath = ServicesLocator.Resolve<IPresentationService>().PresentationFolders.GetAbsoluteResourcesFolder();

            if (Family != null)
            {
                // Building path and make sure it exists
                if (IsIconResource == true)
                {
                    // For icons, LocalPath is the style icons folder as returned, rather than a
                    // path combined under the resources folder.
                    string imagesFolder = this.ServicesLocator.Resolve<IPresentationService>().PresentationFolders.GetAbsoluteStyleIconsFolder();
                    LocalPath = imagesFolder;
                }
                else
                {
                    LocalPath = Path.Combine(strDataPath, Family.LocalDirectoryName);
                }
                // The destination folder is created up front so the copy task can write into it.
                if (!Directory.Exists(LocalPath))
                {
                    Directory.CreateDirectory(LocalPath);
                }

                // Updating chain
                m_refCopyTask = Family.CreateCopyTask(strDataPath);
                // Whether a converter is present decides, after the copy, between conversion and
                // direct finalization. Refresh also leaves the status alone while one is held.
                m_refConverter = Family.CreateConverter();

                // Copy task being defined
                if (m_refCopyTask != null)
                {
                    if (useDefaultResource && Family != null && Family.DefaultMediaUri != null)
                    {
                        // The name stays locked until OnCopyTaskCompleted. If the existence checks
                        // below return early, no completion handler is attached, so the lock and
                        // the Copying status stay in place.
                        m_bIsNameLocked = true;

                        UndoHelper.DisableUndoManager(this.ServicesLocator);
                        Model.DefaultValue = new DataUriValueModel() { DataRelativePath = Family.DefaultMediaUri };
                        UndoHelper.EnableUndoManager(this.ServicesLocator);
                    }

                    // Copying also stops UpdateSource from overwriting the status while the copy
                    // is pending.
                    Status = ResourceDefinitionStatus.Copying;
                    FilePath = Source.LocalPath;

                    try
                    {
                        // GetAttributes throws for a missing path. The catch below turns that into
                        // NotFound.
                        FileAttributes attr = File.GetAttributes(FilePath);

                        if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            if (!Directory.Exists(FilePath))
                            {
                                return;
                            }
                        }
                        else
                        {
                            if (!File.Exists(FilePath))
                            {
                                return;
                            }
                        }

                        // Register handler
                        m_refCopyTask.AsyncTaskCompleted += OnCopyTaskCompleted;
                        // The handler is attached before Copy starts, so a completion raised
                        // during the call is still received.
                        m_refCopyTask.Copy(FilePath, LocalPath);
                    }
                    catch (Exception e)
                    {
                        // Only the stack trace is logged. The null locator is passed as the
                        // logger's first argument.
                        IFWLoggerHelper.WriteWarningEntry(null, "Unable to copy the resource file exception: " + e.StackTrace, IFWLogPriority.High);
                        Status = ResourceDefinitionStatus.NotFound;
                    }
                }
            }
        }

        /// <summary>
        /// Verifies whether the URI used as source is Available
        /// </summary>
        /// <returns></returns>
        public bool VerifySource()
        {
            // True only for an absolute Uri naming an existing file or folder.
            return (Source != null && IsResourceFileExists(Source));
        }

        /// <summary>
        /// Re-checks the source on disk and recomputes IsReferenced. A valid source becomes
        /// Available only when no converter is pending, so a resource being converted keeps its
        /// status.
        /// </summary>
        public void Refresh()
        {
            if (VerifySource())
            {
                // Update status
                if (m_refConverter == null)
                {
                    Status = ResourceDefinitionStatus.Available;
                }
            }
            else
            {
                // Ressource is not available
                Status = ResourceDefinitionStatus.NotFound;
            }

            if (Model != null)
            {
                // Referenced means the model reports at least one reference in the presentation.
                IsReferenced = (Model.GetModelReferenceCount() > 0);
            }
            else
            {
                IsReferenced = false;
            }
        }

        /// <summary>
        /// Returns the display name, so bound lists show Name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Derives the properties from the model's default value in one of three ways. Data and
        /// explicit Uris give the source, type, status, family, name and size. A local Uri is
        /// resolved under the presentation folder. Any other value becomes "Not found" with an
        /// unknown family.
        /// </summary>
        protected virtual void UpdateSource()
        {
            if (Model.DefaultValue is DataUriValueModel || Model.DefaultValue is ExplicitUriValueModel)
            {
                Uri refUri = null;

                // If we are in preview mode, and referencing one of these resources,
                // we need to change source otherwise proper runtime link will not be kept     

                if (Model.DefaultValue is DataUriValueModel)
                {
                    refUri = Model.RuntimeData as Uri;
                }
                else
                {
                    refUri = Model.DefaultValue.Data as Uri;
                }

                // refUri must be non-null here, because GetUriFileName throws
                // ArgumentNullException on null.
                FileName = GetUriFileName(refUri);
                Source = refUri;
                SourceType = GetSourceType(refUri);
                // While a copy is pending, the status set by Embed is kept. Otherwise the status
                // passes briefly through Checking before its final value.
                if (Status != ResourceDefinitionStatus.Copying)
                {
                    Status = ResourceDefinitionStatus.Checking;
                    if (VerifySource())
                    {
                        Status = ResourceDefinitionStatus.Available;
                    }
                    else
                    {
                        Status = ResourceDefinitionStatus.NotFound;
                    }
                }

                // The family is resolved from the new Source. The display name then comes from
                // that family, unlike the local-Uri branch below.
                IResourceFamilyLibrary refServices = ServicesLocator.Resolve<IResourceFamilyLibrary>();
                Family = refServices.GetResourceFamilyForUri(Source);
                Name = Family.GetDisplayedName(refUri.LocalPath);

                // Runs after Family is set, because the size lookup switches on the family name.
                UpdateOriginalSize();
            }
            else if (Model.DefaultValue is LocalUriValueModel)
            {
                LocalUriValueModel refUri = Model.DefaultValue as LocalUriValueModel;

                // The absolute path is the presentation folder joined with the relative path by a
                // backslash.
                string strAbsolutePath = this.ServicesLocator.Resolve<IPresentationService>().Folder + @"\" +
                    refUri.LocalRelativePath;
                // During unit tests the missing-path exit is skipped, so the code continues with a
                // path that may not exist.
                if (!((ServicesLocator.Resolve<IIFWRuntimeService>() as IPlayerRuntimeStatusService).IsRunningUnitTests) && 
                    !Directory.Exists(strAbsolutePath) && !File.Exists(strAbsolutePath))
                {
                    Status = ResourceDefinitionStatus.NotFound;
                    // In this exit the previous Source and Name are kept, and only the status and
                    // the family change.
                    Family = new UnknownDesignResourceFamily();

                    return;
                }

                Uri fileUrl = new Uri(strAbsolutePath, UriKind.RelativeOrAbsolute);

                // Here Name is the last path segment from GetUriFileName, not the family's
                // displayed name.
                Name = GetUriFileName(fileUrl);
                Source = fileUrl;

                SourceType = GetSourceType(fileUrl);

                if (VerifySource())
                {
                    Status = ResourceDefinitionStatus.Available;
                }
                else
                {
                    Status = ResourceDefinitionStatus.NotFound;
                }

                IResourceFamilyLibrary refServices = ServicesLocator.Resolve<IResourceFamilyLibrary>();
                Family = refServices.GetResourceFamilyForUri(Source);

                // used by cleaner
                if (m_refResourcesLibraryService != null)
                {
                    // The full path is passed, matching how the rename fallback takes a file off
                    // the same list.
                    m_refResourcesLibraryService.UpdateRemovedResourcesList(Path.GetFullPath(strAbsolutePath));
                }

                UpdateOriginalSize();
            }
            else
            {
                // Any other kind of default value gets these fixed values, and Source is left as
                // it was.
                this.Name = "Not found";
                Status = ResourceDefinitionStatus.NotFound;
                this.Family = new UnknownDesignResourceFamily();
            }
        }

        /// <summary>
        /// Fills OriginalSize according to the family name. "Image" and "Flash" are read
        /// synchronously, "Video" through a callback, and other families are left unchanged.
        /// Nothing is done when Source ends with the family's default media, which is the
        /// placeholder Embed sets during a copy. Failures are logged.
        /// </summary>
        protected virtual void UpdateOriginalSize()
        {
            try
            {
                if (Source != null && Family != null && Family.DefaultMediaUri != null &&
                    Source.OriginalString.EndsWith(Family.DefaultMediaUri))
                {
                    // Quick fix. This hides some bugs with some image resources we do not display.
                    return;
                }

                // A null Source makes this line throw. The catch below logs that as an error.
                if (File.Exists(Source.LocalPath))
                {
                    switch (Family.Name)
                    {
                        case "Image":
                            OriginalSize = IFWMediaHelper.GetImageSizeFromUri(Source);
                            break;
                        case "Video":
                            // The video callback stores the size in the field and posts the
                            // notification through InvokeOnUIThread at DataBind priority, so
                            // bindings update on the UI thread.
                            IFWMediaHelper.GetVideoInfos(Source, infos =>
                                                                     {
                                                                         if (infos != null)
                                                                         {
                                                                             m_refOriginalSize = infos.DisplaySize;
                                                                             this.InvokeOnUIThread(() => NotifyPropertyChanged("OriginalSize"), DispatcherPriority.DataBind);
                                                                         }
                                                                     }, false);
                            break;
                        case "Flash":
                            OriginalSize = IFWMediaHelper.GetFlashSizeFromUri(Source);
                            break;
                    }
                }
                else
                {
                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Resource '" + Source + "' does not exist.");
                }
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to update original size of resource '" + Source + "'.", ex);
            }
        }


        /// <summary>
        /// Copies all files included in strNewPath directory in strNewPresentationPath
        /// if they do not allreay exist in the destination
        /// </summary>
        /// <param name="strNewPath"></param>
        /// <param name="strNewPresentationPath"></param>
        private void CopyFilesInFolder(string strNewPath, string strNewPresentationPath)
        {
            // Only files whose extension, lowercased and including the dot, appears in the
            // family's list are copied and recorded, for example ".jpg". A file already at the
            // destination is not overwritten but still becomes a dependency. Subfolders are copied
            // into the same destination, so "src\a\x.jpg" and "src\b\x.jpg" both map to
            // "dest\x.jpg", and the second one is skipped.
            DirectoryInfo refDirInfo = new DirectoryInfo(strNewPath);
            FileInfo[] refFileInfos = refDirInfo.GetFiles();

            foreach (FileInfo refCurrentInfo in refFileInfos)
            {

                if (refCurrentInfo != null && Family != null)
                {
                    string extension = Path.GetExtension(refCurrentInfo.FullName);
                    string[] autorizedFileExtensions = Family.AutorizedFileExtensionsInDirectory;

                    if (autorizedFileExtensions.Contains(extension.ToLowerInvariant()))
                    {

                        string strNewResourceFilepath = Path.Combine(strNewPresentationPath, refCurrentInfo.Name);
                        if (!File.Exists(strNewResourceFilepath))
                        {
                            refCurrentInfo.CopyTo(strNewResourceFilepath, false);
                        }

                        FileInfo refNewFileInfo = new FileInfo(strNewResourceFilepath);
                        Model.Dependencies.Add(new ResourceDependencyModel
                        {
                            Length = refNewFileInfo.Length,
                            URI = GetURIFromPath(strNewResourceFilepath, true),
                            ServicesLocator = this.ServicesLocator,
                            LastModificationDate = refNewFileInfo.LastWriteTimeUtc
                        });
                    }
                }
            }

            // Recursing with the same destination is what flattens the folder tree.
            string[] refTmpArray = Directory.GetDirectories(strNewPath);
            foreach (string refStr in refTmpArray)
            {
                CopyFilesInFolder(refStr, strNewPresentationPath);
            }
        }

        /// <summary>
        /// Handles the end of the copy started by Embed, unlocking the name first. On success it
        /// records the copy task's dependencies, releases the task, and then queues conversion or
        /// finalizes directly. On failure it releases the task, drops the converter, sets NotFound,
        /// and reports through the library service.
        /// </summary>
        void OnCopyTaskCompleted(object sender, AsyncTaskCompletedEventArgs e)
        {
            // Copy completed  
            m_bIsNameLocked = false;

            if (m_refCopyTask != null)
            {
                if (e.Error == null)
                {
                    // Each dependency path is made data-relative with the task's subdirectory
                    // flag.
                    var dependencies = m_refCopyTask.GetResourceDependencies();

                    if (dependencies != null && Model != null && Model.Dependencies != null)
                    {
                        foreach (ResourceDependencyDefinition def in dependencies)
                        {
                            Model.Dependencies.Add(new ResourceDependencyModel
                            {
                                Length = def.Length,
                                URI = GetURIFromPath(def.URI, m_refCopyTask.HasSubdirectory()),
                                ServicesLocator = this.ServicesLocator,
                                LastModificationDate = def.LastModificationDate
                            });
                        }
                    }

                    // The task is detached and cleared before any conversion, so Dispose no longer
                    // tries to cancel it.
                    m_refCopyTask.AsyncTaskCompleted -= OnCopyTaskCompleted;
                    m_refCopyTask.Dispose();
                    m_refCopyTask = null;

                    // Perform conversion if needed
                    if (m_refConverter != null)
                    {
                        // If the converter cannot handle the copied file, the resource is marked
                        // NotFound and nothing more is done.
                        if (m_refConverter.CanConvert(e.Result))
                        {
                            Status = ResourceDefinitionStatus.Converting;
                            m_refConverter.AsyncTaskCompleted += OnConvertCompleted;

                            // The pool runs the conversion into LocalPath. OnConvertCompleted
                            // receives the result.
                            ContentConverterPool.Instance.AddTask(m_refConverter, e.Result, LocalPath);
                        }
                        else
                        {
                            Status = ResourceDefinitionStatus.NotFound;
                        }
                    }
                    else
                    {
                        // When no conversion is performed simply finalize task
                        ContentFinalize(e.Result, e.Parameter);
                    }
                }
                else
                {
                    // Task has ended badly

                    m_refCopyTask.AsyncTaskCompleted -= OnCopyTaskCompleted;
                    m_refCopyTask.Dispose();
                    m_refCopyTask = null;

                    if (m_refConverter != null)
                    {
                        m_refConverter = null;
                    }

                    // After a failed copy the resource is marked NotFound, removed from the
                    // library, and the error is reported to the library's copy-failed listeners.
                    Status = ResourceDefinitionStatus.NotFound;

                    if (m_refResourcesLibraryService != null)
                    {
                        m_refResourcesLibraryService.RemoveResource(this);
                        m_refResourcesLibraryService.RaiseCopyFailed(e.Error);
                    }
                }
            }
        }

        /// <summary>
        /// On error or cancellation the user sees a message and the status becomes NotFound.
        /// Otherwise the converter is detached and cleared, and ContentFinalize runs on the result
        /// with no subdirectory.
        /// </summary>
        void OnConvertCompleted(object sender, AsyncTaskCompletedEventArgs e)
        {
            // Convert completed
            if (e.Error != null || e.Canceled == true)
            {
                Microsoft.Windows.Controls.MessageBox.Show("Unable to convert your document, please make sure you have Microsoft Office 2007 installed", "TelveFen Composer", MessageBoxButton.OK, MessageBoxImage.Hand);
                Status = ResourceDefinitionStatus.NotFound;                
                return;
            }
            if (m_refConverter != null)
            {
                m_refConverter.AsyncTaskCompleted -= OnConvertCompleted;
                m_refConverter = null;

                // Finalize
                ContentFinalize(e.Result, null);
            }
        }



        /// <summary>
        /// Called when content is ready (no conversion needed or after asynchronous conversion process)
        /// </summary>
        /// <param name="path"></param>
        public void ContentFinalize(string path, string subDir)
        {
            // Points the model at the content stored in the presentation. With no subdirectory,
            // "C:\…\Images\pic.png" in the family "Images" gives "Images\pic.png". With subDir
            // "pic" it gives "Images\pic/pic.png". Icons use the style icons root folder instead.
            // It then updates Source, names and status, and refreshes cached images.
            DataUriValueModel dataUri = new DataUriValueModel() { ServicesLocator = this.ServicesLocator };                      

            string presentationName = ServicesLocator.Resolve<IPresentationService>().PresentationModel.Name;                      

            string fileName = System.IO.Path.GetFileName(path);
            // The no-subdirectory form needs a non-null path and file name. A null or empty subDir
            // with a null path goes to the other branch.
            if (string.IsNullOrEmpty(subDir) && path != null && fileName != null)
            {
                if (IsIconResource == true)
                {
                    string styleIconsFolder = this.ServicesLocator.Resolve<IPresentationService>().PresentationFolders.StyleIconsRootFolder;
                    dataUri.DataRelativePath = Path.Combine(styleIconsFolder, fileName);
                }
                else
                {
                    dataUri.DataRelativePath = Path.Combine(Family.LocalDirectoryName, fileName);
                }
            }
            else
            {
                if (IsIconResource == true)
                {
                    string styleIconsFolder = this.ServicesLocator.Resolve<IPresentationService>().PresentationFolders.StyleIconsRootFolder;
                    dataUri.DataRelativePath = Path.Combine(styleIconsFolder, subDir + @"/" + Path.GetFileName(path));
                }
                else
                {
                    dataUri.DataRelativePath = Path.Combine(Family.LocalDirectoryName, subDir + @"/" + Path.GetFileName(path));
                }
            }

            UndoHelper.DisableUndoManager(this.ServicesLocator);
            Model.DefaultValue = dataUri;
            // Length and modification date are refreshed only for PDF paths that exist, and each
            // is compared first so that unchanged values are not written.
            if (s_rexPdfFilter.Match(path).Success && File.Exists(path))
            {
                var fileInfo = new FileInfo(path);
                if (Model != null)
                {
                    if (Model.Length != fileInfo.Length)
                    {
                        Model.Length = fileInfo.Length;
                    }
                    if (Model.LastModificationDate != fileInfo.LastWriteTimeUtc)
                    {
                        Model.LastModificationDate = fileInfo.LastWriteTimeUtc;
                    }
                }
            }
            UndoHelper.EnableUndoManager(this.ServicesLocator);
            // A null path leaves the previous Source, which the lines below then use for the
            // names.
            if (path != null)
            {
                Source = new Uri(path);
            }
            FileName = GetUriFileName(Source);
            Name = Family.GetDisplayedName(Source.LocalPath);
            Status = ResourceDefinitionStatus.Available;
            // Reloads a cached image when it sits inside the resources folder, so an image at an
            // unchanged path is read again.
            RefreshSource(Source);
        }

        /// <summary>
        /// Asks the family to build a thumbnail only for an Available resource with a family.
        /// Otherwise the thumbnail stays null.
        /// </summary>
        protected void CreateThumbnail()
        {
            if (Status != ResourceDefinitionStatus.Available)
            {
                return;
            }

            if (Family == null)
            {
                return;
            }

            Family.CreateThumbnailForResource(this);
        }

        /// <summary>
        /// Moves this definition's current file to a temporary unique name and points Source at it,
        /// clearing the way for a replacement. Both paths must lie inside strDataPath, so files
        /// outside the resources folder are never moved. Deep-zoom and 3D resources are skipped.
        /// For a PDF such as "…\Docs\report.pdf", a file at "…\Docs\report" is moved too. Failures
        /// are logged.
        /// </summary>
        public void RenameOldResource(string strDataPath)
        {
            if (Source != null)
            {
                if (m_refResourcesLibraryService != null)
                {
                    string strOldPath = Source.LocalPath;
                    string strNewPath = m_refResourcesLibraryService.MakeTemporaryUniqueFilePath(strOldPath, false);
                    if (IFWFileHelper.IsPathIncluded(strDataPath, strOldPath) && IFWFileHelper.IsPathIncluded(strDataPath, strNewPath))
                    {
                        try
                        {
                            // This check sits after the inclusion test, so these types are left in
                            // place even inside the resources folder.
                            if (s_rexDeepZoomFilter.Match(strOldPath).Success || s_rexObject3DFilter.Match(strOldPath).Success)
                            {
                                return;
                            }
                            File.Move(strOldPath, strNewPath);
                            // Source follows the moved file, so callers that read Source
                            // afterwards get the temporary path.
                            Source = new Uri(strNewPath);
                            if (s_rexPdfFilter.Match(strOldPath).Success)
                            {
                                string svgDirPath = Path.Combine(Path.GetDirectoryName(strOldPath),Path.GetFileNameWithoutExtension(strOldPath));
                                // The companion path is tested with File.Exists, so it is moved
                                // only when it is a file.
                                if (File.Exists(svgDirPath))
                                {
                                    string newSvgDirPath = m_refResourcesLibraryService.MakeTemporaryUniqueFilePath(svgDirPath, false);
                                    if (IFWFileHelper.IsPathIncluded(strDataPath, svgDirPath) && IFWFileHelper.IsPathIncluded(strDataPath, newSvgDirPath))
                                    {
                                        File.Move(svgDirPath, newSvgDirPath);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Could not rename (for replacing purpose) existing resource: " + strOldPath, ex, IFWLogPriority.High);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on image resources inside the presentation's resources folder, and only when
        /// the presentation service is available.
        /// </summary>
        private void RefreshSource(Uri refUri)
        {
            if (refUri == null || Family == null || Family.Name != "Image" || ServicesLocator == null || !ServicesLocator.HasService<IPresentationService>()) return;

            var strResourcesFolder = ServicesLocator.Resolve<IPresentationService>().PresentationFolders.GetAbsoluteResourcesFolder();

            if (IFWFileHelper.IsPathIncluded(strResourcesFolder, refUri.LocalPath))
            {
                IFWImagesManager.Singleton.ForceRefreshImage(refUri);
            }
        }

        /// <summary>
        /// Posts a PropertyChanged for IsReferenced at Background priority after an item is
        /// removed. The stored value is not recomputed here, so bindings re-read the current field.
        /// </summary>
        private void PresentationModel_ModelCollectionItemRemoved(IFWTreeViewModel refSource, ModelCollectionItemRemovedEventArgs refArgs)
        {
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(
                    delegate
                    {
                        NotifyPropertyChanged("IsReferenced");
                    }), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Empty. Dispose detaches it together with the other presentation model handlers.
        /// </summary>
        private void PresentationModel_ModelCollectionItemAdded(IFWTreeViewModel refSource, ModelCollectionItemAddedEventArgs refArgs)
        {
        }

        /// <summary>
        /// Reacts only to a property named "uri" in any case, posting the same IsReferenced
        /// notification as the removal handler.
        /// </summary>
        private void PresentationModel_ModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            if (Application.Current != null && Application.Current.Dispatcher != null && refArgs.PropertyName.ToLowerInvariant() == "uri")
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(
                    delegate
                    {
                        NotifyPropertyChanged("IsReferenced");
                    }), DispatcherPriority.Background);
            }
        }


        /// <summary>
        /// Returns the URI from a presentation path.
        /// </summary>
        /// <param name="refPath">Absolute path</param>
        /// <param name="refHasSubdirectory">If file is inside a subdirectory this argument must be true, otherwise false</param>
        /// <returns>PropertyValueModel</returns>
        protected PropertyValueModel GetURIFromPath(string refPath, bool refHasSubdirectory)
        {
            // The result always uses forward slashes. When the path is inside the resources
            // folder, the family name is searched for only after the resources folder prefix. With
            // resources "C:\Images\p\Res" and path "C:\Images\p\Res\Images\a.png", the first match
            // at index 3 is replaced by the one after the prefix, which gives "Images/a.png".
            string strRelativePath = "";

            // Paths outside the family folder produce an empty relative path; the cut starts at
            // the family folder inside the resources folder, e.g. "C:\p\Images\a\b.png" gives "Images/a/b.png".
            if (refPath.Contains(Family.LocalDirectoryName))
            {
                int nIndex = refPath.IndexOf(Family.LocalDirectoryName);
                String strDataPath = ServicesLocator.Resolve<IPresentationService>().PresentationFolders.GetAbsoluteResourcesFolder();
                if (!string.IsNullOrEmpty(strDataPath) && strDataPath.Length <= refPath.Length && IFWFileHelper.IsPathIncluded(strDataPath, refPath)
                    && refPath.IndexOf(Family.LocalDirectoryName, strDataPath.Length) >= 0)
                {
                    nIndex = refPath.IndexOf(Family.LocalDirectoryName, strDataPath.Length);
                }
                strRelativePath = refPath.Substring(nIndex);
            }

            return new DataUriValueModel { DataRelativePath = strRelativePath.Replace("\\", "/") };
        }

        /// <summary>
        /// Returns the source type according to the Uri file type (file or directory)
        /// </summary>
        /// <param name="refUri">URI referencing the ressource</param>
        /// <returns>The source type</returns>
        protected ResourceDefinitionType GetSourceType(Uri refUri)
        {
            // A folder is checked before a file. A Uri naming neither gives Unknown.
            if (Directory.Exists(refUri.LocalPath))
            {
                return ResourceDefinitionType.Directory;
            }

            if (File.Exists(refUri.LocalPath))
            {
                return ResourceDefinitionType.File;
            }

            return ResourceDefinitionType.Unknown;
        }

        /// <summary>
        /// Returns the resource filename (identified by given URI)
        /// </summary>
        /// <param name="refUri">URI used to locate the resource file</param>
        /// <returns>The file name</returns>
        public static string GetUriFileName(Uri refUri)
        {
            // Takes the last path segment: "/img/a.png" gives "a.png", and "C:\a\pics\" gives
            // "pics" because a trailing backslash falls back to the segment before it. A path
            // starting with "/" and ending in "/" gives an empty string. A relative Uri uses its
            // original string, and a null Uri throws.
            if (refUri == null)
                throw new ArgumentNullException("refUri cannot be null");

            string strName = "Unnamed";
            string strPath = "";

            if (refUri.IsAbsoluteUri)
                strPath = refUri.LocalPath;
            else
                strPath = refUri.OriginalString;

            if (strPath.StartsWith("/"))
            {
                string[] strSegments = strPath.Split('/');
                string strLastSegment = strSegments[(strSegments.Length - 1)];

                strName = strLastSegment.Replace("/", "");
            }
            else
            {
                string[] strSegments = strPath.Split('\\');
                string strLastSegment = strSegments[(strSegments.Length - 1)];

                if (strLastSegment.Length == 0)
                {
                    strLastSegment = strSegments[(strSegments.Length - 2)];
                }
                strName = strLastSegment.Replace("\\", "");
            }

            return strName;
        }

        /// <summary>
        /// Verifies whether the URI references a resource that exist on the disk
        /// </summary>
        /// <param name="refUri"></param>
        /// <returns></returns>
        protected bool IsResourceFileExists(Uri refUri)
        {
            // Relative Uris always count as missing. Only absolute Uris are checked against the
            // disk, as a folder first and then as a file.
            if (refUri.IsAbsoluteUri)
            {
                if (Directory.Exists(refUri.LocalPath))
                {
                    return true;
                }

                if (File.Exists(refUri.LocalPath))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Detaches from the presentation model, cancels and releases a pending copy, detaches the
        /// model event, and clears references. The model event must be removed before Model is set
        /// to null. ServicesLocator is used at the start and cleared later, so it must still be set
        /// on entry.
        /// </summary>
        public override void Dispose()
        {
            if (this.ServicesLocator.HasService<IPresentationService>())
            {
                IPresentationService refPresentationService = ServicesLocator.Resolve<IPresentationService>();
                if (refPresentationService != null && refPresentationService.PresentationModel != null)
                {
                    refPresentationService.PresentationModel.ModelCollectionItemAdded -= PresentationModel_ModelCollectionItemAdded;
                    refPresentationService.PresentationModel.ModelCollectionItemRemoved -= PresentationModel_ModelCollectionItemRemoved;
                    refPresentationService.PresentationModel.ModelPropertyModified -= PresentationModel_ModelPropertyModified;
                }
            }

            if (m_refCopyTask != null)
            {
                // Cancel comes before Dispose, so OnCopyTaskCompleted no longer finds a task to
                // finalize.
                m_refCopyTask.Cancel();
                m_refCopyTask.Dispose();
                m_refCopyTask = null;
            }

            Model.RuntimeDataChanged -= Model_RuntimeDataChanged;

            // Setting Model to null runs HandleModelChanged with null, which changes nothing.
            Model = null;
            this.ServicesLocator = null;

            if (m_refConverter != null)
            {
                m_refConverter = null;
            }

            m_refFamily = null;

            m_refSource = null;

            // The base disposal runs last, after this class has released its own references.
            base.Dispose();
        }
    }
}

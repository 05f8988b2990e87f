/*
 * Runs a panel that lists downloadable design accelerator bundles from a remote XML catalog,
 * downloads a chosen bundle as a zip, extracts it and installs it into the current stencil folder.
 * Load reads and deserializes the catalog and wraps each entry in a panel item. A start tree event
 * from an item marks it as loading and starts an asynchronous WebClient download, and progress
 * events update that item. On completion the zip is extracted into a temporary folder and its .dax
 * names are checked against the installed ones. The bundle is then copied into the stencil folder,
 * and OpenAcceleratorsRequired is raised with the new file paths. DisposeWebClient resets the
 * download state in every outcome.
 */
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Network;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Input;
using System.Xml;
using Ionic.Zip;
using SellaNex.Composer.Extensibility.Attributes;

namespace SellaNex.Composer.ViewModel
{
    /// <summary>
    /// Exported as an IPanel so the composition container can discover the panel, and associated
    /// with two perspectives through the attributes below.
    /// </summary>
    [Export(typeof(IPanel))]
    [AssociatedPerspective(Perspective = ".NET")]
    [AssociatedPerspective(Perspective = "HTML")]
    public class GetMoreAcceleratorsPanelVM : PanelItemsCollectionVM
    {
        #region Singleton
        /// <summary>
        /// Fixed display title of the panel; it does not depend on the catalog content.
        /// </summary>
        public override string Name
        {
            get
            {
                return "Get More Design Accelerators";
            }
        }
        /// <summary>
        /// Address of the XML catalog that Load reads once. If it cannot be fetched or parsed, the
        /// panel only sets IsOnline to false.
        /// </summary>
        private const string DESIGN_ACCELERATORS_URL = "https://data.vendor.example/startuppanel/5.2/designAccelerator.xml";
        /// <summary>
        /// Shared text: it is set on ErrorMessage when the download itself fails, and it is shown
        /// in a dialog when extraction produced no folder.
        /// </summary>
        private const string DOWNLOAD_ERROR_MESSAGE = "Error while downloading design accelerator file, please check your Internet Connection and try again";
        private const string ERROR_IMAGE = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png";
        private const string INFORMATION_IMAGE = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/information.png";

        /// <summary>
        /// Set by Load and read by the static Open. It stays null until some instance has been
        /// loaded, and a later Load replaces it.
        /// </summary>
        private static GetMoreAcceleratorsPanelVM _instance;

        /// <summary>
        /// Holds the deserialized catalog. Load replaces it with the parsed result, and change
        /// notification fires only when the reference differs.
        /// </summary>
        protected DesignAcceleratorCollection m_refDesignAcceleratorItems = new DesignAcceleratorCollection();
        public DesignAcceleratorCollection DesignAcceleratorItems
        {
            get { return m_refDesignAcceleratorItems; }
            set
            {
                if (m_refDesignAcceleratorItems != value)
                {
                    m_refDesignAcceleratorItems = value;
                    NotifyPropertyChanged("DesignAcceleratorItems");
                }
            }
        }
        #endregion

        #region Bindable Properties
        /// <summary>
        /// Holds the same item objects that are also added to Items. The tree view model attribute
        /// registers the collection as children, so item tree events can reach this panel.
        /// </summary>
        protected IFWObservableCollection<DesignAcceleratorPanelItem> m_refPanelItems;
        [IFWRegisterChildrenCollection]
        public IFWObservableCollection<DesignAcceleratorPanelItem> PanelItems
        {
            get
            {
                return m_refPanelItems;
            }
            set
            {
                // The old value is captured first so the hook, notification and event all receive
                // both collections. Assigning the current instance again is rejected by
                // ValidatePanelItemsChange and does nothing.
                IFWObservableCollection<DesignAcceleratorPanelItem> refOldValue = m_refPanelItems;
                if (ValidatePanelItemsChange(refOldValue, value))
                {
                    m_refPanelItems = value;
                    HandlePanelItemsChanged(refOldValue, m_refPanelItems);
                    NotifyPropertyChanged("PanelItems");
                    RaisePanelItemsChanged(refOldValue, m_refPanelItems);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignAcceleratorPanelItem>> PanelItemsChanged;

        /// <summary>
        /// Raises the <see cref="PanelItemsChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">Old panelItems</param>
        /// <param name="refNewValue">New panelItems</param>
        protected void RaisePanelItemsChanged(IFWObservableCollection<DesignAcceleratorPanelItem> refOldValue, IFWObservableCollection<DesignAcceleratorPanelItem> refNewValue)
        {
            // Guards against raising the event when no handler is attached.
            if (PanelItemsChanged != null)
                PanelItemsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignAcceleratorPanelItem>>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates the panelItems change.
        /// </summary>
        /// <param name="refOldValue">Old panelItems.</param>
        /// <param name="refRequestedValue">Requested panelItems.</param>
        /// <returns>True if panelItems can be changed, otherwise false.</returns>
        protected virtual bool ValidatePanelItemsChange(IFWObservableCollection<DesignAcceleratorPanelItem> refOldValue, IFWObservableCollection<DesignAcceleratorPanelItem> refRequestedValue)
        {
            // Compares references, so only assigning a different collection instance counts as a
            // change.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the panelItems changed.
        /// </summary>
        /// <param name="refOldValue">Old panelItems.</param>
        /// <param name="refNewValue">New panelItems.</param>
        protected virtual void HandlePanelItemsChanged(IFWObservableCollection<DesignAcceleratorPanelItem> refOldValue, IFWObservableCollection<DesignAcceleratorPanelItem> refNewValue)
        {
        }

        /// <summary>
        /// Starts true. Only Load sets it to false, when the catalog request, parsing or item
        /// creation throws.
        /// </summary>
        protected bool m_refIsOnline = true;
        public bool IsOnline
        {
            get { return m_refIsOnline; }
            set
            {
                if (m_refIsOnline != value)
                {
                    m_refIsOnline = value;
                    NotifyPropertyChanged("IsOnline");
                }
            }
        }

        /// <summary>
        /// The item whose bundle is being downloaded, or null when idle. Assigning it drives the
        /// enable and disable logic in HandleLoadingDesignAcceleratorChanged.
        /// </summary>
        protected DesignAcceleratorPanelItem m_refLoadingDesignAccelerator;
        public DesignAcceleratorPanelItem LoadingDesignAccelerator
        {
            get { return m_refLoadingDesignAccelerator; }
            set
            {
                DesignAcceleratorPanelItem refOldValue = m_refLoadingDesignAccelerator;
                if (m_refLoadingDesignAccelerator != value)
                {
                    m_refLoadingDesignAccelerator = value;
                    HandleLoadingDesignAcceleratorChanged(refOldValue, m_refLoadingDesignAccelerator);
                    NotifyPropertyChanged("LoadingDesignAccelerator");
                }
            }
        }

        /// <summary>
        /// Resets the previous item's loading flag and progress, then re-enables every item. It
        /// then disables all items except the new one and marks that one as loading at 0 percent.
        /// Setting null therefore ends with all items enabled. PanelItems must already exist,
        /// because both loops enumerate it.
        /// </summary>
        protected virtual void HandleLoadingDesignAcceleratorChanged(DesignAcceleratorPanelItem refOldValue, DesignAcceleratorPanelItem refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.IsLoading = false;
                refOldValue.Progress = 0;
                foreach (DesignAcceleratorPanelItem item in PanelItems)
                {
                    item.IsDisabled = false;
                }
            }
            if (refNewValue != null)
            {
                foreach (DesignAcceleratorPanelItem item in PanelItems)
                {
                    if (item != refNewValue)
                    {
                        item.IsDisabled = true;
                    }
                }
                refNewValue.IsLoading = true;
                refNewValue.Progress = 0;
            }
        }

        /// <summary>
        /// Keeps downloads to one at a time: OnStartDownload and Download do nothing while it is
        /// true. Download sets it only after DownloadFileAsync has started, and DisposeWebClient
        /// clears it.
        /// </summary>
        protected bool m_refIsDownloading;
        public bool IsDownloading
        {
            get { return m_refIsDownloading; }
            set
            {
                if (m_refIsDownloading != value)
                {
                    m_refIsDownloading = value;
                    NotifyPropertyChanged("IsDownloading");
                }
            }
        }

        /// <summary>
        /// An empty string means there is nothing to show. It is cleared when a download starts and
        /// on cancel, and set only when the download completes with an error.
        /// </summary>
        protected string m_refErrorMessage = "";
        public string ErrorMessage
        {
            get { return m_refErrorMessage; }
            set
            {
                if (m_refErrorMessage != value)
                {
                    m_refErrorMessage = value;
                    NotifyPropertyChanged("ErrorMessage");
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> HasHelpChanged;
        /// <summary>
        /// Defaults to true. It follows the same validate, hook, notify and raise order as
        /// PanelItems, and a change is accepted only when the value differs.
        /// </summary>
        protected bool m_refHasHelp = true;
        public bool HasHelp
        {
            get
            {
                return m_refHasHelp;
            }
            set
            {
                bool refOldValue = m_refHasHelp;
                if (ValidateHasHelpChange(refOldValue, value))
                {
                    m_refHasHelp = value;
                    HandleHasHelpChanged(refOldValue, m_refHasHelp);
                    NotifyPropertyChanged("HasHelp");
                    RaiseHasHelpChanged(refOldValue, m_refHasHelp);
                }
            }
        }

        protected void RaiseHasHelpChanged(bool refOldValue, bool refNewValue)
        {
            if (HasHelpChanged != null)
                HasHelpChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
        protected virtual bool ValidateHasHelpChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleHasHelpChanged(bool refOldValue, bool refNewValue)
        {
        }

        public event IFWPropertyChangedEventHandler<bool> IsHelpVisibleChanged;
        /// <summary>
        /// Defaults to true. It uses the same change pattern as HasHelp, so setting the current
        /// value raises neither notification nor event.
        /// </summary>
        protected bool m_refIsHelpVisible = true;
        public bool IsHelpVisible
        {
            get
            {
                return m_refIsHelpVisible;
            }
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

        protected void RaiseIsHelpVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsHelpVisibleChanged != null)
                IsHelpVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
        protected virtual bool ValidateIsHelpVisibleChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsHelpVisibleChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion

        #region Custom Events/Delegates

        /// <summary>
        /// Raised after a successful install. The list holds the full paths of the .dax files as
        /// they lie in the installed bundle folder, not in the temporary extraction folder.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<List<string>>> OpenAcceleratorsRequired;
        protected void RaiseOpenAcceleratorsRequired(List<string> daxFiles)
        {
            if (OpenAcceleratorsRequired != null)
            {
                OpenAcceleratorsRequired(this, new IFWGenericEventArgs<List<string>>(daxFiles));
            }
        }

        #endregion

        #region Members
        /// <summary>
        /// Times the current download. The elapsed milliseconds go into the cancel and success
        /// reports, and the clock is stopped on completion and in DisposeWebClient.
        /// </summary>
        Stopwatch watch;

        /// <summary>
        /// Stencil folder reported by IStencilsService when the download started. It is the install
        /// target's parent, and it is also scanned for existing .dax names.
        /// </summary>
        private string m_strStencilsFolder;
        /// <summary>
        /// Final bundle folder inside the stencil folder, made unique in Download before the
        /// download begins.
        /// </summary>
        private string m_strNewStencilBundle;
        /// <summary>
        /// Temporary folder that the zip is extracted into, next to the downloaded zip.
        /// </summary>
        private string m_strTempNewStencilBundle;
        /// <summary>
        /// Every .dax file found in the stencil folder and its direct subfolders. It is rebuilt on
        /// each completed download for the name clash check.
        /// </summary>
        private List<string> m_lstExistingDesignAccelerators = new List<string>();
        /// <summary>
        /// Every .dax file found in the extracted bundle. InstallDesignAccelerators rewrites these
        /// paths to the installed location.
        /// </summary>
        private List<string> m_lstNewDesignAccelerators = new List<string>();
        /// <summary>
        /// URL of the running download. Only its file name is used, both for the local zip name and
        /// in the reports.
        /// </summary>
        private string m_srtCurrentDownloadUrl;
        /// <summary>
        /// Unique local path where the zip is saved.
        /// </summary>
        private string m_strZipStencilsPath;
        /// <summary>
        /// Non-null only between Download starting a transfer and DisposeWebClient. Every caller of
        /// DisposeWebClient relies on it being set.
        /// </summary>
        protected WebClient m_refClient;

        #endregion

        /// <summary>
        /// Hides categories, creates the help view model, and subscribes to the start and cancel
        /// tree events that bubble up from the panel items. Dispose removes the same two handlers.
        /// </summary>
        public GetMoreAcceleratorsPanelVM()
        {
            watch = new Stopwatch();

            UseCategories = false;
            Help = new SellaNex.Composer.Common.Workspace.Help.PanelHelpVM(this);

            AddTreeEventHandler(DesignAcceleratorPanelItem.StartDownloadTreeEvent, (IFWTreeEventHandler)OnStartDownload);
            AddTreeEventHandler(DesignAcceleratorPanelItem.CancelDownloadTreeEvent, (IFWTreeEventHandler)OnCancelDownload);
        }

        /// <summary>
        /// Returns the last loaded instance and makes it visible. Before any Load it returns null
        /// and shows nothing.
        /// </summary>
        public static GetMoreAcceleratorsPanelVM Open()
        {
            if (_instance != null)
            {
                _instance.IsVisible = true;
            }

            return _instance;
        }

        /// <summary>
        /// The event source is cast to a panel item. Assigning it to LoadingDesignAccelerator
        /// before calling Download disables the other items, so a second click elsewhere cannot
        /// start another transfer.
        /// </summary>
        protected void OnStartDownload(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            if (!IsDownloading)
            {
                LoadingDesignAccelerator = refArgs.OriginalSource as DesignAcceleratorPanelItem;
                Download(LoadingDesignAccelerator.Item.Link);
            }
        }

        /// <summary>
        /// Has an effect only while a transfer runs: it cancels the transfer and resets state
        /// through DisposeWebClient, then sends a cancel report. The error text is cleared in every
        /// case.
        /// </summary>
        protected void OnCancelDownload(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            if (IsDownloading)
            {
                DisposeWebClient();
                if (ServicesLocator != null && ServicesLocator.Resolve<IIFSClientService>() != null)
                {
                    // The report carries the elapsed milliseconds and only the file name part of
                    // the URL.
                    ServicesLocator.Resolve<IIFSClientService>().SendReport("DA_CANCELED", (int) watch.ElapsedMilliseconds, Path.GetFileName(m_srtCurrentDownloadUrl));
                }
            }
            ErrorMessage = "";
        }

        /// <summary>
        /// Runs when the WebClient finishes. An error leaves a message and resets the state, while
        /// success goes on to extraction and install.
        /// </summary>
        protected void OnDownloadDataCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            watch.Stop();
            if (e.Error != null)
            {
                ErrorMessage = DOWNLOAD_ERROR_MESSAGE;
                if (ServicesLocator != null && ServicesLocator.Resolve<IIFSClientService>() != null)
                {
                    // The error report sends 0 as the time and the exception message instead of
                    // the file name.
                    ServicesLocator.Resolve<IIFSClientService>().SendReport("DA_ERROR", 0, e.Error.Message);
                }
                DisposeWebClient();
            }
            else
            {
                // Extracts and installs the bundle. That method ends by calling DisposeWebClient,
                // so download state is also reset on this branch.
                LoadDesignAcceleratorFile();
                if (ServicesLocator != null && ServicesLocator.Resolve<IIFSClientService>() != null)
                {
                    ServicesLocator.Resolve<IIFSClientService>().SendReport("DA_OK", (int)watch.ElapsedMilliseconds, Path.GetFileName(m_srtCurrentDownloadUrl));
                }
            }

            // Makes WPF re-evaluate every command's CanExecute, because IsDownloading and the
            // loading item may have changed.
            CommandManager.InvalidateRequerySuggested();
        }

        protected void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Updates only when the percentage actually changes, so repeated events with the same
            // value do not cause command requeries.
            if (LoadingDesignAccelerator != null && LoadingDesignAccelerator.Progress != e.ProgressPercentage)
            {
                LoadingDesignAccelerator.Progress = e.ProgressPercentage;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Prepares all paths, checks write access to the stencil folder, then starts the
        /// asynchronous download. Failures before the start clear the loading item and show a
        /// dialog.
        /// </summary>
        private void Download(string url)
        {
            try
            {
                if (!IsDownloading)
                {
                    m_srtCurrentDownloadUrl = url;
                    string sDownloadsFolder = IFWFileHelper.GetSessionTempDirectory("Download");
                    if (!Directory.Exists(sDownloadsFolder))
                    {
                        Directory.CreateDirectory(sDownloadsFolder);
                    }
                    // For a URL ending in pack.zip, the zip goes to the session Download folder as
                    // pack.zip, or pack_1.zip if that name is taken. The temporary bundle folder
                    // is then pack or pack_1 next to it, made unique again.
                    var strRawZipFilePath = Path.Combine(sDownloadsFolder, Path.GetFileName(url));
                    m_strZipStencilsPath = GetUniqueFileName(strRawZipFilePath);
                    m_strTempNewStencilBundle = GetUniqueFileName(Path.Combine(Path.GetDirectoryName(m_strZipStencilsPath), Path.GetFileNameWithoutExtension(m_strZipStencilsPath)));

                    // Read fresh on each download, so a changed stencil folder is honored by the
                    // next install.
                    m_strStencilsFolder = ServicesLocator.Resolve<IStencilsService>().GetCurrentStencilFolder();

                    // if we don't have the right to write in stencil folder, abort
                    if (!IFWFileHelper.HasWritePermissionOnDir(m_strStencilsFolder))
                    {
                        ServicesLocator.Resolve<IDialogService>().ShowMessageBox("TelveFen Composer",
                        "You need write permission on directory '" + m_strStencilsFolder + "' to download Design Accelerators.",
                        ERROR_IMAGE,
                        null,
                        MessageBoxAction.OK);
                        // Clearing the loading item re-enables all items. Nothing has been
                        // downloaded yet, so there is nothing else to undo.
                        LoadingDesignAccelerator = null;
                        return;
                    }

                    // The install folder takes the zip's base name and is made unique in the
                    // stencil folder. For example, pack becomes pack_1 when a pack folder already
                    // exists.
                    m_strNewStencilBundle = GetUniqueFileName(Path.Combine(m_strStencilsFolder, Path.GetFileNameWithoutExtension(m_strZipStencilsPath)));

                    m_refClient = new WebClient();
                    // Handlers are attached before DownloadFileAsync so no progress or completion
                    // event is missed. DisposeWebClient detaches the same two handlers.
                    m_refClient.DownloadProgressChanged += OnDownloadProgressChanged;
                    m_refClient.DownloadFileCompleted += OnDownloadDataCompleted;
                    m_refClient.DownloadFileAsync(new Uri(url), m_strZipStencilsPath);
                    // Set only after the asynchronous start succeeded. An exception above leaves
                    // it false, and the catch blocks only clear the loading item.
                    IsDownloading = true;
                    watch.Start();
                    ErrorMessage = "";
                }
            }
            // while downloading there is not enough space on disk
            catch (System.IO.IOException)
            {
                // Any IOException raised while preparing folders or starting the transfer ends up
                // here. Clearing the loading item re-enables the item list.
                LoadingDesignAccelerator = null;
                ServicesLocator.Resolve<IDialogService>().ShowMessageBox("TelveFen Composer", "There is not enough space on the disk, Please free up space on your hard drive and try again", ERROR_IMAGE,
                null,
                MessageBoxAction.OK);
            }
            catch (System.Exception)
            {
                // Every other exception also clears the loading item and shows an error dialog.
                LoadingDesignAccelerator = null;
                ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Error occured while downloading. Please try again", "There is not enough space on the disk, Please free up space on your hard drive and try again", ERROR_IMAGE,
                null,
                MessageBoxAction.OK);
            }
        }

        /// <summary>
        /// Stops timing, cancels the transfer and detaches both handlers before dropping the
        /// client, so later events from it do not reach this panel. It then clears IsDownloading
        /// and the loading item, which re-enables all items.
        /// </summary>
        protected void DisposeWebClient()
        {
            watch.Stop();
            m_refClient.CancelAsync();
            m_refClient.DownloadProgressChanged -= OnDownloadProgressChanged;
            m_refClient.DownloadFileCompleted -= OnDownloadDataCompleted;
            m_refClient = null;
            IsDownloading = false;
            if (LoadingDesignAccelerator != null)
            {
                LoadingDesignAccelerator = null;
            }
        }

        /// <summary>
        /// Appends _1, _2 and so on to the base name until neither a file nor a folder has that
        /// path. For example, a.zip becomes a_1.zip and then a_2.zip, and a name without an
        /// extension, such as pack, becomes pack_1.
        /// </summary>
        protected string GetUniqueFileName(string path)
        {
            string sNameWithPath = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
            string sExt = Path.GetExtension(path);
            int i = 1;
            while (true)
            {
                // Checking both kinds keeps a new folder from taking a file's name and the
                // reverse.
                if (!File.Exists(path) && !Directory.Exists(path))
                {
                    break;
                }
                path = Path.Combine(sNameWithPath + "_" + i + sExt);
                i++;
            }
            return path;
        }

        /// <summary>
        /// Runs after a successful transfer. It extracts the zip, checks for .dax names already in
        /// the library, and installs directly or after asking the user. It always ends with
        /// DisposeWebClient.
        /// </summary>
        private void LoadDesignAcceleratorFile()
        {
            bool bDirectoryExits = false;
            // Decompress swallows its own errors, so the only sign of failure seen here is that
            // the temporary folder does not exist.
            Decompress(m_strZipStencilsPath, m_strTempNewStencilBundle);
            // if extraction was OK, we have to check if the directory of stencil we tried to download already exists
            if (Directory.Exists(m_strTempNewStencilBundle))
            {
                m_lstNewDesignAccelerators = new List<string>();
                GetStencilFiles(m_strTempNewStencilBundle, m_lstNewDesignAccelerators);
                m_lstExistingDesignAccelerators = new List<string>();
                GetStencilFiles(m_strStencilsFolder, m_lstExistingDesignAccelerators);

                // Compares file names without their extensions using the default ordinal,
                // case-sensitive string.Equals. For example, a new Forms.dax clashes with an
                // existing sub\Forms.dax but not with forms.dax. The first match ends the scan.
                foreach (string item in m_lstNewDesignAccelerators)
                {
                    string strFileName = Path.GetFileNameWithoutExtension(item);
                    if (m_lstExistingDesignAccelerators.Any(file => string.Equals(Path.GetFileNameWithoutExtension(file), strFileName)))
                    {
                        bDirectoryExits = true;
                        break;
                    }
                }

                // if it exits, we display a dialog to inform user
                if (bDirectoryExits)
                {
                    // The dialog is shown only when a locator and dialog service exist. Cancel
                    // installs nothing, while the second action installs into the already unique
                    // folder, so existing bundles are kept.
                    if (this.ServicesLocator != null && ServicesLocator.Resolve<IDialogService>() != null)
                    {
                        ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                            "Design Accelerator bundle installation",
                            "One or more Design Accelerator bundles with the same name already exists in your library. How do you want to proceed?",
                            INFORMATION_IMAGE,
                            null,
                            new MessageBoxAction()
                            {
                                Name = MessageBoxAction.Cancel.Name,
                                DisplayName = "Cancel Install",
                                Action = MessageBoxAction.Cancel.Action
                            },
                            new MessageBoxAction()
                            {
                                Name = "InstallCopy",
                                DisplayName = "Install but keep other bundles",
                                Action = () =>
                                {
                                    // Returning true from the action reports it as handled to the
                                    // dialog service.
                                    InstallDesignAccelerators();
                                    return true;
                                }
                            });
                    }
                }
                else
                {
                    InstallDesignAccelerators();
                }
            }
            else
            {
                // Shown when extraction left no temporary folder, whether because the zip was
                // unreadable or had no extractable entries.
                ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                            "TelveFen Composer",
                            DOWNLOAD_ERROR_MESSAGE,
                            ERROR_IMAGE,
                            null, MessageBoxAction.OK);
            }
            // Reached on every path, so the client, the timer and the item states are reset after
            // extraction and install.
            DisposeWebClient();
        }

        /// <summary>
        /// Copies the extracted bundle to the stencil folder and raises OpenAcceleratorsRequired
        /// with the installed .dax paths. It does nothing if the target folder already exists,
        /// although Download made that path unique beforehand.
        /// </summary>
        protected void InstallDesignAccelerators()
        {
            if (!Directory.Exists(m_strNewStencilBundle))
            {
                try
                {
                    CopyFolder(m_strTempNewStencilBundle, m_strNewStencilBundle);
                    List<string> lstDesignAccelerators = new List<string>();
                    foreach (string item in m_lstNewDesignAccelerators)
                    {
                        // The temporary root is swapped for the final root by string replacement.
                        // For example, Tmp\pack\a\x.dax becomes Stencils\pack\a\x.dax.
                        string strNewPath = item.Replace(m_strTempNewStencilBundle, m_strNewStencilBundle);
                        lstDesignAccelerators.Add(strNewPath);
                    }
                    RaiseOpenAcceleratorsRequired(lstDesignAccelerators);
                }
                catch (Exception ex)
                {
                    // A partly copied folder is moved to the recycle bin. Either outcome is logged
                    // with the exception text before the user sees the failure dialog.
                    if (IFWFileHelper.MoveDirectoryToRecycleBin(m_strNewStencilBundle))
                    {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error occured while installing a design accelerator. The folder " + m_strNewStencilBundle + " has been moved to recycle bin." + ex, IFWLogPriority.High);
                    }
                    else
                    {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error occured while installing a design accelerator. The folder " + m_strNewStencilBundle + " could not be moved to recycle bin." + ex, IFWLogPriority.High);
                    }
                    ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                    "Installation Error",
                    "Installation of the design accelerator you selected has failed. This is likely due to TelveFen having insufficient write privileges on your PC, meaning it is not allowed to add files to the folder C:\\Users\\[username]\\Documents. You can try again but if this is an access rights issue, you're going to need IT assistance.", ERROR_IMAGE,
                null,
                MessageBoxAction.OK);
                    return;
                }
            }
        }

        /// <summary>
        /// Extracts a zip into TargetPath and keeps each entry's relative path. Entries that would
        /// resolve outside the target are skipped. Any exception ends extraction silently, and the
        /// caller only checks whether the folder exists.
        /// </summary>
        private void Decompress(string ZipFilePath, string TargetPath)
        {
            try
            {
                // A trailing separator is appended so the prefix test matches only paths inside
                // the root. For example, T\pack\ is not a prefix of T\pack2\x.
                string strTargetRoot = Path.GetFullPath(TargetPath);
                if (!strTargetRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    strTargetRoot += Path.DirectorySeparatorChar;
                }
                using (ZipFile zip = ZipFile.Read(ZipFilePath))
                {
                    foreach (ZipEntry e in zip)
                    {
                        // An entry such as ..\x or an absolute path resolves outside the root,
                        // fails the case-insensitive prefix test and is skipped.
                        string strEntryPath = Path.GetFullPath(Path.Combine(TargetPath, e.FileName));
                        if (!strEntryPath.StartsWith(strTargetRoot, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        e.Extract(TargetPath);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies the files at this level first, then recurses into each subfolder. The destination
        /// is created as needed. File.Copy is called without overwrite, so an existing destination
        /// file throws, and InstallDesignAccelerators handles that.
        /// </summary>
        public void CopyFolder(string sourceFolder, string destFolder)
        {
            if (!Directory.Exists(destFolder))
                Directory.CreateDirectory(destFolder);
            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destFolder, name);
                File.Copy(file, dest);
            }
            string[] folders = Directory.GetDirectories(sourceFolder);
            foreach (string folder in folders)
            {
                string name = Path.GetFileName(folder);
                string dest = Path.Combine(destFolder, name);
                CopyFolder(folder, dest);
            }
        }

        /// <summary>
        /// Collects .dax files, matched case-insensitively, from the folder itself and from its
        /// direct subfolders only, because the recursive call passes false. For example, root\a.dax
        /// and root\b\c.dax are found, but root\b\d\e.dax is not. The filled list is also returned.
        /// </summary>
        private List<string> GetStencilFiles(string sourceFolder, List<string> lstDesignAccelerators, bool bRecurseInSubFolders = true)
        {
            string[] arrFiles = Directory.GetFiles(sourceFolder);
            foreach (string item in arrFiles)
            {
                if (Path.GetExtension(item).ToLower() == ".dax")
                {
                    lstDesignAccelerators.Add(item);
                }
            }

            if (bRecurseInSubFolders)
            {
                string[] arrDirectories = Directory.GetDirectories(sourceFolder);
                foreach (string dir in arrDirectories)
                {
                    GetStencilFiles(dir, lstDesignAccelerators, false);
                }
            }

            return lstDesignAccelerators;
        }

        #region Overrides
        /// <summary>
        /// Loads the module into current application domain.
        /// </summary>
        /// <param name="refServicesLocator">The reference services locator.</param>
        public override void Load(IIFWServicesLocator refServicesLocator)
        {
            // Registers this instance for Open and creates fresh collections before reading the
            // catalog. Even when the catalog fails, Items and PanelItems are empty but not null.
            base.Load(refServicesLocator);

            _instance = this;
            Items = new IFWObservableCollection<SellaNex.Composer.Common.Workspace.Panels.IPanelItemVM>();
            PanelItems = new IFWObservableCollection<DesignAcceleratorPanelItem>();

            try
            {
                XmlDocument refXmlDocument = new XmlDocument();
                // With no resolver and DTDs ignored, the reader loads only the document itself and
                // fetches no external entities or DTDs.
                refXmlDocument.XmlResolver = null;
                XmlReaderSettings refReaderSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore };
                using (XmlReader refReader = XmlReader.Create(DESIGN_ACCELERATORS_URL, refReaderSettings))
                {
                    refXmlDocument.Load(refReader);
                }
                IFWXmlSerializer serializer = new IFWXmlSerializer();
                // The loaded XML text is deserialized into the catalog type. Its Items drive the
                // panel entries.
                DesignAcceleratorItems = serializer.Deserialize<DesignAcceleratorCollection>(refXmlDocument.InnerXml);
                DesignAcceleratorPanelItem refNewPanelItem;
                // Each catalog entry gets one panel item, which is placed in both Items and
                // PanelItems so both hold the same objects.
                foreach (DesignAcceleratorItem refChildItem in DesignAcceleratorItems.Items)
                {
                    refNewPanelItem = new DesignAcceleratorPanelItem(refChildItem);
                    Items.Add(refNewPanelItem);
                    PanelItems.Add(refNewPanelItem);
                }
            }
            catch (Exception)
            {
                // Any failure in fetching, parsing or building items marks the panel offline.
                // Items added before the failure stay in the collections.
                IsOnline = false;
                return;
            }
        }

        /// <summary>
        /// Hiding the panel while a transfer runs cancels it and resets the item states through
        /// DisposeWebClient.
        /// </summary>
        protected override void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleIsVisibleChanged(refOldValue, refNewValue);
            if (refOldValue && IsDownloading)
            {
                DisposeWebClient();
            }
        }

        #endregion

        #region PanelVM Overrides

        /// <summary>
        /// Default size and item size limits for a floating panel. The help flag is set only if
        /// help settings exist.
        /// </summary>
        public override void SetDefaultSettingsValues()
        {
            Settings.MinWidth = 1000;
            Settings.MinHeight = 600;
            Settings.Width = 1024;
            Settings.Height = 708;
            Settings.ItemsSettings.MinItemSize = 211;
            Settings.ItemsSettings.MaxItemSize = 461;
            Settings.ItemsSettings.ItemsSize = 249;
            if (Settings.HelpSettings != null)
            {
                Settings.HelpSettings.IsVisible = true;
            }
            Settings.Zone = SellaNex.Composer.Common.Workspace.Settings.PanelZone.Floating;
        }

        /// <summary>
        /// Saved settings of any version are kept as they are.
        /// </summary>
        public override void UpgradeSettings(SellaNex.Composer.Common.Workspace.Settings.PanelSettings panelSettings, int fromVersion, int toVersion)
        {
        }

        /// <summary>
        /// Always reports the normal visual state, whatever the download state is.
        /// </summary>
        public override PanelItemVisualState GetState()
        {
            return PanelItemVisualState.Normal;
        }
        #endregion

        #region Memory Management
        /// <summary>
        /// Clears the panel items and unregisters the two tree event handlers added in the
        /// constructor before the base class cleanup.
        /// </summary>
        public override void Dispose()
        {
            PanelItems.Clear();

            RemoveTreeEventHandler(DesignAcceleratorPanelItem.StartDownloadTreeEvent, (IFWTreeEventHandler)OnStartDownload);
            RemoveTreeEventHandler(DesignAcceleratorPanelItem.CancelDownloadTreeEvent, (IFWTreeEventHandler)OnCancelDownload);

            base.Dispose();
        }

        #endregion
    }
}

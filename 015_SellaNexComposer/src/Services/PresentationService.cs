/*
 * Manages one open presentation project in the composer. It finds the project's folders, opens and
 * repairs the model, saves it signed to disk, and edits the model's spaces, sequences, layers and
 * assets. Parse, Deserialize and Clear each replace PresentationModel and attach or detach the
 * change handlers that set IsModelChanged. FileName fills PresentationFolders, which every path
 * computation reads, and ConfigurationSource reloads plugin assemblies from the project file's
 * directory. Editing methods resolve a target container, send spaces to their Middle layer, wrap
 * items in providers, and apply configuration sets through design view models taken and released
 * by tag.
 */
using SellaNex.Common;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Services.Optimizer;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.ExternalAssets.Repository;
using SellaNex.Composer.Helpers;
using SellaNex.Composer.Utilities;
using SellaNex.Cryptography;
using SellaNex.Extensibility.Libraries;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.Licensing;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Network;
using SellaNex.Presentation.Common.Debug;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Extensions;
using SellaNex.Presentation.Model.Helpers;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Xml;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.ServicesLocator.Interfaces.Resources;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace SellaNex.Composer.Services
{
    public abstract class PresentationService : IFWDisposableObject, IPresentationService
    {
        // Project layout
        public const string DEFAULT_ASSETS_DIR = "DefaultAssets";
        /// <summary>
        /// DEFAULT_ASSETS_DIR above names both a folder under the application base directory and
        /// its copy inside the project's resources folder. RESOURCES_DIR, STYLES_DIR and the
        /// default style name are joined under the application base directory, followed by Data and
        /// Icons, to find the stock style icons that CreateNewPresentation copies into a new
        /// project.
        /// </summary>
        public const string RESOURCES_DIR = "Resources";
        public const string STYLES_DIR = "Styles";
        public const string TELVEFEN_DEFAULT_STYLE = "TelveFen White Style";
        /// <summary>
        /// The private Serialize copies the themes folder from the application base directory into
        /// the project's resources folder. The template named below also sits in the application
        /// base directory and has its placeholders replaced by CreateNewPresentation.
        /// </summary>
        public const string THEMES_DIR = "Themes";
        // Default template
        public const string IP3_MODEL = "Template.tpl";

        // Panel settings names
        public const string PANEL_SETTINGS_NAME_PRESENTATION_TREE = "PresentationTree";
        public const string PANEL_SETTINGS_NAME_SPACE_CONTENT = "SpaceContent";

        #region - IPresentationService internal properties -

        /// <summary>
        /// Backing field for IsPresentationConverted. Only Parse writes it, and it sets it to false
        /// before each open.
        /// </summary>
        private bool m_isPresentationConverted;
        // Presentation Unicitly
        public bool IsPresentationConverted
        {
            get
            {
                return this.m_isPresentationConverted;
            }

            private set
            {
                this.m_isPresentationConverted = value;
            }
        }

        // Presentation folders
        protected FoldersDefinition m_refPresentationFolders;
        /// <summary>
        /// Holds every project path the class computes: file name, folder, resources folder and
        /// external assets folder. Assigning a different instance stores it, runs
        /// HandlePresentationFoldersChanged, then notifies subscribers. Assigning the instance
        /// already held does nothing. The FileName setter edits the held instance in place, and
        /// that raises no event.
        /// </summary>
        public FoldersDefinition PresentationFolders
        {
            get
            {
                return this.m_refPresentationFolders;
            }
            set
            {
                FoldersDefinition refOldValue = this.m_refPresentationFolders;
                if (this.m_refPresentationFolders != value)
                {
                    // Prevent Recursivity
                    this.m_refPresentationFolders = value;

                    // Launch events
                    this.HandlePresentationFoldersChanged(refOldValue, this.m_refPresentationFolders);
                    RaisePresentationFoldersChanged(refOldValue, this.m_refPresentationFolders);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<FoldersDefinition> PresentationFoldersChanged;
        protected void RaisePresentationFoldersChanged(FoldersDefinition refOldValue, FoldersDefinition refNewValue)
        {
            if (this.PresentationFoldersChanged != null)
            {
                this.PresentationFoldersChanged(this, new IFWPropertyChangedEventArgs<FoldersDefinition>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Hook for derived services. It runs after the field has been updated and before
        /// PresentationFoldersChanged subscribers are called.
        /// </summary>
        protected virtual void HandlePresentationFoldersChanged(FoldersDefinition refOldValue, FoldersDefinition refNewValue) { }

        // External assets repository
        protected ExternalAssetsRepository m_refExternalAssetsRepository;
        /// <summary>
        /// Uses the same store, hook, notify sequence as PresentationFolders. It is exposed so
        /// derived services and subscribers can follow repository changes.
        /// </summary>
        public ExternalAssetsRepository ExternalAssetsRepository
        {
            get
            {
                return this.m_refExternalAssetsRepository;
            }
            set
            {
                ExternalAssetsRepository refOldValue = this.m_refExternalAssetsRepository;
                if (this.m_refExternalAssetsRepository != value)
                {
                    // Prevent Recursivity
                    this.m_refExternalAssetsRepository = value;

                    // Launch events
                    this.HandleExternalAssetsRepositoryChanged(refOldValue, this.m_refExternalAssetsRepository);
                    RaiseExternalAssetsRepositoryChanged(refOldValue, this.m_refExternalAssetsRepository);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<ExternalAssetsRepository> ExternalAssetsRepositoryChanged;
        protected void RaiseExternalAssetsRepositoryChanged(ExternalAssetsRepository refOldValue, ExternalAssetsRepository refNewValue)
        {
            if (this.ExternalAssetsRepositoryChanged != null)
            {
                this.ExternalAssetsRepositoryChanged(this, new IFWPropertyChangedEventArgs<ExternalAssetsRepository>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleExternalAssetsRepositoryChanged(ExternalAssetsRepository refOldValue, ExternalAssetsRepository refNewValue) { }

        // Presentation definition
        private PresentationModel m_refPresentationModel;
        /// <summary>
        /// Unlike the other properties, this setter has no equality guard. Every assignment,
        /// including null over null, raises PresentationModelChanged with the previous and new
        /// instance. Only this class assigns it: in Parse, Deserialize, Clear and
        /// CreateNewPresentation.
        /// </summary>
        public PresentationModel PresentationModel
        {
            get
            {
                return this.m_refPresentationModel;
            }
            private set
            {
                var oldValue = this.PresentationModel;
                if (this.m_refPresentationModel != value
                    && value == null)
                {
                    // Don't do a simple UnregisterPresentation if a null value  is given... BIG BUG... :/
                    this.m_refPresentationModel = value;
                }
                this.m_refPresentationModel = value;
                RaisePresentationModelChanged(oldValue, this.m_refPresentationModel);
            }
        }
        public event IFWPropertyChangedEventHandler<PresentationModel> PresentationModelChanged;
        protected void RaisePresentationModelChanged(PresentationModel refOldValue, PresentationModel refNewValue)
        {
            if (this.PresentationModelChanged != null)
            {
                this.PresentationModelChanged(this, new IFWPropertyChangedEventArgs<PresentationModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Looks for instances of T that a reference listener still counts as referenced. The
        /// stack-based listener is used when it is listening; otherwise the tag-based one is used;
        /// when neither listens, nothing happens. With a predicate, only entries whose key, cast to
        /// T, satisfy it are kept. Any remaining entry triggers a warning dialog and then
        /// TraceMemoryLeaks.
        /// </summary>
        public void CheckDisposablesUnassignments<T>(Predicate<T> refPredicate = null)
            where T : IFWViewModel
        {
            List<KeyValuePair<IFWDisposableObject, IReferencableInstanceInfo>> lstInstance = null;

            if (refPredicate != null)
            {
                if (StackReferencableInstancesListener.IsListening)
                {
                    var lstReferencedItem = StackReferencableInstancesListener.GetReferencedItem<T>();
                    lstInstance = (from item in lstReferencedItem
                                   where refPredicate(item.Key as T)
                                   select item).ToList();
                }
                else if (TagReferencableInstancesListener.IsListening)
                {
                    var lstReferencedItem = TagReferencableInstancesListener.GetReferencedItem<T>();
                    lstInstance = (from item in lstReferencedItem
                                   where refPredicate(item.Key as T)
                                   select item).ToList();
                }
            }
            else
            {
                if (StackReferencableInstancesListener.IsListening)
                {
                    lstInstance = StackReferencableInstancesListener.GetReferencedItem<T>().ToList();
                }
                else if (TagReferencableInstancesListener.IsListening)
                {
                    lstInstance = TagReferencableInstancesListener.GetReferencedItem<T>().ToList();
                }
            }

            if (lstInstance != null && lstInstance.Count() > 0)
            {
                string strItemsStillReferenced = "Items are still referenced !\n";
                foreach (KeyValuePair<IFWDisposableObject, IReferencableInstanceInfo> item in lstInstance)
                {
                    IFWDisposableObject refNormalItem = item.Key;
                    if (refNormalItem is DesignLocalCompositeVM)
                    {
                        strItemsStillReferenced += " - Local '" + item.ToString() + "' " + (refNormalItem as DesignLocalCompositeVM).Model.Name + "\n";
                    }
                    else if (refNormalItem is DesignRemoteCompositeVM)
                    {
                        strItemsStillReferenced += " - Remote '" + item.ToString() + "' " + (refNormalItem as DesignRemoteCompositeVM).Model.Name + "\n";
                    }
                    else
                    {
                        strItemsStillReferenced += " - Item " + item.ToString();
                    }
                }
                // MessageBox.Show is modal, so the trace and log file are written only after the
                // user dismisses the warning.
                MessageBox.Show("Memory leaks detected, check memorylog.csv in presentation folder or C:.");
                TraceMemoryLeaks(lstInstance);
            }
        }

        /// <summary>
        /// Joins the TraceInfos text of every leaked entry and puts it on the clipboard first. It
        /// then writes the text to Memorylog.csv in the presentation folder, or to MemoryLog.csv
        /// relative to the process's current directory when no folder is known. Because the
        /// clipboard already holds the text, a failed write only shows a message pointing there.
        /// </summary>
        protected void TraceMemoryLeaks(List<KeyValuePair<IFWDisposableObject, IReferencableInstanceInfo>> lstInstance)
        {
            String strRes = "";
            string memlog = "MemoryLog.csv";
            if (this.PresentationFolders != null && this.PresentationFolders.PresentationFolder != null)
            {
                memlog = this.PresentationFolders.PresentationFolder + @"\Memorylog.csv";
            }
            foreach (KeyValuePair<IFWDisposableObject, IReferencableInstanceInfo> ri in lstInstance)
            {
                strRes += ri.Value.TraceInfos();
            }
            System.Windows.Clipboard.SetText(strRes);

            try
            {
                using (StreamWriter sw = new StreamWriter(memlog))
                {
                    sw.Write(strRes);
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("Error while creating log file. The log is in your clipboard. Paste it into a mail for a dev.");
            }
        }

        /// <summary>
        /// Derived services own the runtime instance. Clear calls ClearPresentationRuntimeInstance
        /// before it drops the model. CreateNewPresentation calls
        /// GeneratePresentationRuntimeInstance only after Parse succeeds.
        /// </summary>
        public abstract void ClearPresentationRuntimeInstance();
        public abstract OpenProjectResult GeneratePresentationRuntimeInstance();
        /// <summary>
        /// Parse registers this on the model's ObsoletePropertyRemovedTreeEvent after all load-time
        /// repairs, so derived services receive each removal the model reports.
        /// </summary>
        protected abstract void OnObsoletePropertyRemoved(IFWTreeViewModel source, IFWTreeEventArgs<PropertyModel> e);

        // Presentation Definition
        protected DesignLocalPresentationDefinitionVM m_refPresentationDefinition;
        /// <summary>
        /// Same guarded store, hook, notify pattern as PresentationFolders. The default hook also
        /// moves a tagged reference from the old view model to the new one.
        /// </summary>
        public DesignLocalPresentationDefinitionVM PresentationDefinition
        {
            get
            {
                return this.m_refPresentationDefinition;
            }
            set
            {
                DesignLocalPresentationDefinitionVM refOldValue = this.m_refPresentationDefinition;
                if (this.m_refPresentationDefinition != value)
                {
                    // Prevent Recursivity
                    this.m_refPresentationDefinition = value;

                    // Launch events
                    this.HandlePresentationDefinitionChanged(refOldValue, this.m_refPresentationDefinition);
                    RaisePresentationDefinitionChanged(refOldValue, this.m_refPresentationDefinition);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignLocalPresentationDefinitionVM> PresentationDefinitionChanged;
        protected void RaisePresentationDefinitionChanged(DesignLocalPresentationDefinitionVM refOldValue, DesignLocalPresentationDefinitionVM refNewValue)
        {
            if (this.PresentationDefinitionChanged != null)
            {
                this.PresentationDefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignLocalPresentationDefinitionVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Keeps reference counts balanced: the old view model gives up the tag this service added
        /// and the new one takes it, so a view model held here carries one such reference. An
        /// override that skips the base call leaves the counts unbalanced.
        /// </summary>
        protected virtual void HandlePresentationDefinitionChanged(DesignLocalPresentationDefinitionVM refOldValue, DesignLocalPresentationDefinitionVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("PS_LPD");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("PS_LPD");
            }
        }

        // Presentation
        protected DesignLocalPresentationVM m_refPresentation;
        public DesignLocalPresentationVM Presentation
        {
            get
            {
                return this.m_refPresentation;
            }
            set
            {
                DesignLocalPresentationVM refOldValue = this.m_refPresentation;
                if (this.m_refPresentation != value)
                {
                    // Prevent Recursivity
                    this.m_refPresentation = value;

                    // Launch events
                    this.HandlePresentationChanged(refOldValue, this.m_refPresentation);
                    RaisePresentationChanged(refOldValue, this.m_refPresentation);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignLocalPresentationVM> PresentationChanged;
        protected void RaisePresentationChanged(DesignLocalPresentationVM refOldValue, DesignLocalPresentationVM refNewValue)
        {
            if (this.PresentationChanged != null)
            {
                this.PresentationChanged(this, new IFWPropertyChangedEventArgs<DesignLocalPresentationVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Same balancing as HandlePresentationDefinitionChanged, but with a separate tag, so a
        /// view model held in both roles is counted once for each.
        /// </summary>
        protected virtual void HandlePresentationChanged(DesignLocalPresentationVM refOldValue, DesignLocalPresentationVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("PS_P");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("PS_P");
            }
        }

        // Dirty flag
        public bool IsModelChanged { get; private set; }
        /// <summary>
        /// Set to true only by Serialize(string), around its call to the private Serialize, which
        /// then skips RaisePreSerializeEvent. The finally block there restores false even when
        /// saving throws.
        /// </summary>
        private bool m_bAvoidPreSerializeEvent = false;

        // Presentation filename
        public string FileName
        {
            // Reads through PresentationFolders, so it returns null whenever no folders are
            // defined.
            get
            {
                if (this.PresentationFolders != null)
                {
                    return this.PresentationFolders.PresentationFileName;
                }
                return null;
            }
            // A non-blank value becomes the project file name, and its Path.GetDirectoryName
            // becomes the project folder. For example, 'Projects\Demo\Demo.ifx' gives the folder
            // 'Projects\Demo'. The first assignment creates a FoldersDefinition with default root
            // names, which raises PresentationFoldersChanged; later assignments edit that instance
            // and raise nothing. Null, empty or whitespace drops the definition and raises the
            // event with null, which is how Clear forgets the project paths.
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (this.PresentationFolders == null)
                    {
                        // Define a simple dummy folders structure if none is currently still set
                        this.PresentationFolders = new FoldersDefinition()
                        {
                            ExternalAssetsRootFolder = "InterfaceAssets",
                            FontsRootFolder = "Contents",
                            StyleIconsRootFolder = "Icons",
                            PhotoshopRootFolder = "Photoshop",
                            CMSRootFolder = "CMS",
                        };
                    }

                    // Configure project file infos
                    this.PresentationFolders.PresentationFileName = value;
                    this.PresentationFolders.PresentationFolder = Path.GetDirectoryName(value);
                }
                else
                {
                    this.PresentationFolders = null;
                }
            }
        }
        /// <summary>
        /// The project directory taken from the last non-blank FileName. Null when no folders are
        /// set.
        /// </summary>
        public string Folder
        {
            get
            {
                if (this.PresentationFolders != null)
                {
                    return this.PresentationFolders.PresentationFolder;
                }
                return null;
            }
        }

        /// <summary>
        /// The absolute resources folder as computed by the folders definition. The private
        /// Serialize combines it with asset and theme folder names, so folders must be set before
        /// saving.
        /// </summary>
        public string ResourceFolder
        {
            get
            {
                if (this.PresentationFolders != null)
                {
                    return this.PresentationFolders.GetAbsoluteResourcesFolder();
                }
                return null;
            }
        }

        public bool DeletePending { get; set; }

        // edition mode
        private bool bEditionModel = false;
        /// <summary>
        /// Raises EditionModeChangedEvent, with the old and new value, only when the value actually
        /// changes.
        /// </summary>
        public bool EditionMode
        {
            get
            {
                return this.bEditionModel;
            }

            set
            {
                if (this.bEditionModel != value)
                {
                    bool oldValue = this.bEditionModel;
                    this.bEditionModel = value;
                    this.RaiseEditionModeChangedEvent(oldValue, value);
                }
            }
        }

        // edition mode
        private bool bIsModelValid = true;
        /// <summary>
        /// Raises ModelInEditionIsValidChangedEvent only on a real change. The initial value is
        /// true, and Clear resets it to true.
        /// </summary>
        public bool ModelInEditionIsValid
        {
            get
            {
                return this.bIsModelValid;
            }

            set
            {
                if (this.bIsModelValid != value)
                {
                    bool oldValue = this.bIsModelValid;
                    this.bIsModelValid = value;
                    this.RaiseModelValidChangedEvent(oldValue, value);
                }
            }
        }

        public bool IsInPlayMode { get; set; }

        public event EventHandler ResetSpaceViewportEvent;
        /// <summary>
        /// Public raiser that lets any component ask listeners to reset the space viewport.
        /// Handlers receive an empty EventArgs.
        /// </summary>
        public void RaiseResetSpaceViewportEvent()
        {
            if (this.ResetSpaceViewportEvent != null)
            {
                this.ResetSpaceViewportEvent(this, new EventArgs());
            }
        }

        public IFWPlugInsLibrary<IPresentationLoaderPlugin> Loaders { get; set; }

        // services Locator
        public IIFWServicesLocator ServicesLocator { get; set; }

        protected string m_refConfigurationSource = "";   // Last CFG loaded, used to unload after a .NET plugins reload
        /// <summary>
        /// Only an ordinal change of the string reaches HandleConfigurationSourceChanged. Parse
        /// sets it to the project file path. Clear sets it to an empty string, which unloads the
        /// previous plugins and loads nothing, because loading returns early on an empty path.
        /// </summary>
        public string ConfigurationSource
        {
            get
            {
                return this.m_refConfigurationSource;
            }
            set
            {
                string strOldValue = this.m_refConfigurationSource;
                if (this.m_refConfigurationSource != value)
                {
                    this.m_refConfigurationSource = value;

                    // Handle UI changes
                    this.HandleConfigurationSourceChanged(strOldValue, this.m_refConfigurationSource);
                }
            }
        }

        /// <summary>
        /// Reloads plugins only when a WPF Application with a MainWindow exists; assignments made
        /// earlier just record the value. The old source's assemblies are unloaded before the new
        /// source's assemblies are loaded.
        /// </summary>
        protected virtual void HandleConfigurationSourceChanged(string strOldValue, string strNewValue)
        {
            if (System.Windows.Application.Current != null && Application.Current.MainWindow != null)
            {
                // Unload previous plugins
                UnloadPluginsAssemblies(strOldValue);
                // Load new ones
                LoadPluginsAssemblies(strNewValue);
            }
        }

        /// <summary>
        /// Unloads the assemblies in the configuration file's directory, then those in its Plugins
        /// subdirectory. For example, a source in '...\Demo' unloads '...\Demo' and then
        /// '...\Demo\Plugins'. An empty path returns at once, and a path with no directory part
        /// unloads nothing.
        /// </summary>
        protected void UnloadPluginsAssemblies(string strPluginsAssembliesPath)
        {
            if (string.IsNullOrEmpty(strPluginsAssembliesPath))
            {
                return;
            }

            // Get absolute path
            string strPluginsAssembliesAbsolutePath = IFWFileHelper.GetAbsolutePath(strPluginsAssembliesPath);
            string strPluginsAssembliesDirectory = Path.GetDirectoryName(strPluginsAssembliesAbsolutePath);

            if (!string.IsNullOrEmpty(strPluginsAssembliesDirectory))
            {
                IFWPlugInsHelper.UnloadAssemblies(this.ServicesLocator, strPluginsAssembliesDirectory);
                // AddIn unloading
                string strAddInAssembliesDirectory = strPluginsAssembliesDirectory + "\\Plugins";
                IFWPlugInsHelper.UnloadAssemblies(this.ServicesLocator, strAddInAssembliesDirectory);
            }
        }

        /// <summary>
        /// Mirrors UnloadPluginsAssemblies but has no check for an empty directory. Both loads
        /// share one try, so a ReflectionTypeLoadException from the project directory also skips
        /// the Plugins subdirectory. That exception is logged together with each of its loader
        /// exceptions and shown as a readable message. Other exception types propagate; inside
        /// Parse they reach its outer catch and give ERROR_24.
        /// </summary>
        protected void LoadPluginsAssemblies(string strPluginsAssembliesPath)
        {
            if (string.IsNullOrEmpty(strPluginsAssembliesPath))
            {
                return;
            }

            // Get absolute path
            string strPluginsAssembliesAbsolutePath = IFWFileHelper.GetAbsolutePath(strPluginsAssembliesPath);
            string strPluginsAssembliesDirectory = Path.GetDirectoryName(strPluginsAssembliesAbsolutePath);

            string strAddInAssembliesDirectory = strPluginsAssembliesDirectory + @"\Plugins";

            try
            {
                IFWPlugInsHelper.LoadAssemblies(this.ServicesLocator, strPluginsAssembliesDirectory, null);
                IFWPlugInsHelper.LoadAssemblies(this.ServicesLocator, strAddInAssembliesDirectory, null);
            }
            catch (ReflectionTypeLoadException ex)
            {
                Logger.Warn("Exception while loading assemblies from directory '" + strPluginsAssembliesDirectory + ": " + ex.Message, IFWLogPriority.Medium);
                foreach (Exception loaderException in ex.LoaderExceptions)
                {
                    Logger.Warn("LoaderException while loading assemblies from directory '" + strPluginsAssembliesDirectory + ": " + loaderException.Message, IFWLogPriority.Medium);
                }

                var detailedMessage = PlayerLoggerHelper.GetEndUserReadableException(ex);
                Microsoft.Windows.Controls.MessageBox.Show(detailedMessage,
                                                             "Plugins loading error",
                                                             System.Windows.MessageBoxButton.OK,
                                                             System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The locator must be usable here because Loaders is built from it at once. Every later
        /// service lookup in this class goes through ServicesLocator.
        /// </summary>
        public PresentationService(IIFWServicesLocator refServicesLocator)
        {
            this.ServicesLocator = refServicesLocator;
            this.Loaders = new LoadersLibrary(ServicesLocator);
        }

        /// <summary>
        /// Null when no license service instance exists. CreateNewPresentation treats null like
        /// ENTERPRISE and adds no edition suffix to the file name.
        /// </summary>
        public string EditionLevel
        {
            get
            {
                return IFWLicenseService.Instance != null ? IFWLicenseService.Instance.EditionLevel.ToString() : null;
            }
        }

        /// <summary>
        /// Copies the application's default assets over the project's copy. Because CopyDirectory
        /// overwrites, files with the same names are replaced. PresentationFolders must be set,
        /// since it is read before the try. Copy failures, including a missing source folder, are
        /// only logged.
        /// </summary>
        protected void UpdateDefaultAssets()
        {
            var assetsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DEFAULT_ASSETS_DIR);
            var resourceDefaultAssetsDir = Path.Combine(this.PresentationFolders.GetAbsoluteResourcesFolder(), DEFAULT_ASSETS_DIR);

            try
            {
                CopyDirectory(new DirectoryInfo(assetsDir), new DirectoryInfo(resourceDefaultAssetsDir));
            }
            catch (Exception e)
            {
                Logger.Error(" Unable to restore default assets :" + e.Message, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Public variant of UpdateDefaultAssets. It builds the resources path from Folder and
        /// ResourcesRootFolder, so PresentationFolders must be set. If the project folder is gone
        /// it shows an error dialog and stops. Otherwise it creates the resources folder when
        /// missing and performs the same overwriting copy, with failures only logged.
        /// </summary>
        public void UpdateDefaultAsset(string strFile)
        {
            string fileName = System.IO.Path.GetFileNameWithoutExtension(strFile);

            // Get resource folder
            string resourcesFolder = Path.Combine(this.Folder, this.PresentationFolders.ResourcesRootFolder);

            // Check project integrety
            if (!Directory.Exists(this.Folder))
            {
                Microsoft.Windows.Controls.MessageBox.Show("The project path could not be found", "Unable to open project", MessageBoxButton.OK, MessageBoxImage.Error);

                return;
            }

            if (!Directory.Exists(Folder))
            {
                Directory.CreateDirectory(Folder);
            }

            if (!Directory.Exists(resourcesFolder))
            {
                Directory.CreateDirectory(resourcesFolder);
            }
            string assetsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DEFAULT_ASSETS_DIR);
            string resourceDefaultAssetsDir = Path.Combine(resourcesFolder, DEFAULT_ASSETS_DIR);
            try
            {
                CopyDirectory(new DirectoryInfo(assetsDir), new DirectoryInfo(resourceDefaultAssetsDir));
            }
            catch (Exception e)
            {
                Logger.Error(" Unable to restore default assets :" + e.Message, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Opens a project file and makes it the current model. The order matters. FileName is set
        /// first, so folders exist. The signature callbacks run inside
        /// PresentationModelHelper.Open. FileName then follows the path Open reports, and
        /// ConfigurationSource is set after it, so plugins load from that file's directory. Next
        /// the model is repaired, folders are ensured and default assets refreshed. Failures come
        /// back as results carrying a return code.
        /// </summary>
        public OpenProjectResult Parse(String strFileName, PresentationBeforeParsingDelegate beforeParsingDelegate = null)
        {
            OpenProjectResult res;
            try
            {
                // Build a real existing file for IA database url hack.
                this.FileName = IFWFileHelper.GetRealAbsolutePath(strFileName);
                // deserialize
                string strError = "";
                if (File.Exists(this.FileName))
                {
                    this.IsPresentationConverted = false;
                    // Open calls back with the signature details before parsing. The class's own
                    // license check runs first. The caller's beforeParsingDelegate runs only if
                    // that check succeeded, and its result then replaces the first one.
                    res = PresentationModelHelper.Open(this.FileName, this.ServicesLocator, (signedProject, signatureData, hasvalidesignature) =>
                        {
                            OpenProjectResult openProjectResult = this.BeforePresentationParsingDelegate(signatureData, hasvalidesignature);
                            if (openProjectResult.IsSuccess && beforeParsingDelegate != null)
                            {
                                openProjectResult = beforeParsingDelegate(signedProject, signatureData, hasvalidesignature);
                            }
                            return openProjectResult;
                        });
                    if (!res.IsSuccess)
                    {
                        return res;
                    }
                    // From here on FileName follows the path reported by Open's result instead of
                    // the path the caller passed.
                    this.FileName = res.FilePath;

                    // Set the ConfigurationSource property after FileName
                    this.ConfigurationSource = this.FileName;

                    try
                    {
                        // Assigning the model raises PresentationModelChanged before the
                        // preprocessor and change handlers are in place. The preprocessor's work
                        // and the IsModelChanged reset therefore come before the handlers are
                        // attached. The later repairs by CheckParsedPresentationModel run with the
                        // handlers attached.
                        this.PresentationModel = res.PresentationModel;

                        // Estimate all project items names for the namingservice ( Only for composer )
                        new ModelPreprocessor(this.PresentationModel);

                        this.IsModelChanged = false;

                        // register notification handlers
                        this.PresentationModel.ModelPropertyModified += this.OnPresentationModelModified;
                        this.PresentationModel.ModelCollectionItemAdded += this.OnPresentationModelModified;
                        this.PresentationModel.ModelCollectionItemRemoved += this.OnPresentationModelModified;
                    }
                    catch (Exception e)
                    {
                        Logger.Error(" Error while parsing project :" + e.Message, IFWLogPriority.High);
                        this.PresentationModel = null;
                    }

                    // A setup exception sets the model to null, so both that case and an Open
                    // result without a model end in ERROR_26.
                    if (this.PresentationModel == null)
                    {
                        return new OpenProjectResult() { FilePath = this.FileName, IsSuccess = false, ReturnCode = OpenProjectReturnCode.ERROR_26 };
                    }

                    // This pass also repairs the model: it fills the sequence and adds missing
                    // Middle layers and drop triggers. It returns false only when no model is
                    // present.
                    bool bIsModelValid = this.CheckParsedPresentationModel();
                    if (bIsModelValid == false)
                    {
                        return new OpenProjectResult() { FilePath = this.FileName, IsSuccess = false, ReturnCode = OpenProjectReturnCode.ERROR_26 };
                    }

                    if (this.PresentationModel != null)
                    {
                        // The resources root folder name is the last segment of the model's
                        // DataPath. For example, '.\Files' gives 'Files', so the folder checks
                        // below use the name stored in the project.
                        this.PresentationFolders.ResourcesRootFolder = Path.GetFileName(this.PresentationModel.DataPath);
                    }

                    // Check folders integrity and create them if needed
                    if (!PrepareFolders(this.PresentationFolders))
                    {
                        // ERROR_27 means the resources or external assets folder could not be
                        // created for lack of access rights.
                        return new OpenProjectResult() { FilePath = this.FileName, IsSuccess = false, ReturnCode = OpenProjectReturnCode.ERROR_27 };
                    }

                    // Runs on every open, so project files that share names with the application's
                    // default assets are overwritten.
                    UpdateDefaultAssets();

                    // Register obsolete property remove to parse and remove old trigger checker's
                    // when this presentation will quit the design (for loading fonts).
                    this.PresentationModel.AddTreeEventHandler(CompositeModel.ObsoletePropertyRemovedTreeEvent, new IFWTreeEventHandler<IFWTreeEventArgs<PropertyModel>>(this.OnObsoletePropertyRemoved));
                    // On success the signature data from Open is passed back to the caller.
                    return new OpenProjectResult() { FilePath = this.FileName, IsSuccess = true, SignatureData = res.SignatureData, ReturnCode = OpenProjectReturnCode.SUCCESS };
                }

                // Reached only when no file exists at the resolved path. The error is logged and
                // ERROR_33 returned without changing the current model.
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Cannot open presentation file '" + this.FileName + "'. : \n" + strError, IFWLogPriority.Medium);
                return new OpenProjectResult() { IsSuccess = false, FilePath = this.FileName, ReturnCode = OpenProjectReturnCode.ERROR_33 };
            }
            catch (Exception)
            {
                // Remove Error from Parsing Reader or else is not null...
                this.PresentationModel = null;
                // Any exception escaping the steps above ends here, including one from the license
                // callback or from plugin loading. The model is reset to null, which raises
                // PresentationModelChanged, and ERROR_24 is returned.
                return new OpenProjectResult() { IsSuccess = false, FilePath = this.FileName, ReturnCode = OpenProjectReturnCode.ERROR_24 };
            }
        }

        /// <summary>
        /// License check run before parsing. When the file's signature says FREE, uses the newer
        /// signature format, and the running license is not FREE, the file must have been signed on
        /// this device; otherwise ERROR_5 stops the open. Every other combination passes with
        /// IsSuccess true. The ERROR_1 code travels along, but the chain in Parse checks only
        /// IsSuccess. IFWLicenseService.Instance is read once the first two conditions hold.
        /// </summary>
        private OpenProjectResult BeforePresentationParsingDelegate(IFWSignatureData signatureData, bool hasvalidesignature)
        {
            if (signatureData.LicenseEdition == "FREE" && !signatureData.IsOldSignatureVersion && IFWLicenseService.Instance.EditionLevel != "FREE")
            {
                String pcUnicId = IFWUIDHelper.GetDeviceID();
                if (signatureData.DeviceID != pcUnicId)
                {
                    return new OpenProjectResult() { ReturnCode = OpenProjectReturnCode.ERROR_5 };
                }
            }
            return new OpenProjectResult { IsSuccess = true, ReturnCode = OpenProjectReturnCode.ERROR_1 };
        }

        /// <summary>
        /// Creates the current definition's absolute resources folder and external assets folder
        /// when they are missing; existing folders are left as they are. Only
        /// UnauthorizedAccessException turns into false, and other IO errors propagate.
        /// </summary>
        protected bool PrepareFolders(FoldersDefinition refFoldersDefinition)
        {
            // Verify the ressource folde existence and create the folder if the project is oldest
            // Verify the ExternalsAssets folder existence and create the folder if the project is oldest
            if (!Directory.Exists(this.PresentationFolders.GetAbsoluteResourcesFolder()))
            {
                //Check if we have an access right on the current project folder
                try
                {
                    Directory.CreateDirectory(this.PresentationFolders.GetAbsoluteResourcesFolder());
                }
                catch (System.UnauthorizedAccessException)
                {
                    return false;
                }
            }
            if (!Directory.Exists(this.PresentationFolders.GetAbsoluteExternalAssetsFolder()))
            {
                //Check if we have an access right on the current project folder
                try
                {
                    Directory.CreateDirectory(this.PresentationFolders.GetAbsoluteExternalAssetsFolder());
                }
                catch (System.UnauthorizedAccessException)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Saves the current model to FileName in stages. It cleans the model, raises
        /// PreSerializeEvent unless suppressed, then optimizes and writes a temporary .ifx. It
        /// copies default assets and themes if the project lacks them, signs the temporary file,
        /// replaces the project file with it, and writes a JSON copy. updateCreator is passed to
        /// signing. Returns false only when signing fails; other exceptions propagate.
        /// </summary>
        private bool Serialize(bool updateCreator)
        {
            // Chrono
            System.Diagnostics.Stopwatch t1 = new System.Diagnostics.Stopwatch();
            t1.Start();

            // Save event
            var cleaner = new SellaNex.Composer.Helpers.ModelCleaner(ServicesLocator, this.PresentationModel);
            // Cleaning runs before PreSerializeEvent, so subscribers see the cleaned model.
            cleaner.Process(true);

            if (!m_bAvoidPreSerializeEvent)
            {
                RaisePreSerializeEvent();
            }

            bool bBeautyPrint = false;
            bool bSaveExtension = true;

            // Undo management is disabled while the optimizer and the serializer work on the
            // model, so their changes happen outside undo recording. It is enabled again right
            // after the temporary file is written.
            if (this.ServicesLocator.HasService<IUndoManagerService>())
            {
                this.ServicesLocator.Resolve<IUndoManagerService>().DisableUndoManagement(this.PresentationModel);
            }

            if (this.ServicesLocator.HasService<IPresentationOptimizerService>())
            {
                var optimizerService = this.ServicesLocator.Resolve<IPresentationOptimizerService>();
                optimizerService.OptimizePresentation(this.PresentationModel);
            }

            // Serialize
            Serializer s = new Serializer { ServicesLocator = ServicesLocator };

            // CMS Serialization
            s.SerializeCMS(this.PresentationModel);

            // The output goes first to a randomly named file in the session temp directory, for
            // example a random 8.3 name followed by '.ifx'. The existing project file stays
            // unchanged until signing has succeeded.
            string strTempFileIFX = IFWFileHelper.GetSessionTempDirectory("IFX");
            if (!Directory.Exists(strTempFileIFX))
            {
                Directory.CreateDirectory(strTempFileIFX);
            }
            strTempFileIFX = Path.Combine(strTempFileIFX, Path.GetRandomFileName() + ".ifx");
            s.SerializeFile(this.PresentationModel, strTempFileIFX, bBeautyPrint, false);
            if (this.ServicesLocator.HasService<IUndoManagerService>())
            {
                this.ServicesLocator.Resolve<IUndoManagerService>().EnableUndoManagement(this.PresentationModel);
            }

            // Do of not copy the default assets if they still exist in the resource directory
            string assetsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DEFAULT_ASSETS_DIR);
            // Unlike UpdateDefaultAssets, saving copies default assets only when the project has
            // no default assets folder at all, so an existing folder is not refreshed here.
            string resourceDefaultAssetsDir = Path.Combine(this.ResourceFolder, DEFAULT_ASSETS_DIR);
            // Copy default assets
            if (Directory.Exists(assetsDir) && !Directory.Exists(resourceDefaultAssetsDir))
            {
                CopyDirectory(new DirectoryInfo(assetsDir), new DirectoryInfo(resourceDefaultAssetsDir));
            }

            // Copy DEFAULT Theme
            string defaultThemeDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, THEMES_DIR);
            // Themes follow the same rule: they are copied only when the application has a themes
            // folder and the project does not.
            string defaultThemeResourceDefaultAssetsDir = Path.Combine(this.ResourceFolder, THEMES_DIR);
            // Copy default assets
            if (Directory.Exists(defaultThemeDir) && !Directory.Exists(defaultThemeResourceDefaultAssetsDir))
            {
                CopyDirectory(new DirectoryInfo(defaultThemeDir), new DirectoryInfo(defaultThemeResourceDefaultAssetsDir));
            }

            // Sign presentation
            try
            {
                // The temporary file is signed, not the project file; the model's ID and
                // updateCreator are passed through.
                IFWLicenseService.Instance.SignDocument(strTempFileIFX, this.PresentationModel.Id, updateCreator, false, false);
            }
            catch (Exception e)
            {
                // If signing fails, the unsigned output is moved next to the project with its last
                // extension replaced, so 'Demo.pro.ifx' gives 'Demo.pro.unsigned'. The user sees
                // ERROR_32, and the project file is left as it was.
                var path = Path.Combine(Path.GetDirectoryName(this.FileName), Path.GetFileNameWithoutExtension(this.FileName) + ".unsigned");
                s.ReplaceFileFromTemp(path, strTempFileIFX);
                this.ServicesLocator.Resolve<IDialogService>().ShowMessageBox(ErrorRessourcesHelper.GetTitle(OpenProjectReturnCode.ERROR_32),
                                                                              ErrorRessourcesHelper.GetMessage(OpenProjectReturnCode.ERROR_32),
                                                                              "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                                                                              null,
                                                                              new MessageBoxAction[] { MessageBoxAction.OK });
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to sign project: '" + strTempFileIFX + "'.", e, IFWLogPriority.High);
                return false;
            }

            // Only after signing succeeds does the temporary file replace the project file.
            s.ReplaceFileFromTemp(this.FileName, strTempFileIFX);

            // bSaveExtension is always true here, so every successful save also writes FileName
            // plus '.json', for example 'Demo.ifx.json'. This write also runs with undo management
            // disabled and passes true as the last SerializeFile argument.
            if (bSaveExtension)
            {
                if (this.ServicesLocator.HasService<IUndoManagerService>())
                {
                    this.ServicesLocator.Resolve<IUndoManagerService>().DisableUndoManagement(this.PresentationModel);
                }
                s.SerializeFile(this.PresentationModel, this.FileName + ".json", bBeautyPrint, true);
                if (this.ServicesLocator.HasService<IUndoManagerService>())
                {
                    this.ServicesLocator.Resolve<IUndoManagerService>().EnableUndoManagement(this.PresentationModel);
                }
            }

            // With a FREE license the saved project text is also uploaded through the client
            // service, which is resolved here without a HasService check.
            if (IFWLicenseService.Instance.EditionLevel == "FREE")
            {
                this.ServicesLocator.Resolve<IIFSClientService>().UploadProject(this.PresentationModel.Id, File.ReadAllText(this.FileName));
            }

            t1.Stop();
            // The report starts with the save time in milliseconds, for example 'SaveTime=350;',
            // followed by the optimizer's statistics when that service exists. It is logged and,
            // when a client service is registered, sent as an OPTIMIZATION report.
            string optimInfos = "SaveTime=" + t1.ElapsedMilliseconds + ";";
            if (this.ServicesLocator.HasService<IPresentationOptimizerService>())
            {
                var optimizerService = this.ServicesLocator.Resolve<IPresentationOptimizerService>();
                optimInfos += optimizerService.GetStatsReport();

            }
            IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Optimization report = " + optimInfos, IFWLogPriority.High);
            if (this.ServicesLocator.HasService<IIFSClientService>())
            {
                this.ServicesLocator.Resolve<IIFSClientService>().SendReport("OPTIMIZATION", 0, optimInfos);
            }

            return true;
        }

        /// <summary>
        /// Ordinary save: updateCreator stays false and PreSerializeEvent is raised.
        /// </summary>
        public bool Serialize()
        {
            return Serialize(updateCreator: false);
        }

        /// <summary>
        /// Saves to a new location. It copies the project's data folder into a 'Files' folder
        /// beside the target, plus the Plugins folder if present. It points the runtime service,
        /// FileName, DataPath, Name and the resources library at the new place, then runs the
        /// private Serialize with updateCreator true and PreSerializeEvent suppressed. For example,
        /// 'Export\Show.ifx' gives resources in 'Export\Files', DataPath '.\Files' and Name 'Show'.
        /// </summary>
        public bool Serialize(string path)
        {
            // Relative a la presentation
            var baseFolder = Path.GetDirectoryName(path);
            // The old locations are captured before ResourcesRootFolder changes: the absolute
            // resources folder, and the data folder named by the last segment of DataPath inside
            // the current project folder.
            var oldResourceFolder = this.PresentationFolders.GetAbsoluteResourcesFolder();
            var oldCaseSensitiveDataPath = Path.Combine(this.Folder, Path.GetFileName(this.PresentationModel.DataPath));
            // This changes the held definition. The later FileName assignment edits that same
            // instance, so the 'Files' name carries over to the new location.
            this.PresentationFolders.ResourcesRootFolder = "Files";
            var newResourceFolder = Path.Combine(baseFolder, this.PresentationFolders.ResourcesRootFolder);

            // Copie du repertoire in game vers le repertoire composer
            if (!string.IsNullOrEmpty(newResourceFolder))
            {
                Directory.CreateDirectory(newResourceFolder);
            }
            CopyDirectory(new DirectoryInfo(oldCaseSensitiveDataPath), new DirectoryInfo(newResourceFolder));
            // Copy the plugins directory
            if (Directory.Exists(Path.Combine(Folder, "Plugins")))
            {
                CopyDirectory(new DirectoryInfo(Path.Combine(Folder, "Plugins")), new DirectoryInfo(Path.Combine(baseFolder, "Plugins")));
            }

            // Edit the ref of all model can have file name ( fonts , icons, background image, logo)
            // Update all values

            IIFWRuntimeService refIFWRuntime = this.ServicesLocator.Resolve<IIFWRuntimeService>();
            refIFWRuntime.RuntimeLocalPath = baseFolder;
            refIFWRuntime.RuntimeFilePath = path;

            // Debrayer et rebrayer l undo manager qui gere les editions des set path
            UndoHelper.DisableUndoManager(ServicesLocator);
            // The path changes run between UndoHelper.DisableUndoManager and EnableUndoManager, so
            // the relocation runs with undo management disabled.
            this.FileName = path;

            //Hack pour l asset par defaut
            this.PresentationModel.DataPath = "." + "\\" + this.PresentationFolders.ResourcesRootFolder;
            this.PresentationModel.Name = Path.GetFileNameWithoutExtension(path);

            // Met a jour la source des resources mais pas leur Visuel en cours d utilisation dans l interface
            if (this.ServicesLocator.HasService<IResourcesLibraryService>())
            {
                // The old and new absolute resources folders go to the resources library. The new
                // one is computed after FileName moved, so it lies under the target directory.
                var newAbsoluteResourceDir = this.PresentationFolders.GetAbsoluteResourcesFolder();
                this.ServicesLocator.Resolve<IResourcesLibraryService>().ChangeProjectLocation(oldResourceFolder, newAbsoluteResourceDir);
            }

            UndoHelper.EnableUndoManager(ServicesLocator);
            // The flag suppresses PreSerializeEvent for this save only; the finally block resets
            // it even if saving throws.
            m_bAvoidPreSerializeEvent = true;
            bool bRes;
            try
            {
                bRes = Serialize(updateCreator: true);
            }
            finally
            {
                m_bAvoidPreSerializeEvent = false;
            }
            return bRes;
        }

        /// <summary>
        /// Replaces the current model with one deserialized from a document string, with undo
        /// management disabled throughout. The old model, if any, loses its resources, ClearedEvent
        /// fires, it is detached from the naming and resource model services and from the change
        /// handlers, and it is set to null. The new model gets DataPath and Name from the current
        /// folders, is attached to those services and handlers, and ParsedEvent is raised.
        /// PresentationFolders must be set, and the string must produce a PresentationModel.
        /// </summary>
        public bool Deserialize(String newDocument)
        {
            Deserializer D = new Deserializer();
            D.ServicesLocator = this.ServicesLocator;
            PresentationModel res = D.DeserializeString(newDocument, true) as PresentationModel;

            UndoHelper.DisableUndoManager(ServicesLocator);

            // Effacer l'ancien PresentationModel
            if (this.PresentationModel != null)
            {
                this.PresentationModel.Resources.Clear();
                raiseClearedEvent();

                // Unlike in Clear, these services are resolved without HasService checks. The
                // resource manager must also be a PlayerResourceModelManagerService for the
                // property assignment to reach an instance.
                this.ServicesLocator.Resolve<IPlayerNamingService>().CurrentPresentationModel = null;
                (ServicesLocator.Resolve<IIFWResourceModelManagerService>() as PlayerResourceModelManagerService).CurrentPresentationModel = null;
                this.PresentationModel.ServicesLocator = null;

                // unregister notification handlers
                this.PresentationModel.ModelPropertyModified -= this.OnPresentationModelModified;
                this.PresentationModel.ModelCollectionItemAdded -= this.OnPresentationModelModified;
                this.PresentationModel.ModelCollectionItemRemoved -= this.OnPresentationModelModified;

                // Setting null raises PresentationModelChanged once for the removal and again when
                // the new model is assigned below.
                PresentationModel = null;
            }

            PresentationModel = res;

            // positionne les infos de fichier de runtime
            // Affecte une valeur par defaut pour tant qu'il n'est pas reafecte via le runtime
            IIFWRuntimeService refIFWRuntime = this.ServicesLocator.Resolve<IIFWRuntimeService>();
            refIFWRuntime.RuntimeLocalPath = Folder;
            refIFWRuntime.RuntimeFilePath = newDocument;
            //Hack pour l asset par defaut
            this.PresentationModel.DataPath = "." + "\\" + this.PresentationFolders.ResourcesRootFolder;
            // Name follows the current FileName with only its last extension removed, so
            // 'Demo.pro.ifx' gives 'Demo.pro'.
            this.PresentationModel.Name = Path.GetFileNameWithoutExtension(this.FileName);

            this.ServicesLocator.Resolve<IPlayerNamingService>().CurrentPresentationModel = this.PresentationModel;
            (this.ServicesLocator.Resolve<IIFWResourceModelManagerService>() as PlayerResourceModelManagerService).CurrentPresentationModel = this.PresentationModel;

            // The dirty flag is cleared before the handlers are attached, so none of the setup
            // above marks the project as modified.
            this.IsModelChanged = false;

            // register notification handlers
            this.PresentationModel.ModelPropertyModified += this.OnPresentationModelModified;
            this.PresentationModel.ModelCollectionItemAdded += this.OnPresentationModelModified;
            this.PresentationModel.ModelCollectionItemRemoved += this.OnPresentationModelModified;
            UndoHelper.EnableUndoManager(ServicesLocator);

            // ParsedEvent fires last, after undo management is back on and the new model is fully
            // connected.
            RaiseParsedEvent();

            return true;
        }

        /// <summary>
        /// Closes the current project in a fixed order. The derived runtime instance is cleared
        /// first. FileName and ConfigurationSource are emptied, which drops PresentationFolders and
        /// unloads the project's plugins. Then the model's USBExportActivity contract and its
        /// resources are removed, ClearedEvent fires, services and handlers are detached, and the
        /// model is set to null. With no model loaded, only the path, plugin and validity resets
        /// take effect.
        /// </summary>
        public void Clear()
        {
            UndoHelper.DisableUndoManager(ServicesLocator);

            ClearPresentationRuntimeInstance();
            this.FileName = null;
            this.ConfigurationSource = "";

            // Raises ModelInEditionIsValidChangedEvent only if the flag was false.
            this.ModelInEditionIsValid = true;

            if (this.PresentationModel != null)
            {
                // The contract named USBExportActivity is taken out of the model and disposed
                // before the resources are cleared.
                ContractModel refContract = this.PresentationModel.GetContractByName("USBExportActivity");
                if (refContract != null)
                {
                    this.PresentationModel.RemoveContract(refContract);
                    refContract.Dispose();
                    refContract = null;
                }

                // Effacer l'ancien PresentationModel
                this.PresentationModel.Resources.Clear();
                // ClearedEvent subscribers still see the model, but PresentationFolders is already
                // null at this point.
                raiseClearedEvent();
            }

            if (this.PresentationModel != null)
            {
                // Each service is checked with HasService before it is detached, so Clear works
                // when some services are not registered. The resource manager is reset only when
                // it is a PlayerResourceModelManagerService.
                if (this.ServicesLocator.HasService<IPlayerNamingService>())
                {
                    this.ServicesLocator.Resolve<IPlayerNamingService>().CurrentPresentationModel = null;
                }

                if (this.ServicesLocator.HasService<IPresentationModelService>())
                {
                    this.ServicesLocator.Resolve<IPresentationModelService>().PresentationModel = null;
                }

                if (this.ServicesLocator.HasService<IIFWResourceModelManagerService>() && this.ServicesLocator.Resolve<IIFWResourceModelManagerService>() is PlayerResourceModelManagerService)
                {
                    (this.ServicesLocator.Resolve<IIFWResourceModelManagerService>() as PlayerResourceModelManagerService).CurrentPresentationModel = null;
                }

                this.PresentationModel.ServicesLocator = null;

                // unregister notification handlers
                this.PresentationModel.ModelPropertyModified -= this.OnPresentationModelModified;
                this.PresentationModel.ModelCollectionItemAdded -= this.OnPresentationModelModified;
                this.PresentationModel.ModelCollectionItemRemoved -= this.OnPresentationModelModified;

                this.PresentationModel = null;
            }

            UndoHelper.EnableUndoManager(ServicesLocator);
        }

        /// <summary>
        /// strFile is the new project folder. The project file goes inside it and is named after
        /// the folder, plus the lower-case edition suffix unless the edition is ENTERPRISE or
        /// unknown. For example, 'Projects\Demo' with edition PRO gives
        /// 'Projects\Demo\Demo.pro.ifx'. Folders, stock assets and style icons are prepared, the
        /// template is filled and written, the file is signed, any current model is dropped, and
        /// the file is opened through Parse. Signing and parse failures throw.
        /// </summary>
        public void CreateNewPresentation(string strFile)
        {
            // define file relative to a presentation (cannot use IFileHelper for file like c:)
            //create folder for presentation and its ressource
            if (!string.IsNullOrEmpty(this.EditionLevel) && this.EditionLevel != "ENTERPRISE")
            {
                this.FileName = Path.Combine(strFile, Path.GetFileName(strFile) + "." + this.EditionLevel.ToLower() + ".ifx");
            }
            else
            {
                this.FileName = Path.Combine(strFile, Path.GetFileName(strFile) + ".ifx");
            }

            // GetSimpleFileName strips '.ifx' and a '.free' or '.pro' suffix, so 'Demo.pro.ifx'
            // becomes 'Demo' for the template's name placeholder.
            string strPresentationName = this.GetSimpleFileName(this.FileName);

            Directory.CreateDirectory(Folder);
            var refFoldersDef = this.PresentationFolders;
            // Creates the resources and external assets folders of the definition that the
            // FileName assignment just built.
            PrepareFolders(refFoldersDef);

            // Copy default assets
            string assetsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DEFAULT_ASSETS_DIR);
            string resourceDefaultAssetsDir = Path.Combine(this.PresentationFolders.GetAbsoluteResourcesFolder(), DEFAULT_ASSETS_DIR);
            if (Directory.Exists(assetsDir))
            {
                CopyDirectory(new DirectoryInfo(assetsDir), new DirectoryInfo(resourceDefaultAssetsDir));
            }

            // Copy default styles
            string refStubStylesDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RESOURCES_DIR, STYLES_DIR, TELVEFEN_DEFAULT_STYLE, "Data", "Icons");
            // The stock style icons are copied only if their folder exists under the application
            // base directory.
            string refStylesIconsDirectory = this.PresentationFolders.GetAbsoluteStyleIconsFolder();
            if (System.IO.Directory.Exists(refStubStylesDirectory))
            {
                CopyDirectory(new DirectoryInfo(refStubStylesDirectory), new DirectoryInfo(refStylesIconsDirectory));
            }

            // Generate Ip3 file
            string strStubModelDocument = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, IP3_MODEL);
            // When FileName is rooted, Path.Combine returns it unchanged because its second
            // argument is rooted. The template is then written at the project file path itself,
            // not inside the resources folder.
            string strModelDocument = Path.Combine(this.PresentationFolders.GetAbsoluteResourcesFolder(), this.FileName);
            string strID = GenerateNewId();
            if (File.Exists(strStubModelDocument))
            {
                // The template is plain text. $PRESENTATION_NAME$ is replaced by the simple name
                // and $PRESENTATION_ID$ by a fresh '1-' GUID ID. If the template file is absent,
                // nothing is written here.
                string strModel = File.ReadAllText(strStubModelDocument);
                strModel = strModel.Replace("$PRESENTATION_NAME$", strPresentationName);
                strModel = strModel.Replace("$PRESENTATION_ID$", strID);

                using (FileStream fs = new FileStream(strModelDocument, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.Write(strModel);
                        sw.Close();
                    }
                    fs.Close();
                }
            }

            // sign document
            try
            {
                // The new file is signed with updateCreator true and the ID written into it. On
                // failure the error is logged and a generic exception is thrown, and the created
                // folders and file remain.
                IFWLicenseService.Instance.SignDocument(this.FileName, strID, true, false, false);
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to sign project: '" + this.FileName + "'.", e, IFWLogPriority.High);
                throw new Exception("Unable to create new project !");
            }

            // parse new project
            if (this.ServicesLocator.HasService<IPlayerNamingService>())
            {
                this.ServicesLocator.Resolve<IPlayerNamingService>().CurrentPresentationModel = null;
            }

            if (this.ServicesLocator.HasService<IIFWResourceModelManagerService>() && this.ServicesLocator.Resolve<IIFWResourceModelManagerService>() is PlayerResourceModelManagerService)
            {
                (this.ServicesLocator.Resolve<IIFWResourceModelManagerService>() as PlayerResourceModelManagerService).CurrentPresentationModel = null;
            }

            // The previous model loses its resources and services locator before Parse assigns the
            // new model.
            if (this.PresentationModel != null)
            {
                this.PresentationModel.Resources.Clear();
                this.PresentationModel.ServicesLocator = null;
                this.PresentationModel = null;
            }

            // When Parse succeeds, the runtime instance is built and the first space is selected
            // if the template produced any. When it fails, InvalidOperationException is thrown.
            if (Parse(this.FileName).IsSuccess)
            {
                GeneratePresentationRuntimeInstance();

                if (this.PresentationModel.Spaces.Count > 0)
                {
                    this.ServicesLocator.Resolve<Composer.Contracts.Services.ISelectionService>().Select(this.PresentationModel.Spaces[0], true);
                }
            }
            else
            {
                throw new InvalidOperationException("Invalid project name!");
            }
        }

        /// <summary>
        /// Recursive copy that creates the target when missing and overwrites files with the same
        /// name. Hidden subdirectories, and the subdirectory whose full path equals
        /// excludeDirectory, are skipped with everything in them; hidden files are still copied.
        /// The source must exist, since GetFiles throws on a missing directory; callers decide
        /// whether to catch that.
        /// </summary>
        protected void CopyDirectory(DirectoryInfo source, DirectoryInfo target, DirectoryInfo excludeDirectory = null)
        {
            // Check if the target directory exists, if not, create it.
            if (Directory.Exists(target.FullName) == false)
            {
                Directory.CreateDirectory(target.FullName);
            }

            // Copy each file into it’s new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                bool isHidden = (diSourceSubDir.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
                if (!isHidden)  // hidden directory are not copied
                {
                    if (excludeDirectory == null || (excludeDirectory.FullName != diSourceSubDir.FullName))
                    {
                        // CreateSubdirectory returns the existing directory when one is already
                        // present, so copying into an existing tree merges into it.
                        DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                        CopyDirectory(diSourceSubDir, nextTargetSubDir, excludeDirectory);
                    }
                }
            }
        }

        #endregion

        #region serializing/deserializing management

        /// <summary>
        /// Width and height are written with undo management disabled, so the resize happens
        /// outside undo recording. The model must be loaded.
        /// </summary>
        public virtual void ChangePresentationSize(int dWidth, int dHeight)
        {
            //switch between undo/redo mode
            UndoHelper.DisableUndoManager(ServicesLocator);
            this.PresentationModel.Width = dWidth;
            this.PresentationModel.Height = dHeight;
            UndoHelper.EnableUndoManager(ServicesLocator);
        }

        /// <summary>
        /// Gives the model a fresh ID: '1-' followed by a 36-character GUID string. With no model
        /// nothing happens. Call StoreOriginalPresentationId first if the previous ID must be kept.
        /// </summary>
        public void ChangePresentationId()
        {
            if (this.PresentationModel != null)
            {
                this.PresentationModel.Id = GenerateNewId();
            }
        }

        /// <summary>
        /// Stores the current ID as OriginalId only when none is stored or it still equals the
        /// current ID. For example, ID A is stored, ChangePresentationId sets B, and a later call
        /// keeps A, so the first ID survives repeated changes.
        /// </summary>
        public void StoreOriginalPresentationId()
        {
            if (this.PresentationModel != null)
            {
                if (string.IsNullOrEmpty(this.PresentationModel.OriginalId) || this.PresentationModel.OriginalId.Equals(this.PresentationModel.Id))
                {
                    this.PresentationModel.OriginalId = this.PresentationModel.Id;
                }
            }
        }

        /// <summary>
        /// The platform is set with undo management disabled, like ChangePresentationSize.
        /// </summary>
        public virtual void ChangePresentationPlatform(Platform platform)
        {
            UndoHelper.DisableUndoManager(ServicesLocator);
            this.PresentationModel.Platform = platform;
            UndoHelper.EnableUndoManager(ServicesLocator);
        }

        /// <summary>
        /// The '1-' prefix is fixed and the rest is a new random GUID in its default hyphenated
        /// format.
        /// </summary>
        protected string GenerateNewId()
        {
            return "1-" + Guid.NewGuid();
        }

        /// <summary>
        /// The startup space is set before the other fields, and the model must be loaded. Unlike
        /// ChangePresentationSize, this method does not touch undo management.
        /// </summary>
        public void ChangePresentationSettings(string name, string loadingIndicatorStyle, int dWidth, int dHeight, SpaceModel startupSpace, bool navigateWithKeyboard,
            bool allowRemoteControl, Platform platform)
        {
            this.SetStartupSpace(startupSpace);

            this.PresentationModel.Name = name;
            this.PresentationModel.Width = dWidth;
            this.PresentationModel.Height = dHeight;
            this.PresentationModel.AllowRemoteControl = allowRemoteControl;
            this.PresentationModel.LoadingIndicatorStyle = loadingIndicatorStyle;
            this.PresentationModel.Platform = platform;
            this.PresentationModel.NavigateWithKeyboardEnabled = navigateWithKeyboard;
        }

        /// <summary>
        /// Keys must be unique: an existing resource with the same Key causes an exception before
        /// anything is added. An UnauthorizedAccessException from the add reaches the caller.
        /// </summary>
        public void AddResource(ResourceModel resourceType)
        {
            if (PresentationModel.Resources.ToList().Where(resource => resource.Key == resourceType.Key).ToList().Count > 0)
            {
                throw new Exception("Resource already exists");
            }

            try
            {
                PresentationModel.Resources.Add(resourceType);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// A null element returns false. Otherwise the model cleaner runs with the resource
        /// registered as deprecated, the resource is removed only after that, and the method
        /// returns true.
        /// </summary>
        public bool RemoveResource(ResourceModel element)
        {
            bool bRetour = false;

            if (element != null)
            {
                var cleaner = new SellaNex.Composer.Helpers.ModelCleaner(ServicesLocator, this.PresentationModel);
                cleaner.RegisterDeprecatedModel(element);
                cleaner.Process(true);

                // Supprimer
                this.PresentationModel.RemoveResource(element);

                bRetour = true;
            }

            return bRetour;
        }

        /// <summary>
        /// Falls back to the first space when no startup space is set. Returns null when there is
        /// no model, or when there is neither a startup space nor any space.
        /// </summary>
        public SpaceModel GetStartupSpace()
        {
            if (this.PresentationModel != null)
            {
                if (this.PresentationModel.StartUpSpace == null && this.PresentationModel.Spaces.Count > 0)
                {
                    return this.PresentationModel.Spaces[0];
                }
                return this.PresentationModel.StartUpSpace;
            }
            return null;
        }

        public void SetStartupSpace(SpaceModel space)
        {
            this.PresentationModel.StartUpSpace = space;
        }

        public SpaceModel GetScreenByName(string strScreenName)
        {
            return this.PresentationModel.GetSpaceByName(strScreenName);
        }

        /// <summary>
        /// Delegates to the recursive name search, starting at the model's root sequence.
        /// </summary>
        public SequenceModel GetSequenceModelByName(string strSequenceName)
        {
            return this.FindSequenceModelByName(strSequenceName);
        }

        /// <summary>
        /// Returns the first layer of the given space with exactly that name, or null.
        /// </summary>
        public LayerModel GetLayerFromScreenByName(string strLayerName, SpaceModel fromScreen)
        {
            return (from item in fromScreen.Layers where item.Name == strLayerName select item).FirstOrDefault();
        }

        /// <summary>
        /// Builds a complete space. Its background colour, a clone of its background asset and a
        /// clone of its 'GuideLines' composer extension come from the currently selected space;
        /// white '#FFFFFFFF' is used when nothing is selected or the selection has no colour. The
        /// space gets Bottom, Middle and Top layers, each with ItemShadow set to NoShadow. It is
        /// then linked into the sequence tree and selected.
        /// </summary>
        public SpaceModel AddNewSpace(string strSpaceName = "Scene 1", SequenceModel parent = null, int position = Int32.MaxValue)
        {
            var newSpace = new SpaceModel();
            // The selection is read before anything is added, so the new space copies from the
            // space selected when the call started.
            var refActSpace = ServicesLocator.Resolve<Composer.Contracts.Services.ISelectionService>().GetSelectedSpace();
            if (refActSpace != null)
            {
                if (refActSpace.BackgroundColor != null)
                {
                    newSpace.BackgroundColor = refActSpace.BackgroundColor;
                }
                else
                {
                    var baseColor = new IFWColor("#FFFFFFFF");
                    newSpace.BackgroundColor = baseColor;
                }

                if (refActSpace.BackgroundAsset != null)
                {
                    newSpace.BackgroundAsset = refActSpace.BackgroundAsset.Clone(null) as AssetModel;
                }
                // Copie du GuideLines du refSpace
                var refGuidelinesExtensionActSpace = (from composerExt in refActSpace.ComposerExtensions
                                                      where composerExt.Name == "GuideLines"
                                                      select composerExt).FirstOrDefault();
                if (refGuidelinesExtensionActSpace != null)
                {
                    newSpace.ComposerExtensions.Add(refGuidelinesExtensionActSpace.Clone(null) as ComposerExtensionModel);
                }
            }
            else
            {
                var baseColor = new IFWColor("#FFFFFFFF");
                newSpace.BackgroundColor = baseColor;
            }

            newSpace.Name = strSpaceName;
            // The space is added to Spaces before its layers are built; the sequence entry created
            // below only refers to it.
            this.PresentationModel.Spaces.Add(newSpace);
            newSpace.IsAutoResetEnabled = true;

            // Create a Bottom layer
            var bottomLayer = CreateLayer("Bottom");
            newSpace.Layers.Add(bottomLayer);
            bottomLayer.Properties.Add(new PropertyModel()
            {
                Name = "ItemShadow",
                Type = PartEnumType.Method,
                Value = new ValuePropertyValueModel { ExplicitValue = "NoShadow" }
            });

            // Create a Middle layer
            var refMiddleLayer = CreateLayer("Middle");
            newSpace.Layers.Add(refMiddleLayer);
            refMiddleLayer.Properties.Add(new PropertyModel()
            {
                Name = "ItemShadow",
                Type = PartEnumType.Method,
                Value = new ValuePropertyValueModel { ExplicitValue = "NoShadow" }
            });

            // Create aTop layer
            var refTopLayer = CreateLayer("Top");
            newSpace.Layers.Add(refTopLayer);
            refTopLayer.Properties.Add(new PropertyModel()
            {
                Name = "ItemShadow",
                Type = PartEnumType.Method,
                Value = new ValuePropertyValueModel { ExplicitValue = "NoShadow" }
            });

            // Add the screen reference in sequence model
            var refParent = parent == null ? this.PresentationModel.Sequence : parent;
            var refSpaceSeq = new SpaceSequenceItemModel() { ServicesLocator = this.ServicesLocator };
            // The position is clamped to the parent's item range. The default Int32.MaxValue with
            // 3 items gives 3, which appends, and a negative value gives 0.
            int newIndex = Math.Max(0, Math.Min(position, refParent.Items.Count));
            refSpaceSeq.SetSpace(newSpace);
            refParent.Items.Insert(newIndex, refSpaceSeq);
            // Select the new item
            ServicesLocator.Resolve<ISelectionService>().Select(newSpace, true);

            return newSpace;
        }

        /// <summary>
        /// Registers a space that already exists. No layers are built and the selection is
        /// unchanged; the position is clamped the same way.
        /// </summary>
        public SpaceModel AddNewSpace(SpaceModel newSpace, SequenceModel parent = null, int position = Int32.MaxValue)
        {
            this.PresentationModel.Spaces.Add(newSpace);
            var refParent = parent == null ? this.PresentationModel.Sequence : parent;
            var newIndex = Math.Max(0, Math.Min(position, refParent.Items.Count));

            var refSpaceSeq = new SpaceSequenceItemModel() { ServicesLocator = this.ServicesLocator };
            refSpaceSeq.SetSpace(newSpace);
            refParent.Items.Insert(newIndex, refSpaceSeq);

            return newSpace;
        }

        /// <summary>
        /// Only the default name 'Sequence' is made unique through the naming service; any other
        /// name is used as given. After insertion the sequence is selected through a selectable
        /// taken with a tag and released right after.
        /// </summary>
        public SequenceModel AddNewSequence(string strSequenceName = "Sequence", SequenceModel parent = null, int position = Int32.MaxValue)
        {
            var newSequence = new SequenceModel();
            if (strSequenceName == "Sequence")
            {
                strSequenceName = ServicesLocator.Resolve<IPlayerNamingService>().GetUniqueModelName(newSequence, strSequenceName);
            }
            newSequence.Name = strSequenceName;
            var refParent = parent == null ? this.PresentationModel.Sequence : parent;
            var newIndex = Math.Max(0, Math.Min(position, refParent.Items.Count));
            refParent.Items.Insert(newIndex, newSequence);

            ISelectableObject refSelectable = ServicesLocator.Resolve<ISelectionService>().GetSelectableForModel(newSequence, "PS_AdNwSeq");
            if (refSelectable != null)
            {
                this.ServicesLocator.Resolve<ISelectionService>().Select(refSelectable, true);
                refSelectable.RemoveReference("PS_AdNwSeq");
            }

            return newSequence;
        }

        /// <summary>
        /// Inserts a sequence that may already contain spaces. With bAddSpace true, every space
        /// found at any depth inside it is also added to Spaces.
        /// </summary>
        public void AddNewSequence(SequenceModel newSequence, SequenceModel parent = null, int position = Int32.MaxValue, bool bAddSpace = true)
        {
            var refParent = parent == null ? this.PresentationModel.Sequence : parent;
            int newIndex = Math.Max(0, Math.Min(position, refParent.Items.Count));
            refParent.Items.Insert(newIndex, newSequence);

            if (bAddSpace)
            {
                this.AddSpacesInSequence(newSequence);
            }
        }

        /// <summary>
        /// Depth-first walk over Children. Spaces are registered in the order they appear, and
        /// nested sequences are entered as they are met.
        /// </summary>
        private void AddSpacesInSequence(SequenceModel sequence)
        {
            foreach (var item in sequence.Children)
            {
                if (item is SpaceSequenceItemModel)
                {
                    this.PresentationModel.Spaces.Add(((SpaceSequenceItemModel)item).GetSpace());
                }
                else if (item is SequenceModel)
                {
                    this.AddSpacesInSequence((SequenceModel)item);
                }
            }
        }

        /// <summary>
        /// Searches the sequence tree from root, or from the model's root sequence when root is
        /// null. For a space it returns the containing sequence when IsParentContainerReturned is
        /// true, otherwise a new SpaceSequenceItemModel wrapping the space rather than the item
        /// stored in the tree. For a sequence it returns its parent or the sequence itself. If the
        /// root itself is the target, the root is returned even when the parent was asked for.
        /// Returns null when nothing matches.
        /// </summary>
        public SequenceItemModel FindItemInPresentationTreeModel(INamedModel modelItem, bool IsParentContainerReturned = false, SequenceModel root = null)
        {
            SequenceItemModel refSequenceFound = null;

            if (root == null)
            {
                refSequenceFound = FindItemInPresentationTreeModel(modelItem, IsParentContainerReturned, this.PresentationModel.Sequence);
            }
            else
            {
                if (root == modelItem)
                {
                    refSequenceFound = root;
                }
                else
                {
                    // Parcourt le model de presentation pour Trouver naturellement le ParentModelItem ou le find model item
                    for (int i = 0; i < root.Items.Count; i++)
                    {
                        SequenceItemModel refSequenceItem = root.Items[i];
                        if (refSequenceItem is SpaceSequenceItemModel)
                        {
                            if (((SpaceSequenceItemModel)refSequenceItem).GetSpace() != modelItem)
                            {
                                continue;
                            }

                            if (IsParentContainerReturned)
                            {
                                refSequenceFound = root;
                            }
                            else
                            {
                                SpaceSequenceItemModel refSpaceSequenceModel = new SpaceSequenceItemModel() { ServicesLocator = this.ServicesLocator };
                                refSpaceSequenceModel.SetSpace(modelItem as SpaceModel);
                                refSequenceFound = refSpaceSequenceModel;
                            }
                            break;
                        }
                        if (refSequenceItem is SequenceModel)
                        {
                            if (refSequenceItem == modelItem)
                            {
                                refSequenceFound = IsParentContainerReturned ? root : refSequenceItem;
                                break;
                            }

                            // The recursive result overwrites the variable each time; a null
                            // result lets the loop go on to the next sibling.
                            refSequenceFound = FindItemInPresentationTreeModel(modelItem, IsParentContainerReturned, (SequenceModel)refSequenceItem);
                            if (refSequenceFound != null)
                            {
                                // Je viens de trouver un resultat, je sort de la boucle
                                break;
                            }
                        }
                    }
                }
            }

            return refSequenceFound;
        }

        /// <summary>
        /// Depth-first search that returns the first sequence with exactly that name, starting at
        /// the root sequence when root is null; the root itself can match. Spaces are not examined.
        /// </summary>
        public SequenceModel FindSequenceModelByName(string strModelItemName, SequenceModel root = null)
        {
            SequenceModel refSequenceFound = null;
            if (root == null)
            {
                refSequenceFound = FindSequenceModelByName(strModelItemName, this.PresentationModel.Sequence);
            }
            else if (root.Name == strModelItemName)
            {
                refSequenceFound = root;
            }
            else
            {
                // Parcourt le model de presentation pour Trouver naturellement le ParentModelItem ou le find model item
                for (int i = 0; i < root.Items.Count; i++)
                {
                    SequenceItemModel refSequenceItem = root.Items[i];
                    if (refSequenceItem is SequenceModel)
                    {
                        if (((SequenceModel)refSequenceItem).Name == strModelItemName)
                        {
                            refSequenceFound = refSequenceItem as SequenceModel;
                            break;
                        }
                        else
                        {
                            refSequenceFound = FindSequenceModelByName(strModelItemName, (SequenceModel)refSequenceItem);
                            if (refSequenceFound != null)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return refSequenceFound;
        }

        /// <summary>
        /// Moves an item by removing it and then inserting it. When the item stays in the same
        /// sequence, nFutureIndex is a drop position counted before removal. A value equal to the
        /// current index, or one past it, means no move; a later position is reduced by one to
        /// allow for the removal. For example, with A,B,C,D, moving A from 0 to 3 becomes 2, giving
        /// B,C,A,D.
        /// </summary>
        public void MoveSequenceOrSpace(SequenceItemModel refSequenceItemToMove, INamedModel refCurrentParent, INamedModel refFutureParent, int nFutureIndex)
        {
            int nCurrentIndex = -1;

            // Fix the future index if we use a combacktrack with the same parent, for insert in the right place
            // Do nothing if we just move the position by one. 
            if (refCurrentParent is SequenceModel == true && refCurrentParent == refFutureParent && ((refCurrentParent as SequenceModel).Items).Contains(refSequenceItemToMove) == true)
            {
                nCurrentIndex = (refCurrentParent as SequenceModel).Items.IndexOf(refSequenceItemToMove);
                if (nCurrentIndex == nFutureIndex || nFutureIndex == nCurrentIndex + 1) // Pas besoin de deplacement;
                {
                    return;
                }

                if (nFutureIndex > 0 && nCurrentIndex < nFutureIndex)
                {
                    nFutureIndex--;
                }
            }

            string strParentName = "";
            if (refSequenceItemToMove is SequenceModel)
            {
                var refName = (refSequenceItemToMove as SequenceModel).Name;
            }
            else if (refSequenceItemToMove is SpaceSequenceItemModel)
            {
                strParentName = (refSequenceItemToMove as SpaceSequenceItemModel).GetSpace().Name;
            }

            // Suppression de l'item de la liste precedente
            if (refCurrentParent is SequenceModel)
            {
                SequenceModel refCurrentSequence = refCurrentParent as SequenceModel;
                if (refCurrentSequence != null)
                {
                    // Removal and insertion each happen only when that parent is a sequence; if
                    // the target parent is not a sequence, the item ends up detached.
                    refCurrentSequence.Items.Remove(refSequenceItemToMove);
                }
            }

            // Ajout  l'endroit voulu de l'item deplace
            if (refFutureParent is SequenceModel)
            {
                SequenceModel refFutureSequence = refFutureParent as SequenceModel;
                if (refFutureSequence != null)
                {
                    refFutureSequence.Items.Insert(nFutureIndex, refSequenceItemToMove);
                }
            }
        }

        /// <summary>
        /// A null space is ignored; otherwise the attachment is appended to the space's
        /// attachments.
        /// </summary>
        public void AddAttachmentToSpace(AttachmentModel refAttachment, SpaceModel refSpaceModel, bool bSelectionDisabled = false)
        {
            if (refSpaceModel == null)
            {
                return;
            }

            refSpaceModel.Attachments.Add(refAttachment);
        }

        /// <summary>
        /// A space target is redirected to its Middle layer; any other target goes to its nearest
        /// collection, layer or space, and no target gives null. The resource's family creates its
        /// default visual in that container. The visual is renamed, optionally moved to position,
        /// configured for a default position through its design view model, and optionally
        /// selected; the resource is then flagged as referenced. Returns null when the family
        /// creates no visual.
        /// </summary>
        public virtual ContainableVisualModel AddAssetFromResource(
            AbstractModel refContainer,
            ResourceModel refResourceModel,
            string strName,
            bool bSelectAsset = true,
            int position = -1)
        {
            if (refContainer is SpaceModel)
            {
                refContainer = (refContainer as SpaceModel).Layers.Where(x => x.Name == "Middle").FirstOrDefault();
            }
            else
            {
                refContainer = this.FindApplicableCollectionOrGroup(refContainer);
            }

            if (refContainer != null)
            {
                var refResourceTypeDefinition = ServicesLocator.Resolve<IResourcesLibraryService>().GetResourceByModel(refResourceModel);
                ContainableVisualModel refAssetModel = refResourceTypeDefinition.Family.AddDefaultVisualForResource(refContainer, refResourceTypeDefinition);
                if (refAssetModel != null)
                {
                    refAssetModel.Name = strName;
                    // position -1 keeps the place the family chose. Any other value goes through
                    // ConfigureContainableAtIndex, which applies its own configuration set before
                    // the default-position set below.
                    if (position != -1)
                    {
                        this.ConfigureContainableAtIndex(refAssetModel, position);
                    }

                    DesignPropertiesSet refPropertiesSetConfig = this.ConfigurationContainableBeforeAdd(refContainer as CompositeModel, refAssetModel, null);

                    // The design view model is taken with a tag and released with the same tag
                    // once used; this pairing recurs throughout the class.
                    DesignLocalCompositeVM refVMToEdit = this.ServicesLocator.Resolve<Composer.Common.Interfaces.Services.IDesignCompositeManager>().GetDesignComposite(refAssetModel, "PS_AdAsFrRs_1");
                    refVMToEdit.ApplyPropertiesSet(refPropertiesSetConfig);

                    if (bSelectAsset)
                    {
                        // Config value
                        this.ServicesLocator.Resolve<ISelectionService>().Select(refVMToEdit, true);
                    }

                    refVMToEdit.RemoveReference("PS_AdAsFrRs_1");

                    refResourceTypeDefinition.IsReferenced = true;

                    return refAssetModel;
                }
            }
            return null;
        }

        /// <summary>
        /// Offsets are added to the drop point, so (100, 50) with offsets (10, 5) gives (110, 55).
        /// Unlike AddAssetFromResource, a space target is not redirected to its Middle layer.
        /// Positioning is done by ConfigureContainableAtPosition against the nearest collection
        /// ancestor of the new visual.
        /// </summary>
        public virtual ContainableVisualModel AddAssetFromResourceWithPosition(INamedModel refContainer, ResourceModel refResourceModel, string strName, Point ptPosition, double dOffsetX = 0, double dOffsetY = 0)
        {
            refContainer = this.FindApplicableCollectionOrGroup(refContainer as AbstractModel) as INamedModel;
            if (refContainer != null)
            {
                var refResourceTypeDefinition = ServicesLocator.Resolve<IResourcesLibraryService>().GetResourceByModel(refResourceModel);
                ContainableVisualModel refAssetModel = refResourceTypeDefinition.Family.AddDefaultVisualForResource(refContainer as AbstractModel, refResourceTypeDefinition);
                if (refAssetModel != null)
                {
                    refAssetModel.Name = strName;
                    var newPosition = new Point(ptPosition.X + dOffsetX, ptPosition.Y + dOffsetY);
                    this.ConfigureContainableAtPosition(refAssetModel, newPosition);

                    refResourceTypeDefinition.IsReferenced = true;

                    return refAssetModel;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds an asset that is already built. A space target is replaced by its layer named
        /// Middle; the loop does not stop early, so if several layers have that name the last one
        /// is used. The configuration set is computed before insertion, from the offset point when
        /// both coordinates have values and from the default position otherwise. InternalAssetAdd
        /// inserts the asset, and the set is then applied through the design view model.
        /// </summary>
        public AssetModel AddAssetWithPosition(AssetModel refAssetModel, AbstractModel refContainerModel, double? dPositionX, double? dPositionY, double dOffsetX = 0, double dOffsetY = 0)
        {
            DesignPropertiesSet refPropertiesSetConfig = new DesignPropertiesSet();

            refContainerModel = FindApplicableCollectionOrGroup(refContainerModel);
            if (refContainerModel != null)
            {
                if (refContainerModel is SpaceModel)
                {
                    foreach (LayerModel refLayer in (refContainerModel as SpaceModel).Layers)
                    {
                        if (refLayer.Name == "Middle")
                        {
                            refContainerModel = refLayer;
                        }
                    }
                }

                refPropertiesSetConfig = this.ConfigurationContainableBeforeAdd(refContainerModel as CompositeModel, refAssetModel, dPositionX.HasValue && dPositionX.HasValue && dPositionY.HasValue && dPositionY.HasValue ? new Point(dPositionX.Value + dOffsetX, dPositionY.Value + dOffsetY) : (Point?)null);

                InternalAssetAdd(refAssetModel, refContainerModel);

                DesignLocalCompositeVM refVMToEdit = this.ServicesLocator.Resolve<Composer.Common.Interfaces.Services.IDesignCompositeManager>().GetDesignComposite(refAssetModel, "PS_AdAsWiPo");
                refVMToEdit.ApplyPropertiesSet(refPropertiesSetConfig);
                refVMToEdit.RemoveReference("PS_AdAsWiPo");

                return refAssetModel;
            }
            return null;
        }

        /// <summary>
        /// Sets an Attached-type property. With bUndoable true, the change is recorded as one undo
        /// action titled, for example, "Change 'X' property.".
        /// </summary>
        public PropertyModel SetContainerProperty(VisualModel refModel, String strPropertyName, String strPropertyValue, bool bUndoable = true)
        {
            if (bUndoable)
            {
                UndoHelper.TryStartActionRecording(ServicesLocator, "Change '" + strPropertyName + "' property.");
            }

            PropertyModel refProp = InternalSetProperty(refModel, strPropertyName, PartEnumType.Attached, strPropertyValue);

            if (bUndoable)
            {
                UndoHelper.TryStopActionRecording(ServicesLocator);
            }
            return refProp;
        }

        /// <summary>
        /// Returns null without doing anything when the locator is missing or has no naming
        /// service. Otherwise the collection's name is made unique within the selected space, if
        /// any, and the collection is added to the resolved container. A layer or collection
        /// inserts it at position, appending for -1, with settings from the visual configuration
        /// service. A space appends it to its Middle layer. The collection is returned even if no
        /// container was found.
        /// </summary>
        public CollectionModel AddCollectionModelToINamedModel(CollectionModel refCollectionModel, INamedModel refContainer, int position = -1)
        {
            if (this.ServicesLocator != null && this.ServicesLocator.HasService<IPlayerNamingService>())
            {
                var refConfigSet = new DesignPropertiesSet();

                var refSpace = this.ServicesLocator.Resolve<ISelectionService>().GetSelectedSpace();

                if (refSpace != null)
                {
                    var tempItemsList = new List<INamedModel>();
                    tempItemsList.Add(refCollectionModel);
                    refCollectionModel.Name = this.ServicesLocator.Resolve<IPlayerNamingService>().GetUniqueAssetModelNameWithin(refCollectionModel, refCollectionModel.Name, refSpace, tempItemsList);
                }

                refContainer = this.FindApplicableCollectionOrGroup(refContainer as AbstractModel) as INamedModel;
                if (refContainer != null)
                {
                    // Drop in the new item
                    if (refContainer is LayerModel)
                    {
                        var refTargetLayer = refContainer as LayerModel;
                        // Settings are gathered only when the layer's design view model is a
                        // DesignLocalCollectionVM; the tagged reference is released inside that
                        // check.
                        var refTargetCollection = this.ServicesLocator.Resolve<Composer.Common.Interfaces.Services.IDesignCompositeManager>().GetDesignComposite(refTargetLayer, "PS_ACMTINM_4") as DesignLocalCollectionVM;
                        // Apply settings for the item in the dest collection
                        if (refTargetCollection != null)
                        {
                            if (this.ServicesLocator.HasService<Composer.Extensibility.Services.IVisualConfigurationService>())
                            {
                                refConfigSet.Merge(this.ServicesLocator.Resolve<Composer.Extensibility.Services.IVisualConfigurationService>().ConfigureItemAddedAtDefaultPosition(refTargetCollection, refCollectionModel));
                            }

                            refTargetCollection.RemoveReference("PS_ACMTINM_4");
                        }

                        // Add new item in insert point
                        if (position == -1)
                        {
                            // position -1 means append after the current providers.
                            position = refTargetLayer.Providers.Count;
                        }

                        var newProvider = new VisualCollectionItemProviderModel();
                        newProvider.Visual = refCollectionModel;
                        refTargetLayer.Providers.Insert(position, newProvider);

                        DesignLocalCompositeVM refVMToEdit = this.ServicesLocator.Resolve<Composer.Common.Interfaces.Services.IDesignCompositeManager>().GetDesignComposite(refCollectionModel, "PS_AdClMTINM_1");
                        refVMToEdit.ApplyPropertiesSet(refConfigSet);
                        refVMToEdit.RemoveReference("PS_AdClMTINM_1");
                    }
                    else if (refContainer is CollectionModel)
                    {
                        var refTargetCollection = refContainer as CollectionModel;

                        // Apply settings for the item in the dest collection
                        if (this.ServicesLocator.HasService<Composer.Extensibility.Services.IVisualConfigurationService>())
                        {
                            var refTargetVisual = this.ServicesLocator.Resolve<Composer.Common.Interfaces.Services.IDesignCompositeManager>().GetDesignComposite(refTargetCollection, "PS_AdClMTINM_5") as DesignLocalVisualVM;
                            if (refTargetVisual != null)
                            {
                                refConfigSet.Merge(this.ServicesLocator.Resolve<Composer.Extensibility.Services.IVisualConfigurationService>().ConfigureItemAddedAtDefaultPosition(refTargetVisual, refCollectionModel));
                                refTargetVisual.RemoveReference("PS_AdClMTINM_5");
                            }
                        }

                        // Add new item in insert point
                        var newProvider = new VisualCollectionItemProviderModel();
                        newProvider.Visual = refCollectionModel;
                        if (position == -1)
                        {
                            position = refTargetCollection.Providers.Count;
                        }

                        refTargetCollection.Providers.Insert(position, newProvider);

                        DesignLocalCompositeVM refVMToEdit = this.ServicesLocator.Resolve<Composer.Common.Interfaces.Services.IDesignCompositeManager>().GetDesignComposite(refCollectionModel, "PS_AdClMTINM_2");
                        refVMToEdit.ApplyPropertiesSet(refConfigSet);
                        refVMToEdit.RemoveReference("PS_AdClMTINM_2");
                    }
                    else
                    {
                        foreach (LayerModel refLayer in (refContainer as SpaceModel).Layers)
                        {
                            if (refLayer.Name == "Middle")
                            {
                                refConfigSet = this.ConfigurationContainableBeforeAdd(refLayer, refCollectionModel, null);

                                var newProvider = new VisualCollectionItemProviderModel();
                                newProvider.Visual = refCollectionModel;
                                refLayer.Providers.Add(newProvider);

                                DesignLocalCompositeVM refVMToEdit = this.ServicesLocator.Resolve<Composer.Common.Interfaces.Services.IDesignCompositeManager>().GetDesignComposite(refCollectionModel, "PS_AdClMTINM_3");
                                refVMToEdit.ApplyPropertiesSet(refConfigSet);
                                refVMToEdit.RemoveReference("PS_AdClMTINM_3");
                                break;
                            }
                        }
                    }
                }

                return refCollectionModel;
            }

            return null;
        }

        /// <summary>
        /// Walks up Parent links, starting with the model itself, until it meets a collection,
        /// layer or space, and returns that. An asset inside a collection inside a layer gives the
        /// collection. Returns null when the chain ends or reaches a parent that is not an
        /// AbstractModel.
        /// </summary>
        protected AbstractModel FindApplicableCollectionOrGroup(AbstractModel refModel)
        {
            while (refModel != null)
            {
                if (refModel is CollectionModel || refModel is LayerModel || refModel is SpaceModel)
                {
                    return refModel;
                }
                else
                {
                    refModel = refModel.Parent as AbstractModel;
                }
            }

            return null;
        }

        /// <summary>
        /// Positioned variant. The settings for ptPosition are requested from the target's design
        /// view model, which is the Middle layer's for a space. A layer or collection container
        /// gets the collection appended to its providers; a space gets it through
        /// AddItemModelToMiddleLayer. Returns the collection in every case.
        /// </summary>
        public CollectionModel AddCollectionModelToINamedModelWithPosition(CollectionModel refCollectionModel, INamedModel refContainer, Point ptPosition, double dOffsetX = 0, double dOffsetY = 0)
        {
            DesignPropertiesSet refPropertiesSetConfig = new DesignPropertiesSet();

            refContainer = this.FindApplicableCollectionOrGroup(refContainer as AbstractModel) as INamedModel;
            if (refContainer != null)
            {
                INamedModel refTargetModel = refContainer;
                if (refContainer is SpaceModel)
                {
                    refTargetModel = (refContainer as SpaceModel).Layers.Where(x => x.Name == "Middle").FirstOrDefault();
                }
                // When the target's design view model is not a DesignLocalVisualVM, no positioned
                // settings are gathered. When it is, the visual configuration service is resolved
                // without a HasService check.
                var refTargetDesignCollectionVm = this.ServicesLocator.Resolve<Composer.Common.Interfaces.Services.IDesignCompositeManager>().GetDesignComposite(refTargetModel as VisualModel, "PS_AdClMTINMWP_4") as DesignLocalVisualVM;
                if (refTargetDesignCollectionVm != null)
                {
                    refPropertiesSetConfig.Merge(this.ServicesLocator.Resolve<Composer.Extensibility.Services.IVisualConfigurationService>().ConfigureItemAddedAtPosition(refTargetDesignCollectionVm, refCollectionModel, ptPosition));
                    refTargetDesignCollectionVm.RemoveReference("PS_AdClMTINMWP_4");
                }

                // Add new item in insert point
                if (refContainer is AssetModel || refContainer is CollectionModel || refContainer is LayerModel)
                {
                    CollectionModel refContainerCollection = null;
                    CollectionModel refTargetCollection = null;
                    if (refContainer is LayerModel)
                    {
                        refContainerCollection = refContainer as LayerModel;
                    }
                    else if (refContainer is CollectionModel)
                    {
                        refTargetCollection = refContainer as CollectionModel;
                    }
                    else
                    {
                        refContainerCollection = (refContainer as IFWTreeViewModel).Parent as CollectionModel;
                    }

                    if (refContainerCollection != null)
                    {
                        VisualCollectionItemProviderModel newProvider = new VisualCollectionItemProviderModel();
                        newProvider.Visual = refCollectionModel;
                        refContainerCollection.Providers.Add(newProvider);

                        DesignLocalCompositeVM refVMToEdit = this.ServicesLocator.Resolve<Composer.Common.Interfaces.Services.IDesignCompositeManager>().GetDesignComposite(refCollectionModel, "PS_AdClMTINMWP_1");
                        refVMToEdit.ApplyPropertiesSet(refPropertiesSetConfig);
                        refVMToEdit.RemoveReference("PS_AdClMTINMWP_1");
                    }
                    else if (refTargetCollection != null)
                    {
                        VisualCollectionItemProviderModel newProvider = new VisualCollectionItemProviderModel();
                        newProvider.Visual = refCollectionModel;
                        refTargetCollection.Providers.Add(newProvider);

                        DesignLocalCompositeVM refVMToEdit = this.ServicesLocator.Resolve<Composer.Common.Interfaces.Services.IDesignCompositeManager>().GetDesignComposite(refCollectionModel, "PS_AdClMTINMWP_2");
                        refVMToEdit.ApplyPropertiesSet(refPropertiesSetConfig);
                        refVMToEdit.RemoveReference("PS_AdClMTINMWP_2");
                    }
                }
                else if (refContainer is SpaceModel)
                {
                    this.AddItemModelToMiddleLayer(refCollectionModel, refContainer as SpaceModel);

                    DesignLocalCompositeVM refVMToEdit = this.ServicesLocator.Resolve<Composer.Common.Interfaces.Services.IDesignCompositeManager>().GetDesignComposite(refCollectionModel, "PS_AdClMTINMWP_3");
                    refVMToEdit.ApplyPropertiesSet(refPropertiesSetConfig);
                    refVMToEdit.RemoveReference("PS_AdClMTINMWP_3");
                }
            }

            return refCollectionModel;
        }

        /// <summary>
        /// Sets a Method-type property, with the same optional single undo action as
        /// SetContainerProperty.
        /// </summary>
        public PropertyModel SetVisualProperty(VisualModel refModel, String strPropertyName, String strPropertyValue, bool bUndoable = true)
        {
            if (bUndoable)
            {
                UndoHelper.TryStartActionRecording(ServicesLocator, "Change '" + strPropertyName + "' property.");
            }

            PropertyModel refProp = InternalSetProperty(refModel, strPropertyName, PartEnumType.Method, strPropertyValue);

            if (bUndoable)
            {
                UndoHelper.TryStopActionRecording(ServicesLocator);
            }
            return refProp;
        }

        /// <summary>
        /// Sets a Domain-type property, with the same optional single undo action as
        /// SetContainerProperty.
        /// </summary>
        public PropertyModel SetDomainProperty(VisualModel refModel, String strPropertyName, String strPropertyValue, bool bUndoable = true)
        {
            if (bUndoable)
            {
                UndoHelper.TryStartActionRecording(ServicesLocator, "Change '" + strPropertyName + "' property.");
            }

            PropertyModel refProp = InternalSetProperty(refModel, strPropertyName, PartEnumType.Domain, strPropertyValue);

            if (bUndoable)
            {
                UndoHelper.TryStopActionRecording(ServicesLocator);
            }
            return refProp;
        }

        /// <summary>
        /// Wraps several resources in a new static AssetGrid collection. Its name is made unique
        /// from 'AssetGrid'; it is 1200 by 600 with 300 by 300 items. X and Y are written only when
        /// a position is given, truncated to whole numbers, so 120.7 becomes '120'. Each resource
        /// whose runtime data is a Uri becomes an unselected asset inside the grid.
        /// </summary>
        public CollectionModel AddGroupFromMultipleResources(INamedModel refContainer, IList<DesignResourceDefinition> resources, Point? position, int index = -1)
        {
            refContainer = this.FindApplicableCollectionOrGroup(refContainer as AbstractModel) as INamedModel;
            if (refContainer != null)
            {
                var refSelectionService = this.ServicesLocator.Resolve<ISelectionService>();
                var collection = new CollectionModel();
                var refPlayerNamingService = this.ServicesLocator.Resolve<IPlayerNamingService>();
                string strTempGridName = refPlayerNamingService.GetUniqueModelName(collection, "AssetGrid");
                collection.Name = strTempGridName;
                collection.Visual = "AssetGrid";
                collection.Container = "Static";
                collection.ContainerStyle = "";
                collection.Style = "";
                if (position.HasValue)
                {
                    collection.Properties.Add(new PropertyModel
                    {
                        Name = "X",
                        Type = PartEnumType.Attached,
                        Value = new ValuePropertyValueModel { ExplicitValue = ((int)position.Value.X).ToString() }
                    });

                    collection.Properties.Add(new PropertyModel
                    {
                        Name = "Y",
                        Type = PartEnumType.Attached,
                        Value = new ValuePropertyValueModel { ExplicitValue = ((int)position.Value.Y).ToString() }
                    });
                }
                collection.Properties.Add(new PropertyModel { Name = "Width", Type = PartEnumType.Attached, Value = new ValuePropertyValueModel { ExplicitValue = "1200" } });
                collection.Properties.Add(new PropertyModel { Name = "Height", Type = PartEnumType.Attached, Value = new ValuePropertyValueModel { ExplicitValue = "600" } });
                collection.Properties.Add(new PropertyModel { Name = "ItemWidth", Type = PartEnumType.Method, Value = new ValuePropertyValueModel { ExplicitValue = "300" } });
                collection.Properties.Add(new PropertyModel { Name = "ItemHeight", Type = PartEnumType.Method, Value = new ValuePropertyValueModel { ExplicitValue = "300" } });

                if (refContainer is SpaceModel)
                {
                    foreach (var layer in (refContainer as SpaceModel).Layers)
                    {
                        if (layer.Name.Equals("Middle"))
                        {
                            refContainer = layer;
                            break;
                        }
                    }
                }

                // Only a layer container, including a space's Middle layer, receives the grid, at
                // index or appended for -1. With any other container the grid is still built and
                // filled but is not placed.
                var refContainerLayer = refContainer as LayerModel;
                if (refContainerLayer != null)
                {
                    if (index == -1)
                    {
                        index = refContainerLayer.Providers.Count;
                    }

                    var newProvider = new VisualCollectionItemProviderModel();
                    newProvider.Visual = collection;
                    refContainerLayer.Providers.Insert(index, newProvider);
                }

                DesignResourceDefinition refResTypeDef = null;
                foreach (var resource in resources)
                {
                    refResTypeDef = resource;
                    // only use absolute path
                    var valueTemp = refResTypeDef.Model.RuntimeData as Uri;
                    if (valueTemp != null)
                    {
                        // The extension is taken from the Uri's path, and that many characters are
                        // cut from the end of the resource name. For example, '.../photo.jpg' with
                        // the name 'photo.jpg' gives 'photo'.
                        var valueExtensionTemp = Path.GetExtension(valueTemp.AbsolutePath);
                        string strNameSpace = refResTypeDef.Name;
                        if (!string.IsNullOrEmpty(valueExtensionTemp))
                        {
                            strNameSpace = refResTypeDef.Name.Remove(refResTypeDef.Name.Length - valueExtensionTemp.Length);//remove the extension
                        }
                        this.AddAssetFromResource(collection, refResTypeDef.Model, strNameSpace, false);
                    }
                    refResTypeDef.IsReferenced = true;
                }

                return collection;
            }
            return null;
        }

        /// <summary>
        /// Configures a visual for the given point against its nearest CollectionModel ancestor;
        /// without such an ancestor nothing happens.
        /// </summary>
        public void ConfigureContainableAtPosition(ContainableVisualModel refVisual, Point ptPosition)
        {
            CollectionModel refOwner = refVisual.FindAncestor<CollectionModel>(false);
            if (refOwner != null)
            {
                DesignPropertiesSet refPropertiesSetConfig = this.ConfigurationContainableBeforeAdd(refOwner, refVisual, ptPosition);

                DesignLocalCompositeVM refVMToEdit = this.ServicesLocator.Resolve<Composer.Common.Interfaces.Services.IDesignCompositeManager>().GetDesignComposite(refVisual, "PS_ConfigureContainableAtPosition");
                refVMToEdit.ApplyPropertiesSet(refPropertiesSetConfig);
                refVMToEdit.RemoveReference("PS_ConfigureContainableAtPosition");
            }
        }

        /// <summary>
        /// Applies the default-position settings, then moves the visual's provider to nIndex within
        /// the owning collection. After the provider is removed, the index is capped at the
        /// remaining count; for example, 4 remaining providers and nIndex 10 insert at 4, the end.
        /// Acts only when the visual's parent is a provider whose parent is a collection.
        /// </summary>
        public void ConfigureContainableAtIndex(ContainableVisualModel refVisual, int nIndex)
        {
            if (refVisual.Parent != null && refVisual.Parent is CollectionItemProviderModel)
            {
                CollectionItemProviderModel refAssetCollectionProvider = refVisual.Parent as CollectionItemProviderModel;
                if (refAssetCollectionProvider != null)
                {
                    CollectionModel refOwnerAssetCollectionVM = refAssetCollectionProvider.Parent as CollectionModel;
                    if (refOwnerAssetCollectionVM != null)
                    {
                        DesignPropertiesSet refPropertiesSetConfig = this.ConfigurationContainableBeforeAdd(refOwnerAssetCollectionVM, refVisual, null);

                        DesignLocalCompositeVM refVMToEdit = this.ServicesLocator.Resolve<Composer.Common.Interfaces.Services.IDesignCompositeManager>().GetDesignComposite(refVisual, "PS_ConfigureContainableAtIndex");
                        refVMToEdit.ApplyPropertiesSet(refPropertiesSetConfig);
                        refVMToEdit.RemoveReference("PS_ConfigureContainableAtIndex");

                        // Set IndexVal back to wanted index
                        refOwnerAssetCollectionVM.Providers.Remove(refAssetCollectionProvider);
                        int redzed = System.Math.Min(refOwnerAssetCollectionVM.Providers.Count, nIndex);
                        refOwnerAssetCollectionVM.Providers.Insert(redzed, refAssetCollectionProvider);
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty set when no visual configuration service is registered, so callers can
        /// always apply the result. Otherwise it asks the container's design view model for
        /// settings at the given point, or at the default position when the point is null, and then
        /// releases the view model.
        /// </summary>
        protected DesignPropertiesSet ConfigurationContainableBeforeAdd(
            CompositeModel refContainer,
            ContainableVisualModel refVisualVM,
            Point? ptAddingPosition)
        {
            DesignPropertiesSet refPropertiesSetConfig = new DesignPropertiesSet();
            if (this.ServicesLocator.HasService<Composer.Extensibility.Services.IVisualConfigurationService>())
            {
                var refVisualConfiguration = this.ServicesLocator.Resolve<Composer.Extensibility.Services.IVisualConfigurationService>();

                DesignLocalVisualVM refTargetDesignCollectionVm = this.ServicesLocator.Resolve<Composer.Common.Interfaces.Services.IDesignCompositeManager>().GetDesignComposite(refContainer, "PS_CCBA") as DesignLocalVisualVM;

                if (ptAddingPosition != null && ptAddingPosition.HasValue)
                {
                    refPropertiesSetConfig.Merge(refVisualConfiguration.ConfigureItemAddedAtPosition(refTargetDesignCollectionVm, refVisualVM, ptAddingPosition.Value));
                }
                else
                {
                    refPropertiesSetConfig.Merge(refVisualConfiguration.ConfigureItemAddedAtDefaultPosition(refTargetDesignCollectionVm, refVisualVM));
                }

                refTargetDesignCollectionVm.RemoveReference("PS_CCBA");
            }
            return refPropertiesSetConfig;
        }

        /// <summary>
        /// Attached in Parse and Deserialize to property changes and to collection additions and
        /// removals. Each such event sets the dirty flag and raises ModelChangedEvent.
        /// </summary>
        private void OnPresentationModelModified(IFWTreeViewModel source, EventArgs e)
        {
            this.IsModelChanged = true;
            RaiseModelChangedEvent();
        }

        // return old value
        private PropertyModel InternalSetProperty(VisualModel refModel, String strPropertyName, PartEnumType ePartType, String strPropertyValue)
        {
            // retrieve existing property
            var prop = (from element in refModel.Properties where element.Name == strPropertyName && element.Type == ePartType select element).FirstOrDefault();
            // A match needs both the name and the part type, so an Attached 'Width' and a Method
            // 'Width' are separate properties. A matching property gets a new explicit value
            // object that replaces whatever value it held; otherwise a new property is appended.
            // The returned property is the one now holding the new value.
            if (prop != null)
            {
                //convert
                prop.Value = new ValuePropertyValueModel { ExplicitValue = strPropertyValue };
            }
            else
            {
                prop = new PropertyModel()
                {
                    Name = strPropertyName,
                    Type = ePartType,
                    Value = new ValuePropertyValueModel { ExplicitValue = strPropertyValue }
                };

                refModel.Properties.Add(prop);
            }
            return prop;
        }

        /// <summary>
        /// Sequence targets return null. An external asset target is replaced by the selected
        /// space, or null when the selection is not a space. A space puts the asset at the end of
        /// its Middle layer. A layer or collection inserts it at position, where -1 or anything
        /// past the end appends; for example, 7 with 3 providers gives 3. Each branch computes the
        /// configuration set before inserting and applies it afterwards. The asset is returned even
        /// when no container was found.
        /// </summary>
        public ContainableVisualModel AddAsset(ContainableVisualModel refAssetModel, INamedModel refContainer, int position = -1)
        {
            if (refContainer is SequenceModel)
            {
                return null;
            }

            if (refContainer is ExternalAssetModel)
            {
                refContainer = this.ServicesLocator.Resolve<ISelectionService>().GetSelectedSequenceOrSpace() as SpaceModel;
                if (refContainer == null)
                {
                    return null;
                }
            }
            refContainer = this.FindApplicableCollectionOrGroup(refContainer as AbstractModel) as INamedModel;
            if (refContainer != null)
            {
                // Add new item in insert point
                if (refContainer is SpaceModel)
                {
                    foreach (LayerModel refLayer in (refContainer as SpaceModel).Layers)
                    {
                        if (refLayer.Name == "Middle")
                        {
                            DesignPropertiesSet refPropertiesSetConfig = this.ConfigurationContainableBeforeAdd(refLayer, refAssetModel, null);

                            var newProvider = new VisualCollectionItemProviderModel();
                            newProvider.Visual = refAssetModel;
                            refLayer.Providers.Add(newProvider);

                            DesignLocalCompositeVM refVMToEdit = this.ServicesLocator.Resolve<Composer.Common.Interfaces.Services.IDesignCompositeManager>().GetDesignComposite(refAssetModel, "PS_AdAs_1");
                            refVMToEdit.ApplyPropertiesSet(refPropertiesSetConfig);
                            refVMToEdit.RemoveReference("PS_AdAs_1");
                            break;
                        }
                    }
                }
                else if (refContainer is LayerModel)
                {
                    DesignPropertiesSet refPropertiesSetConfig = this.ConfigurationContainableBeforeAdd(refContainer as CompositeModel, refAssetModel, null);

                    int nCountItems = (refContainer as LayerModel).Providers.Count;
                    if (position == -1 || position > nCountItems)
                    {
                        position = nCountItems;
                    }

                    var newProvider = new VisualCollectionItemProviderModel();
                    newProvider.Visual = refAssetModel;
                    (refContainer as LayerModel).Providers.Insert(position, newProvider);

                    DesignLocalCompositeVM refVMToEdit = this.ServicesLocator.Resolve<Composer.Common.Interfaces.Services.IDesignCompositeManager>().GetDesignComposite(refAssetModel, "PS_AdAs_2");
                    refVMToEdit.ApplyPropertiesSet(refPropertiesSetConfig);
                    refVMToEdit.RemoveReference("PS_AdAs_2");
                }
                else if (refContainer is CollectionModel)
                {
                    DesignPropertiesSet refPropertiesSetConfig = this.ConfigurationContainableBeforeAdd(refContainer as CompositeModel, refAssetModel, null);

                    int nCountItems = (refContainer as CollectionModel).Providers.Count;
                    if (position == -1 || position > nCountItems)
                    {
                        position = nCountItems;
                    }

                    var newProvider = new VisualCollectionItemProviderModel();
                    newProvider.Visual = refAssetModel;
                    (refContainer as CollectionModel).Providers.Insert(position, newProvider);

                    DesignLocalCompositeVM refVMToEdit = this.ServicesLocator.Resolve<Composer.Common.Interfaces.Services.IDesignCompositeManager>().GetDesignComposite(refAssetModel, "PS_AdAs_3");
                    refVMToEdit.ApplyPropertiesSet(refPropertiesSetConfig);
                    refVMToEdit.RemoveReference("PS_AdAs_3");
                }
                else
                {
                    while (refContainer != null && !(refContainer is SpaceModel))
                    {
                        refContainer = (refContainer as IFWTreeViewModel).Parent as INamedModel;
                    }
                    if (refContainer is SpaceModel)
                    {
                        AddItemModelToMiddleLayer(refAssetModel, refContainer as SpaceModel);
                    }
                }
            }
            return refAssetModel;
        }

        /// <summary>
        /// Inserts without configuring; AddAssetWithPosition applies the settings itself. Targets
        /// are handled as in AddAsset, with two collection rules. An asset whose Domain value is
        /// 'Collection' is not inserted into a collection. A collection dropped into a collection
        /// adds a clone of its first provider, taken as a data source provider, instead of itself,
        /// and adds nothing if it has no providers.
        /// </summary>
        protected void InternalAssetAdd(ContainableVisualModel refAssetModel, AbstractModel refContainer, int position = -1)
        {
            if (refContainer is SequenceModel)
            {
                return;
            }

            if (refContainer is ExternalAssetModel)
            {
                refContainer = this.ServicesLocator.Resolve<ISelectionService>().GetSelectedSequenceOrSpace() as SpaceModel;
                if (refContainer == null)
                {
                    return;
                }
            }

            refContainer = this.FindApplicableCollectionOrGroup(refContainer);
            if (refContainer != null)
            {
                // Add new item in insert point
                if (refContainer is SpaceModel)
                {
                    AddItemModelToMiddleLayer(refAssetModel, refContainer as SpaceModel);
                }
                else if (refContainer is LayerModel)
                {
                    int nCountItems = (refContainer as LayerModel).Providers.Count;
                    if (position == -1 || position > nCountItems)
                    {
                        position = nCountItems;
                    }

                    var newProvider = new VisualCollectionItemProviderModel();
                    newProvider.Visual = refAssetModel;
                    (refContainer as LayerModel).Providers.Insert(position, newProvider);
                }
                else if (refContainer is CollectionModel && refAssetModel is AssetModel)
                {
                    if ((refAssetModel as AssetModel).Domain == null || ((refAssetModel as AssetModel).Domain as ValuePropertyValueModel).ExplicitValue != "Collection")
                    {
                        CollectionModel refTargetCollection = refContainer as CollectionModel;
                        // Get insert point
                        int nCountItems = refTargetCollection.Providers.Count;
                        if (position == -1 || position > nCountItems)
                        {
                            position = nCountItems;
                        }

                        var newProvider = new VisualCollectionItemProviderModel();
                        newProvider.Visual = refAssetModel;
                        refTargetCollection.Providers.Insert(position, newProvider);
                    }
                }
                else if (refContainer is CollectionModel && refAssetModel is CollectionModel)
                {
                    if ((refAssetModel as CollectionModel).Providers.Count > 0)
                    {
                        CollectionModel refTargetCollection = refContainer as CollectionModel;
                        var refDataSourceProv = ((refAssetModel as CollectionModel).Providers[0] as DataSourceCollectionItemProviderModel);
                        refTargetCollection.Providers.Add(refDataSourceProv.Clone(null) as CollectionItemProviderModel);
                    }
                }
                else
                {
                    while (refContainer != null && !(refContainer is SpaceModel))
                    {
                        refContainer = refContainer.Parent as AbstractModel;
                    }
                    if (refContainer is SpaceModel)
                    {
                        AddItemModelToMiddleLayer(refAssetModel, refContainer as SpaceModel);
                    }
                }
            }
        }

        /// <summary>
        /// Repairs models from older projects and returns false only when no model is loaded. An
        /// empty root sequence is rebuilt with one entry per space, in Spaces order. A space
        /// without a Middle layer gets one, inserted at index 1 when other layers exist, so Bottom,
        /// Top becomes Bottom, Middle, Top. Any layer without an ItemDropped trigger holding a
        /// CreateAssetModel action gets one.
        /// </summary>
        private bool CheckParsedPresentationModel()
        {
            bool isValid = true;

            if (this.PresentationModel == null)
            {
                return false;
            }

            // Check sequence, null is possible in old project
            if (PresentationModel.Sequence.Items.Count == 0)
            {
                foreach (SpaceModel space in this.PresentationModel.Spaces)
                {
                    var refSpaceSeq = new SpaceSequenceItemModel();
                    refSpaceSeq.SetSpace(space);
                    this.PresentationModel.Sequence.Items.Add(refSpaceSeq);
                }
            }

            // Check middle layer in every space
            foreach (SpaceModel space in this.PresentationModel.Spaces)
            {
                if (this.GetLayerFromScreenByName("Middle", space) == null)
                {
                    var refMiddleLayer = CreateLayer("Middle");

                    if (space.Layers.Count > 0)
                    {
                        space.Layers.Insert(1, refMiddleLayer);
                    }
                    else
                    {
                        space.Layers.Add(refMiddleLayer);
                    }
                }
            }

            // Check dorp event present in all layer
            foreach (SpaceModel space in this.PresentationModel.Spaces)
            {
                foreach (LayerModel layer in space.Layers)
                {
                    if (ContainsEventTriggerWithEventNameAndAction(layer, "ItemDropped", typeof(CreateAssetModel)) == false)
                    {
                        var refCreateTrigger = new EventTriggerModel
                        {
                            EventType = PartEnumType.Attached,
                            EventName = "ItemDropped",
                            Actions =
                            {
                                new CreateAssetModel()
                            }
                        };
                        layer.Attachments.Add(refCreateTrigger);
                    }
                }
            }

            return isValid;
        }

        /// <summary>
        /// Matches on the exact runtime type, so actions of a type derived from typType do not
        /// count. Returns true at the first matching action of a trigger with that event name.
        /// </summary>
        private bool ContainsEventTriggerWithEventNameAndAction(VisualModel refModel, string strEventName, Type typType)
        {
            bool bRetour = false;

            foreach (var item in refModel.Attachments)
            {
                if (item is EventTriggerModel)
                {
                    EventTriggerModel evtTrigger = item as EventTriggerModel;
                    if (evtTrigger.EventName == strEventName)
                    {
                        foreach (var actiontemp in evtTrigger.Actions)
                        {
                            if (actiontemp.GetType() == typType)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return bRetour;
        }

        /// <summary>
        /// New layers use the Pinboard visual and carry two triggers that create assets, one on the
        /// attached ItemDropped event and one on the method CollectionItemDropped event.
        /// CheckParsedPresentationModel recognises the first trigger, so layers made here get no
        /// duplicate.
        /// </summary>
        private LayerModel CreateLayer(string strName)
        {
            // Creation d'un layer
            var refMiddleLayer = new LayerModel()
            {
                Name = strName,
                Visual = "Pinboard",
                Attachments =
                    {
                        new EventTriggerModel
                        {
                            EventType = PartEnumType.Attached,
                            EventName = "ItemDropped",
                            Actions =
                            {
                                new CreateAssetModel()
                            }
                        },
                        new EventTriggerModel
                        {
                            EventType = PartEnumType.Method,
                            EventName = "CollectionItemDropped",
                            Actions =
                            {
                                new CreateAssetModel(),
                            }
                        }
                    }
            };

            return refMiddleLayer;
        }

        /// <summary>
        /// Places an asset in time inside a collection that has TimeFrameStart and
        /// TimeFrameDuration method properties, but only when the asset has no attached
        /// ItemStartDate yet. The start is parsed with the invariant culture. The date is the
        /// middle of the time frame, moved by one day for every 10 units of ptOffset.X; a 10-day
        /// frame with X = 25 gives start plus 5 plus 2.5 days. Width becomes 150 and Y becomes the
        /// truncated offset Y.
        /// </summary>
        private void SetStartDateToAssetIntoGroup(INamedModel refModel, INamedModel refParentINamedModel, Point ptOffset)
        {
            if (refModel is AssetModel && refParentINamedModel is CollectionModel)
            {
                AssetModel refAssetModel = refModel as AssetModel;
                CollectionModel refConcernedCollection = refParentINamedModel as CollectionModel;
                var refPropItemStartDate = (from element in refAssetModel.Properties
                                            where element.Name == "ItemStartDate" && element.Type == PartEnumType.Attached
                                            select element).FirstOrDefault();
                if (refPropItemStartDate == null)
                {
                    var refTimeFrameStartProperty = (from element in refConcernedCollection.Properties
                                                     where element.Name == "TimeFrameStart" && element.Type == PartEnumType.Method
                                                     select element).FirstOrDefault();
                    var refDurationProperty = (from element in refConcernedCollection.Properties
                                               where element.Name == "TimeFrameDuration" && element.Type == PartEnumType.Method
                                               select element).FirstOrDefault();

                    if (refTimeFrameStartProperty != null && refDurationProperty != null)
                    {
                        // 1- get the TimeFrameStart property linked to the refContainerModel
                        DateTime refTimeFStart = DateTime.Parse(refTimeFrameStartProperty.Value.Data.ToString(), CultureInfo.InvariantCulture);

                        //2 - get the TimeFrameDuration  property linked to the refContainerModel
                        TimeSpan refTimeFDuration = TimeSpan.Parse(refDurationProperty.Value.Data.ToString());

                        // Calculate vew mediane date
                        DateTime DtMediane = new DateTime(refTimeFStart.Ticks + refTimeFDuration.Ticks / 2);

                        // apply days equivalent from the x offset
                        DtMediane = DtMediane.AddDays(ptOffset.X / 10);

                        this.InternalSetProperty(refAssetModel,
                                                 "ItemStartDate",
                                                 PartEnumType.Attached,
                                                 DtMediane.ToString(CultureInfo.InvariantCulture));

                        // Force width to 150pix
                        this.InternalSetProperty(refAssetModel, "Width", PartEnumType.Attached, "150");
                        this.InternalSetProperty(refAssetModel, "Y", PartEnumType.Attached, ((int)ptOffset.Y).ToString(CultureInfo.InvariantCulture));
                    }
                }
            }
        }

        /// <summary>
        /// Strips the project extension and an edition suffix. 'Demo.pro.ifx', 'Demo.free.ifx' and
        /// 'Demo.ifx' all give 'Demo'. 'Show.v2.ifx' gives 'Show.v2', and 'Demo.txt' stays
        /// 'Demo.txt'. Null or empty gives an empty string. The comparison is case-sensitive, so
        /// '.IFX' is not treated as the project extension.
        /// </summary>
        private string GetSimpleFileName(string strNameWithExtensions)
        {
            // If empty, ./
            if (string.IsNullOrEmpty(strNameWithExtensions))
            {
                return "";
            }
            //remove double extension,like .pro.ifx or .free.ifx
            var name = Path.GetFileNameWithoutExtension(strNameWithExtensions);
            var extension = Path.GetExtension(strNameWithExtensions);
            var nameWithoutLevelExtension = Path.GetFileNameWithoutExtension(name);
            var levelExtension = Path.GetExtension(name);

            if (extension != ".ifx")
            {
                return Path.GetFileName(strNameWithExtensions);
            }
            if (levelExtension != ".free" && levelExtension != ".pro")
            {
                return name;
            }

            return nameWithoutLevelExtension;
        }

        /// <summary>
        /// Appends the item to the first layer named Middle. A null space, or one without such a
        /// layer, leaves the item unattached.
        /// </summary>
        protected void AddItemModelToMiddleLayer(ContainableVisualModel refItemModel, SpaceModel refSpaceModel)
        {
            if (refSpaceModel != null)
            {
                foreach (LayerModel refLayer in refSpaceModel.Layers)
                {
                    if (refLayer.Name == "Middle")
                    {
                        VisualCollectionItemProviderModel newProvider = new VisualCollectionItemProviderModel();
                        newProvider.Visual = refItemModel;
                        refLayer.Providers.Add(newProvider);

                        break;
                    }
                }
            }
        }
        #endregion

        #region - Services specific global events -

        // Serialization process started
        public event EventHandler PreSerializeEvent;
        /// <summary>
        /// Raised by the private Serialize after model cleaning and before optimization, except
        /// during a save through Serialize(string).
        /// </summary>
        protected void RaisePreSerializeEvent()
        {
            if (this.PreSerializeEvent != null)
            {
                this.PreSerializeEvent(this, new EventArgs());
            }
        }

        // Deserialization process ended
        public event EventHandler DeserializedEvent;
        /// <summary>
        /// Protected raisers for the two deserialization stages; nothing in this class calls them,
        /// so derived services decide when they fire.
        /// </summary>
        protected void RaiseDeserializedEvent()
        {
            if (this.DeserializedEvent != null)
            {
                this.DeserializedEvent(this, new EventArgs());
            }
        }

        public event EventHandler DeserializedAndInitializedEvent;
        protected void RaiseDeserializedAndInitializedEvent()
        {
            if (this.DeserializedAndInitializedEvent != null)
            {
                this.DeserializedAndInitializedEvent(this, new EventArgs());
            }
        }

        // Parsing process ended
        public event EventHandler ParsedEvent;
        /// <summary>
        /// Raised at the end of Deserialize. It is public so other code can also signal a finished
        /// parse; Parse itself does not raise it.
        /// </summary>
        public void RaiseParsedEvent()
        {
            if (this.ParsedEvent != null)
            {
                this.ParsedEvent(this, new EventArgs());
            }
        }

        // Clear called
        public event EventHandler ClearedEvent;
        /// <summary>
        /// Raised by Clear and Deserialize while the outgoing model is still assigned and after its
        /// resources were cleared.
        /// </summary>
        private void raiseClearedEvent()
        {
            if (this.ClearedEvent != null)
            {
                this.ClearedEvent(this, new EventArgs());
            }
        }

        // Runtime instance cleared
        public event EventHandler PresentationRuntimeInstanceClearedEvent;
        /// <summary>
        /// Not raised in this class; derived services that clear the runtime instance can signal it
        /// through this protected raiser.
        /// </summary>
        protected void RaisePresentationRuntimeInstanceClearedEvent()
        {
            if (this.PresentationRuntimeInstanceClearedEvent != null)
            {
                this.PresentationRuntimeInstanceClearedEvent(this, new EventArgs());
            }
        }

        // Begin run preview action has started
        public event EventHandler RunPreviewEvent;
        public void RaiseRunPreviewEvent()
        {
            if (this.RunPreviewEvent != null)
            {
                this.RunPreviewEvent(this, new EventArgs());
            }
        }

        // Preview window is coming to a close
        public event EventHandler ExitPreviewEvent;
        public void RaiseExitPreviewEvent()
        {
            if (ExitPreviewEvent != null)
            {
                ExitPreviewEvent(this, new EventArgs());
            }

            // Listeners run before the leak check, so references they release in their handlers
            // are not reported. Only asset and collection design view models are checked.
            CheckDisposablesUnassignments<DesignLocalCompositeVM>(((item) => item is DesignLocalAssetVM || item is DesignLocalCollectionVM));
        }

        public event EventHandler ShowStartupPanelEvent;
        public void RaiseShowStartupPanelEvent()
        {
            if (ShowStartupPanelEvent != null)
            {
                ShowStartupPanelEvent(this, new EventArgs());
            }
        }

        public event EventHandler ShowPreviewPainWindowEvent;
        public void RaiseShowPreviewPainWindowEvent()
        {
            if (ShowPreviewPainWindowEvent != null)
            {
                ShowPreviewPainWindowEvent(this, new EventArgs());
            }
        }

        // Presentation model has been modified
        public event EventHandler ModelChangedEvent;
        /// <summary>
        /// Public, and also raised by OnPresentationModelModified on every model change.
        /// </summary>
        public void RaiseModelChangedEvent()
        {
            if (ModelChangedEvent != null)
            {
                ModelChangedEvent(this, new EventArgs());
            }
        }

        // Model edition changed event
        public event EventHandler<IFWPropertyChangedEventArgs<bool>> EditionModeChangedEvent;
        protected void RaiseEditionModeChangedEvent(bool oldValue, bool newValue)
        {
            if (this.EditionModeChangedEvent != null)
            {
                this.EditionModeChangedEvent(this, new IFWPropertyChangedEventArgs<bool>(oldValue, newValue));
            }
        }
        // Model edition changed event
        public event EventHandler<IFWPropertyChangedEventArgs<bool>> ModelInEditionIsValidChangedEvent;
        protected void RaiseModelValidChangedEvent(bool oldValue, bool newValue)
        {
            if (this.ModelInEditionIsValidChangedEvent != null)
            {
                this.ModelInEditionIsValidChangedEvent(this, new IFWPropertyChangedEventArgs<bool>(oldValue, newValue));
            }
        }
        #endregion

        #region - Models properties accessors -
        /// <summary>
        /// Sets a public property of the model, found by name through reflection; an unknown name
        /// does nothing. The value is written only when it differs by Equals from the current one:
        /// null over null is skipped, while null over a value is written. A value of the wrong type
        /// makes SetValue throw ArgumentException.
        /// </summary>
        public void SetModelPropertyValueByName(AbstractModel model, String propName, Object objValue)
        {
            PropertyInfo propertyInfo = model.GetType().GetProperty(propName);
            if (propertyInfo != null)
            {
                Object previous = propertyInfo.GetValue(model, null);
                if ((previous == null && objValue != null) || (previous != null && !previous.Equals(objValue)))
                {
                    propertyInfo.SetValue(model, objValue, null);
                }
            }
        }
        #endregion
    }
}

/*
 * Lists design accelerator files (ending in .dax) found on disk as panel items, and lets the user
 * inject one into the current selection, move one's folder to the recycle bin, save the selection
 * as a new one, or open a dialog to fetch more. Load resolves services through the base class,
 * then scans the user and compatible folders before the default folder under the assembly's
 * Resources directory. Each scan adds items through AddStencilsFromDirectory, which skips an item
 * whose name and category are already listed. File system watchers remove items when files or
 * folders are deleted. Dialog and command properties share one setter pattern: validate, store,
 * rewire handlers, raise PropertyChanged, then raise a typed changed event.
 */
using System.Windows.Input;

namespace SellaNex.Composer.ViewModel.ViewModel.Stencils
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using Common.Workspace.Panels;
    using SellaNex.Composer.Contracts.Services;
    using Common.Workspace.Toolbar;
    using Common.Workspace.Help;
    using Common.Workspace.Settings;
    using SellaNex.Helpers;
    using SellaNex.ServicesLocator.Interfaces.Logger;
    using SellaNex.Composer.Common.Dialogs;
    using SellaNex.Composer.Extensibility.Attributes;
    using SellaNex.Composer.Extensibility.Helpers;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.SystemCore;
    using SellaNex.Events;
    using SellaNex.Presentation.Common.Interfaces.Dialogs;
    using Utilities;
    using SellaNex.Composer.Services;
    using SellaNex.Network;
    using SellaNex.Composer.Extensibility.Contracts;
    using SellaNex.Presentation.Model.Common;
    using IO;
    using SellaNex.Presentation.Common.Services.Dialogs;

    /// <summary>
    /// Exported through MEF as an IPanel and tied to two perspectives; the template attribute names
    /// the resource key used when the panel is minimized.
    /// </summary>
    [Export(typeof(IPanel))]
    [AssociatedPerspective(Perspective = ".NET")]
    [AssociatedPerspective(Perspective = "HTML")]
    [PanelTemplate(TemplateType = PanelTemplateType.Minimized, TemplateKey = "DesignAcceleratorPanel_MinimizedDataTemplate")]
    public class DesignAcceleratorPanel : PanelItemsCollectionVM
    {
        #region Implementation of IPanel

        /// <summary>
        /// The panel name and the default folder name both come from the same constant, so changing
        /// it renames the panel and moves the default folder.
        /// </summary>
        public override string Name
        {
            get
            {
                return DaxFolderName;
            }
        }

        /// <summary>
        /// Assigned at the start of InitializeDefaultAccelerators, so it is null before Load runs
        /// and appears in the error log text when that step fails.
        /// </summary>
        public string DefaultStencilsDirectoryPath { get; protected set; }

        /// <summary>
        /// Taken from the stencils service during Load; it is the folder that gets created if
        /// missing and the only user folder that is watched, even though more compatible folders
        /// are scanned.
        /// </summary>
        public string UserStencilsDirectoryPath { get; protected set; }
        #endregion

        #region Protected attributes

        /// <summary>
        /// Used both as the panel name and as the subfolder name under Resources for the default
        /// accelerators.
        /// </summary>
        protected const string DaxFolderName = "Design Accelerators";

        #endregion


        #region GetMoreDaxDialog property

        /// <summary>
        /// Non-null only while the dialog is open: ExecuteGetMoreDaxCommand sets it, and
        /// OnGetMoreDaxDialogIsVisibleChanged clears it when the dialog hides.
        /// </summary>
        protected GetMoreAcceleratorsPanelVM m_refGetMoreDaxDialog = null;

        public GetMoreAcceleratorsPanelVM GetMoreDaxDialog
        {
            get
            {
                return m_refGetMoreDaxDialog;
            }

            // The field is stored before HandleGetMoreDaxDialogChanged runs, so the rewiring and
            // both notifications already see the new value.
            set
            {
                GetMoreAcceleratorsPanelVM refOldValue = m_refGetMoreDaxDialog;

                if (ValidateGetMoreDaxDialogChange(refOldValue, value))
                {

                    m_refGetMoreDaxDialog = value;

                    HandleGetMoreDaxDialogChanged(refOldValue, m_refGetMoreDaxDialog);

                    NotifyPropertyChanged("GetMoreDaxDialog");
                    RaiseGetMoreDaxDialogChanged(refOldValue, m_refGetMoreDaxDialog);

                }
            }
        }

        public event IFWPropertyChangedEventHandler<GetMoreAcceleratorsPanelVM> GetMoreDaxDialogChanged;
        protected void RaiseGetMoreDaxDialogChanged(GetMoreAcceleratorsPanelVM refOldValue, GetMoreAcceleratorsPanelVM refNewValue)
        {
            if (GetMoreDaxDialogChanged != null)
                GetMoreDaxDialogChanged(this, new IFWPropertyChangedEventArgs<GetMoreAcceleratorsPanelVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Rejecting a reassignment of the same reference keeps HandleGetMoreDaxDialogChanged from
        /// subscribing the same handlers twice on one dialog.
        /// </summary>
        protected virtual bool ValidateGetMoreDaxDialogChange(GetMoreAcceleratorsPanelVM refOldValue, GetMoreAcceleratorsPanelVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Unsubscribes the old dialog before subscribing the new one, so a discarded dialog can no
        /// longer reach this panel. A null on either side is skipped, which makes setting null a
        /// plain detach.
        /// </summary>
        protected virtual void HandleGetMoreDaxDialogChanged(GetMoreAcceleratorsPanelVM refOldValue, GetMoreAcceleratorsPanelVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.IsVisibleChanged -= OnGetMoreDaxDialogIsVisibleChanged;
                refOldValue.OpenAcceleratorsRequired -= OnNewDesignAcceleratorOpenRequired;
            }

            if (refNewValue != null)
            {
                refNewValue.IsVisibleChanged += OnGetMoreDaxDialogIsVisibleChanged;
                refNewValue.OpenAcceleratorsRequired += OnNewDesignAcceleratorOpenRequired;
            }
        }

        #endregion

        #region SaveDaxDialog property

        /// <summary>
        /// Set by ExecuteSaveDaxCommand and cleared on cancel or after a submit that does not
        /// throw; when saving throws, the dialog stays assigned and keeps its handlers.
        /// </summary>
        protected SaveDesignAcceleratorDialogVM m_refSaveDaxDialog = null;

        public SaveDesignAcceleratorDialogVM SaveDaxDialog
        {
            get
            {
                return m_refSaveDaxDialog;
            }

            set
            {
                SaveDesignAcceleratorDialogVM refOldValue = m_refSaveDaxDialog;

                if (ValidateSaveDaxDialogChange(refOldValue, value))
                {

                    m_refSaveDaxDialog = value;

                    HandleSaveDaxDialogChanged(refOldValue, m_refSaveDaxDialog);

                    NotifyPropertyChanged("SaveDaxDialog");
                    RaiseSaveDaxDialogChanged(refOldValue, m_refSaveDaxDialog);

                }
            }
        }

        public event IFWPropertyChangedEventHandler<SaveDesignAcceleratorDialogVM> SaveDaxDialogChanged;
        protected void RaiseSaveDaxDialogChanged(SaveDesignAcceleratorDialogVM refOldValue, SaveDesignAcceleratorDialogVM refNewValue)
        {
            if (SaveDaxDialogChanged != null)
                SaveDaxDialogChanged(this, new IFWPropertyChangedEventArgs<SaveDesignAcceleratorDialogVM>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateSaveDaxDialogChange(SaveDesignAcceleratorDialogVM refOldValue, SaveDesignAcceleratorDialogVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Cancel and submit handlers follow the dialog instance, so replacing or clearing
        /// SaveDaxDialog stops the earlier dialog from triggering a save.
        /// </summary>
        protected virtual void HandleSaveDaxDialogChanged(SaveDesignAcceleratorDialogVM refOldValue, SaveDesignAcceleratorDialogVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.CancelEvent -= OnSaveDaxDialogCancelled;
                refOldValue.SubmitEvent -= OnSaveDaxDialogSubmitted;
            }

            if (refNewValue != null)
            {
                refNewValue.CancelEvent += OnSaveDaxDialogCancelled;
                refNewValue.SubmitEvent += OnSaveDaxDialogSubmitted;
            }
        }

        #endregion


        #region InjectMashupCommand property

        /// <summary>
        /// One command instance is handed to every DaxFileVM this panel creates, so the items share
        /// this panel's Execute and CanExecute logic.
        /// </summary>
        protected IFWDelegateCommand m_refInjectMashupCommand = null;

        public IFWDelegateCommand InjectMashupCommand
        {
            get
            {
                return m_refInjectMashupCommand;
            }

            // The setter is protected, so only this class or subclasses can replace the command;
            // items that already exist keep the instance they were given.
            protected set
            {
                IFWDelegateCommand refOldValue = m_refInjectMashupCommand;

                if (ValidateInjectMashupCommandChange(refOldValue, value))
                {

                    m_refInjectMashupCommand = value;

                    HandleInjectMashupCommandChanged(refOldValue, m_refInjectMashupCommand);

                    NotifyPropertyChanged("InjectMashupCommand");
                    RaiseInjectMashupCommandChanged(refOldValue, m_refInjectMashupCommand);

                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> InjectMashupCommandChanged;
        protected void RaiseInjectMashupCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (InjectMashupCommandChanged != null)
                InjectMashupCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateInjectMashupCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Empty hook; subclasses may override it to react when the command is replaced.
        /// </summary>
        protected virtual void HandleInjectMashupCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        #endregion

        #region DeleteDaxCommand property

        /// <summary>
        /// Like InjectMashupCommand, this instance is passed into each DaxFileVM when the item is
        /// built.
        /// </summary>
        protected IFWDelegateCommand m_refDeleteDaxCommand = null;

        public IFWDelegateCommand DeleteDaxCommand
        {
            get
            {
                return m_refDeleteDaxCommand;
            }

            protected set
            {
                IFWDelegateCommand refOldValue = m_refDeleteDaxCommand;

                if (ValidateDeleteDaxCommandChange(refOldValue, value))
                {

                    m_refDeleteDaxCommand = value;

                    HandleDeleteDaxCommandChanged(refOldValue, m_refDeleteDaxCommand);

                    NotifyPropertyChanged("DeleteDaxCommand");
                    RaiseDeleteDaxCommandChanged(refOldValue, m_refDeleteDaxCommand);

                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> DeleteDaxCommandChanged;
        protected void RaiseDeleteDaxCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (DeleteDaxCommandChanged != null)
                DeleteDaxCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateDeleteDaxCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        protected virtual void HandleDeleteDaxCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }
        #endregion

        #region GetMoreDaxCommand property

        /// <summary>
        /// Unlike the inject and delete commands, this one has a public setter and is not passed to
        /// the items.
        /// </summary>
        protected IFWDelegateCommand m_refGetMoreDaxCommand = null;

        public IFWDelegateCommand GetMoreDaxCommand
        {
            get
            {
                return m_refGetMoreDaxCommand;
            }

            set
            {
                IFWDelegateCommand refOldValue = m_refGetMoreDaxCommand;

                if (ValidateGetMoreDaxCommandChange(refOldValue, value))
                {

                    m_refGetMoreDaxCommand = value;

                    HandleGetMoreDaxCommandChanged(refOldValue, m_refGetMoreDaxCommand);

                    NotifyPropertyChanged("GetMoreDaxCommand");
                    RaiseGetMoreDaxCommandChanged(refOldValue, m_refGetMoreDaxCommand);

                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> GetMoreDaxCommandChanged;
        protected void RaiseGetMoreDaxCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (GetMoreDaxCommandChanged != null)
                GetMoreDaxCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateGetMoreDaxCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        protected virtual void HandleGetMoreDaxCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        #endregion

        #region SaveDaxCommand property

        /// <summary>
        /// Load also adds this command to the Edit menu entry, so the menu item and the panel share
        /// its CanExecute state.
        /// </summary>
        protected IFWDelegateCommand m_refSaveDaxCommand = null;

        public IFWDelegateCommand SaveDaxCommand
        {
            get
            {
                return m_refSaveDaxCommand;
            }

            set
            {
                IFWDelegateCommand refOldValue = m_refSaveDaxCommand;

                if (ValidateSaveDaxCommandChange(refOldValue, value))
                {

                    m_refSaveDaxCommand = value;

                    HandleSaveDaxCommandChanged(refOldValue, m_refSaveDaxCommand);

                    NotifyPropertyChanged("SaveDaxCommand");
                    RaiseSaveDaxCommandChanged(refOldValue, m_refSaveDaxCommand);

                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> SaveDaxCommandChanged;
        protected void RaiseSaveDaxCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (SaveDaxCommandChanged != null)
                SaveDaxCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateSaveDaxCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        protected virtual void HandleSaveDaxCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        #endregion

        /// <summary>
        /// The commands are created here, before Load, because AddStencilsFromDirectory passes
        /// InjectMashupCommand and DeleteDaxCommand to every item it builds during Load.
        /// </summary>
        public DesignAcceleratorPanel()
        {
            // Panel index 3 matches the value returned by GetVisibilityMenuIndex; Alt+D is the
            // panel's shortcut.
            this.Controller = new PanelControllerVM(this)
            {
                Index = 3,
                Symbol = "DA",
                Icon = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/da_54_OFF.png", UriKind.RelativeOrAbsolute),
                IconSelected = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/da_54_ON.png", UriKind.RelativeOrAbsolute),
                IconOver = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/da_58_OFF.png", UriKind.RelativeOrAbsolute),
                IconSelectedOver = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/da_58_ON.png", UriKind.RelativeOrAbsolute),
                ShortcutKey = Key.D,
                ShortcutModifierKeys = ModifierKeys.Alt
            };

            this.Help = new PanelHelpVM(this)
            {
                IsVisible = true
            };

            IsTemporaryModeEnabled = true;

            this.InjectMashupCommand = new IFWDelegateCommand(this.ExecuteInjectMashupCommand, this.CanExecuteInjectMashupCommand);
            this.DeleteDaxCommand = new IFWDelegateCommand(ExecuteDeleteDaxCommand, CanExecuteDeleteDaxCommand);
            this.GetMoreDaxCommand = new IFWDelegateCommand(ExecuteGetMoreDaxCommand);
            this.SaveDaxCommand = new IFWDelegateCommand(ExecuteSaveDaxCommand, CanExecuteSaveDaxCommand);

            // Items and categories sort by Name in ascending order.
            SortModes.Add(new PanelSortMode
            {
                ApplyToCategories = true,
                PropertyPath = "Name",
                Ascending = true,
                IsActive = true,
            });
        }

        /// <summary>
        /// base.Load must run first because every later step resolves services through
        /// ServicesLocator.
        /// </summary>
        public override void Load(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator services)
        {
            base.Load(services);

            // A fresh collection replaces any items from an earlier Load, so calling Load again
            // rescans instead of appending to the old list.
            Items = new IFWObservableCollection<IPanelItemVM>();

            // The user folders load before the default folder. Because AddStencilsFromDirectory
            // keeps the first item for each name and category, a user accelerator hides a default
            // one that has the same name and category. Each step has its own try block, so a
            // failure in one folder still lets the other folder load.
            try
            {
                InitializeUserStencils();
            }
            catch (Exception exc)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to initialize Design Accelerators from users folder '" + UserStencilsDirectoryPath + "'", exc, IFWLogPriority.Medium);
            }

            try
            {
                InitializeDefaultAccelerators();
            }
            catch (Exception exc)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to initialize Design Accelerators from default folder '" + DefaultStencilsDirectoryPath + "'", exc, IFWLogPriority.Medium);
            }

            // Registers Ctrl+Shift+A in the Edit menu at position 601 and binds it to
            // SaveDaxCommand.
            var menuItemInfos = new MainMenuItemInfos
            {
                Token = "SAVEDESIGNACCELERATOR",
                Header = "Create design accelerator from selection",
                InputKey = Key.A,
                InputModifierKeys = ModifierKeys.Control | ModifierKeys.Shift,
                AutoRegisterShortcut = true,
                MenuCategory = MainMenuItemInfos.MenuCategories.EditMenu,
                IndexInMenu = 601
            };

            menuItemInfos.Commands.Add(SaveDaxCommand);

            ServicesLocator.Resolve<IMainMenuService>().AddMenuItem(menuItemInfos);
        }

          /// <summary>
          /// Same position as the controller Index set in the constructor.
          /// </summary>
          protected override int GetVisibilityMenuIndex()
          {
              return 3;
          }

          #region Implementation of IPanel

          /// <summary>
          /// Defaults are a width of 236 within 100 to 500, item size 70, and collapsed categories.
          /// HelpSettings is null-checked because it may be absent.
          /// </summary>
          public override void SetDefaultSettingsValues()
          {
              Settings.ItemsSettings.ItemsSize = 70;
              Settings.ItemsSettings.CollapseAllCategories = true;
              Settings.Width = 236;
              Settings.MinWidth = 100;
              Settings.MaxWidth = 500;
              if (Settings.HelpSettings != null)
              {
                  Settings.HelpSettings.IsVisible = true;
              }
              Settings.Zone = PanelZone.FirstColumn;
          }

          /// <summary>
          /// Only an upgrade from version 0 changes anything. The width limits go into the passed
          /// panelSettings, and the item sizes go into the panel's own Settings.
          /// </summary>
          public override void UpgradeSettings(PanelSettings panelSettings, int fromVersion, int toVersion)
          {
              if (fromVersion == 0)
              {
                  panelSettings.MinWidth = 100;
                  panelSettings.MaxWidth = 500;
                  Settings.ItemsSettings.ItemsSize = 70;
                  Settings.ItemsSettings.LastItemsSize = 70;
              }
          }

          /// <summary>
          /// Categories are built as DaxPanelCategoryVM, which is the type the open and save
          /// handlers cast to before setting IsExpanded and IsNew; a category of another type would
          /// be skipped by those casts.
          /// </summary>
          protected override IPanelItemsCategoryVM CreateCategory(string categoryName)
          {
              return new DaxPanelCategoryVM(categoryName);
          }

          /// <summary>
          /// Returns Normal whatever the panel's contents.
          /// </summary>
          public override PanelItemVisualState GetState()
          {
              return PanelItemVisualState.Normal;
          }

          #endregion

          #region Private methods

        /// <summary>
        /// For an assembly in C:\App the folder is C:\App\Resources\Design Accelerators. It is
        /// created when missing, so the scan and the watcher always have a folder to work on.
        /// </summary>
        private void InitializeDefaultAccelerators()
        {
            this.DefaultStencilsDirectoryPath =
              System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(GetType().Assembly.Location),
                "Resources",
                DaxFolderName
                );

            if (!System.IO.Directory.Exists(DefaultStencilsDirectoryPath))
            {
                System.IO.Directory.CreateDirectory(DefaultStencilsDirectoryPath);
            }

            AddStencilsFromDirectory(DefaultStencilsDirectoryPath);

            // Only Deleted is subscribed, so files added or renamed later in this folder are not
            // picked up until the next Load.
            m_DefaultFolderWatcher = new FileSystemWatcher
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size,
                Filter = "*.*",
                Path = DefaultStencilsDirectoryPath,
                IncludeSubdirectories = true,
                EnableRaisingEvents = true
            };
            m_DefaultFolderWatcher.Deleted += OnWatcherFolderDeleted;
        }

        /// <summary>
        /// When the current user folder cannot be created because of access rights or an IO error,
        /// the user is informed and the method returns. No compatible folder is then scanned and no
        /// watcher is started; any other exception reaches the catch in Load.
        /// </summary>
        private void InitializeUserStencils()
        {

            UserStencilsDirectoryPath = ServicesLocator.Resolve<IStencilsService>().GetCurrentStencilFolder();
            var exceptionService = ServicesLocator.Resolve<IFileExceptionService>();


            if (!Directory.Exists(UserStencilsDirectoryPath))
            {
                try
                {
                    Directory.CreateDirectory(UserStencilsDirectoryPath);
                }
                catch (UnauthorizedAccessException exc)
                {
                    exceptionService.InformFileError("Unable to initialize the Design Accelerators", exc);
                    return;
                }
                catch (IOException exc)
                {
                    exceptionService.InformFileError("Unable to initialize the Design Accelerators", exc);
                    return;
                }
            }

            // Compatible folders that do not exist are skipped without an error.
            var paths = ServicesLocator.Resolve<IStencilsService>().GetCompatibleStencilFolders();
            foreach (var path in paths)
            {
                if (Directory.Exists(path))
                {
                    AddStencilsFromDirectory(path);
                }
            }

            // The watcher covers only the current folder from UserStencilsDirectoryPath, so a
            // deletion in another compatible folder does not remove its items.
            m_UserFolderWatcher = new FileSystemWatcher
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size,
                Filter = "*.*",
                Path = UserStencilsDirectoryPath,
                IncludeSubdirectories = true,
                EnableRaisingEvents = true
            };
            m_UserFolderWatcher.Deleted += OnWatcherFolderDeleted;
        }

        private void AddStencilsFromDirectory(string directory)
        {
            // Lists every file in all subfolders and keeps those whose lowercased name ends in
            // .dax, so upper or mixed case extensions also match.
            var rgFiles = Directory.GetFiles(directory, "*.*", SearchOption.AllDirectories).Where(file => file.ToLower().EndsWith(".dax")).ToList();
            foreach (var folder in rgFiles)
            {
                // Builds the path relative to the scanned folder. With the folder C:\S and the
                // file C:\S\Cat\Sub\a.dax this gives Cat\Sub\a.dax after forward slashes are
                // normalized and any leading separator is dropped.
                var path = folder.Substring(directory.Length);
                path = path.Replace('/', '\\');
                if (path.StartsWith("\\"))
                    path = path.Substring(1);

                // Counts separators in the relative path: Cat\Sub\a.dax has 2 and is shown, while
                // A\B\C\a.dax has 3 and is skipped.
                if (path.Count(item => item == '\\') <= 2)
                {
                    /* only files at most two folder levels deep are displayed */
                    var newDax = new DaxFileVM(ServicesLocator, folder, InjectMashupCommand, DeleteDaxCommand);
                    // An item whose name and category are already listed is dropped, so the
                    // earlier scanned copy wins, as in the ordering of Load.
                    if (Items.OfType<DaxFileVM>().Any(da => (da.Name == newDax.Name && da.Category == newDax.Category)))
                        continue;
                    Items.Add(newDax);
                }
            }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// The watchers are stored in fields and created during Load; both route deletions to
        /// OnWatcherFolderDeleted.
        /// </summary>
        FileSystemWatcher m_DefaultFolderWatcher = null;
        FileSystemWatcher m_UserFolderWatcher = null;
        #endregion

        #region Events handlers

        /// <summary>
        /// Raised on a watcher thread, so the change to Items is marshalled onto the WPF
        /// dispatcher. Without a running Application nothing is removed, and any failure is logged
        /// rather than thrown back to the watcher.
        /// </summary>
        private void OnWatcherFolderDeleted(object sender, FileSystemEventArgs e)
        {
            if (string.IsNullOrEmpty(e.FullPath))
                return;

            try
            {
                if (Application.Current != null && Application.Current.Dispatcher != null)
                {
                    // Because a separator is appended before the prefix test, deleting C:\S\Cat
                    // removes C:\S\Cat\x\a.dax but keeps C:\S\Category\b.dax.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Matches the deleted path itself or anything below it, so deleting a whole
                        // template folder removes every template listed under that folder.
                        var deletedDas = Items
                            .OfType<DaxFileVM>()
                            .Where(da => da.StencilFilePath == e.FullPath || da.StencilFilePath.StartsWith(e.FullPath + Path.DirectorySeparatorChar))
                            .ToList();

                        // The matches are copied with ToList before removal, so Items is not
                        // changed while the query is still enumerating it.
                        foreach (var deletedDa in deletedDas)
                            Items.Remove(deletedDa);
                    }));
                }
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Could not update DA panel, when something new has been deleted from the DA directory: " + e.FullPath + " . " + ex, IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// Raised by the Get More dialog with the paths of accelerators to show. It collapses every
        /// category, then for each path refreshes a listed item or adds a new one, and expands and
        /// marks the item's category as new.
        /// </summary>
        private void OnNewDesignAcceleratorOpenRequired(object sender, IFWGenericEventArgs<List<string>> args)
        {
            var rgPaths = args.Param;
            if (rgPaths == null || rgPaths.Count == 0)
                return;

            if (Categories != null)
            {
                foreach (var cat in Categories)
                    cat.IsExpanded = false;
            }

            foreach (var daxFile in rgPaths)
            {
                // Paths are compared after Path.GetFullPath, so relative forms of the same file
                // match the listed item. Paths added here skip the depth limit and the name and
                // category check in AddStencilsFromDirectory.
                var dax = Items.OfType<DaxFileVM>().FirstOrDefault(da => (Path.GetFullPath(da.StencilFilePath) == Path.GetFullPath(daxFile)));

                if (dax != null)
                {
                    dax.Refresh();
                }
                else
                {
                    dax = new DaxFileVM(ServicesLocator, daxFile, InjectMashupCommand, DeleteDaxCommand);
                    Items.Add(dax);
                }

                // If several paths fall in different categories, each of those categories ends up
                // expanded and marked new.
                if (!string.IsNullOrWhiteSpace(dax.Category) && Categories != null)
                {
                    var cat = Categories.FirstOrDefault(c => c.Name == dax.Category) as DaxPanelCategoryVM;
                    if (cat != null)
                    {
                        cat.IsExpanded = true;
                        cat.IsNew = true;
                    }
                }
            }
        }

        /// <summary>
        /// Clearing the property detaches this handler through HandleGetMoreDaxDialogChanged. It
        /// also lets ExecuteGetMoreDaxCommand open a new dialog, since that method only opens one
        /// while the property is null.
        /// </summary>
        private void OnGetMoreDaxDialogIsVisibleChanged(object sender, EventArgs args)
        {
            if (!GetMoreDaxDialog.IsVisible)
                GetMoreDaxDialog = null;
        }

        /// <summary>
        /// Clearing the property unsubscribes the dialog's cancel and submit handlers.
        /// </summary>
        private void OnSaveDaxDialogCancelled(object sender, IFWGenericEventArgs<object> args)
        {
            SaveDaxDialog = null;
        }

        /// <summary>
        /// The archive goes into the current stencil folder unless the dialog is in expert mode
        /// with a non-blank location. In that case the location is used with only spaces trimmed
        /// from its ends.
        /// </summary>
        private void OnSaveDaxDialogSubmitted(object sender, IFWGenericEventArgs<object> args)
        {

            var namePrefix = ServicesLocator.Resolve<IStencilsService>().GetCurrentStencilFolder();

            if (SaveDaxDialog.IsExpertMode && !string.IsNullOrWhiteSpace(SaveDaxDialog.LocationPath))
            {
                namePrefix = SaveDaxDialog.LocationPath.Trim(' ');
            }

            try
            {
                var daxName = ServicesLocator.Resolve<IStencilsService>().CreateArchiveFromMashup(namePrefix, SaveDaxDialog.ResultMashup, SaveDaxDialog.ResultMashupIcon);

                // A blank name adds no item and sends no report, but the dialog is still cleared
                // afterwards.
                if (!string.IsNullOrWhiteSpace(daxName))
                {
                    var dax = new DaxFileVM(ServicesLocator, daxName, InjectMashupCommand, DeleteDaxCommand);
                    // The new item is added directly, without the depth limit or the duplicate
                    // check used when scanning folders.
                    Items.Add(dax);

                    if (Categories != null)
                    {
                        Categories.ForEach(cat => { cat.IsExpanded = false; });

                        if (!string.IsNullOrWhiteSpace(dax.Category))
                        {
                            var cat = Categories.FirstOrDefault(c => c.Name == dax.Category) as DaxPanelCategoryVM;
                            if (cat != null)
                            {
                                cat.IsExpanded = true;
                                cat.IsNew = true;
                            }
                        }
                    }

                    // The report is sent only after an archive name came back and the item was
                    // added.
                    ServicesLocator.Resolve<IIFSClientService>().SendReport("DA_CREATE", 0, daxName);
                }

                SaveDaxDialog = null;
            }
            catch (Exception exc)
            {
                // On failure the error box includes the exception details. SaveDaxDialog stays
                // assigned, so the dialog and its handlers remain in place.
                ServicesLocator.Resolve<IDialogService>().ShowMessageBox("TelveFen Composer", "Unable to save design accelerator.", "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", new MessageBoxDetails { Exception = exc }, MessageBoxAction.OK);
            }
        }

        #endregion

        #region Command Delegates

        /// <summary>
        /// Enabled only for a DaxFileVM parameter whose CanBeDeleted is true.
        /// </summary>
        private bool CanExecuteDeleteDaxCommand(object param)
        {

            var dax = param as DaxFileVM;
            return dax != null && dax.CanBeDeleted;
        }

        /// <summary>
        /// Moves the whole folder that contains the .dax file to the recycle bin, after the user
        /// confirms. Nothing happens when that folder no longer exists, and errors are logged
        /// instead of shown.
        /// </summary>
        private void ExecuteDeleteDaxCommand(object param)
        {
            var dax = param as DaxFileVM;
            if (dax == null)
                return;

            try
            {
                var path = System.IO.Path.GetDirectoryName(dax.StencilFilePath);
                var directory = new System.IO.DirectoryInfo(path);
                if (directory.Exists)
                {
                    var messageBoxResult = ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                        "Confirmation",
                        "Are you sure you want to remove this Design Accelerator?\n\nYou cannot undo this action.",
                        "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/warning.png",
                        null,
                        MessageBoxAction.OK, MessageBoxAction.Cancel);

                    // The dialog result is a string, so it is compared with the OK action's Name.
                    if (messageBoxResult == MessageBoxAction.OK.Name)
                    {
                        // Items is not changed here. The entry disappears only if a watcher
                        // reports the deletion through OnWatcherFolderDeleted.
                        IFWFileHelper.MoveDirectoryToRecycleBin(path);
                    }
                }
            }
            catch (Exception exc)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to delete dax '" + dax.StencilFilePath + "'.", exc, IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// Requires a presentation model and a DaxFileVM parameter; Execute repeats these checks
        /// because it can be invoked without CanExecute.
        /// </summary>
        private bool CanExecuteInjectMashupCommand(object param)
        {
            if (ServicesLocator == null)
                return false;

            if (!ServicesLocator.HasService<IPresentationService>())
                return false;

            if (ServicesLocator.Resolve<IPresentationService>().PresentationModel == null)
                return false;

            var dax = param as DaxFileVM;
            if (dax == null)
                return false;

            return true;
        }

        /// <summary>
        /// Injects the item's mashup into the selected composite and selects the models it returns.
        /// </summary>
        private void ExecuteInjectMashupCommand(object param)
        {
            if (ServicesLocator == null)
                return;

            if (!ServicesLocator.HasService<IPresentationService>())
                return;

            if (ServicesLocator.Resolve<IPresentationService>().PresentationModel == null)
                return;

            var dax = param as DaxFileVM;
            if (dax == null)
                return;

            // Recording wraps the whole injection so it can be undone in a single step; recording
            // is stopped on every path after this point, including when an exception is thrown.
            UndoHelper.TryStartActionRecording(ServicesLocator, "Adding design accelerator.");
            // Undo recording has already started before this try block, so the finally clause
            // stops it even when a service call throws.
            try
            {

            // The selected space is the fallback target. It is replaced whenever the copy-paste
            // service returns a composite root for the current selection.
            CompositeModel compositeModel = ServicesLocator.Resolve<ISelectionService>().GetSelectedSpace();

            var selectionService = ServicesLocator.Resolve<ISelectionService>();

            // The same token string is passed to RemoveReference afterwards, so the two literals
            // must stay identical.
            var runtimeCompositeRoot = ServicesLocator.Resolve<ICopyPasteService>().GetCompositeRootForTreeManipulations(selectionService.Selection.ToList(), "StPn_OSSC_3");

            if (runtimeCompositeRoot != null)
            {
                // If the root's model is not a CompositeModel, the cast gives null and nothing is
                // injected.
                compositeModel = runtimeCompositeRoot.GetModel() as CompositeModel;
                runtimeCompositeRoot.RemoveReference("StPn_OSSC_3");
            }

            if (compositeModel != null)
            {
                // A null result skips the selection step; otherwise the added models become the
                // selection.
                var addedModels = ServicesLocator.Resolve<IStencilsService>().InjectMashup(compositeModel, dax.GetMashUp());

                if (addedModels != null)
                {
                    selectionService.Select(addedModels, true);
                }
            }
            
            }
            finally
            {
                UndoHelper.TryStopActionRecording(ServicesLocator);
            }
        }

        /// <summary>
        /// Opens a dialog only when none is assigned, so repeated clicks do not stack dialogs while
        /// one is visible.
        /// </summary>
        private void ExecuteGetMoreDaxCommand(object o)
        {
            if (GetMoreDaxDialog == null)
                GetMoreDaxDialog = GetMoreAcceleratorsPanelVM.Open();
        }

        /// <summary>
        /// Enabled only when both services are registered, a presentation model exists and at least
        /// one element is selected.
        /// </summary>
        private bool CanExecuteSaveDaxCommand(object o)
        {
            if (ServicesLocator == null)
                return false;

            if (!ServicesLocator.HasService<IPresentationService>() || !ServicesLocator.HasService<ISelectionService>())
                return false;

            var presentationService = ServicesLocator.Resolve<IPresentationService>();
            var selectionService = ServicesLocator.Resolve<ISelectionService>();

            if (presentationService.PresentationModel != null && selectionService.Selection.Count > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Each run builds a new dialog. Assigning it detaches the handlers of any earlier dialog
        /// and attaches them to the new one before the dialog is shown.
        /// </summary>
        private void ExecuteSaveDaxCommand(object o)
        {
            SaveDaxDialog = new SaveDesignAcceleratorDialogVM(ServicesLocator);

            if (SaveDaxDialog == null)
            {
                SaveDaxDialog = new SaveDesignAcceleratorDialogVM(ServicesLocator);
            }

            ServicesLocator.Resolve<IDialogService>().ShowDialog(SaveDaxDialog, false, true);
        }

        #endregion
    }
}

/*
 * Presents the resources in the open presentation's resource library as panel items, and lets the
 * user import files and folders, insert a resource into the scene, rename, replace and delete
 * items, and filter and sort the view. Load resolves the services and builds Items as a
 * synchronized collection over the library service's Resources, using ItemEvaluation,
 * CreateItemFromResource and FinalizeRemoveItem as its callbacks. The active filters are saved in
 * the presentation model's ComposerExtensions under "FilterCLOption" as family names joined with
 * "|". The active sort is saved in plugin settings, and both are restored when the presentation
 * service raises DeserializedEvent. Guard flags stop the restore code and the base-class filter
 * and sort handlers from re-entering each other, and most editing commands run inside undo action
 * recording.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using SellaNex;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Common.Workspace.Settings;
using SellaNex.Composer.Common.Workspace.States;
using SellaNex.Composer.Common.Workspace.Toolbar;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility.Contracts;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Utilities;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using PluginSettings = ContentLibrary.Plugin.Composer.Properties.Settings;

namespace SellaNex.Composer.ViewModel
{
    /// <summary>
    /// The panel is exported as an IPanel for composition, shown in the ".NET" and "HTML"
    /// perspectives, and uses the named data template when minimized.
    /// </summary>
    [PanelTemplate(TemplateType = PanelTemplateType.Minimized, TemplateKey = "ContentLibraryPanel_MinimizedDataTemplate")]
    [AssociatedPerspective(Perspective = ".NET")]
    [AssociatedPerspective(Perspective = "HTML")]
    [Export(typeof(IPanel))]
    public class ContentLibraryPanel : PanelItemsCollectionVM
    {
        #region Fields

        /// <summary>
        /// Manages the presentation of the solution
        /// </summary>
        protected IPresentationService m_refPresentationService;

        /// <summary>
        /// Solution (PresentationModel) in the presentation service
        /// </summary>
        protected PresentationModel m_refPresentationModel;

        /// <summary>
        /// value of the InsertCommand
        /// </summary>
        protected IFWDelegateCommand m_refInsertCommand;

        /// <summary>
        /// value of the AddResourceCommand
        /// </summary>
        protected IFWDelegateCommand m_refAddResourceCommand;

        /// <summary>
        /// value of the AddFolderResourceCommand
        /// </summary>
        protected IFWDelegateCommand m_refAddFolderResourceCommand;

        /// <summary>
        /// value of the DeleteSelectedItemsCommand
        /// </summary>
        protected IFWDelegateCommand m_refDeleteSelectedItemsCommand;

        /// <summary>
        /// value of the DeleteUnusedContentCommand
        /// </summary>
        protected IFWDelegateCommand m_refDeleteUnusedContentCommand;

        /// <summary>
        /// value of the RenameItemCommand
        /// </summary>
        protected IFWDelegateCommand m_refRenameItemCommand;

        /// <summary>
        /// value of the ReplaceResourceCommand
        /// </summary>
        protected IFWDelegateCommand m_refReplaceResourceCommand;

        /// <summary>
        /// value of the ShowItemPopupCommand
        /// </summary>
        protected IFWDelegateCommand m_refShowItemPopupCommand;

        /// <summary>
        /// The filter "Show unused content"
        /// </summary>
        protected PanelFilterMode m_refUnusedContentFilter;

        /// <summary>
        /// Service that handles all resources stored in the presentation model
        /// </summary>
        protected IResourcesLibraryService m_refResourcesLibraryService;

        /// <summary>
        /// Manages the drag and drop operations
        /// </summary>
        protected IDragAndDropManager m_refDragAndDropManager;

        /// <summary>
        /// Maps filter's header to its associated family name
        /// </summary>
        protected Dictionary<string, string> m_mapFilterToFamily;

        /// <summary>
        /// Boolean used to ignore modification of active filtering in Composer extensions while reading it
        /// to update active filtering in content library
        /// </summary>
        private bool m_bIgnoreFilteringComposerExtensions = false;

        /// <summary>
        /// Boolean used to ignore modification of active sorting in settings while reading it
        /// to update active sortings in content library
        /// </summary>
        private bool m_bIgnoreSortingComposerExtensions = false;

        // boolean used to prevent infinite recursion caused by the management of defined active filters
        // without this boolean when the SelectedIndex changed, the method OnFilterModeIsActiveChanged is called
        // and Filterchanged set a new SelectedIndex causing a new call to this method.
        private bool bIgnoreActiveFilterChanges = false;

        // boolean used to prevent infinite recursion caused by the management of defined active sortings
        // without this boolean when the SelectedIndex changed, the method OnSortModeIsActiveChanged is called
        // and Sortchanged set a new SelectedIndex causing a new call to this method.
        private bool bIgnoreActiveSortingChanges = false;

        /// <summary>
        /// Maps sort's header to its associated criteria name
        /// </summary>
        protected Dictionary<string, string> m_mapSortHeaderToCriteria;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ContentLibraryPanel()
            : base()
        {
            // Both maps are filled in InitializeSortAndFilterModes and keyed by the mode's Header
            // text, so a header and its map entry must always change together. Otherwise a saved
            // filter or sort can no longer be matched back to a mode.
            m_mapFilterToFamily = new Dictionary<string, string>();
            m_mapSortHeaderToCriteria = new Dictionary<string, string>();

            // The toolbar controller uses Index 4, the same number GetVisibilityMenuIndex returns,
            // and Alt+L as the panel shortcut. The four icon URIs cover the plain, selected,
            // hover, and selected-with-hover looks.
            var regToolbar = new PanelControllerVM(this)
            {
                Index = 4,
                Symbol = "CL",
                Icon = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/library_54_OFF.png", UriKind.RelativeOrAbsolute),
                IconSelected = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/library_54_ON.png", UriKind.RelativeOrAbsolute),
                IconOver = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/library_58_OFF.png", UriKind.RelativeOrAbsolute),
                IconSelectedOver = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/library_58_ON.png", UriKind.RelativeOrAbsolute),
                ShortcutKey = Key.L,
                ShortcutModifierKeys = ModifierKeys.Alt
            };
            Controller = regToolbar;

            // Multiple selection is needed because delete, drag and select-all all work on the
            // whole SelectedItems set, while insert and rename act only on the last selected item.
            AllowMultipleSelection = true;
            UseCategories = false;
            IsTemporaryModeEnabled = true;

            // Each command is created once here and assigned through its property, which fires the
            // matching changed event. ShowItemPopupCommand and SelectAllCommand get no CanExecute
            // predicate, so they are always enabled.
            InsertCommand = new IFWDelegateCommand(ExecuteInsertCommand, CanExecuteInsertCommand);
            AddResourceCommand = new IFWDelegateCommand(ExecuteAddResourceCommand, CanExecuteAddResourceCommand);
            AddFolderResourceCommand = new IFWDelegateCommand(ExecuteAddFolderResourceCommand, CanExecuteAddFolderResourceCommand);
            DeleteSelectedItemsCommand = new IFWDelegateCommand(ExecuteDeleteSelectedItemsCommand, CanExecuteDeleteSelectedItemsCommand);
            RenameItemCommand = new IFWDelegateCommand(ExecuteRenameItemCommand, CanExecuteRenameItemCommand);
            ReplaceResourceCommand = new IFWDelegateCommand(ExecuteReplaceResourceCommand, CanExecuteReplcaeResourceCommand);
            ShowItemPopupCommand = new IFWDelegateCommand(ExecuteShowItemPopupCommand);
            DeleteUnusedContentCommand = new IFWDelegateCommand(ExecuteDeleteUnusedContentCommand, CanExecuteDeleteUnusedContentCommand);
            SelectAllCommand = new IFWDelegateCommand(ExecuteSelectAllCommand);

            // The panel's help view model is created but kept hidden.
            Help = new SellaNex.Composer.Common.Workspace.Help.PanelHelpVM(this) { IsVisible = false };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Panel name
        /// </summary>
        public override string Name
        {
            // This fixed name is what the workspace shows for the panel.
            get { return "Content Library"; }
        }

        /// <summary>
        /// Manages the presentation of the solution
        /// </summary>
        public IPresentationService PresentationService
        {
            get { return m_refPresentationService; }
            // The setter does nothing when the same service is assigned again. On a real change,
            // HandlePresentationServiceChanged moves the DeserializedEvent subscription and
            // reloads PresentationModel.
            set
            {
                IPresentationService refOldValue = m_refPresentationService;
                if (m_refPresentationService != value)
                {
                    m_refPresentationService = value;

                    HandlePresentationServiceChanged(refOldValue, m_refPresentationService);
                }
            }
        }

        /// <summary>
        /// Solution (PresentationModel) in the presentation service
        /// </summary>
        public PresentationModel PresentationModel
        {
            get { return m_refPresentationModel; }
            // Assigning the same model again is ignored. HandlePresentationModelChanged runs only
            // on a real change and does nothing in this class.
            set
            {
                PresentationModel refOldValue = m_refPresentationModel;
                if (m_refPresentationModel != value)
                {
                    m_refPresentationModel = value;

                    HandlePresentationModelChanged(refOldValue, m_refPresentationModel);
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of the InsertCommand and triggers additional logic needed to react to this change ; triggers the InsertCommandChanged event
        /// </summary>
        public IFWDelegateCommand InsertCommand
        {
            get { return m_refInsertCommand; }
            // Every command property follows the same order: validate, store the field, run the
            // Handle hook, send NotifyPropertyChanged, then raise the typed changed event. The
            // hook therefore sees the new field value before any listener is told.
            set
            {
                IFWDelegateCommand refOldValue = m_refInsertCommand;
                // By default a change is rejected when the same reference is assigned. In that
                // case no hook, notification or event runs.
                if (ValidateInsertCommandChange(refOldValue, value))
                {
                    m_refInsertCommand = value;

                    HandleInsertCommandChanged(refOldValue, m_refInsertCommand);
                    NotifyPropertyChanged("InsertCommand");
                    RaiseInsertCommandChanged(refOldValue, m_refInsertCommand);
                }
            }
        }

        /// <summary>
        /// fired when the InsertCommand value changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> InsertCommandChanged;

        /// <summary>
        /// Raises the InsertCommandChanged event
        /// </summary>
        protected void RaiseInsertCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            // The event is raised only when it has at least one subscriber. The old and new
            // command are passed in the typed arguments.
            if (InsertCommandChanged != null)
            {
                InsertCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a new value of the InsertCommand ; these validations must not have any side effect
        /// </summary>
        protected virtual bool ValidateInsertCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            // A reference comparison only. Two different command objects with the same delegates
            // still count as a change.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Additional logic needed to react to a change of the InsertCommand
        /// </summary>
        protected virtual void HandleInsertCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets the value of the AddResourceCommand and triggers additional logic needed to react to this change ; triggers the AddResourceCommandChanged event
        /// </summary>
        public IFWDelegateCommand AddResourceCommand
        {
            get { return m_refAddResourceCommand; }
            // Like InsertCommand. This command is also bound to the "Import files..." main menu
            // entry in Load, and Load reads the property value at that moment.
            set
            {
                IFWDelegateCommand refOldValue = m_refAddResourceCommand;
                // Reference inequality is the only default validation; an override can block a new
                // command.
                if (ValidateAddResourceCommandChange(refOldValue, value))
                {
                    m_refAddResourceCommand = value;

                    HandleAddResourceCommandChanged(refOldValue, m_refAddResourceCommand);
                    NotifyPropertyChanged("AddResourceCommand");
                    RaiseAddResourceCommandChanged(refOldValue, m_refAddResourceCommand);
                }
            }
        }

        /// <summary>
        /// fired when the AddResourceCommand value changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> AddResourceCommandChanged;

        /// <summary>
        /// Raises the AddResourceCommandChanged event
        /// </summary>
        protected void RaiseAddResourceCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            // Raises the changed event only when a handler is attached.
            if (AddResourceCommandChanged != null)
            {
                AddResourceCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a new value of the AddResourceCommand ; these validations must not have any side effect
        /// </summary>
        protected virtual bool ValidateAddResourceCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Additional logic needed to react to a change of the AddResourceCommand
        /// </summary>
        protected virtual void HandleAddResourceCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets the value of the AddFolderResourceCommand and triggers additional logic needed to react to this change ; triggers the AddFolderResourceCommandChanged event
        /// </summary>
        public IFWDelegateCommand AddFolderResourceCommand
        {
            get { return m_refAddFolderResourceCommand; }
            // Load binds this command to "Import folder..." in the File menu. Replacing it later
            // does not rebind that menu entry in this code.
            set
            {
                IFWDelegateCommand refOldValue = m_refAddFolderResourceCommand;
                // Validation rejects only the same reference.
                if (ValidateAddFolderResourceCommandChange(refOldValue, value))
                {
                    m_refAddFolderResourceCommand = value;

                    HandleAddFolderResourceCommandChanged(refOldValue, m_refAddFolderResourceCommand);
                    NotifyPropertyChanged("AddFolderResourceCommand");
                    RaiseAddFolderResourceCommandChanged(refOldValue, m_refAddFolderResourceCommand);
                }
            }
        }

        /// <summary>
        /// fired when the AddFolderResourceCommand value changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> AddFolderResourceCommandChanged;

        /// <summary>
        /// Raises the AddFolderResourceCommandChanged event
        /// </summary>
        protected void RaiseAddFolderResourceCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            // Raises the changed event only when a handler is attached.
            if (AddFolderResourceCommandChanged != null)
            {
                AddFolderResourceCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a new value of the AddFolderResourceCommand ; these validations must not have any side effect
        /// </summary>
        protected virtual bool ValidateAddFolderResourceCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Additional logic needed to react to a change of the AddFolderResourceCommand
        /// </summary>
        protected virtual void HandleAddFolderResourceCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets the value of the DeleteSelectedItemsCommand and triggers additional logic needed to react to this change ; triggers the DeleteSelectedItemsCommandChanged event
        /// </summary>
        public IFWDelegateCommand DeleteSelectedItemsCommand
        {
            get { return m_refDeleteSelectedItemsCommand; }
            // Load registers this command for both the Delete and Backspace keys, and the item
            // popup menu also uses it. Those registrations keep the instance they were given.
            set
            {
                IFWDelegateCommand refOldValue = m_refDeleteSelectedItemsCommand;
                // Validation rejects only the same reference.
                if (ValidateDeleteSelectedItemsCommandChange(refOldValue, value))
                {
                    m_refDeleteSelectedItemsCommand = value;

                    HandleDeleteSelectedItemsCommandChanged(refOldValue, m_refDeleteSelectedItemsCommand);
                    NotifyPropertyChanged("DeleteSelectedItemsCommand");
                    RaiseDeleteSelectedItemsCommandChanged(refOldValue, m_refDeleteSelectedItemsCommand);
                }
            }
        }

        /// <summary>
        /// fired when the DeleteSelectedItemsCommand value changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> DeleteSelectedItemsCommandChanged;

        /// <summary>
        /// Raises the DeleteSelectedItemsCommandChanged event
        /// </summary>
        protected void RaiseDeleteSelectedItemsCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            // Raises the changed event only when a handler is attached.
            if (DeleteSelectedItemsCommandChanged != null)
            {
                DeleteSelectedItemsCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a new value of the DeleteSelectedItemsCommand ; these validations must not have any side effect
        /// </summary>
        protected virtual bool ValidateDeleteSelectedItemsCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Additional logic needed to react to a change of the DeleteSelectedItemsCommand
        /// </summary>
        protected virtual void HandleDeleteSelectedItemsCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets the value of the DeleteUnusedContentCommand and triggers additional logic needed to react to this change ; triggers the DeleteUnusedContentCommandChanged event
        /// </summary>
        public IFWDelegateCommand DeleteUnusedContentCommand
        {
            get { return m_refDeleteUnusedContentCommand; }
            // This command is bound to the "Delete unused content" options menu item in
            // InitializeSortAndFilterModes.
            set
            {
                IFWDelegateCommand refOldValue = m_refDeleteUnusedContentCommand;
                // Validation rejects only the same reference.
                if (ValidateDeleteUnusedContentCommandChange(refOldValue, value))
                {
                    m_refDeleteUnusedContentCommand = value;

                    HandleDeleteUnusedContentCommandChanged(refOldValue, m_refDeleteUnusedContentCommand);
                    NotifyPropertyChanged("DeleteUnusedContentCommand");
                    RaiseDeleteUnusedContentCommandChanged(refOldValue, m_refDeleteUnusedContentCommand);
                }
            }
        }

        /// <summary>
        /// fired when the DeleteUnusedContentCommand value changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> DeleteUnusedContentCommandChanged;

        /// <summary>
        /// Raises the DeleteUnusedContentCommandChanged event
        /// </summary>
        protected void RaiseDeleteUnusedContentCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            // Raises the changed event only when a handler is attached.
            if (DeleteUnusedContentCommandChanged != null)
            {
                DeleteUnusedContentCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a new value of the DeleteUnusedContentCommand ; these validations must not have any side effect
        /// </summary>
        protected virtual bool ValidateDeleteUnusedContentCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Additional logic needed to react to a change of the DeleteUnusedContentCommand
        /// </summary>
        protected virtual void HandleDeleteUnusedContentCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets the value of the RenameItemCommand and triggers additional logic needed to react to this change ; triggers the RenameItemCommandChanged event
        /// </summary>
        public IFWDelegateCommand RenameItemCommand
        {
            get { return m_refRenameItemCommand; }
            // Used by the F2 shortcut and by the popup menu's "Rename" entry.
            set
            {
                IFWDelegateCommand refOldValue = m_refRenameItemCommand;
                // Validation rejects only the same reference.
                if (ValidateRenameItemCommandChange(refOldValue, value))
                {
                    m_refRenameItemCommand = value;

                    HandleRenameItemCommandChanged(refOldValue, m_refRenameItemCommand);
                    NotifyPropertyChanged("RenameItemCommand");
                    RaiseRenameItemCommandChanged(refOldValue, m_refRenameItemCommand);
                }
            }
        }

        /// <summary>
        /// fired when the RenameItemCommand value changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> RenameItemCommandChanged;

        /// <summary>
        /// Raises the RenameItemCommandChanged event
        /// </summary>
        protected void RaiseRenameItemCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            // Raises the changed event only when a handler is attached.
            if (RenameItemCommandChanged != null)
            {
                RenameItemCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a new value of the RenameItemCommand ; these validations must not have any side effect
        /// </summary>
        protected virtual bool ValidateRenameItemCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Additional logic needed to react to a change of the RenameItemCommand
        /// </summary>
        protected virtual void HandleRenameItemCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets the value of the ReplaceResourceCommand and triggers additional logic needed to react to this change ; triggers the ReplaceResourceCommandChanged event
        /// </summary>
        public IFWDelegateCommand ReplaceResourceCommand
        {
            get { return m_refReplaceResourceCommand; }
            // Reached from the popup "Replace with..." entry, which passes the clicked item as
            // CommandParameter.
            set
            {
                IFWDelegateCommand refOldValue = m_refReplaceResourceCommand;
                // Validation rejects only the same reference.
                if (ValidateReplaceResourceCommandChange(refOldValue, value))
                {
                    m_refReplaceResourceCommand = value;

                    HandleReplaceResourceCommandChanged(refOldValue, m_refReplaceResourceCommand);
                    NotifyPropertyChanged("ReplaceResourceCommand");
                    RaiseReplaceResourceCommandChanged(refOldValue, m_refReplaceResourceCommand);
                }
            }
        }

        /// <summary>
        /// fired when the ReplaceResourceCommand value changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> ReplaceResourceCommandChanged;

        /// <summary>
        /// Raises the ReplaceResourceCommandChanged event
        /// </summary>
        protected void RaiseReplaceResourceCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            // Raises the changed event only when a handler is attached.
            if (ReplaceResourceCommandChanged != null)
            {
                ReplaceResourceCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a new value of the ReplaceResourceCommand ; these validations must not have any side effect
        /// </summary>
        protected virtual bool ValidateReplaceResourceCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Additional logic needed to react to a change of the ReplaceResourceCommand
        /// </summary>
        protected virtual void HandleReplaceResourceCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets the value of the ShowItemPopupCommand and triggers additional logic needed to react to this change ; triggers the ShowItemPopupCommandChanged event
        /// </summary>
        public IFWDelegateCommand ShowItemPopupCommand
        {
            get { return m_refShowItemPopupCommand; }
            // CreateItemFromResource copies this command into each new item as its
            // ShowPopupCommand. Items that already exist keep the instance they received.
            set
            {
                IFWDelegateCommand refOldValue = m_refShowItemPopupCommand;
                // Validation rejects only the same reference.
                if (ValidateShowItemPopupCommandChange(refOldValue, value))
                {
                    m_refShowItemPopupCommand = value;

                    HandleShowItemPopupCommandChanged(refOldValue, m_refShowItemPopupCommand);
                    NotifyPropertyChanged("ShowItemPopupCommand");
                    RaiseShowItemPopupCommandChanged(refOldValue, m_refShowItemPopupCommand);
                }
            }
        }

        /// <summary>
        /// fired when the ShowItemPopupCommand value changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> ShowItemPopupCommandChanged;

        /// <summary>
        /// Raises the ShowItemPopupCommandChanged event
        /// </summary>
        protected void RaiseShowItemPopupCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            // Raises the changed event only when a handler is attached.
            if (ShowItemPopupCommandChanged != null)
            {
                ShowItemPopupCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a new value of the ShowItemPopupCommand ; these validations must not have any side effect
        /// </summary>
        protected virtual bool ValidateShowItemPopupCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Additional logic needed to react to a change of the ShowItemPopupCommand
        /// </summary>
        protected virtual void HandleShowItemPopupCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        /// <summary>
        /// Command to move selected resources to another location
        /// </summary>
        public IFWDelegateCommand DropCommand { get; protected set; }

        /// <summary>
        /// Command to select all items
        /// </summary>
        public IFWDelegateCommand SelectAllCommand { get; protected set; }
        #endregion

        #region Methods

        #region Overridable methods

        /// <summary>
        /// Called when the panel initializes
        /// </summary>
        public override void Load(IIFWServicesLocator services)
        {
            // base.Load runs first; every line below resolves its services through
            // ServicesLocator.
            base.Load(services);
            // The drop command belongs to the drag-and-drop manager; the panel only exposes it for
            // binding.
            DropCommand = ServicesLocator.Resolve<IDragAndDropManager>().Drop;
            // Two File menu entries are added, "Import files..." with Ctrl+Shift+F at index 301
            // and "Import folder..." with Ctrl+Shift+D at index 302. Their commands already exist
            // because the constructor created them.
            var service = ServicesLocator.Resolve<IMainMenuService>();
            // Import files
            service.AddMenuItem(new MainMenuItemInfos
            {
                Header = "Import files...",
                MenuCategory = MainMenuItemInfos.MenuCategories.FileMenu,
                InputKey = Key.F,
                InputModifierKeys = ModifierKeys.Control | ModifierKeys.Shift,
                IndexInMenu = 301,
                Commands = { AddResourceCommand },
                AutoRegisterShortcut = true
            });
            // Import folder
            service.AddMenuItem(new MainMenuItemInfos
            {
                Header = "Import folder...",
                MenuCategory = MainMenuItemInfos.MenuCategories.FileMenu,
                InputKey = Key.D,
                InputModifierKeys = ModifierKeys.Control | ModifierKeys.Shift,
                IndexInMenu = 302,
                Commands = { AddFolderResourceCommand },
                AutoRegisterShortcut = true
            });

            // Delete and back space
            var shortCutService = ServicesLocator.Resolve<IKeyShortCutService>();
            // The key registrations are scoped to this panel by passing this. Delete and Backspace
            // both map to the delete command, whose CanExecute also requires the panel to be
            // focused with at least one item selected.
            shortCutService.RegisterKey(Key.Delete, ModifierKeys.None, DeleteSelectedItemsCommand, this);
            shortCutService.RegisterKey(Key.Back, ModifierKeys.None, DeleteSelectedItemsCommand, this);
            // F2 starts inline renaming and Ctrl+A selects all items.
            shortCutService.RegisterKey(Key.F2, RenameItemCommand, this);
            shortCutService.RegisterKey(Key.A, ModifierKeys.Control, SelectAllCommand, this);
            // Going through the property setter subscribes to DeserializedEvent and loads the
            // current PresentationModel.
            PresentationService = ServicesLocator.Resolve<IPresentationService>();
            // The library service resolved here is the source of the synchronized Items collection
            // built at the end of Load. It is dereferenced there without a null check, so it must
            // be registered.
            m_refResourcesLibraryService = ServicesLocator.Resolve<IResourcesLibraryService>();
            m_refDragAndDropManager = ServicesLocator.Resolve<IDragAndDropManager>();

            // The drag-and-drop manager is optional. Without it no DragStarted handler is
            // attached, and multi-item drags are not gathered by OnDragStarted.
            if (m_refDragAndDropManager != null)
            {
                m_refDragAndDropManager.DragStarted += OnDragStarted;
            }

            // Synchronize collection of resources in presentation's resource manager with panel items collection
            this.Items = new IFWSynchronizedCollection<DesignResourceDefinition, IPanelItemVM>(
                m_refResourcesLibraryService.Resources,
                ItemEvaluation,
                CreateItemFromResource,
                FinalizeRemoveItem
            );
        }

        /// <summary>
        /// The default item size of 80 lies below the maximum of 150, so GetState starts in Normal
        /// unless 80 equals MinItemSize. The width of 236 sits inside the 100 to 500 range, and the
        /// panel opens in the first column.
        /// </summary>
        public override void SetDefaultSettingsValues()
        {
            Settings.ItemsSettings.MaxItemSize = 150;
            Settings.ItemsSettings.ItemsSize = 80;
            Settings.Width = 236;
            Settings.MinWidth = 100;
            Settings.MaxWidth = 500;
            Settings.Zone = PanelZone.FirstColumn;
        }

        /// <summary>
        /// Manages panel settings upgrade when the application starts
        /// </summary>
        /// <param name="panelSettings">settings values from xml file</param>
        /// <param name="fromVersion">version of panel settings defined in xml file</param>
        /// <param name="toVersion">current version of the panel settings</param>
        public override void UpgradeSettings(PanelSettings panelSettings, int fromVersion, int toVersion)
        {
            // Only settings saved at version 0 are changed, getting the same width limits as the
            // defaults. Any other fromVersion passes through unchanged.
            if (fromVersion == 0)
            {
                panelSettings.MinWidth = 100;
                panelSettings.MaxWidth = 500;
            }
        }

        /// <summary>
        /// Initialize panel sort and filter modes
        /// </summary>
        protected override void InitializeSortAndFilterModes()
        {
            // The base modes are added first. The sort modes below are then appended in display
            // order, with "Sort by date added" active and ascending by default.
            base.InitializeSortAndFilterModes();

            // PropertyPath names the item property the view sorts on. For this mode it is
            // DateAdded, and the map line below stores "Date" as its saved criterion.
            SortModes.Add(new PanelSortMode
            {
                Header = "Sort by date added",
                PropertyPath = "DateAdded",
                Ascending = true,
                IsActive = true
            });
            // The criterion strings "Date", "Name" and "Type" are what PluginSettings.SortMode
            // stores. InitializeSortingFromSettings maps them back to these headers.
            m_mapSortHeaderToCriteria["Sort by date added"] = "Date";

            SortModes.Add(new PanelSortMode
            {
                Header = "Sort by name",
                PropertyPath = "Name",
                Ascending = true
            });
            m_mapSortHeaderToCriteria["Sort by name"] = "Name";

            // Sorting by type goes through Resource.Family.Name, the same value the family filters
            // test.
            SortModes.Add(new PanelSortMode
            {
                Header = "Sort by type",
                PropertyPath = "Resource.Family.Name",
                Ascending = true
            });
            m_mapSortHeaderToCriteria["Sort by type"] = "Type";

            // "Show all content" accepts every item and is active by default. Its map value "None"
            // is how ResetFilters finds it again.
            FilterModes.Add(new PanelFilterMode
            {
                Header = "Show all content",
                FilterMethod = (IPanelItemVM item) => true,
                IsActive = true,
            });
            m_mapFilterToFamily["Show all content"] = "None";

            // This filter and the four like it below reject any item that is not a
            // ContentLibraryItemVM. They accept an item only when Resource.Family.Name equals the
            // exact family string, for example "Image" here.
            FilterModes.Add(new PanelFilterMode
            {
                Header = "Show images",
                ActiveHeader = "Show images only",
                FilterMethod = (IPanelItemVM item) =>
                {
                    // The filter reads citem.Resource.Family without null checks, so every content
                    // item is expected to carry a resource with a family.
                    var citem = item as ContentLibraryItemVM;
                    if (citem == null)
                    {
                        return false;
                    }
                    if (citem.Resource.Family.Name == "Image")
                    {
                        return true;
                    }
                    return false;
                }
            });
            // The map value is the family string that gets persisted, so "Show images" is stored
            // as "Image" in the "FilterCLOption" extension.
            m_mapFilterToFamily["Show images"] = "Image";

            // Same pattern as the image filter, matching the family name "Video".
            FilterModes.Add(new PanelFilterMode
            {
                Header = "Show videos",
                ActiveHeader = "Show videos only",
                FilterMethod = (IPanelItemVM item) =>
                {
                    var citem = item as ContentLibraryItemVM;
                    if (citem == null)
                    {
                        return false;
                    }
                    if (citem.Resource.Family.Name == "Video")
                    {
                        return true;
                    }
                    return false;
                }
            });
            // Persisted as "Video".
            m_mapFilterToFamily["Show videos"] = "Video";

            // Same pattern, matching the family name "Document".
            FilterModes.Add(new PanelFilterMode
            {
                Header = "Show documents",
                ActiveHeader = "Show documents only",
                FilterMethod = (IPanelItemVM item) =>
                {
                    var citem = item as ContentLibraryItemVM;
                    if (citem == null)
                    {
                        return false;
                    }
                    if (citem.Resource.Family.Name == "Document")
                    {
                        return true;
                    }
                    return false;
                }
            });
            // Persisted as "Document".
            m_mapFilterToFamily["Show documents"] = "Document";

            // Same pattern, matching the family name "Audio".
            FilterModes.Add(new PanelFilterMode
            {
                Header = "Show audio",
                ActiveHeader = "Show audio only",
                FilterMethod = (IPanelItemVM item) =>
                {
                    var citem = item as ContentLibraryItemVM;
                    if (citem == null)
                    {
                        return false;
                    }
                    if (citem.Resource.Family.Name == "Audio")
                    {
                        return true;
                    }
                    return false;
                }
            });
            // Persisted as "Audio".
            m_mapFilterToFamily["Show audio"] = "Audio";

            // Folder resources have the family name "Directory". ExecuteInsertCommand also checks
            // that name to choose where a resource is inserted.
            FilterModes.Add(new PanelFilterMode
            {
                Header = "Show folders",
                ActiveHeader = "Show folders only",
                FilterMethod = (IPanelItemVM item) =>
                {
                    var citem = item as ContentLibraryItemVM;
                    if (citem == null)
                    {
                        return false;
                    }
                    if (citem.Resource.Family.Name == "Directory")
                    {
                        return true;
                    }
                    return false;
                }
            });
            // Persisted as "Directory".
            m_mapFilterToFamily["Show folders"] = "Directory";

            // This filter is kept in a field because OnResourceIsReferencedChanged and
            // ExecuteInsertCommand check its IsActive flag. They refresh the view when an item's
            // referenced state can change. The filter passes items whose resource is not
            // referenced.
            m_refUnusedContentFilter = new PanelFilterMode
            {
                Header = "Show unused content",
                ActiveHeader = "Show unused content only",
                FilterMethod = (IPanelItemVM item) =>
                {
                    var citem = item as ContentLibraryItemVM;
                    if (citem == null)
                    {
                        return false;
                    }
                    if (!citem.Resource.IsReferenced)
                    {
                        return true;
                    }
                    return false;
                }
            };
            FilterModes.Add(m_refUnusedContentFilter);
            // "UnusedContent" is not a family name, but it is stored alongside the family names in
            // the same "|"-joined value.
            m_mapFilterToFamily["Show unused content"] = "UnusedContent";

            // The delete-unused-content action is listed among the sort and filter options. It is
            // enabled only while CanExecuteDeleteUnusedContentCommand finds at least one
            // unreferenced item.
            OptionsMenuItems.Add(new SellaNex.Composer.Common.Workspace.Panels.PanelOptionsMenuItem
            {
                Header = "Delete unused content",
                IsSortFilterOption = true,
                Command = DeleteUnusedContentCommand
            });
        }

        /// <summary>
        /// The view state follows the item size slider: at MinItemSize the list layout is used, at
        /// MaxItemSize the full-details layout, and anywhere else the normal layout. Both
        /// comparisons go through IFWMathHelper.Equal with 0.1 as its third argument. Because the
        /// minimum is tested first, List wins if the two limits are ever equal.
        /// </summary>
        public override PanelItemVisualState GetState()
        {
            var state = PanelItemVisualState.Normal;
            if (IFWMathHelper.Equal(Settings.ItemsSettings.ItemsSize, Settings.ItemsSettings.MinItemSize, 0.1))
            {
                state = PanelItemVisualState.List;
            }
            else if (IFWMathHelper.Equal(Settings.ItemsSettings.ItemsSize, Settings.ItemsSettings.MaxItemSize, 0.1))
            {
                state = PanelItemVisualState.FullDetails;
            }
            return state;
        }

        /// <summary>
        /// Restores the saved filter from the "FilterCLOption" extension after a presentation is
        /// loaded. Nothing happens when there is no model, no extension list or no such entry.
        /// </summary>
        private void InitializeFiltersFromModel()
        {
            if (PresentationModel != null && PresentationModel.ComposerExtensions != null)
            {
                // While this flag is set, activating the restored filter does not write the filter
                // value back to ComposerExtensions.
                m_bIgnoreFilteringComposerExtensions = true;
                var filterComposerExtensionModel = PresentationModel.ComposerExtensions.Where(item => item.Name == "FilterCLOption").FirstOrDefault();

                // The saved value must equal one map value exactly. "Image" maps back to "Show
                // images", while a combined value such as "Image|Video" matches no single entry,
                // so nothing is activated.
                if (filterComposerExtensionModel != null && m_mapFilterToFamily.ContainsValue(filterComposerExtensionModel.Value))
                {
                    var strHeaderKey = m_mapFilterToFamily.FirstOrDefault(x => x.Value == filterComposerExtensionModel.Value).Key;

                    if (!String.IsNullOrEmpty(strHeaderKey))
                    {
                        // The header found in the map is matched against the live FilterModes by
                        // exact header text.
                        var panelToFilterStore = FilterModes.Where(item => (!String.IsNullOrEmpty(item.Header)) && item.Header.Equals(strHeaderKey)).FirstOrDefault();

                        if (panelToFilterStore != null)
                        {
                            panelToFilterStore.IsActive = true;
                        }
                    }
                }
                // The flag is cleared again so that later user changes are saved.
                m_bIgnoreFilteringComposerExtensions = false;
            }
        }

        /// <summary>
        /// Restores the sort mode from plugin settings, or seeds the settings on first use.
        /// </summary>
        private void InitializeSortingFromSettings()
        {
            // With no saved value, the currently active mode's criterion is written and saved.
            // Using the constructor defaults, that is "Date" from "Sort by date added".
            if (string.IsNullOrEmpty(PluginSettings.Default.SortMode))
            {
                var activeSortModes = SortModes.FirstOrDefault(x => x.IsActive);
                if (activeSortModes != null && m_mapSortHeaderToCriteria.ContainsKey(activeSortModes.Header))
                {
                    PluginSettings.Default.SortMode = m_mapSortHeaderToCriteria[activeSortModes.Header];
                    SaveSettings();
                }
            }
            else
            {
                // While this flag is set, activating the restored mode does not save the setting
                // again.
                m_bIgnoreSortingComposerExtensions = true;
                var strActiveSorting = PluginSettings.Default.SortMode;
                // A saved "Name" resolves to the header "Sort by name". An unknown value gives a
                // null key, and the sort is left as it is.
                var strHeaderKey = m_mapSortHeaderToCriteria.FirstOrDefault(x => x.Value == strActiveSorting).Key;

                if (!string.IsNullOrEmpty(strHeaderKey))
                {
                    var panelToSortStore = SortModes.Where(item => !string.IsNullOrEmpty(item.Header) && item.Header.Equals(strHeaderKey)).FirstOrDefault();

                    if (panelToSortStore != null)
                    {
                        panelToSortStore.IsActive = true;
                    }
                }
                m_bIgnoreSortingComposerExtensions = false;
            }
        }

        /// <summary>
        /// Called when a filter's IsActive value changed, manage the  state of other filters and refresh the filtered view.
        /// </summary>
        /// <param name="sender">the filter mode</param>
        /// <param name="args">IsActive value changed new value.</param>
        protected override void OnFilterModeIsActiveChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Re-entry guard: the base handler can switch other filters on or off, and each switch
            // calls back into this method. Those nested calls return at once, so the save code
            // below runs once, for the outer change.
            if (!bIgnoreActiveFilterChanges)
            {
                bIgnoreActiveFilterChanges = true;

                base.OnFilterModeIsActiveChanged(sender, args);

                // The guard is lowered before saving, because the saving code itself changes no
                // filter.
                bIgnoreActiveFilterChanges = false;
                // Skipped while InitializeFiltersFromModel is restoring, so a load does not
                // immediately rewrite the value it just read.
                if (!m_bIgnoreFilteringComposerExtensions)
                {
                    if (PresentationModel != null)
                    {
                        List<string> families = new List<string>();
                        string strFilterFamilies = string.Empty;

                        // All filters active after the base handler ran are collected, so the
                        // saved value reflects the final state rather than only the sender.
                        var activatedFilterModesIndexes = FilterModes.Where(x => x.IsActive).ToList();

                        if (activatedFilterModesIndexes != null)
                        {
                            foreach (PanelFilterMode activatedFilteMode in activatedFilterModesIndexes)
                            {
                                // Headers missing from the map are skipped, and a family already
                                // listed is not added again.
                                if (m_mapFilterToFamily.ContainsKey(activatedFilteMode.Header)
                                    && !families.Contains(m_mapFilterToFamily[activatedFilteMode.Header]))
                                {
                                    families.Add(m_mapFilterToFamily[activatedFilteMode.Header]);
                                }
                            }
                        }

                        // Families are joined with "|" in FilterModes order. With "Show images"
                        // and "Show unused content" active the stored value is
                        // "Image|UnusedContent"; with only "Show all content" it is "None".
                        if (families.Any())
                        {
                            foreach (var family in families)
                            {
                                if (String.IsNullOrEmpty(strFilterFamilies))
                                {
                                    strFilterFamilies = family;
                                }
                                else
                                {
                                    strFilterFamilies = strFilterFamilies + "|" + family;
                                }
                            }
                        }

                        // An empty result writes nothing, so an existing entry keeps its previous
                        // value. Saving also needs a non-null ComposerExtensions list.
                        if (!string.IsNullOrEmpty(strFilterFamilies) && PresentationModel.ComposerExtensions != null)
                        {
                            // The first "FilterCLOption" entry is updated in place; a new entry is
                            // added only when none exists.
                            var activeFilterModeIndex = PresentationModel.ComposerExtensions.Where(item => item.Name == "FilterCLOption").FirstOrDefault();

                            if (activeFilterModeIndex != null)
                            {
                                activeFilterModeIndex.Value = strFilterFamilies;
                            }
                            else
                            {
                                var model = new ComposerExtensionModel
                                {
                                    Name = "FilterCLOption",
                                    Value = strFilterFamilies
                                };
                                PresentationModel.ComposerExtensions.Add(model);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when a sort mode's IsActive value changed, manage the state of other sort modes and save the active sorting.
        /// </summary>
        /// <param name="sender">the Sort mode</param>
        /// <param name="args">IsActive value changed new value.</param>
        protected override void OnSortModeIsActiveChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Same re-entry guard as for filters: the base handler can change other sort modes,
            // and those nested calls are ignored.
            if (!bIgnoreActiveSortingChanges)
            {
                bIgnoreActiveSortingChanges = true;
                base.OnSortModeIsActiveChanged(sender, args);
                bIgnoreActiveSortingChanges = false;

                // Skipped during InitializeSortingFromSettings. Otherwise the first active mode's
                // criterion is stored and saved.
                if (!m_bIgnoreSortingComposerExtensions)
                {
                    var activeSortingModeIndex = SortModes.FirstOrDefault(x => x.IsActive);
                    if (activeSortingModeIndex != null && m_mapSortHeaderToCriteria.ContainsKey(activeSortingModeIndex.Header))
                    {
                        PluginSettings.Default.SortMode = m_mapSortHeaderToCriteria[activeSortingModeIndex.Header];
                        SaveSettings();
                    }
                }
            }
        }

        /// <summary>
        /// A new content item added while the workspace is in its normal state forces "Show all
        /// content" if an active filter would hide it, so a freshly imported resource stays
        /// visible.
        /// </summary>
        protected override void OnItemAdded(object sender, IFWGenericEventArgs<object> args)
        {
            base.OnItemAdded(sender, args);
            if (WorkspaceState is WorkspaceNormalState && args.Param is ContentLibraryItemVM)
            {
                ResetFilters(args.Param as ContentLibraryItemVM);
            }
            // The subscription lets the panel react when the resource becomes used or unused.
            // OnItemRemoved removes the same handler.
            if (args.Param is ContentLibraryItemVM
                && (args.Param as ContentLibraryItemVM).Resource != null)
            {
                (args.Param as ContentLibraryItemVM).Resource.IsReferencedChanged += OnResourceIsReferencedChanged;
            }
        }

        /// <summary>
        /// The handler is detached from the removed item's resource so that resource no longer
        /// drives refreshes of this panel.
        /// </summary>
        protected override void OnItemRemoved(object sender, IFWGenericEventArgs<object> args)
        {
            base.OnItemRemoved(sender, args);
            if (args.Param is ContentLibraryItemVM && (args.Param as ContentLibraryItemVM).Resource != null)
            {
                (args.Param as ContentLibraryItemVM).Resource.IsReferencedChanged -= OnResourceIsReferencedChanged;
            }
        }

        /// <summary>
        /// Acts only while "Show unused content" is active, because that is the only filter that
        /// depends on IsReferenced. The item is found by comparing its Resource reference with the
        /// sender.
        /// </summary>
        private void OnResourceIsReferencedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (m_refUnusedContentFilter.IsActive && sender is DesignResourceDefinition && Items != null)
            {
                var source = sender as DesignResourceDefinition;
                var contentLibraryItem = Items.Where(item => item is ContentLibraryItemVM && (item as ContentLibraryItemVM).Resource == source).Select(item => item as ContentLibraryItemVM).FirstOrDefault();

                // If the drag-and-drop manager is currently carrying a List<String>, the filters
                // are reset so the item is not hidden. In every other case the filtered view is
                // only refreshed, so the item appears or disappears to match its new state.
                if (contentLibraryItem != null)
                {
                    // Drag & Drop
                    if (ServicesLocator != null
                        && ServicesLocator.HasService<IDragAndDropManager>()
                        && ServicesLocator.Resolve<IDragAndDropManager>().DraggedData is List<String>)
                    {
                        ResetFilters(contentLibraryItem);
                    }
                    else
                    {
                        RefreshFilteredView();
                    }
                }
            }
        }

        /// <summary>
        /// When the panel loses focus, every selected item is deselected. Selection-based commands
        /// such as delete, rename and insert then have nothing to act on until the user selects
        /// again.
        /// </summary>
        protected override void HandleIsFocusedChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleIsFocusedChanged(refOldValue, refNewValue);
            if (!refNewValue && Items != null && Items.Any())
            {
                foreach (var resource in Items)
                {
                    if (resource is ISelectablePanelItemVM && (resource as ISelectablePanelItemVM).IsSelected)
                    {
                        (resource as ISelectablePanelItemVM).IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Matches the controller Index set in the constructor.
        /// </summary>
        protected override int GetVisibilityMenuIndex()
        {
            return 4;
        }

        /// <summary>
        /// The library service reference is cleared before the base disposal runs.
        /// </summary>
        public override void Dispose()
        {
            m_refResourcesLibraryService = null;
            base.Dispose();
        }

        #endregion

        #region Items manipulation

        /// <summary>
        /// Decides which library resources become panel items: icon resources are left out and
        /// every other resource is shown.
        /// </summary>
        private bool ItemEvaluation(DesignResourceDefinition resource)
        {
            if (resource.IsIconResource) return false;
            return true;
        }

        /// <summary>
        /// Creates new panel item from presentation resource definition
        /// </summary>
        private IPanelItemVM CreateItemFromResource(DesignResourceDefinition resource)
        {
            // Each item receives the panel's InsertCommand and ShowItemPopupCommand as they are at
            // creation time, so all items share the same command instances.
            var citem = new ContentLibraryItemVM(ServicesLocator, resource)
            {
                InsertCommand = InsertCommand,
                ShowPopupCommand = ShowItemPopupCommand
            };
            return citem;
        }

        /// <summary>
        /// Called when an item is removed from panel items collection
        /// </summary>
        private void FinalizeRemoveItem(IPanelItemVM source)
        {
        }

        /// <summary>
        /// Entry point for both import commands. Files or folders that could not be added are
        /// reported to the user after all paths are processed. The panel itself updates through the
        /// synchronized Items collection as the service adds resources.
        /// </summary>
        private void AddNewFiles(string[] refFiles)
        {
            List<string> lstUnsupportedFiles = new List<string>();

            List<string> paths = refFiles.ToList();
            AddResourcesFromPath(paths, ref lstUnsupportedFiles);

            ManageUnsupportedFiles(lstUnsupportedFiles);
        }

        /// <summary>
        /// Returns the definitions that were added and appends the names of rejected paths to
        /// lstUnsupportedFiles. Each path is tried first as a file, then as a directory.
        /// </summary>
        private List<DesignResourceDefinition> AddResourcesFromPath(List<string> lstPath, ref List<string> lstUnsupportedFiles)
        {
            List<DesignResourceDefinition> resources = new List<DesignResourceDefinition>();
            // Extensions are compared after ToLowerInvariant, including the leading dot.
            // "Photo.JPG" is checked as ".jpg", so this list must hold lower-case dotted
            // extensions.
            List<String> supportedExtensions = m_refResourcesLibraryService.GetAllExtensions();

            foreach (var path in lstPath)
            {
                FileSystemInfo fsi = new FileInfo(path);
                if (fsi.Exists)
                {
                    var ext = fsi.Extension.ToLowerInvariant();
                    // ".psd" files are handled before the supported-extension check and can
                    // produce several resources from one file.
                    if (ext.Equals(".psd"))
                    {
                        List<DesignResourceDefinition> photoshopResources = AddPhotoshopResources(path);
                        foreach (var photoshopResource in photoshopResources)
                        {
                            if (photoshopResource != null)
                            {
                                resources.Add(photoshopResource);
                            }
                        }
                    }
                    else if (supportedExtensions.Contains(ext))
                    {
                        var resource = AddResource(path);
                        if (resource != null)
                        {
                            resources.Add(resource);
                        }
                    }
                    else
                    {
                        // Only the file name, not the full path, is reported, so the later dialogs
                        // list short names.
                        lstUnsupportedFiles.Add(fsi.Name);
                    }
                }
                else
                {
                    // A path that is not an existing file is retried as a directory. Folder
                    // imports append a trailing backslash, so they always reach this branch.
                    fsi = new DirectoryInfo(path);
                    if (fsi.Exists)
                    {
                        var resource = AddResource(path);
                        if (resource != null)
                        {
                            resources.Add(resource);
                        }
                    }
                    else
                    {
                        // A path that is neither an existing file nor an existing directory is
                        // reported as unsupported under its last name part.
                        lstUnsupportedFiles.Add(fsi.Name);
                    }
                }
            }

            return resources;
        }

        /// <summary>
        /// Adds one file or folder through the library service and returns its definition. It
        /// returns null when the service returns no model or the model has no matching definition.
        /// </summary>
        private DesignResourceDefinition AddResource(string path)
        {
            var resourceModel = m_refResourcesLibraryService.AddResource(path, "");
            if (resourceModel != null)
            {
                var resource = m_refResourcesLibraryService.GetResourceByModel(resourceModel);
                if (resource != null)
                {
                    return resource;
                }
            }
            return null;
        }

        /// <summary>
        /// Asks the service for the models made from one Photoshop file. Null models, and models
        /// without a definition, are skipped.
        /// </summary>
        private List<DesignResourceDefinition> AddPhotoshopResources(string path)
        {
            var resourceList = new List<DesignResourceDefinition>();
            List<ResourceModel> resourceModels = m_refResourcesLibraryService.AddPhotoshopResources(path);

            foreach (var resourceModel in resourceModels)
            {
                if (resourceModel != null)
                {
                    DesignResourceDefinition resource = m_refResourcesLibraryService.GetResourceByModel(resourceModel);
                    if (resource != null)
                    {
                        resourceList.Add(resource);
                    }
                }
            }
            return resourceList;
        }

        /// <summary>
        /// With one or more rejected names, two dialogs can follow. The first appears when some
        /// names end in pdf, doc, docx, ppt, pptx, xls or xlsx (any case). The second appears when
        /// at least one name does not.
        /// </summary>
        private void ManageUnsupportedFiles(List<string> lstUnsupportedFiles)
        {
            if (lstUnsupportedFiles.Count > 0)
            {
                int nbConvert = 0;
                String strMsg = "";
                foreach (String file in lstUnsupportedFiles)
                {
                    // The message lists every rejected name on its own line, including the
                    // convertible ones.
                    strMsg += "\n " + file;
                    // Special message for unsupported file types that require manual conversion to XPS (the "trick" of the XPS print won't work for already converted XPS files)
                    Regex regex = new Regex("(pdf|doc|docx|ppt|pptx|xls|xlsx)$", RegexOptions.IgnoreCase);
                    // For ["a.pdf", "b.xyz"] nbConvert ends at 1. The conversion dialog is shown,
                    // then, since 1 differs from 2, the unsupported dialog listing both names.
                    if (regex.IsMatch(file))
                    {
                        nbConvert++;
                    }
                }

                // The dialog message to warn user that he has to convert pdf, doc, docx to xps
                if (nbConvert > 0)
                {
                    // The question defaults to "No". Only the answer "Yes" tries to open the help
                    // page.
                    String strMessage = "TelveFen does not yet support automated conversion for this file format. Please convert your file manually using the XPS printer provided by your operating system. Do you want to open a web page explaining how to do this?";
                    string resultMessage = ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Manual conversion required", strMessage, "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/information.png", null,
                                                                  new MessageBoxAction { Name = "Yes" },
                                                                  new MessageBoxAction { Name = "No", IsDefaultAction = true });
                    if (resultMessage == "Yes")
                    {
                        // Open web page to explain how to convert to XPS
                        try
                        {
                            // If the page cannot be opened, the error message is logged at low
                            // priority and the import continues.
                            System.Diagnostics.Process.Start("http://support.example/kb/how-to/convert-a-pdf-or-microsoft-office-document-into-xps-format");
                        }
                        catch (Exception e)
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, e.Message, IFWLogPriority.Low);
                        }
                    }
                }

                // The dialog message to warn user that he try to import unsupported files
                // Only show a dialog message if at least one file was really unsupported, not pdf, doc, docx or one of the converted XPS
                if (nbConvert != lstUnsupportedFiles.Count)
                {
                    // Skipped when every rejected file was one of the convertible formats, so
                    // those files only get the conversion dialog.
                    ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Unsupported file format", "These files are not supported by TelveFen Composer : " + strMsg, "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", null,
                                                                   MessageBoxAction.OK);
                }
            }
        }

        /// <summary>
        /// When a drag starts with resource data and items are selected, the dragged data is
        /// widened to the resources of all selected items, so one drag carries the whole selection.
        /// Other kinds of dragged data are left untouched.
        /// </summary>
        private void OnDragStarted(object sender, IFWGenericEventArgs<object> e)
        {
            var selectedItems = SelectedItems;
            if (SelectedItems != null && SelectedItems.Any() && m_refDragAndDropManager != null)
            {
                if (m_refDragAndDropManager.DraggedData is DesignResourceDefinition || m_refDragAndDropManager.DraggedData is List<DesignResourceDefinition>)
                {
                    var resources = new List<DesignResourceDefinition>();
                    foreach (var item in selectedItems)
                    {
                        if (item is ContentLibraryItemVM && (item as ContentLibraryItemVM).Resource != null)
                        {
                            resources.Add((item as ContentLibraryItemVM).Resource);
                        }
                    }
                    if (resources.Any())
                    {
                        // Each selected item also gets the same resource list as its DraggedData,
                        // so all of them describe one shared drag.
                        m_refDragAndDropManager.SetDraggedData(resources);
                        foreach (var item in selectedItems)
                        {
                            if (item is ContentLibraryItemVM)
                            {
                                (item as ContentLibraryItemVM).DraggedData = resources;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removal of unreferenced resources is left to the library service. The panel items follow
        /// through the synchronized collection.
        /// </summary>
        private void CleanUnusedContent()
        {
            m_refResourcesLibraryService.CleanUnusedResources();
        }

        #endregion

        #region Observer methods

        /// <summary>
        /// Called when PresentationService change, needed to update the Presentation pointer
        /// </summary>
        /// <param name="refOldValue">Old viewmodel pointer from presentation service</param>
        /// <param name="refNewValue">New viewmodel pointer from presentation service</param>
        protected virtual void HandlePresentationServiceChanged(IPresentationService refOldValue, IPresentationService refNewValue)
        {
            // unregister from previous presentation service
            if (refOldValue != null)
            {
                // The model is cleared before unsubscribing, so no model from the old service
                // remains once it is detached.
                PresentationModel = null;
                refOldValue.DeserializedEvent -= OnPresentationDeserializedEvent;
            }

            // registers to new presentation service
            if (refNewValue != null)
            {
                // The model is read before subscribing. Later presentation loads reach the panel
                // through OnPresentationDeserializedEvent.
                PresentationModel = refNewValue.PresentationModel;
                refNewValue.DeserializedEvent += OnPresentationDeserializedEvent;
            }
        }

        /// <summary>
        /// Called when PresentationModel change
        /// </summary>
        /// <param name="refOldValue">Old viewmodel pointer</param>
        /// <param name="refNewValue">New viewmodel pointer</param>
        protected virtual void HandlePresentationModelChanged(PresentationModel refOldValue, PresentationModel refNewValue)
        {
        }

        /// <summary>
        /// After a presentation is deserialized, the model reference is refreshed first, because
        /// the filter restore reads PresentationModel.ComposerExtensions. Sorting is restored
        /// afterwards from plugin settings.
        /// </summary>
        protected void OnPresentationDeserializedEvent(object sender, System.EventArgs e)
        {
            // Update the presentation model pointer
            PresentationModel = PresentationService.PresentationModel;
            InitializeFiltersFromModel();
            InitializeSortingFromSettings();
        }
        #endregion

        #region Options Popup
        /// <summary>
        /// Makes sure the given item is visible. If any active filter rejects it, "Show all
        /// content" is switched on. For example, with "Show images" active, an added audio item
        /// fails that filter and the reset happens.
        /// </summary>
        private void ResetFilters(ContentLibraryItemVM refContentLibraryItem)
        {
            if (refContentLibraryItem != null)
            {
                var atLeastOneFilterMethodResult = false;

                // Test with filter modes actives
                var panelFilterModes = FilterModes.Where(x => x.IsActive).ToList();
                foreach (var panel in panelFilterModes)
                {
                    if (!panel.FilterMethod(refContentLibraryItem))
                        atLeastOneFilterMethodResult = true;
                }

                if (atLeastOneFilterMethodResult)
                {
                    // Reset filters
                    string strShowAllContentHeader = m_mapFilterToFamily.FirstOrDefault(x => x.Value == "None").Key;
                    if (!string.IsNullOrEmpty(strShowAllContentHeader))
                    {
                        var allFilterMode = FilterModes.Where(x => x.Header == strShowAllContentHeader).FirstOrDefault();
                        if (allFilterMode != null)
                        {
                            allFilterMode.IsActive = true;
                        }
                    }
                }
            }
        }
        #endregion

        #region saving user data

        /// <summary>
        /// Writes plugin settings to storage. A failure is logged with its stack trace, and the
        /// in-memory values stay as they are.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                PluginSettings.Default.Save();
            }
            catch (Exception ex)
            {
                Logger.Error("An error has occured while trying save default settings" + ex.StackTrace);
            }
        }

        #endregion

        #endregion

        #region Commands management

        /// <summary>
        /// Insert needs the last selected item to be a content item with a non-blank name that
        /// still has a non-blank base name. ".png" reduces to an empty name and is refused. The
        /// resource status must also be Available.
        /// </summary>
        private bool CanExecuteInsertCommand(object param)
        {
            var citem = SelectedItems.LastOrDefault() as ContentLibraryItemVM;
            if (citem != null
                && !string.IsNullOrWhiteSpace(citem.Name))
            {
                string objEle = Path.GetFileNameWithoutExtension(citem.Name);
                if (!string.IsNullOrWhiteSpace(objEle)
                    && citem.Resource.Status == ResourceDefinitionStatus.Available)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Importing needs a registered presentation service with a loaded presentation model.
        /// Otherwise the menu entry and shortcut stay disabled.
        /// </summary>
        protected bool CanExecuteAddResourceCommand(object objArguments)
        {
            if (ServicesLocator == null)
                return false;

            if (!ServicesLocator.HasService<IPresentationService>())
                return false;

            return ServicesLocator.Resolve<IPresentationService>().PresentationModel != null;
        }

        /// <summary>
        /// Same condition as for importing files.
        /// </summary>
        protected bool CanExecuteAddFolderResourceCommand(object objArguments)
        {
            if (ServicesLocator == null)
                return false;

            if (!ServicesLocator.HasService<IPresentationService>())
                return false;

            return ServicesLocator.Resolve<IPresentationService>().PresentationModel != null;
        }

        #region Insert command

        /// <summary>
        /// Inserts the last selected resource into the scene as one undoable action. Recording is
        /// stopped at the end even when no content item was selected.
        /// </summary>
        private void ExecuteInsertCommand(object param)
        {
            UndoHelper.TryStartActionRecording(ServicesLocator, "Insert resource", null, false);
            // Insert the last selected resource into the scene

            var citem = SelectedItems.LastOrDefault() as ContentLibraryItemVM;

            if (citem != null)
            {
                AbstractModel modelToCopy = null;
                var selectionService = ServicesLocator.Resolve<ISelectionService>();
                var presentationService = ServicesLocator.Resolve<IPresentationService>();

                // Copy the model of first selected item to insert design element in a complete extra structure if needed
                var copyPasteService = ServicesLocator.Resolve<ICopyPasteService>();
                // The copy/paste service builds a composite root from the current scene selection
                // under the "CLib_ExReInCo" reference. Its model becomes the insertion target, and
                // the reference is removed right after.
                DesignLocalCompositeVM refRoot = copyPasteService.GetCompositeRootForTreeManipulations(selectionService.Selection.ToList(), "CLib_ExReInCo", false);
                if (refRoot != null)
                {
                    modelToCopy = refRoot.GetModel();
                    refRoot.RemoveReference("CLib_ExReInCo");
                }

                // The resource name loses its extension and every '%' sign, so "50%off.png" is
                // inserted as "50off".
                String name = System.IO.Path.GetFileNameWithoutExtension(citem.Resource.Name);
                if (name != null)
                {
                    name = name.Replace("%", "");
                }

                ContainableVisualModel model = null;

                // Folder resources are added to the currently selected space, while other
                // resources go into the copied model. That model can be null when no composite
                // root was obtained.
                if (citem.Resource.Family.Name == "Directory")
                {
                    model = presentationService.AddAssetFromResource(selectionService.GetSelectedSpace(), citem.Resource.Model, name, true, -1);
                }
                else
                {
                    model = presentationService.AddAssetFromResource(modelToCopy, citem.Resource.Model, name, true, -1);
                }

                // Select newly inserted design element
                if (model != null)
                {
                    // The new element is selected so the user can act on it at once.
                    selectionService.Select(model, true);
                }

                // the filter must be refreshed since the resource is now in use
                if (m_refUnusedContentFilter.IsActive)
                {
                    RefreshFilteredView();
                }
            }
            UndoHelper.TryStopActionRecording(ServicesLocator, null);
        }

        #endregion

        #region Add resource command

        /// <summary>
        /// Opens a multi-select file dialog filtered by every extension the library service
        /// supports. Cancelling does nothing. On OK the files are imported as one undoable action
        /// and the panel is made visible.
        /// </summary>
        protected void ExecuteAddResourceCommand(object objArguments)
        {
            OpenFileDialogSettings settings = new OpenFileDialogSettings()
            {
                Filters = m_refResourcesLibraryService.GetAllFiltersWithDescription(),
                Title = "Add Content",
                Multiselection = true,
                RestoreDirectory = true,
                CheckFileExists = true,
                CheckPathExists = true
            };

            var dialogService = ServicesLocator.Resolve<IDialogService>();
            if (dialogService.ShowOpenFileDialog(settings) == DialogResult.OK)
            {
                UndoHelper.TryStartActionRecording(ServicesLocator, "Add resource", null, false);
                AddNewFiles(settings.FileNames);
                UndoHelper.TryStopActionRecording(ServicesLocator, null);
                IsVisible = true;  // Display content library panel
            }
        }

        /// <summary>
        /// Opens a folder browser and imports the chosen folder as one resource, as one undoable
        /// action, then makes the panel visible.
        /// </summary>
        protected void ExecuteAddFolderResourceCommand(object objArguments)
        {
            var dialogService = ServicesLocator.Resolve<IDialogService>();
            var settings = dialogService.ShowFolderBrowserDialog("Folder", "", false);

            if (settings.Result == DialogResult.OK)
            {
                var folderName = System.IO.Path.GetFileName(settings.SelectedPath);

                // A selected path ending in ".assets" yields ".assets" here and is refused with a
                // warning. The check runs before recording starts, so no empty undo action is left
                // behind.
                if (folderName.StartsWith("."))
                {
                    dialogService.ShowMessageBox("Warning - Invalid folder name",
                        "A folder cannot be used as a resource if its name starts with a '.'.\nPlease rename your folder and try again.",
                        "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                        null,
                        MessageBoxAction.OK);
                    return;
                }

                UndoHelper.TryStartActionRecording(ServicesLocator, "Add folder resource", null, false);

                // The trailing backslash makes the FileInfo check in AddResourcesFromPath fail, so
                // the path is handled as a directory.
                AddNewFiles(new[] { settings.SelectedPath + "\\" });

                UndoHelper.TryStopActionRecording(ServicesLocator, null);
                IsVisible = true;  // Display content library panel
            }
        }
        #endregion

        #region Delete selected items  command

        /// <summary>
        /// Delete is enabled only while the panel has focus and something is selected, which keeps
        /// the Delete and Backspace shortcuts from acting elsewhere.
        /// </summary>
        private bool CanExecuteDeleteSelectedItemsCommand(object o)
        {
            if (IsFocused && SelectedItems.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the selected items' resources from the library as one undoable action, asking
        /// for confirmation first when any of them is referenced.
        /// </summary>
        private void ExecuteDeleteSelectedItemsCommand(object o)
        {
            UndoHelper.TryStartActionRecording(ServicesLocator, "Remove resource", null, false);

            // The selection is copied to a list, because SelectedItems is changed inside the
            // removal loop below.
            List<ContentLibraryItemVM> itemsToBeRemoved = SelectedItems.OfType<ContentLibraryItemVM>().ToList();
            // This query is lazy. Count, Select and First each re-run it, and all of them run
            // before any resource is removed.
            var resourcesReferenced = itemsToBeRemoved.Where(item => item.Resource.IsReferenced);
            int countReferenced = resourcesReferenced.Count();
            // More than one referenced resource gives a dialog listing their item names; exactly
            // one gives a dialog naming its resource. "No" is the default, and any other answer
            // goes on with the deletion.
            if (countReferenced > 1)
            {
                string resourcesNames = string.Join(", ", resourcesReferenced.Select(x => x.Name).ToArray());
                var result = ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Confirmation", "These resources are already used: \n" + resourcesNames + "\n\n Are you sure you want to remove it ?", "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/question.png", null,
                     new MessageBoxAction { Name = "Yes" },
                     new MessageBoxAction { Name = "No", IsDefaultAction = true });

                // This return happens after recording has started, so recording is stopped
                // before leaving.
                if (result == "No")
                {
                    UndoHelper.TryStopActionRecording(ServicesLocator, null);
                    return;
                }
            }
            else if (countReferenced > 0)
            {
                var result = ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Confirmation", "'" + resourcesReferenced.First().Resource.Name + "' is already used.\n\n Are you sure you want to remove it ?", "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/question.png", null,
                     new MessageBoxAction { Name = "Yes" },
                     new MessageBoxAction { Name = "No", IsDefaultAction = true });
                if (result == "No")
                {
                    UndoHelper.TryStopActionRecording(ServicesLocator, null);
                    return;
                }
            }
            // Each resource is removed from the library service, and its item is taken out of the
            // selection.
            foreach (var resource in itemsToBeRemoved)
            {
                m_refResourcesLibraryService.RemoveResource(resource.Resource);
                SelectedItems.Remove(resource);
            }

            UndoHelper.TryStopActionRecording(ServicesLocator, null);
        }

        #endregion

        #region Rename item command

        /// <summary>
        /// Renaming is allowed under the same conditions as insertion: a last-selected content item
        /// with a non-blank base name and an Available resource.
        /// </summary>
        private bool CanExecuteRenameItemCommand(object o)
        {
            var citem = SelectedItems.LastOrDefault() as ContentLibraryItemVM;
            if (citem != null
                && !string.IsNullOrWhiteSpace(citem.Name))
            {
                string objEle = Path.GetFileNameWithoutExtension(citem.Name);
                if (!string.IsNullOrWhiteSpace(objEle)
                    && citem.Resource.Status == ResourceDefinitionStatus.Available)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Renaming is inline: setting IsRenaming on the last selected item hands the edit to that
        /// item.
        /// </summary>
        private void ExecuteRenameItemCommand(object o)
        {
            var citem = SelectedItems.LastOrDefault() as ContentLibraryItemVM;
            if (citem != null)
            {
                citem.IsRenaming = true;
            }
        }

        #endregion

        #region Replace command

        /// <summary>
        /// Replacement is always enabled; ExecuteReplaceResourceCommand decides whether there is
        /// anything to do.
        /// </summary>
        private bool CanExecuteReplcaeResourceCommand(object o)
        {
            return true;
        }

        /// <summary>
        /// Swaps the file or folder behind one resource. The undo manager is disabled for the whole
        /// method, so the replacement creates no undo entry, and it is enabled again at the end.
        /// </summary>
        private void ExecuteReplaceResourceCommand(object param)
        {
            UndoHelper.DisableUndoManager(ServicesLocator);
            var dialogService = ServicesLocator.Resolve<IDialogService>();

            ContentLibraryItemVM item = null;

            // The parameter is either a popup menu entry carrying the item as CommandParameter, or
            // the item itself. Any other value leaves item null, and only the undo manager is
            // toggled.
            if (param is PopUpMenuItemInfos)
            {
                var popUpMenuItem = param as PopUpMenuItemInfos;
                item = popUpMenuItem.CommandParameter as ContentLibraryItemVM;
            }
            else if (param is ContentLibraryItemVM)
            {
                item = param as ContentLibraryItemVM;
            }
            if (item != null)
            {
                // The selection is narrowed to the target item, so later selection-based commands
                // act on it.
                ClearSelection();
                item.IsSelected = true;
                if (item.Resource != null && m_refResourcesLibraryService != null && dialogService != null)
                {
                    string ext = item.Resource.GetExtension();
                    // A resource whose extension is reported as "Error" is skipped without a
                    // dialog.
                    if (ext != "Error")
                    {
                        string filter = m_refResourcesLibraryService.GetFiltersWithDescriptionForExtension(ext);

                        // Non-folder resources with an extension get a single-file dialog limited
                        // to filters for that extension. Folders, and resources without an
                        // extension, get a folder browser instead.
                        if (item.Resource.SourceType != ResourceDefinitionType.Directory && ext != null)
                        {
                            OpenFileDialogSettings settings = new OpenFileDialogSettings()
                            {
                                Filters = filter,
                                Title = "Replace resource",
                                Multiselection = false,
                                RestoreDirectory = true,
                                CheckFileExists = true,
                                CheckPathExists = true
                            };

                            if (dialogService.ShowOpenFileDialog(settings) == DialogResult.OK)
                            {
                                // The resource's URI is replaced in place. The view is then
                                // refreshed, and the item is selected again.
                                item.Resource.ReplaceUri(settings.FileName);
                                RefreshFilteredView();
                                item.IsSelected = true;

                            }
                        }
                        else
                        {
                            var settings = dialogService.ShowFolderBrowserDialog("Folder", "", false);

                            if (settings.Result == DialogResult.OK && item != null)
                            {
                                // A trailing backslash is appended to the folder path, as in the
                                // folder import.
                                string path = settings.SelectedPath + "\\";
                                item.Resource.ReplaceUri(path);
                                RefreshFilteredView();
                                item.IsSelected = true;

                            }
                        }
                    }

                }
            }
            UndoHelper.EnableUndoManager(ServicesLocator);
        }
        #endregion

        #region Show Item Popup Command

        /// <summary>
        /// Builds and shows the context menu for one item. The clicked item becomes the only
        /// selection first, because Insert, Delete and Rename act on SelectedItems rather than on
        /// the parameter.
        /// </summary>
        private void ExecuteShowItemPopupCommand(object param)
        {
            ContentLibraryItemVM citem = param as ContentLibraryItemVM;
            if (citem != null)
            {
                ClearSelection();
                citem.IsSelected = true;

                IPopUpMenuService popupService = ServicesLocator.Resolve<IPopUpMenuService>();
                // Clearing the menu removes the entries left from the previous popup.
                popupService.ClearMenuItems();

                var insertAction = new PopUpMenuItemInfos
                {
                    Header = "Insert in Scene",
                    IndexInMenu = 0,
                    Commands = { InsertCommand }
                };
                popupService.AddMenuItem(insertAction);

                // Only the replace entry carries the item explicitly, as CommandParameter;
                // ExecuteReplaceResourceCommand unpacks it.
                var replaceAction = new PopUpMenuItemInfos
                {
                    Header = "Replace with...",
                    CommandParameter = citem,
                    IndexInMenu = 1,
                    Commands = { ReplaceResourceCommand }
                };
                popupService.AddMenuItem(replaceAction);

                var separator = new PopUpMenuItemInfos
                {
                    IsSeparator = true,
                    IndexInMenu = 2,
                };
                popupService.AddMenuItem(separator);
                // The Delete and F2 keys shown here are only menu hints; the actual shortcuts are
                // registered in Load.
                var deleteAction = new PopUpMenuItemInfos
                {
                    Header = "Delete",
                    IndexInMenu = 3,
                    Commands = { DeleteSelectedItemsCommand },
                    InputKey = Key.Delete,
                    InputModifierKeys = ModifierKeys.None
                };
                popupService.AddMenuItem(deleteAction);

                var renameItem = new PopUpMenuItemInfos
                {
                    Header = "Rename",
                    IndexInMenu = 4,
                    Commands = { RenameItemCommand },
                    InputKey = Key.F2,
                    InputModifierKeys = ModifierKeys.None
                };
                popupService.AddMenuItem(renameItem);
                // The five entries are ordered by IndexInMenu 0 to 4: insert, replace, a
                // separator, delete and rename.
                popupService.ShowPopUpMenu();
            }
        }

        #endregion

        #region Delete Unused Content

        /// <summary>
        /// Enabled only when Items exists and at least one content item's resource is not
        /// referenced.
        /// </summary>
        private bool CanExecuteDeleteUnusedContentCommand(object o)
        {
            if (Items == null)
            {
                return false;
            }
            else
            {
                var contentLibraryItem = (from item in Items
                                          where item is ContentLibraryItemVM
                                             && !(item as ContentLibraryItemVM).Resource.IsReferenced
                                          select item as ContentLibraryItemVM);

                if (!contentLibraryItem.Any())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Asks before deleting; "No" is the default. Only the "Yes" action runs
        /// CleanUnusedContent, and no undo recording is started for it.
        /// </summary>
        private void ExecuteDeleteUnusedContentCommand(object o)
        {
            ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Delete unused content", "Unused content will be deleted. Are you sure?", "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/question.png", null,
                 new MessageBoxAction { Name = "Yes", Action = () => { CleanUnusedContent(); return true; } },
                 new MessageBoxAction { Name = "No", IsDefaultAction = true });
        }

        #endregion

        #region Select all items

        /// <summary>
        /// Selects every content item in Items, including items hidden by the active filters.
        /// </summary>
        private void ExecuteSelectAllCommand(object o)
        {
            var items = from item in Items
                        where item is ContentLibraryItemVM
                        select item as ContentLibraryItemVM;

            if (items != null)
            {
                foreach (var item in items)
                {
                    item.IsSelected = true;
                }
            }
        }

        #endregion

        #endregion
    }
}

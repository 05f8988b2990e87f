/*
 * Runs the editing workspace of the composer: creating or opening a project, saving it in place or
 * to a new location, publishing it, closing it with save and publish prompts, and keeping a signed
 * recovery copy on a one-minute timer. ExecuteState picks a flow from the runtime type of
 * Arguments, and the close and exit hooks pass through PrepareForClose and then CloseProject. The
 * flows share Context (ProjectFileName, IsProjectModified, IsProjectReadOnly, IsProjectPlayOnly),
 * the presentation service and a few private flags. Initialize must run before the save, backup
 * and undo paths, because it resolves the presentation service and creates the auto-save timer.
 */
using LandeRa;
using SellaNex.Base.Deferring;
using SellaNex.Common;
using SellaNex.Composer.Common.Dialogs;
using SellaNex.Composer.Common.Helpers;
using SellaNex.Composer.Common.States.Arguments;
using SellaNex.Composer.Common.Workspace;
using SellaNex.Composer.Common.Workspace.States;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Contracts;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.Services;
using SellaNex.Composer.Utilities;
using SellaNex.Controls.Common.Media;
using SellaNex.Cryptography;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.Licensing;
using SellaNex.Monitoring;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Network;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Helpers;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Xml;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Schema;

namespace SellaNex.Composer.Common.States
{
    /// <summary>
    /// A ComposerState whose commands and child objects are exposed as bindable properties. Each
    /// property setter runs the same steps: a virtual Validate check, the assignment, a virtual
    /// Handle hook, NotifyPropertyChanged, and then a typed changed event that carries both the old
    /// and the new value.
    /// </summary>
    public class WorkspaceState : ComposerState
    {
        #region members

        /// <summary>
        /// Gate for ShowExceptionDialog. It is false only while one queued error callback is inside
        /// its ShowMessageBox call, so another queued error callback that runs during that call
        /// shows nothing.
        /// </summary>
        private bool m_bCanShowErrorDialog = true;

        /// <summary>
        /// Resolved in Initialize and cleared in Dispose. Many methods dereference it without a
        /// null check, so they rely on Initialize having run and Dispose not yet having run.
        /// </summary>
        private IPresentationService m_refPresentationService;

        /// <summary>
        /// Written only through the WorkspaceManager property, which keeps AddReference and
        /// RemoveReference calls paired on the old and new managers.
        /// </summary>
        protected WorkspaceLayoutManager m_refWorkspaceManager;

        /// <summary>
        /// Non-null while a save-as dialog is in use. Assigning a new instance through SaveAsDialog
        /// shows it, and assigning null detaches the submit and cancel handlers.
        /// </summary>
        protected SaveAsDialogVM m_refSaveAsDialog;

        /// <summary>
        /// These command fields are filled by the constructor through their properties. Save,
        /// SaveAs, Close and Publish can execute only while Context names a project file (see
        /// IsAnyXPOpened).
        /// </summary>
        protected IFWDelegateCommand m_refSaveCommand;
        protected IFWDelegateCommand m_refSaveAsCommand;
        protected IFWDelegateCommand m_refCloseCommand;
        protected IFWDelegateCommand m_refPublishCommand;
        protected IFWDelegateCommand m_refManageXPCommand;
        protected IFWDelegateCommand m_refUndoCommand;
        protected IFWDelegateCommand m_refRedoCommand;

        private bool m_bProjectSettingsExiting;
        /// <summary>
        /// Set to true by CloseProject while it clears the presentation, so
        /// OnPresentationModelModified ignores changes made during that teardown instead of marking
        /// the project modified.
        /// </summary>
        private bool m_bIgnoreExperienceModification;

        #endregion members

        /// <summary>
        /// Adds the Edit menu entries for clipboard, grouping, alignment, distribution and property
        /// painting. It does nothing unless an ICopyPasteService is registered. The IndexInMenu
        /// values order the entries: 101 to 105, then 201, 301 to 302, 401 to 402 and 501 to 502.
        /// Undo and Redo sit at 1 and 2 from InitializeUndoRedoMenuItems.
        /// </summary>
        protected void InitializeCopyPasteMenuItems()
        {
            if (ServicesLocator.HasService<ICopyPasteService>())
            {
                IMainMenuService menuService = ServicesLocator.Resolve<IMainMenuService>();
                // These three services are resolved without their own HasService checks, so
                // registering ICopyPasteService is taken to mean the menu, painter and shortcut
                // services are registered too.
                ICopyPainterService cpPainterService = ServicesLocator.Resolve<ICopyPainterService>();
                ICopyPasteService copyPasteService = ServicesLocator.Resolve<ICopyPasteService>();
                IKeyShortCutService keyShortcutService = ServicesLocator.Resolve<IKeyShortCutService>();

                // One variable is reused for each top-level item; each value is passed to
                // AddMenuItem before it is replaced.
                MainMenuItemInfos mainMenuItem = null;

                // Unlike the alignment, distribution and property items below, the token items get
                // no command added here. They carry UseShortcutAsCommand instead, so how they fire
                // depends on how the menu service handles that flag and the key pair.
                mainMenuItem = new MainMenuItemInfos
                {
                    Token = "COPY",
                    Header = "Copy",
                    InputKey = Key.C,
                    InputModifierKeys = ModifierKeys.Control,
                    MenuCategory = MainMenuItemInfos.MenuCategories.EditMenu,
                    IndexInMenu = 101,
                    UseShortcutAsCommand = true
                };
                menuService.AddMenuItem(mainMenuItem);

                mainMenuItem = new MainMenuItemInfos
                {
                    Token = "CUT",
                    Header = "Cut",
                    InputKey = Key.X,
                    InputModifierKeys = ModifierKeys.Control,
                    MenuCategory = MainMenuItemInfos.MenuCategories.EditMenu,
                    IndexInMenu = 102,
                    UseShortcutAsCommand = true
                };
                menuService.AddMenuItem(mainMenuItem);

                mainMenuItem = new MainMenuItemInfos
                {
                    Token = "PASTE",
                    Header = "Paste",
                    InputKey = Key.V,
                    InputModifierKeys = ModifierKeys.Control,
                    MenuCategory = MainMenuItemInfos.MenuCategories.EditMenu,
                    IndexInMenu = 103,
                    UseShortcutAsCommand = true
                };
                menuService.AddMenuItem(mainMenuItem);

                mainMenuItem = new MainMenuItemInfos
                {
                    Token = "DUPLICATE",
                    Header = "Duplicate",
                    InputKey = Key.D,
                    InputModifierKeys = ModifierKeys.Control,
                    MenuCategory = MainMenuItemInfos.MenuCategories.EditMenu,
                    IndexInMenu = 104,
                    UseShortcutAsCommand = true
                };
                menuService.AddMenuItem(mainMenuItem);

                // Delete is the one item with ModifierKeys.None, so the bare Delete key is its
                // shortcut.
                mainMenuItem = new MainMenuItemInfos
                {
                    Token = "DELETE",
                    Header = "Delete",
                    InputKey = Key.Delete,
                    InputModifierKeys = ModifierKeys.None,
                    MenuCategory = MainMenuItemInfos.MenuCategories.EditMenu,
                    IndexInMenu = 105,
                    UseShortcutAsCommand = true
                };
                menuService.AddMenuItem(mainMenuItem);

                mainMenuItem = new MainMenuItemInfos
                {
                    Token = "SELECTALL",
                    Header = "Select all",
                    InputKey = Key.A,
                    InputModifierKeys = ModifierKeys.Control,
                    MenuCategory = MainMenuItemInfos.MenuCategories.EditMenu,
                    IndexInMenu = 201,
                    UseShortcutAsCommand = true
                };
                menuService.AddMenuItem(mainMenuItem);

                mainMenuItem = new MainMenuItemInfos
                {
                    Token = "GROUP",
                    Header = "Add into Group",
                    InputKey = Key.G,
                    InputModifierKeys = ModifierKeys.Control,
                    MenuCategory = MainMenuItemInfos.MenuCategories.EditMenu,
                    IndexInMenu = 301,
                    UseShortcutAsCommand = true
                };
                menuService.AddMenuItem(mainMenuItem);

                // GROUP and UNGROUP share Key.G; only the added Shift modifier tells Ctrl+Shift+G
                // apart from Ctrl+G.
                mainMenuItem = new MainMenuItemInfos
                {
                    Token = "UNGROUP",
                    Header = "Ungroup",
                    InputKey = Key.G,
                    InputModifierKeys = ModifierKeys.Shift | ModifierKeys.Control,
                    MenuCategory = MainMenuItemInfos.MenuCategories.EditMenu,
                    IndexInMenu = 302,
                    UseShortcutAsCommand = true
                };
                menuService.AddMenuItem(mainMenuItem);

                // Alignment
                MainMenuItemInfos alignmentItem = new MainMenuItemInfos
                {
                    MenuCategory = MainMenuItemInfos.MenuCategories.EditMenu,
                    Header = "Alignment",
                    IsSeparator = false,
                    IndexInMenu = 401
                };

                {
                    // Inside the submenu, IndexInMenu counts from 0 again. Each alignment entry is
                    // bound directly to one copyPasteService command rather than to a shortcut.
                    MainMenuItemInfos subMenuItem = new MainMenuItemInfos { Header = "Align left", IndexInMenu = 0 };
                    subMenuItem.Commands.Add(copyPasteService.AlignLeft);
                    alignmentItem.Items.Add(subMenuItem);

                    subMenuItem = new MainMenuItemInfos { Header = "Align center", IndexInMenu = 1 };
                    subMenuItem.Commands.Add(copyPasteService.AlignCenter);
                    alignmentItem.Items.Add(subMenuItem);

                    subMenuItem = new MainMenuItemInfos { Header = "Align right", IndexInMenu = 2 };
                    subMenuItem.Commands.Add(copyPasteService.AlignRight);
                    alignmentItem.Items.Add(subMenuItem);

                    // Separator
                    subMenuItem = new MainMenuItemInfos { IsSeparator = true, IndexInMenu = 3 };
                    // The separator at index 3 splits the three horizontal alignments (0 to 2)
                    // from the three vertical ones (4 to 6).
                    alignmentItem.Items.Add(subMenuItem);

                    subMenuItem = new MainMenuItemInfos { Header = "Align top", IndexInMenu = 4 };
                    subMenuItem.Commands.Add(copyPasteService.AlignTop);
                    alignmentItem.Items.Add(subMenuItem);

                    subMenuItem = new MainMenuItemInfos { Header = "Align middle", IndexInMenu = 5 };
                    subMenuItem.Commands.Add(copyPasteService.AlignMiddle);
                    alignmentItem.Items.Add(subMenuItem);

                    subMenuItem = new MainMenuItemInfos { Header = "Align bottom", IndexInMenu = 6 };
                    subMenuItem.Commands.Add(copyPasteService.AlignBottom);
                    alignmentItem.Items.Add(subMenuItem);
                }

                // The parent is added only after all of its sub-items are attached, so the menu
                // service receives the complete submenu in one call.
                menuService.AddMenuItem(alignmentItem);

                // Distribution
                MainMenuItemInfos distributionItem = new MainMenuItemInfos
                {
                    MenuCategory = MainMenuItemInfos.MenuCategories.EditMenu,
                    Header = "Distribution",
                    IsSeparator = false,
                    IndexInMenu = 402
                };

                {
                    // Same layout as Alignment: the separator at index 2 divides the two
                    // center-spreading commands from the two spacing commands.
                    MainMenuItemInfos subMenuItem = new MainMenuItemInfos { Header = "Distribute center horizontally", IndexInMenu = 0 };
                    subMenuItem.Commands.Add(copyPasteService.HorizontalSpreadCenters);
                    distributionItem.Items.Add(subMenuItem);

                    subMenuItem = new MainMenuItemInfos { Header = "Distribute middle vertically", IndexInMenu = 1 };
                    subMenuItem.Commands.Add(copyPasteService.VerticalSpreadCenters);
                    distributionItem.Items.Add(subMenuItem);

                    // Separator
                    subMenuItem = new MainMenuItemInfos { IsSeparator = true, IndexInMenu = 2 };
                    distributionItem.Items.Add(subMenuItem);

                    subMenuItem = new MainMenuItemInfos { Header = "Distribute spacing horizontally", IndexInMenu = 3 };
                    subMenuItem.Commands.Add(copyPasteService.HorizontalSpreadSpacings);
                    distributionItem.Items.Add(subMenuItem);

                    subMenuItem = new MainMenuItemInfos { Header = "Distribute spacing vertically", IndexInMenu = 4 };
                    subMenuItem.Commands.Add(copyPasteService.VerticalSpreadSpacings);
                    distributionItem.Items.Add(subMenuItem);
                }

                menuService.AddMenuItem(distributionItem);

                // AutoRegisterShortcut is set on the two property-painter items, while the token
                // items above rely on UseShortcutAsCommand instead.
                mainMenuItem = new MainMenuItemInfos
                {
                    Token = "COPY PROPERTIES",
                    Header = "Copy properties",
                    InputKey = Key.C,
                    InputModifierKeys = ModifierKeys.Control | ModifierKeys.Shift,
                    AutoRegisterShortcut = true,
                    MenuCategory = MainMenuItemInfos.MenuCategories.EditMenu,
                    IndexInMenu = 501
                };
                // The painter's CopyProperties command is attached both to this menu entry and, at
                // the end of the method, to the Ctrl+Shift+C key binding.
                mainMenuItem.Commands.Add(cpPainterService.CopyProperties);
                menuService.AddMenuItem(mainMenuItem);

                mainMenuItem = new MainMenuItemInfos
                {
                    Token = "PASTE PROPERTIES",
                    Header = "Paste properties",
                    InputKey = Key.V,
                    InputModifierKeys = ModifierKeys.Control | ModifierKeys.Shift,
                    AutoRegisterShortcut = true,
                    MenuCategory = MainMenuItemInfos.MenuCategories.EditMenu,
                    IndexInMenu = 502
                };
                mainMenuItem.Commands.Add(cpPainterService.PasteProperties);
                menuService.AddMenuItem(mainMenuItem);

                // Binds Ctrl+Shift+C and Ctrl+Shift+V straight to the painter commands through the
                // shortcut service. The Shift modifier keeps them apart from the plain Ctrl+C and
                // Ctrl+V copy and paste items.
                keyShortcutService.RegisterKey(Key.C, ModifierKeys.Control | ModifierKeys.Shift, cpPainterService.CopyProperties);
                keyShortcutService.RegisterKey(Key.V, ModifierKeys.Control | ModifierKeys.Shift, cpPainterService.PasteProperties);
            }
        }

        #region properties

        /// <summary>
        /// The layout manager for the workspace views. ExecuteState, ExitOverride and IdleOverride
        /// move it between its Loading, Normal, Closed and Idle states, and IsWorkspaceLoaded reads
        /// its current state.
        /// </summary>
        public WorkspaceLayoutManager WorkspaceManager
        {
            get
            {
                return m_refWorkspaceManager;
            }
            set
            {
                // The old value is captured before assignment so that the Handle hook and the
                // changed event can both see which manager was replaced.
                var refOldValue = m_refWorkspaceManager;

                // With the default Validate, assigning the manager that is already set is a no-op:
                // no reference-count change, no notification and no event.
                if (ValidateWorkspaceManagerChange(refOldValue, value))
                {
                    m_refWorkspaceManager = value;
                    // Handle runs before the notification and the event, so reference counts are
                    // already updated when listeners react.
                    HandleWorkspaceManagerChanged(refOldValue, m_refWorkspaceManager);
                    NotifyPropertyChanged("WorkspaceManager");
                    RaiseWorkspaceManagerChanged(refOldValue, m_refWorkspaceManager);
                }
            }
        }

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<WorkspaceLayoutManager> WorkspaceManagerChanged;

        /// <summary>
        /// Copying the delegate to a local first means a handler that unsubscribes between the null
        /// check and the call cannot cause a null invocation.
        /// </summary>
        protected void RaiseWorkspaceManagerChanged(WorkspaceLayoutManager refOldValue, WorkspaceLayoutManager refNewValue)
        {
            SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<WorkspaceLayoutManager> objEvent = WorkspaceManagerChanged;
            if (objEvent != null)
            {
                objEvent(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<WorkspaceLayoutManager>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Returns true when the requested manager differs from the current one. Overrides can add
        /// rules or veto the change entirely.
        /// </summary>
        protected virtual bool ValidateWorkspaceManagerChange(WorkspaceLayoutManager refOldValue, WorkspaceLayoutManager refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Reference counting: the replaced manager loses this state's reference and the new one
        /// gains it. Dispose sets the property to null, and that runs this same release path.
        /// </summary>
        protected virtual void HandleWorkspaceManagerChanged(WorkspaceLayoutManager refOldValue, WorkspaceLayoutManager refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference();
            }
        }

        #region SaveAsDialog

        /// <summary>
        /// Assigning a non-null dialog here shows it at once (see HandleSaveAsDialogChanged). The
        /// submit and cancel handlers set it back to null when they finish.
        /// </summary>
        public SaveAsDialogVM SaveAsDialog
        {
            get
            {
                return m_refSaveAsDialog;
            }
            set
            {
                var refOldValue = m_refSaveAsDialog;

                if (ValidateSaveAsDialogChange(refOldValue, value))
                {
                    m_refSaveAsDialog = value;
                    HandleSaveAsDialogChanged(refOldValue, m_refSaveAsDialog);
                    NotifyPropertyChanged("SaveAsDialog");
                    RaiseSaveAsDialogChanged(refOldValue, m_refSaveAsDialog);
                }
            }
        }


        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SaveAsDialogVM> SaveAsDialogChanged;

        protected void RaiseSaveAsDialogChanged(SaveAsDialogVM refOldValue, SaveAsDialogVM refNewValue)
        {
            SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SaveAsDialogVM> objEvent = SaveAsDialogChanged;
            if (objEvent != null)
            {
                objEvent(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SaveAsDialogVM>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateSaveAsDialogChange(SaveAsDialogVM refOldValue, SaveAsDialogVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// The old dialog's handlers are detached before the new dialog's handlers are attached, so
        /// a replaced dialog can no longer call OnSaveAsSubmited or OnSaveAsCancelled.
        /// </summary>
        protected virtual void HandleSaveAsDialogChanged(SaveAsDialogVM refOldValue, SaveAsDialogVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.CancelEvent -= this.OnSaveAsCancelled;
                refOldValue.SubmitEvent -= this.OnSaveAsSubmited;
            }

            if (refNewValue != null)
            {
                // Subscriptions are made before ShowDialog, so both handlers are already in place
                // for whatever the dialog raises once it is shown.
                refNewValue.CancelEvent += this.OnSaveAsCancelled;
                refNewValue.SubmitEvent += this.OnSaveAsSubmited;

                IDialogService dialogger = ServicesLocator.Resolve<IDialogService>();
                // The dialog is shown from inside the property setter. Any code that assigns
                // SaveAsDialog therefore also triggers its display.
                dialogger.ShowDialog(refNewValue, true, true);
            }
        }

        #endregion

        /// <summary>
        /// Bound to the File menu Save item and Ctrl+S in InitializeMenusAndShortcuts. It follows
        /// the same Validate, Handle, Notify and Raise pattern as WorkspaceManager.
        /// </summary>
        public IFWDelegateCommand SaveCommand
        {
            get
            {
                return m_refSaveCommand;
            }
            set
            {
                var refOldValue = m_refSaveCommand;

                if (ValidateSaveCommandChange(refOldValue, value))
                {
                    m_refSaveCommand = value;
                    HandleSaveCommandChanged(refOldValue, m_refSaveCommand);
                    NotifyPropertyChanged("SaveCommand");
                    RaiseSaveCommandChanged(refOldValue, m_refSaveCommand);
                }
            }
        }

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWDelegateCommand> SaveCommandChanged;

        protected void RaiseSaveCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWDelegateCommand> objEvent = SaveCommandChanged;
            if (objEvent != null)
            {
                objEvent(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateSaveCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Empty virtual hook that lets subclasses react to command replacement. The base class
        /// needs no work here because commands hold no references that need releasing.
        /// </summary>
        protected virtual void HandleSaveCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        /// <summary>
        /// Bound to the "Save as..." menu entry and Ctrl+Shift+S. Its execution routes FREE
        /// editions through PainWindowState (see ExecuteSaveAs).
        /// </summary>
        public IFWDelegateCommand SaveAsCommand
        {
            get
            {
                return m_refSaveAsCommand;
            }
            set
            {
                var refOldValue = m_refSaveAsCommand;

                if (ValidateSaveAsCommandChange(refOldValue, value))
                {
                    m_refSaveAsCommand = value;
                    HandleSaveAsCommandChanged(refOldValue, m_refSaveAsCommand);
                    NotifyPropertyChanged("SaveAsCommand");
                    RaiseSaveAsCommandChanged(refOldValue, m_refSaveAsCommand);
                }
            }
        }

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWDelegateCommand> SaveAsCommandChanged;

        protected void RaiseSaveAsCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWDelegateCommand> objEvent = SaveAsCommandChanged;
            if (objEvent != null)
            {
                objEvent(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateSaveAsCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleSaveAsCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        /// <summary>
        /// Bound to the File menu Close entry and Ctrl+W. Executing it only requests a switch to
        /// XPPanelState.
        /// </summary>
        public IFWDelegateCommand CloseCommand
        {
            get
            {
                return m_refCloseCommand;
            }
            set
            {
                var refOldValue = m_refCloseCommand;

                if (ValidateCloseCommandChange(refOldValue, value))
                {
                    m_refCloseCommand = value;
                    HandleCloseCommandChanged(refOldValue, m_refCloseCommand);
                    NotifyPropertyChanged("CloseCommand");
                    RaiseCloseCommandChanged(refOldValue, m_refCloseCommand);
                }
            }
        }

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWDelegateCommand> CloseCommandChanged;

        protected void RaiseCloseCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWDelegateCommand> objEvent = CloseCommandChanged;
            if (objEvent != null)
            {
                objEvent(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateCloseCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleCloseCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        /// <summary>
        /// Bound to the "Publish to share or deploy" entry, which has no shortcut. Executing it
        /// calls PublishExperience with all defaults.
        /// </summary>
        public IFWDelegateCommand PublishCommand
        {
            get
            {
                return m_refPublishCommand;
            }
            set
            {
                var refOldValue = m_refPublishCommand;

                if (ValidatePublishCommandChange(refOldValue, value))
                {
                    m_refPublishCommand = value;
                    HandlePublishCommandChanged(refOldValue, m_refPublishCommand);
                    NotifyPropertyChanged("PublishCommand");
                    RaisePublishCommandChanged(refOldValue, m_refPublishCommand);
                }
            }
        }

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWDelegateCommand> PublishCommandChanged;

        protected void RaisePublishCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWDelegateCommand> objEvent = PublishCommandChanged;
            if (objEvent != null)
            {
                objEvent(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidatePublishCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandlePublishCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        /// <summary>
        /// Bound to the "Manage this experience in the cloud" entry. Its CanExecute depends on
        /// startup-panel data about whether the project is published and shared.
        /// </summary>
        public IFWDelegateCommand ManageXPCommand
        {
            get
            {
                return m_refManageXPCommand;
            }
            set
            {
                var refOldValue = m_refManageXPCommand;

                if (ValidateManageXPCommandChange(refOldValue, value))
                {
                    m_refManageXPCommand = value;
                    HandleManageXPCommandChanged(refOldValue, m_refManageXPCommand);
                    NotifyPropertyChanged("ManageXPCommand");
                    RaiseManageXPCommandChanged(refOldValue, m_refManageXPCommand);
                }
            }
        }

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWDelegateCommand> ManageXPCommandChanged;

        protected void RaiseManageXPCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWDelegateCommand> objEvent = ManageXPCommandChanged;
            if (objEvent != null)
            {
                objEvent(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateManageXPCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleManageXPCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }
        #endregion

        #region constructors

        /// <summary>
        /// The commands are built here, before Initialize, so their CanExecute callbacks can run
        /// while m_refPresentationService is still null. This is why CanExecuteManageXPCommand
        /// checks it for null. Undo and Redo go through their protected setters.
        /// </summary>
        public WorkspaceState()
        {
            SaveCommand = new IFWDelegateCommand(ExecuteSave, IsAnyXPOpened);
            SaveAsCommand = new IFWDelegateCommand(ExecuteSaveAs, IsAnyXPOpened);
            CloseCommand = new IFWDelegateCommand(ExecuteClose, IsAnyXPOpened);
            UndoCommand = new IFWDelegateCommand(this.ExecuteUndoCommand, this.CanExecuteUndoCommand);
            RedoCommand = new IFWDelegateCommand(this.ExecuteRedoCommand, this.CanExecuteRedoCommand);
            PublishCommand = new IFWDelegateCommand(ExecutePublishCommand, IsAnyXPOpened);
            ManageXPCommand = new IFWDelegateCommand(ExecuteManageXPCommand, CanExecuteManageXPCommand);
        }

        #endregion

        /// <see cref="ComposerState.Initialize"/>
        protected override void Initialize()
        {
            // Get presentation service
            m_refPresentationService = ServicesLocator.Resolve<IPresentationService>();
            // Both handlers only request state switches (to XPPanelState, or to PainWindowState
            // with preview arguments). They are not detached in Dispose, which only clears the
            // field.
            m_refPresentationService.ShowStartupPanelEvent += OnShowXPPanelRequested;
            m_refPresentationService.ShowPreviewPainWindowEvent += OnShowPreviewPainWindowRequested;

            // The manager is initialized with the services locator and a fresh states context
            // before it is assigned, so its AddReference happens on a ready object.
            WorkspaceLayoutManager frame = new WorkspaceLayoutManager();
            // Initialize Workspace manager and show main window
            frame.Initialize(ServicesLocator, new Workspace.States.WokspaceStatesContext());

            // Assigning through the property rather than the field runs AddReference and raises
            // WorkspaceManagerChanged.
            WorkspaceManager = frame;

            // The order matters: extensions load against the ready services locator,
            // PrepareUndoManager hooks the parse and clear events before any project is opened,
            // and InitializeAutoSave creates the timer that StartAutoSave later dereferences.
            LoadExtensions();

            PrepareUndoManager();

            InitializeAutoSave();
        }

        /// <see cref="ComposerState.EnterOverride"/>
        protected override void EnterOverride()
        {
        }

        /// <see cref="ComposerState.ExecuteState"/>
        public override void ExecuteState()
        {
            // Exactly one branch below runs, chosen by the runtime type of Arguments and tested in
            // this order: open or new, save, save-as. When none of them match, the workspace
            // simply returns to its normal state.
            WorkspaceArguments args = this.Arguments as WorkspaceArguments;
            WorkspaceSaveArguments saveArgs = this.Arguments as WorkspaceSaveArguments;
            WorkspaceSaveAsArguments saveAsArgs = this.Arguments as WorkspaceSaveAsArguments;

            if (args != null)
            {
                // The loading state is entered before anything else, so while a previous project
                // is being closed the workspace is not in the Normal or Closed state.
                // IsWorkspaceLoaded is false then, and model changes are not flagged.
                WorkspaceManager.GoToState(typeof(WorkspaceLoadingState));

                // A project is already open. If the user cancels the close prompts, the workspace
                // goes back to Normal and the requested open or new project is dropped.
                if (!string.IsNullOrWhiteSpace(Context.ProjectFileName))
                {
                    if (PrepareForClose())
                    {
                        CloseProject();
                    }
                    else
                    {
                        WorkspaceManager.GoToState(typeof(WorkspaceNormalState));
                        return;
                    }
                }

                // IsNewExperience chooses between building a project from the arguments (size,
                // platform and optional import sources) and opening the file at ProjectPath.
                if (args.IsNewExperience)
                {
                    CreateNewExperience(args);
                }
                else
                {
                    OpenExperience(args);
                }
            }
            else if (saveArgs != null)
            {
                // A save request first returns the workspace to Normal, so that model changes made
                // during the save are tracked again.
                WorkspaceManager.GoToState(typeof(WorkspaceNormalState));

                if (saveArgs.IsPublishNeeded)
                {
                    // Passing true as ignorePainWindow makes PublishExperience save directly, even
                    // for a modified FREE-edition project, instead of switching to PainWindowState
                    // again.
                    PublishExperience(saveArgs.IsCloseXPNeeded, saveArgs.IsCloseComposerNeeded, true);
                }
                else
                {
                    SaveOpenedExperience();
                }

                // Close flags after saving. XP only: close and go back to the panel. Composer
                // (with or without the XP flag): close and request application exit. Neither flag:
                // stay in the workspace.
                if (saveArgs.IsCloseXPNeeded && !saveArgs.IsCloseComposerNeeded)
                {
                    CloseProject();
                    RequestSwitchState(typeof(XPPanelState));
                }
                else if (saveArgs.IsCloseComposerNeeded)
                {
                    CloseProject();

                    if (Context != null)
                    {
                        // Context is checked for null here, but it was already dereferenced
                        // earlier in this method by the open branch's ProjectFileName test; for
                        // save arguments this is the first use.
                        Context.RequestExit();
                    }
                }
            }
            else if (saveAsArgs != null)
            {
                // Save-as only opens the save-as dialog; the actual write happens later in
                // OnSaveAsSubmited.
                WorkspaceManager.GoToState(typeof(WorkspaceNormalState));
                SaveOpenedExperienceToNewLocation();
            }
            else
            {
                WorkspaceManager.GoToState(typeof(WorkspaceNormalState));
            }
        }

        /// <see cref="ComposerState.ExitOverride"/>
        protected override bool ExitOverride()
        {
            // Returning false refuses to leave this state. This happens when PrepareForClose
            // reports that the user cancelled or that a follow-up flow (save window, publish,
            // restore) is now pending.
            if (PrepareForClose())
            {
                CloseProject();
                WorkspaceManager.GoToState(typeof(WorkspaceClosedState));
                return true;
            }

            return false;
        }

        /// <see cref="ComposerState.IdleOverride"/>
        protected override void IdleOverride()
        {
            // Idle only changes the layout manager's state. Because IsWorkspaceLoaded is false in
            // the Idle state, model changes made while idle do not set IsProjectModified.
            WorkspaceManager.GoToState(typeof(WorkspaceIdleState));
        }

        /// <summary>
        /// <see cref="ComposerState.HandleExitRequested"/>
        /// </summary>
        protected override void HandleExitRequested()
        {
            // For an exit request, a refused close is reported back through Context.CancelExit
            // instead of a return value.
            if (PrepareForClose())
            {
                CloseProject();
            }
            else
            {
                Context.CancelExit();
            }
        }

        /// <summary>
        /// Registers the File menu entries bound to this state's commands, then the Edit menu
        /// entries. Close (102) comes before Save (201) and Save as (202), and the two cloud
        /// entries (401, 402) come last.
        /// </summary>
        public override void InitializeMenusAndShortcuts()
        {
            IMainMenuService menuService = ServicesLocator.Resolve<IMainMenuService>();

            MainMenuItemInfos mainMenuItem = new MainMenuItemInfos
            {
                Header = "Close",
                InputKey = Key.W,
                InputModifierKeys = ModifierKeys.Control,
                AutoRegisterShortcut = true,
                MenuCategory = MainMenuItemInfos.MenuCategories.FileMenu,
                IndexInMenu = 102
            };
            mainMenuItem.Commands.Add(CloseCommand);
            menuService.AddMenuItem(mainMenuItem);

            mainMenuItem = new MainMenuItemInfos
            {
                Header = "Save",
                InputKey = Key.S,
                InputModifierKeys = ModifierKeys.Control,
                AutoRegisterShortcut = true,
                MenuCategory = MainMenuItemInfos.MenuCategories.FileMenu,
                IndexInMenu = 201
            };
            mainMenuItem.Commands.Add(SaveCommand);
            menuService.AddMenuItem(mainMenuItem);

            mainMenuItem = new MainMenuItemInfos
            {
                Header = "Save as...",
                InputKey = Key.S,
                InputModifierKeys = ModifierKeys.Control | ModifierKeys.Shift,
                AutoRegisterShortcut = true,
                MenuCategory = MainMenuItemInfos.MenuCategories.FileMenu,
                IndexInMenu = 202
            };
            mainMenuItem.Commands.Add(SaveAsCommand);
            menuService.AddMenuItem(mainMenuItem);

            // The publish and manage entries set no InputKey, so they are reachable only through
            // the menu.
            mainMenuItem = new MainMenuItemInfos
            {
                Header = "Publish to share or deploy",
                MenuCategory = MainMenuItemInfos.MenuCategories.FileMenu,
                IndexInMenu = 401
            };
            mainMenuItem.Commands.Add(PublishCommand);
            menuService.AddMenuItem(mainMenuItem);

            mainMenuItem = new MainMenuItemInfos
            {
                Header = "Manage this experience in the cloud",
                MenuCategory = MainMenuItemInfos.MenuCategories.FileMenu,
                IndexInMenu = 402,
                ToolTip = "Open Management Console",
            };
            mainMenuItem.Commands.Add(ManageXPCommand);
            menuService.AddMenuItem(mainMenuItem);

            // Undo and Redo are added only when an undo manager service exists, and the copy and
            // paste group only when a copy-paste service exists; each method checks for its own
            // service.
            InitializeUndoRedoMenuItems();

            InitializeCopyPasteMenuItems();
        }

        /// <summary>
        /// Setting WorkspaceManager to null releases this state's reference on the layout manager
        /// through HandleWorkspaceManagerChanged, before the extensions are disposed.
        /// </summary>
        public override void Dispose()
        {
            WorkspaceManager = null;

            // Dispose extensions
            foreach (IExtension extension in m_refExtensions)
            {
                // Each extension loaded by LoadExtensions is disposed, and the list is then
                // emptied so a second Dispose call does not dispose them again.
                extension.Dispose();
            }

            m_refExtensions.Clear();

            m_refPresentationService = null;

            // Deep dispose by default
            base.Dispose();
        }

        #region private methods

        /// <summary>
        /// Creates a project at the given path. It reports creation to monitoring, shows the
        /// waiting dialog, creates the presentation, checks the Dropbox location, sets size and
        /// platform, optionally imports from PowerPoint or a folder, then queues the move to the
        /// Normal state. On failure it closes the waiting dialog and returns to XPPanelState.
        /// </summary>
        private void CreateNewExperience(WorkspaceArguments workspaceArguments)
        {
            if (ServicesLocator != null && ServicesLocator.HasService<IIFWMonitoringService>())
            {
                if (workspaceArguments.ImportPowerpointMode)
                {
                    ServicesLocator.Resolve<IIFWMonitoringService>().SendIFSReport("NEW_XP", 0, "powerpoint_import");
                }
                else
                {
                    // For a blank project the report key is built from the arguments. For example,
                    // width 1920, height 1080 and platform text P give "Blank | 1920w x 1080h |
                    // P".
                    string keyValue = "Blank | " + workspaceArguments.ExperienceWidth + "w x " + workspaceArguments.ExperienceHeight + "h | " + workspaceArguments.Platform;
                    ServicesLocator.Resolve<IIFWMonitoringService>().SendIFSReport("NEW_XP", 0, keyValue);
                }
            }

            // Stays null when no waiting dialog service is registered. In that case the queued
            // close and the switch to Normal at the end of the method are skipped as well.
            IWaitingDialogService waitingService = null;
            if (ServicesLocator.HasService<IWaitingDialogService>())
            {
                waitingService = ServicesLocator.Resolve<IWaitingDialogService>();
                waitingService.Show();
                waitingService.SetState("Creating new project");
            }

            try
            {
                ServicesLocator.Resolve<IPresentationService>().CreateNewPresentation(workspaceArguments.ProjectPath);

                // A synced or shared Dropbox folder only raises a warning. A public Dropbox folder
                // throws, and the catch below handles that throw exactly like a creation failure.
                var returnCodeDropbox = BoxStorageHelper.CheckForDropboxPathInPresentation(ServicesLocator, workspaceArguments.ProjectPath);
                if (returnCodeDropbox == OpenProjectReturnCode.FilepathInDropboxSyncedFolder || returnCodeDropbox == OpenProjectReturnCode.FilepathInSharedDropboxSyncedFolder)
                {
                    DisplayDropboxWarning(returnCodeDropbox);
                }
                else if (returnCodeDropbox == OpenProjectReturnCode.FilepathInPublicDropboxSyncedFolder)
                {
                    throw new Exception("You cannot write an experience in TelveFen Dropbox folder! Please select another folder.");
                }
            }
            catch (Exception e)
            {
                // ShowPresentationOperationException closes the waiting dialog before queuing the
                // error. The state then returns to the panel, and Context has not been touched
                // yet.
                ShowPresentationOperationException("Unable to create new project", e);
                RequestSwitchState(typeof(XPPanelState));
                return;
            }

            // The file name is taken from the presentation service after creation rather than from
            // the arguments' ProjectPath. Auto-save and the recovery-file name later depend on
            // this value.
            Context.ProjectFileName = m_refPresentationService.FileName;
            Context.IsProjectReadOnly = false;

            // modify dimensions
            m_refPresentationService.ChangePresentationSize(workspaceArguments.ExperienceWidth, workspaceArguments.ExperienceHeight);
            m_refPresentationService.ChangePresentationPlatform(workspaceArguments.Platform);

            if (workspaceArguments.ImportPowerpointMode)
            {
                // The first importer in the list is used. When no importer is available, the
                // PowerPoint option is silently skipped and the project stays blank.
                if (ServicesLocator.Resolve<IPPTImportersLibrary>().ListAvailablePPTImporters().Count > 0)
                {
                    IPowerPointImporter pptImporter = ServicesLocator.Resolve<IPPTImportersLibrary>().ListAvailablePPTImporters()[0];

                    // Undo is disabled so the imported content is not recorded as undoable steps.
                    // It is re-enabled on both the success path and the failure path.
                    UndoHelper.DisableUndoManager(ServicesLocator);
                    try
                    {
                        pptImporter.BuildPresentationFromPPT(workspaceArguments.PowerPointSourcePath, m_refPresentationService.FileName, m_refPresentationService.PresentationModel);
                        // After the import, the design-mode space is set to the first space, so
                        // the import is expected to leave at least one space in the model.
                        PlayerRuntimeStatusHelper.SetCurrentSpaceNameInDesignMode(ServicesLocator, m_refPresentationService.PresentationModel.Spaces[0].Name);
                        UndoHelper.EnableUndoManager(ServicesLocator);
                    }
                    catch (Exception exception)
                    {
                        ServicesLocator.Resolve<IDialogService>().ShowMessageBox("PowerPoint import error",
                                                                                 "An error has happened during the import of the Powerpoint presentation \nError : " + exception.Message,
                                                                                 ErrorRessourcesHelper.errorImageUri,
                                                                                 null,
                                                                                 MessageBoxAction.OK);
                        // On failure the waiting dialog is closed here, undo is turned back on,
                        // and the state returns to the panel. The empty project created above is
                        // not removed in this path.
                        if (ServicesLocator.HasService<IWaitingDialogService>())
                        {
                            ServicesLocator.Resolve<IWaitingDialogService>().Close();
                        }
                        UndoHelper.EnableUndoManager(ServicesLocator);
                        RequestSwitchState(typeof(XPPanelState));
                        return;
                    }
                }
            }
            else if (workspaceArguments.FolderSourcePath != null)
            {
                // As for PowerPoint: the first folder importer found builds the project, out of the undo history.
                if (ServicesLocator.Resolve<IFolderImportersLibrary>().ListAvailableFolderImporters().Count > 0)
                {
                    // The folder import path mirrors the PowerPoint path, with the same undo
                    // bracketing and failure handling but using IFolderImportersLibrary.
                    IFolderImporter folderImporter = ServicesLocator.Resolve<IFolderImportersLibrary>().ListAvailableFolderImporters()[0];
                    UndoHelper.DisableUndoManager(ServicesLocator);
                    try
                    {
                        folderImporter.BuildPresentationFromFolder(workspaceArguments.FolderSourcePath, m_refPresentationService.FileName, m_refPresentationService.PresentationModel);
                        PlayerRuntimeStatusHelper.SetCurrentSpaceNameInDesignMode(ServicesLocator, m_refPresentationService.PresentationModel.Spaces[0].Name);
                        UndoHelper.EnableUndoManager(ServicesLocator);
                    }
                    catch (Exception exception)
                    {
                        ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Folder import error",
                                                                                 "An error has happened during the import of the folder \nError : " + exception.Message,
                                                                                 ErrorRessourcesHelper.errorImageUri,
                                                                                 null,
                                                                                 MessageBoxAction.OK);
                        if (ServicesLocator.HasService<IWaitingDialogService>())
                        {
                            ServicesLocator.Resolve<IWaitingDialogService>().Close();
                        }
                        UndoHelper.EnableUndoManager(ServicesLocator);
                        RequestSwitchState(typeof(XPPanelState));
                        return;
                    }
                }
            }

            // The close of the waiting dialog and the switch to Normal are queued at Background
            // priority, which in WPF runs after pending layout and render work. The "Generating
            // preview" text stays visible until the first views are built.
            if (waitingService != null)
            {
                waitingService.SetState("Generating preview");
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    waitingService.Close();

                    WorkspaceManager.GoToState(typeof(WorkspaceNormalState));
                }), DispatcherPriority.Background);
            }

            // Marks the project as new. If it is closed without any save, CloseProject moves its
            // whole folder to the recycle bin.
            m_bHasNeverBeenSaved = true;

            StartAutoSave();
        }

        /// <summary>
        /// Opens an existing project. It copies the open flags into Context, parses through
        /// OpenProject and, on failure, reports the code and returns to the panel. On success it
        /// checks licensing of external assets, queues the switch to Normal, warns about limited
        /// saving, starts auto-save, updates startup-panel bookkeeping and locks, and for play-only
        /// projects checks resources before running the preview.
        /// </summary>
        private void OpenExperience(WorkspaceArguments workspaceArguments)
        {
            // open
            Context.ProjectFileName = workspaceArguments.ProjectPath;

            // The play-only flag from the arguments is in force during parsing
            // (BeforePresentationParsingDelegate reads it) and is recomputed after a successful
            // open.
            Context.IsProjectReadOnly = workspaceArguments.IsReadOnly;
            Context.IsProjectPlayOnly = workspaceArguments.IsPlayOnly;

            var openProjectresult = OpenProject();

            if (!openProjectresult.IsSuccess)
            {
                // Every listed failure code shows a message and then jumps, through goto case, to
                // the shared tail under Success, which closes the waiting dialog and returns to
                // the panel. A code not listed here throws ArgumentOutOfRangeException.
                switch (openProjectresult.ReturnCode)
                {
                    //General error
                    case OpenProjectReturnCode.MarketplacePackageMissing:
                    case OpenProjectReturnCode.PresentationObjectCreationFailed:
                    case OpenProjectReturnCode.PresentationParsingFailedInvalidProject:
                    case OpenProjectReturnCode.PresentationParsingFailedOther:
                    case OpenProjectReturnCode.PresentationPostParsingFailedForInconsistentProject:
                    case OpenProjectReturnCode.PresentationPostParsingFailedForUnavailableMedia:
                    case OpenProjectReturnCode.PresentationPostParsingFailedOther:
                    case OpenProjectReturnCode.PresentationFileNotFound:
                    case OpenProjectReturnCode.ProjectSignatureInvalid:
                    case OpenProjectReturnCode.ProjectLicenseMissing:
                    case OpenProjectReturnCode.PresentationRuntimeInstanceCreationFailed:
                    case OpenProjectReturnCode.MediaNotAvailable:
                    case OpenProjectReturnCode.OtherProjectLocked:
                    case OpenProjectReturnCode.ProjectOpenedInComposer:
                    case OpenProjectReturnCode.BigFileWarningTimeout:
                    case OpenProjectReturnCode.LocalDirExceptionCaught:
                    case OpenProjectReturnCode.FilepathInPublicDropboxSyncedFolder:
                        // The exception is logged only when the result carries one. The dialog is
                        // shown either way whenever a dialog service is registered.
                        if (openProjectresult.Exception != null)
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error (" + openProjectresult.ReturnCode + ") opening project", openProjectresult.Exception, IFWLogPriority.High);
                        }

                        if (ServicesLocator.HasService<IDialogService>())
                        {
                            IDialogService dialogService = ServicesLocator.Resolve<IDialogService>();
                            string title = ErrorRessourcesHelper.GetTitle(openProjectresult.ReturnCode);
                            string message = ErrorRessourcesHelper.GetMessage(openProjectresult.ReturnCode);
                            string img = ErrorRessourcesHelper.errorImageUri;
                            // ProjectEditionLevel is left null when parsing produced no signature
                            // data, for example when the file could not be found.
                            MessageBoxDetails messageDetails = new MessageBoxDetails
                                                                   {
                                                                       ErrorCode = openProjectresult.ReturnCode.ToString(),
                                                                       Exception = openProjectresult.Exception,
                                                                       ProjectFilePath = openProjectresult.FilePath,
                                                                       ProjectEditionLevel = (openProjectresult.SignatureData != null) ? openProjectresult.SignatureData.LicenseEdition : null
                                                                   };

                            dialogService.ShowMessageBox(title, message, img, messageDetails, MessageBoxAction.OK);
                        }
                        goto case OpenProjectReturnCode.Success;
                    //Hostname mismatch
                    case OpenProjectReturnCode.ProjectSignatureHostnameFaked:
                        // The host name from the signature is put into the message, with the
                        // literal "[HOSTNAME]" when there is no signature data or its HostName is
                        // blank.
                        string hostName = openProjectresult.SignatureData != null && !String.IsNullOrWhiteSpace(openProjectresult.SignatureData.HostName)
                                              ? openProjectresult.SignatureData.HostName
                                              : "[HOSTNAME]";

                        if (ServicesLocator.HasService<IDialogService>())
                        {
                            IDialogService dialogService = ServicesLocator.Resolve<IDialogService>();
                            string title = ErrorRessourcesHelper.GetTitle(openProjectresult.ReturnCode);
                            string message = ErrorRessourcesHelper.GetMessage(openProjectresult.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer, hostName);
                            string img = ErrorRessourcesHelper.errorImageUri;
                            MessageBoxDetails messageDetails = new MessageBoxDetails
                                                                   {
                                                                       ErrorCode = openProjectresult.ReturnCode.ToString(),
                                                                       Exception = openProjectresult.Exception,
                                                                       ProjectFilePath = openProjectresult.FilePath,
                                                                       ProjectEditionLevel = (openProjectresult.SignatureData != null) ? openProjectresult.SignatureData.LicenseEdition : null
                                                                   };

                            dialogService.ShowMessageBox(title, message, img, messageDetails, MessageBoxAction.OK);
                        }
                        goto case OpenProjectReturnCode.Success;
                    //Schema validation error
                    case OpenProjectReturnCode.PresentationParsingFailedXmlSchemaValidationError:
                        // The schema exception's line number, position and message are passed to
                        // the text template together with the file path.
                        XmlSchemaValidationException schemaException = openProjectresult.Exception as XmlSchemaValidationException;

                        if (ServicesLocator.HasService<IDialogService>())
                        {
                            IDialogService dialogService = ServicesLocator.Resolve<IDialogService>();
                            string title = ErrorRessourcesHelper.GetTitle(openProjectresult.ReturnCode);
                            string message = ErrorRessourcesHelper.GetMessage(openProjectresult.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer, openProjectresult.FilePath, schemaException.LineNumber, schemaException.LinePosition, schemaException.Message);
                            string img = ErrorRessourcesHelper.errorImageUri;
                            MessageBoxDetails messageDetails = new MessageBoxDetails
                                                                   {
                                                                       ErrorCode = openProjectresult.ReturnCode.ToString(),
                                                                       Exception = openProjectresult.Exception,
                                                                       ProjectFilePath = openProjectresult.FilePath,
                                                                       ProjectEditionLevel = (openProjectresult.SignatureData != null) ? openProjectresult.SignatureData.LicenseEdition : null
                                                                   };

                            dialogService.ShowMessageBox(title, message, img, messageDetails, MessageBoxAction.OK);
                        }
                        goto case OpenProjectReturnCode.Success;
                    //XML Error
                    case OpenProjectReturnCode.PresentationParsingFailedXmlError:
                        // Same handling as the schema case, but for a plain XmlException raised
                        // while reading the project.
                        XmlException xmlException = openProjectresult.Exception as XmlException;

                        if (ServicesLocator.HasService<IDialogService>())
                        {
                            IDialogService dialogService = ServicesLocator.Resolve<IDialogService>();
                            string title = ErrorRessourcesHelper.GetTitle(openProjectresult.ReturnCode);
                            string message = ErrorRessourcesHelper.GetMessage(openProjectresult.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer, openProjectresult.FilePath, xmlException.LineNumber, xmlException.LinePosition, xmlException.Message);
                            string img = ErrorRessourcesHelper.errorImageUri;
                            MessageBoxDetails messageDetails = new MessageBoxDetails
                                                                   {
                                                                       ErrorCode = openProjectresult.ReturnCode.ToString(),
                                                                       Exception = openProjectresult.Exception,
                                                                       ProjectFilePath = openProjectresult.FilePath,
                                                                       ProjectEditionLevel = (openProjectresult.SignatureData != null) ? openProjectresult.SignatureData.LicenseEdition : null
                                                                   };

                            dialogService.ShowMessageBox(title, message, img, messageDetails, MessageBoxAction.OK);
                        }
                        goto case OpenProjectReturnCode.Success;
                    case OpenProjectReturnCode.MarketplaceExperienceCreationFailed:

                        if (ServicesLocator.HasService<IDialogService>())
                        {
                            IDialogService dialogService = ServicesLocator.Resolve<IDialogService>();
                            string title = ErrorRessourcesHelper.GetTitle(openProjectresult.ReturnCode);
                            // For a failed marketplace creation, the exception object itself is
                            // the extra message argument.
                            string message = ErrorRessourcesHelper.GetMessage(openProjectresult.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer, openProjectresult.Exception);
                            string img = ErrorRessourcesHelper.errorImageUri;
                            MessageBoxDetails messageDetails = new MessageBoxDetails
                                                                   {
                                                                       ErrorCode = openProjectresult.ReturnCode.ToString(),
                                                                       Exception = openProjectresult.Exception,
                                                                       ProjectFilePath = openProjectresult.FilePath,
                                                                       ProjectEditionLevel = (openProjectresult.SignatureData != null) ? openProjectresult.SignatureData.LicenseEdition : null
                                                                   };

                            dialogService.ShowMessageBox(title, message, img, messageDetails, MessageBoxAction.OK);
                        }
                        goto case OpenProjectReturnCode.Success;

                    // Shared tail of every failure case. Success appears here only as a goto
                    // target, because this switch runs only when IsSuccess is false.
                    case OpenProjectReturnCode.Success:
                    case OpenProjectReturnCode.Canceled:
                    case OpenProjectReturnCode.Failed:
                        if (ServicesLocator.HasService<IWaitingDialogService>())
                        {
                            ServicesLocator.Resolve<IWaitingDialogService>().Close();
                        }

                        RequestSwitchState(typeof(XPPanelState));
                        return;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                if (m_refPresentationService.PresentationModel != null)
                {
                    // Play-only is recomputed from the file itself: true only when the file exists
                    // and IfxHelper.IsIfx2 accepts it. This overrides the IsPlayOnly value copied
                    // from the arguments.
                    Context.IsProjectPlayOnly = File.Exists(Context.ProjectFileName) && IfxHelper.IsIfx2(Context.ProjectFileName);
                    m_refPresentationService.Presentation.PlayOnly = Context.IsProjectPlayOnly;
                    // Selects external assets whose catalog availability error has the
                    // unsigned-descriptor flag or the invalid-edition-level flag set. Assets with
                    // no asset type are skipped.
                    var unavailableIaList = from asset in ServicesLocator.Resolve<IPresentationService>().Presentation.ExternalAssets where asset.ExternalAssetType != null && (asset.ExternalAssetType.Catalog.Descriptor.AvailabilityInfo.Error.HasFlag(Licensing.IFWAvailabilityErrorCode.Error_XX_unsignedDescriptor) || asset.ExternalAssetType.Catalog.Descriptor.AvailabilityInfo.Error.HasFlag(Licensing.IFWAvailabilityErrorCode.Error_XX_invalidEditionLevel)) select asset;

                    if (unavailableIaList.Count() != 0)
                    {
                        string errorList = "";
                        foreach (var unavailableIa in unavailableIaList)
                        {
                            // Messages are de-duplicated with a substring test on the joined text.
                            // For example, two assets with the same message "X" give "X\n" once. A
                            // message that already appears inside another listed message is
                            // skipped too.
                            if (!errorList.Contains(unavailableIa.ExternalAssetType.Catalog.Descriptor.AvailabilityInfo.ErrorMessage))
                            {
                                errorList += unavailableIa.ExternalAssetType.Catalog.Descriptor.AvailabilityInfo.ErrorMessage + "\n";
                            }
                        }

                        IDialogService dialogService = ServicesLocator.Resolve<IDialogService>();
                        // The licensing failure is reported with the PackageNotLicensed title and
                        // message, and the open is then abandoned and the state returns to the
                        // panel, even though parsing succeeded.
                        string title = ErrorRessourcesHelper.GetTitle(OpenProjectReturnCode.PackageNotLicensed);
                        string message = ErrorRessourcesHelper.GetMessage(OpenProjectReturnCode.PackageNotLicensed, ErrorRessourcesHelper.ApplicationEnum.Composer, errorList);
                        string img = ErrorRessourcesHelper.errorImageUri;
                        MessageBoxDetails messageDetails = new MessageBoxDetails
                        {
                            ProjectFilePath = openProjectresult.FilePath
                        };

                        dialogService.ShowMessageBox(title, message, img, messageDetails, MessageBoxAction.OK);

                        if (ServicesLocator.HasService<IWaitingDialogService>())
                        {
                            ServicesLocator.Resolve<IWaitingDialogService>().Close();
                        }

                        RequestSwitchState(typeof(XPPanelState));
                        return;
                    }
                }

                if (ServicesLocator.HasService<IWaitingDialogService>())
                {
                    IWaitingDialogService waitingDialogService = ServicesLocator.Resolve<IWaitingDialogService>();

                    // The start time is captured before queuing so the Background-priority
                    // callback can log how long view generation took, for example 3.2 seconds.
                    DateTime startTime = DateTime.Now;
                    Logger.Debug(String.Format("Generation view Started: {0}", startTime));

                    waitingDialogService.SetState("Generating preview");
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        DateTime endTime = DateTime.Now;
                        var duration = endTime - startTime;

                        Logger.Debug(String.Format("Generation finished after {0} at {1}", duration.TotalSeconds, endTime));

                        waitingDialogService.Close();

                        WorkspaceManager.GoToState(typeof(WorkspaceNormalState));
                    }), DispatcherPriority.Background);
                }

                // Play-only projects are never edited, so they get neither the limited-save
                // warning nor auto-save.
                if (!Context.IsProjectPlayOnly)
                {
                    // When some external asset is unavailable, SaveIsAllowed is false. The project
                    // still opens, and the user is warned that saving will be refused.
                    if (m_refPresentationService.PresentationModel != null && !SaveIsAllowed())
                    {
                        IDialogService dialogService = ServicesLocator.Resolve<IDialogService>();
                        string title = ErrorRessourcesHelper.GetTitle(OpenProjectReturnCode.OpenedLimitedProjectFile);
                        string message = ErrorRessourcesHelper.GetMessage(OpenProjectReturnCode.OpenedLimitedProjectFile);
                        string img = ErrorRessourcesHelper.warningImageUri;
                        MessageBoxDetails messageDetails = new MessageBoxDetails
                        {
                            ProjectFilePath = openProjectresult.FilePath
                        };

                        dialogService.ShowMessageBox(title, message, img, messageDetails, MessageBoxAction.OK);
                    }

                    StartAutoSave();
                }

                // Startup-panel bookkeeping runs only when a startup panel exists. strID stays
                // empty when there is no model.
                StartupPanelVM currentXPPaneViewModel = XPPanelState.GetCurrentStartupPanel();
                if (currentXPPaneViewModel != null)
                {
                    string strID = "";

                    if (m_refPresentationService.PresentationModel != null)
                    {
                        strID = m_refPresentationService.PresentationModel.Id;

                        // Marketplace state is looked up by ID, and the saved flag is reset for
                        // this newly opened project. CloseProject reads both flags.
                        m_bIsMarketPlaceExperienceOpened = currentXPPaneViewModel.IsMarketPlaceExperience(strID);
                        m_bIsMarketPlaceExperienceSaved = false;

                        if (ServicesLocator != null && ServicesLocator.HasService<IIFWMonitoringService>())
                        {
                            bool isMarketplaceExperience = m_bIsMarketPlaceExperienceOpened;
                            bool isSharedExperience = currentXPPaneViewModel.IsExperienceShared(strID);

                            // The report label is chosen by the first matching test: open mode
                            // (Explorer, link, select), then template, marketplace, shared, and
                            // otherwise "MyXP". For example, a shared project opened by
                            // double-click is reported as "Double-click | id", not "Shared".
                            if (workspaceArguments.OpenMode == OpenMode.WindowsExplorer)
                            {
                                ServicesLocator.Resolve<IIFWMonitoringService>().SendIFSReport("OPEN_XP", 0, "Double-click | " + strID);
                            }
                            else if (workspaceArguments.OpenMode == OpenMode.MailOrWebLink)
                            {
                                ServicesLocator.Resolve<IIFWMonitoringService>().SendIFSReport("OPEN_XP", 0, "Link | " + strID);
                            }
                            else if (workspaceArguments.OpenMode == OpenMode.SelectProject)
                            {
                                ServicesLocator.Resolve<IIFWMonitoringService>().SendIFSReport("OPEN_XP", 0, "Select project | " + strID);
                            }
                            else if (workspaceArguments.IsTemplate)
                            {
                                // Templates are reported as NEW_XP with the model's Name, while
                                // the other labels use the ID.
                                ServicesLocator.Resolve<IIFWMonitoringService>().SendIFSReport("NEW_XP", 0, "Template | " + m_refPresentationService.PresentationModel.Name);
                            }
                            else if (isMarketplaceExperience)
                            {
                                ServicesLocator.Resolve<IIFWMonitoringService>().SendIFSReport("OPEN_XP", 0, "Marketplace | " + strID);
                            }
                            else if (isSharedExperience)
                            {
                                ServicesLocator.Resolve<IIFWMonitoringService>().SendIFSReport("OPEN_XP", 0, "Shared | " + strID);
                            }
                            else
                            {
                                ServicesLocator.Resolve<IIFWMonitoringService>().SendIFSReport("OPEN_XP", 0, "MyXP | " + strID);
                            }
                        }
                    }

                    currentXPPaneViewModel.RegisterExperienceChanges(strID, Context.ProjectFileName);

                    // The panel can make the project read-only but cannot make it writable again,
                    // because the lookup runs only while it is still writable.
                    if (!Context.IsProjectReadOnly)
                    {
                        Context.IsProjectReadOnly = currentXPPaneViewModel.GetReadOnlyState(strID);
                    }

                    if (!Context.IsProjectReadOnly)
                    {
                        // Only writable projects are locked. Read-only opens leave the ID unlocked
                        // for others.
                        currentXPPaneViewModel.LockExperienceID(strID, false);
                    }
                }

                if (Context.IsProjectPlayOnly)
                {
                    // A play-only project runs its preview only when VerifyModelResources finds
                    // every referenced file or folder present, with files at their recorded sizes.
                    if (VerifyModelResources())
                    {
                        ServicesLocator.Resolve<IExtensionCommandService>().GetCommand("RunPreview").Execute(true);
                    }
                    else
                    {
                        if (ServicesLocator.HasService<IWaitingDialogService>())
                        {
                            ServicesLocator.Resolve<IWaitingDialogService>().Close();
                        }

                        // On a resource mismatch the panel receives the project ID with
                        // PlayOnlyError set, and the waiting dialog has already been closed.
                        RequestSwitchState(typeof(XPPanelState), false, new XPPanelPlayOnlyArguments()
                        {
                            PlayOnlyError = true,
                            ExperienceId = m_refPresentationService.PresentationModel.Id
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Parses Context.ProjectFileName. By default it runs BeforePresentationParsingDelegate
        /// first, which handles the Dropbox check, migration, .ip3 renaming and recovery. It
        /// returns the first failing result, or the parse result when the runtime instance is built
        /// successfully. A null parse result is returned unchanged.
        /// </summary>
        protected OpenProjectResult OpenProject(bool bDoBeforePresentationParsingPhase = true)
        {
            OpenProjectResult presentationResult = null;

            if (bDoBeforePresentationParsingPhase)
            {
                presentationResult = m_refPresentationService.Parse(
                    Context.ProjectFileName,
                    new PresentationBeforeParsingDelegate(BeforePresentationParsingDelegate));
            }
            else
            {
                presentationResult = m_refPresentationService.Parse(Context.ProjectFileName);
            }

            if (presentationResult != null)
            {
                if (!presentationResult.IsSuccess)
                {
                    return presentationResult;
                }

                // Read-only can only be switched on here, from the signature; a read-only flag
                // already set from the arguments stays set.
                if (!Context.IsProjectReadOnly)
                {
                    // On a successful parse, SignatureData is dereferenced without a null check,
                    // so success is taken to mean signature data was produced.
                    Context.IsProjectReadOnly = presentationResult.SignatureData.IsReadOnly;
                }

                if (ServicesLocator.HasService<IWaitingDialogService>())
                {
                    ServicesLocator.Resolve<IWaitingDialogService>().SetState("Loading project");
                }

                //This has to be done here (on main thread) otherwise exception are lunched on other thread
                OpenProjectResult initResult = m_refPresentationService.GeneratePresentationRuntimeInstance();

                // A failure while building the runtime instance returns that result instead of the
                // parse result, and OpenExperience handles it the same way.
                if (!initResult.IsSuccess)
                {
                    return initResult;
                }

                // The first space is selected so the designer opens on content. An empty Spaces
                // list leaves the selection alone.
                if (m_refPresentationService.PresentationModel.Spaces.Count > 0)
                {
                    ServicesLocator.Resolve<ISelectionService>().Select(m_refPresentationService.PresentationModel.Spaces[0]);
                }

                // When the DirectX renderer is missing, projects that contain any asset with the
                // "VlcVideo" visual get a warning. The warning is queued at Background priority,
                // so it appears after the open finishes.
                if (!IFWVlcVideoPlayer.IsDirectXRendererAvailable)
                {
                    var models = m_refPresentationService.PresentationModel.GetAssets(m_refPresentationService.PresentationModel);
                    if (models.Any(model => model.Visual == "VlcVideo"))
                    {
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                                                            ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                                                                                ErrorRessourcesHelper.GetTitle(OpenProjectReturnCode.VlcVideoDirectXRendererNotAvailable),
                                                                                ErrorRessourcesHelper.GetMessage(OpenProjectReturnCode.VlcVideoDirectXRendererNotAvailable),
                                                                                ErrorRessourcesHelper.warningImageUri,
                                                                                false,
                                                                                false,
                                                                                null,
                                                                                MessageBoxAction.OK)),
                                                                 DispatcherPriority.Background);
                    }
                }
            } 

            return presentationResult;
        }

        /// <summary>
        /// Runs before parsing, with the signed file and its signature data. A non-success result
        /// stops the open, and the returned FilePath reflects any rename made here. The order
        /// matters: the location check, then migration, then the waiting dialog, then the rename,
        /// then recovery.
        /// </summary>
        private OpenProjectResult BeforePresentationParsingDelegate(IFWSignedXml signedProject, IFWSignatureData signatureData, bool hasValideSignature)
        {
            //check if in synchronised dropbox folder
            var returnCodeDropbox = BoxStorageHelper.CheckForDropboxPathInPresentation(ServicesLocator, signedProject.FilePath);
            // The same Dropbox rule as for new projects: a synced or shared folder warns, while a
            // public folder fails the open with that return code.
            if (returnCodeDropbox == OpenProjectReturnCode.FilepathInDropboxSyncedFolder || returnCodeDropbox == OpenProjectReturnCode.FilepathInSharedDropboxSyncedFolder)
            {
                DisplayDropboxWarning(returnCodeDropbox);
            }
            else if (returnCodeDropbox == OpenProjectReturnCode.FilepathInPublicDropboxSyncedFolder)
            {
                return new OpenProjectResult() { IsSuccess = false, ReturnCode = returnCodeDropbox };
            }

            int apiLevelProject = ApiNumberHelper.GetApiNumber(signedProject);
            // Projects whose API number is below 17 need migration. Read-only and play-only opens
            // skip the prompt and the backup, because they will not write the file.
            if (apiLevelProject < 17 && !signatureData.IsReadOnly && !Context.IsProjectPlayOnly)
            {
                string res = ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Project update required",
                                                                                      "This project was created using an older version of TelveFen Composer.\n\n" +
                                                                                      "To be used, it must be updated. Click the Ok button and your project will be updated automatically. Your original project will be backed up.",
                                                                                      ErrorRessourcesHelper.infoImageUri,
                                                                                      true,
                                                                                      false,
                                                                                      null,
                                                                                      MessageBoxAction.OK,
                                                                                      MessageBoxAction.Cancel);

                // Cancelling stops the open with MigrationStep1Cancelled. Choosing OK continues,
                // and the migration itself happens in the parsing that follows.
                if (res == MessageBoxAction.Cancel.Name)
                {
                    return new OpenProjectResult() { IsSuccess = false, ReturnCode = OpenProjectReturnCode.MigrationStep1Cancelled };
                }

                try
                {
                    // The backup name adds ".backup_" and the release number for that API level to
                    // the original path. File.Copy does not overwrite, so an existing backup makes
                    // the copy throw. That throw is only logged, and the open continues.
                    File.Copy(signedProject.FilePath, signedProject.FilePath + ".backup_" + ApiNumberHelper.GetReleaseNumberFromApi(apiLevelProject));
                }
                catch
                {
                    Logger.Error("Unable to backup original project");
                }
            }

            // The waiting dialog is shown only after the migration prompt, so the prompt is not
            // covered by it.
            IWaitingDialogService waitingService = null;
            if (ServicesLocator.HasService<IWaitingDialogService>())
            {
                waitingService = ServicesLocator.Resolve<IWaitingDialogService>();
                waitingService.Show();
                waitingService.SetState("Loading project");
            }

            // The .ip3 rename and crash recovery apply only to writable signatures, because both
            // change files on disk.
            if (!signatureData.IsReadOnly)
            {
                // Rename ip3 into ifx
                if (signedProject.FilePath.EndsWith(".ip3"))
                {
                    string oldPath = signedProject.FilePath;
                    // For example, C:\p\demo.ip3 becomes C:\p\demo.ifx. Replace changes every
                    // ".ip3" in the path, not only the extension.
                    string newPath = signedProject.FilePath.Replace(".ip3", ".ifx");
                    FileInfo ifxFile = new FileInfo(newPath);

                    // When an .ifx file already exists at the new path, the .ip3 file is left as
                    // it is and opened under its old name.
                    if (!ifxFile.Exists)
                    {
                        File.Move(oldPath, newPath);
                        // Update some variables
                        Context.ProjectFileName = newPath;

                        // Context, the presentation service and the signed document are all
                        // pointed at the new path, so later saves and the recovery-file name use
                        // .ifx.
                        if (m_refPresentationService != null)
                        {
                            m_refPresentationService.FileName = newPath;
                        }

                        // The signed document is reloaded so parsing continues on the renamed
                        // file.
                        signedProject.ReloadFile(newPath);
                    }
                }

                // recover if needed
                Restore(signedProject);
            }

            // Success carries the signed document's current path, which may now be the renamed
            // .ifx file or the file restored from recovery.
            return new OpenProjectResult() { IsSuccess = true, FilePath = signedProject.FilePath, ReturnCode = OpenProjectReturnCode.Success };
        }

        /// <summary>
        /// Saves in place. It lets the presentation prepare itself with undo suspended, reads the
        /// signature of the file on disk, and refuses or redirects when assets are unavailable, the
        /// project is read-only, or a FREE edition meets a paid project. It then serializes,
        /// renames for edition changes, clears the recovery file and the modified flag, and updates
        /// the startup-panel record. Exceptions are shown through the queued error dialog.
        /// </summary>
        protected void SaveOpenedExperience()
        {
            if (Context == null)
            {
                return;
            }

            if (m_refPresentationService.Presentation == null || m_refPresentationService.PresentationModel == null)
            {
                return;
            }

            if (ServicesLocator.HasService<IUndoManagerService>())
            {
                // Undo is disabled around PrepareExperienceForSaving so the edits made while
                // preparing are not recorded as undoable steps.
                ServicesLocator.Resolve<IUndoManagerService>().DisableUndoManagement(m_refPresentationService.PresentationModel);
            }

            m_refPresentationService.Presentation.PrepareExperienceForSaving();

            if (ServicesLocator.HasService<IUndoManagerService>())
            {
                ServicesLocator.Resolve<IUndoManagerService>().EnableUndoManagement(m_refPresentationService.PresentationModel);
            }

            try
            {
                // The signature is read from the file currently on disk, before serialization, so
                // signatureData.LicenseEdition is the edition the project was last saved under.
                using (IFWSignedXml signedProject = new IFWSignedXml(Context.ProjectFileName))
                {
                    IFWSignatureData signatureData;
                    IFWLicenseService.Instance.CheckSignedDocument(signedProject, out signatureData);

                    string currentEdition = IFWLicenseService.Instance.EditionLevel;

                    // When an asset is unavailable the save is refused and the warning lists the
                    // asset names from GetUnavailableIA. Nothing is written.
                    if (!SaveIsAllowed())
                    {
                        IDialogService dialogService = ServicesLocator.Resolve<IDialogService>();
                        string title = ErrorRessourcesHelper.GetTitle(OpenProjectReturnCode.IaMissingWhenTryingToSave);
                        string message = ErrorRessourcesHelper.GetMessage(OpenProjectReturnCode.IaMissingWhenTryingToSave, ErrorRessourcesHelper.ApplicationEnum.Composer, currentEdition, GetUnavailableIA());
                        string img = ErrorRessourcesHelper.warningImageUri;
                        MessageBoxDetails messageDetails = new MessageBoxDetails
                        {
                            ProjectEditionLevel = signatureData.LicenseEdition,
                            ProjectFilePath = Context.ProjectFileName
                        };

                        dialogService.ShowMessageBox(title, message, img, messageDetails, MessageBoxAction.OK);

                        return;
                    }

                    // A read-only project is never overwritten; the save becomes a save-as.
                    if (Context.IsProjectReadOnly)
                    {
                        SaveOpenedExperienceToNewLocation();
                        return;
                    }

                    // A FREE edition cannot overwrite a paid project. For example, a project
                    // signed ENTERPRISE under a FREE license gives EnterpriseProjectSaveError, and
                    // the only way out is the "Save as Free Edition" action, which opens the
                    // save-as dialog.
                    if (currentEdition == "FREE" && signatureData.LicenseEdition != "FREE")
                    {
                        OpenProjectReturnCode returnCode = OpenProjectReturnCode.FreeProjectSaveError;
                        if (signatureData.LicenseEdition == "ENTERPRISE")
                        {
                            returnCode = OpenProjectReturnCode.EnterpriseProjectSaveError;
                        }

                        IDialogService dialogService = ServicesLocator.Resolve<IDialogService>();
                        string title = ErrorRessourcesHelper.GetTitle(returnCode);
                        string message = ErrorRessourcesHelper.GetMessage(returnCode);
                        string img = ErrorRessourcesHelper.infoImageUri;

                        dialogService.ShowMessageBox(title, message, img, null, MessageBoxAction.Cancel, new MessageBoxAction { Name = "SaveAsFree", DisplayName = "Save as Free Edition", Action = () => { SaveOpenedExperienceToNewLocation(); return true; } });

                        return;
                    }

                    // The edition handling and the bookkeeping below run only when Serialize
                    // reports success. When it returns false, the project stays modified and no
                    // message is shown here.
                    if (ServicesLocator.Resolve<IPresentationService>().Serialize())
                    {
                        if (currentEdition != signatureData.LicenseEdition)
                        {
                            // When IsIncludedIn holds for the saved edition and the current one,
                            // the user is told about the edition change and the file is renamed
                            // with the current edition's extension.
                            if (LicenseEditionLevel.IsIncludedIn(signatureData.LicenseEdition, currentEdition))
                            {
                                // With a PRO license, this branch shows the
                                // ProjectEditionLevelDowngraded message. With ENTERPRISE, the
                                // message depends on whether the saved edition was FREE.
                                if (currentEdition == "PRO")
                                {
                                    IDialogService dialogService = ServicesLocator.Resolve<IDialogService>();
                                    string title = ErrorRessourcesHelper.GetTitle(OpenProjectReturnCode.ProjectEditionLevelDowngraded);
                                    string message = ErrorRessourcesHelper.GetMessage(OpenProjectReturnCode.ProjectEditionLevelDowngraded, ErrorRessourcesHelper.ApplicationEnum.Composer, currentEdition, GetUnavailableIA());
                                    string img = ErrorRessourcesHelper.infoImageUri;

                                    dialogService.ShowMessageBox(title, message, img, null, MessageBoxAction.OK);
                                }
                                else if (currentEdition == "ENTERPRISE")
                                {
                                    if (signatureData.LicenseEdition == "FREE")
                                    {
                                        IDialogService dialogService = ServicesLocator.Resolve<IDialogService>();
                                        string title = ErrorRessourcesHelper.GetTitle(OpenProjectReturnCode.ProjectEditionLevelUpgradedFromFreeToProEnt);
                                        string message = ErrorRessourcesHelper.GetMessage(OpenProjectReturnCode.ProjectEditionLevelUpgradedFromFreeToProEnt, ErrorRessourcesHelper.ApplicationEnum.Composer, currentEdition, GetUnavailableIA());
                                        string img = ErrorRessourcesHelper.infoImageUri;

                                        dialogService.ShowMessageBox(title, message, img, null, MessageBoxAction.OK);
                                    }
                                    else
                                    {
                                        IDialogService dialogService = ServicesLocator.Resolve<IDialogService>();
                                        string title = ErrorRessourcesHelper.GetTitle(OpenProjectReturnCode.ProjectEditionLevelUpgradedFromProToEnt);
                                        string message = ErrorRessourcesHelper.GetMessage(OpenProjectReturnCode.ProjectEditionLevelUpgradedFromProToEnt, ErrorRessourcesHelper.ApplicationEnum.Composer, currentEdition, GetUnavailableIA());
                                        string img = ErrorRessourcesHelper.infoImageUri;

                                        dialogService.ShowMessageBox(title, message, img, null, MessageBoxAction.OK);
                                    }
                                }
                                // We have to rename the file to make the player happy
                                string newPath = TelveFenFileHelper.RenameWithExtension(signedProject, currentEdition, ServicesLocator);

                                // Both Context and the presentation service follow the renamed
                                // file, so the next save and the recovery-file name use the new
                                // path.
                                Context.ProjectFileName = newPath;
                                m_refPresentationService.FileName = newPath;
                            }
                            else if (currentEdition == "PRO" && signatureData.LicenseEdition == "ENTERPRISE")
                            {
                                // Rename the project back to IFX
                                string newPath = TelveFenFileHelper.RenameWithExtension(signedProject, currentEdition, ServicesLocator);
                                // A PRO license saving a project signed ENTERPRISE renames it for
                                // the PRO edition without showing a message.
                                Context.ProjectFileName = newPath;
                                m_refPresentationService.FileName = newPath;
                            }
                        }

                        // The recovery copy is removed before the modified flag is cleared, so a
                        // later Backup starts from the saved file.
                        RemoveRecoveryFile();
                        Context.IsProjectModified = false;

                        if (ServicesLocator != null && ServicesLocator.HasService<IIFWMonitoringService>())
                        {
                            ServicesLocator.Resolve<IIFWMonitoringService>().SendIFSReport("XP_SAVED", 0, m_refPresentationService.PresentationModel != null ? m_refPresentationService.PresentationModel.Id : "");
                        }

                        StartupPanelVM currentPaneViewModel = XPPanelState.GetCurrentStartupPanel();
                        if (currentPaneViewModel != null && m_refPresentationService.PresentationModel != null)
                        {
                            string strID = m_refPresentationService.PresentationModel.Id;
                            // The stored entry for this ID is updated in place. When no entry
                            // exists, the project is registered with the panel instead.
                            var storedProject = currentPaneViewModel.LastOpenedItems.Where(item => item.ExperienceID == strID).FirstOrDefault();

                            if (storedProject != null)
                            {
                                //transform shared to own hosted if needed
                                if (storedProject.ExperienceType == ExperienceType.shared)
                                {
                                    // A shared entry that was not shared by this user becomes
                                    // hosted once it is saved locally.
                                    if (!storedProject.IsSharedByUser)
                                    {
                                        storedProject.ExperienceType = ExperienceType.hosted;
                                    }
                                }

                                // The stored config is rewritten only when the path actually
                                // changed, for example after an edition rename.
                                if (storedProject.Filename != Context.ProjectFileName)
                                {
                                    storedProject.Filename = Context.ProjectFileName;
                                    currentPaneViewModel.ChangeStoredConfigFromProject(storedProject);
                                }
                            }
                            else
                            {
                                currentPaneViewModel.RegisterExperienceChanges(strID, Context.ProjectFileName);
                            }
                        }

                        // After the first successful save, CloseProject no longer treats the
                        // project folder as throwaway.
                        m_bHasNeverBeenSaved = false;
                    }
                }
            }
            catch (Exception e)
            {
                // ShowExceptionDialog queues the message, so the user sees the error after this
                // method has returned.
                ShowExceptionDialog("Unable to save project", e);
            }
        }

        /// <summary>
        /// Checks first that saving is allowed. Opening the signed file also makes an unreadable
        /// project fail here with an error dialog. It then creates the save-as dialog, which is
        /// shown at once, and the write itself happens later in OnSaveAsSubmited.
        /// </summary>
        protected void SaveOpenedExperienceToNewLocation(string newLocationPath = null)
        {
            try
            {
                using (IFWSignedXml signedProject = new IFWSignedXml(Context.ProjectFileName))
                {
                    IFWSignatureData signatureData;
                    IFWLicenseService.Instance.CheckSignedDocument(signedProject, out signatureData);

                    string currentEdition = IFWLicenseService.Instance.EditionLevel;
                    // The same asset-availability refusal as for a plain save, so a project with
                    // unavailable assets cannot be copied to a new location either.
                    if (!SaveIsAllowed())
                    {
                        IDialogService dialogService = ServicesLocator.Resolve<IDialogService>();
                        string title = ErrorRessourcesHelper.GetTitle(OpenProjectReturnCode.IaMissingWhenTryingToSave);
                        string message = ErrorRessourcesHelper.GetMessage(OpenProjectReturnCode.IaMissingWhenTryingToSave, ErrorRessourcesHelper.ApplicationEnum.Composer, currentEdition, GetUnavailableIA());
                        string img = ErrorRessourcesHelper.warningImageUri;
                        MessageBoxDetails messageDetails = new MessageBoxDetails
                        {
                            ProjectEditionLevel = signatureData.LicenseEdition,
                            ProjectFilePath = Context.ProjectFileName
                        };

                        dialogService.ShowMessageBox(title, message, img, messageDetails, MessageBoxAction.OK);

                        return;
                    }
                }
            }
            catch (Exception e)
            {
                ShowExceptionDialog("Unable to save project", e);
                return;
            }

            // This flag only changes the mode of the save-as dialog; the save flow is the same for
            // both kinds.
            bool isSessionExperienceSavedAs = false;
            // A path containing "TelveFen_Session_" marks a session experience, and the dialog is
            // opened in that mode.
            if (Context != null && Context.ProjectFileName != null && Context.ProjectFileName.Contains("TelveFen_Session_"))
            {
                isSessionExperienceSavedAs = true;
            }

            // This assignment shows the dialog through HandleSaveAsDialogChanged and attaches the
            // submit and cancel handlers.
            SaveAsDialog = new SaveAsDialogVM(ServicesLocator, isSessionExperienceSavedAs);
        }

        /// <summary>
        /// Saving is allowed when the presentation exists and no external asset that has an asset
        /// type is unavailable in its catalog. Assets without an asset type are ignored, and a
        /// missing presentation gives false.
        /// </summary>
        protected bool SaveIsAllowed()
        {
            if (m_refPresentationService.Presentation != null)
            {
                var presentation = m_refPresentationService.Presentation;

                if (!presentation.ExternalAssets.Any(x => x.ExternalAssetType != null && !x.ExternalAssetType.Catalog.Descriptor.AvailabilityInfo.IsAvailable))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the project to the path chosen in the dialog. It stops auto-save and removes the
        /// old recovery file first, checks the Dropbox location, gives the presentation a new ID
        /// (keeping the old one as OriginalId) and serializes. On success it points Context at the
        /// new file, closes the dialog, reports, restarts auto-save, updates the panel and makes
        /// sure a space is selected.
        /// </summary>
        private void OnSaveAsSubmited(object sender, SellaNex.Events.IFWGenericEventArgs<Object> args)
        {
            // Auto-save is stopped and the recovery file of the old path is removed before Context
            // changes, because the recovery name is derived from Context.ProjectFileName.
            StopAutoSave();
            RemoveRecoveryFile();

            // Only leading and trailing space characters are trimmed. For example, "  My show "
            // becomes "My show", while tabs are kept.
            SaveAsDialog.PresentationName = SaveAsDialog.PresentationName.TrimStart(' ');
            SaveAsDialog.PresentationName = SaveAsDialog.PresentationName.TrimEnd(' ');

            //check if in synchronised dropbox folder
            try
            {
                // The target path is read from the sender, which is the dialog that raised
                // SubmitEvent.
                string presentationXmlPath = ((SaveAsDialogVM)sender).PresentationXmlPath;
                var returnCodeDropbox = BoxStorageHelper.CheckForDropboxPathInPresentation(ServicesLocator, presentationXmlPath);
                if (returnCodeDropbox == OpenProjectReturnCode.FilepathInDropboxSyncedFolder || returnCodeDropbox == OpenProjectReturnCode.FilepathInSharedDropboxSyncedFolder)
                {
                    DisplayDropboxWarning(returnCodeDropbox);
                }
                else if (returnCodeDropbox == OpenProjectReturnCode.FilepathInPublicDropboxSyncedFolder)
                {
                    throw new Exception("You cannot write an experience in TelveFen Dropbox folder! Please select another folder.");
                }

                // the original experience might have to be possed to the hosting service
                m_refPresentationService.StoreOriginalPresentationId();
                // The new ID makes the copy distinct from the source. The source ID stored just
                // before it becomes OriginalId, which the report and the panel cleanup below rely
                // on.
                m_refPresentationService.ChangePresentationId();
                // A false return from Serialize is turned into an exception, so both failure kinds
                // end in the same error dialog and early return.
                if (!m_refPresentationService.Serialize(presentationXmlPath))
                {
                    throw new Exception("Unable to save project");
                }

                m_bHasNeverBeenSaved = false;
            }
            catch (Exception e)
            {
                ShowExceptionDialog("Unable to save project", e);
                return;
            }

            // The copy is written by this user to a new place, so the read-only flag from the
            // source no longer applies.
            Context.IsProjectReadOnly = false;
            Context.ProjectFileName = ((SaveAsDialogVM)sender).PresentationXmlPath;

            // A marketplace project counts as saved only through save-as. CloseProject then
            // selects the panel tab with index 1.
            if (m_bIsMarketPlaceExperienceOpened)
            {
                m_bIsMarketPlaceExperienceSaved = true;
            }

            // Setting the property to null detaches the dialog's handlers, and the dialog is not
            // reused.
            SaveAsDialog = null; // disable the saveas dialog

            Context.IsProjectModified = false;

            if (ServicesLocator != null && ServicesLocator.HasService<IIFWMonitoringService>())
            {
                // The report pairs the original and new IDs, for example "OriginalID a1 | XPID
                // b2". It uses empty text when there is no model.
                ServicesLocator.Resolve<IIFWMonitoringService>().SendIFSReport("XP_SAVED_AS", 0, "OriginalID " + ((m_refPresentationService.PresentationModel != null) ? m_refPresentationService.PresentationModel.OriginalId : "") + " | XPID " + ((m_refPresentationService.PresentationModel != null) ? m_refPresentationService.PresentationModel.Id : ""));
            }
         
            StartAutoSave();

            StartupPanelVM currentPaneViewModel = XPPanelState.GetCurrentStartupPanel();
            if (currentPaneViewModel != null)
            {
                string strID = "";

                if (m_refPresentationService.PresentationModel != null)
                {
                    strID = m_refPresentationService.PresentationModel.Id;

                    string strOriginalID = ServicesLocator.Resolve<IPresentationService>().PresentationModel.OriginalId;
                    // A non-empty OriginalId that differs from the current ID marks a save-as
                    // copy. The panel entry for the original is removed only if it was an
                    // IsCreateMyXP item.
                    if (!string.IsNullOrEmpty(strOriginalID) && !strOriginalID.Equals(strID)) // it is a saveas
                    {
                        var item = currentPaneViewModel.LastOpenedItems.Where(itm => itm.ExperienceID == strOriginalID && itm.IsCreateMyXP).FirstOrDefault();
                        if (item != null)
                        {
                            currentPaneViewModel.RemoveFromXPPanel(item);
                        }
                    }
                }
                currentPaneViewModel.RegisterExperienceChanges(strID, Context.ProjectFileName);
            }

            // Select all space
            if (ServicesLocator.HasService<ISelectionService>() && ServicesLocator.HasService<IPresentationService>())
            {
                // When nothing is selected after the save, the first space is selected, if the
                // model has spaces.
                SpaceModel selectedSpace = ServicesLocator.Resolve<ISelectionService>().GetSelectedSpace();

                if (selectedSpace == null)
                {
                    var presentationService = ServicesLocator.Resolve<IPresentationService>();
                    if (presentationService.PresentationModel != null && presentationService.PresentationModel.Spaces != null && presentationService.PresentationModel.Spaces.Count != 0)
                    {
                        SpaceModel firstSpace = presentationService.PresentationModel.Spaces.FirstOrDefault();
                        ServicesLocator.Resolve<ISelectionService>().Select(firstSpace);
                    }
                }
            }
        }

        /// <summary>
        /// Cancelling only drops the dialog; auto-save and the recovery file are left as they were.
        /// </summary>
        private void OnSaveAsCancelled(object sender, SellaNex.Events.IFWGenericEventArgs<Object> args)
        {
            SaveAsDialog = null;
        }

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the elapsed
        /// handler moves Backup onto the main thread.
        /// </summary>
        private Timer m_refAutoSaveTimer;
        /// <summary>
        /// True from project creation until the first successful save. CloseProject reads it and
        /// then resets it.
        /// </summary>
        private bool m_bHasNeverBeenSaved;
        /// <summary>
        /// Set when the opened project matches a marketplace entry on the startup panel. It is
        /// reset in CloseProject.
        /// </summary>
        private bool m_bIsMarketPlaceExperienceOpened;
        private bool m_bIsMarketPlaceExperienceSaved;

        /// <summary>
        /// Creates the timer but leaves it disabled. AutoReset keeps its default of true, so once
        /// started it fires every 60000 ms until StopAutoSave.
        /// </summary>
        protected void InitializeAutoSave()
        {
            m_refAutoSaveTimer = new Timer();
            m_refAutoSaveTimer.Elapsed += OnAutoSaveTimerElapsed;
            m_refAutoSaveTimer.Interval = 60000; // 1 minute = 60.000 ms
        }

        protected void StartAutoSave()
        {
            // Throws if InitializeAutoSave has not run yet, because the timer field is still null.
            m_refAutoSaveTimer.Enabled = true;
        }

        protected void OnAutoSaveTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Backup reads the model and the undo manager, so it runs through the invocation
            // service on the main thread rather than on the timer's thread.
            this.ServicesLocator.Resolve<IIFWInvokationService>().InvokeOnMainThread(() =>
            {
                Backup();
            });
        }

        protected void StopAutoSave()
        {
            m_refAutoSaveTimer.Enabled = false;
            // Clearing the change flag makes the next tick after a restart skip the backup until a
            // new model change sets the flag again.
            m_bChangedSinceLastBackup = false;
        }

        /// <summary>
        /// Set by OnPresentationModelModified and cleared after a successful backup or by
        /// StopAutoSave. Backup does nothing while it is false.
        /// </summary>
        private bool m_bChangedSinceLastBackup;

        /// <summary>
        /// Writes a signed recovery copy when the model changed since the last backup and saving is
        /// allowed. It serializes to a random temp file with undo suspended, signs that file, then
        /// moves it into the recovery-file name. Errors are logged at Info level and the timer
        /// keeps running.
        /// </summary>
        protected void Backup()
        {
            try
            {
                if (m_bChangedSinceLastBackup && m_refPresentationService.PresentationModel != null && SaveIsAllowed())
                {
                    // stock the state of modification and restaure it after the serailize (we don't want the modification due to the serialize)
                    bool isPresentationModified = Context.IsProjectModified;

                    // While an undoable action is being recorded, the tick is skipped and the
                    // change flag stays set, so the next tick tries again.
                    if (ServicesLocator != null && ServicesLocator.HasService<IUndoManagerService>())
                    {
                        if (ServicesLocator.Resolve<IUndoManagerService>().IsRecordingAction(m_refPresentationService.PresentationModel))
                        {
                            return;
                        }

                        // Undo is suspended so that serialization changes are not recorded as user
                        // actions.
                        ServicesLocator.Resolve<IUndoManagerService>().DisableUndoManagement(m_refPresentationService.PresentationModel);
                    }

                    var serializer = new Serializer();
                    serializer.ServicesLocator = ServicesLocator;

                    string directory = IFWFileHelper.GetSessionTempDirectory("IFX");
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    // Path.GetRandomFileName already includes a random extension, so the temp name
                    // looks like "x3k9a2bd.q1z.ifx".
                    string fileName = Path.Combine(directory, Path.GetRandomFileName() + ".ifx");
                    // The model is written to the temp file first, so an interrupted write cannot
                    // damage the existing recovery file.
                    serializer.SerializeFile(m_refPresentationService.PresentationModel, fileName, false, false);

                    if (ServicesLocator != null && ServicesLocator.HasService<IUndoManagerService>())
                    {
                        ServicesLocator.Resolve<IUndoManagerService>().EnableUndoManagement(m_refPresentationService.PresentationModel);
                    }

                    // The temp copy is signed with the model ID before it replaces the recovery
                    // file. Restore later checks this signature.
                    IFWLicenseService.Instance.SignDocument(fileName, m_refPresentationService.PresentationModel.Id, false);

                    // The recovery name is derived from the project path, so it changes whenever
                    // Context.ProjectFileName changes. This is why that path is cleared only after
                    // RemoveRecoveryFile.
                    string fileNameRecyclage = TelveFenFileHelper.GetRecoveryFileName(Context.ProjectFileName);
                    serializer.ReplaceFileFromTemp(fileNameRecyclage, fileName);

                    m_bChangedSinceLastBackup = false;
                    // Restores the modified flag saved before serialization, so a backup does not
                    // itself mark the project modified or unmodified.
                    Context.IsProjectModified = isPresentationModified;
                }
            }
            catch (Exception e)
            {
                // Only the stack trace is logged, not the exception message.
                Logger.Info("Unable to serialize recovery copy, due to exception : " + e.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Called before parsing a writable project. If a recovery file exists with a valid
        /// signature, the user is asked whether to reopen with it. Yes moves the current file to
        /// "&lt;path&gt;.old", replacing any earlier .old file, moves the recovery file into place
        /// and reloads. In every case the recovery file is then deleted; File.Delete does nothing
        /// when it has already been moved.
        /// </summary>
        protected void Restore(IFWSignedXml signedProject)
        {
            string strRecoveryFile = TelveFenFileHelper.GetRecoveryFileName(signedProject.FilePath);
            if (File.Exists(strRecoveryFile))
            {
                bool bIsValidSignature = false;

                using (IFWSignedXml signedRecovery = new IFWSignedXml(strRecoveryFile))
                {
                    try
                    {
                        IFWSignatureData nature;
                        // When the check throws, the signature could not be verified and restore
                        // is skipped; a null result is logged as a corrupted signature.
                        IFWLicenseService.Instance.CheckSignedDocument(signedRecovery, out nature);
                        // no exception: signature is valid
                        if (nature != null)
                        {
                            bIsValidSignature = true;
                        }
                        else
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to restore recovery file because its signature is corrupted.", IFWLogPriority.Low);
                        }
                    }
                    catch (Exception e)
                    {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to restore recovery file because we cannot check its signature.", e, IFWLogPriority.Low);
                    }
                }

                if (bIsValidSignature)
                {
                    // The waiting dialog is paused so the recovery question is not hidden behind
                    // it, and resumed after the answer.
                    ServicesLocator.Resolve<IWaitingDialogService>().Pause();
                    ServicesLocator.Resolve<IDialogService>().ShowMessageBox("TelveFen Composer – Project Recovery", "A copy of your project was saved just before TelveFen Composer stopped. Restart Composer with your last changes?",
                                                                             ErrorRessourcesHelper.questionImageUri,
                                                                             null,
                                                                             new MessageBoxAction()
                                                                             {
                                                                                 Name = "Yes",
                                                                                 Action = () =>
                                                                                              {
                                                                                                  // open the recyclage file
                                                                                                  // remove crypted file
                                                                                                  string fileNameDefault = signedProject.FilePath + ".old";
                                                                                                  // The old backup is deleted only if its name cannot
                                                                                                  // collide with the project or recovery path, so
                                                                                                  // File.Move to that name can succeed.
                                                                                                  if (File.Exists(fileNameDefault) && fileNameDefault != signedProject.FilePath && fileNameDefault != strRecoveryFile)
                                                                                                  {
                                                                                                      File.Delete(fileNameDefault);
                                                                                                  }

                                                                                                  // copy the existing file in the crypted file
                                                                                                  if (File.Exists(signedProject.FilePath))
                                                                                                  {
                                                                                                      // The current project is kept as "<path>.old" rather
                                                                                                      // than deleted, so the pre-crash file is still on
                                                                                                      // disk after recovery.
                                                                                                      File.Move(signedProject.FilePath, fileNameDefault);
                                                                                                  }

                                                                                                  if (File.Exists(strRecoveryFile))
                                                                                                  {
                                                                                                      File.Move(strRecoveryFile, signedProject.FilePath);
                                                                                                  }

                                                                                                  // ReLoad the file
                                                                                                  try
                                                                                                  {
                                                                                                      // The signed document is reloaded after the swap. A
                                                                                                      // failure is logged at High priority, and the action
                                                                                                      // still returns true.
                                                                                                      signedProject.ReloadFile(null);
                                                                                                  }
                                                                                                  catch (Exception e)
                                                                                                  {
                                                                                                      IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to reload sign project after recovery: '" + signedProject.FilePath + "'.", e, IFWLogPriority.High);
                                                                                                  }
                                                                                                  return true;
                                                                                              }
                                                                             },
                                                                             new MessageBoxAction() { Name = "No", IsDefaultAction = true });
                    // Runs after either answer. "No" is the default action, so closing the box
                    // without a choice keeps the current project.
                    ServicesLocator.Resolve<IWaitingDialogService>().Resume();
                }

                // Remove recovery file
                File.Delete(strRecoveryFile);
            }
        }

        private void RemoveRecoveryFile()
        {
            string strRecoveryFile = String.Empty;

            try
            {
                // The recovery name for the current project path. Any failure, including on an
                // empty path, is only logged at Low priority.
                strRecoveryFile = TelveFenFileHelper.GetRecoveryFileName(Context.ProjectFileName);

                if (strRecoveryFile != null && File.Exists(strRecoveryFile))
                {
                    File.Delete(strRecoveryFile);
                }
            }
            catch (Exception exception)
            {
                IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Unable to remove the file :" + strRecoveryFile + ". " + exception, IFWLogPriority.Low);
            }
        }

        protected void RestoreFromCloud(string experienceID, bool closeComposer = false)
        {
            // Returns to the panel with download arguments for this ID. CloseComposerAfterDownload
            // carries a pending exit through the download.
            RequestSwitchState(typeof(XPPanelState), false, new XPPanelDownloadArguments()
            {
                ExperienceId = experienceID,
                CloseComposerAfterDownload = closeComposer
            });
        }

        /// <summary>
        /// Returns true when the project may be closed now. The first phase handles shared projects
        /// with write access: it offers publish, local save, replace with the cloud original, or
        /// cancel. The second phase asks a plain save question when the project is still modified.
        /// Choices that start a later flow mark asyncActionPending so a pending exit is cancelled.
        /// </summary>
        protected bool PrepareForClose()
        {
            // Unlock the experience
            StartupPanelVM value = XPPanelState.GetCurrentStartupPanel();
            // Set by the actions that finish later, through a state switch (publish, restore from
            // cloud), rather than within this call.
            bool asyncActionPending = false;
            bool userCanceled = false;

            if (value != null)
            {
                // The shared-project phase runs only with a startup panel, an open model and write
                // access to the shared project.
                if (m_refPresentationService.PresentationModel != null && value.IsSharedExperienceWithWrittenAccess(m_refPresentationService.PresentationModel.Id))
                {
                    string strExperienceID = m_refPresentationService.PresentationModel.Id;

                    // A modified shared project that is read-only gets no prompt in this phase and
                    // falls through to the generic save question.
                    if (Context.IsProjectModified)
                    {
                        if (!Context.IsProjectReadOnly)
                        {
                            string messageResult = ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                                "Publish shared experience?",
                                "You modified this shared experience but haven't published the changes. How do you want to proceed?",
                                ErrorRessourcesHelper.warningImageUri,
                                null,
                                new MessageBoxAction { Name = "SaveAndPublish", DisplayName = "Save & Publish", Action = () => { PublishExperience(true, Context.ExitRequested); asyncActionPending = true; return true; } },
                                new MessageBoxAction { Name = "SaveLocallyOnly", DisplayName = "Save locally only", Action = () =>
                                                                                                                             {
                                                                                                                                 // A FREE edition with changes saves through
                                                                                                                                 // PainWindowState; other editions save in place.
                                                                                                                                 if (Context != null && Context.IsProjectModified && IFWLicenseService.Instance.EditionLevel == "FREE")
                                                                                                                                 {
                                                                                                                                     RequestSwitchState(typeof(PainWindowState), true, new PainWindowSaveArguments(false, false, false));
                                                                                                                                 }
                                                                                                                                 else
                                                                                                                                 {
                                                                                                                                     SaveOpenedExperience();
                                                                                                                                 }
                                                                                                                                 return true;
                                                                                                                             } },
                                new MessageBoxAction { Name = "ReplaceWithOriginal", DisplayName = "Replace with original", Action = () => { CloseProject(); RestoreFromCloud(strExperienceID, Context.ExitRequested); asyncActionPending = true; return true; } },
                                new MessageBoxAction { Name = "Cancel", DisplayName = "Cancel", IsDefaultAction = true, Action = () =>
                                                                                                                                 {
                                                                                                                                     // Cancel
                                                                                                                                     return true;
                                                                                                                                 } });

                            // Only an explicit Cancel stops the close. The other choices have
                            // already run their actions, and the method goes on to the generic
                            // save question.
                            if (messageResult == MessageBoxAction.Cancel.Name)
                            {
                                userCanceled = true;
                            }
                        }
                    }
                    else
                    {
                        // An unmodified shared project is unlocked straight away unless
                        // IsNewLocalOldCloud reports that the local copy is newer than the cloud,
                        // in which case publishing is offered.
                        if (!value.IsNewLocalOldCloud(m_refPresentationService.PresentationModel.Id, Context.ProjectFileName))
                        {
                            value.UnlockExperience(m_refPresentationService.PresentationModel.Id);
                        }
                        else
                        {
                            string messageResult = ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                                "Publish shared experience?",
                                "You modified this shared experience but haven't published the changes. How do you want to proceed?",
                                ErrorRessourcesHelper.warningImageUri,
                                null,
                                new MessageBoxAction { Name = "PublishAndClose", DisplayName = "Publish", Action = () => { PublishExperience(true, Context.ExitRequested); asyncActionPending = true; return true; } },
                                new MessageBoxAction { Name = "CloseWithoutPublishing", DisplayName = "Close without publishing", Action = () =>
                                                                                                                                          {
                                                                                                                                              // Closing without publishing leaves the shared
                                                                                                                                              // project locked; only the branch above unlocks it.
                                                                                                                                              return true;
                                                                                                                                          } },
                                new MessageBoxAction { Name = "ReplaceWithOriginal", DisplayName = "Replace with original", Action = () => { CloseProject(); RestoreFromCloud(strExperienceID, Context.ExitRequested); asyncActionPending = true; return true; } },
                                new MessageBoxAction { Name = "Cancel", DisplayName = "Cancel", IsDefaultAction = true, Action = () =>
                                                                                                                                 {
                                                                                                                                     // Cancel
                                                                                                                                     return true;
                                                                                                                                 } });

                            if (messageResult == MessageBoxAction.Cancel.Name)
                            {
                                userCanceled = true;
                            }
                        }
                    }
                }
            }

            // Check synchronous ending conditions
            if (asyncActionPending)
            {
                // A publish or restore must finish before the application exits, so the exit is
                // cancelled here. Those flows carry ExitRequested forward as their own
                // close-composer flag.
                if (Context.ExitRequested)
                {
                    Context.CancelExit();
                }
            }

            if (userCanceled)
            {
                return false;
            }

            // Save opened experience if needed
            if (Context.IsProjectModified && m_refPresentationService.PresentationModel != null)
            {
                // Set by the Yes action when it hands the save to PainWindowState. Closing must
                // then wait for that window, so the method returns false.
                bool bIsPainWindowShown = false;
                // Asked only while the project is still modified. A "Save & Publish" or local save
                // in the first phase has usually cleared the flag already, so this question is
                // skipped.
                string messageResult = ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                    "TelveFen Composer",
                    "Do you want to save changes to the project ?",
                    ErrorRessourcesHelper.questionImageUri,
                    null,
                    new MessageBoxAction { Name = "Yes", Action = () =>
                                                                  {
                                                                      if (Context != null && Context.IsProjectModified && IFWLicenseService.Instance.EditionLevel == "FREE")
                                                                      {
                                                                          bIsPainWindowShown = true;
                                                                          // The save window gets the close flag and the
                                                                          // current ExitRequested value, so it can finish the
                                                                          // close or exit itself.
                                                                          RequestSwitchState(typeof(PainWindowState), true, new PainWindowSaveArguments(false, true, Context.ExitRequested));
                                                                      }
                                                                      else
                                                                      {
                                                                          SaveOpenedExperience();
                                                                      }
                                                                      return true;
                                                                  } },
                    new MessageBoxAction { Name = "No", Action = () =>
                                                                 {
                                                                     // "No" closes without saving. Because it does not
                                                                     // cancel, the method returns true and the changes
                                                                     // are discarded.
                                                                     return true;
                                                                 } },
                    new MessageBoxAction { Name = "Cancel", Action = () =>
                                                                     {
                                                                         // Cancel
                                                                         return true;
                                                                     }, IsDefaultAction = true });

                // Cancel (also the default) or a deferred FREE save both stop the close. Yes with
                // an in-place save and No both let it proceed.
                if (messageResult == MessageBoxAction.Cancel.Name || bIsPainWindowShown)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tears down the open project. The order is significant: the resources folder is read
        /// before the presentation is cleared, the recovery file is removed before ProjectFileName
        /// is emptied (its name depends on that path), and modification tracking is muted while
        /// clearing. Unused resources are then deleted in the background, and the folders of
        /// never-saved projects go to the recycle bin. The per-project flags are reset at the end.
        /// </summary>
        protected void CloseProject()
        {
            string projectResourceFolder = string.Empty;
            if (m_refPresentationService != null && m_refPresentationService.PresentationFolders != null)
            {
                // The absolute resources folder is read first because the background cleanup and
                // the never-saved deletion both need it after Clear.
                projectResourceFolder = m_refPresentationService.PresentationFolders.GetAbsoluteResourcesFolder();
            }

            RemoveRecoveryFile();

            StopAutoSave();

            // Remove Player snapshots when closing XP
            string strSnapshotsDir = null;

            if (ServicesLocator != null && ServicesLocator.HasServiceForInterface<IIFWRuntimeService>())
            {
                IIFWRuntimeService runtimeService = ServicesLocator.Resolve<IIFWRuntimeService>();
                if (runtimeService.RuntimeLocalPath != null && runtimeService.RuntimeDataPath != null)
                {
                    // For example, a local path C:\R and data path Data give the folder
                    // C:\R\Data\Snapshots\Temp, which is deleted if it exists.
                    strSnapshotsDir = Path.Combine(Path.Combine(runtimeService.RuntimeLocalPath, runtimeService.RuntimeDataPath), "Snapshots\\Temp");

                    if (Directory.Exists(strSnapshotsDir))
                    {
                        IFWFileHelper.DeleteDirectory(strSnapshotsDir);
                    }
                }
            }

            // Emptying the path makes IsAnyXPOpened false, so Save, Save as, Close and Publish are
            // disabled from here on.
            Context.ProjectFileName = string.Empty;

            //disable experience modification event
            m_bIgnoreExperienceModification = true;

            // clear workspace content
            if (m_refPresentationService != null)
            {
                // Clearing the presentation raises ClearedEvent, whose handler detaches the model
                // events and resets undo state, while the ignore flag stays set.
                m_refPresentationService.Clear();
            }

            if (ServicesLocator != null && ServicesLocator.HasService<ISelectionService>())
            {
                // The selection is cleared so no selection points into the cleared model.
                ServicesLocator.Resolve<ISelectionService>().UnselectAll(false);
            }

            // clear all unused ressources (in background)
            if (ServicesLocator != null && ServicesLocator.HasService<IResourcesLibraryService>())
            {
                var resourcesLibService = ServicesLocator.Resolve<IResourcesLibraryService>();
                // The task captures the folder path computed before Clear, so it can still find
                // the old project's resources after the presentation is gone.
                IFWTaskManager.StartNewTask<bool>("ClearUnusedResources", monitor =>
                                                                              {
                                                                                  if (resourcesLibService != null)
                                                                                  {
                                                                                      resourcesLibService.DeleteUnusedResources(true, projectResourceFolder);
                                                                                  }
                                                                                  return true;
                                                                              });
            }


            // clear file exception service
            if (ServicesLocator != null && ServicesLocator.HasService<IFileExceptionService>())
            {
                ServicesLocator.Resolve<IFileExceptionService>().ResetFileExceptions();
            }

            // For example, a new project with resources at C:\P\Demo\Resources that was never
            // saved has C:\P\Demo moved to the recycle bin. If that move fails, its contents are
            // moved first.
            if (m_bHasNeverBeenSaved && !String.IsNullOrEmpty(projectResourceFolder))
            {
                // When deleting a project, delete the complete directory when it's not the root directory
                // of the project archive (myXP is an exception because double archives are created for 
                // downloaded myXP archive File/Open/Back status)
                string projectRootFolder = Path.GetDirectoryName(projectResourceFolder);

                if (IFWFileHelper.MoveDirectoryToRecycleBin(projectRootFolder))
                {
                    IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Directory successfully deleted: " + projectRootFolder, IFWLogPriority.Low);
                }
                else
                {
                    if (IFWFileHelper.MoveDirectoryContentsFirstToRecycleBin(projectRootFolder))
                    {
                        IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Directory successfully deleted: " + projectRootFolder, IFWLogPriority.Low);
                    }
                }
            }

            // After a marketplace project was saved through save-as, the startup panel opens on
            // the tab with index 1.
            if (m_bIsMarketPlaceExperienceOpened && m_bIsMarketPlaceExperienceSaved)
            {
                var xpPanel = XPPanelState.GetCurrentStartupPanel();
                if (xpPanel != null)
                {
                    // Selected the MyXp tab by default
                    xpPanel.SelectedTab = 1;
                }
            }

            // These three flags belong to one project and are cleared here, so the next project
            // starts from the defaults.
            m_bHasNeverBeenSaved = false;
            m_bIsMarketPlaceExperienceOpened = false;
            m_bIsMarketPlaceExperienceSaved = false;

            // verify disposable objects unassignments
            if (m_refPresentationService != null)
            {
                // The presentation service checks that design view models of these types were
                // released. Other view-model types are not checked here.
                m_refPresentationService.CheckDisposablesUnassignments<IFWViewModel>(
                    item => (
                        //Presentation Model View is checked in the PresentationModelView so it is not necessary here
                               item.GetType().IsInheritingType(typeof(AbstractDesignCompositeVM))
                               || item.GetType().IsInheritingType(typeof(DesignNamedValueVM))
                               //data binding
                               || item.GetType().IsInheritingType(typeof(DesignTriggerVM))
                               || item.GetType().IsInheritingType(typeof(DesignActionVM))
                               //args (!!!! data bindings not disposed !!!!)
                               || item.GetType().IsInheritingType(typeof(DesignTriggerArgumentVM))
                               || item.GetType().IsInheritingType(typeof(DesignActionArgumentVM))));
            }

            //enable back experience modification
            m_bIgnoreExperienceModification = false;
        }

        /// <summary>
        /// Returns false only when the user cancels at the unused-resources prompt. With no
        /// resources library service, or when every resource is referenced or is an icon resource,
        /// it returns true without asking.
        /// </summary>
        private bool PrepareProjectForUpload()
        {
            if (ServicesLocator == null || !ServicesLocator.HasService<IResourcesLibraryService>())
            {
                //no library service: unable to prepare project
                return true;
            }

            bool unusedResourceFound = false;
            var resourcesLibrary = ServicesLocator.Resolve<IResourcesLibraryService>();
            var resources = resourcesLibrary.Resources;

            if (resources != null)
            {
                foreach (var resource in resources)
                {
                    // A resource counts as unused when it is not referenced and is not an icon
                    // resource. The loop keeps scanning after the first match, but the result is
                    // the same.
                    if (resource != null && !resource.IsReferenced && !resource.IsIconResource)
                    {
                        unusedResourceFound = true;
                    }
                }
            }

            // "Remove then Publish" deletes the unused resources before returning, and "Publish
            // Everything" keeps them. The checkbox ID is what lets this prompt be suppressed.
            if (unusedResourceFound)
            {
                //ask user for confirmation
                var result = ServicesLocator.Resolve<IDialogService>()
                                            .ShowMessageBoxWithCheckBox(
                                                new MessageBoxCheckBoxInfos {CheckBoxId = "UnusedResourcesCleanUpMessageBox", CheckBoxMessage = "Don't show again."},
                                                ErrorRessourcesHelper.GetTitle(TelveFenErrorCode.Code_10002),
                                                ErrorRessourcesHelper.GetMessage(TelveFenErrorCode.Code_10002),
                                                ErrorRessourcesHelper.infoImageUri,
                                                null,
                                                false,
                                                new MessageBoxAction {Name = "RemoveThenPublish", DisplayName = "Remove then Publish", Action = () => { resourcesLibrary.CleanUnusedResources(); return true; }},
                                                new MessageBoxAction {Name = "PublishEverything", DisplayName = "Publish Everything", Action = () => { return true; }},
                                                new MessageBoxAction {Name = "Cancel", DisplayName = "Cancel", Action = () => { return true; }, IsDefaultAction = true});

                if (result == MessageBoxAction.Cancel.Name)
                {
                    //User has canceled the continue background task..  We can't do it
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Saves and then, if the project is no longer modified, switches to the panel to publish
        /// it. A modified FREE project, unless ignorePainWindow is set, is sent to PainWindowState
        /// with the publish flag instead, and the close flags travel with it.
        /// </summary>
        private void PublishExperience(bool closeXP = false, bool closeComposer = false, bool ignorePainWindow = false)
        {
            if (PrepareProjectForUpload())
            {
                if (!ignorePainWindow && Context != null && Context.IsProjectModified && IFWLicenseService.Instance.EditionLevel == "FREE")
                {
                    // After this switch the project is still modified, so the check below logs a
                    // "still modified" error and does not publish from here.
                    RequestSwitchState(typeof(PainWindowState), true, new PainWindowSaveArguments(true, closeXP, closeComposer));
                }
                else
                {
                    SaveOpenedExperience();
                }

                // Publishing goes ahead only after a save that cleared the modified flag. A
                // refused or failed save leaves it set, and only an error is logged.
                if (!Context.IsProjectModified)
                {
                    if (m_refPresentationService != null && m_refPresentationService.PresentationModel != null)
                    {
                        string experienceToPublish = m_refPresentationService.PresentationModel.Id;

                        // ReturnToPreviousStateAfterPublish is the inverse of closeXP. For
                        // example, with closeXP false the panel returns to the workspace after
                        // publishing.
                        RequestSwitchState(typeof(XPPanelState), true, new XPPanelPublishArguments()
                        {
                            ExperienceId = experienceToPublish,
                            ReturnToPreviousStateAfterPublish = !closeXP,
                            CloseComposerAfterPublish = closeComposer
                        });
                    }
                    else
                    {
                        // With no model to publish, the state goes back to the panel without
                        // publish arguments.
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "No XP to publish... Go back to XP panel.", IFWLogPriority.High);
                        RequestSwitchState(typeof(XPPanelState), false, null);
                    }
                }
                else
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to publish experience because the project is still modified. " + Context.ProjectFileName, IFWLogPriority.High);
                }
            }
        }

        /// <summary>
        /// Joins the names of external assets that have an asset type and are unavailable,
        /// separated by ", ". For example, two such assets "Map" and "Chart" give "Map, Chart", and
        /// none gives an empty string.
        /// </summary>
        private string GetUnavailableIA()
        {
            string errorList = "";
            foreach (var asset in m_refPresentationService.Presentation.ExternalAssets)
            {
                if (asset.ExternalAssetType != null && !asset.ExternalAssetType.Catalog.Descriptor.AvailabilityInfo.IsAvailable)
                {
                    if (errorList.Length > 0)
                    {
                        errorList += ", ";
                    }

                    errorList += asset.Name;
                }
            }

            return errorList;
        }

        /// <summary>
        /// Checks that every file or folder referenced by a resource or by one of its dependencies
        /// exists, and that each file has the size recorded in the model. It returns false and logs
        /// at the first mismatch. Play-only opens use it to decide whether the preview may run.
        /// </summary>
        private bool VerifyModelResources()
        {
            if (m_refPresentationService != null && m_refPresentationService.PresentationModel != null && m_refPresentationService.PresentationModel.Resources != null)
            {
                foreach (ResourceModel resModel in m_refPresentationService.PresentationModel.Resources)
                {
                    if (resModel != null)
                    {
                        // Verify resource
                        string stringPath = string.Empty;

                        // Data and explicit URIs resolve to a local path through a Uri object.
                        // Local URIs are joined to the presentation folder. Other value kinds
                        // leave the path empty, and the resource is not checked.
                        if (resModel.DefaultValue is DataUriValueModel || resModel.DefaultValue is ExplicitUriValueModel)
                        {
                            Uri uri = null;

                            // E.g. In media console
                            if (resModel.DefaultValue is DataUriValueModel)
                            {
                                // For a data URI, the Uri comes from the resource's RuntimeData,
                                // not from the value model.
                                uri = resModel.RuntimeData as Uri;
                            }
                            // E.g. In player
                            else
                            {
                                uri = resModel.DefaultValue.Data as Uri;
                            }

                            if (uri != null)
                            {
                                stringPath = uri.LocalPath;
                            }
                        }
                        else if (resModel.DefaultValue is LocalUriValueModel)
                        {
                            LocalUriValueModel localUriValueModel = resModel.DefaultValue as LocalUriValueModel;
                            // For example, folder C:\Proj and relative path media\a.png give
                            // C:\Proj\media\a.png.
                            stringPath = ServicesLocator.Resolve<IPresentationService>().Folder + "\\" + localUriValueModel.LocalRelativePath;
                        }

                        // Snapshot resources and resources with no resolvable path are skipped.
                        if (!String.IsNullOrEmpty(stringPath) && resModel.Type != "snapshot")
                        {
                            if (File.Exists(stringPath))
                            {
                                FileInfo fileInfo = new FileInfo(stringPath);

                                // A file whose size differs from the recorded Length fails the
                                // check. For example, 1024 bytes on disk against 1000 in the model
                                // returns false.
                                if (fileInfo.Length != resModel.Length)
                                {
                                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Play Only corrupted experience. The following resource doesn't have the expected size: " + stringPath + ". ", IFWLogPriority.High);
                                    return false;
                                }
                            }
                            else if (!Directory.Exists(stringPath))
                            {
                                // A path that is neither an existing file nor an existing
                                // directory is treated as a missing resource.
                                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Play Only corrupted experience. The following resource doesn't exist: " + stringPath + ". ", IFWLogPriority.High);
                                return false;
                            }
                        }

                        // Verify resource dependencies
                        if (resModel.Dependencies != null)
                        {
                            // Dependencies are checked even when the resource itself had no
                            // checkable path.
                            foreach (ResourceDependencyModel depModel in resModel.Dependencies)
                            {
                                if (depModel != null)
                                {
                                    string depStringPath = string.Empty;

                                    if (depModel.URI is DataUriValueModel || depModel.URI is ExplicitUriValueModel)
                                    {
                                        Uri uri = null;

                                        // E.g. In media console
                                        if (depModel.URI is DataUriValueModel)
                                        {
                                            // For a dependency data URI, the Uri comes from the
                                            // value model's Data, unlike resources, which use
                                            // RuntimeData.
                                            uri = (depModel.URI as DataUriValueModel).Data as Uri;
                                        }
                                        // E.g. In player
                                        else
                                        {
                                            uri = depModel.URI.Data as Uri;
                                        }

                                        if (uri != null)
                                        {
                                            depStringPath = uri.LocalPath;
                                        }
                                    }
                                    else if (depModel.URI is LocalUriValueModel)
                                    {
                                        LocalUriValueModel localUriValueModel = depModel.URI as LocalUriValueModel;
                                        depStringPath = ServicesLocator.Resolve<IPresentationService>().Folder + "\\" + localUriValueModel.LocalRelativePath;
                                    }

                                    if (!String.IsNullOrEmpty(depStringPath))
                                    {
                                        if (File.Exists(depStringPath))
                                        {
                                            FileInfo fileInfo = new FileInfo(depStringPath);

                                            // Dependency files are compared against the
                                            // dependency's own Length, not the parent resource's.
                                            if (fileInfo.Length != depModel.Length)
                                            {
                                                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Play Only corrupted experience. The following resource dependency doesn't have the expected size: " + depStringPath + ". ", IFWLogPriority.High);
                                                return false;
                                            }
                                        }
                                        else if (!Directory.Exists(depStringPath))
                                        {
                                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Play Only corrupted experience. The following resource dependency doesn't exist: " + depStringPath + ". ", IFWLogPriority.High);
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Also true when there is no presentation, no model or no resources list, so a missing
            // model does not by itself block the preview.
            return true;
        }

        #region Util methods

        private void DisplayDropboxWarning(OpenProjectReturnCode returnCode)
        {
            IDialogService dialogService = ServicesLocator.Resolve<IDialogService>();
            // The checkbox ID lets the user suppress this warning. The chosen action is not used,
            // so the caller goes on whatever the user clicks.
            var messageDialog = dialogService.ShowMessageBoxWithCheckBox(
                                                new MessageBoxCheckBoxInfos {CheckBoxId = "DropboxWarningMessageBox", CheckBoxMessage = "Don't show again."},
                                                ErrorRessourcesHelper.GetTitle(returnCode),
                                                ErrorRessourcesHelper.GetMessage(returnCode),
                                                ErrorRessourcesHelper.warningImageUri,
                                                null,
                                                true,
                                                MessageBoxAction.OK);
        }

        private void ShowPresentationOperationException(string title, Exception e)
        {
            // The waiting dialog is closed synchronously, so it is gone before the queued error
            // message appears.
            IWaitingDialogService waitingDialogService = ServicesLocator.Resolve<IWaitingDialogService>();
            if(waitingDialogService != null)
            {
                waitingDialogService.Close();
            }

            ShowExceptionDialog(title, e);
        }

        /// <summary>
        /// Queues the message on the calling thread's dispatcher at the default priority, so it
        /// appears after the current work has finished. The box shows only the exception's Message
        /// under the given title.
        /// </summary>
        private void ShowExceptionDialog(string title, Exception e)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(
                new Action(() =>
                {
                    if (m_bCanShowErrorDialog)
                    {
                        // The flag is cleared before the box is shown and set again after
                        // ShowMessageBox returns, so only one error box is shown at a time.
                        m_bCanShowErrorDialog = false;
                        ServicesLocator.Resolve<IDialogService>().ShowMessageBox(title, e.Message, ErrorRessourcesHelper.errorImageUri, null, MessageBoxAction.OK);
                        m_bCanShowErrorDialog = true;
                    }
                }));
        }
        #endregion

        #endregion private methods

        /// <summary>
        /// The setter is protected, so only this class and its subclasses can replace the command.
        /// The constructor wires it to ExecuteUndoCommand and CanExecuteUndoCommand.
        /// </summary>
        public IFWDelegateCommand UndoCommand
        {
            get
            {
                return m_refUndoCommand;
            }
            protected set
            {
                var refOldValue = m_refUndoCommand;

                if (ValidateUndoCommandChange(refOldValue, value))
                {
                    m_refUndoCommand = value;
                    HandleUndoCommandChanged(refOldValue, m_refUndoCommand);
                    NotifyPropertyChanged("UndoCommand");
                    this.RaiseUndoCommandChanged(refOldValue, m_refUndoCommand);
                }
            }
        }

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWDelegateCommand> UndoCommandChanged;

        protected void RaiseUndoCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWDelegateCommand> objEvent = this.UndoCommandChanged;
            if (objEvent != null)
            {
                objEvent(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateUndoCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleUndoCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        /// <summary>
        /// Redo mirrors Undo: protected setter, with execution and availability driven by the undo
        /// manager and m_bCanRedo.
        /// </summary>
        public IFWDelegateCommand RedoCommand
        {
            get
            {
                return m_refRedoCommand;
            }
            protected set
            {
                var refOldValue = m_refRedoCommand;

                if (ValidateRedoCommandChange(refOldValue, value))
                {
                    m_refRedoCommand = value;
                    HandleRedoCommandChanged(refOldValue, m_refRedoCommand);
                    NotifyPropertyChanged("RedoCommand");
                    this.RaiseRedoCommandChanged(refOldValue, m_refRedoCommand);
                }
            }
        }

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWDelegateCommand> RedoCommandChanged;

        protected void RaiseRedoCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWDelegateCommand> objEvent = this.RedoCommandChanged;
            if (objEvent != null)
            {
                objEvent(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateRedoCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleRedoCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        /// <summary>
        /// Cached availability, refreshed by OnUndoStackModified and cleared on presentation clear.
        /// The CanExecute callbacks read only these flags and do not query the undo manager.
        /// </summary>
        protected bool m_bCanUndo = false;
        protected bool m_bCanRedo = false;

        /// <summary>
        /// Hooks the parse and clear events and the undo stack notifications, but only when an undo
        /// manager is registered. Without one, parsing does not reset IsProjectModified and model
        /// changes are not tracked.
        /// </summary>
        protected void PrepareUndoManager()
        {
            if (ServicesLocator.HasService<IUndoManagerService>())
            {
                IPresentationService presentationService = ServicesLocator.Resolve<IPresentationService>();
                // Parsing registers the new model with the undo manager and hooks its change
                // events; clearing undoes both.
                presentationService.ParsedEvent += OnPresentationParsedEvent;
                presentationService.ClearedEvent += OnPresentationClearedEvent;

                IUndoManagerService undoManagerService = ServicesLocator.Resolve<IUndoManagerService>();
                undoManagerService.UndoStackModified += this.OnUndoStackModified;
            }
        }

        /// <summary>
        /// Undo at index 1 and Redo at index 2 place these entries above the copy and paste group
        /// that starts at 101.
        /// </summary>
        protected void InitializeUndoRedoMenuItems()
        {
            if (ServicesLocator.HasService<IUndoManagerService>())
            {
                IMainMenuService menuService = ServicesLocator.Resolve<IMainMenuService>();
                MainMenuItemInfos mainMenuItem = null;

                mainMenuItem = new MainMenuItemInfos();
                mainMenuItem.Token = "UNDO";
                mainMenuItem.Header = "Undo";
                mainMenuItem.InputKey = Key.Z;
                mainMenuItem.InputModifierKeys = ModifierKeys.Control;
                mainMenuItem.AutoRegisterShortcut = true;
                mainMenuItem.MenuCategory = MainMenuItemInfos.MenuCategories.EditMenu;
                mainMenuItem.IndexInMenu = 1;
                mainMenuItem.Commands.Add(UndoCommand);
                menuService.AddMenuItem(mainMenuItem);

                mainMenuItem = new MainMenuItemInfos();
                mainMenuItem.Token = "REDO";
                mainMenuItem.Header = "Redo";
                mainMenuItem.InputKey = Key.Y;
                mainMenuItem.InputModifierKeys = ModifierKeys.Control;
                mainMenuItem.AutoRegisterShortcut = true;
                mainMenuItem.MenuCategory = MainMenuItemInfos.MenuCategories.EditMenu;
                mainMenuItem.IndexInMenu = 2;
                mainMenuItem.Commands.Add(RedoCommand);
                menuService.AddMenuItem(mainMenuItem);
            }
        }

        /// <summary>
        /// Refreshes the cached undo and redo flags when the stack of the currently open model
        /// changes; notifications for other models are ignored. The description texts are read but
        /// not used.
        /// </summary>
        protected void OnUndoStackModified(object sender, IFWGenericEventArgs<PresentationModel> e)
        {
            IPresentationService presentationService = ServicesLocator.Resolve<IPresentationService>();
            if (e.Param == presentationService.PresentationModel && e.Param != null)
            {
                IUndoManagerService undoManagerService = ServicesLocator.Resolve<IUndoManagerService>();
                string strUndoDescription = "";
                string strRedoDescription = "";

                // Each Get call's return value is used as the availability flag; the out
                // description is discarded.
                m_bCanUndo = undoManagerService.GetUndoDescription(presentationService.PresentationModel, out strUndoDescription);
                m_bCanRedo = undoManagerService.GetRedoDescription(presentationService.PresentationModel, out strRedoDescription);

                // To ensure that the RedoCommand and UndoCommand are updated, CommandManager.InvalidateRequerySuggested is called!
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Runs after a project is parsed. It registers the model for undo, resets the modified
        /// flag so parsing does not count as an edit, and routes property changes and collection
        /// additions and removals to OnPresentationModelModified.
        /// </summary>
        protected void OnPresentationParsedEvent(object sender, EventArgs e)
        {
            IPresentationService presentationService = ServicesLocator.Resolve<IPresentationService>();
            IUndoManagerService undoManagerService = ServicesLocator.Resolve<IUndoManagerService>();

            undoManagerService.RegisterPresentationModel(presentationService.PresentationModel);

            Context.IsProjectModified = false;

            presentationService.PresentationModel.ModelPropertyModified += OnPresentationModelModified;
            presentationService.PresentationModel.ModelCollectionItemAdded += OnPresentationModelModified;
            presentationService.PresentationModel.ModelCollectionItemRemoved += OnPresentationModelModified;
        }

        private void OnPresentationModelModified(IFWTreeViewModel refSource, EventArgs refArgs)
        {
            // A change counts as an edit only when tracking is not muted by CloseProject, the
            // project is not play-only, and the workspace is Normal or Closed. It then marks the
            // project modified and due for backup.
            if (!m_bIgnoreExperienceModification && !Context.IsProjectPlayOnly && IsWorkspaceLoaded())
            {
                Context.IsProjectModified = true;
                m_bChangedSinceLastBackup = true;
            }
        }

        private bool IsWorkspaceLoaded()
        {
            // Loading and Idle return false, so changes made while a project is being opened or
            // while the workspace is idle do not set IsProjectModified.
            return WorkspaceManager != null && (WorkspaceManager.CurrentState is WorkspaceNormalState || WorkspaceManager.CurrentState is WorkspaceClosedState);
        }

        protected void OnPresentationClearedEvent(object sender, EventArgs e)
        {
            IPresentationService presentationService = ServicesLocator.Resolve<IPresentationService>();
            IUndoManagerService undoManagerService = ServicesLocator.Resolve<IUndoManagerService>();

            // The model is detached only if the service still exposes it when this runs. The undo
            // flags are reset either way so the commands turn off.
            if (presentationService.PresentationModel != null)
            {
                presentationService.PresentationModel.ModelPropertyModified -= OnPresentationModelModified;
                presentationService.PresentationModel.ModelCollectionItemAdded -= OnPresentationModelModified;
                presentationService.PresentationModel.ModelCollectionItemRemoved -= OnPresentationModelModified;
                undoManagerService.UnregisterPresentationModel(presentationService.PresentationModel);
            }

            // The flags are reset without calling InvalidateRequerySuggested, so the command state
            // refreshes on WPF's next requery.
            m_bCanUndo = false;
            m_bCanRedo = false;
        }

        /// <summary>
        /// Undo acts on the model that is current now. With no model open, nothing happens.
        /// </summary>
        protected virtual void ExecuteUndoCommand(object objArguments)
        {
            IPresentationService presentationService = ServicesLocator.Resolve<IPresentationService>();
            if (presentationService.PresentationModel != null)
            {
                IUndoManagerService undoManagerService = ServicesLocator.Resolve<IUndoManagerService>();
                undoManagerService.Undo(presentationService.PresentationModel);
            }
        }

        protected virtual void ExecuteRedoCommand(object objArguments)
        {
            IPresentationService presentationService = ServicesLocator.Resolve<IPresentationService>();
            if (presentationService.PresentationModel != null)
            {
                IUndoManagerService undoManagerService = ServicesLocator.Resolve<IUndoManagerService>();
                undoManagerService.Redo(presentationService.PresentationModel);
            }
        }

        /// <summary>
        /// Reads the cached flag only, so it changes only after OnUndoStackModified or
        /// OnPresentationClearedEvent runs.
        /// </summary>
        protected virtual bool CanExecuteUndoCommand(object objArguments)
        {
            return m_bCanUndo;
        }

        protected virtual bool CanExecuteRedoCommand(object objArguments)
        {
            return m_bCanRedo;
        }

        /// <summary>
        /// Filled by LoadExtensions and emptied by Dispose after each extension is disposed.
        /// </summary>
        private List<IExtension> m_refExtensions = new List<IExtension>();

        protected void LoadExtensions()
        {
            var pluginsService = ServicesLocator.Resolve<IIFWPlugInsService>();

            //Load Extensions
            var extensions = pluginsService.GetInstances<IExtension>();
            foreach (IExtension extension in extensions)
            {
                // Each extension gets the services locator before it is added to the list, and
                // Dispose later disposes the list in the same order.
                extension.Load(ServicesLocator);
                m_refExtensions.Add(extension);
            }
        }

        #region Manage shared experiences

        /// <summary>
        /// Event displayed by xp panel
        /// Event raised by presentation service to go back to the xp panel
        /// </summary>
        private void OnShowXPPanelRequested(object sender, EventArgs eventArgs)
        {
            // Closure to the XP Panel will try to close AND save Experience
            RequestSwitchState(typeof(XPPanelState));
        }

        /// <summary>
        /// Event displayed by xp panel
        /// Event raised by presentation service to go to the pain window to run a preview
        /// </summary>
        private void OnShowPreviewPainWindowRequested(object sender, EventArgs eventArgs)
        {
            // The preview runs through PainWindowState, with the true argument passed to
            // RequestSwitchState as for the other pain-window switches.
            RequestSwitchState(typeof(PainWindowState), true, new PainWindowRunPreviewArguments());
        }

        private bool IsAnyXPOpened(object param)
        {
            // "Opened" means Context exists and ProjectFileName is not blank. CloseProject empties
            // that name, which disables the commands gated by this check.
            return Context != null && !String.IsNullOrWhiteSpace(Context.ProjectFileName);
        }

        private void ExecuteSave(object param)
        {
            // A FREE edition with unsaved changes saves through PainWindowState; an unmodified
            // project or a paid edition saves in place.
            if (Context != null && Context.IsProjectModified && IFWLicenseService.Instance.EditionLevel == "FREE")
            {
                RequestSwitchState(typeof(PainWindowState), true, new PainWindowSaveArguments(false, false, false));
            }
            else
            {
                SaveOpenedExperience();
            }
        }

        private void ExecuteSaveAs(object param)
        {
            // Unlike Save, Save As goes to PainWindowState for any FREE edition, whether or not
            // the project is modified.
            if (IFWLicenseService.Instance.EditionLevel == "FREE")
            {
                RequestSwitchState(typeof(PainWindowState), true, new PainWindowSaveAsArguments());
            }
            else
            {
                SaveOpenedExperienceToNewLocation();
            }
        }

        private void ExecuteClose(object param)
        {
            // Close does not call CloseProject itself; it requests the switch to XPPanelState.
            RequestSwitchState(typeof(XPPanelState));
        }

        private void ExecutePublishCommand(object param)
        {
            this.PublishExperience();
        }

        /// <summary>
        /// Enabled only when the open model has a non-blank ID and the startup panel reports that
        /// project as published and not shared.
        /// </summary>
        private bool CanExecuteManageXPCommand(object o)
        {
            if (m_refPresentationService != null && m_refPresentationService.PresentationModel != null)
            {
                string experienceId = m_refPresentationService.PresentationModel.Id;

                if (!String.IsNullOrWhiteSpace(experienceId))
                {
                    StartupPanelVM currentPanelViewModel = XPPanelState.GetCurrentStartupPanel();
                    if (currentPanelViewModel != null)
                    {
                        return currentPanelViewModel.IsExperiencePublished(experienceId) && !currentPanelViewModel.IsExperienceShared(experienceId);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the management-console address for the open project (ID query value, then user
        /// ID), turns it into an auto-login address when an IIFSClientService is registered, and
        /// opens it with Process.Start. Any failure is logged at High priority and nothing else
        /// happens.
        /// </summary>
        private void ExecuteManageXPCommand(object o)
        {
            try
            {
                string webDashBoardUrl = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.McUrl + "/experiences/my-experiences.aspx";

                if (m_refPresentationService != null && m_refPresentationService.PresentationModel != null)
                {
                    string experienceId = m_refPresentationService.PresentationModel.Id;

                    if (!String.IsNullOrEmpty(experienceId))
                    {
                        // For example, ID abc adds "?xpid=abc" to the base address; an empty ID
                        // adds nothing.
                        webDashBoardUrl += "?xpid=" + experienceId;
                    }

                    webDashBoardUrl += "&uid=" + IFWLicenseService.Instance.UserId;
                }

                if (ServicesLocator != null && ServicesLocator.HasService<IIFSClientService>())
                {
                    webDashBoardUrl = ServicesLocator.Resolve<IIFSClientService>().GetMCAutoLoginUrl(webDashBoardUrl);
                }

                // Process.Start with a single address string hands it to the shell's default
                // handler, so the address opens in the system's default browser.
                Process.Start(webDashBoardUrl);
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Could not reach experience on MC: " + e.Message, IFWLogPriority.High);
            }
        }

        #endregion Manage shared experiences
    }
}

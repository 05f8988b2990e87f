/*
 * Keeps a tree panel of space and sequence nodes in step with the presentation's top-level
 * sequence, and reports selection changes from the panel and from the selection service in both
 * directions. Load resolves the services, adopts the copy/paste and drop commands, creates its own
 * commands, registers key shortcuts and subscribes to the parse, clear and selection events. Each
 * parse builds a fresh PresentationItems collection from the model's Items, and
 * Items_CollectionChanged then keeps it current. ItemSize and the presentation's aspect ratio
 * decide the thumbnail width and height, which are pushed to every top-level node. Keyboard moves
 * walk the nodes through GetCollectionFromNode and report the target through
 * PresentationTreeSelectionChangedCommand.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Workspace.Help;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Contracts;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Licensing;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Picture.Editor;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using PresentationTree.Plugin.Composer.Properties;
using PresentationTree.Plugin.Composer.ViewModel.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SellaNex.Composer.Common.Workspace.Settings;
using SellaNex.SystemCore;
using SellaNex.Commands;
using SellaNex.Composer.Utilities;

namespace PresentationTree.Plugin.Composer.ViewModel
{
    /// <summary>
    /// Panel view model: the generated-looking property pattern below runs each setter as validate,
    /// store, Handle hook, PropertyChanged, then the typed change event.
    /// </summary>
    [IFWViewModelInterface(Description = "PresentationTreeVM", IsGenerated = true)]
    public class PresentationTreeVM : AbstractPresentationTreeVM
    {
        #region Fields

        private const string HIDE_PRESENTATION_TREE = "Hide Spaces";
        private const string SHOW_PRESENTATION_TREE = "Show Spaces";

        private const string PRESENTATION_TREE_VISIBILITY_TOKEN = "PRESENTATION_TREE_VISIBILITY";

        /// <summary>
        /// Resolved in Load; supplies PresentationModel and Presentation, adds new spaces and
        /// sequences, and raises the parse and clear events this panel rebuilds on.
        /// </summary>
        private IPresentationService m_refPresentationService;
        /// <summary>
        /// Resolved in Load; source of the current sequence-or-space selection and target of Select
        /// and UnselectAll calls made by this panel.
        /// </summary>
        private ISelectionService m_refSelectionService;
        /// <summary>
        /// Assigned in InitializeKeyShortcuts, which is called at the end of Load.
        /// </summary>
        private IKeyShortCutService m_refKeyshortcutService;
        private IMainMenuService m_refMainMenuService;
        /// <summary>
        /// Resolved again on every ShowPopUp call rather than once in Load.
        /// </summary>
        private IPopUpMenuService m_refPopUpMenuService;

        /// <summary>
        /// Backing field for SelectedNode; BaseNodeVM_SelectedParentChanged writes it directly,
        /// bypassing the setter's validation and notifications.
        /// </summary>
        protected BaseNodeVM m_refSelectedNode;

        /// <summary>
        /// Bubbling tree event raised by RaisePresentationTreeSelectionChangedEvent; handlers
        /// attach through the SpaceContentSelectionChanged accessor.
        /// </summary>
        public static IFWTreeEvent PresentationTreeSelectionChangedEventTreeEvent =
            new IFWTreeEvent("PresentationTreeSelectionChanged", IFWRoutingMode.Bubbling);

        /// <summary>
        /// Bubbling tree event carrying the latest drop-allowed flag, raised from
        /// UpdateIsAllowingDropCommand.
        /// </summary>
        public static IFWTreeEvent IsAllowingDropUpdatedEventTreeEvent =
            new IFWTreeEvent("IsAllowingDropUpdatedEvent", IFWRoutingMode.Bubbling);

        /// <summary>
        /// Bubbling tree event raised whenever this panel's notifications are cleared, before the
        /// base class does its own clearing.
        /// </summary>
        public static IFWTreeEvent ClearNotificationRequestedTreeEvent =
                new IFWTreeEvent("ClearNotificationRequested", IFWRoutingMode.Bubbling);

        /// <summary>
        /// Display name of the panel; note it reads "Scenes" while PanelSettingsName returns
        /// "PresentationTree".
        /// </summary>
        public override string Name
        {
            get { return "Scenes"; }
        }
        #endregion

        #region Properties

        /// <summary>
        /// The setter only acts when ValidateSelectedNodeChange accepts the pair; then it stores
        /// the value, runs HandleSelectedNodeChanged, raises PropertyChanged and finally
        /// SelectedNodeChanged with the old and new node.
        /// </summary>
        public BaseNodeVM SelectedNode
        {
            get { return m_refSelectedNode; }
            set
            {
                BaseNodeVM refOldValue = m_refSelectedNode;
                if (ValidateSelectedNodeChange(refOldValue, value))
                {
                    m_refSelectedNode = value;
                    HandleSelectedNodeChanged(refOldValue, m_refSelectedNode);
                    NotifyPropertyChanged("SelectedNode");
                    RaiseSelectedNodeChanged(refOldValue, m_refSelectedNode);
                }
            }
        }

        /// <summary>
        /// Raised last in the SelectedNode setter, after PropertyChanged, with both the previous
        /// and the new node.
        /// </summary>
        public event IFWPropertyChangedEventHandler<BaseNodeVM> SelectedNodeChanged;

        /// <summary>
        /// Invokes SelectedNodeChanged only when a handler is attached, so a change with no
        /// subscribers is silent.
        /// </summary>
        protected void RaiseSelectedNodeChanged(BaseNodeVM refOldValue, BaseNodeVM refNewValue)
        {
            if (SelectedNodeChanged != null)
            {
                SelectedNodeChanged(this, new IFWPropertyChangedEventArgs<BaseNodeVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Rejects only reassigning the same instance (reference comparison), so setting the
        /// current node again, or null over null, raises nothing; overrides can add further rules.
        /// </summary>
        protected virtual bool ValidateSelectedNodeChange(BaseNodeVM refOldValue, BaseNodeVM refRequestedValue)
        {
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Hook that runs after the field is stored but before any notification; it does nothing
        /// here.
        /// </summary>
        protected virtual void HandleSelectedNodeChanged(BaseNodeVM refOldValue, BaseNodeVM refNewValue)
        {

        }

        /// <summary>
        /// AddButtonWidth is recomputed by UpdateThumbnailSize as AddButtonHeight times the
        /// presentation's width/height ratio, e.g. 40 × 1920/1080 gives 71 after truncation.
        /// </summary>
        protected int m_refAddButtonWidth = 100;
        public int AddButtonWidth
        {
            get { return m_refAddButtonWidth; }
            set
            {
                if (m_refAddButtonWidth != value)
                {
                    m_refAddButtonWidth = value;
                    NotifyPropertyChanged("AddButtonWidth");
                }
            }
        }

        /// <summary>
        /// Input to the AddButtonWidth calculation in UpdateThumbnailSize; nothing in this class
        /// changes it from 40.
        /// </summary>
        protected int m_refAddButtonHeight = 40;
        public int AddButtonHeight
        {
            get { return m_refAddButtonHeight; }
            set
            {
                if (m_refAddButtonHeight != value)
                {
                    m_refAddButtonHeight = value;
                    NotifyPropertyChanged("AddButtonHeight");
                }
            }
        }

        /// <summary>
        /// Default used until the constructor reads the saved size. Each accepted change goes
        /// through HandleItemSizeChanged, which saves it and recomputes the thumbnail sizes before
        /// ItemSize's own PropertyChanged fires.
        /// </summary>
        protected int m_refItemSize = 90;
        public int ItemSize
        {
            get { return m_refItemSize; }
            set
            {
                int refOldValue = m_refItemSize;
                if (ValidateItemSizeChange(refOldValue, value))
                {
                    m_refItemSize = value;
                    HandleItemSizeChanged(refOldValue, m_refItemSize);
                    NotifyPropertyChanged("ItemSize");
                    RaiseItemSizeChanged(refOldValue, m_refItemSize);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<int> ItemSizeChanged;

        /// <summary>
        /// Invokes ItemSizeChanged only when a handler is attached.
        /// </summary>
        protected void RaiseItemSizeChanged(int refOldValue, int refNewValue)
        {
            if (ItemSizeChanged != null)
            {
                ItemSizeChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Equal values are rejected, so the settings save in HandleItemSizeChanged runs only on a
        /// real change.
        /// </summary>
        protected virtual bool ValidateItemSizeChange(int refOldValue, int refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }

        /// <summary>
        /// Derived from ItemSize by UpdateThumbnailSize; each accepted change is copied onto every
        /// top-level node by HandleThumbnailWidthChanged before PropertyChanged.
        /// </summary>
        protected int m_refThumbnailWidth = 80;
        public int ThumbnailWidth
        {
            get { return m_refThumbnailWidth; }
            set
            {
                int refOldValue = m_refThumbnailWidth;
                if (ValidateThumbnailWidthChange(refOldValue, value))
                {
                    m_refThumbnailWidth = value;
                    HandleThumbnailWidthChanged(refOldValue, m_refThumbnailWidth);
                    NotifyPropertyChanged("ThumbnailWidth");
                    RaiseThumbnailWidthChanged(refOldValue, m_refThumbnailWidth);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<int> ThumbnailWidthChanged;

        /// <summary>
        /// Invokes ThumbnailWidthChanged only when a handler is attached.
        /// </summary>
        protected void RaiseThumbnailWidthChanged(int refOldValue, int refNewValue)
        {
            if (ThumbnailWidthChanged != null)
            {
                ThumbnailWidthChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Equal widths are rejected, so the node loop in HandleThumbnailWidthChanged runs only on
        /// a real change.
        /// </summary>
        protected virtual bool ValidateThumbnailWidthChange(int refOldValue, int refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }

        /// <summary>
        /// Derived from ItemSize by UpdateThumbnailSize; each accepted change is copied onto every
        /// top-level node by HandleThumbnailHeightChanged before PropertyChanged.
        /// </summary>
        protected int m_refThumbnailHeight = 80;
        public int ThumbnailHeight
        {
            get { return m_refThumbnailHeight; }
            set
            {
                int refOldValue = m_refThumbnailHeight;
                if (ValidateThumbnailHeightChange(refOldValue, value))
                {
                    m_refThumbnailHeight = value;
                    HandleThumbnailHeightChanged(refOldValue, m_refThumbnailHeight);
                    NotifyPropertyChanged("ThumbnailHeight");
                    RaiseThumbnailHeightChanged(refOldValue, m_refThumbnailHeight);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<int> ThumbnailHeightChanged;

        /// <summary>
        /// Invokes ThumbnailHeightChanged only when a handler is attached.
        /// </summary>
        protected void RaiseThumbnailHeightChanged(int refOldValue, int refNewValue)
        {
            if (ThumbnailHeightChanged != null)
            {
                ThumbnailHeightChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Equal heights are rejected, so the node loop in HandleThumbnailHeightChanged runs only
        /// on a real change.
        /// </summary>
        protected virtual bool ValidateThumbnailHeightChange(int refOldValue, int refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }

        /// <summary>
        /// Notifies on change only; this class does not read MinSize when setting ItemSize.
        /// </summary>
        protected int m_refMinSize = 32;
        public int MinSize
        {
            get { return m_refMinSize; }
            set
            {
                if (m_refMinSize != value)
                {
                    m_refMinSize = value;
                    NotifyPropertyChanged("MinSize");
                }
            }
        }

        /// <summary>
        /// Notifies on change only; this class does not read MaxSize when setting ItemSize.
        /// </summary>
        protected int m_refMaxSize = 200;
        public int MaxSize
        {
            get { return m_refMaxSize; }
            set
            {
                if (m_refMaxSize != value)
                {
                    m_refMaxSize = value;
                    NotifyPropertyChanged("MaxSize");
                }
            }
        }


        /// <summary>
        /// Set by SelectionService_SelectedSequenceOrSpaceChanged: true while the selection
        /// service's current item is a SequenceModel, false for a space or for no selection.
        /// </summary>
        protected bool m_refIsSequenceSelected;
        public bool IsSequenceSelected
        {
            get { return m_refIsSequenceSelected; }
            set
            {
                bool refOldValue = m_refIsSequenceSelected;
                if (ValidateIsSequenceSelectedChange(refOldValue, value))
                {
                    m_refIsSequenceSelected = value;
                    HandleIsSequenceSelectedChanged(refOldValue, m_refIsSequenceSelected);
                    NotifyPropertyChanged("IsSequenceSelected");
                    RaiseIsSequenceSelectedChanged(refOldValue, m_refIsSequenceSelected);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsSequenceSelectedChanged;

        /// <summary>
        /// Invokes IsSequenceSelectedChanged only when a handler is attached.
        /// </summary>
        protected void RaiseIsSequenceSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsSequenceSelectedChanged != null)
            {
                IsSequenceSelectedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Equal values are rejected, so selecting one sequence after another raises no change.
        /// </summary>
        protected virtual bool ValidateIsSequenceSelectedChange(bool refOldValue, bool refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }

        /// <summary>
        /// Hook that runs after the flag is stored and before notifications; it does nothing here.
        /// </summary>
        protected virtual void HandleIsSequenceSelectedChanged(bool refOldValue, bool refNewValue)
        {

        }
        #endregion

        #region IFWTreeViewModel Events

        /// <summary>
        /// Handlers are stored through the tree-event mechanism rather than a delegate field, so
        /// they also receive the event bubbling up from this view model.
        /// </summary>
        public event PresentationTreeSelectionChangedDelegate SpaceContentSelectionChanged
        {
            add { AddTreeEventHandler(PresentationTreeSelectionChangedEventTreeEvent, value); }
            remove { RemoveTreeEventHandler(PresentationTreeSelectionChangedEventTreeEvent, value); }
        }

        /// <summary>
        /// Wraps the selection service's arguments so tree listeners see this panel as the source.
        /// </summary>
        protected void RaisePresentationTreeSelectionChangedEvent(SelectionEventArgs selectionEventArgs)
        {
            RaiseEvent(new PresentationTreeSelectionChangedEventArgs(this, selectionEventArgs));
        }

        public event IsAllowingDropUpdatedDelegate IsAllowingDropUpdatedEvent
        {
            add { AddTreeEventHandler(IsAllowingDropUpdatedEventTreeEvent, value); }
            remove { RemoveTreeEventHandler(IsAllowingDropUpdatedEventTreeEvent, value); }
        }

        /// <summary>
        /// Wraps the flag passed to UpdateIsAllowingDropCommand into a bubbling tree event.
        /// </summary>
        protected void RaiseIsAllowingDropUpdatedEvent(bool bIsAllowingDrop)
        {
            RaiseEvent(new IsAllowingDropUpdatedEventArgs(this, bIsAllowingDrop));
        }

        public event IFWTreeEventHandler ClearNotificationRequested
        {
            add { AddTreeEventHandler(ClearNotificationRequestedTreeEvent, value); }
            remove { RemoveTreeEventHandler(ClearNotificationRequestedTreeEvent, value); }
        }

        /// <summary>
        /// Raised from ClearNotificationOverride so listeners above this panel learn that its
        /// notifications were cleared.
        /// </summary>
        protected void RaiseClearNotificationRequested()
        {
            RaiseEvent(new IFWTreeEventArgs(ClearNotificationRequestedTreeEvent, this));
        }

        #endregion

        #region ICommandsVM

        /// <summary>
        /// Created in Load; the property returns null until Load has run. MoveSelection raises it
        /// with the node to select.
        /// </summary>
        public virtual IFWDelegateCommand PresentationTreeSelectionChangedCommand
        {
            get { return m_cmdPresentationTreeSelectionChanged; }
        }
        protected IFWDelegateCommand m_cmdPresentationTreeSelectionChanged;

        /// <summary>
        /// Created in Load without a CanExecute, so it always runs; a non-bool argument is ignored.
        /// </summary>
        public virtual IFWDelegateCommand UpdateIsAllowingDropCommand
        {
            get { return m_cmdUpdateIsAllowingDrop; }
        }
        protected IFWDelegateCommand m_cmdUpdateIsAllowingDrop;

        /// <summary>
        /// Created in Load; deletes the selection service's current space or sequence through the
        /// copy/paste service.
        /// </summary>
        public virtual IFWDelegateCommand RemoveSelectedItemCommand
        {
            get { return m_cmdRemoveSelectedItemCommand; }
        }
        protected IFWDelegateCommand m_cmdRemoveSelectedItemCommand;

        /// <summary>
        /// Created in Load; also offered in the popup menu and, when available, registered with the
        /// extension command service.
        /// </summary>
        public virtual IFWDelegateCommand AddSpaceCommand
        {
            get { return m_cmdAddSpaceCommand; }
        }
        protected IFWDelegateCommand m_cmdAddSpaceCommand;

        /// <summary>
        /// Created in Load; also offered in the popup menu and, when available, registered with the
        /// extension command service.
        /// </summary>
        public virtual IFWDelegateCommand AddSequenceCommand
        {
            get { return m_cmdAddSequenceCommand; }
        }
        protected IFWDelegateCommand m_cmdAddSequenceCommand;

        /// <summary>
        /// Assigned in Load from the copy/paste service, so execution and enabled state come from
        /// that service's command object.
        /// </summary>
        public IFWDelegateCommand CopyCommand
        {
            get;
            protected set;
        }

        public IFWDelegateCommand CutCommand
        {
            get;
            protected set;
        }

        public IFWDelegateCommand PasteCommand
        {
            get;
            protected set;
        }

        /// <summary>
        /// Assigned in Load from the copy/paste service; bound to both Delete and Backspace by
        /// InitializeKeyShortcuts.
        /// </summary>
        public IFWDelegateCommand DeleteCommand
        {
            get;
            protected set;
        }

        public IFWDelegateCommand DuplicateCommand
        {
            get;
            protected set;
        }

        /// <summary>
        /// Created on first access rather than in Load, so it can be registered for F2 and placed
        /// in the popup without depending on Load order.
        /// </summary>
        private IFWDelegateCommand m_refRenameCommand;
        public IFWDelegateCommand RenameCommand
        {
            get
            {
                if (m_refRenameCommand == null)
                {
                    m_refRenameCommand = new IFWDelegateCommand(ExecuteRenameCommand, CanExecuteRenameCommand);
                }
                return m_refRenameCommand;
            }
        }

        /// <summary>
        /// Only flags the selected node; the node itself handles the edit.
        /// </summary>
        private void ExecuteRenameCommand(object param)
        {
            if (SelectedNode != null)
            {
                SelectedNode.IsRenaming = true;
            }
        }

        /// <summary>
        /// Requires this panel to have focus and a selected node, so F2 does nothing while another
        /// panel has focus.
        /// </summary>
        private bool CanExecuteRenameCommand(object param)
        {
            return IsFocused && SelectedNode != null;
        }

        /// <summary>
        /// Assigned in Load from the drag-and-drop manager's Drop command.
        /// </summary>
        public IFWDelegateCommand DropCommand
        {
            get;
            protected set;
        }

        #endregion

        /// <summary>
        /// A saved SpacesItemSize of 0 is treated as unset and falls back to 90. Any other saved
        /// value differing from the 90 default passes validation, so HandleItemSizeChanged saves it
        /// back and tries UpdateThumbnailSize, which does nothing while no services locator is
        /// present; e.g. a saved 120 sets ItemSize from 90 to 120, while a saved 90 changes
        /// nothing.
        /// </summary>
        public PresentationTreeVM()
        {
            Help = new PanelHelpVM(this);
            if (PresentationTree.Plugin.Composer.Properties.Settings.Default.SpacesItemSize == 0)
                ItemSize = 90;
            else
                ItemSize = PresentationTree.Plugin.Composer.Properties.Settings.Default.SpacesItemSize;
        }
        #region IViewModel Members

        /// <summary>
        /// Must run after the copy/paste commands are assigned in Load, otherwise the keys would be
        /// registered with null commands. The shortcut keys here match the ones shown in ShowPopUp.
        /// </summary>
        private void InitializeKeyShortcuts()
        {
            m_refKeyshortcutService = ServicesLocator.Resolve<IKeyShortCutService>();

            m_refKeyshortcutService.RegisterKey(Key.C, ModifierKeys.Control, CopyCommand, this);
            m_refKeyshortcutService.RegisterKey(Key.V, ModifierKeys.Control, PasteCommand, this);

            m_refKeyshortcutService.RegisterKey(Key.Delete, ModifierKeys.None, DeleteCommand, this);
            m_refKeyshortcutService.RegisterKey(Key.Back, ModifierKeys.None, DeleteCommand, this);

            m_refKeyshortcutService.RegisterKey(Key.X, ModifierKeys.Control, CutCommand, this);
            m_refKeyshortcutService.RegisterKey(Key.D, ModifierKeys.Control, DuplicateCommand, this);
            // F2 is registered through the overload without a modifier argument.
            m_refKeyshortcutService.RegisterKey(Key.F2, RenameCommand, this);
        }

        /// <summary>
        /// base.Load runs first so ServicesLocator is available to every later Resolve. The
        /// copy/paste commands are assigned before InitializeKeyShortcuts, which registers them,
        /// and the extension commands are only published when that service is registered.
        /// </summary>
        public override void Load(IIFWServicesLocator refServicesLocator)
        {
            base.Load(refServicesLocator);

            m_refPresentationService = ServicesLocator.Resolve<IPresentationService>();
            m_refSelectionService = ServicesLocator.Resolve<ISelectionService>();

            CopyCommand = ServicesLocator.Resolve<ICopyPasteService>().Copy;
            CutCommand = ServicesLocator.Resolve<ICopyPasteService>().Cut;
            PasteCommand = ServicesLocator.Resolve<ICopyPasteService>().Paste;
            DeleteCommand = ServicesLocator.Resolve<ICopyPasteService>().Delete;
            DuplicateCommand = ServicesLocator.Resolve<ICopyPasteService>().Duplicate;
            DropCommand = ServicesLocator.Resolve<IDragAndDropManager>().Drop;

            m_cmdPresentationTreeSelectionChanged = new IFWDelegateCommand(ExecutePresentationTreeSelectionChanged, CanExecutePresentationTreeSelectionChanged);
            m_cmdUpdateIsAllowingDrop = new IFWDelegateCommand(ExecuteUpdateIsAllowingDrop);
            m_cmdRemoveSelectedItemCommand = new IFWDelegateCommand(ExecuteRemoveSelectedItemCommand, CanExecuteRemoveSelectedItemCommand);
            m_cmdAddSpaceCommand = new IFWDelegateCommand(ExecuteAddSpaceCommand, CanExecuteAddSpaceCommand);
            m_cmdAddSequenceCommand = new IFWDelegateCommand(ExecuteAddSequenceCommand, CanExecuteAddSequenceCommand);

            // Parse rebuilds the node tree and clear tears it down; the selection event forwards
            // service-side selection changes to tree listeners.
            m_refPresentationService.ParsedEvent += PresentationModel_ParsedEvent;
            m_refPresentationService.ClearedEvent += PresentationModel_ClearedEvent;
            m_refSelectionService.SelectedSequenceOrSpaceChanged += SelectionService_SelectedSequenceOrSpaceChanged;

            // Nodes that bubble a selected-parent change update the backing field directly; added
            // spaces trigger the notification check in OnSpaceNodeAdded.
            AddTreeEventHandler(BaseNodeVM.SelectedParentChangedEvent, new IFWTreeEventHandler<IFWTreeEventArgs<INamedModel>>(BaseNodeVM_SelectedParentChanged));
            AddTreeEventHandler(AbstractBaseNodeVM.SpaceAddedTreeEvent, new IFWTreeEventHandler<IFWTreeEventArgs<SpaceNodeVM>>(OnSpaceNodeAdded));

            m_refMainMenuService = ServicesLocator.Resolve<IMainMenuService>();

            InitializeKeyShortcuts();

            if (ServicesLocator.HasService<IExtensionCommandService>())
            {
                // Publishes the panel's add commands under fixed keys so other parts of the
                // application can run them.
                ServicesLocator.Resolve<IExtensionCommandService>().AddCommand("ADD_SPACE_COMMAND", AddSpaceCommand);
                ServicesLocator.Resolve<IExtensionCommandService>().AddCommand("ADD_SEQUENCE_COMMAND", AddSequenceCommand);
            }
        }

        /// <summary>
        /// Creates ItemsSettings only when missing, then resets size and zone; setting ItemSize to
        /// 90 saves settings and recomputes thumbnails only if it was not already 90.
        /// </summary>
        public override void SetDefaultSettingsValues()
        {
            base.Settings.ItemsSettings = base.Settings.ItemsSettings ?? new PanelItemsSettings();
            base.Settings.ItemsSettings.ItemsSize = 90;
            base.Settings.Zone = PanelZone.FirstColumn;
            this.ItemSize = 90;
        }

        /// <summary>
        /// No migration is done between settings versions.
        /// </summary>
        public override void UpgradeSettings(PanelSettings panelSettings, int fromVersion, int toVersion)
        {

        }

        /// <summary>
        /// Bubbles the clear request before the base class performs its own clearing.
        /// </summary>
        protected override void ClearNotificationOverride()
        {
            RaiseClearNotificationRequested();
            base.ClearNotificationOverride();
        }

        /// <summary>
        /// Rebuilds the whole popup on every call: previous items are cleared, then ten entries are
        /// added with IndexInMenu 0 to 9 fixing their order. The shortcut hints match
        /// InitializeKeyShortcuts, and enabled state comes from each command's CanExecute.
        /// </summary>
        public void ShowPopUp()
        {
            m_refPopUpMenuService = ServicesLocator.Resolve<IPopUpMenuService>();

            // CLEAR ALL PREVIOUS ITEMS
            m_refPopUpMenuService.ClearMenuItems();

            // ADD SPACE
            PopUpMenuItemInfos popUpMenuItemAddSpace = new PopUpMenuItemInfos
            {
                Header = "Add a Scene",
                IndexInMenu = 0
            };

            popUpMenuItemAddSpace.Commands.Add(AddSpaceCommand);
            m_refPopUpMenuService.AddMenuItem(popUpMenuItemAddSpace);

            // ADD SEQUENCE
            PopUpMenuItemInfos popUpMenuItemAddSequence = new PopUpMenuItemInfos
            {
                Header = "Add a Sequence",
                IndexInMenu = 1
            };

            popUpMenuItemAddSequence.Commands.Add(AddSequenceCommand);
            m_refPopUpMenuService.AddMenuItem(popUpMenuItemAddSequence);

            // SEPARATOR
            PopUpMenuItemInfos popUpMenuItemInfosSeparator1 = new PopUpMenuItemInfos
            {
                IsSeparator = true,
                IndexInMenu = 2
            };

            m_refPopUpMenuService.AddMenuItem(popUpMenuItemInfosSeparator1);

            // CUT
            PopUpMenuItemInfos popUpMenuItemCut = new PopUpMenuItemInfos
            {
                Header = "Cut",
                InputKey = Key.X,
                InputModifierKeys = ModifierKeys.Control,
                IndexInMenu = 3
            };

            popUpMenuItemCut.Commands.Add(CutCommand);
            m_refPopUpMenuService.AddMenuItem(popUpMenuItemCut);

            // COPY
            PopUpMenuItemInfos popUpMenuItemCopy = new PopUpMenuItemInfos
            {
                Header = "Copy",
                InputKey = Key.C,
                InputModifierKeys = ModifierKeys.Control,
                IndexInMenu = 4
            };

            popUpMenuItemCopy.Commands.Add(CopyCommand);
            m_refPopUpMenuService.AddMenuItem(popUpMenuItemCopy);

            // PASTE 
            PopUpMenuItemInfos popUpMenuItemPaste = new PopUpMenuItemInfos
            {
                Header = "Paste",
                InputKey = Key.V,
                InputModifierKeys = ModifierKeys.Control,
                IndexInMenu = 5
            };

            popUpMenuItemPaste.Commands.Add(PasteCommand);
            m_refPopUpMenuService.AddMenuItem(popUpMenuItemPaste);

            // DUPLICATE
            PopUpMenuItemInfos popUpMenuItemInfosDuplicate = new PopUpMenuItemInfos
            {
                Header = "Duplicate",
                InputKey = Key.D,
                InputModifierKeys = ModifierKeys.Control,
                IndexInMenu = 6
            };

            popUpMenuItemInfosDuplicate.Commands.Add(DuplicateCommand);
            m_refPopUpMenuService.AddMenuItem(popUpMenuItemInfosDuplicate);

            // SEPARATOR
            PopUpMenuItemInfos popUpMenuItemInfosSeparator = new PopUpMenuItemInfos
            {
                IsSeparator = true,
                IndexInMenu = 7
            };

            m_refPopUpMenuService.AddMenuItem(popUpMenuItemInfosSeparator);

            // DELETE
            PopUpMenuItemInfos popUpMenuItemDelete = new PopUpMenuItemInfos
            {
                Header = "Delete",
                InputKey = Key.Delete,
                InputModifierKeys = ModifierKeys.None,
                IndexInMenu = 8
            };

            popUpMenuItemDelete.Commands.Add(DeleteCommand);
            m_refPopUpMenuService.AddMenuItem(popUpMenuItemDelete);

            // RENAME
            PopUpMenuItemInfos popUpMenuItemInfosRename = new PopUpMenuItemInfos
            {
                Header = "Rename",
                InputKey = Key.F2,
                InputModifierKeys = ModifierKeys.None,
                IndexInMenu = 9
            };

            popUpMenuItemInfosRename.Commands.Add(RenameCommand);
            m_refPopUpMenuService.AddMenuItem(popUpMenuItemInfosRename);

            m_refPopUpMenuService.ShowPopUpMenu();
        }
        #endregion

        #region EventHandlers
        /// <summary>
        /// Forwards the service's arguments to tree listeners first, then updates
        /// IsSequenceSelected; any new value that is not a SequenceModel, null included, sets it
        /// false.
        /// </summary>
        private void SelectionService_SelectedSequenceOrSpaceChanged(object sender, SelectionEventArgs e)
        {
            RaisePresentationTreeSelectionChangedEvent(e);
            IsSequenceSelected = e.NewValue is SequenceModel;
        }

        /// <summary>
        /// Writes the field rather than the property, so no validation, PropertyChanged or
        /// SelectedNodeChanged follows; a source that is not a BaseNodeVM stores null.
        /// </summary>
        private void BaseNodeVM_SelectedParentChanged(IFWTreeViewModel refSource, IFWTreeEventArgs<INamedModel> refArgs)
        {
            m_refSelectedNode = refArgs.OriginalSource as BaseNodeVM;
        }

        /// <summary>
        /// Pushes a picture-edition notification for each added space unless its "Notifications"
        /// extension disables it for the current license. No extension or no attribute for the
        /// license id leaves the flag true; an attribute value that bool.TryParse cannot read sets
        /// it false, e.g. "True" keeps it on, "False" or "off" turns it off.
        /// </summary>
        private void OnSpaceNodeAdded(IFWTreeViewModel refSource, IFWTreeEventArgs<SpaceNodeVM> refArgs)
        {
            if (refArgs.Param != null && refArgs.Param.Space != null && refArgs.Param.Space.Model != null)
            {
                // Only the first extension with this name is consulted.
                var notificationExtension = refArgs.Param.Space.Model.ComposerExtensions.FirstOrDefault(ex => ex.Name == "Notifications");

                bool bIsExtensionActive = true;
                if (notificationExtension != null)
                {
                    var complexAttribute = notificationExtension.ComplexAttributes.FirstOrDefault(model => model.Key == IFWLicenseService.Instance.LicenseId.ToString());

                    if (complexAttribute != null)
                    {
                        bool.TryParse(complexAttribute.Value, out bIsExtensionActive);
                    }
                }

                if (bIsExtensionActive)
                {                    
                    PushNotification(ApplicationNotificationIcon.PICTURE_EDITION);
                }
            }
        }

        /// <summary>
        /// Disposes the previous nodes, creates an empty collection, subscribes to the newly parsed
        /// model's Items and size events, computes thumbnail sizes and then builds one node per
        /// top-level item.
        /// </summary>
        private void PresentationModel_ParsedEvent(object sender, EventArgs e)
        {
            if (PresentationItems != null)
            {
                PresentationItems.ClearDisposingItems();
                PresentationItems = null;
            }

            PresentationItems = new IFWObservableCollection<BaseNodeVM>();

            m_refPresentationService.PresentationModel.Sequence.Items.CollectionChanged += Items_CollectionChanged;
            m_refPresentationService.PresentationModel.WidthChanged += OnPresentationModelWidthChanged;
            m_refPresentationService.PresentationModel.HeightChanged += OnPresentationModelHeightChanged;

            // Thumbnail sizes are computed before any node is created, so AddPresentationItemNodes can copy
            // the current values into each node.
            UpdateThumbnailSize();

            AddPresentationItemNodes();
        }

        /// <summary>
        /// A change in the presentation's width changes the aspect ratio, so thumbnail sizes are
        /// recomputed.
        /// </summary>
        protected void OnPresentationModelWidthChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            UpdateThumbnailSize();
        }

        /// <summary>
        /// A change in the presentation's height changes the aspect ratio, so thumbnail sizes are
        /// recomputed.
        /// </summary>
        protected void OnPresentationModelHeightChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            UpdateThumbnailSize();
        }

        /// <summary>
        /// Clears the selection through the setter, so SelectedNodeChanged fires, then disposes all
        /// nodes and clears the panel's notifications.
        /// </summary>
        private void PresentationModel_ClearedEvent(object sender, EventArgs e)
        {
            if (SelectedNode != null)
            {
                SelectedNode = null;
            }

            if (PresentationItems != null)
            {
                PresentationItems.ClearDisposingItems();
                PresentationItems = null;
            }

            ClearNotification();
        }

        /// <summary>
        /// Add builds a node for NewItems[0] at NewStartingIndex; Remove first moves the selection,
        /// then removes and disposes the node; any other action rebuilds the whole list.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // A new item that is neither a space nor a sequence gets no node.
                SequenceItemModel item = e.NewItems[0] as SequenceItemModel;
                if (item is SpaceSequenceItemModel)
                {
                    // Thumbnail sizes and ItemSize are set in the initializer, so the node is
                    // already sized when inserted and when SpaceAdded is raised.
                    SpaceNodeVM space = new SpaceNodeVM(item,
                        (item as SpaceSequenceItemModel).GetSpace(),
                        m_refPresentationService.PresentationModel.Sequence, 0, this.ServicesLocator)
                        {
                            ThumbnailWidth = ThumbnailWidth,
                            ThumbnailHeight = ThumbnailHeight,
                            ItemSize = ItemSize
                        };

                    PresentationItems.Insert(e.NewStartingIndex, space);
                    // The event is raised on this view model, so OnSpaceNodeAdded, registered in
                    // Load, runs for the new space.
                    RaiseEvent(new IFWTreeEventArgs<SpaceNodeVM>(AbstractBaseNodeVM.SpaceAddedTreeEvent, this, space));
                }
                else if (item is SequenceModel)
                {
                    PresentationItems.Insert(e.NewStartingIndex,
                        new SequenceNodeVM(item,
                            item as SequenceModel,
                            m_refPresentationService.PresentationModel.Sequence, 0, this.ServicesLocator)
                        {
                            ThumbnailWidth = ThumbnailWidth,
                            ThumbnailHeight = ThumbnailHeight,
                            ItemSize = ItemSize,
                        });
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // The node is captured before removal so it can still be disposed afterwards.
                var node = PresentationItems[e.OldStartingIndex];
                // While the drag-and-drop manager is dragging a sequence item, the removal is part
                // of a move, so the offset is 1 and the selection is left alone.
                var selectedIndexOffset = ServicesLocator != null && ServicesLocator.HasService<IDragAndDropManager>() &&
                             ServicesLocator.Resolve<IDragAndDropManager>().DraggedData is IDesignLocalSequenceItem ? 1 : 0;

                if (selectedIndexOffset == 0)
                {
                    if (PresentationItems.Count > 1)
                    {
                        // Removing the first item moves the selection down; when the node is a
                        // sequence with children, those children are skipped so the selection does
                        // not stay inside the node being removed.
                        if (e.OldStartingIndex == 0)
                        {
                            var skipChildren = false;
                            if (node is SequenceNodeVM && ((SequenceNodeVM)node).Children.Count > 0)
                            {
                                skipChildren = true;
                            }

                            MoveSelection(Key.Down, skipChildren);
                        }
                        else
                        {
                            MoveSelection(Key.Up);
                        }
                    }
                    else
                    {
                        // The last remaining item is being removed, so nothing is left to select.
                        m_refSelectionService.UnselectAll(false);
                    }
                }

                // Removal precedes Dispose so the collection never holds a disposed node.
                PresentationItems.RemoveAt(e.OldStartingIndex);
                node.Dispose();
                node = null;
            }
            else
            {
                // Reset, Replace and Move rebuild the top-level nodes from the model's Items.
                PresentationItems.ClearDisposingItems();
                AddPresentationItemNodes();
            }
        }

        /// <summary>
        /// Adds a top-level node for each space and sequence item of the presentation's sequence,
        /// raising SpaceAdded for each space, nested ones included.
        /// </summary>
        private void AddPresentationItemNodes()
        {
            // Spaces raise SpaceAdded before their thumbnail sizes are set; sequences raise
            // SpaceAdded for each nested space from GetAllChildrenSpace. Other item types are
            // skipped.
            foreach (var item in m_refPresentationService.PresentationModel.Sequence.Items)
            {
                if (item is SpaceSequenceItemModel)
                {
                    SpaceNodeVM spaceNodeVm = new SpaceNodeVM(
                        item,
                        (item as SpaceSequenceItemModel).GetSpace(),
                        m_refPresentationService.PresentationModel.Sequence,
                        0, this.ServicesLocator);

                    PresentationItems.Add(spaceNodeVm);
                    RaiseEvent(new IFWTreeEventArgs<SpaceNodeVM>(AbstractBaseNodeVM.SpaceAddedTreeEvent, this, spaceNodeVm));

                    spaceNodeVm.ThumbnailWidth = ThumbnailWidth;
                    spaceNodeVm.ThumbnailHeight = ThumbnailHeight;
                    spaceNodeVm.ItemSize = ItemSize;
                }
                else if (item is SequenceModel)
                {
                    SequenceNodeVM sequenceNodeVm = new SequenceNodeVM(
                        item,
                        item as SequenceModel,
                        m_refPresentationService.PresentationModel.Sequence,
                        0,
                        this.ServicesLocator);

                    PresentationItems.Add(sequenceNodeVm);

                    var children = sequenceNodeVm.GetAllChildrenSpace();
                    foreach (var child in children)
                    {
                        RaiseEvent(new IFWTreeEventArgs<SpaceNodeVM>(AbstractBaseNodeVM.SpaceAddedTreeEvent, this, child));
                    }

                    // Last() is the sequence node just added above.
                    PresentationItems.Last().ThumbnailWidth = ThumbnailWidth;
                    PresentationItems.Last().ThumbnailHeight = ThumbnailHeight;
                    PresentationItems.Last().ItemSize = ItemSize;
                }
            }
        }

        /// <summary>
        /// Maps a tree owner to its child list: this panel gives PresentationItems, a sequence node
        /// gives SequenceItems, and anything else, such as a space node, gives null.
        /// </summary>
        private ObservableCollection<BaseNodeVM> GetCollectionFromNode(IFWTreeViewModel tvm)
        {
            if (tvm is PresentationTreeVM)
                return ((PresentationTreeVM)tvm).PresentationItems;

            if (tvm is SequenceNodeVM)
                return ((SequenceNodeVM)tvm).SequenceItems;

            return null;
        }
        #endregion

        #region ICommandsVM Members

        /// <summary>
        /// Only BaseNodeVM arguments do anything. The selectable is fetched with the "PrTr_EPTSC"
        /// reference key and that key is released right after Select, so the selection service's
        /// own references remain.
        /// </summary>
        private void ExecutePresentationTreeSelectionChanged(object objArguments)
        {
            BaseNodeVM node = objArguments as BaseNodeVM;
            if (node != null)
            {
                ISelectableObject selectable =
                    ServicesLocator.Resolve<ISelectionService>().GetSelectableForModel(node.VisualObject as SellaNex.Presentation.Model.Common.AbstractModel, "PrTr_EPTSC");

                if (selectable != null)
                {
                    m_refSelectionService.Select(selectable, true);
                    selectable.RemoveReference("PrTr_EPTSC");
                }
            }
        }

        /// <summary>
        /// A boxed bool becomes a bool?; any other argument, or null, gives no value and no event.
        /// </summary>
        private void ExecuteUpdateIsAllowingDrop(object objArguments)
        {
            bool? bIsAllowingDrop = objArguments as bool?;
            if (bIsAllowingDrop.HasValue)
            {
                RaiseIsAllowingDropUpdatedEvent(bIsAllowingDrop.Value);
            }
        }

        /// <summary>
        /// Finds the design view model for the selected space or sequence under a reference key,
        /// deletes it through the copy/paste service's Delete, then releases that key; with no
        /// selection nothing happens.
        /// </summary>
        private void ExecuteRemoveSelectedItemCommand(object objArguments)
        {
            INamedModel sequenceOrSpace = m_refSelectionService.GetSelectedSequenceOrSpace();
            if (ServicesLocator != null)
            {
                if (sequenceOrSpace is SpaceModel)
                {
                    DesignLocalCompositeVM spaceVM = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite
                        ((sequenceOrSpace as SpaceModel), "PrTr_ERSIC_1");

                    if (spaceVM != null)
                    {
                        ServicesLocator.Resolve<ICopyPasteService>().Delete.Execute(new List<ISelectableObject> { spaceVM });
                        spaceVM.RemoveReference("PrTr_ERSIC_1");
                    }
                }
                else if (sequenceOrSpace is SequenceModel)
                {
                    DesignLocalSequenceVM sequenceVM =
                        ServicesLocator.Resolve<IPresentationService>().Presentation.
                        GetDesignSequence((sequenceOrSpace as SequenceModel), "PrTr_ERSIC_2");
                    if (sequenceVM != null)
                    {
                        ServicesLocator.Resolve<ICopyPasteService>().Delete.Execute(new List<ISelectableObject> { sequenceVM });
                        sequenceVM.RemoveReference("PrTr_ERSIC_2");
                    }
                }
            }
        }

        /// <summary>
        /// The target sequence comes from the selection: a selected space is looked up with
        /// FindItemInPresentationTreeModel(…, true), a selected sequence is used as is, and no
        /// selection leaves it null. The add is bracketed by undo recording so it forms one
        /// undoable action.
        /// </summary>
        private void ExecuteAddSpaceCommand(object objArguments)
        {
            INamedModel sequenceOrSpace = m_refSelectionService.GetSelectedSequenceOrSpace();

            SequenceModel targetSequence = null;
            if (sequenceOrSpace is SpaceModel)
            {
                targetSequence = m_refPresentationService.FindItemInPresentationTreeModel
                    (sequenceOrSpace, true) as SequenceModel;
            }
            else if (sequenceOrSpace is SequenceModel)
            {
                targetSequence = sequenceOrSpace as SequenceModel;
            }

            UndoHelper.TryStartActionRecording(ServicesLocator, "Add a new space");
            // Position argument is Int32.MaxValue, the largest index that can be given.
            m_refPresentationService.AddNewSpace(
                "Scene 1",
                targetSequence, Int32.MaxValue);
            UndoHelper.TryStopActionRecording(ServicesLocator);
        }

        /// <summary>
        /// Same target rules as ExecuteAddSpaceCommand, recorded as a single "Add a new sequence"
        /// undo action.
        /// </summary>
        private void ExecuteAddSequenceCommand(object objArguments)
        {
            INamedModel sequenceOrSpace = m_refSelectionService.GetSelectedSequenceOrSpace();

            SequenceModel targetSequence = null;
            if (sequenceOrSpace is SpaceModel)
            {
                targetSequence = m_refPresentationService.FindItemInPresentationTreeModel
                    (sequenceOrSpace, true) as SequenceModel;
            }
            else if (sequenceOrSpace is SequenceModel)
            {
                targetSequence = sequenceOrSpace as SequenceModel;
            }

            UndoHelper.TryStartActionRecording(ServicesLocator, "Add a new sequence");
            m_refPresentationService.AddNewSequence(
                "Sequence",
                targetSequence, Int32.MaxValue);
            UndoHelper.TryStopActionRecording(ServicesLocator);
        }

        /// <summary>
        /// Always true.
        /// </summary>
        private bool CanExecutePresentationTreeSelectionChanged(object objArguments)
        {
            return true;
        }

        /// <summary>
        /// Always true; ExecuteRemoveSelectedItemCommand itself does nothing when the selection is
        /// neither a space nor a sequence.
        /// </summary>
        private bool CanExecuteRemoveSelectedItemCommand(object objArguments)
        {
            return true;
        }

        /// <summary>
        /// Disabled while the presentation service has no presentation model.
        /// </summary>
        private bool CanExecuteAddSpaceCommand(object objArguments)
        {
            return m_refPresentationService.PresentationModel != null;
        }
        private bool CanExecuteAddSequenceCommand(object objArguments)
        {
            return m_refPresentationService.PresentationModel != null;
        }
        #endregion

        #region Keyboard navigation

        /// <summary>
        /// Down goes to the first child unless skipChildren, else to the next sibling, else climbs
        /// while each ancestor is last in its list and takes that ancestor's next sibling; at the
        /// very end the current node stays chosen. Up goes to the parent from a first child,
        /// otherwise to the deepest last descendant of the previous sibling. Nothing happens
        /// without a selected node or with a node that has no parent.
        /// </summary>
        public void MoveSelection(Key key, bool skipChildren = false)
        {
            if (SelectedNode != null)
            {
                IFWTreeViewModel selectedItem = SelectedNode;

                if (selectedItem.Parent != null)
                {
                    ObservableCollection<BaseNodeVM> itemsCollection = GetCollectionFromNode(selectedItem.Parent);
                    int index = itemsCollection.IndexOf((BaseNodeVM)selectedItem);

                    if (key == Key.Down)
                    {
                        if (selectedItem.Children.Count > 0 && !skipChildren)
                        {
                            // get first child
                            selectedItem = GetCollectionFromNode(selectedItem)[0];
                        }
                        else if (index < itemsCollection.Count - 1)
                        {
                            selectedItem = itemsCollection.ElementAt<BaseNodeVM>(index + 1);
                        }
                        else
                        {
                            var ancestor = selectedItem;
                            // Climbing stops at a parent that is not a BaseNodeVM, i.e. at the
                            // top-level list.
                            while (ancestor.Parent is BaseNodeVM && index == itemsCollection.Count - 1)
                            {
                                ancestor = ancestor.Parent;
                                itemsCollection = GetCollectionFromNode(ancestor.Parent);
                                index = itemsCollection.IndexOf((BaseNodeVM)ancestor);
                            }

                            if (index < itemsCollection.Count - 1)
                                selectedItem = itemsCollection.ElementAt<BaseNodeVM>(++index);
                        }
                    }
                    else if (key == Key.Up)
                    {
                        if (index == 0)
                        {
                            if (!(selectedItem is PresentationTreeVM))
                                selectedItem = selectedItem.Parent;
                        }
                        else
                        {
                            BaseNodeVM lastChild = itemsCollection[--index];

                            // Descends through last children; a node whose children have no
                            // collection from GetCollectionFromNode ends the descent.
                            while (lastChild != null && lastChild.Children.Count > 0)
                            {
                                itemsCollection = GetCollectionFromNode(lastChild);
                                if (itemsCollection != null)
                                    lastChild = itemsCollection.Last();
                                else
                                    break;
                            }

                            if (lastChild != null)
                                selectedItem = lastChild;
                        }
                    }

                    if (selectedItem != null)
                    {
                        OpenAncestors(selectedItem);

                        // Selection goes through the command rather than SelectedNode, so the
                        // selection service makes the choice and the change comes back through
                        // SelectedSequenceOrSpaceChanged.
                        IFWCommandHelper.RaiseCommand(PresentationTreeSelectionChangedCommand, selectedItem, null, null);
                    }
                    else
                    {
                        m_refSelectionService.UnselectAll(true);
                    }
                }
            }
        }

        /// <summary>
        /// Expands each enclosing sequence node upward so the new selection is visible; the walk
        /// stops at the first parent that is not a sequence node.
        /// </summary>
        private void OpenAncestors(IFWTreeViewModel refSelectedItem)
        {
            var tvm = refSelectedItem.Parent;

            while (tvm != null && tvm is SequenceNodeVM)
            {
                var sequenceNodeVM = tvm as SequenceNodeVM;
                sequenceNodeVM.IsExpanded = true;

                tvm = tvm.Parent;
            }
        }
        #endregion

        /// <summary>
        /// Persists the new size to user settings, then recomputes thumbnail sizes; this runs
        /// before ItemSize's PropertyChanged, so listeners see the updated thumbnail sizes.
        /// </summary>
        protected virtual void HandleItemSizeChanged(int refOldValue, int refNewValue)
        {
          
            PresentationTree.Plugin.Composer.Properties.Settings.Default.SpacesItemSize = refNewValue;
            SaveSettings();
            UpdateThumbnailSize();
        }

        /// <summary>
        /// Updates only the top-level nodes in PresentationItems, resending ItemSize along with the
        /// width; nothing happens before the first parse.
        /// </summary>
        protected virtual void HandleThumbnailWidthChanged(int refOldValue, int refNewValue)
        {
            if (PresentationItems != null)
            {
                foreach (BaseNodeVM node in PresentationItems)
                {
                    node.ThumbnailWidth = refNewValue;
                    node.ItemSize = ItemSize;
                }
            }
        }

        /// <summary>
        /// Updates only the top-level nodes in PresentationItems, resending ItemSize along with the
        /// height; nothing happens before the first parse.
        /// </summary>
        protected virtual void HandleThumbnailHeightChanged(int refOldValue, int refNewValue)
        {
            if (PresentationItems != null)
            {
                foreach (BaseNodeVM node in PresentationItems)
                {
                    node.ThumbnailHeight = refNewValue;
                    node.ItemSize = ItemSize;
                }
            }
        }

        /// <summary>
        /// The longer side of the presentation gets ItemSize and the other side scales by the
        /// width/height ratio, truncated to int. For 1920×1080 and ItemSize 90 the ratio is 1.78,
        /// giving 90×50 and AddButtonWidth 71; for 1080×1920 the ratio is 0.5625, giving 50×90 and
        /// AddButtonWidth 22; a square gives 90×90.
        /// </summary>
        protected void UpdateThumbnailSize()
        {
            if (ServicesLocator != null && ServicesLocator.HasService<IPresentationService>())
            {
                DesignLocalPresentationVM presentation = ServicesLocator.Resolve<IPresentationService>().Presentation;
                if (presentation != null)
                {

                    int iHeight = (presentation.Model as SellaNex.Presentation.Model.Visuals.PresentationModel).Height;
                    int iWidth = (presentation.Model as SellaNex.Presentation.Model.Visuals.PresentationModel).Width;

                    double ratio = iWidth / (double)iHeight;
                    if (ratio > 1)
                    {
                        ThumbnailWidth = ItemSize;
                        ThumbnailHeight = (int)(ItemSize / ratio);
                    }
                    else
                    {
                        ThumbnailWidth = (int)(ItemSize * ratio);
                        ThumbnailHeight = ItemSize;
                    }

                    AddButtonWidth = (int)(AddButtonHeight * ratio);
                }
            }
        }

        /// <summary>
        /// A failed save is logged with its stack trace and not rethrown; the new value remains in
        /// the in-memory settings.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                PresentationTree.Plugin.Composer.Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                Logger.Error("An error has occured while trying save default settings" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Key for this panel's settings, distinct from its display Name.
        /// </summary>
        public string PanelSettingsName
        {
            get { return "PresentationTree"; }
        }
    }
}

/*
 * Builds and drives a dockable panel that shows the current space as a tree of space, layer,
 * collection, asset and data-source nodes, and keeps that tree's selection in step with the shared
 * selection service. Load resolves the services, subscribes to presentation and selection events,
 * takes the clipboard-style commands from the copy/paste service and only then registers keyboard
 * shortcuts for them. When the selection service reports a new space, the Spaces collection is
 * rebuilt around a single root node; when it reports a plain selection change, the range anchor
 * and SelectedData follow it. Clicks and arrow keys come in through SelectNode and MoveSelection,
 * which flatten the tree in order and push the result back to the selection service. Context menus
 * are assembled from the selection count and model type and shown through the pop-up menu service.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.ComponentModel.Composition;

using SellaNex.Composer.Contracts.Services;
using System.Collections.ObjectModel;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Common.Workspace.Toolbar;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Contracts;
using SellaNex.Composer.Common.Workspace.Settings;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.Services;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;

namespace SpaceContent.Plugin.Composer.ViewModel
{
    [PanelTemplate(TemplateType = PanelTemplateType.Minimized, TemplateKey = "SpaceContentPanel_MinimizedDataTemplate")]
    [AssociatedPerspective(Perspective = ".NET")]
    [AssociatedPerspective(Perspective = "HTML")]
    [Export(typeof(IPanel))]
    public class SpaceContentPanel
        : AbstractPanel
    {
        /// <summary>
        /// Tells SelectNode how a click combines with the existing selection: eSimple selects one
        /// node and moves the anchor, eToggleSelection flips one node and moves the anchor,
        /// eRangeSelection selects everything between the anchor and the node, and eForceSelection
        /// only adds the node if it is not already selected, leaving the anchor alone.
        /// </summary>
        public enum SelectionMode
        {
            eSimple,
            eToggleSelection,
            eRangeSelection,
            eForceSelection
        }

        #region Members

        // Current screen
        private SpaceModel refCurrentScreen;

        // services
        private IPresentationService refPresentationService;
        /// <summary>
        /// Resolved in Load and used by the selection, menu and command methods below, which
        /// therefore expect Load to have run first.
        /// </summary>
        private ISelectionService refSelectionService;
        /// <summary>
        /// Kept after InitializeKeyShortcuts registers the panel's key bindings with it.
        /// </summary>
        private IKeyShortCutService refKeyshortcutService;
        private IMainMenuService refMainMenuService;
        /// <summary>
        /// Set by ElementShowPopUp on each call; the ShowContextualMenu methods read this field
        /// rather than resolving the service themselves, so they must only be reached through
        /// ElementShowPopUp.
        /// </summary>
        private IPopUpMenuService refPopUpMenuService;

        // other        
        protected bool m_bIgnoreSelectionChanged = false;
        #endregion Members


        #region Properties

        /// <summary>
        /// Fixed title reported to the panel framework; it does not depend on the loaded space.
        /// </summary>
        public override string Name
        {
            get { return "Scene Structure"; }
        }        

        /// <summary>
        /// Root collection for the tree. The shown code fills it with a single SpaceNodeVM, and the
        /// navigation code reads only index 0.
        /// </summary>
        public virtual IFWObservableCollection<SpaceNodeVM> Spaces
        {
            get
            {
                return m_refSpaces;
            }

            set
            {
                // The old value is captured first so the hook, the property notification and the
                // typed event all receive both ends of the change.
                IFWObservableCollection<SpaceNodeVM> refOldValue = m_refSpaces;

                // With the default ValidateSpacesChange this returns early when the same instance
                // is assigned again, for example setting null while already null, so no
                // notification fires.
                if (!ValidateSpacesChange(refOldValue, value))
                {
                    return;
                }

                m_refSpaces = value;

                // Hook for derived panels; it runs after the field is updated but before any
                // listener is told.
                this.HandleSpacesChanged(refOldValue, m_refSpaces);

                base.NotifyPropertyChanged("Spaces");
                // Typed event carrying the old and new collections, raised after the generic
                // PropertyChanged notification.
                RaiseSpacesChanged(refOldValue, m_refSpaces);
            }
        }
        /// <summary>
        /// Backing field; write through the Spaces setter so the validation and notifications run.
        /// </summary>
        protected IFWObservableCollection<SpaceNodeVM> m_refSpaces;
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<SpaceNodeVM>> SpacesChanged;
        /// <summary>
        /// Raises SpacesChanged only when at least one handler is attached.
        /// </summary>
        protected void RaiseSpacesChanged(IFWObservableCollection<SpaceNodeVM> refOldValue, IFWObservableCollection<SpaceNodeVM> refNewValue)
        {
            if (null != this.SpacesChanged)
            {
                this.SpacesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<SpaceNodeVM>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Node from which a shift-range selection is measured. SelectNode moves it on simple and
        /// toggle clicks, selection-service changes reset it to the first selected tree node, and a
        /// new space resets it to the root.
        /// </summary>
        public BaseNodeVM RangeSelectionAnchorNode
        {
            get
            {
                return this.m_refRangeSelectionAnchorNode;
            }

            set
            {
                BaseNodeVM refOldValue = this.m_refRangeSelectionAnchorNode;

                // Reference comparison; assigning the current node again runs no hook and raises
                // nothing.
                if (this.m_refRangeSelectionAnchorNode != value)
                {
                    this.m_refRangeSelectionAnchorNode = value;

                    // Moves the Disposed subscription from the old node to the new one, so a
                    // disposed anchor clears itself.
                    this.HandleRangeSelectionAnchorNodeChanged(refOldValue, this.m_refRangeSelectionAnchorNode);

                    base.NotifyPropertyChanged("RangeSelectionAnchorNode");
                    RaiseRangeSelectionAnchorNodeChanged(refOldValue, this.m_refRangeSelectionAnchorNode);
                }
            }
        }
        /// <summary>
        /// Backing field; assigning it directly bypasses the Disposed subscription handled by the
        /// setter.
        /// </summary>
        protected BaseNodeVM m_refRangeSelectionAnchorNode;
        public event IFWPropertyChangedEventHandler<BaseNodeVM> RangeSelectionAnchorNodeChanged;
        protected void RaiseRangeSelectionAnchorNodeChanged(BaseNodeVM refOldValue, BaseNodeVM refNewValue)
        {
            if (null != this.RangeSelectionAnchorNodeChanged)
            {
                this.RangeSelectionAnchorNodeChanged(this, new IFWPropertyChangedEventArgs<BaseNodeVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Node that keyboard navigation in MoveSelection starts from. It is set only when
        /// SelectNode handles a CompositeNodeVM, and it resets to null when that node is disposed.
        /// </summary>
        public BaseNodeVM LastSelectedNode
        {
            get
            {
                return this.m_refLastSelectedNode;
            }

            set
            {
                BaseNodeVM refOldValue = this.m_refLastSelectedNode;

                // Same pattern as the anchor: only a different reference triggers the hook and the
                // notifications.
                if (this.m_refLastSelectedNode != value)
                {
                    this.m_refLastSelectedNode = value;

                    // Re-points the Disposed subscription so the property is cleared if the newly
                    // stored node is disposed.
                    this.HandleLastSelectedNodeChanged(refOldValue, this.m_refLastSelectedNode);

                    base.NotifyPropertyChanged("LastSelectedNode");
                    RaiseLastSelectedNodeChanged(refOldValue, this.m_refLastSelectedNode);
                }
            }
        }
        protected BaseNodeVM m_refLastSelectedNode;
        public event IFWPropertyChangedEventHandler<BaseNodeVM> LastSelectedNodeChanged;
        protected void RaiseLastSelectedNodeChanged(BaseNodeVM refOldValue, BaseNodeVM refNewValue)
        {
            if (null != this.LastSelectedNodeChanged)
            {
                this.LastSelectedNodeChanged(this, new IFWPropertyChangedEventArgs<BaseNodeVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Contains the selection sent by the Selection Service. We are not supposed to modify it.
        /// </summary>
        public IFWObservableCollection<ISelectableObject> SelectedData
        {
            get { return this.m_refSelectedData; }
            set
            {
                // Reference comparison only; handing over the same collection instance raises no
                // notification even if its content changed.
                if (this.m_refSelectedData != value)
                {
                    this.m_refSelectedData = value;
                    base.NotifyPropertyChanged("SelectedData");
                }
            }
        }
        /// <summary>
        /// Backing field for SelectedData, filled from the selection service in
        /// OnSelectionServiceSelectionChanged.
        /// </summary>
        protected IFWObservableCollection<ISelectableObject> m_refSelectedData;
        
        // Copy / Paste commands
        public IFWDelegateCommand CopyCommand { get; protected set; }

        /// <summary>
        /// These command properties stay null until Load copies them from the copy/paste service.
        /// </summary>
        public IFWDelegateCommand CutCommand { get; protected set; }

        public IFWDelegateCommand PasteCommand { get; protected set; }

        public IFWDelegateCommand DeleteCommand { get; protected set; }

        public IFWDelegateCommand DuplicateCommand { get; protected set; }

        public IFWDelegateCommand SelectAllCommand { get; protected set; }

        public IFWDelegateCommand GroupCommand { get; protected set; }

        public IFWDelegateCommand UngroupCommand { get; protected set; }

        /// <summary>
        /// Taken from the drag-and-drop manager in Load rather than from the copy/paste service.
        /// </summary>
        public IFWDelegateCommand DropCommand { get; protected set; }

        /// <summary>
        /// Built in Load; it forwards to DeleteCommand but is only enabled while the selection
        /// holds something other than an external asset.
        /// </summary>
        public virtual IFWDelegateCommand RemoveSelectedItemCommand
        {
            get { return m_cmdRemoveSelectedItemCommand; }
        }
        protected IFWDelegateCommand m_cmdRemoveSelectedItemCommand;

        public IFWDelegateCommand RenameCommand
        {
            get
            {
                // Created on first access and reused afterwards, so the same instance is
                // registered for F2 and placed into every context menu.
                return this.m_refRenameCommand ?? (this.m_refRenameCommand = new IFWDelegateCommand(this.ExecuteRenameCommand, this.CanExecuteRenameCommand));
            }
        }
        private IFWDelegateCommand m_refRenameCommand;
        /// <summary>
        /// Turns on in-place renaming for the first selected CompositeNodeVM in tree order; if none
        /// is selected nothing happens.
        /// </summary>
        private void ExecuteRenameCommand(object param)
        {
            // GetSelectedNodes walks the whole tree, including collapsed branches, so a selected
            // node inside a collapsed layer can still be found.
            CompositeNodeVM refCompositeNode = this.GetSelectedNodes().OfType<CompositeNodeVM>().FirstOrDefault();
            if (null != refCompositeNode)
            {
                refCompositeNode.IsRenaming = true;
            }
        }

        /// <summary>
        /// Checks the selection service rather than the tree: exactly one DesignLocalVisualVM must
        /// be selected. Other selected object types are not counted, so one visual plus a data
        /// source still counts as one.
        /// </summary>
        private bool CanExecuteRenameCommand(object param)
        {
            // cannot rename if more than one item are selected
            return this.ServicesLocator.Resolve<ISelectionService>().Selection.OfType<DesignLocalVisualVM>().Count() == 1;
        }


        /// <summary>
        /// Delegates to the shared DeleteCommand with a null parameter, so removal goes through the
        /// copy/paste service; nothing happens before Load has set it.
        /// </summary>
        private void ExecuteRemoveSelectedItemCommand(object objArguments)
        {
            if (this.DeleteCommand != null)
            {
                this.DeleteCommand.Execute(null);
            }
        }

        /// <summary>
        /// Enabled as soon as any selected object is not a DesignLocalExternalAssetVM. For example,
        /// an asset plus a visual gives true, a lone asset gives false, and an empty or missing
        /// selection gives false.
        /// </summary>
        private bool CanExecuteRemoveSelectedItemCommand(object objArguments)
        {
            if (this.refSelectionService != null && this.refSelectionService.Selection != null)
            {
                foreach (ISelectableObject refSelectedObject in this.refSelectionService.Selection)
                {
                    // Any selected object but asset
                    if (!(refSelectedObject is DesignLocalExternalAssetVM))
                    {
                        return true;
                    }
                }
                return false;
            }

            return false;
        }
        #endregion Properties

        /// <summary>
        /// Only sets up the panel's controller and docking flags; services are not available until
        /// Load.
        /// </summary>
        public SpaceContentPanel()
            : base()
        {

            PanelControllerVM refController = new PanelControllerVM(this);
            refController.Index = 12;

            refController.Symbol = "SC";
            refController.Icon = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/spaceContent_54_OFF.png", UriKind.RelativeOrAbsolute);
            refController.IconSelected = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/spaceContent_54_ON.png", UriKind.RelativeOrAbsolute);
            refController.IconOver = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/spaceContent_58_OFF.png", UriKind.RelativeOrAbsolute);
            refController.IconSelectedOver = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/spaceContent_54_ON.png", UriKind.RelativeOrAbsolute);
            // Together with the next line this makes Alt+S the controller's shortcut.
            refController.ShortcutKey = Key.S;
            refController.ShortcutModifierKeys = ModifierKeys.Alt;
            base.Controller = refController;

            // Lets the panel be docked and used in the temporary mode offered by the base class.
            base.IsDockingEnabled = true;
            base.IsTemporaryModeEnabled = true;


        }


        /// <summary>
        /// Must run after the commands have been assigned in Load, because RegisterKey receives the
        /// current command instances; registering earlier would hand it null.
        /// </summary>
        private void InitializeKeyShortcuts()
        {
            this.refKeyshortcutService = this.ServicesLocator.Resolve<IKeyShortCutService>();
            this.refKeyshortcutService.RegisterKey(Key.C, ModifierKeys.Control, this.CopyCommand, this);
            this.refKeyshortcutService.RegisterKey(Key.V, ModifierKeys.Control, this.PasteCommand, this);
            this.refKeyshortcutService.RegisterKey(Key.Delete, ModifierKeys.None, this.DeleteCommand, this);
            // Backspace is bound to the same DeleteCommand as the Delete key.
            this.refKeyshortcutService.RegisterKey(Key.Back, ModifierKeys.None, this.DeleteCommand, this);
            this.refKeyshortcutService.RegisterKey(Key.A, ModifierKeys.Control, this.SelectAllCommand, this);
            this.refKeyshortcutService.RegisterKey(Key.X, ModifierKeys.Control, this.CutCommand, this);
            this.refKeyshortcutService.RegisterKey(Key.D, ModifierKeys.Control, this.DuplicateCommand, this);
            this.refKeyshortcutService.RegisterKey(Key.G, ModifierKeys.Control, this.GroupCommand, this);
            // Differs from the Group binding only by Shift, so Ctrl+G groups and Ctrl+Shift+G
            // ungroups.
            this.refKeyshortcutService.RegisterKey(Key.G, ModifierKeys.Control | ModifierKeys.Shift, this.UngroupCommand, this);
            // Uses the overload without modifiers; reading RenameCommand here creates it if it
            // does not exist yet.
            this.refKeyshortcutService.RegisterKey(Key.F2, this.RenameCommand, this);
        }
        

        #region AbstractPanel Implementation

        /// <summary>
        /// Called by the panel framework with the services locator; everything that needs a service
        /// is wired here.
        /// </summary>
        public override void Load(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
        {
            // Runs first so that this.ServicesLocator is available to every Resolve below.
            base.Load(refServicesLocator);

            this.refPresentationService = this.ServicesLocator.Resolve<IPresentationService>();
            this.refSelectionService = this.ServicesLocator.Resolve<ISelectionService>();
            // Subscriptions that drive the tree: clearing the presentation drops it, a new space
            // rebuilds it, and selection changes move the anchor and refresh SelectedData.
            this.refPresentationService.ClearedEvent += new EventHandler(this.PresentationModel_ClearedEvent);
            this.refSelectionService.SelectionChanged += new EventHandler(OnSelectionServiceSelectionChanged);
            this.refSelectionService.SelectedSequenceOrSpaceChanged += new EventHandler<SelectionEventArgs>(OnSelectionServiceSelectedSequenceOrSpaceChanged);

            this.refMainMenuService = this.ServicesLocator.Resolve<IMainMenuService>();

            // Each command is the copy/paste service's own instance, so enabling and execution are
            // those of the service.
            this.CopyCommand = this.ServicesLocator.Resolve<ICopyPasteService>().Copy;
            this.CutCommand = this.ServicesLocator.Resolve<ICopyPasteService>().Cut;
            this.PasteCommand = this.ServicesLocator.Resolve<ICopyPasteService>().Paste;
            this.DeleteCommand = this.ServicesLocator.Resolve<ICopyPasteService>().Delete;
            this.DuplicateCommand = this.ServicesLocator.Resolve<ICopyPasteService>().Duplicate;
            this.SelectAllCommand = this.ServicesLocator.Resolve<ICopyPasteService>().SelectAll;
            this.GroupCommand = this.ServicesLocator.Resolve<ICopyPasteService>().Group;
            this.UngroupCommand = this.ServicesLocator.Resolve<ICopyPasteService>().Ungroup;
            // The only command the panel builds in Load, because it adds the asset filter on top
            // of Delete.
            this.m_cmdRemoveSelectedItemCommand = new IFWDelegateCommand(this.ExecuteRemoveSelectedItemCommand, this.CanExecuteRemoveSelectedItemCommand);
            this.DropCommand = this.ServicesLocator.Resolve<IDragAndDropManager>().Drop;

            // Must stay last: it registers the command properties assigned just above.
            this.InitializeKeyShortcuts();
        }       

        /// <summary>
        /// Default layout: between 236 and 500 wide, at least 400 high, 500 high at first, shown in
        /// the third column at index 1.
        /// </summary>
        public override void SetDefaultSettingsValues()
        {
            base.Settings.MinWidth = 236;
            base.Settings.MaxWidth = 500;
            base.Settings.MinHeight = 400;
            base.Settings.Height = 500;
            base.Settings.PanelIndex = 1;
            base.Settings.Zone = PanelZone.ThirdColumn;
            base.Settings.IsVisible = true;
        }

        /// <summary>
        /// Only settings saved at version 0 are changed; for any other fromVersion, whatever
        /// toVersion is, the settings are left as they are.
        /// </summary>
        public override void UpgradeSettings(PanelSettings panelSettings, int fromVersion, int toVersion)
        {
            // Brings old settings to the same PanelIndex, Height and MaxWidth that
            // SetDefaultSettingsValues uses for new ones.
            if (fromVersion == 0)
            {
                panelSettings.PanelIndex = 1;
                panelSettings.Height = 500;
                panelSettings.MaxWidth = 500;
            }
        }

        /// <summary>
        /// Fixed position for this panel's entry in the visibility menu.
        /// </summary>
        protected override int GetVisibilityMenuIndex()
        {
            return 6;
        }

        #endregion  AbstractPanel Implementation

        /// <summary>
        /// Opens the context menu for the first object in the current selection, but only when its
        /// model is a VisualModel; an empty selection, a null first entry or another model type
        /// shows nothing.
        /// </summary>
        public void BackgroundShowPopUp()
        {
            if (refSelectionService != null && refSelectionService.Selection != null && refSelectionService.Selection.Count() > 0 && refSelectionService.Selection.First() != null)
            {
                // Selection order decides which model is used when several objects are selected;
                // ElementShowPopUp then still picks the multiple-selection menu.
                VisualModel refElementModel = refSelectionService.Selection.First().GetModel() as VisualModel;
                if (null != refElementModel)
                {
                    ElementShowPopUp(refElementModel);
                }
            }
        }

        /// <summary>
        /// Chooses the context menu from the selection count: one object gives a menu by model
        /// type, more than one gives the shared multi-selection menu, and none leaves the menu
        /// cleared and unshown. Nothing happens before Load or for a null model.
        /// </summary>
        public void ElementShowPopUp(AbstractModel refAbstractModel)
        {
            if (this.ServicesLocator != null && refAbstractModel != null)
            {
                // Assigned here because the ShowContextualMenu methods below read the field; they
                // depend on this call having happened.
                refPopUpMenuService = this.ServicesLocator.Resolve<IPopUpMenuService>();

                IComposerDesignLibrary refDesignLibrary = this.ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.DesignLibrary;

                // Earlier entries are removed first so every menu is built from scratch.
                refPopUpMenuService.ClearMenuItems();

                // With a single selection, a model that is neither a VisualModel nor a
                // DataSourceCollectionItemProviderModel produces no menu.
                if (refSelectionService != null && refSelectionService.Selection != null && refSelectionService.Selection.Count() == 1)
                {
                    if (refAbstractModel is VisualModel)
                    {
                        ShowContextualMenuForVisual(refAbstractModel as VisualModel);
                    }
                    else if (refAbstractModel is DataSourceCollectionItemProviderModel)
                    {
                        ShowContextualMenuForDataSource(refAbstractModel as DataSourceCollectionItemProviderModel);
                    }
                }
                else if (refSelectionService != null && refSelectionService.Selection != null && refSelectionService.Selection.Count() > 1)
                {
                    // The passed model is not used in this case; the menu depends only on there
                    // being several selected objects.
                    this.ShowContextualMenuForMultipleSelection();
                }
            }
        }

        /// <summary>
        /// Shows the entries supplied by the visual's composite definition plus a Rename entry. If
        /// no definition is found or it provides a null item list, no menu is shown.
        /// </summary>
        private void ShowContextualMenuForVisual(VisualModel refVisualModel)
        {
            // The key string passed here is released again with RemoveReference right after the
            // menu items have been read.
            DesignLocalCompositeDefinitionVM refPlayerCompositeDefinition = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition(refVisualModel, "SCVM_ESPU");

            if (refPlayerCompositeDefinition != null)
            {
                List<PopUpMenuItemInfos> lstPopUpMenuItems = refPlayerCompositeDefinition.GetPopUpMenu();
                // Released before the items are used; the list has already been obtained, so the
                // definition is not needed afterwards.
                refPlayerCompositeDefinition.RemoveReference("SCVM_ESPU");

                // A null list skips the Rename entry and ShowPopUpMenu as well, so the menu stays
                // cleared.
                if (lstPopUpMenuItems != null)
                {
                    foreach (PopUpMenuItemInfos popUpMenuItemInfos in lstPopUpMenuItems)
                    {
                        refPopUpMenuService.AddMenuItem(popUpMenuItemInfos);
                    }

                    // Rename command
                    PopUpMenuItemInfos popUpMenuInfosRename = new PopUpMenuItemInfos { Header = "Rename", InputKey = Key.F2, InputModifierKeys = ModifierKeys.None, IndexInMenu = 8 };
                    // Same RenameCommand instance as the F2 shortcut, so it is enabled only when
                    // exactly one visual is selected.
                    popUpMenuInfosRename.Commands.Add(this.RenameCommand);
                    refPopUpMenuService.AddMenuItem(popUpMenuInfosRename);

                    refPopUpMenuService.ShowPopUpMenu();
                }
            }
        }

        /// <summary>
        /// Builds a fixed menu for several selected objects from copy/paste, copy-painter and
        /// extension commands. IndexInMenu values run from 0 to 21 at top level, separators taking
        /// numbers of their own, and the Alignment and Distribution submenus number their items
        /// from 0 again.
        /// </summary>
        private void ShowContextualMenuForMultipleSelection()
        {
            // Menu items use these service commands directly rather than the panel's command
            // properties; for the clipboard commands they are the same instances Load stored.
            ICopyPasteService refCmdMgtService = this.ServicesLocator.Resolve<ICopyPasteService>();
            IExtensionCommandService refExtensionCommandService = this.ServicesLocator.Resolve<IExtensionCommandService>();

            ICopyPainterService refCopyPainterService = this.ServicesLocator.Resolve<ICopyPainterService>();

            PopUpMenuItemInfos popUpMenuInfosCut = new PopUpMenuItemInfos { Header = "Cut", InputKey = Key.X, InputModifierKeys = ModifierKeys.Control, IndexInMenu = 0 };
            popUpMenuInfosCut.Commands.Add(refCmdMgtService.Cut);
            refPopUpMenuService.AddMenuItem(popUpMenuInfosCut);

            PopUpMenuItemInfos popUpMenuInfosCopy = new PopUpMenuItemInfos { Header = "Copy", InputKey = Key.C, InputModifierKeys = ModifierKeys.Control, IndexInMenu = 1 };
            popUpMenuInfosCopy.Commands.Add(refCmdMgtService.Copy);
            refPopUpMenuService.AddMenuItem(popUpMenuInfosCopy);

            PopUpMenuItemInfos popUpMenuInfosPaste = new PopUpMenuItemInfos { Header = "Paste", InputKey = Key.V, InputModifierKeys = ModifierKeys.Control, IndexInMenu = 2 };
            popUpMenuInfosPaste.Commands.Add(refCmdMgtService.Paste);
            refPopUpMenuService.AddMenuItem(popUpMenuInfosPaste);

            PopUpMenuItemInfos popUpMenuInfosDuplicate = new PopUpMenuItemInfos { Header = "Duplicate", InputKey = Key.D, InputModifierKeys = ModifierKeys.Control, IndexInMenu = 3 };
            popUpMenuInfosDuplicate.Commands.Add(refCmdMgtService.Duplicate);
            refPopUpMenuService.AddMenuItem(popUpMenuInfosDuplicate);

            // Separators are ordinary items with IsSeparator set and an IndexInMenu of their own.
            PopUpMenuItemInfos popUpMenuInfosSeparator0 = new PopUpMenuItemInfos { IsSeparator = true, IndexInMenu = 4 };
            refPopUpMenuService.AddMenuItem(popUpMenuInfosSeparator0);

            PopUpMenuItemInfos popUpMenuInfosDel = new PopUpMenuItemInfos { Header = "Delete", InputKey = Key.Delete, InputModifierKeys = ModifierKeys.None, IndexInMenu = 5 };
            popUpMenuInfosDel.Commands.Add(refCmdMgtService.Delete);
            refPopUpMenuService.AddMenuItem(popUpMenuInfosDel);

            // Rename command
            PopUpMenuItemInfos popUpMenuInfosRename = new PopUpMenuItemInfos { Header = "Rename", InputKey = Key.F2, InputModifierKeys = ModifierKeys.None, IndexInMenu = 6 };
            // Present in this menu, but RenameCommand is enabled only if exactly one of the
            // selected objects is a DesignLocalVisualVM.
            popUpMenuInfosRename.Commands.Add(this.RenameCommand);
            refPopUpMenuService.AddMenuItem(popUpMenuInfosRename);

            PopUpMenuItemInfos popUpMenuInfosSeparator1 = new PopUpMenuItemInfos { IsSeparator = true, IndexInMenu = 7 };
            refPopUpMenuService.AddMenuItem(popUpMenuInfosSeparator1);

            PopUpMenuItemInfos popUpMenuInfosSelAll = new PopUpMenuItemInfos { Header = "Select all", InputKey = Key.A, InputModifierKeys = ModifierKeys.Control, IndexInMenu = 8 };
            popUpMenuInfosSelAll.Commands.Add(refCmdMgtService.SelectAll);
            refPopUpMenuService.AddMenuItem(popUpMenuInfosSelAll);

            PopUpMenuItemInfos popUpMenuInfosSeparator2 = new PopUpMenuItemInfos { IsSeparator = true, IndexInMenu = 9 };
            refPopUpMenuService.AddMenuItem(popUpMenuInfosSeparator2);

            PopUpMenuItemInfos popUpMenuInfosGroup = new PopUpMenuItemInfos { Header = "Add into Group", InputKey = Key.G, InputModifierKeys = ModifierKeys.Control, IndexInMenu = 10 };
            popUpMenuInfosGroup.Commands.Add(refCmdMgtService.Group);
            refPopUpMenuService.AddMenuItem(popUpMenuInfosGroup);

            PopUpMenuItemInfos popUpMenuInfosUngroup = new PopUpMenuItemInfos { Header = "Ungroup", InputKey = Key.G, InputModifierKeys = ModifierKeys.Control | ModifierKeys.Shift, IndexInMenu = 11 };
            popUpMenuInfosUngroup.Commands.Add(refCmdMgtService.Ungroup);
            refPopUpMenuService.AddMenuItem(popUpMenuInfosUngroup);

            PopUpMenuItemInfos popUpMenuInfosSeparator3 = new PopUpMenuItemInfos { IsSeparator = true, IndexInMenu = 12 };
            refPopUpMenuService.AddMenuItem(popUpMenuInfosSeparator3);

            // Submenu header with no command; its children are added to Items and the whole group
            // is registered once at the end.
            PopUpMenuItemInfos popUpMenuInfosAlignment = new PopUpMenuItemInfos { Header = "Alignment", IsSeparator = false, IndexInMenu = 13 };

            // Child indices restart at 0 inside the submenu.
            PopUpMenuItemInfos popUpMenuInfosLeft = new PopUpMenuItemInfos { Header = "Align left", IndexInMenu = 0 };
            popUpMenuInfosLeft.Commands.Add(refCmdMgtService.AlignLeft);
            popUpMenuInfosAlignment.Items.Add(popUpMenuInfosLeft);

            PopUpMenuItemInfos popUpMenuInfosCenter = new PopUpMenuItemInfos { Header = "Align center", IndexInMenu = 1 };
            popUpMenuInfosCenter.Commands.Add(refCmdMgtService.AlignCenter);
            popUpMenuInfosAlignment.Items.Add(popUpMenuInfosCenter);

            PopUpMenuItemInfos popUpMenuInfosRight = new PopUpMenuItemInfos { Header = "Align right", IndexInMenu = 2 };
            popUpMenuInfosRight.Commands.Add(refCmdMgtService.AlignRight);
            popUpMenuInfosAlignment.Items.Add(popUpMenuInfosRight);

            // Separates the horizontal alignments (left, center, right) from the vertical ones
            // (top, middle, bottom).
            PopUpMenuItemInfos popUpMenuInfosSeparator31 = new PopUpMenuItemInfos { IsSeparator = true, IndexInMenu = 3 };
            popUpMenuInfosAlignment.Items.Add(popUpMenuInfosSeparator31);

            PopUpMenuItemInfos popUpMenuInfosTop = new PopUpMenuItemInfos { Header = "Align top", IndexInMenu = 4 };
            popUpMenuInfosTop.Commands.Add(refCmdMgtService.AlignTop);
            popUpMenuInfosAlignment.Items.Add(popUpMenuInfosTop);

            PopUpMenuItemInfos popUpMenuInfosMiddle = new PopUpMenuItemInfos { Header = "Align middle", IndexInMenu = 5 };
            popUpMenuInfosMiddle.Commands.Add(refCmdMgtService.AlignMiddle);
            popUpMenuInfosAlignment.Items.Add(popUpMenuInfosMiddle);

            PopUpMenuItemInfos popUpMenuInfosBottom = new PopUpMenuItemInfos { Header = "Align bottom", IndexInMenu = 6 };
            popUpMenuInfosBottom.Commands.Add(refCmdMgtService.AlignBottom);
            popUpMenuInfosAlignment.Items.Add(popUpMenuInfosBottom);

            // Added only after all six alignment items and the separator are in place.
            refPopUpMenuService.AddMenuItem(popUpMenuInfosAlignment);

            // Second submenu, built the same way: center-based distribution, a separator, then
            // spacing-based distribution.
            PopUpMenuItemInfos popUpMenuInfosDistribution = new PopUpMenuItemInfos { Header = "Distribution", IsSeparator = false, IndexInMenu = 14 };

            PopUpMenuItemInfos popUpMenuInfosHCenters = new PopUpMenuItemInfos { Header = "Distribute center horizontally", IndexInMenu = 0 };
            popUpMenuInfosHCenters.Commands.Add(refCmdMgtService.HorizontalSpreadCenters);
            popUpMenuInfosDistribution.Items.Add(popUpMenuInfosHCenters);

            PopUpMenuItemInfos popUpMenuInfosVCenters = new PopUpMenuItemInfos { Header = "Distribute middle vertically", IndexInMenu = 1 };
            popUpMenuInfosVCenters.Commands.Add(refCmdMgtService.VerticalSpreadCenters);
            popUpMenuInfosDistribution.Items.Add(popUpMenuInfosVCenters);

            PopUpMenuItemInfos popUpMenuInfosSeparator4 = new PopUpMenuItemInfos { IsSeparator = true, IndexInMenu = 2 };
            popUpMenuInfosDistribution.Items.Add(popUpMenuInfosSeparator4);

            PopUpMenuItemInfos popUpMenuInfosHSpaces = new PopUpMenuItemInfos { Header = "Distribute spacing horizontally", IndexInMenu = 3 };
            popUpMenuInfosHSpaces.Commands.Add(refCmdMgtService.HorizontalSpreadSpacings);
            popUpMenuInfosDistribution.Items.Add(popUpMenuInfosHSpaces);

            PopUpMenuItemInfos popUpMenuInfosVSpaces = new PopUpMenuItemInfos { Header = "Distribute spacing vertically", IndexInMenu = 4 };
            popUpMenuInfosVSpaces.Commands.Add(refCmdMgtService.VerticalSpreadSpacings);
            popUpMenuInfosDistribution.Items.Add(popUpMenuInfosVSpaces);

            refPopUpMenuService.AddMenuItem(popUpMenuInfosDistribution);

            PopUpMenuItemInfos popUpMenuInfosSeparator5 = new PopUpMenuItemInfos { IsSeparator = true, IndexInMenu = 15 };
            refPopUpMenuService.AddMenuItem(popUpMenuInfosSeparator5);

            PopUpMenuItemInfos popUpMenuInfosCopyPainterCopy = new PopUpMenuItemInfos { Header = "Copy properties", InputKey = Key.C, InputModifierKeys = ModifierKeys.Control | ModifierKeys.Shift, IndexInMenu = 16 };
            popUpMenuInfosCopyPainterCopy.Commands.Add(refCopyPainterService.CopyProperties);
            // Copy-painter commands are given an explicit null parameter.
            popUpMenuInfosCopyPainterCopy.CommandParameter = null;
            refPopUpMenuService.AddMenuItem(popUpMenuInfosCopyPainterCopy);

            PopUpMenuItemInfos popUpMenuInfosCopyPainterPaste = new PopUpMenuItemInfos { Header = "Paste properties", InputKey = Key.V, InputModifierKeys = ModifierKeys.Control | ModifierKeys.Shift, IndexInMenu = 17 };
            popUpMenuInfosCopyPainterPaste.Commands.Add(refCopyPainterService.PasteProperties);
            popUpMenuInfosCopyPainterPaste.CommandParameter = null;
            refPopUpMenuService.AddMenuItem(popUpMenuInfosCopyPainterPaste);

            PopUpMenuItemInfos popUpMenuInfosSeparator6 = new PopUpMenuItemInfos { IsSeparator = true, IndexInMenu = 18 };
            refPopUpMenuService.AddMenuItem(popUpMenuInfosSeparator6);

            // Carries no command; it holds only the F4 key with UseShortcutAsCommand set.
            PopUpMenuItemInfos popUpMenuInfosProperties = new PopUpMenuItemInfos { Header = "Show properties", InputKey = Key.F4, InputModifierKeys = ModifierKeys.None, IndexInMenu = 19, UseShortcutAsCommand = true };
            refPopUpMenuService.AddMenuItem(popUpMenuInfosProperties);

            PopUpMenuItemInfos popUpMenuInfosSeparator7 = new PopUpMenuItemInfos { IsSeparator = true, IndexInMenu = 20 };
            refPopUpMenuService.AddMenuItem(popUpMenuInfosSeparator7);

            PopUpMenuItemInfos popUpMenuInfosTriggersWindow = new PopUpMenuItemInfos { Header = "Add a trigger", IndexInMenu = 21 };
            // The command is looked up by key at each menu build; if the extension service returns
            // null the item is still added, without a command.
            var refTriggersWindowCommand = refExtensionCommandService.GetCommand("TRIGGERS_WINDOW");
            if (refTriggersWindowCommand != null)
            {
                popUpMenuInfosTriggersWindow.Commands.Add(refTriggersWindowCommand);
            }
            refPopUpMenuService.AddMenuItem(popUpMenuInfosTriggersWindow);

            // Shown once every item, including both submenus, has been added.
            refPopUpMenuService.ShowPopUpMenu();
        }

        /// <summary>
        /// For a data source whose URI holds an external asset, the asset's own menu items come
        /// first; the standard edit entries, Rename and Show properties follow with indices 3 to
        /// 11.
        /// </summary>
        private void ShowContextualMenuForDataSource(DataSourceCollectionItemProviderModel refDataSourceModel)
        {
            ICopyPasteService refCmdMgtService = this.ServicesLocator.Resolve<ICopyPasteService>();

            // automaton, media of a collectionItemProvider
            if (refDataSourceModel != null && refDataSourceModel.DataSource != null &&
                refDataSourceModel.DataSource.Uri is SellaNex.Presentation.Model.Properties.ExternalAssetPropertyValueModel)
            {
                // The external asset's composite model is what the design composite manager maps
                // to a design composite.
                CompositeModel refExternalAssetModel = (refDataSourceModel.DataSource.Uri as SellaNex.Presentation.Model.Properties.ExternalAssetPropertyValueModel).Composite;

                // Checks for the service before resolving it, so without a design composite
                // manager only the standard entries are shown.
                if (refExternalAssetModel != null
                    && this.ServicesLocator.HasService<IDesignCompositeManager>())
                {
                    // Obtains the composite under the given key; the key is released on every path
                    // where the composite is non-null, even when it is not an external asset.
                    DesignLocalCompositeVM refDesignComposite = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refExternalAssetModel, "SCPanel_CtxtMenu");

                    if (refDesignComposite != null)
                    {
                        // Only external assets contribute extra items; other composite types add
                        // nothing here.
                        if (refDesignComposite is DesignLocalExternalAssetVM)
                        {
                            List<PopUpMenuItemInfos> refPopupMenuItem = (refDesignComposite as DesignLocalExternalAssetVM).GetExternalAssetPopUpMenu();

                            if (refPopupMenuItem != null)
                            {
                                foreach (PopUpMenuItemInfos infos in refPopupMenuItem)
                                {
                                    refPopUpMenuService.AddMenuItem(infos);
                                }
                            }
                        }
                        // Matching release for the key used in GetDesignComposite above.
                        refDesignComposite.RemoveReference("SCPanel_CtxtMenu");
                    }
                }
            }

            // Standard entries are added whether or not the asset part above supplied anything.
            PopUpMenuItemInfos popUpMenuInfosCut = new PopUpMenuItemInfos { Header = "Cut", InputKey = Key.X, InputModifierKeys = ModifierKeys.Control, IndexInMenu = 3 };
            popUpMenuInfosCut.Commands.Add(refCmdMgtService.Cut);
            refPopUpMenuService.AddMenuItem(popUpMenuInfosCut);

            PopUpMenuItemInfos popUpMenuInfosCopy = new PopUpMenuItemInfos { Header = "Copy", InputKey = Key.C, InputModifierKeys = ModifierKeys.Control, IndexInMenu = 4 };
            popUpMenuInfosCopy.Commands.Add(refCmdMgtService.Copy);
            refPopUpMenuService.AddMenuItem(popUpMenuInfosCopy);

            PopUpMenuItemInfos popUpMenuInfosPaste = new PopUpMenuItemInfos { Header = "Paste", InputKey = Key.V, InputModifierKeys = ModifierKeys.Control, IndexInMenu = 5 };
            popUpMenuInfosPaste.Commands.Add(refCmdMgtService.Paste);
            refPopUpMenuService.AddMenuItem(popUpMenuInfosPaste);

            PopUpMenuItemInfos popUpMenuInfosDuplicate = new PopUpMenuItemInfos { Header = "Duplicate", InputKey = Key.D, InputModifierKeys = ModifierKeys.Control, IndexInMenu = 6 };
            popUpMenuInfosDuplicate.Commands.Add(refCmdMgtService.Duplicate);
            refPopUpMenuService.AddMenuItem(popUpMenuInfosDuplicate);

            PopUpMenuItemInfos popUpMenuInfosSeparator0 = new PopUpMenuItemInfos { IsSeparator = true, IndexInMenu = 7 };
            refPopUpMenuService.AddMenuItem(popUpMenuInfosSeparator0);

            PopUpMenuItemInfos popUpMenuInfosDel = new PopUpMenuItemInfos { Header = "Delete", InputKey = Key.Delete, InputModifierKeys = ModifierKeys.None, IndexInMenu = 8 };
            popUpMenuInfosDel.Commands.Add(refCmdMgtService.Delete);
            refPopUpMenuService.AddMenuItem(popUpMenuInfosDel);

            // Rename command
            PopUpMenuItemInfos popUpMenuInfosRename = new PopUpMenuItemInfos { Header = "Rename", InputKey = Key.F2, InputModifierKeys = ModifierKeys.None, IndexInMenu = 9 };
            popUpMenuInfosRename.Commands.Add(this.RenameCommand);
            refPopUpMenuService.AddMenuItem(popUpMenuInfosRename);

            PopUpMenuItemInfos popUpMenuInfosSeparator1 = new PopUpMenuItemInfos { IsSeparator = true, IndexInMenu = 10 };
            refPopUpMenuService.AddMenuItem(popUpMenuInfosSeparator1);

            PopUpMenuItemInfos popUpMenuInfosProperties = new PopUpMenuItemInfos { Header = "Show properties", InputKey = Key.F4, InputModifierKeys = ModifierKeys.None, IndexInMenu = 11, UseShortcutAsCommand = true };
            refPopUpMenuService.AddMenuItem(popUpMenuInfosProperties);

            refPopUpMenuService.ShowPopUpMenu();
        }

        #region SelectionService events setter methods

        /// <summary>
        /// When selected sequence or space is changed. Create a selecting space node in the structure panel
        /// </summary>        
        private void OnSelectionServiceSelectedSequenceOrSpaceChanged(object sender, SelectionEventArgs e)
        {
            // Only a SpaceModel gives the panel a tree; any other value, including null, takes the
            // else branch and empties it.
            if (e.NewValue is SpaceModel)
            {
                SpaceModel refCurrentSpaceModel = e.NewValue as SpaceModel;
                // Re-reporting the current space is ignored, so the existing nodes and their
                // expansion and selection state are kept.
                if (refCurrentSpaceModel != this.refCurrentScreen)
                {
                    if (this.Spaces != null)
                    {
                        // The old collection is emptied with ClearDisposingItems before Spaces is
                        // set to null, so listeners see the change from the old collection to null
                        // before the new one arrives.
                        this.Spaces.ClearDisposingItems();
                        this.Spaces = null;
                    }

                    // A fresh collection is assigned rather than reusing the old one, so the
                    // setter's reference check lets the change through and notifies listeners.
                    this.Spaces = new IFWObservableCollection<SpaceNodeVM>();
                    // The single root node wraps the new space together with the presentation
                    // model and the services locator.
                    this.Spaces.Add(new SpaceNodeVM(refCurrentSpaceModel, this.refPresentationService.PresentationModel, this.ServicesLocator, 0));
                    // Recorded after the tree is built so the next event for the same space is
                    // caught by the comparison above.
                    this.refCurrentScreen = refCurrentSpaceModel;

                    // The new root becomes the range anchor, so a shift selection right after
                    // switching spaces starts from the top.
                    this.RangeSelectionAnchorNode = this.Spaces.FirstOrDefault();
                }
            }
            else
            {
                // Same teardown as above, without building a replacement.
                if (this.Spaces != null)
                {
                    this.Spaces.ClearDisposingItems();
                    this.Spaces = null;
                }

                // Both are reset so a later event for any space, including the previous one,
                // rebuilds the tree.
                this.refCurrentScreen = null;
                this.RangeSelectionAnchorNode = null;
            }
        }


        /// <summary>
        /// Change the selection in the structure tree when selection is changed
        /// (Ex: user selected a visual with the mouse on the scene)
        /// </summary>
        protected void OnSelectionServiceSelectionChanged(object sender, EventArgs e)
        {
            // While SelectNode is pushing a selection, the anchor it chose is kept; otherwise the
            // anchor follows the first selected node in tree order, or null if none is selected.
            if (!this.m_bIgnoreSelectionChanged)
            {
                this.RangeSelectionAnchorNode = this.GetSelectedNodes().FirstOrDefault();
            }

            // Updated on every notification, including those that arrive while the ignore flag is
            // set.
            this.SelectedData = this.refSelectionService.Selection;
        }

        #endregion SelectionService events setter methods

        /// <summary>
        /// Empties and drops the tree when the presentation service reports that it was cleared.
        /// </summary>
        private void PresentationModel_ClearedEvent(object sender, EventArgs e)
        {
            if (this.Spaces != null)
            {
                this.Spaces.ClearDisposingItems();
                this.Spaces = null;
            }
        }

        /// <summary>
        /// Applies a tree click or key move to the selection service according to the mode. Layer
        /// nodes are never selected; CompositeNodeVM nodes select their design composite;
        /// CollectionDataProviderNodeVM nodes select their data source; any other node type changes
        /// nothing.
        /// </summary>
        public void SelectNode(BaseNodeVM refBaseNode, SelectionMode eSelectionMode)
        {
            // Any SelectionChanged notification handled while this is set leaves
            // RangeSelectionAnchorNode alone, so the anchor set below is not replaced by the first
            // selected node.
            this.m_bIgnoreSelectionChanged = true;

            if (refBaseNode != null)
            {
                // LayerNodeVM is tested before CompositeNodeVM, so a layer is skipped even if it
                // derives from CompositeNodeVM.
                if (!(refBaseNode is LayerNodeVM)) // Layer shouldn't/cannot be selected in the UI
                {
                    // Check that a composite is associated with the selected node
                    if (refBaseNode is CompositeNodeVM)
                    {
                        // Only composite nodes update LastSelectedNode, so keyboard navigation
                        // resumes from the last composite handled, whatever the mode.
                        this.LastSelectedNode = refBaseNode;

                        DesignLocalCompositeVM refSelectedDesignComposite = (refBaseNode as CompositeNodeVM).Composite;
                        if (eSelectionMode == SelectionMode.eSimple)
                        {
                            // Simple mode selects this composite with true, as the range path
                            // does, and makes the node the new anchor; the toggle and force paths
                            // pass false.
                            this.refSelectionService.Select(refSelectedDesignComposite, true);
                            this.RangeSelectionAnchorNode = refBaseNode;
                        }
                        else if (eSelectionMode == SelectionMode.eToggleSelection)
                        {
                            // Flips the composite's current state; either way the clicked node
                            // becomes the anchor for later shift selections.
                            if (!refSelectedDesignComposite.IsSelected)
                            {
                                this.refSelectionService.Select(refSelectedDesignComposite, false);
                            }
                            else
                            {
                                this.refSelectionService.Unselect(refSelectedDesignComposite);
                            }

                            this.RangeSelectionAnchorNode = refBaseNode;
                        }
                        else if (eSelectionMode == SelectionMode.eRangeSelection)
                        {
                            // Without an anchor, the click falls back to a simple selection, which
                            // also sets the anchor.
                            if (this.RangeSelectionAnchorNode != null)
                            {
                                List<ISelectableObject> lstRangeOfNodeToSelect = new List<ISelectableObject>();
                                
                                List<BaseNodeVM> lstAllVisibleNodes = new List<BaseNodeVM>();
                                // Called with false, so children of collapsed layers and
                                // collections are included and the indices cover the whole tree,
                                // not only the expanded rows.
                                this.FlattenTreeForNavigation(this.Spaces[0], lstAllVisibleNodes, false);

                                BaseNodeVM[] arrVisibleNodes = lstAllVisibleNodes.ToArray();
                                // If the anchor or the clicked node is missing from the flattened
                                // tree, the list stays empty and that empty list is still passed
                                // to Select below.
                                if (arrVisibleNodes.Contains(this.RangeSelectionAnchorNode) && arrVisibleNodes.Contains(refBaseNode))
                                {
                                    // Avoid positive feedback loops by iterating on an array
                                    int iAnchorNodeIndex = lstAllVisibleNodes.IndexOf(this.RangeSelectionAnchorNode);
                                    // Example: a flattened list [space, A, B, C, D] with anchor B
                                    // at 2 and clicked D at 4 gives start 2 and end 4, so B, C and
                                    // D are selected; clicking A instead gives 1 to 2, selecting A
                                    // and B.
                                    int iMouseSelectedNodeIndex = lstAllVisibleNodes.IndexOf(refBaseNode);

                                    // Min and max make the range independent of direction, so
                                    // shift-clicking above or below the anchor behaves the same.
                                    int iLoopStart = Math.Min(iAnchorNodeIndex, iMouseSelectedNodeIndex);
                                    int iLoopEnd = Math.Max(iAnchorNodeIndex, iMouseSelectedNodeIndex);

                                    for (int i = 0; i != arrVisibleNodes.Count(); i++)
                                    {
                                        BaseNodeVM refCurrentNode = arrVisibleNodes[i];
                                        // The space node and any non-composite entries inside the
                                        // range are skipped; only composites contribute design
                                        // composites.
                                        if (refCurrentNode is CompositeNodeVM && !(refCurrentNode is LayerNodeVM))
                                        {
                                            DesignLocalCompositeVM refCurrentDesignComposite = (refCurrentNode as CompositeNodeVM).Composite;

                                            if (i >= iLoopStart && i <= iLoopEnd)
                                            {
                                                lstRangeOfNodeToSelect.Add(refCurrentDesignComposite);
                                            }                                            
                                        }
                                    }
                                }

                                // Sends the whole range to the service in one call, with true as
                                // in the simple path.
                                refSelectionService.Select(lstRangeOfNodeToSelect, true);
                            }
                            else
                            {
                                // The nested call sets and clears m_bIgnoreSelectionChanged
                                // itself; the outer call clears it again below.
                                this.SelectNode(refBaseNode, SelectionMode.eSimple);
                            }
                        }
                        else if (eSelectionMode == SelectionMode.eForceSelection)
                        {
                            // Adds the composite if it is not already selected and never unselects
                            // it; the anchor is not moved in this mode.
                            if (!refSelectedDesignComposite.IsSelected)
                            {
                                this.refSelectionService.Select(refSelectedDesignComposite, false);
                            }
                        }
                    }
                    else if (refBaseNode is CollectionDataProviderNodeVM)
                    {
                        // Data-source nodes select their DataSource with true in every mode; they
                        // change neither the anchor nor LastSelectedNode.
                        this.refSelectionService.Select((refBaseNode as CollectionDataProviderNodeVM).DataSource, true);
                    }
                }
            }

            // Cleared after all branches, so later SelectionChanged notifications move the anchor
            // again.
            this.m_bIgnoreSelectionChanged = false;
        }

        /// <summary>
        /// Keyboard navigation starting from LastSelectedNode. Up and Down step through the visible
        /// nodes with wrap-around, Shift turns the step into a range selection, and Right and Left
        /// expand or collapse the current node. Without a tree or a last selected node nothing
        /// happens.
        /// </summary>
        public void MoveSelection(Key key)
        {
            BaseNodeVM refBaseNode = this.LastSelectedNode;
            if (this.Spaces != null && this.Spaces.Count != 0 && refBaseNode != null)
            {
                if (key == Key.Down || key == Key.Up)
                {
                    List<BaseNodeVM> lstFlattenTree = new List<BaseNodeVM>();
                    // Only visible nodes count here, so children of collapsed layers and
                    // collections are skipped when stepping.
                    FlattenTreeForNavigation(this.Spaces[0], lstFlattenTree, true);
                    // Stays 0 if the last selected node is not in the visible list, for example
                    // inside a collapsed layer, so Down then goes to index 1 and Up to the last
                    // entry.
                    int indexOf = 0;

                    if (lstFlattenTree.Contains(refBaseNode))
                    {
                        indexOf = lstFlattenTree.IndexOf(refBaseNode);
                    }

                    if (key == Key.Down)
                    {
                        indexOf = indexOf + 1;
                        // Wraps around: with three entries, Down from index 2 gives 3, which
                        // resets to 0.
                        if (indexOf >= lstFlattenTree.Count)
                        {
                            indexOf = 0;
                        }
                    }
                    else if (key == Key.Up)
                    {
                        indexOf = indexOf - 1;
                        if (indexOf < 0)
                        {
                            // Up from index 0 gives -1, which wraps to the last index.
                            indexOf = lstFlattenTree.Count() - 1;
                        }
                    }

                    // Reads the live keyboard state through WPF's Keyboard class rather than
                    // modifiers passed in with the key.
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        // Range mode measures from RangeSelectionAnchorNode, which a shift step
                        // does not move, so repeated Shift+Down grows the range while
                        // LastSelectedNode advances.
                        refBaseNode = lstFlattenTree[indexOf];
                        this.SelectNode(refBaseNode, SelectionMode.eRangeSelection);
                    }
                    else
                    {
                        refBaseNode = lstFlattenTree[indexOf];
                        this.SelectNode(refBaseNode, SelectionMode.eSimple);
                    }
                }
                else if (key == Key.Right)
                {
                    // Expansion changes what the visible-only flattening returns on the next Up or
                    // Down.
                    refBaseNode.IsExpanded = true;
                }
                else if (key == Key.Left)
                {
                    refBaseNode.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Collects the nodes whose IsSelected is true, in tree order, searching the whole tree
        /// including collapsed branches. Layer nodes never appear because the flattening does not
        /// add them. With no tree it returns a new empty list.
        /// </summary>
        public List<BaseNodeVM> GetSelectedNodes()
        {
            if (this.Spaces != null && this.Spaces.Count() != 0)
            {
                List<BaseNodeVM> lstFlattenTree = new List<BaseNodeVM>();
                FlattenTreeForNavigation(this.Spaces[0], lstFlattenTree, false);

                // Order follows the flattened tree, so FirstOrDefault on the result gives the
                // topmost selected node.
                return lstFlattenTree.Where(item => item.IsSelected).ToList();
            }

            return new List<BaseNodeVM>();
        }

        /// <summary>
        /// Gets an architecture's flattened list of nodes for navigation purpose.
        /// </summary>
        /// <param name="refNode">The current node for the flatten operation.</param>
        /// <param name="lstBaseNode">The current flatten list of nodes.</param>
        /// <param name="bOnlyVisibleNodes">Flag telling if this method shall only explore visible nodes.</param>
        public void FlattenTreeForNavigation(BaseNodeVM refNode, List<BaseNodeVM> lstBaseNode, bool bOnlyVisibleNodes = true)
        {
            // Space
            if (refNode is SpaceNodeVM)
            {
                // The space node itself is listed, then each layer in turn; layers are walked but
                // never added.
                lstBaseNode.Add(refNode);

                // Add all layers
                foreach (LayerNodeVM refLayerNode in (refNode as SpaceNodeVM).Layers)
                {
                    // Recursive calls pass bOnlyVisibleNodes on.
                    FlattenTreeForNavigation(refLayerNode, lstBaseNode, bOnlyVisibleNodes);
                }
            }
            // Layer
            else if (refNode is LayerNodeVM)
            {
                // A collapsed layer's items are skipped only when bOnlyVisibleNodes is true.
                if ((refNode as LayerNodeVM).IsExpanded || !bOnlyVisibleNodes)
                {
                    // Add all layer items
                    foreach (IContainableNode refChild in (refNode as LayerNodeVM).Items)
                    {
                        // A child that is not a BaseNodeVM becomes null here and matches none of
                        // the branches, so it adds nothing.
                        this.FlattenTreeForNavigation(refChild as BaseNodeVM, lstBaseNode, bOnlyVisibleNodes);
                    }
                }
            }
            // Asset
            else if (refNode is AssetNodeVM)
            {
                // Assets are leaves: listed, never descended into.
                lstBaseNode.Add(refNode);
            }
            // Collection
            else if (refNode is CollectionNodeVM)
            {
                // The collection node is listed before its items, giving a depth-first,
                // parent-first order.
                lstBaseNode.Add(refNode);
                if ((refNode as CollectionNodeVM).IsExpanded || !bOnlyVisibleNodes)
                {
                    // Add all collection items
                    foreach (IContainableNode refChild in (refNode as CollectionNodeVM).Items)
                    {
                        this.FlattenTreeForNavigation(refChild as BaseNodeVM, lstBaseNode, bOnlyVisibleNodes);
                    }
                }
            }
            // Data source
            else if (refNode is CollectionDataProviderNodeVM)
            {
                // Listed before its master root node, which is then flattened like any other node.
                lstBaseNode.Add(refNode);
                if ((refNode as CollectionDataProviderNodeVM).IsExpanded || !bOnlyVisibleNodes)
                {
                    if ((refNode as CollectionDataProviderNodeVM).MasterRootNode != null)
                    {
                        this.FlattenTreeForNavigation((refNode as CollectionDataProviderNodeVM).MasterRootNode, lstBaseNode, bOnlyVisibleNodes);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true for any argument.
        /// </summary>
        private bool CanExecuteSpaceContentSelectionChanged(object objArguments)
        {
            return true;
        }

        #region Notification methods

        /// <summary>
        /// Empty hook that derived panels can override to react to a new Spaces collection before
        /// notifications go out.
        /// </summary>
        protected virtual void HandleSpacesChanged(IFWObservableCollection<SpaceNodeVM> refOldValue, IFWObservableCollection<SpaceNodeVM> refNewValue)
        {

        }

        protected virtual bool ValidateSpacesChange(IFWObservableCollection<SpaceNodeVM> refOldValue, IFWObservableCollection<SpaceNodeVM> refRequestedValue)
        {
            // The default rule rejects only assigning the instance already held, compared by
            // reference.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handler attached to the current anchor's Disposed event; setting null through the
        /// property also detaches it from that node.
        /// </summary>
        protected void OnRangeSelectionAnchorNodeDisposed(object sender, EventArgs e)
        {
            this.RangeSelectionAnchorNode = null;
        }

        /// <summary>
        /// Keeps exactly one Disposed subscription, on the current anchor: removed from the
        /// previous node and added to the new one, each side skipped when null.
        /// </summary>
        protected virtual void HandleRangeSelectionAnchorNodeChanged(BaseNodeVM refOldValue,
                                                                     BaseNodeVM refNewValue)
        {
            if (null != refOldValue)
            {
                refOldValue.Disposed -= this.OnRangeSelectionAnchorNodeDisposed;
            }

            if (null != refNewValue)
            {
                refNewValue.Disposed += this.OnRangeSelectionAnchorNodeDisposed;
            }

        }

        /// <summary>
        /// Same bookkeeping as for the anchor, applied to LastSelectedNode.
        /// </summary>
        protected virtual void HandleLastSelectedNodeChanged(BaseNodeVM refOldValue,
                                                             BaseNodeVM refNewValue)
        {
            if (null != refOldValue)
            {
                refOldValue.Disposed -= this.OnLastSelectedNodeDisposed;
            }

            if (null != refNewValue)
            {
                refNewValue.Disposed += this.OnLastSelectedNodeDisposed;
            }

        }

        /// <summary>
        /// Resets through the property, so the handler is also removed from the disposed node.
        /// </summary>
        protected void OnLastSelectedNodeDisposed(object sender, EventArgs e)
        {
            this.LastSelectedNode = null;
        }

        #endregion Notification methods

        #region IDisposable implementation

        /// <summary>
        /// Empties and drops the tree through the Spaces setter, so SpacesChanged listeners see the
        /// change before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            if (this.Spaces != null)
            {
                this.Spaces.Clear();
                this.Spaces = null;
            }

            base.Dispose();
        }

        #endregion IDisposable implementation
    }
}

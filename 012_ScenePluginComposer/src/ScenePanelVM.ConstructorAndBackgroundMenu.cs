/*
 * Builds part of the scene panel view model: the commands that switch grids, guide lines, dynamic
 * guides, magnetism and the rulers-and-grids window, the fields holding grid, guide and selection
 * state, the constructor, and the context menu shown for the scene itself rather than for an
 * element. Grid and guide toggles act on RulersAndGridsVM, creating it on demand. Dynamic guides
 * and magnetism live in a service resolved through ServicesLocator, and their toggles copy the new
 * state into main-menu headers. BackgroundShowPopUp clears the shared pop-up menu service, refills
 * it with extension insert entries, zoom, clipboard, property, background and trigger items, then
 * shows it. When exactly one manipulation manager is active, it instead selects that collection
 * and hands over to ElementShowPopUp.
 */
using SellaNex.Assets.Composites;
using SellaNex.Composer;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.ViewModel.Mapping;
using SellaNex.Settings;
using SellaNex.SystemCore;
using Microsoft.Win32;
using Scene.Plugin.Composer.Manipulation;
using Scene.Plugin.Composer.Manipulation.Managers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;

namespace Scene.Plugin.Composer
{
    public partial class ScenePanelVM : AbstractScenePanelVM
    {
        #region RULERS AND GRIDS COMMANDS

        /// <summary>
        /// Executes the toggle grids visibility command.
        /// </summary>
        private void ExecuteToggleGridsVisibilityCommand(object param)
        {
            // When no rulers-and-grids view model exists yet, the setup window is created first so
            // that RulersAndGridsVM is available for the flip below.
            if (RulersAndGridsVM == null)
            {
                this.CreateRulersAndGridsSetupWindow();
            }

            // Flips only the master grid flag; the main and secondary grid flags are kept
            // separately and are checked next.
            this.RulersAndGridsVM.AreGridsVisible = !this.RulersAndGridsVM.AreGridsVisible;

            // This check runs after the flip in either direction. Example: grids hidden with main
            // and secondary both off; the call sets AreGridsVisible to true and switches both
            // sub-grids on, so showing the grids draws at least one layer.
            if (!this.RulersAndGridsVM.IsMainGridVisible && !this.RulersAndGridsVM.IsSecondaryGridVisible)
            {
                this.RulersAndGridsVM.IsMainGridVisible = true;
                this.RulersAndGridsVM.IsSecondaryGridVisible = true;
            }
        }
        /// <summary>
        /// Determines whether this instance [can execute toggle grids visibility command] the specified param.
        /// </summary>
        private bool CanExecuteToggleGridsVisibilityCommand(object param)
        {
            // Grid toggling is refused while a sequence is selected; the guides toggle and the
            // background pop-up use the same rule.
            return !this.IsSequenceSelected;
        }

        /// <summary>
        /// Gets the ToggleGuidesVisibility command.
        /// </summary>
        public IFWDelegateCommand ToggleGuidesVisibilityCommand
        {
            get
            {
                // Built on first read and cached in m_refToggleGuidesVisibilityCommand, so every
                // later read returns the same command instance, with the sequence check below as
                // its can-execute predicate.
                if (m_refToggleGuidesVisibilityCommand == null)
                {
                    m_refToggleGuidesVisibilityCommand = new IFWDelegateCommand(ExecuteToggleGuidesVisibilityCommand, CanExecuteToggleGuidesVisibilityCommand);
                }
                return m_refToggleGuidesVisibilityCommand;
            }
        }
        /// <summary>
        /// Executes the toggle guides visibility command.
        /// </summary>
        private void ExecuteToggleGuidesVisibilityCommand(object param)
        {
            // Same on-demand creation as in the grid toggle, because guide-line visibility is also
            // held on RulersAndGridsVM.
            if (RulersAndGridsVM == null)
            {
                this.CreateRulersAndGridsSetupWindow();
            }

            // Only the guide-line flag flips here; unlike the grid toggle, no other flag is
            // adjusted afterwards.
            this.RulersAndGridsVM.AreGuideLinesVisible = !this.RulersAndGridsVM.AreGuideLinesVisible;
        }
        /// <summary>
        /// Determines whether this instance [can execute toggle guides visibility command] the specified param.
        /// </summary>
        private bool CanExecuteToggleGuidesVisibilityCommand(object param)
        {
            return !this.IsSequenceSelected;
        }

        /// <summary>
        /// Assigned once in the constructor, unlike the lazily built grid and guide commands above.
        /// </summary>
        public IFWDelegateCommand ToggleDynamicGuidesVisibilityCommand { get; protected set; }

        private void ExecuteToggleDynamicGuidesVisibility(object o)
        {
            // The service is resolved on every call rather than cached, and it holds the
            // dynamic-guides flag itself; this view model keeps no copy of it.
            var avAssistanceService = ServicesLocator.Resolve<IVisualGuidesManagementService>();
            avAssistanceService.AreDynamicGuidesVisible = !avAssistanceService.AreDynamicGuidesVisible;

            // The header is chosen from the new state and names the opposite action: once guides
            // are visible the item offers HIDE_DYNAMIC_GUIDES, once hidden it offers
            // SHOW_DYNAMIC_GUIDES. DYNAMIC_GUIDES_VISIBILITY_TOKEN selects which main-menu item is
            // relabelled.
            if (avAssistanceService.AreDynamicGuidesVisible)
            {
                ServicesLocator.Resolve<IMainMenuService>().ChangeMenuItemHeader(DYNAMIC_GUIDES_VISIBILITY_TOKEN, HIDE_DYNAMIC_GUIDES);
            }
            else
            {
                ServicesLocator.Resolve<IMainMenuService>().ChangeMenuItemHeader(DYNAMIC_GUIDES_VISIBILITY_TOKEN, SHOW_DYNAMIC_GUIDES);
            }
        }

        public IFWDelegateCommand ToggleMagnetismCommand { get; protected set; }

        private void ExecuteToggleMagnetism(object o)
        {
            var avAssistanceService = ServicesLocator.Resolve<IVisualGuidesManagementService>();
            // Same pattern as the dynamic-guides toggle: flip the flag on the shared guides
            // service, then relabel the main-menu item keyed by MAGNETISM_AVAILABILITY_TOKEN.
            avAssistanceService.IsMagnetismEnabled = !avAssistanceService.IsMagnetismEnabled;

            // Enabled magnetism leaves the item offering DISABLE_MAGNETISM, and disabled magnetism
            // leaves it offering ENABLE_MAGNETISM.
            if (avAssistanceService.IsMagnetismEnabled)
            {
                ServicesLocator.Resolve<IMainMenuService>().ChangeMenuItemHeader(MAGNETISM_AVAILABILITY_TOKEN, DISABLE_MAGNETISM);
            }
            else
            {
                ServicesLocator.Resolve<IMainMenuService>().ChangeMenuItemHeader(MAGNETISM_AVAILABILITY_TOKEN, ENABLE_MAGNETISM);
            }
        }

        /// <summary>
        /// Also assigned once in the constructor, like the two service-backed toggles.
        /// </summary>
        public IFWDelegateCommand ToggleRulersAndGridsWindowCommand { get; protected set; }

        private void ExecuteToggleRulersAndGridsWindowCommand(object o)
        {
            // Only the ShowRulersAndGridsWindow property changes in this method; no window is
            // created or closed directly here.
            ShowRulersAndGridsWindow = !ShowRulersAndGridsWindow;
        }
        #endregion

        #region PRIVATE FIELDS

        /// <summary>
        /// Represents whether the left mouse button is currently released or not.
        /// </summary>
        private bool m_bIsMouseReleased = true;
        /// <summary>
        /// Represents a list of the 'AssetAdorner' used by the Tangible Drag & Drop process.
        /// </summary>
        private List<Adorner> m_lstAdorners = new List<Adorner>();

        /// <summary>
        /// The settings attribute declares this field under the name ShowDPIDialog with default
        /// true, the same value as the initializer, so the field is true until another value is
        /// assigned.
        /// </summary>
        [IFWFieldSetting(Name = "ShowDPIDialog", DefaultValue = true)]
        private bool refShowDPIDialog = true;

        #endregion PRIVATE FIELDS

        #region PROTECTED FIELDS

        /// <summary>
        /// Represents the Play Mode's stopwatch.
        /// </summary>
        protected Stopwatch m_refPlayModeWatch = new Stopwatch();

        /// <summary>
        /// The Rectangle defining the bounds of an asset
        /// The 0,0 point of this rectangle is the 0,0 point of the scene
        /// We're working with:
        /// -> scene points
        /// -> asset points defined from the top left corner
        /// </summary>
        protected Rect m_refSelectedAssetArea = new Rect(0, 0, 0, 0);

        /// <summary>
        /// The transformation of the selected asset
        /// This transformation is relative to the parent of this asset
        /// </summary>
        protected Transform m_refSelectedAssetTransform = Transform.Identity;

        /// <summary>
        /// Represents if the main guide lines of the composer are visible or not.
        /// The main guide lines are the horizontal and vertical axis of a scene (x=0 and y=0)
        /// </summary>
        protected bool m_refAreGuideLinesVisible = true;

        /// <summary>
        /// Represents the spacing between main grid lines.
        /// </summary>
        protected int m_refMainGridSpacingStep = 320;

        /// <summary>
        /// Represents the spacing between secondary grid lines.
        /// </summary>
        protected int m_refSecondaryGridSpacingStep = 20;

        /// <summary>
        /// Gets or sets the color of the m_MainGridColor.
        /// </summary>
        protected Color m_refMainGridColor = Color.FromArgb(ScenePanelVM.refMainGridColor.A, ScenePanelVM.refMainGridColor.R, ScenePanelVM.refMainGridColor.G, ScenePanelVM.refMainGridColor.B);

        /// <summary>
        /// Gets or sets the color of the m_SecondaryGridColor.
        /// </summary>
        protected Color m_refSecondaryGridColor = Color.FromArgb(ScenePanelVM.refSecondaryGridColor.A, ScenePanelVM.refSecondaryGridColor.R, ScenePanelVM.refSecondaryGridColor.G, ScenePanelVM.refSecondaryGridColor.B);

        /// <summary>
        /// The list of horizontal guide lines
        /// </summary>
        private IFWObservableCollection<GuideLineVM> m_refHorizontalLines = new IFWObservableCollection<GuideLineVM>();
        /// <summary>
        /// The list of vertical guide lines
        /// </summary>
        private IFWObservableCollection<GuideLineVM> m_refVerticalLines = new IFWObservableCollection<GuideLineVM>();

        /// <summary>
        /// True by default: the composer will use a AssetPlayer to create the pop ups.
        /// If false, create the pop up without AssetPlayer (the XamlPopUp feature will not be available)
        /// </summary>
        protected bool m_refUsePlayerWindows = true;

        #endregion PROTECTED FIELDS

        /// <summary>
        /// Loads the open-hand cursor from this assembly's resources through a WPF pack URI, then
        /// creates the three toggle commands that are not built lazily.
        /// </summary>
        public ScenePanelVM()
        {
            StreamResourceInfo refCursorInfo = Application.GetResourceStream(new Uri("pack://application:,,,/Scene.Plugin.Composer;Component/Resources/Cursors/open_hand_cursor.cur"));
            // When no stream comes back, m_refOpenHandCursor is left unassigned and construction
            // still completes.
            if (refCursorInfo != null)
            {
                m_refOpenHandCursor = new Cursor(refCursorInfo.Stream);
            }

            // Only execute delegates are passed here, so unlike the grid and guide commands these
            // three are given no sequence-selection check.
            ToggleDynamicGuidesVisibilityCommand = new IFWDelegateCommand(ExecuteToggleDynamicGuidesVisibility);
            ToggleMagnetismCommand = new IFWDelegateCommand(ExecuteToggleMagnetism);
            ToggleRulersAndGridsWindowCommand = new IFWDelegateCommand(ExecuteToggleRulersAndGridsWindowCommand);
        }

        #region BackgroundShow

        /// <summary>
        /// When the user wants to display the Pop Up Menu in the Scene : the context menu commands will be adapted to the current element selected (or no element selected).
        /// </summary>
        public void BackgroundShowPopUp()
        {
            //No BackgroundShow when we're in a sequence
            if (IsSequenceSelected)
            {
                // Returning here builds and shows no menu at all while a sequence is selected,
                // matching the can-execute rule of the grid and guide commands.
                return;
            }

            // Count() enumerates ActiveManipulationManagers; exactly one manager switches to the
            // element menu, while zero, two or more fall through to the scene menu below.
            if (SceneManipulationManager.ActiveManipulationManagers.Count() == 1)
            {
                // The single manager is treated as a CollectionManipulationManager, and the model
                // of its collection becomes the element the menu is about.
                CollectionModel refModel = (SceneManipulationManager.ActiveManipulationManagers.First() as CollectionManipulationManager).Collection.Model;
                // Selects that model, passing true as the second argument of Select, before the
                // element menu is requested for the same model.
                ServicesLocator.Resolve<ISelectionService>().Select(refModel, true);
                this.ElementShowPopUp(refModel);
                // Returning skips all of the background menu building below, including the clear.
                return;
            }

            // The pop-up menu and extension command services are kept in fields rather than
            // locals, so the same instances remain reachable from the rest of the class after this
            // call; the copy painter service is needed only as a local here.
            refPopUpMenuService = ServicesLocator.Resolve<IPopUpMenuService>();
            ICopyPainterService refCopyPainterService = ServicesLocator.Resolve<ICopyPainterService>();
            refExtensionCommandService = ServicesLocator.Resolve<IExtensionCommandService>();

            //Clear the menu
            refPopUpMenuService.ClearMenuItems();

            //If there are menu items frome the extensions
            ItemsProviderDelegate refExtensionItemsInsertAssetDelegate = refPopUpMenuService.RetrieveItemsProviderDelegate("InsertAsset");
            // Extensions supply insert entries through providers retrieved under the keys
            // InsertAsset and InsertCollection; both are null-checked, and when both are null the
            // Insert entry and its separator are skipped entirely.
            ItemsProviderDelegate refExtensionItemsInsertCollectionDelegate = refPopUpMenuService.RetrieveItemsProviderDelegate("InsertCollection");

            if ((refExtensionItemsInsertAssetDelegate != null) || (refExtensionItemsInsertCollectionDelegate != null))
            {
                // The Insert parent is built first but added to the menu only later, once it is
                // known to have at least one child.
                PopUpMenuItemInfos refPopUpMenuItemInfos_Insert = new PopUpMenuItemInfos();
                refPopUpMenuItemInfos_Insert.Header = "Insert";
                // Insert takes index 0 and its separator index 1, while zoom starts at 2, so those
                // two slots stay empty when no Insert entry is added.
                refPopUpMenuItemInfos_Insert.IndexInMenu = 0;

                //Insert an asset
                if (refExtensionItemsInsertAssetDelegate != null)
                {
                    // The provider is called with null as its argument; a null or empty result
                    // adds no Assets submenu, so no empty branch appears.
                    List<PopUpMenuItemInfos> refListInserItems = refExtensionItemsInsertAssetDelegate(null);
                    if ((refListInserItems != null) && (refListInserItems.Count > 0))
                    {
                        PopUpMenuItemInfos refPopUpMenuItemInfos_InsertAsset = new PopUpMenuItemInfos();
                        refPopUpMenuItemInfos_InsertAsset.Header = "Assets";
                        // Within Insert, Assets takes index 0 and Collections index 1.
                        refPopUpMenuItemInfos_InsertAsset.IndexInMenu = 0;

                        //Extensions
                        foreach (PopUpMenuItemInfos refInsertItem in refListInserItems)
                        {
                            // Items returned by the extension are added unchanged, in the order of
                            // the returned list.
                            refPopUpMenuItemInfos_InsertAsset.Items.Add(refInsertItem);
                        }

                        refPopUpMenuItemInfos_Insert.Items.Add(refPopUpMenuItemInfos_InsertAsset);
                    }
                }

                //Insert a collection
                if (refExtensionItemsInsertCollectionDelegate != null)
                {
                    // Same handling for collections: the provider is called with null, and only a
                    // non-empty list produces a Collections submenu.
                    List<PopUpMenuItemInfos> refListInserItems = refExtensionItemsInsertCollectionDelegate(null);
                    if ((refListInserItems != null) && (refListInserItems.Count > 0))
                    {
                        PopUpMenuItemInfos refPopUpMenuItemInfos_InsertCollection = new PopUpMenuItemInfos();
                        refPopUpMenuItemInfos_InsertCollection.Header = "Collections";
                        refPopUpMenuItemInfos_InsertCollection.IndexInMenu = 1;

                        //Extensions
                        foreach (PopUpMenuItemInfos refInsertItem in refListInserItems)
                        {
                            refPopUpMenuItemInfos_InsertCollection.Items.Add(refInsertItem);
                        }

                        refPopUpMenuItemInfos_Insert.Items.Add(refPopUpMenuItemInfos_InsertCollection);
                    }
                }

                // Example: the asset provider returns three items and the collection provider
                // returns an empty list; Insert then holds one child, Assets with three items, so
                // Count is 1 and Insert plus its separator are added. With both lists empty, Count
                // is 0 and nothing is added.
                if (refPopUpMenuItemInfos_Insert.Items.Count > 0)
                {
                    refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_Insert);

                    //Separator
                    PopUpMenuItemInfos refPopUpMenuItemInfos_InsertSeparator = new PopUpMenuItemInfos();
                    refPopUpMenuItemInfos_InsertSeparator.IsSeparator = true;
                    refPopUpMenuItemInfos_InsertSeparator.IndexInMenu = 1;

                    refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_InsertSeparator);
                }
            }

            //Zoom
            PopUpMenuItemInfos refPopUpMenuItemInfos_Zoom = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_Zoom.Header = "Zoom";
            // Zoom is a submenu whose children carry their own indices, 0 to 4, separate from the
            // top-level numbering.
            refPopUpMenuItemInfos_Zoom.IndexInMenu = 2;

            //Zoom in
            PopUpMenuItemInfos refPopUpMenuItemInfos_ZoomIn = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_ZoomIn.Header = "Zoom in";
            refPopUpMenuItemInfos_ZoomIn.IndexInMenu = 0;
            // The key and modifier pair records Ctrl+OemPlus as this item's shortcut, while the
            // action itself comes from ZoomInCommand added to Commands.
            refPopUpMenuItemInfos_ZoomIn.InputKey = Key.OemPlus;
            refPopUpMenuItemInfos_ZoomIn.InputModifierKeys = ModifierKeys.Control;
            refPopUpMenuItemInfos_ZoomIn.Commands.Add(this.ZoomInCommand);
            refPopUpMenuItemInfos_Zoom.Items.Add(refPopUpMenuItemInfos_ZoomIn);

            //Zoom out
            PopUpMenuItemInfos refPopUpMenuItemInfos_ZoomOut = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_ZoomOut.Header = "Zoom out";
            refPopUpMenuItemInfos_ZoomOut.IndexInMenu = 1;
            refPopUpMenuItemInfos_ZoomOut.InputKey = Key.OemMinus;
            refPopUpMenuItemInfos_ZoomOut.InputModifierKeys = ModifierKeys.Control;
            refPopUpMenuItemInfos_ZoomOut.Commands.Add(this.ZoomOutCommand);
            refPopUpMenuItemInfos_Zoom.Items.Add(refPopUpMenuItemInfos_ZoomOut);

            //Separator
            PopUpMenuItemInfos refPopUpMenuItemInfos_ZoomSeparator = new PopUpMenuItemInfos();
            // A separator inside the zoom submenu, splitting the step zooms from fit-to-screen and
            // real size.
            refPopUpMenuItemInfos_ZoomSeparator.IsSeparator = true;
            refPopUpMenuItemInfos_ZoomSeparator.IndexInMenu = 2;
            refPopUpMenuItemInfos_Zoom.Items.Add(refPopUpMenuItemInfos_ZoomSeparator);

            //Zoom to fill
            PopUpMenuItemInfos refPopUpMenuItemInfos_ZoomToFill = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_ZoomToFill.Header = "Fit to screen";
            refPopUpMenuItemInfos_ZoomToFill.IndexInMenu = 3;
            // Key.D0 and Key.D1 are the top-row digit keys, giving Ctrl+0 for fit to screen and
            // Ctrl+1 for real size.
            refPopUpMenuItemInfos_ZoomToFill.InputKey = Key.D0;
            refPopUpMenuItemInfos_ZoomToFill.InputModifierKeys = ModifierKeys.Control;
            refPopUpMenuItemInfos_ZoomToFill.Commands.Add(this.ZoomToFillCommand);
            refPopUpMenuItemInfos_Zoom.Items.Add(refPopUpMenuItemInfos_ZoomToFill);

            //Zoom to original
            PopUpMenuItemInfos refPopUpMenuItemInfos_ZoomToOriginal = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_ZoomToOriginal.Header = "Zoom to real size";
            refPopUpMenuItemInfos_ZoomToOriginal.IndexInMenu = 4;
            refPopUpMenuItemInfos_ZoomToOriginal.InputKey = Key.D1;
            refPopUpMenuItemInfos_ZoomToOriginal.InputModifierKeys = ModifierKeys.Control;
            refPopUpMenuItemInfos_ZoomToOriginal.Commands.Add(this.ZoomToOriginalCommand);
            refPopUpMenuItemInfos_Zoom.Items.Add(refPopUpMenuItemInfos_ZoomToOriginal);

            // The zoom submenu is added to the menu only after all five of its children are in
            // place.
            refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_Zoom);

            //Separator
            PopUpMenuItemInfos refPopUpMenuItemInfos_ZoomEndSeparator = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_ZoomEndSeparator.IsSeparator = true;
            // From here the top-level indices run without gaps: 3 separator, 4 to 7 cut, copy,
            // paste and duplicate, 8 separator, 9 delete, 10 separator, 11 select all, 12
            // separator, 13 and 14 property copying, 15 separator, 16 and 17 backgrounds, 18
            // separator, 19 show properties, 20 separator, 21 triggers.
            refPopUpMenuItemInfos_ZoomEndSeparator.IndexInMenu = 3;
            refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_ZoomEndSeparator);

            // Cut
            PopUpMenuItemInfos refPopUpMenuItemInfos_CutCommand = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_CutCommand.Header = "Cut";
            refPopUpMenuItemInfos_CutCommand.InputKey = Key.X;
            refPopUpMenuItemInfos_CutCommand.InputModifierKeys = ModifierKeys.Control;
            refPopUpMenuItemInfos_CutCommand.IndexInMenu = 4;
            // Cut, Copy, Paste, Duplicate, Delete and Select all reuse this view model's own
            // command properties; the menu entries add only labels, shortcuts and order.
            refPopUpMenuItemInfos_CutCommand.Commands.Add(CutCommand);
            refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_CutCommand);

            // Copy
            PopUpMenuItemInfos refPopUpMenuItemInfos_CopyCommand = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_CopyCommand.Header = "Copy";
            refPopUpMenuItemInfos_CopyCommand.InputKey = Key.C;
            refPopUpMenuItemInfos_CopyCommand.InputModifierKeys = ModifierKeys.Control;
            refPopUpMenuItemInfos_CopyCommand.IndexInMenu = 5;
            refPopUpMenuItemInfos_CopyCommand.Commands.Add(CopyCommand);
            refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_CopyCommand);

            // Paste
            PopUpMenuItemInfos refPopUpMenuItemInfos_PasteCommand = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_PasteCommand.Header = "Paste";
            refPopUpMenuItemInfos_PasteCommand.InputKey = Key.V;
            refPopUpMenuItemInfos_PasteCommand.InputModifierKeys = ModifierKeys.Control;
            refPopUpMenuItemInfos_PasteCommand.IndexInMenu = 6;
            refPopUpMenuItemInfos_PasteCommand.Commands.Add(PasteCommand);
            refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_PasteCommand);

            // Duplicate
            PopUpMenuItemInfos refPopUpMenuItemInfos_DuplicateCommand = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_DuplicateCommand.Header = "Duplicate";
            refPopUpMenuItemInfos_DuplicateCommand.InputKey = Key.D;
            refPopUpMenuItemInfos_DuplicateCommand.InputModifierKeys = ModifierKeys.Control;
            refPopUpMenuItemInfos_DuplicateCommand.IndexInMenu = 7;
            refPopUpMenuItemInfos_DuplicateCommand.Commands.Add(DuplicateCommand);
            refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_DuplicateCommand);

            // Separator
            PopUpMenuItemInfos refPopUpMenuItemInfos_Separator = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_Separator.IsSeparator = true;
            refPopUpMenuItemInfos_Separator.IndexInMenu = 8;
            refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_Separator);

            // Delete
            PopUpMenuItemInfos refPopUpMenuItemInfos_DeleteCommand = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_DeleteCommand.Header = "Delete";
            refPopUpMenuItemInfos_DeleteCommand.InputKey = Key.Delete;
            // Delete uses the bare Delete key, so ModifierKeys.None is set explicitly instead of
            // Control.
            refPopUpMenuItemInfos_DeleteCommand.InputModifierKeys = ModifierKeys.None;
            refPopUpMenuItemInfos_DeleteCommand.IndexInMenu = 9;
            refPopUpMenuItemInfos_DeleteCommand.Commands.Add(DeleteCommand);
            refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_DeleteCommand);

            // Separator
            PopUpMenuItemInfos refPopUpMenuItemInfos_Separator1 = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_Separator1.IsSeparator = true;
            refPopUpMenuItemInfos_Separator1.IndexInMenu = 10;
            refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_Separator1);

            // Select all
            PopUpMenuItemInfos refPopUpMenuItemInfos_SelectAllCommand = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_SelectAllCommand.Header = "Select all";
            refPopUpMenuItemInfos_SelectAllCommand.InputKey = Key.A;
            refPopUpMenuItemInfos_SelectAllCommand.InputModifierKeys = ModifierKeys.Control;
            refPopUpMenuItemInfos_SelectAllCommand.IndexInMenu = 11;
            refPopUpMenuItemInfos_SelectAllCommand.Commands.Add(SelectAllCommand);
            refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_SelectAllCommand);

            // Separator
            PopUpMenuItemInfos refPopUpMenuItemInfos_Separator2 = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_Separator2.IsSeparator = true;
            refPopUpMenuItemInfos_Separator2.IndexInMenu = 12;
            refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_Separator2);

            // Find the composite vm
            IFWCompositeVM derivedCompositeVM = ModelVMCompositeMappingServiceHelper.GetCompositeVM(ServicesLocator, Model);

            // Copy properties
            PopUpMenuItemInfos refPopUpMenuItemInfos_CopyPropertiesCommand = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_CopyPropertiesCommand.Header = "Copy properties";
            refPopUpMenuItemInfos_CopyPropertiesCommand.IndexInMenu = 13;
            // Copy and paste properties take their commands from the copy painter service rather
            // than from this view model, and both receive derivedCompositeVM as CommandParameter.
            refPopUpMenuItemInfos_CopyPropertiesCommand.Commands.Add(refCopyPainterService.CopyProperties);
            // derivedCompositeVM is looked up from this panel's own Model, so property copying
            // from this menu acts on the composite view model mapped to the scene model, not on a
            // selected element.
            refPopUpMenuItemInfos_CopyPropertiesCommand.CommandParameter = derivedCompositeVM;
            refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_CopyPropertiesCommand);

            // Paste properties
            PopUpMenuItemInfos refPopUpMenuItemInfos_PastePropertiesCommand = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_PastePropertiesCommand.Header = "Paste properties";
            refPopUpMenuItemInfos_PastePropertiesCommand.IndexInMenu = 14;
            refPopUpMenuItemInfos_PastePropertiesCommand.Commands.Add(refCopyPainterService.PasteProperties);
            refPopUpMenuItemInfos_PastePropertiesCommand.CommandParameter = derivedCompositeVM;
            refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_PastePropertiesCommand);

            // Separator
            PopUpMenuItemInfos refPopUpMenuItemInfos_Separator3 = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_Separator3.IsSeparator = true;
            refPopUpMenuItemInfos_Separator3.IndexInMenu = 15;
            refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_Separator3);

            // INTERACTION - Set Image Background as Rendering in this Image
            PopUpMenuItemInfos refPopUpMenuItemInfos_SetImageBackground = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_SetImageBackground.Header = "Set image background";
            refPopUpMenuItemInfos_SetImageBackground.IndexInMenu = 16;
            // The image and video background items use this view model's SetImageBackgroundCommand
            // and SetVideoBackgroundCommand and set no command parameter.
            refPopUpMenuItemInfos_SetImageBackground.Commands.Add(SetImageBackgroundCommand);
            refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_SetImageBackground);

            // INTERACTION - Set Video Background as Rendering in this Image
            PopUpMenuItemInfos refPopUpMenuItemInfos_SetVideoBackground = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_SetVideoBackground.Header = "Set video background";
            refPopUpMenuItemInfos_SetVideoBackground.IndexInMenu = 17;
            refPopUpMenuItemInfos_SetVideoBackground.Commands.Add(SetVideoBackgroundCommand);
            refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_SetVideoBackground);

            // Separator
            PopUpMenuItemInfos refPopUpMenuItemInfos_Separator4 = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_Separator4.IsSeparator = true;
            refPopUpMenuItemInfos_Separator4.IndexInMenu = 18;
            refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_Separator4);

            // Show properties
            PopUpMenuItemInfos refPopUpMenuItemInfos_PropertiesCommand = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_PropertiesCommand.Header = "Show properties";
            refPopUpMenuItemInfos_PropertiesCommand.InputKey = Key.F4;
            refPopUpMenuItemInfos_PropertiesCommand.InputModifierKeys = ModifierKeys.None;
            refPopUpMenuItemInfos_PropertiesCommand.IndexInMenu = 19;
            // Show properties has nothing added to Commands; it carries only the F4 shortcut with
            // no modifier and the UseShortcutAsCommand flag.
            refPopUpMenuItemInfos_PropertiesCommand.UseShortcutAsCommand = true;
            refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_PropertiesCommand);

            // Separator
            PopUpMenuItemInfos refPopUpMenuItemInfos_Separator5 = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_Separator5.IsSeparator = true;
            refPopUpMenuItemInfos_Separator5.IndexInMenu = 20;
            refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_Separator5);

            // Add a Trigger
            PopUpMenuItemInfos refPopUpMenuItemInfos_TriggersCommand = new PopUpMenuItemInfos();
            refPopUpMenuItemInfos_TriggersCommand.Header = "Add a trigger";
            refPopUpMenuItemInfos_TriggersCommand.IndexInMenu = 21;

            // The trigger item's command is looked up under the TRIGGERS_WINDOW key in the
            // extension command service stored above.
            IFWDelegateCommand refCommand = refExtensionCommandService.GetCommand("TRIGGERS_WINDOW");
            // When nothing is registered under that key, the item is still added below, but with
            // an empty Commands list.
            if (refCommand != null)
            {
                refPopUpMenuItemInfos_TriggersCommand.Commands.Add(refCommand);
            }

            refPopUpMenuService.AddMenuItem(refPopUpMenuItemInfos_TriggersCommand);

            //Display the menu (when ready)
            refPopUpMenuService.ShowPopUpMenu();
        }

        #endregion
    }
}

/*
 * Builds and shows right-click menus for scene elements and triggers through the popup menu
 * service, which both methods resolve into the shared refPopUpMenuService field and then use in a
 * fixed order: clear the items, add them, show the menu. ElementShowPopUp maps the clicked visual
 * model to its composite view model and picks the menu by selection size. With exactly one
 * selected element it shows the menu supplied by that element's composite definition. With more
 * than one it builds a fixed editing menu with alignment and distribution submenus, plus property
 * copy and paste items bound to the clicked element. TriggerElementShowPopUp builds a shorter
 * fixed menu for triggers from this view model's own clipboard commands.
 */
using SellaNex.Assets.Composites;
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility.Contracts;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.ViewModel.Mapping;
using System.ComponentModel.Composition;
using System.Linq;
using SellaNex.Composer.Common.Interfaces.Services;
using System.Windows.Input;
using SellaNex.Composer.Services;

namespace Scene.Plugin.Composer
{
    public partial class ScenePanelVM : AbstractScenePanelVM
    {
        /// <summary>
        /// Silently does nothing when the model or the locator is null, or when the popup menu or
        /// player perspective service is not registered. Once the services check passes, the shared
        /// menu is cleared before any other test, so a later failed test leaves it empty and never
        /// shown.
        /// </summary>
        public void ElementShowPopUp(VisualModel refVisualModel)
        {
            if (refVisualModel != null && ServicesLocator != null)
            {
                // Both services are tested with HasService before any Resolve, so the Resolve
                // calls inside this block do not run against an unregistered service.
                if (ServicesLocator.HasService<IPopUpMenuService>() && ServicesLocator.HasService<IPlayerPerspectiveProviderService>())
                {
                    // Stored in the field rather than a local, so the service resolved here stays
                    // on the view model after the call.
                    this.refPopUpMenuService = ServicesLocator.Resolve<IPopUpMenuService>();
                    var designLibrary = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.DesignLibrary;
                    // Clearing first keeps items from an earlier popup out of this one; every
                    // AddMenuItem below adds to the list cleared here.
                    this.refPopUpMenuService.ClearMenuItems();
                    // The composite view model is needed for the multi-selection branch, where it
                    // becomes the CommandParameter of the property copy and paste items; when no
                    // mapping exists, neither branch runs.
                    var compositeVM = ModelVMCompositeMappingServiceHelper.GetCompositeVM(ServicesLocator, refVisualModel);
                    if (compositeVM != null)
                    {
                        // The menu depends on the selection count, not on the clicked model:
                        // exactly one selected element takes the element's own menu, more than one
                        // takes the fixed menu, and an empty or null selection shows nothing.
                        if (this.refSelectionService != null && this.refSelectionService.Selection != null && this.refSelectionService.Selection.Count() == 1)
                        {
                            // The definition is looked up for the clicked model under the key
                            // "SP_ESPP", and the same key is passed to RemoveReference below.
                            var refCompositeDefinition = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition(refVisualModel, "SP_ESPP");
                            if (refCompositeDefinition != null)
                            {
                                // The menu items come entirely from the composite definition, so
                                // the single-selection menu is whatever that definition returns.
                                var lstMenuItems = refCompositeDefinition.GetPopUpMenu();
                                // Runs right after the menu is read and before the null check on
                                // it, so it is called whether or not a menu came back.
                                refCompositeDefinition.RemoveReference("SP_ESPP");
                                // When the definition returns no list, the menu stays cleared and
                                // ShowPopUpMenu is not called.
                                if (lstMenuItems != null)
                                {
                                    // Each entry is added as returned, with its own IndexInMenu
                                    // and commands left as the definition set them.
                                    foreach (PopUpMenuItemInfos popUp in lstMenuItems)
                                    {
                                        this.refPopUpMenuService.AddMenuItem(popUp);
                                    }

                                    // Shown only when a list came back; an empty list still shows
                                    // the now-empty menu.
                                    this.refPopUpMenuService.ShowPopUpMenu();
                                }
                            }
                        }
                        else if (this.refSelectionService != null && this.refSelectionService.Selection != null && this.refSelectionService.Selection.Count() > 1 &&
                            ServicesLocator.HasService<ICopyPainterService>() && ServicesLocator.HasService<IExtensionCommandService>())
                        {
                            // This branch needs more than one selected element and both the copy
                            // painter and extension command services; if either service is
                            // missing, nothing is added and no menu is shown. The copy painter
                            // service is kept in a local because only its two commands are read.
                            var refCopyPainterService = ServicesLocator.Resolve<ICopyPainterService>();
                            // Unlike the copy painter service, this one is kept in a field; the
                            // trigger item at the end of this branch reads its command from it.
                            this.refExtensionCommandService = ServicesLocator.Resolve<IExtensionCommandService>();

                            //Cut
                            PopUpMenuItemInfos refPopUpMenuItemCut = new PopUpMenuItemInfos();
                            // Top-level items get IndexInMenu values 0 to 20 in the order they are
                            // added, and separators take their own index. For example, Cut is 0,
                            // Copy 1, Paste 2, Duplicate 3, and the separator after them is 4.
                            refPopUpMenuItemCut.Header = "Cut";
                            refPopUpMenuItemCut.InputKey = Key.X;
                            refPopUpMenuItemCut.InputModifierKeys = ModifierKeys.Control;
                            refPopUpMenuItemCut.IndexInMenu = 0;
                            // The clipboard and layout items take their commands from
                            // CopyPasteService, while the property items further down use the copy
                            // painter service.
                            refPopUpMenuItemCut.Commands.Add(CopyPasteService.Cut);
                            refPopUpMenuService.AddMenuItem(refPopUpMenuItemCut);

                            //Copy
                            PopUpMenuItemInfos refPopUpMenuItemCopy = new PopUpMenuItemInfos();
                            refPopUpMenuItemCopy.Header = "Copy";
                            refPopUpMenuItemCopy.InputKey = Key.C;
                            refPopUpMenuItemCopy.InputModifierKeys = ModifierKeys.Control;
                            refPopUpMenuItemCopy.IndexInMenu = 1;
                            refPopUpMenuItemCopy.Commands.Add(CopyPasteService.Copy);
                            refPopUpMenuService.AddMenuItem(refPopUpMenuItemCopy);

                            //Paste
                            PopUpMenuItemInfos refPopUpMenuItemPaste = new PopUpMenuItemInfos();
                            refPopUpMenuItemPaste.Header = "Paste";
                            refPopUpMenuItemPaste.InputKey = Key.V;
                            refPopUpMenuItemPaste.InputModifierKeys = ModifierKeys.Control;
                            refPopUpMenuItemPaste.IndexInMenu = 2;
                            refPopUpMenuItemPaste.Commands.Add(CopyPasteService.Paste);
                            refPopUpMenuService.AddMenuItem(refPopUpMenuItemPaste);

                            //Duplicate
                            PopUpMenuItemInfos refPopUpMenuItemDuplicate = new PopUpMenuItemInfos();
                            refPopUpMenuItemDuplicate.Header = "Duplicate";
                            refPopUpMenuItemDuplicate.InputKey = Key.D;
                            refPopUpMenuItemDuplicate.InputModifierKeys = ModifierKeys.Control;
                            refPopUpMenuItemDuplicate.IndexInMenu = 3;
                            refPopUpMenuItemDuplicate.Commands.Add(CopyPasteService.Duplicate);
                            refPopUpMenuService.AddMenuItem(refPopUpMenuItemDuplicate);

                            //Separator
                            PopUpMenuItemInfos refPopUpMenuItemSeparatorDuplicateDelete = new PopUpMenuItemInfos();
                            // Separators carry no header, key or command; only IsSeparator and
                            // their place in the numbering are set.
                            refPopUpMenuItemSeparatorDuplicateDelete.IsSeparator = true;
                            refPopUpMenuItemSeparatorDuplicateDelete.IndexInMenu = 4;
                            refPopUpMenuService.AddMenuItem(refPopUpMenuItemSeparatorDuplicateDelete);

                            //Delete
                            PopUpMenuItemInfos refPopUpMenuItemDelete = new PopUpMenuItemInfos();
                            refPopUpMenuItemDelete.Header = "Delete";
                            refPopUpMenuItemDelete.InputKey = Key.Delete;
                            // Delete is the only top-level editing item here with
                            // ModifierKeys.None, so its shortcut is the bare Delete key.
                            refPopUpMenuItemDelete.InputModifierKeys = ModifierKeys.None;
                            refPopUpMenuItemDelete.IndexInMenu = 5;
                            refPopUpMenuItemDelete.Commands.Add(CopyPasteService.Delete);
                            refPopUpMenuService.AddMenuItem(refPopUpMenuItemDelete);

                            //Separator
                            PopUpMenuItemInfos refPopUpMenuItemSeparatorAlign = new PopUpMenuItemInfos();
                            refPopUpMenuItemSeparatorAlign.IsSeparator = true;
                            refPopUpMenuItemSeparatorAlign.IndexInMenu = 6;
                            refPopUpMenuService.AddMenuItem(refPopUpMenuItemSeparatorAlign);

                            //Select all
                            PopUpMenuItemInfos refPopUpMenuItemSelectAll = new PopUpMenuItemInfos();
                            // Select all keeps the running index at 7, between the separators at 6
                            // and 8.
                            refPopUpMenuItemSelectAll.Header = "Select all";
                            refPopUpMenuItemSelectAll.InputKey = Key.A;
                            refPopUpMenuItemSelectAll.InputModifierKeys = ModifierKeys.Control;
                            refPopUpMenuItemSelectAll.IndexInMenu = 7;
                            refPopUpMenuItemSelectAll.Commands.Add(CopyPasteService.SelectAll);
                            refPopUpMenuService.AddMenuItem(refPopUpMenuItemSelectAll);

                            //Separator
                            PopUpMenuItemInfos refPopUpMenuItemSeparatorSelectAllGrouping = new PopUpMenuItemInfos();
                            refPopUpMenuItemSeparatorSelectAllGrouping.IsSeparator = true;
                            refPopUpMenuItemSeparatorSelectAllGrouping.IndexInMenu = 8;
                            refPopUpMenuService.AddMenuItem(refPopUpMenuItemSeparatorSelectAllGrouping);

                            //Group
                            PopUpMenuItemInfos refPopUpMenuItemGroup = new PopUpMenuItemInfos();
                            // Group and Ungroup share Key.G and differ only by the Shift modifier:
                            // Ctrl+G for Group, Ctrl+Shift+G for Ungroup.
                            refPopUpMenuItemGroup.Header = "Add into Group";
                            refPopUpMenuItemGroup.InputKey = Key.G;
                            refPopUpMenuItemGroup.InputModifierKeys = ModifierKeys.Control;
                            refPopUpMenuItemGroup.IndexInMenu = 9;
                            refPopUpMenuItemGroup.Commands.Add(CopyPasteService.Group);
                            refPopUpMenuService.AddMenuItem(refPopUpMenuItemGroup);

                            //Ungroup
                            PopUpMenuItemInfos refPopUpMenuItemUgroup = new PopUpMenuItemInfos();
                            refPopUpMenuItemUgroup.Header = "Ungroup";
                            refPopUpMenuItemUgroup.InputKey = Key.G;
                            // The modifiers are combined with a bitwise OR because ModifierKeys is
                            // a flags enum, so Control | Shift means both keys held.
                            refPopUpMenuItemUgroup.InputModifierKeys = ModifierKeys.Control | ModifierKeys.Shift;
                            refPopUpMenuItemUgroup.IndexInMenu = 10;
                            refPopUpMenuItemUgroup.Commands.Add(CopyPasteService.Ungroup);
                            refPopUpMenuService.AddMenuItem(refPopUpMenuItemUgroup);

                            //Separator
                            PopUpMenuItemInfos refPopUpMenuItemSeparatorUngroupingAlignment = new PopUpMenuItemInfos();
                            refPopUpMenuItemSeparatorUngroupingAlignment.IsSeparator = true;
                            refPopUpMenuItemSeparatorUngroupingAlignment.IndexInMenu = 11;
                            refPopUpMenuService.AddMenuItem(refPopUpMenuItemSeparatorUngroupingAlignment);

                            //Alignment
                            PopUpMenuItemInfos refPopUpMenuItemAlignment = new PopUpMenuItemInfos();
                            // The Alignment entry is a parent with no command of its own; its
                            // actions live in its Items list, and IsSeparator is set to false
                            // explicitly.
                            refPopUpMenuItemAlignment.Header = "Alignment";
                            refPopUpMenuItemAlignment.IsSeparator = false;
                            refPopUpMenuItemAlignment.IndexInMenu = 12;

                            //AlignLeft
                            PopUpMenuItemInfos refPopUpMenuItemAlignLeft = new PopUpMenuItemInfos();
                            refPopUpMenuItemAlignLeft.Header = "Align left";
                            // Submenu entries restart their IndexInMenu at 0 inside the parent's
                            // Items, independent of the top-level 0 to 20 numbering.
                            refPopUpMenuItemAlignLeft.IndexInMenu = 0;
                            refPopUpMenuItemAlignLeft.Commands.Add(CopyPasteService.AlignLeft);
                            refPopUpMenuItemAlignment.Items.Add(refPopUpMenuItemAlignLeft);

                            //AlignCenter
                            PopUpMenuItemInfos refPopUpMenuItemAlignCenter = new PopUpMenuItemInfos();
                            refPopUpMenuItemAlignCenter.Header = "Align center";
                            refPopUpMenuItemAlignCenter.IndexInMenu = 1;
                            refPopUpMenuItemAlignCenter.Commands.Add(CopyPasteService.AlignCenter);
                            refPopUpMenuItemAlignment.Items.Add(refPopUpMenuItemAlignCenter);

                            //AlignRight
                            PopUpMenuItemInfos refPopUpMenuItemAlignRight = new PopUpMenuItemInfos();
                            refPopUpMenuItemAlignRight.Header = "Align right";
                            refPopUpMenuItemAlignRight.IndexInMenu = 2;
                            refPopUpMenuItemAlignRight.Commands.Add(CopyPasteService.AlignRight);
                            refPopUpMenuItemAlignment.Items.Add(refPopUpMenuItemAlignRight);

                            //Separator
                            PopUpMenuItemInfos refPopUpMenuItemSeparatorAlignmentDistribution = new PopUpMenuItemInfos();
                            refPopUpMenuItemSeparatorAlignmentDistribution.IsSeparator = true;
                            refPopUpMenuItemSeparatorAlignmentDistribution.IndexInMenu = 3;
                            // The separator in the Alignment submenu takes index 3, splitting the
                            // horizontal alignments (0 to 2) from the vertical ones (4 to 6), so
                            // the submenu holds seven entries in all.
                            refPopUpMenuItemAlignment.Items.Add(refPopUpMenuItemSeparatorAlignmentDistribution);

                            //AlignTop
                            PopUpMenuItemInfos refPopUpMenuItemAlignTop = new PopUpMenuItemInfos();
                            refPopUpMenuItemAlignTop.Header = "Align top";
                            refPopUpMenuItemAlignTop.IndexInMenu = 4;
                            refPopUpMenuItemAlignTop.Commands.Add(CopyPasteService.AlignTop);
                            refPopUpMenuItemAlignment.Items.Add(refPopUpMenuItemAlignTop);

                            //AlignMiddle
                            PopUpMenuItemInfos refPopUpMenuItemAlignMiddle = new PopUpMenuItemInfos();
                            refPopUpMenuItemAlignMiddle.Header = "Align middle";
                            refPopUpMenuItemAlignMiddle.IndexInMenu = 5;
                            refPopUpMenuItemAlignMiddle.Commands.Add(CopyPasteService.AlignMiddle);
                            refPopUpMenuItemAlignment.Items.Add(refPopUpMenuItemAlignMiddle);

                            //AlignBottom
                            PopUpMenuItemInfos refPopUpMenuItemAlignBottom = new PopUpMenuItemInfos();
                            refPopUpMenuItemAlignBottom.Header = "Align bottom";
                            refPopUpMenuItemAlignBottom.IndexInMenu = 6;
                            refPopUpMenuItemAlignBottom.Commands.Add(CopyPasteService.AlignBottom);
                            refPopUpMenuItemAlignment.Items.Add(refPopUpMenuItemAlignBottom);

                            // The parent is passed to the service only after all seven children
                            // are in its Items, so it reaches the service already filled.
                            refPopUpMenuService.AddMenuItem(refPopUpMenuItemAlignment);

                            //Distribution
                            PopUpMenuItemInfos refPopUpMenuItemDistribution = new PopUpMenuItemInfos();
                            refPopUpMenuItemDistribution.Header = "Distribution";
                            refPopUpMenuItemDistribution.IsSeparator = false;
                            // Distribution is the second parent entry, at top-level index 13,
                            // right after Alignment at 12, so the two submenus sit next to each
                            // other.
                            refPopUpMenuItemDistribution.IndexInMenu = 13;

                            //HorizontalSpreadCenters
                            PopUpMenuItemInfos refPopUpMenuItemHorizontalSpreadCenters = new PopUpMenuItemInfos();
                            refPopUpMenuItemHorizontalSpreadCenters.Header = "Distribute center horizontally";
                            refPopUpMenuItemHorizontalSpreadCenters.IndexInMenu = 0;
                            // Distribution holds five entries: the two center distributions at 0
                            // and 1, a separator at 2, and the two spacing distributions at 3 and
                            // 4.
                            refPopUpMenuItemHorizontalSpreadCenters.Commands.Add(CopyPasteService.HorizontalSpreadCenters);
                            refPopUpMenuItemDistribution.Items.Add(refPopUpMenuItemHorizontalSpreadCenters);

                            //VerticalSpreadCenters
                            PopUpMenuItemInfos refPopUpMenuItemVerticalSpreadCenters = new PopUpMenuItemInfos();
                            refPopUpMenuItemVerticalSpreadCenters.Header = "Distribute middle vertically";
                            refPopUpMenuItemVerticalSpreadCenters.IndexInMenu = 1;
                            refPopUpMenuItemVerticalSpreadCenters.Commands.Add(CopyPasteService.VerticalSpreadCenters);
                            refPopUpMenuItemDistribution.Items.Add(refPopUpMenuItemVerticalSpreadCenters);

                            //Separator
                            PopUpMenuItemInfos refPopUpMenuItemSeparatorDistribution = new PopUpMenuItemInfos();
                            refPopUpMenuItemSeparatorDistribution.IsSeparator = true;
                            refPopUpMenuItemSeparatorDistribution.IndexInMenu = 2;
                            refPopUpMenuItemDistribution.Items.Add(refPopUpMenuItemSeparatorDistribution);

                            //HorizontalSpreadSpacings
                            PopUpMenuItemInfos refPopUpMenuItemHorizontalSpreadSpacings = new PopUpMenuItemInfos();
                            refPopUpMenuItemHorizontalSpreadSpacings.Header = "Distribute spacing horizontally";
                            refPopUpMenuItemHorizontalSpreadSpacings.IndexInMenu = 3;
                            refPopUpMenuItemHorizontalSpreadSpacings.Commands.Add(CopyPasteService.HorizontalSpreadSpacings);
                            refPopUpMenuItemDistribution.Items.Add(refPopUpMenuItemHorizontalSpreadSpacings);

                            //VerticalSpreadSpacings
                            PopUpMenuItemInfos refPopUpMenuItemVerticalSpreadSpacings = new PopUpMenuItemInfos();
                            refPopUpMenuItemVerticalSpreadSpacings.Header = "Distribute spacing vertically";
                            refPopUpMenuItemVerticalSpreadSpacings.IndexInMenu = 4;
                            refPopUpMenuItemVerticalSpreadSpacings.Commands.Add(CopyPasteService.VerticalSpreadSpacings);
                            refPopUpMenuItemDistribution.Items.Add(refPopUpMenuItemVerticalSpreadSpacings);

                            // As with Alignment, the parent is added only after its children are
                            // attached.
                            refPopUpMenuService.AddMenuItem(refPopUpMenuItemDistribution);

                            //Separator
                            PopUpMenuItemInfos refPopUpMenuItemSeparatorDistributionProperties = new PopUpMenuItemInfos();
                            refPopUpMenuItemSeparatorDistributionProperties.IsSeparator = true;
                            // Index 14 opens the property section that follows the two submenus.
                            refPopUpMenuItemSeparatorDistributionProperties.IndexInMenu = 14;
                            refPopUpMenuService.AddMenuItem(refPopUpMenuItemSeparatorDistributionProperties);
                            
                            //Copy properties
                            PopUpMenuItemInfos refPopUpMenuItemCopyProperties = new PopUpMenuItemInfos();
                            refPopUpMenuItemCopyProperties.Header = "Copy properties";
                            refPopUpMenuItemCopyProperties.InputKey = Key.C;
                            // Ctrl+Shift+C and Ctrl+Shift+V set the property items apart from
                            // plain Copy (Ctrl+C) and Paste (Ctrl+V) by adding Shift.
                            refPopUpMenuItemCopyProperties.InputModifierKeys = ModifierKeys.Control | ModifierKeys.Shift;
                            refPopUpMenuItemCopyProperties.IndexInMenu = 15;
                            refPopUpMenuItemCopyProperties.Commands.Add(refCopyPainterService.CopyProperties);
                            // The parameter is the composite view model of the clicked model, not
                            // the whole selection, so property copy and paste act on the element
                            // under the cursor. These two are the only items in this menu with a
                            // CommandParameter.
                            refPopUpMenuItemCopyProperties.CommandParameter = compositeVM;
                            refPopUpMenuService.AddMenuItem(refPopUpMenuItemCopyProperties);

                            //Paste properties                       
                            PopUpMenuItemInfos refPopUpMenuItemPasteProperties = new PopUpMenuItemInfos();
                            refPopUpMenuItemPasteProperties.Header = "Paste properties";
                            refPopUpMenuItemPasteProperties.InputKey = Key.V;
                            refPopUpMenuItemPasteProperties.InputModifierKeys = ModifierKeys.Control | ModifierKeys.Shift;
                            refPopUpMenuItemPasteProperties.IndexInMenu = 16;
                            refPopUpMenuItemPasteProperties.Commands.Add(refCopyPainterService.PasteProperties);
                            // Paste properties gets the same clicked-element composite view model
                            // as its parameter as Copy properties above.
                            refPopUpMenuItemPasteProperties.CommandParameter = compositeVM;
                            refPopUpMenuService.AddMenuItem(refPopUpMenuItemPasteProperties);

                            //Separator
                            PopUpMenuItemInfos refPopUpMenuItemSeparatorPropertiesTriggers = new PopUpMenuItemInfos();
                            refPopUpMenuItemSeparatorPropertiesTriggers.IsSeparator = true;
                            refPopUpMenuItemSeparatorPropertiesTriggers.IndexInMenu = 17;
                            refPopUpMenuService.AddMenuItem(refPopUpMenuItemSeparatorPropertiesTriggers);

                            //Show properties
                            PopUpMenuItemInfos refPopUpMenuItemShowProperties = new PopUpMenuItemInfos();
                            refPopUpMenuItemShowProperties.Header = "Show properties";
                            refPopUpMenuItemShowProperties.InputKey = Key.F4;
                            refPopUpMenuItemShowProperties.InputModifierKeys = ModifierKeys.None;
                            refPopUpMenuItemShowProperties.IndexInMenu = 18;
                            // This item gets no entry in Commands; F4 together with
                            // UseShortcutAsCommand is all it carries, so what it does depends on
                            // how the popup menu service treats that flag.
                            refPopUpMenuItemShowProperties.UseShortcutAsCommand = true;
                            refPopUpMenuService.AddMenuItem(refPopUpMenuItemShowProperties);

                            //Separator
                            PopUpMenuItemInfos refPopUpMenuItemSeparatorShowPropertiesTriggers = new PopUpMenuItemInfos();
                            refPopUpMenuItemSeparatorShowPropertiesTriggers.IsSeparator = true;
                            refPopUpMenuItemSeparatorShowPropertiesTriggers.IndexInMenu = 19;
                            refPopUpMenuService.AddMenuItem(refPopUpMenuItemSeparatorShowPropertiesTriggers);

                            //Add a trigger
                            PopUpMenuItemInfos refPopUpMenuItemTriggers = new PopUpMenuItemInfos();
                            refPopUpMenuItemTriggers.Header = "Add a trigger";
                            refPopUpMenuItemTriggers.IndexInMenu = 20;
                            // The command is looked up by name from the extension command service
                            // stored above; when the lookup returns null, the item is still added,
                            // only without a command.
                            var command = refExtensionCommandService.GetCommand("TRIGGERS_WINDOW");
                            if (command != null)
                            {
                                refPopUpMenuItemTriggers.Commands.Add(command);
                            }
                        
                            // Added whether or not a command was found, so Add a trigger always
                            // appears as the last top-level item at index 20.
                            refPopUpMenuService.AddMenuItem(refPopUpMenuItemTriggers);

                            // Shown only after all 21 top-level entries, including separators and
                            // the two submenu parents, have been added.
                            this.refPopUpMenuService.ShowPopUpMenu();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike ElementShowPopUp, this method checks nothing first: it resolves the popup service
        /// directly and reads m_refExtensionCommandService, a different field from the
        /// refExtensionCommandService set above, so both must be available before it is called. It
        /// takes no parameter and builds the same eight-entry menu on every call.
        /// </summary>
        public void TriggerElementShowPopUp()
        {
            this.refPopUpMenuService = this.ServicesLocator.Resolve<IPopUpMenuService>();
            // Clears whatever the previous popup left, the same first step as in ElementShowPopUp.
            this.refPopUpMenuService.ClearMenuItems();

            // Items
            PopUpMenuItemInfos refPopUpMenuTriggerItemEdit = new PopUpMenuItemInfos();
            refPopUpMenuTriggerItemEdit.Header = "Edit";
            refPopUpMenuTriggerItemEdit.IndexInMenu = 0;
            // The Edit item's command is looked up under the name "OPEN_TRIGGERS_WINDOW"; when it
            // is not found, Edit is still added at index 0, only without a command.
            var command = this.m_refExtensionCommandService.GetCommand("OPEN_TRIGGERS_WINDOW");
            if (command != null)
            {
                refPopUpMenuTriggerItemEdit.Commands.Add(command);
            }

            // Edit comes first at index 0, with a separator at 1, so the clipboard items here are
            // numbered 2 to 5 instead of 0 to 3 as in the element menu.
            this.refPopUpMenuService.AddMenuItem(refPopUpMenuTriggerItemEdit);

            // Separator
            PopUpMenuItemInfos refPopUpMenuTriggerItemseparator1 = new PopUpMenuItemInfos();
            refPopUpMenuTriggerItemseparator1.IsSeparator = true;
            refPopUpMenuTriggerItemseparator1.IndexInMenu = 1;
            this.refPopUpMenuService.AddMenuItem(refPopUpMenuTriggerItemseparator1);

            //Cut
            PopUpMenuItemInfos refPopUpMenuItemCut = new PopUpMenuItemInfos();
            refPopUpMenuItemCut.Header = "Cut";
            refPopUpMenuItemCut.IndexInMenu = 2;
            refPopUpMenuItemCut.InputKey = Key.X;
            refPopUpMenuItemCut.InputModifierKeys = ModifierKeys.Control;
            // The trigger menu binds this view model's own CutCommand, CopyCommand, PasteCommand,
            // DuplicateCommand and DeleteCommand instead of the CopyPasteService commands used in
            // the element menu, while keeping the same shortcut keys.
            refPopUpMenuItemCut.Commands.Add(this.CutCommand);
            this.refPopUpMenuService.AddMenuItem(refPopUpMenuItemCut);

            //Copy
            PopUpMenuItemInfos refPopUpMenuItemCopy = new PopUpMenuItemInfos();
            refPopUpMenuItemCopy.Header = "Copy";
            refPopUpMenuItemCopy.IndexInMenu = 3;
            refPopUpMenuItemCopy.InputKey = Key.C;
            refPopUpMenuItemCopy.InputModifierKeys = ModifierKeys.Control;
            refPopUpMenuItemCopy.Commands.Add(this.CopyCommand);
            this.refPopUpMenuService.AddMenuItem(refPopUpMenuItemCopy);

            //Paste
            PopUpMenuItemInfos refPopUpMenuItemPaste = new PopUpMenuItemInfos();
            refPopUpMenuItemPaste.Header = "Paste";
            refPopUpMenuItemPaste.IndexInMenu = 4;
            refPopUpMenuItemPaste.InputKey = Key.V;
            refPopUpMenuItemPaste.InputModifierKeys = ModifierKeys.Control;
            refPopUpMenuItemPaste.Commands.Add(this.PasteCommand);
            this.refPopUpMenuService.AddMenuItem(refPopUpMenuItemPaste);

            //Duplication
            PopUpMenuItemInfos refPopUpMenuItemDuplicate = new PopUpMenuItemInfos();
            refPopUpMenuItemDuplicate.Header = "Duplicate";
            // Duplicate keeps Ctrl+D here as in the element menu, at index 5, just before the
            // separator at 6.
            refPopUpMenuItemDuplicate.InputKey = Key.D;
            refPopUpMenuItemDuplicate.InputModifierKeys = ModifierKeys.Control;
            refPopUpMenuItemDuplicate.IndexInMenu = 5;
            refPopUpMenuItemDuplicate.Commands.Add(this.DuplicateCommand);
            refPopUpMenuService.AddMenuItem(refPopUpMenuItemDuplicate);

            //Separator
            PopUpMenuItemInfos refPopUpMenuItemSeparatorDuplicateDelete = new PopUpMenuItemInfos();
            refPopUpMenuItemSeparatorDuplicateDelete.IsSeparator = true;
            refPopUpMenuItemSeparatorDuplicateDelete.IndexInMenu = 6;
            refPopUpMenuService.AddMenuItem(refPopUpMenuItemSeparatorDuplicateDelete);

            //Delete
            PopUpMenuItemInfos refPopUpMenuItemDelete = new PopUpMenuItemInfos();
            refPopUpMenuItemDelete.Header = "Delete";
            refPopUpMenuItemDelete.IndexInMenu = 7;
            // Delete is the last entry, at index 7, with the bare Delete key and no modifier.
            refPopUpMenuItemDelete.InputKey = Key.Delete;
            refPopUpMenuItemDelete.InputModifierKeys = ModifierKeys.None;
            refPopUpMenuItemDelete.Commands.Add(this.DeleteCommand);
            this.refPopUpMenuService.AddMenuItem(refPopUpMenuItemDelete);

            // The menu is shown once all eight entries, Edit, two separators and five clipboard
            // items, have been added; there are no submenus or property items in this menu.
            this.refPopUpMenuService.ShowPopUpMenu();
        }
    }
}

/*
 * Describes, for the composer, how a containable visual behaves at design time: the properties,
 * triggers and actions it offers, which triggers are blacklisted, its right-click menu, and
 * several optional editors that default to null. GetVirtualProperties hands back three static
 * property definitions shared by every instance. They are built lazily from the service locator of
 * the first composite passed in. Triggers and actions are rebuilt on every call. The
 * gesture-trigger blacklist follows BlacklistGestureTrigger. All methods are virtual, so a derived
 * class can replace any default.
 */
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.ViewModel;
using System.Collections.Generic;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Interfaces.Editors;
using System.Windows.Input;
using SellaNex.Composer.Extensibility.Contracts;
using SellaNex.Presentation.Model.Common;
using System.Windows.Controls;
using SellaNex.Composer.PropertiesManagement;

namespace InteractivityPanel.Plugin.Composer
{
    /// <summary>
    /// Informations about behavior of extension's component in composer
    /// </summary>
    public class DefaultDesignContainableVisualDefinitionInfos : IDesignCompositeDefinitionInfos
    {
        /// <summary>
        /// Static, so one instance of each of these three definitions is shared by all objects of
        /// this class and its subclasses; each stays null until the first GetVirtualProperties call
        /// creates it.
        /// </summary>
        protected static DesignNamePropertyDefinitionVM s_refNamePropertyDefinition;
        protected static DesignContainerStylePropertyDefinitionVM s_refContainerStylePropertyDefinition;
        protected static DesignVisualStylePropertyDefinitionVM s_refVisualStylePropertyDefinition;

        /// <summary>
        /// Name of the configuration
        /// </summary>
        public string ConfigurationName { get; set; }

        /// <summary>
        /// Icon to display on panel button and in editor
        /// </summary>
        public IconsSetDefinition IconsSet { get; set; }

        /// <summary>
        /// Indicates whether or not the gesture trigger is blacklisted
        /// </summary>
        public bool BlacklistGestureTrigger { get; set; }

        /// <summary>
        /// Holds the locator passed to the constructor; it is protected, so derived classes can
        /// read it, while the shown methods resolve services through the composite argument's own
        /// ServicesLocator instead.
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">The service locator</param>
        public DefaultDesignContainableVisualDefinitionInfos(IIFWServicesLocator refServicesLocator)
        {
            // Stored as given, with no null check.
            m_refServicesLocator = refServicesLocator;

            // Default value
            ConfigurationName = "";
            // Starts as an empty icon set so IconsSet is never null right after construction.
            IconsSet = new IconsSetDefinition();
            // Defaults to true, so GetBlackListedTriggers returns the gesture entry unless a
            // caller sets this to false before that method runs.
            BlacklistGestureTrigger = true;
        }
        
        /// <summary>
        /// Returns new virtual properties
        /// </summary>
        public virtual List<DesignPropertyDefinitionVM> GetVirtualProperties(DesignCompositeDefinitionVM refComposite)
        {
            // Each of the three null checks stands alone, so each definition is created exactly
            // once, using the locator of whichever composite arrives first; later calls skip the
            // block even when a different composite is passed.
            if (s_refNamePropertyDefinition == null)
            {
                s_refNamePropertyDefinition = new DesignNamePropertyDefinitionVM(refComposite.ServicesLocator);
                // Tags the shared definition with a fixed key through AddReference; this runs only
                // when the definition is first created, so the tag is added once.
                s_refNamePropertyDefinition.AddReference("DDCVI_NPD");
            }

            // Add 'Container' tag
            // DOC :
            //  - Usage
            //      Standard common property
            //  
            if (s_refContainerStylePropertyDefinition == null)
            {
                s_refContainerStylePropertyDefinition = new DesignContainerStylePropertyDefinitionVM(refComposite.ServicesLocator);
                // Same one-time creation and tagging as the name definition, with its own key.
                s_refContainerStylePropertyDefinition.AddReference("DDCVI_CSPD");
            }

            // Add 'Visual' tag
            // DOC :
            //  - Usage
            //      Standard common property
            //  - EN
            //      'Visual' tag edition
            //  - FR
            //      Edition du tag 'Visual'
            //  
            if (s_refVisualStylePropertyDefinition == null)
            {
                // Same one-time creation and tagging as the other two definitions, with its own
                // key.
                s_refVisualStylePropertyDefinition = new DesignVisualStylePropertyDefinitionVM(refComposite.ServicesLocator);
                s_refVisualStylePropertyDefinition.AddReference("DDCVI_VSPD");
            }

            // Builds a new list on each call, but it holds the same three shared objects in the
            // order name, container, visual; changing the list leaves other callers untouched,
            // while changing a definition inside it changes it for every composite.
            return new List<DesignPropertyDefinitionVM>() {
                //Name
                s_refNamePropertyDefinition,

                //Container property
                s_refContainerStylePropertyDefinition,

                //Visual property
                s_refVisualStylePropertyDefinition
            };
        }

        /// <summary>
        /// Returns new virtual triggers
        /// </summary>
        public virtual List<DesignTriggerDefinitionVM> GetVirtualTriggers(DesignCompositeDefinitionVM refComposite)
        {
            //DOC :
            //  - Usage
            //      Standard common trigger
            //
            IIFWServicesLocator refServicesLocator = refComposite.ServicesLocator;

            // Unlike the properties, three new trigger objects (inactivity, user activity, timer)
            // are created on every call, so no trigger state is shared between composites.
            return new List<DesignTriggerDefinitionVM>() {
                //Inactivity
                new DesignInactivityTriggerDefinitionVM(refServicesLocator),

                //UserActivity
                new DesignUserActivityTriggerDefinitionVM(refServicesLocator),

                //Timer
                new DesignTimerTriggerDefinitionVM(refServicesLocator)
            };
        }

        /// <summary>
        /// Returns new virtual Actions
        /// </summary>
        public virtual List<DesignActionDefinitionVM> GetVirtualActions(DesignCompositeDefinitionVM refComposite)
        {
            //DOC :
            //  - Usage
            //      Standard common action
            //

            IIFWServicesLocator refServicesLocator = refComposite.ServicesLocator;

            // Nine fresh action definitions are created on each call, all from the same composite
            // locator, in the order listed below.
            return new List<DesignActionDefinitionVM>() {
                //Backward
                new DesignBackwardActionDefinition(refServicesLocator),

                //CallUrl
                new DesignCallUrlActionDefinition(refServicesLocator),

                //Exit
                new DesignExitActionDefinition(refServicesLocator),

                //FlipPresentation
                new DesignFlipPresentationActionDefinition(refServicesLocator),

                //Forward
                new DesignForwardActionDefinition(refServicesLocator),

                //GoToNext
                new DesignGoToNextActionDefinition(refServicesLocator),

                //GoToPrevious
                new DesignGoToPreviousActionDefinition(refServicesLocator),

                //GoToSpace
                new DesignGoToSpaceActionDefinition(refServicesLocator),

                //LaunchApplication
                new DesignLaunchApplicationActionDefinition(refServicesLocator)
            };
        }

        /// <summary>
        /// Returns blacklisted properties
        /// </summary>
        public virtual List<BlacklistedItemDefinition> GetBlackListedProperties(DesignCompositeDefinitionVM refComposite)
        {
            // Returns null rather than an empty list; a derived class can override this to supply
            // entries.
            return null;
        }

        /// <summary>
        /// Returns blacklisted triggers
        /// </summary>
        public virtual List<BlacklistedItemDefinition> GetBlackListedTriggers(DesignCompositeDefinitionVM refComposite)
        {
            // Starts empty, so when the flag is false the caller gets an empty list, never null,
            // unlike the property and action blacklists.
            List<BlacklistedItemDefinition> disabledTriggers = new List<BlacklistedItemDefinition>();

            if (BlacklistGestureTrigger)
            {
                // The blacklisted trigger is identified by its display name together with the BE
                // part value.
                disabledTriggers.Add(new BlacklistedItemDefinition()
                {
                    Name = "Gesture detected",
                    Part = SellaNex.Presentation.Model.Common.PartEnumType.BE
                });
            }

            return disabledTriggers;
        }

        /// <summary>
        /// Returns blacklisted actions
        /// </summary>
        public virtual List<BlacklistedItemDefinition> GetBlackListedActions(DesignCompositeDefinitionVM refComposite)
        {
            // Returns null, matching the property blacklist rather than the trigger one.
            return null;
        }

        /// <summary>
        /// Returns the impactor to define behavior of propertiesview if properties are edited
        /// </summary>
        public virtual IPropertiesViewImpactor GetEditionImpactor()
        {
            // No impactor by default, so nothing here changes the properties view when properties
            // are edited.
            return null;
        }

        /// <summary>
        /// Returns the structure defining reactive area in the properties view
        /// </summary>
        public virtual PropertiesStructureDefinition GetStructureDefinition()
        {
            // No structure definition is supplied by default.
            return null;
        }

        /// <summary>
        /// Returns the editor UI to define global properties
        /// </summary>
        public virtual IPropertiesSectionEditor GetPropertiesSectionEditor()
        {
            // No global properties editor is supplied by default.
            return null;
        }

        /// <summary>
        /// Returns the editor UI to define the quickaccess properties, that are shown without clicking on expand editor area
        /// </summary>
        public virtual IPropertiesSectionEditor GetPropertiesQuickAccessEditor()
        {
            /*
             * Do not support 'QuickAccess'
             */
            return null;
        }

        /// <summary>
        /// Returns the new default trigger name
        /// </summary>
        public virtual string GetDefaultNewTriggerName()
        {
            // Name given to a newly added trigger; it is a fixed string here, not drawn from the
            // trigger lists above.
            return "Is tapped";
        }

        /// <summary>
        /// Returns the popup context menu associated to the design composite
        /// </summary>
        public virtual List<PopUpMenuItemInfos> GetPopUpMenu(SellaNex.Presentation.Model.Common.CompositeModel refComposite)
        {
            // A new menu list is built on every call; nothing is cached between calls.
            List<PopUpMenuItemInfos> menu = new List<PopUpMenuItemInfos>();

            // Services come from the composite model's locator, not the stored field, and each
            // Resolve result is used below without a null check.
            var serviceLocator = refComposite.ServicesLocator;
            var resExtensionCommandService = serviceLocator.Resolve<IExtensionCommandService>();

            // Supplies the copy-properties and paste-properties commands.
            var resCopyPainterService = serviceLocator.Resolve<ICopyPainterService>();

            // Supplies the clipboard, delete, select-all and grouping commands used by most items
            // below.
            var resCopyPasteService = serviceLocator.Resolve<ICopyPasteService>();

            // Cut
            PopUpMenuItemInfos itemCut = new PopUpMenuItemInfos();
            itemCut.Header = "Cut";
            itemCut.InputKey = Key.X;
            itemCut.InputModifierKeys = ModifierKeys.Control;
            // Items are added in ascending IndexInMenu order. The sequence starts at 2 and skips 8
            // and 18 to 20.
            itemCut.IndexInMenu = 2;
            // Commands is a collection; each clipboard item here gets a single command and no
            // CommandParameter.
            itemCut.Commands.Add(resCopyPasteService.Cut);
            menu.Add(itemCut);

            // Copy
            PopUpMenuItemInfos itemCopy = new PopUpMenuItemInfos();
            itemCopy.Header = "Copy";
            itemCopy.InputKey = Key.C;
            itemCopy.InputModifierKeys = ModifierKeys.Control;
            itemCopy.IndexInMenu = 3;
            itemCopy.Commands.Add(resCopyPasteService.Copy);
            menu.Add(itemCopy);

            // Paste
            PopUpMenuItemInfos itemPaste = new PopUpMenuItemInfos();
            itemPaste.Header = "Paste";
            itemPaste.InputKey = Key.V;
            itemPaste.InputModifierKeys = ModifierKeys.Control;
            itemPaste.IndexInMenu = 4;
            itemPaste.Commands.Add(resCopyPasteService.Paste);
            menu.Add(itemPaste);

            // Duplicate
            PopUpMenuItemInfos itemDuplicate = new PopUpMenuItemInfos();
            itemDuplicate.Header = "Duplicate";
            itemDuplicate.InputKey = Key.D;
            itemDuplicate.InputModifierKeys = ModifierKeys.Control;
            itemDuplicate.IndexInMenu = 5;
            itemDuplicate.Commands.Add(resCopyPasteService.Duplicate);
            menu.Add(itemDuplicate);

            // Separator
            PopUpMenuItemInfos itemSeparator0 = new PopUpMenuItemInfos();
            // A separator carries only IsSeparator and an index, with no header, key or command.
            itemSeparator0.IsSeparator = true;
            itemSeparator0.IndexInMenu = 6;
            menu.Add(itemSeparator0);

            // Delete
            PopUpMenuItemInfos itemDelete = new PopUpMenuItemInfos();
            itemDelete.Header = "Delete";
            itemDelete.InputKey = Key.Delete;
            // Delete is the only clipboard entry whose shortcut uses no modifier.
            itemDelete.InputModifierKeys = ModifierKeys.None;
            itemDelete.IndexInMenu = 7;
            itemDelete.Commands.Add(resCopyPasteService.Delete);
            menu.Add(itemDelete);

            // Separator
            PopUpMenuItemInfos itemSeparator1 = new PopUpMenuItemInfos();
            itemSeparator1.IsSeparator = true;
            itemSeparator1.IndexInMenu = 9;
            menu.Add(itemSeparator1);

            // Select all
            PopUpMenuItemInfos itemSelectAll = new PopUpMenuItemInfos();
            itemSelectAll.Header = "Select all";
            itemSelectAll.InputKey = Key.A;
            itemSelectAll.InputModifierKeys = ModifierKeys.Control;
            itemSelectAll.IndexInMenu = 10;
            itemSelectAll.Commands.Add(resCopyPasteService.SelectAll);
            menu.Add(itemSelectAll);

            // Separator
            PopUpMenuItemInfos itemSeparator2 = new PopUpMenuItemInfos();
            itemSeparator2.IsSeparator = true;
            itemSeparator2.IndexInMenu = 11;
            menu.Add(itemSeparator2);

            // Add into a group
            PopUpMenuItemInfos itemGroup = new PopUpMenuItemInfos();
            itemGroup.Header = "Add into group";
            itemGroup.InputKey = Key.G;
            // Group and Ungroup share the G key; only the added Shift modifier on Ungroup tells
            // them apart.
            itemGroup.InputModifierKeys = ModifierKeys.Control;
            itemGroup.IndexInMenu = 12;
            itemGroup.Commands.Add(resCopyPasteService.Group);
            menu.Add(itemGroup);

            // Ungroup
            PopUpMenuItemInfos itemUngroup = new PopUpMenuItemInfos();
            itemUngroup.Header = "Ungroup";
            itemUngroup.InputKey = Key.G;
            // Control+Shift+G here mirrors how the property items below add Shift to the Copy and
            // Paste shortcuts.
            itemUngroup.InputModifierKeys = ModifierKeys.Control | ModifierKeys.Shift;
            itemUngroup.IndexInMenu = 13;
            itemUngroup.Commands.Add(resCopyPasteService.Ungroup);
            menu.Add(itemUngroup);

            // Separator
            PopUpMenuItemInfos itemSeparator3 = new PopUpMenuItemInfos();
            itemSeparator3.IsSeparator = true;
            itemSeparator3.IndexInMenu = 14;
            menu.Add(itemSeparator3);

            // Copy properties
            PopUpMenuItemInfos itemCopyProperties = new PopUpMenuItemInfos();
            itemCopyProperties.Header = "Copy properties";
            itemCopyProperties.InputKey = Key.C;
            // Control+Shift+C, distinct from plain Copy's Control+C only by Shift.
            itemCopyProperties.InputModifierKeys = ModifierKeys.Control | ModifierKeys.Shift;
            itemCopyProperties.IndexInMenu = 15;
            itemCopyProperties.Commands.Add(resCopyPainterService.CopyProperties);
            // The copy-painter items are the only ones given the composite as CommandParameter, so
            // their commands receive the model they act on.
            itemCopyProperties.CommandParameter = refComposite;
            menu.Add(itemCopyProperties);

            // Paste properties
            PopUpMenuItemInfos itemPasteProperties = new PopUpMenuItemInfos();
            itemPasteProperties.Header = "Paste properties";
            itemPasteProperties.InputKey = Key.V;
            itemPasteProperties.InputModifierKeys = ModifierKeys.Control | ModifierKeys.Shift;
            itemPasteProperties.IndexInMenu = 16;
            itemPasteProperties.Commands.Add(resCopyPainterService.PasteProperties);
            // Same parameter as Copy properties, so both painter commands operate on this
            // composite.
            itemPasteProperties.CommandParameter = refComposite;
            menu.Add(itemPasteProperties);

            // Separator
            PopUpMenuItemInfos itemSeparator4 = new PopUpMenuItemInfos();
            itemSeparator4.IsSeparator = true;
            itemSeparator4.IndexInMenu = 17;
            menu.Add(itemSeparator4);

            // Show properties view
            PopUpMenuItemInfos itemShowProperty = new PopUpMenuItemInfos();
            itemShowProperty.Header = "Show properties";
            itemShowProperty.InputKey = Key.F4;
            itemShowProperty.InputModifierKeys = ModifierKeys.None;
            // No command is attached; instead UseShortcutAsCommand is set, with F4 as the
            // shortcut.
            itemShowProperty.UseShortcutAsCommand = true;
            itemShowProperty.IndexInMenu = 21;
            menu.Add(itemShowProperty);

            // Separator
            PopUpMenuItemInfos itemSeparator5 = new PopUpMenuItemInfos();
            itemSeparator5.IsSeparator = true;
            itemSeparator5.IndexInMenu = 22;
            menu.Add(itemSeparator5);

            // Add a trigger
            PopUpMenuItemInfos itemNewTrigger = new PopUpMenuItemInfos();
            itemNewTrigger.Header = "Add a trigger";
            // This item gets no InputKey or modifiers, so it has no shortcut.
            itemNewTrigger.IndexInMenu = 23;

            // The command is looked up by a fixed key from the extension command service and may
            // come back null.
            IFWDelegateCommand refNewTriggerCommand = resExtensionCommandService.GetCommand("TRIGGERS_WINDOW");

            if (refNewTriggerCommand != null)
            {
                // The command is added only when the lookup succeeded.
                itemNewTrigger.Commands.Add(refNewTriggerCommand);
            }
            // The item is added even when no command was found, leaving its Commands collection
            // empty.
            menu.Add(itemNewTrigger);

            // Returns fifteen entries: nine commands, one shortcut-only item, and five separators.
            return menu;
        }

        /// <summary>
        /// Returns the action used on double click event
        /// </summary>
        public virtual IFWDelegateCommand GetDoubleClickedOnSceneAction()
        {
            // No double-click action is supplied by default.
            return null;
        }
    }
}

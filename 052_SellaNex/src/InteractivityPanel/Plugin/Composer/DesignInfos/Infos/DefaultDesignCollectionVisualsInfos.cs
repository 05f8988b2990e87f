/*
 * Describes how collection visuals behave at design time in the composer. This covers a
 * property-panel layout shared by every instance, a right-click menu with an Insert branch, and a
 * command that adds a data source to a single selected local collection. The non-generic base
 * builds the layout once in its static constructor, and both of its constructors wire up the
 * data-feed command. The generic subclasses differ in what they create with new: <T> supplies the
 * icon set, <T, U> can also supply a properties-section editor, and <T, U, V> adds a quick-access
 * editor. Each editor is created per call and receives the services locator when it implements
 * IIFWServicesClient.
 */
using System.Collections.Generic;
using System.Linq;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Interfaces.Editors;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;


namespace InteractivityPanel.Plugin.Composer.DesignInfos.Infos
{
    public class DefaultDesignCollectionDefinitionInfos : DefaultDesignContainableVisualDefinitionInfos
    {
        static DefaultDesignCollectionDefinitionInfos()
        {
            // The panel layout is a tree of categories, sub-categories and named properties, each
            // paired with the number given beside it. The Appearance category holds three
            // sub-categories: effects, controls, and the long list of control style colors and
            // icons.
            CategoryStructureDefinition[] arrCategories = new CategoryStructureDefinition[]{
                new CategoryStructureDefinition(PropertyPanelRational.POS_APPEARANCE, PropertyPanelRational.TITLE_APPEARANCE, PropertyPanelRational.ICON_APPEARANCE, new SubCategoryStructureDefinition[]{
                    new SubCategoryStructureDefinition(20, PropertyPanelRational.TITLE_EFFECTS, new PropertyStructureDefinition[]{ new PropertyStructureDefinition(1,"Opacity"), new PropertyStructureDefinition(2, "Effects") }),
                    new SubCategoryStructureDefinition(10, PropertyPanelRational.TITLE_CONTROLS, new PropertyStructureDefinition[]{ new PropertyStructureDefinition(100, "ShowControls"), new PropertyStructureDefinition(101, "ShowScrollIndicator") }),
                    new SubCategoryStructureDefinition(11, PropertyPanelRational.TITLE_CONTROLS_CONTROLS_STYLE, new PropertyStructureDefinition[]{
                        new PropertyStructureDefinition(101, "UseExperienceStyle"+StylablePropertyType.Control),
                        new PropertyStructureDefinition(102, "ControlsFillColor"),
                        new PropertyStructureDefinition(103, "ControlsOutlineColor"),
                        new PropertyStructureDefinition(104, "ControlsFlat"),
                        new PropertyStructureDefinition(105, "ControlsShadow"),
                        new PropertyStructureDefinition(106, "ControlsRadius"),
                        new PropertyStructureDefinition(107, "TrackingBarFontColor"),
                        new PropertyStructureDefinition(108, "RewindButtonIcon"),
                        new PropertyStructureDefinition(109, "PlayButtonIcon"),
                        new PropertyStructureDefinition(110, "PauseButtonIcon"),
                        new PropertyStructureDefinition(111, "MuteIcon"),
                        new PropertyStructureDefinition(112, "VolumeLevel1Icon"),
                        new PropertyStructureDefinition(113, "VolumeLevel2Icon"),
                        new PropertyStructureDefinition(114, "VolumeLevel3Icon"),
                        new PropertyStructureDefinition(115, "KeyboardButtonIcon"),
                        new PropertyStructureDefinition(116, "RefreshButtonIcon"),
                        new PropertyStructureDefinition(117, "StopLoadingButtonIcon"),
                        new PropertyStructureDefinition(118, "NavigationIcon"),
                        new PropertyStructureDefinition(119, "ResetButtonIcon") })
                }),                                                
                new CategoryStructureDefinition(PropertyPanelRational.POS_BEHAVIOR, PropertyPanelRational.TITLE_BEHAVIOR, null)
                };

            // The static constructor runs once, so every instance and subclass shares this single
            // object through GetStructureDefinition. Changing it, or reassigning the protected
            // field from a subclass, affects all of them.
            s_refStructure = new PropertiesStructureDefinition(arrCategories);
        }

        protected static PropertiesStructureDefinition s_refStructure;
        /// <summary>
        /// Created in each constructor and exposed through InsertDataFeedCommand, which attaches it
        /// to the Data Feed menu item.
        /// </summary>
        protected IFWDelegateCommand m_cmdInsertDataFeedCommand;

        public virtual IFWDelegateCommand InsertDataFeedCommand => m_cmdInsertDataFeedCommand;

        public DefaultDesignCollectionDefinitionInfos(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        {
            m_cmdInsertDataFeedCommand = new IFWDelegateCommand(ExecuteInsertDataFeedCommand, CanExecuteInsertDataFeedCommand);
        }

        /// <summary>
        /// This constructor also stores the icon set. Like the other constructor, it must create
        /// the command, or GetPopUpMenu would add a null command to the Data Feed item.
        /// </summary>
        public DefaultDesignCollectionDefinitionInfos(IIFWServicesLocator refServicesLocator, IconsSetDefinition refDefinition) : base(refServicesLocator)
        {
            IconsSet = refDefinition;
            m_cmdInsertDataFeedCommand = new IFWDelegateCommand(ExecuteInsertDataFeedCommand, CanExecuteInsertDataFeedCommand);
        }

        /// <summary>
        /// No section editor at this level. DefaultDesignCollectionVisualsInfos&lt;T, U&gt;
        /// overrides this when its flag is set.
        /// </summary>
        public override IPropertiesSectionEditor GetPropertiesSectionEditor()
        {
            return null;
        }

        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        /// <summary>
        /// Returns the base menu items with two entries appended: an Insert parent at IndexInMenu 0
        /// and a separator at IndexInMenu 1. A null composite gives an empty list. Any exception
        /// while building also gives an empty list, which discards the base items as well.
        /// </summary>
        public override List<PopUpMenuItemInfos> GetPopUpMenu(CompositeModel refComposite)
        {
            if (refComposite == null)
            {
                return new List<PopUpMenuItemInfos>();
            }

            try
            {
                List<PopUpMenuItemInfos> refItems = base.GetPopUpMenu(refComposite);

                PopUpMenuItemInfos refParentInsert = new PopUpMenuItemInfos
                {
                    Header = "Insert",
                    IndexInMenu = 0
                };

                // Providers are looked up by key on every call. Either one may be missing, in
                // which case its sub-menu is skipped.
                ItemsProviderDelegate refAssetItemsProviderDelegate = refComposite.ServicesLocator.Resolve<IPopUpMenuService>().RetrieveItemsProviderDelegate("InsertAsset");
                ItemsProviderDelegate refCollectionItemsProviderDelegate = refComposite.ServicesLocator.Resolve<IPopUpMenuService>().RetrieveItemsProviderDelegate("InsertCollection");

                if (refAssetItemsProviderDelegate != null || refCollectionItemsProviderDelegate != null)
                {
                    if(refAssetItemsProviderDelegate != null)
                    {
                        // The provider is called with null. The Assets node is added only when the
                        // provider returns a non-empty list, so an empty result leaves no empty
                        // sub-menu behind.
                        List<PopUpMenuItemInfos> refAssetItems = refAssetItemsProviderDelegate(null);
                        if (refAssetItems != null && refAssetItems.Count > 0)
                        {
                            var refParentInsertAssets = new PopUpMenuItemInfos()
                            {
                                Header = "Assets",
                                IndexInMenu = 0
                            };

                            foreach (var item in refAssetItems) refParentInsertAssets.Items.Add(item);
                            refParentInsert.Items.Add(refParentInsertAssets);
                        }
                    }

                    if(refCollectionItemsProviderDelegate != null)
                    {
                        // The same rule applies as for assets. Collections sits at IndexInMenu 1,
                        // between Assets at 0 and Data Feed at 2.
                        List<PopUpMenuItemInfos> refCollectionItems = refCollectionItemsProviderDelegate(null);
                        if (refCollectionItems != null && refCollectionItems.Count > 0)
                        {
                            var refParentInsertCollections = new PopUpMenuItemInfos
                            {
                                Header = "Collections",
                                IndexInMenu = 1
                            };

                            foreach (var item in refCollectionItems) refParentInsertCollections.Items.Add(item);
                            refParentInsert.Items.Add(refParentInsertCollections);
                        }
                    }
                }

                // Data Feed is added even when neither provider exists, so Insert always has at
                // least this one child.
                var refInsertDataFeedAction = new PopUpMenuItemInfos()
                {
                    Header = "Data Feed",
                    ToolTip = "Insert a datafeed",
                    IndexInMenu = 2
                };
                refInsertDataFeedAction.Commands.Add(InsertDataFeedCommand);

                refParentInsert.Items.Add(refInsertDataFeedAction);     
                refItems.Add(refParentInsert);

                var refSeparator = new PopUpMenuItemInfos()
                {
                    IsSeparator = true,
                    IndexInMenu = 1
                };

                refItems.Add(refSeparator);
                return refItems;
            }
            catch
            {
            }
            // Reached only after the catch above has swallowed an exception.
            return new List<PopUpMenuItemInfos>();
        }

        /// <summary>
        /// Does nothing unless a selection service is registered and the selection holds exactly
        /// one item that is a DesignLocalCollectionVM. For example, two selected collections, or
        /// one selected asset, leave the document unchanged.
        /// </summary>
        private void ExecuteInsertDataFeedCommand(object objArguments)
        {
            if (m_refServicesLocator.HasService<ISelectionService>())
            {
                ISelectionService refSelection = m_refServicesLocator.Resolve<ISelectionService>();
                if (refSelection.Selection.Count() == 1 &&
                    refSelection.Selection.First() is DesignLocalCollectionVM refCollection)
                {
                    // Wrapping AddNewDataSource between start and stop makes the new data source a
                    // single undo step labelled "Add asset."
                    UndoHelper.TryStartActionRecording(m_refServicesLocator, "Add asset.");
                    refCollection.AddNewDataSource();
                    UndoHelper.TryStopActionRecording(m_refServicesLocator);
                }
            }
        }

        /// <summary>
        /// Always true, so the menu item is always enabled. The selection check happens only when
        /// the command executes.
        /// </summary>
        private bool CanExecuteInsertDataFeedCommand(object objArguments)
        {
            return true;
        }

    }

    /// <summary>
    /// Passes a fresh T as the icon set, so each infos instance gets its own IconsSetDefinition
    /// object.
    /// </summary>
    public class DefaultDesignCollectionVisualsInfos<T> : DefaultDesignCollectionDefinitionInfos
        where T : IconsSetDefinition, new()
    {

        public DefaultDesignCollectionVisualsInfos(IIFWServicesLocator refServicesLocator) : base(refServicesLocator, new T())
        {
        }
    }


    public class DefaultDesignCollectionVisualsInfos<T, U> : DefaultDesignCollectionDefinitionInfos
        where T : IPropertiesSectionEditor, new()
        where U : IconsSetDefinition, new()
    {

        /// <summary>
        /// When false, which is the constructor default, GetPropertiesSectionEditor returns null
        /// just as the base does.
        /// </summary>
        protected bool m_bUseTypeSection;
        public DefaultDesignCollectionVisualsInfos(IIFWServicesLocator refServicesLocator, bool bUseTypeSection=false) : base(refServicesLocator, new U())
        {
            m_bUseTypeSection = bUseTypeSection;
        }

        /// <summary>
        /// Builds a new T on each call. The locator is assigned only if the editor implements
        /// IIFWServicesClient; otherwise the editor is returned without one.
        /// </summary>
        public override IPropertiesSectionEditor GetPropertiesSectionEditor()
        {
            if (!m_bUseTypeSection)
            {
                return null;
            }

            T refEditor = new T();
            if (refEditor is IIFWServicesClient)
            {
                (refEditor as IIFWServicesClient).ServicesLocator = m_refServicesLocator;
            }
            return refEditor;
        }
    }

    /// <summary>
    /// Adds V as the quick-access editor type, while T and U pass straight through to the
    /// two-argument base.
    /// </summary>
    public class DefaultDesignCollectionVisualsInfos<T, U, V> : DefaultDesignCollectionVisualsInfos<T, U>
        where T : IPropertiesSectionEditor, new()
        where U : IconsSetDefinition, new()
        where V : IPropertiesSectionEditor, new()
    {
        public DefaultDesignCollectionVisualsInfos(IIFWServicesLocator refServicesLocator, bool bUseTypeSection = false) 
            : base(refServicesLocator, bUseTypeSection)
        {
        }

        /// <summary>
        /// Builds a new V on each call and injects the locator under the same IIFWServicesClient
        /// check used for the section editor.
        /// </summary>
        public override IPropertiesSectionEditor GetPropertiesQuickAccessEditor()
        {
            V refEditor = new V();
            if (refEditor is IIFWServicesClient)
            {
                (refEditor as IIFWServicesClient).ServicesLocator = m_refServicesLocator;
            }
            return refEditor;
        }
    }
}

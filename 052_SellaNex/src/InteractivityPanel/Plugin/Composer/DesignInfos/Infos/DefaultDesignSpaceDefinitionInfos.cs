/*
 * Describes how the composer presents a space composite: the category layout of its properties
 * panel, the extra properties, triggers and actions it offers, and its right-click menu. The
 * static constructor builds the category tree once into s_refStructure, and GetStructureDefinition
 * hands that one object to every instance. The GetVirtual methods build fresh view-model lists on
 * each call, binding each entry to the composite's services locator. GetPopUpMenu resolves the
 * copy-paste, copy-painter, extension-command and pop-up-menu services, then assembles an ordered
 * item list; two of its items use lazily created commands that open a source editor dialog for the
 * Image or Video property. Most hooks are virtual, and the blacklist, section-editor and
 * double-click hooks return null here.
 */
using System;
using System.Collections.Generic;
using SellaNex.Assets.Enums;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Composer.Common.Impactors;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Interfaces.Editors;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Contracts;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Visuals.Screen;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;

namespace InteractivityPanel.Plugin.Composer.DesignInfos.Infos
{
    /// <summary>
    /// Class DefaultDesignSpaceDefinitionInfos.
    /// </summary>
    public class DefaultDesignSpaceDefinitionInfos : IDesignCompositeDefinitionInfos
    {
        /// <summary>
        /// The m reference services locator
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator;

        /// <summary>
        /// The s reference structure
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure = null;

        /// <summary>
        /// Initializes the <see cref="DefaultDesignSpaceDefinitionInfos" /> class.
        /// </summary>
        static DefaultDesignSpaceDefinitionInfos()
        {
            // Three top-level categories, each given position, title and icon constants, hold
            // sub-categories whose entries pair a number with a property name. Names such as
            // "Allow soft move", "Soft move linear speed" or "Item shadow effect" are the same
            // labels given to the virtual properties in GetVirtualProperties, while others such as
            // "ShowDrawingTools" are identifiers. The tool-style entry is built by string
            // concatenation, which appends the StylablePropertyType.Tool member's name to
            // "UseExperienceStyle".
            CategoryStructureDefinition[] structure = new CategoryStructureDefinition[]
				{
                    new CategoryStructureDefinition(PropertyPanelRational.POS_TOOLS,
						PropertyPanelRational.TITLE_TOOLS,
                        PropertyPanelRational.ICON_TOOLS,
						new SubCategoryStructureDefinition[] 
						{
							new SubCategoryStructureDefinition(1,
								PropertyPanelRational.TITLE_TOOLS_DRAWING_TOOLS,	
								new PropertyStructureDefinition[]
                                {
									new PropertyStructureDefinition(0, "ShowDrawingTools"),
                                    new PropertyStructureDefinition(1, "AvailableColors"),
                                    new PropertyStructureDefinition(2, "AvailableStrokes"),
                                    new PropertyStructureDefinition(3, "ShowDrawingGrid"),
                                    new PropertyStructureDefinition(4, "ShowDrawingLabel"),
                                    new PropertyStructureDefinition(5, "DrawingLabel"),
                                    new PropertyStructureDefinition(6, "EraseAllLabel"),
                                    new PropertyStructureDefinition(7, "AnnotationVeilColor")
								}),
							new SubCategoryStructureDefinition(2,
							    PropertyPanelRational.TITLE_TOOLS_BUTTONS_STYLE,	
								new PropertyStructureDefinition[]
								{
									new PropertyStructureDefinition(0, "UseExperienceStyle" + StylablePropertyType.Tool),
									new PropertyStructureDefinition(1, "ToolButtonsFillColor"),
									new PropertyStructureDefinition(2, "ToolButtonsOutlineColor"),
									new PropertyStructureDefinition(3, "ToolButtonsPressedColor"),
									new PropertyStructureDefinition(4, "ToolButtonsActivatedColor"),
									new PropertyStructureDefinition(5, "ToolButtonsRadius"),
									new PropertyStructureDefinition(6, "ToolButtonsFlat"),
									new PropertyStructureDefinition(7, "ToolButtonsShadow"),
									new PropertyStructureDefinition(8, "DrawingToolsIcon"),
									new PropertyStructureDefinition(9, "DrawingToolsIconActivated")
								}),
							new SubCategoryStructureDefinition(3,
								PropertyPanelRational.TITLE_TOOLS_BUTTONS_POSITION_SIZE,	
								new PropertyStructureDefinition[]
								{
									new PropertyStructureDefinition(0, "DrawingToolLocationX"),
									new PropertyStructureDefinition(1, "DrawingToolLocationY"),
									new PropertyStructureDefinition(2, "DrawingToolIconWidth"),
									new PropertyStructureDefinition(3, "DrawingToolIconHeight")
								})
						}),
                    new CategoryStructureDefinition(PropertyPanelRational.POS_APPEARANCE,
                        PropertyPanelRational.TITLE_APPEARANCE,
                        PropertyPanelRational.ICON_APPEARANCE,
                        new SubCategoryStructureDefinition[]
                        {
                            new SubCategoryStructureDefinition(
                                null,
                                PropertyPanelRational.TITLE_BACKGROUND_APPEARANCE,
                                new PropertyStructureDefinition[]
                                {
                                    new PropertyStructureDefinition(0, "Background"),                                    
                                    new PropertyStructureDefinition(1, "Color"),
                                    new PropertyStructureDefinition(2, "Image"),
                                    new PropertyStructureDefinition(3, "Video"),
                                    new PropertyStructureDefinition(4, "BackgroundEffects"),
                                }
                            ),
                            new SubCategoryStructureDefinition(
                                1,
                                PropertyPanelRational.TITLE_ITEM_APPEARANCE,
                                new PropertyStructureDefinition[]
                                {
                                    new PropertyStructureDefinition(1, "Item shadow effect")
                                }
                            )
                        }
                    ),
					new CategoryStructureDefinition(PropertyPanelRational.POS_BEHAVIOR,
                        PropertyPanelRational.TITLE_BEHAVIOR,
                        PropertyPanelRational.ICON_BEHAVIOR,
						new SubCategoryStructureDefinition[] 
						{
                            new SubCategoryStructureDefinition(
                                null,
                                PropertyPanelRational.TITLE_ITEM_BEHAVIOR,
                                new PropertyStructureDefinition[]
                                {
                                    new PropertyStructureDefinition(3, "ShowFeedback"),                                    
                                    new PropertyStructureDefinition(4, "Background filter on maximize")
                                }
                            ),
							new SubCategoryStructureDefinition(
								1,
								PropertyPanelRational.TITLE_SOFT_MOVE,	
								new PropertyStructureDefinition[]
								{
									new PropertyStructureDefinition(0, "Allow soft move"),
									new PropertyStructureDefinition(1, "Soft move linear speed"),
									new PropertyStructureDefinition(2, "Soft move angular speed")
								}
							),
							new SubCategoryStructureDefinition(
								2,
								PropertyPanelRational.TITLE_ON_ENTER,	
								new PropertyStructureDefinition[]
								{
									new PropertyStructureDefinition(0, "Reset all asset properties"),
								}
							),
							new SubCategoryStructureDefinition(
								3,
								PropertyPanelRational.TITLE_SNAPSHOT,
								new PropertyStructureDefinition[]
								{
									new PropertyStructureDefinition(0, "CreateAssetOnSnapshotTaken")
								}
							)
						})
				};
            // The static constructor runs once before the type is first used, so this single tree
            // is shared by every instance and returned by every GetStructureDefinition call.
            s_refStructure = new PropertiesStructureDefinition(structure);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultDesignSpaceDefinitionInfos" /> class.
        /// </summary>
        /// <param name="refServicesLocator">The reference services locator.</param>
        public DefaultDesignSpaceDefinitionInfos(IIFWServicesLocator refServicesLocator)
        {
            // Stored in a protected field for subclasses; the methods in this class read the
            // locator from their composite argument instead.
            this.m_refServicesLocator = refServicesLocator;

            // Starts as an empty string rather than null, so readers get a non-null value until a
            // caller sets it.
            ConfigurationName = "";

            // All three icon sizes use the same "SpaceIcon" name.
            IconsSet = new IconsSetDefinition()
                {
                    SmallIcon = "SpaceIcon",
                    Icon = "SpaceIcon",
                    BigIcon = "SpaceIcon"
                };
        }

        /// <summary>
        /// Gets or sets the name of the configuration.
        /// </summary>
        /// <value>The name of the configuration.</value>
        public string ConfigurationName { get; set; }

        /// <summary>
        /// Gets or sets the icons set.
        /// </summary>
        /// <value>The icons set.</value>
        public IconsSetDefinition IconsSet { get; set; }

        /// <summary>
        /// Gets the virtual properties.
        /// </summary>
        /// <param name="refComposite">The reference composite.</param>
        /// <returns>List&lt;DesignPropertyDefinitionVM&gt;.</returns>
        public virtual List<DesignPropertyDefinitionVM> GetVirtualProperties(DesignCompositeDefinitionVM refComposite)
        {
            // Builds new definitions on every call, each constructed with the composite's services
            // locator, so lists from separate calls share no instances. The
            // DesignSpaceLayersPropertyDefinitionVM entries take a property name, two labels, a
            // value type, an optional editor type and optional composer info. AllowSoftMove passes
            // null for both editor and info; the two speed entries use RangePropertyEditor with a
            // range constraint of 0 to 1 and 0.05 as third value; the two enum-typed entries use
            // EnumPropertyEditor with no info.
            return new List<DesignPropertyDefinitionVM>
            {
                new DesignNamePropertyDefinitionVM(refComposite.ServicesLocator),
                new DesignBackgroundColorPropertyDefinitionVM(refComposite.ServicesLocator),
                new DesignBackgroundTypePropertyDefinitionVM(refComposite.ServicesLocator),
                new DesignBackgroundImagePropertyDefinitionVM(refComposite.ServicesLocator),
                new DesignBackgroundVideoPropertyDefinitionVM(refComposite.ServicesLocator),
				new DesignResetSpacePropertyDefinitionVM(refComposite.ServicesLocator),
                new DesignSpaceLayersPropertyDefinitionVM(refComposite.ServicesLocator,
					"AllowSoftMove",
                    "Allow soft move",
                    "Allow soft move",
                    new DesignExplicitTypeVM(typeof(bool)),
                    null,
                    null),
				new DesignSpaceLayersPropertyDefinitionVM(refComposite.ServicesLocator,
					"SoftMoveLinearSpeed",
					"Soft move linear speed",
					"Soft move linear speed",
					new DesignExplicitTypeVM(typeof(double)),
					typeof(RangePropertyEditor),
					new IFWComposerInfo(
						"SoftMoveLinearSpeed",
						"Soft move linear speed",
						"Soft move linear speed",
						null, null, null, null,
						IFWComposerResourceRole.None,
						true, false,
						new IFWComposerRangeConstraintInfo(0d, 1d, 0.05d))),
				new DesignSpaceLayersPropertyDefinitionVM(refComposite.ServicesLocator,
					"SoftMoveAngularSpeed",
					"Soft move angular speed",
					"Soft move angular speed",
					new DesignExplicitTypeVM(typeof(double)),
					typeof(RangePropertyEditor),
					new IFWComposerInfo(
						"SoftMoveAngularSpeed",
						"Soft move angular speed",
						"Soft move angular speed",
						null, null, null, null,
						IFWComposerResourceRole.None,
						true, false,
						new IFWComposerRangeConstraintInfo(0d, 1d, 0.05d))),
				new DesignSpaceLayersPropertyDefinitionVM(refComposite.ServicesLocator,
                    "BackgroundFilterOnMaximize",
					"Background filter on maximize",
					"Background filter on maximize",
					new DesignExplicitTypeVM(typeof(BackgroundItemsAppareances)),
					typeof(EnumPropertyEditor),
					null),
				new DesignSpaceLayersPropertyDefinitionVM(refComposite.ServicesLocator,
					"ItemShadow",
					"Item shadow effect",
					"Item shadow effect",
					new DesignExplicitTypeVM(typeof(IFWItemsShadow)),
					typeof(EnumPropertyEditor),
					null)
            };
        }

        /// <summary>
        /// Gets the virtual triggers.
        /// </summary>
        /// <param name="refComposite">The reference composite.</param>
        /// <returns>List&lt;DesignTriggerDefinitionVM&gt;.</returns>
        public virtual List<DesignTriggerDefinitionVM> GetVirtualTriggers(DesignCompositeDefinitionVM refComposite)
        {
            // Each call creates new trigger definitions bound to the composite's services locator;
            // three trigger kinds are offered.
            IIFWServicesLocator refServices = refComposite.ServicesLocator;

            return new List<DesignTriggerDefinitionVM>
            {
                new DesignInactivityTriggerDefinitionVM(refServices),
                new DesignUserActivityTriggerDefinitionVM(refServices),
				new DesignTimerTriggerDefinitionVM(refServices)
            };
        }

        /// <summary>
        /// Gets the virtual actions.
        /// </summary>
        /// <param name="refComposite">The reference composite.</param>
        /// <returns>List&lt;DesignActionDefinitionVM&gt;.</returns>
        public virtual List<DesignActionDefinitionVM> GetVirtualActions(DesignCompositeDefinitionVM refComposite)
        {
            // Each call creates nine new action definitions, all bound to the composite's services
            // locator.
            IIFWServicesLocator refServices = refComposite.ServicesLocator;

            return new List<DesignActionDefinitionVM>
            {
                new DesignBackwardActionDefinition(refServices),
                new DesignCallUrlActionDefinition(refServices),
                new DesignExitActionDefinition(refServices),
                new DesignFlipPresentationActionDefinition(refServices),
                new DesignForwardActionDefinition(refServices),
                new DesignGoToNextActionDefinition(refServices),
                new DesignGoToPreviousActionDefinition(refServices),
                new DesignGoToSpaceActionDefinition(refServices),
                new DesignLaunchApplicationActionDefinition(refServices)
            };
        }

        /// <summary>
        /// Gets the black listed properties.
        /// </summary>
        /// <param name="refComposite">The reference composite.</param>
        /// <returns>List&lt;BlacklistedItemDefinition&gt;.</returns>
        public virtual List<BlacklistedItemDefinition> GetBlackListedProperties(DesignCompositeDefinitionVM refComposite)
        {
            // Returns null rather than an empty list, so a caller must test for null before
            // iterating; subclasses may override to return entries.
            return null;
        }

        /// <summary>
        /// Gets the black listed triggers.
        /// </summary>
        /// <param name="refComposite">The reference composite.</param>
        /// <returns>List&lt;BlacklistedItemDefinition&gt;.</returns>
        public virtual List<BlacklistedItemDefinition> GetBlackListedTriggers(DesignCompositeDefinitionVM refComposite)
        {
            // Same null result as GetBlackListedProperties, here for triggers.
            return null;
        }

        /// <summary>
        /// Gets the black listed actions.
        /// </summary>
        /// <param name="refComposite">The reference composite.</param>
        /// <returns>List&lt;BlacklistedItemDefinition&gt;.</returns>
        public virtual List<BlacklistedItemDefinition> GetBlackListedActions(DesignCompositeDefinitionVM refComposite)
        {
            // Same null result as GetBlackListedProperties, here for actions.
            return null;
        }

        /// <summary>
        /// Gets the edition impactor.
        /// </summary>
        /// <returns>IPropertiesViewImpactor.</returns>
        public virtual IPropertiesViewImpactor GetEditionImpactor()
        {
            // A new impactor is created on every call; none is cached on the instance.
            return new SpacePropertiesViewImpactor();
        }

        /// <summary>
        /// Gets the structure definition.
        /// </summary>
        /// <returns>PropertiesStructureDefinition.</returns>
        public virtual PropertiesStructureDefinition GetStructureDefinition()
        {
            // Returns the shared static tree itself, not a copy, so a change made through it is
            // seen by every instance.
            return s_refStructure;
        }

        /// <summary>
        /// Gets the properties section editor.
        /// </summary>
        /// <returns>IPropertiesSectionEditor.</returns>
        public virtual IPropertiesSectionEditor GetPropertiesSectionEditor()
        {
            // No section editor is supplied by this class; the method is virtual so a subclass can
            // provide one.
            return null;
        }

        /// <summary>
        /// Gets the properties quick access editor.
        /// </summary>
        /// <returns>IPropertiesSectionEditor.</returns>
        public virtual IPropertiesSectionEditor GetPropertiesQuickAccessEditor()
        {
            // No quick-access editor is supplied by this class; a subclass can override to provide
            // one.
            return null;
        }

        /// <summary>
        /// Gets the default name of the new trigger.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetDefaultNewTriggerName()
        {
            // A fixed label is returned; this method is not virtual, so subclasses cannot change
            // it by override.
            return "Is tapped";
        }

        /// <summary>
        /// Gets the pop up menu.
        /// </summary>
		/// <param name="refComposite">The reference composite.</param>
        /// <returns>List&lt;PopUpMenuItemInfos&gt;.</returns>
        public virtual List<PopUpMenuItemInfos> GetPopUpMenu(CompositeModel refComposite)
        {
			// Items are appended in the order below, and each carries its own IndexInMenu value.
			var refInfos = new List<PopUpMenuItemInfos>();

			IIFWServicesLocator refServicesLocator = refComposite.ServicesLocator;

			// All three services are resolved before any item is built; the copy-paste and
			// copy-painter results are used below without null checks.
			var refExtensionCommandService = refServicesLocator.Resolve<IExtensionCommandService>();
			var refCopyPainterService = refServicesLocator.Resolve<ICopyPainterService>();
			var refCopyPasteService = refServicesLocator.Resolve<ICopyPasteService>();

			// Both providers are looked up by key from the pop-up menu service and either may be
			// null; the Insert group is considered only when at least one exists.
			var refItemsProvider = refComposite.ServicesLocator.Resolve<IPopUpMenuService>().RetrieveItemsProviderDelegate("InsertAsset");
			var refCollectionProvider = refComposite.ServicesLocator.Resolve<IPopUpMenuService>().RetrieveItemsProviderDelegate("InsertCollection");
			
			if (refItemsProvider != null || refCollectionProvider != null)
			{
				// -----------
				// INSERT
				// -----------
				var insert = new PopUpMenuItemInfos
				{
					Header = "Insert",
					IndexInMenu = 0
				};

				// ---------------
				// INSERT / ASSETS
				// ---------------
				if (refItemsProvider != null)
				{
					// The provider is called with null as its argument; a null or empty result
					// adds no Assets submenu.
					List<PopUpMenuItemInfos> itemsAssetsList = refItemsProvider(null);
					if (itemsAssetsList != null && itemsAssetsList.Count > 0)
					{
						var assets = new PopUpMenuItemInfos
						{
							Header = "Assets",
							IndexInMenu = 0
						};

						// Provided items are added under the Assets header in the order the
						// provider returned them.
						foreach (PopUpMenuItemInfos assetItem in itemsAssetsList)
						{
							assets.Items.Add(assetItem);
						}

						insert.Items.Add(assets);
					}
				}

				// ---------------
				// INSERT / COLLECTIONS
				// ---------------
				if (refCollectionProvider != null)
				{
					// As for assets, the provider gets null and a null or empty result adds no
					// Collections submenu; Collections takes index 1 inside Insert, after Assets
					// at 0.
					List<PopUpMenuItemInfos> itemsCollectionList = refCollectionProvider(null);
					if (itemsCollectionList != null && itemsCollectionList.Count > 0)
					{
						var collections = new PopUpMenuItemInfos
						{
							Header = "Collections",
							IndexInMenu = 1
						};

						// Provided items are added under the Collections header in the order
						// received.
						foreach (PopUpMenuItemInfos assetItem in itemsCollectionList)
						{
							collections.Items.Add(assetItem);
						}

						insert.Items.Add(collections);
					}
				}

				// ---------
				// ADD INSERT
				// ---------
				if (insert.Items.Count > 0)
				{
					// Insert and its separator are added only when a submenu received items.
					// Example: the assets provider returns three items and the collections
					// provider an empty list, so Insert holds one Assets child with three entries,
					// and the separator follows at index 1.
					refInfos.Add(insert);
					refInfos.Add(new PopUpMenuItemInfos
					{
						IsSeparator = true,
						IndexInMenu = 1
					});
				}
			}

			// The clipboard items bind Ctrl+X, Ctrl+C, Ctrl+V and Ctrl+D to the copy-paste
			// service's Cut, Copy, Paste and Duplicate commands at positions 2 to 5; they are
			// added whether or not Insert was.
			refInfos.Add(new PopUpMenuItemInfos
			{
				Header = "Cut",
				InputKey = System.Windows.Input.Key.X,
				InputModifierKeys = System.Windows.Input.ModifierKeys.Control,
				IndexInMenu = 2,
				Commands = { refCopyPasteService.Cut }
			});

			refInfos.Add(new PopUpMenuItemInfos
			{
				Header = "Copy",
				InputKey = System.Windows.Input.Key.C,
				InputModifierKeys = System.Windows.Input.ModifierKeys.Control,
				IndexInMenu = 3,
				Commands = { refCopyPasteService.Copy }
			});

			refInfos.Add(new PopUpMenuItemInfos
			{
				Header = "Paste",
				InputKey = System.Windows.Input.Key.V,
				InputModifierKeys = System.Windows.Input.ModifierKeys.Control,
				IndexInMenu = 4,
				Commands = { refCopyPasteService.Paste }
			});

			refInfos.Add(new PopUpMenuItemInfos
			{
				Header = "Duplicate",
				InputKey = System.Windows.Input.Key.D,
				InputModifierKeys = System.Windows.Input.ModifierKeys.Control,
				IndexInMenu = 5,
				Commands = { refCopyPasteService.Duplicate }
			});

			// Separator between the clipboard group and Delete.
			refInfos.Add(new PopUpMenuItemInfos
			{
				IsSeparator = true,
				IndexInMenu = 6
			});

			// Delete takes the bare Delete key, with ModifierKeys.None, and uses the copy-paste
			// service's Delete command.
			refInfos.Add(new PopUpMenuItemInfos
			{
				Header = "Delete",
				InputKey = System.Windows.Input.Key.Delete,
				InputModifierKeys = System.Windows.Input.ModifierKeys.None,
				IndexInMenu = 7,
				Commands = { refCopyPasteService.Delete }
			});

			// Separator before the select-all group.
			refInfos.Add(new PopUpMenuItemInfos
			{
				IsSeparator = true,
				IndexInMenu = 9
			});

			// Select all binds Ctrl+A to the copy-paste service's SelectAll command.
			refInfos.Add(new PopUpMenuItemInfos
			{
				Header = "Select all",
				IndexInMenu = 10,
				InputKey = System.Windows.Input.Key.A,
				InputModifierKeys = System.Windows.Input.ModifierKeys.Control,
				Commands = { refCopyPasteService.SelectAll }
			});

			// Separator before the property copy-paste group.
			refInfos.Add(new PopUpMenuItemInfos
			{
				IsSeparator = true,
				IndexInMenu = 11
			});

			// Adding Shift to Ctrl+C and Ctrl+V keeps property copy-paste on different shortcuts
			// from the plain clipboard items; both pass the composite model as CommandParameter.
			refInfos.Add(new PopUpMenuItemInfos
			{
				Header = "Copy properties",
				InputKey = System.Windows.Input.Key.C,
				InputModifierKeys = System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift,
				IndexInMenu = 12,
				Commands = { refCopyPainterService.CopyProperties },
				CommandParameter = refComposite
			});

			// Paste properties mirrors Copy properties, using the copy-painter service's
			// PasteProperties command with the composite model as parameter.
			refInfos.Add(new PopUpMenuItemInfos
			{
				Header = "Paste properties",
				InputKey = System.Windows.Input.Key.V,
				InputModifierKeys = System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift,
				IndexInMenu = 13,
				Commands = { refCopyPainterService.PasteProperties },
                CommandParameter = refComposite
			});

			// Separator before the background items.
			refInfos.Add(new PopUpMenuItemInfos
			{
				IsSeparator = true,
				IndexInMenu = 14
			});

			// Uses this instance's lazily created command; the composite model is set as
			// CommandParameter on the menu item.
			refInfos.Add(new PopUpMenuItemInfos
			{
				Header = "Set image background",
				IndexInMenu = 15,
				Commands = { SetImageBackgroundCommand },
				CommandParameter = refComposite
			});

			// Same pattern as the image item, using the video background command.
			refInfos.Add(new PopUpMenuItemInfos
			{
				Header = "Set video background",
				IndexInMenu = 16,
				Commands = { SetVideoBackgroundCommand },
				CommandParameter = refComposite
			});

			// Separator before Show properties.
			refInfos.Add(new PopUpMenuItemInfos
			{
				IsSeparator = true,
				IndexInMenu = 17
			});

			// This item has no command in its Commands collection; UseShortcutAsCommand is set
			// with F4 as its key instead.
			refInfos.Add(new PopUpMenuItemInfos
			{
				Header = "Show properties",
				InputKey = System.Windows.Input.Key.F4,
				InputModifierKeys = System.Windows.Input.ModifierKeys.None,
				IndexInMenu = 18,
				UseShortcutAsCommand = true
			});

			// Separator before the trigger item.
			refInfos.Add(new PopUpMenuItemInfos
			{
				IsSeparator = true,
				IndexInMenu = 19
			});

			// Add a trigger is built first and appended last, after its command is looked up.
			var addTrigger = new PopUpMenuItemInfos
			{
				Header = "Add a trigger",
				IndexInMenu = 20
			};

			// The command is fetched by the "TRIGGERS_WINDOW" key from the extension command
			// service.
			var command = refExtensionCommandService.GetCommand("TRIGGERS_WINDOW");
			if (command != null)
			{
				// When no command is registered under that key, the item is still added but
				// carries no command.
				addTrigger.Commands.Add(command);
			}

			refInfos.Add(addTrigger);
			
            // The list is newly built on each call, so callers may modify it without affecting
            // later menus.
            return refInfos;
        }

        /// <summary>
        /// Gets the double clicked on scene action.
        /// </summary>
        /// <returns>IFWDelegateCommand.</returns>
        public virtual IFWDelegateCommand GetDoubleClickedOnSceneAction()
        {
            // No double-click action is supplied here; the method is virtual so a subclass can
            // return one.
            return null;
        }

		/// <summary>
		/// The m reference set image background command
		/// </summary>
		private IFWDelegateCommand m_refSetImageBackgroundCommand;

		/// <summary>
		/// Gets the set image background command.
		/// </summary>
		public IFWDelegateCommand SetImageBackgroundCommand
		{
			get
			{
				// Created on first access and then reused, so every menu built by this instance
				// holds the same command object.
				if (m_refSetImageBackgroundCommand == null)
				{
					m_refSetImageBackgroundCommand = new IFWDelegateCommand(ExecuteSetImageBackgroundCommand);
				}

				return m_refSetImageBackgroundCommand;
			}
		}

		/// <summary>
		/// Executes set image background command.
		/// </summary>
		/// <param name="param">The parameter.</param>
		private void ExecuteSetImageBackgroundCommand(object param)
		{
			// The handler expects the menu item itself as its parameter and returns without action
			// for any other value, including null.
			PopUpMenuItemInfos refMenu = param as PopUpMenuItemInfos;
            if (refMenu == null)
            {
                return;
            }

            // Work proceeds only when the item's CommandParameter is a ScreenVM that has a
            // services locator; otherwise nothing happens.
            ScreenVM refSpace = refMenu.CommandParameter as ScreenVM;
            if (refSpace != null && refSpace.ServicesLocator != null)
            {
				// The composite is obtained under the "DDSpInf_SEIBCmd" key, and the same key is
				// passed to RemoveReference below, pairing this acquisition with its release.
				DesignLocalCompositeVM refComposite = refSpace.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refSpace.Model, "DDSpInf_SEIBCmd");

                if (refComposite != null)
                {
					// "Image" is the same property name listed in the background sub-category of
					// the structure tree.
					DesignPropertyVM refProperty = refComposite.GetProperty("Image");
                    if (refProperty != null)
                    {
                        // The direct cast requires the Image property's definition to be a
                        // DesignBackgroundImagePropertyDefinitionVM, else InvalidCastException is
                        // thrown; the as-conversion gives null when the created editor is not a
                        // SpaceBackgroundAssetPropertyEditor.
                        SpaceBackgroundAssetPropertyEditor editor = ((DesignBackgroundImagePropertyDefinitionVM)refProperty.Definition).CreatePropertyEditor(refProperty)
                                                                        as SpaceBackgroundAssetPropertyEditor;

                        // The editor built for this property is handed to the contextual source
                        // editor dialog.
                        ContextualSourceEditorDialog.Open(editor);
                    }
                }

                // The reference taken under the handler's key is released after the dialog call
                // returns, whether or not an Image property was found.
                if (refComposite != null) refComposite.RemoveReference("DDSpInf_SEIBCmd");                
            }
		}

		/// <summary>
		/// The m reference set video background command
		/// </summary>
		private IFWDelegateCommand m_refSetVideoBackgroundCommand;

		/// <summary>
		/// Gets the set video background command.
		/// </summary>
		public IFWDelegateCommand SetVideoBackgroundCommand
		{
			get
			{
				// Created on first access and then reused, like the image background command.
				if (m_refSetVideoBackgroundCommand == null)
				{
					m_refSetVideoBackgroundCommand = new IFWDelegateCommand(ExecuteSetVideoBackgroundCommand);
				}

				return m_refSetVideoBackgroundCommand;
			}
		}

		/// <summary>
		/// Executes set video background command.
		/// </summary>
		/// <param name="param">The parameter.</param>
		private void ExecuteSetVideoBackgroundCommand(object param)
		{
			// Same guard as the image handler: anything other than a menu item ends the call.
			PopUpMenuItemInfos refMenu = param as PopUpMenuItemInfos;
            if (refMenu == null)
            {
                return;
            }

            // Work proceeds only for a ScreenVM parameter that has a services locator.
            ScreenVM refSpace = refMenu.CommandParameter as ScreenVM;
            if (refSpace != null && refSpace.ServicesLocator != null)
            {
				// Uses its own key, "DDSpInf_SEVBCmd", which is released with RemoveReference
				// below.
				DesignLocalCompositeVM refComposite = refSpace.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refSpace.Model, "DDSpInf_SEVBCmd");

                if (refComposite != null)
                {
					// "Video" matches the property name in the background sub-category of the
					// structure tree.
					DesignPropertyVM refProperty = refComposite.GetProperty("Video");
                    if (refProperty != null)
                    {
                        // The direct cast requires a DesignBackgroundVideoPropertyDefinitionVM
                        // definition and throws for any other type; the as-conversion yields null
                        // for a different editor type.
                        SpaceBackgroundAssetPropertyEditor editor = ((DesignBackgroundVideoPropertyDefinitionVM)refProperty.Definition).CreatePropertyEditor(refProperty)
                                                                        as SpaceBackgroundAssetPropertyEditor;

                        ContextualSourceEditorDialog.Open(editor);
                    }
                }

                // Releases the reference taken under the video key once the dialog call has
                // returned, even when no Video property was found.
                if (refComposite != null) refComposite.RemoveReference("DDSpInf_SEVBCmd");
            }
		}
    }
}

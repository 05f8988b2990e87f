/*
 * Supplies design-time behaviour for asset visuals in the composer. A static constructor builds
 * one shared property-panel layout: an appearance category and a tools category, each holding
 * subcategories of named properties. A "change content" command acts on the single selected local
 * asset whose model exposes a "DomainComponent/Source" property, and opens a contextual source
 * editor for that property. The same command backs a context-menu entry and the double-click
 * action on the scene. Resolved view models are taken under a string tag with AddReference or a
 * resolve call, and released with RemoveReference under the same tag. The generic subclasses pick
 * the icons set and properties editors by creating their type arguments with new().
 */
using System.Collections.Generic;
using System.Linq;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Interfaces.Editors;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Controls;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace InteractivityPanel.Plugin.Composer.DesignInfos.Infos
{
	/// <summary>
	/// Base design infos for assets: it adds the property layout, the change-content command and
	/// the set-as-background checks to the containable visual infos it derives from.
	/// </summary>
	public class DefaultDesignAssetDefinitionInfos : DefaultDesignContainableVisualDefinitionInfos
	{

        #region Static/Semi-abstract members

        /// <summary>
        /// Built once by the static constructor and handed to every instance, including instances
        /// of the generic subclasses.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;

        #endregion

        #region SellaNex.Composer.Controls.Infos.DesignHmiResourceLocalAssetDescriptorInfos

        /// <summary>
        /// The numeric first argument of each subcategory and property entry is passed through
        /// unchanged. These numbers are not in list order: the effects subcategory (20) comes
        /// before controls (10). They also repeat across subcategories, for example 101 and 102 in
        /// both controls subcategories. The tools export subcategory passes null instead of a
        /// number.
        /// </summary>
        static DefaultDesignAssetDefinitionInfos()
		{
            // CATEGORIES DEFINITION
            CategoryStructureDefinition[] arrCategoriesInfos = new CategoryStructureDefinition[] 
            {
                new CategoryStructureDefinition(    PropertyPanelRational.POS_APPEARANCE, 
                                     PropertyPanelRational.TITLE_APPEARANCE,
                                     PropertyPanelRational.ICON_APPEARANCE, 
                                    new SubCategoryStructureDefinition[] {

                    new SubCategoryStructureDefinition( 0, PropertyPanelRational.TITLE_CONTENT,
                                                        new PropertyStructureDefinition[]{ 
                                                        new PropertyStructureDefinition(0, "Source") }
                                                       ),

                    new SubCategoryStructureDefinition( 20, PropertyPanelRational.TITLE_EFFECTS,
                                                        new PropertyStructureDefinition[]{ 
                                                        new PropertyStructureDefinition(1, "Opacity"),
                                                        new PropertyStructureDefinition(2, "Effects")
                                                        }
                                                       ),

                    new SubCategoryStructureDefinition( 10, PropertyPanelRational.TITLE_CONTROLS,
                                                        new PropertyStructureDefinition[]{ 
                                                        new PropertyStructureDefinition(100, "ShowControls" ),
                                                        new PropertyStructureDefinition(101, "ShowPositionTrackingBar" ),
                                                        new PropertyStructureDefinition(102, "ShowVolumeController" )
                                                        }
                                                       ),

                    new SubCategoryStructureDefinition( 11, PropertyPanelRational.TITLE_CONTROLS_CONTROLS_STYLE,
                                                        new PropertyStructureDefinition[]{ 
                                                        new PropertyStructureDefinition(101, "UseExperienceStyle" + StylablePropertyType.Control),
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
                                                        new PropertyStructureDefinition(119, "ResetButtonIcon")
                                                        }
                                                       ),

                    new SubCategoryStructureDefinition( 12, PropertyPanelRational.TITLE_TITLE,
                                                        new PropertyStructureDefinition[]{ 
                                                        new PropertyStructureDefinition(0, "ShowTitle"),
                                                        new PropertyStructureDefinition(1, "TextColor"),
                                                        new PropertyStructureDefinition(2, "Title")
                                                        }
                                                       ),

                    new SubCategoryStructureDefinition( 13, PropertyPanelRational.TITLE_TITLE_TITLE_STYLE,
                                                        new PropertyStructureDefinition[]{ 
                                                        new PropertyStructureDefinition(0, "TitleFillColor"),
                                                        new PropertyStructureDefinition(1, "TitleOutlineColor"),
                                                        new PropertyStructureDefinition(2, "TitleRadius"),
                                                        new PropertyStructureDefinition(3, "TitleFlat")
                                                        }
                                                       )

                                                        }),


                new CategoryStructureDefinition(    PropertyPanelRational.POS_TOOLS,
                                                    PropertyPanelRational.TITLE_TOOLS,
                                                    PropertyPanelRational.ICON_TOOLS,    
													new SubCategoryStructureDefinition[] {
                    			  					    new SubCategoryStructureDefinition( null, PropertyPanelRational.TITLE_TOOLS_EXPORT_TOOL,
                                                        new PropertyStructureDefinition[]{ 
                                                        new PropertyStructureDefinition(0, "ShowExportButton")
                                                        }
                                                       ),
                                                       
                                                       new SubCategoryStructureDefinition( 20, PropertyPanelRational.TITLE_TOOLS_BUTTONS_STYLE,
                                                        new PropertyStructureDefinition[]{ 
                                                        new PropertyStructureDefinition(0, "UseExperienceStyle" + StylablePropertyType.Tool),
                                                        new PropertyStructureDefinition(1, "ToolButtonsFillColor"),
                                                        new PropertyStructureDefinition(2, "ToolButtonsOutlineColor"),
                                                        new PropertyStructureDefinition(3, "ToolButtonsPressedColor"),
                                                        new PropertyStructureDefinition(4, "ToolButtonsActivatedColor"),
                                                        new PropertyStructureDefinition(5, "ToolButtonsRadius"),
                                                        new PropertyStructureDefinition(6, "ToolButtonsFlat"),
                                                        new PropertyStructureDefinition(7, "ToolButtonsShadow"),
                                                        new PropertyStructureDefinition(8, "ExportButtonIcon"),
                                                        new PropertyStructureDefinition(9, "ExportButtonIconSelected"),
                                                        new PropertyStructureDefinition(10, "DrawingToolsIcon"),
                                                        new PropertyStructureDefinition(11, "DrawingToolsIconActivated")
                                                        }
                                                     )
                                                    })
            };

            // Wraps both categories into the single shared structure that GetStructureDefinition
            // returns.
            s_refStructure = new PropertiesStructureDefinition(arrCategoriesInfos);
        }

		/// <summary>
		/// Leaves IconsSet as the base constructor sets it.
		/// </summary>
		public DefaultDesignAssetDefinitionInfos(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
		{
		}

        /// <summary>
        /// Assigns the given icons set after the base constructor has run; the generic subclasses
        /// use this overload with a freshly created definition.
        /// </summary>
        public DefaultDesignAssetDefinitionInfos(IIFWServicesLocator refServicesLocator, IconsSetDefinition refDefinition) 
            : base(refServicesLocator)
        {
            this.IconsSet = refDefinition;
        }

        /// <summary>
        /// Every caller gets the same static instance, so any change made to it through one caller
        /// is seen by all instances.
        /// </summary>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

		
        /// <summary>
        /// Null here means this class offers no properties section editor;
        /// DefaultDesignAssetVisualsInfos&lt;T, U&gt; overrides it to create one when asked.
        /// </summary>
        public override IPropertiesSectionEditor GetPropertiesSectionEditor()
		{
            return null;
		}

        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            return base.GetEditionImpactor();
        }

        #endregion

        #region IDesignInfos

        /// <summary>
        /// Starts from the base menu and, only for AssetModel composites, appends a change-content
        /// entry and a separator. This happens only when the composite's design definition lists a
        /// DesignDotNetChangeContentActionDefinition action.
        /// </summary>
        public override List<PopUpMenuItemInfos> GetPopUpMenu(CompositeModel refComposite)
        {
            List<PopUpMenuItemInfos> result = base.GetPopUpMenu(refComposite);
            if (refComposite is AssetModel)
            {
                // Resolving the design composite takes a reference under this tag; the matching
                // RemoveReference below runs whether or not menu items were added.
                DesignLocalCompositeVM designComposite = refComposite.ServicesLocator.Resolve<IDesignCompositeManager>()
                                                                                      .GetDesignComposite(refComposite, "DDAVInf_GPUpM");
                if (designComposite != null)
                {
                    if (designComposite.Definition != null && designComposite.Definition.Actions != null)
                    {
                        // Only the first matching action is used; its Name becomes the menu
                        // header.
                        DesignActionDefinitionVM changeContentAction = designComposite.Definition.Actions.FirstOrDefault(
                            action => action is DesignDotNetChangeContentActionDefinition);
                        if (changeContentAction != null)
                        {
                            PopUpMenuItemInfos changeContentItem = new PopUpMenuItemInfos();
                            changeContentItem.Header = changeContentAction.Name;
                            // Index 18 places the entry and index 20 places the separator right
                            // after it, so the entry is closed off from whatever the base menu
                            // puts at higher indexes.
                            changeContentItem.IndexInMenu = 18;
                            changeContentItem.Commands.Add(this.ChangeContentCommand);
                            // The composite is passed as the command parameter, but the command's
                            // handlers ignore it and read the current selection instead.
                            changeContentItem.CommandParameter = refComposite;
                            result.Add(changeContentItem);
                            PopUpMenuItemInfos endOfBlockCharm = new PopUpMenuItemInfos();
                            endOfBlockCharm.IsSeparator = true;
                            endOfBlockCharm.IndexInMenu = 20;
                            result.Add(endOfBlockCharm);
                        }
                    }
                    // Releases the reference taken by GetDesignComposite with the same tag;
                    // skipping it would leave the design composite referenced.
                    designComposite.RemoveReference("DDAVInf_GPUpM");
                }
            }
            return result;
        }

		/// <summary>
		/// Double-clicking an asset runs the same command as the menu entry, so both use the same
		/// can-execute rule.
		/// </summary>
		public override IFWDelegateCommand GetDoubleClickedOnSceneAction()
		{
			return this.ChangeContentCommand;
		}

	
        #endregion

        #region Commands

		/// <summary>
		/// Created lazily on first access and then cached, so each instance hands out one command
		/// object bound to its own handlers.
		/// </summary>
		public IFWDelegateCommand ChangeContentCommand
        {
			get
			{
				if (m_refChangeContentCommand == null)
				{
					m_refChangeContentCommand = new IFWDelegateCommand(this.ExecuteChangeContentCommand, this.CanExecuteChangeContentCommand);
				}
				return m_refChangeContentCommand;
			}
		}

        /// <summary>
        /// Returns true only when the selection holds exactly one DesignLocalAssetVM and that view
        /// model yields a property for "DomainComponent/Source". OfType filters the selection, so
        /// items of other types do not count: one asset plus any number of non-asset items still
        /// passes. The param argument is not used.
        /// </summary>
        protected virtual bool CanExecuteChangeContentCommand(object param)
        {
            if (m_refServicesLocator != null)
            {
                ISelectionService iSelectionService = m_refServicesLocator.Resolve<ISelectionService>();
                List<DesignLocalAssetVM> listOfDesignCompositeVMs = iSelectionService.Selection.OfType<DesignLocalAssetVM>().ToList();

                if (listOfDesignCompositeVMs != null && listOfDesignCompositeVMs.Count == 1)
                {
                    DesignLocalAssetVM designCompositeVM = listOfDesignCompositeVMs.First();
                    // The lookup takes a reference under this tag, so it is released before
                    // returning true; on null there is nothing to release.
                    DesignPropertyVM designPropertyVM = designCompositeVM.GetPropertyForBindingPath("DomainComponent/Source", "DDAD_CECCC");
                    if (designPropertyVM != null)
                    {
                        designPropertyVM.RemoveReference("DDAD_CECCC");
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Runs the same selection and property checks again rather than trusting an earlier
        /// can-execute result, because the selection may have changed in between.
        /// </summary>
        protected virtual void ExecuteChangeContentCommand(object param)
        {
            if (m_refServicesLocator != null)
            {
                ISelectionService iSelectionService = m_refServicesLocator.Resolve<ISelectionService>();
                List<DesignLocalAssetVM> listOfDesignCompositeVMs = iSelectionService.Selection.OfType<DesignLocalAssetVM>().ToList();

		        if (listOfDesignCompositeVMs != null && listOfDesignCompositeVMs.Count == 1)
		        {
			        DesignLocalAssetVM designCompositeVM = listOfDesignCompositeVMs.First();
					DesignPropertyVM designPropertyVM = designCompositeVM.GetPropertyForBindingPath("DomainComponent/Source", "DDAD_ECCC");
					if (designPropertyVM != null)
					{
                        // Builds the editor from the property's own definition. It is referenced
                        // under its own tag only while ContextualSourceEditorDialog.Open runs, and
                        // released once Open returns. The property's reference is then released
                        // last.
                        SourcePropertyEditor editor = (designPropertyVM.Definition as DesignPropertyDefinitionVM).CreatePropertyEditor(designPropertyVM) as SourcePropertyEditor;
                        editor.AddReference("DDAV_ECCC");
			            ContextualSourceEditorDialog.Open(editor);
			            editor.RemoveReference("DDAV_ECCC");
						designPropertyVM.RemoveReference("DDAD_ECCC");
					}
		        }
            }
		}

        /// <summary>
        /// Besides answering, this records the selected composite, its enclosing space and its
        /// source resource in the public fields below. A field is only overwritten on the paths
        /// that reach its assignment. For example, with no single selected asset the method returns
        /// false and all three fields keep their earlier values.
        /// </summary>
        protected bool CanExecuteSetAsBackgroundCommand(object param)
        {
            if (m_refServicesLocator != null)
            {
                ISelectionService iSelectionService = m_refServicesLocator.Resolve<ISelectionService>();
                List<DesignLocalAssetVM> listOfDesignCompositeVMs = iSelectionService.Selection.OfType<DesignLocalAssetVM>().ToList();

                if (listOfDesignCompositeVMs != null && listOfDesignCompositeVMs.Count == 1)
                {
                    DesignLocalAssetVM designCompositeVM = listOfDesignCompositeVMs.First();
                    m_refCompositeModel = designCompositeVM.Model;
                    if (m_refCompositeModel != null)
                    {
                        // Find the parent space
                        m_refSpaceModel = this.GetParentSpaceModel(m_refCompositeModel);

                        // Takes the first model property named exactly "Source"; only a value of
                        // type ResourcePropertyValueModel makes the command available, and its
                        // Resource is kept.
                        PropertyModel sourceProperty = m_refCompositeModel.Properties.Where(property => property.Name == "Source")
                                                                                       .FirstOrDefault();
                        if (sourceProperty != null && sourceProperty.Value is ResourcePropertyValueModel)
                        {
                            m_refResourceModel = (sourceProperty.Value as ResourcePropertyValueModel).Resource;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Walks up the Parent chain recursively and returns the first SpaceModel, the model itself
        /// included. A null model yields null. A parent that is not an AbstractModel also ends the
        /// walk with null, because of the as cast.
        /// </summary>
        private SpaceModel GetParentSpaceModel(AbstractModel refModel)
        {
            if (refModel is SpaceModel)
            {
                return (SpaceModel)refModel;
            }
            else if (refModel != null)
            {
                return this.GetParentSpaceModel(refModel.Parent as AbstractModel);
            }
            return null;
        }
        #endregion

        #region Datas
        /// <summary>
        /// Backing field for the lazily created ChangeContentCommand.
        /// </summary>
        private IFWDelegateCommand m_refChangeContentCommand;
        /// <summary>
        /// Set by CanExecuteSetAsBackgroundCommand to the model of the single selected asset.
        /// </summary>
        public CompositeModel m_refCompositeModel;
        /// <summary>
        /// Resource read from the selected composite's "Source" property during the
        /// set-as-background check.
        /// </summary>
        public ResourceModel m_refResourceModel;
        /// <summary>
        /// Nearest enclosing SpaceModel of the selected composite; it can be null when no ancestor
        /// is a space.
        /// </summary>
        public SpaceModel m_refSpaceModel;
        #endregion

	}

	/// <summary>
	/// Binds the icons set through the type argument: each instance gets its own new T() passed to
	/// the base constructor.
	/// </summary>
	public class DefaultDesignAssetVisualsInfos<T> : DefaultDesignAssetDefinitionInfos where T : IconsSetDefinition, new()
	{
		public DefaultDesignAssetVisualsInfos(IIFWServicesLocator refServicesLocator) : base(refServicesLocator, new T())
		{
		}
	}

	/// <summary>
	/// T is the properties section editor type and U the icons set type; both are created with
	/// their parameterless constructors.
	/// </summary>
	public class DefaultDesignAssetVisualsInfos<T, U> : DefaultDesignAssetDefinitionInfos where T : IPropertiesSectionEditor, new() where U : IconsSetDefinition, new()
	{
		/// <summary>
		/// Chooses whether GetPropertiesSectionEditor creates a T or returns null like the base
		/// class.
		/// </summary>
		protected bool	m_bUseTypeSection	= false;

		/// <summary>
		/// The flag defaults to false, so callers that omit it get no section editor.
		/// </summary>
		public DefaultDesignAssetVisualsInfos(IIFWServicesLocator refServicesLocator, bool bUseTypeSection = false) : base (refServicesLocator, new U())
		{
			m_bUseTypeSection = bUseTypeSection;
		}

		/// <summary>
		/// Creates a new editor on every call instead of caching one. When the editor implements
		/// IIFWServicesClient, it receives this instance's services locator before it is returned.
		/// </summary>
		public override IPropertiesSectionEditor GetPropertiesSectionEditor()
		{
			if (m_bUseTypeSection)
			{
				T instance = new T();
				if (instance is IIFWServicesClient)
				{
					(instance as IIFWServicesClient).ServicesLocator = m_refServicesLocator;
				}
				return instance;
			}

			return null;
		}
	}

	/// <summary>
	/// Adds a quick-access editor of type V on top of the section editor and icons set chosen by T
	/// and U.
	/// </summary>
	public class DefaultDesignAssetVisualsInfos<T, U, V> : DefaultDesignAssetVisualsInfos<T, U> where T : IPropertiesSectionEditor, new() where U : IconsSetDefinition, new() where V : IPropertiesSectionEditor, new()
	{
		public DefaultDesignAssetVisualsInfos(IIFWServicesLocator refServicesLocator, bool bUseTypeSection = false) : base (refServicesLocator, bUseTypeSection)
		{
		}


		/// <summary>
		/// Unlike the section editor, this does not depend on the bUseTypeSection flag: a fresh V
		/// is created on every call and receives the services locator when it implements
		/// IIFWServicesClient.
		/// </summary>
		public override IPropertiesSectionEditor GetPropertiesQuickAccessEditor()
		{
			V refInstance = new V();
			if (refInstance is IIFWServicesClient)
			{
				(refInstance as IIFWServicesClient).ServicesLocator = m_refServicesLocator;
			}
			return refInstance;
		}
	}
}

/*
 * Design-time view model for the Static variant of the Pinboard container. It exposes Width and
 * Height as hand-made model properties and drops them from the generated properties. It replaces
 * seven generated pinboard methods with custom action definitions and lists those same method
 * names as ignored. When attached to a definition, it seeds two minimized-image properties with a
 * default asset. It also serves one property-panel layout, built once in the static constructor.
 * The custom list and the ignored list in each pair must name the same members.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extension.DotNet.Actions;
using SellaNex.Composer.Extension.DotNet.Editors;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace SellaNex.Composer.Extension.DotNet
{
	[DesignPartContainerDefinition(Container = "Pinboard/Static")]
	public class DesignStaticScatterViewVM : Extensibility.DesignPartContainerDefinitionVM
    {
		#region Fields

		/// <summary>
		/// Static, so all instances share the layout built in the static constructor.
		/// </summary>
		protected static PropertiesStructureDefinition s_refStructure;

		#endregion

        #region Properties
        public override string Name
        {
            get { return "Static"; }
        }

        public override string Description
        {
            get { return ""; }
        }
        #endregion

        #region Constructor
        public DesignStaticScatterViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            this.IconsSet = new IconsSetDefinition()
            {
                Name = "Pinboard",
                SmallIcon = "IFWScatterViewStaticIcon",
                SmallIconOver = "IFWScatterViewStaticIconSelected",
                BigIcon = "IFWScatterViewStaticIcon",
                BigIconOver = "IFWScatterViewStaticIconSelected",
                Icon = "IFWScatterViewStaticIcon",
                IconOver = "IFWScatterViewStaticIconSelected"
            };
        }
        #endregion

		#region Overrides

		public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
		{
			// Unlike the action list, this one starts empty rather than from the base list. Only
			// Width and Height are returned.
			List<DesignPropertyDefinitionVM> l_lstList = new List<DesignPropertyDefinitionVM>();

			// Size
			l_lstList.Add(new DesignModelPropertyDefinitionVM(this.ServicesLocator, this.Part, refCompositeDefinition.GetWrapperPropertyInfos(this.Part, "Width")));
			l_lstList.Add(new DesignModelPropertyDefinitionVM(this.ServicesLocator, this.Part, refCompositeDefinition.GetWrapperPropertyInfos(this.Part, "Height")));

			return l_lstList;
		}

		public override List<DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
		{
			// Custom actions are appended after whatever the base declares.
			List<DesignActionDefinitionVM> l_lstList = base.DeclareCustomAction(refCompositeDefinition);

			l_lstList.Add(new AnimatedMoveToActionDefinition(this.ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(this.Part, "AnimatedMoveTo")));

			// Wrapper method names differ from the action class names here. RotateTo backs the
			// rotate action, Resize the resize action, and MoveRotateResize the combined one.
			l_lstList.Add(new AnimatedRotateToActionDefinition(this.ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(this.Part, "RotateTo")));

			l_lstList.Add(new AnimatedResizeToActionDefinition(this.ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(this.Part, "Resize")));

			l_lstList.Add(new AnimatedMoveRotateResizeActionDefinition(this.ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(this.Part, "MoveRotateResize")));

			// The two By-actions use the generic method definition, given their editor type,
			// PartEnumType.Pinboard and a true flag, instead of a dedicated class.
			l_lstList.Add(new DesignMethodActionDefinitionVM<AnimatedMoveByEditorVM>(this.ServicesLocator, PartEnumType.Pinboard, refCompositeDefinition.GetWrapperMethodInfos(this.Part, "AnimatedMoveBy"), true));

			l_lstList.Add(new DesignMethodActionDefinitionVM<AnimatedRotateByEditorVM>(this.ServicesLocator, PartEnumType.Pinboard, refCompositeDefinition.GetWrapperMethodInfos(this.Part, "RotateBy"), true));

			l_lstList.Add(new ShowAtLocationActionDefinition(this.ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(this.Part, "ShowAtLocation")));

			return l_lstList;
		}

		public override List<string> DeclareIgnoredGeneratedActions(DesignCompositeDefinitionVM refCompositeDefinition)
		{
			// Seven names are added, one for each action appended in DeclareCustomAction.
			List<string> l_lstList = base.DeclareIgnoredGeneratedActions(refCompositeDefinition);

			//ignored method
			l_lstList.Add("AnimatedMoveTo");
			l_lstList.Add("AnimatedMoveBy");
			l_lstList.Add("RotateTo");
			l_lstList.Add("RotateBy");
			l_lstList.Add("Resize");
			l_lstList.Add("MoveRotateResize");
			l_lstList.Add("ShowAtLocation");

			return l_lstList;
		}

		public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
		{
			// Width and Height are dropped from the generated properties because
			// DeclareCustomProperties already supplies them.
			var propertyIgnored = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);
			propertyIgnored.Add("Width");
			propertyIgnored.Add("Height");
			return propertyIgnored;
		}

		public override void AttachedToDefinition(DesignLocalCompositeDefinitionVM refCompositeDefinition)
		{
			// The base attach runs first, then the defaults are merged into the model.
			base.AttachedToDefinition(refCompositeDefinition);

			// Both image properties default to the same relative asset path.
			Dictionary<string, PropertyValueModel> dicDefaultValues = new Dictionary<string, PropertyValueModel>();
			dicDefaultValues.Add("MinimizedImage", new DataUriValueModel() { DataRelativePath = "DefaultAssets/DefaultMinimized.png" });
			dicDefaultValues.Add("MinimizedPressedImage", new DataUriValueModel() { DataRelativePath = "DefaultAssets/DefaultMinimized.png" });

			// remove existing properties
			foreach (PropertyModel curProperty in refCompositeDefinition.Model.Properties)
			{
				// Any name the model already holds is removed from the defaults, so an existing
				// value is never overwritten. For example, if the model has MinimizedImage, only
				// MinimizedPressedImage gets added.
				if (dicDefaultValues.ContainsKey(curProperty.Name))
				{
					dicDefaultValues.Remove(curProperty.Name);
				}
			}

			PropertyModel pProperty;
			// Add missing properties
			foreach (KeyValuePair<string, PropertyValueModel> item in dicDefaultValues)
			{
				// New properties are typed as Pinboard. The value is set after the property is
				// added to the model's collection.
				pProperty = new PropertyModel() { Name = item.Key, Type = PartEnumType.Pinboard };
				refCompositeDefinition.Model.Properties.Add(pProperty);
				pProperty.Value = item.Value;
			}
		}

		public override PropertiesStructureDefinition GetStructureDefinition()
		{
			return s_refStructure;
		}

		#endregion

		#region Static Constructor

		/// <summary>
		/// Runs once before the type is first used, so every instance shares a single layout.
		/// </summary>
		static DesignStaticScatterViewVM()
		{
			// One category holding one subcategory, whose five properties are ordered 0 to 4: X,
			// Y, Width, Height, Orientation.
			CategoryStructureDefinition[] arrCategory = new CategoryStructureDefinition[]
			{
			   new CategoryStructureDefinition(PropertyPanelRational.POS_POSITION_SIZE_ORIENTATION,  PropertyPanelRational.TITLE_POSITION_SIZE_ORIENTATION, PropertyPanelRational.ICON_POSITION_SIZE_ORIENTATION,
						new SubCategoryStructureDefinition[]
							{
								new SubCategoryStructureDefinition(0, PropertyPanelRational.TITLE_POSITION_SIZE_ORIENTATION,
													new PropertyStructureDefinition[] 
													{ 
									new PropertyStructureDefinition(0, "X"), 
									new PropertyStructureDefinition(1, "Y"), 
									new PropertyStructureDefinition(2, "Width"), 
									new PropertyStructureDefinition(3, "Height"), 
									new PropertyStructureDefinition(4, "Orientation"), 
													}
												),
							}
						),
			};

			s_refStructure = new PropertiesStructureDefinition(arrCategory);

		}
		#endregion
    }
}

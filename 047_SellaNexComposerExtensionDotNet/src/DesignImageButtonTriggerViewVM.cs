/*
 * Describes the ImageButton view. A shared static layout puts the enabled state and the released
 * and pressed images under Appearance, and eleven text formatting settings under Text. The Text
 * property is handled by a custom name-from-text definition built in DeclareCustomProperties.
 * DeclareIgnoredGeneratedProperties adds Text to the base ignore list, so the two overrides cover
 * the same property and must be changed together. GetStructureDefinition returns the shared
 * layout.
 */
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Extensibility;
using SellaNex.Presentation.Model.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Common.Rational;


namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartAssetViewDefinition(View = "ImageButton")]
    public class DesignImageButtonTriggerViewVM : DesignPartAssetViewDefinitionVM
    {
        #region PROPERTIES DEFINITION

        /// <summary>
        /// Created once for the type and shared by every instance through GetStructureDefinition.
        /// The button state subcategory is keyed 1 and listed before the image subcategory keyed 0,
        /// and the Text subcategory lists eleven entries keyed 0 through 10.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure = new PropertiesStructureDefinition(
            new CategoryStructureDefinition(
                PropertyPanelRational.POS_APPEARANCE,
                PropertyPanelRational.TITLE_APPEARANCE,
                PropertyPanelRational.ICON_APPEARANCE,
                new SubCategoryStructureDefinition(
                    1,
                    PropertyPanelRational.TITLE_BUTTON_STATE,
                    new PropertyStructureDefinition(1, "Enabled")),
                new SubCategoryStructureDefinition(
                    0,
                    PropertyPanelRational.TITLE_IMAGE,
                    new PropertyStructureDefinition(0, "ReleasedImage"),
                    new PropertyStructureDefinition(1, "PressedImage"))),
            new CategoryStructureDefinition(
                PropertyPanelRational.POS_TEXT,
                PropertyPanelRational.TITLE_TEXT,
                PropertyPanelRational.ICON_TEXT,
                new SubCategoryStructureDefinition(
                    2,
                    PropertyPanelRational.TITLE_TEXT,
                    new PropertyStructureDefinition(0, "Text"),
                    new PropertyStructureDefinition(1, "Font"),
                    new PropertyStructureDefinition(2, "FontSize"),
                    new PropertyStructureDefinition(3, "FontColor"),
                    new PropertyStructureDefinition(4, "Bold"),
                    new PropertyStructureDefinition(5, "Italic"),
                    new PropertyStructureDefinition(6, "Underline"),
                    new PropertyStructureDefinition(7, "LineWrap"),
                    new PropertyStructureDefinition(8, "TextHorizontalAlignment"),
                    new PropertyStructureDefinition(9, "TextVerticalAlignment"),
                    new PropertyStructureDefinition(10, "TextMargin"))
                    )
            );

        public DesignImageButtonTriggerViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        /// <summary>
        /// Returns a new list holding only the name-from-text entry. The base list is never
        /// consulted, so nothing the base would declare appears in the result. The entry wraps the
        /// part's Text property info and passes the string "Image Button".
        /// </summary>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            return new List<DesignPropertyDefinitionVM>()
			{
				new DesignNameFromTextPropertyDefinitionVM(
                    base.ServicesLocator, 
					this.Part,
					refCompositeDefinition.GetWrapperPropertyInfos(this.Part, "Text"), "Image Button"),
			};
        }

        /// <summary>
        /// Keeps whatever the base ignores and adds Text, the same property the custom entry in
        /// DeclareCustomProperties is built from.
        /// </summary>
        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<string> refIgnoredProperties = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);
            refIgnoredProperties.Add("Text");

            return refIgnoredProperties;
        }

        /// <summary>
        /// Returns the shared instance, not a copy.
        /// </summary>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        #endregion
    }
}

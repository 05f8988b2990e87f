/*
 * Describes the ImageToggleButton view, which follows the image button view with a checked state
 * added. The shared static layout lists Enabled and IsChecked under button state, four images for
 * each released or pressed, checked or unchecked combination, and the same eleven text settings.
 * DeclareCustomProperties builds a name-from-text entry from the part's Text property, and
 * DeclareIgnoredGeneratedProperties adds Text to the base ignore list, so both overrides refer to
 * the one property. GetStructureDefinition hands out the shared layout.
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
    [DesignPartAssetViewDefinition(View = "ImageToggleButton")]
    public class DesignImageToggleButtonTriggerViewVM : DesignPartAssetViewDefinitionVM
    {

        #region PROPERTIES DEFINITION

        /// <summary>
        /// One instance per type, shared by all view models of this class. The image subcategory
        /// keys run 0 to 3, one for each checked and unchecked image combination, and the text keys
        /// run 0 to 10.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure = new PropertiesStructureDefinition(
            new CategoryStructureDefinition(
                PropertyPanelRational.POS_APPEARANCE,
                PropertyPanelRational.TITLE_APPEARANCE,
                PropertyPanelRational.ICON_APPEARANCE,
                new SubCategoryStructureDefinition(
                    1,
                    PropertyPanelRational.TITLE_BUTTON_STATE,
                    new PropertyStructureDefinition(1, "Enabled"),
                    new PropertyStructureDefinition(2, "IsChecked")),
                new SubCategoryStructureDefinition(
                    0,
                    PropertyPanelRational.TITLE_IMAGE,
                    new PropertyStructureDefinition(0, "ReleasedCheckedImage"),
                    new PropertyStructureDefinition(1, "PressedCheckedImage"),
                    new PropertyStructureDefinition(2, "ReleasedUncheckedImage"),
                    new PropertyStructureDefinition(3, "PressedUncheckedImage"))),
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
                    new PropertyStructureDefinition(10, "TextMargin"))));

        public DesignImageToggleButtonTriggerViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        /// <summary>
        /// Builds a new single-entry list without calling the base, so only the name-from-text
        /// definition is returned. The entry wraps the part's Text property info and carries the
        /// string "Image Toggle Button".
        /// </summary>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            return new List<DesignPropertyDefinitionVM>(){
				new DesignNameFromTextPropertyDefinitionVM(
                    base.ServicesLocator, 
					this.Part,
					refCompositeDefinition.GetWrapperPropertyInfos(this.Part, "Text"), "Image Toggle Button"),
			};
        }

        /// <summary>
        /// Keeps whatever the base ignores and adds Text, the same property DeclareCustomProperties
        /// wraps.
        /// </summary>
        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<string> refIgnoredProperties = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);
            refIgnoredProperties.Add("Text");

            return refIgnoredProperties;
        }

        /// <summary>
        /// Returns the shared static instance, not a copy.
        /// </summary>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        #endregion
    }
}

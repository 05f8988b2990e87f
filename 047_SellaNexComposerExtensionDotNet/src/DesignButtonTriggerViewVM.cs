/*
 * Defines the design-time view for a button part. It has a static properties-panel layout with
 * appearance and text categories, and a custom name-from-text property that stands in for the
 * generated "Text" property. GetStructureDefinition hands out the shared layout.
 * DeclareCustomProperties and DeclareIgnoredGeneratedProperties work as a pair, so "Text" is
 * edited through the custom definition and does not appear twice.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Binds this definition to the "Button" asset view.
    /// </summary>
    [DesignPartAssetViewDefinitionAttribute(View = "Button")]
    public class DesignButtonTriggerViewVM : DesignPartAssetViewDefinitionVM
    {
        #region Attributes

        /// <summary>
        /// Set once by the static constructor and shared by all instances.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;

        #endregion Attributes

        #region Constructors

        static DesignButtonTriggerViewVM()
        {
            // There are two categories. The appearance category holds a button-state subcategory
            // and a background subcategory, whose properties are numbered 101 to 106. The text
            // category has a single subcategory listing eleven text settings, from "Text" at 0 to
            // "TextMargin" at 10.
            CategoryStructureDefinition[] arrBehaviorCategory = new CategoryStructureDefinition[]
            {
                new CategoryStructureDefinition(PropertyPanelRational.POS_APPEARANCE,
                                                PropertyPanelRational.TITLE_APPEARANCE,
                                                PropertyPanelRational.ICON_APPEARANCE,
                    new SubCategoryStructureDefinition[] 
                    {
                        new SubCategoryStructureDefinition(0, PropertyPanelRational.TITLE_BUTTON_STATE, 
                          new PropertyStructureDefinition[] 
                          {
                              new PropertyStructureDefinition(1, "Enabled"), 
                          }
                        ),

                        new SubCategoryStructureDefinition(1, PropertyPanelRational.TITLE_BUTTON_BACKGROUND, 
                          new PropertyStructureDefinition[] 
                          {
                              new PropertyStructureDefinition(101, "BackgroundColor"), 
                              new PropertyStructureDefinition(102, "OutlineColor"), 
                              new PropertyStructureDefinition(103, "PressedVeilColor"), 
                              new PropertyStructureDefinition(104, "Radius"), 
                              new PropertyStructureDefinition(105, "Flat"), 
                              new PropertyStructureDefinition(106, "Shadow"), 
                          }
                        )
                    }
                ),

                new CategoryStructureDefinition(PropertyPanelRational.POS_TEXT,
                                                PropertyPanelRational.TITLE_TEXT,
                                                PropertyPanelRational.ICON_TEXT,
                    new SubCategoryStructureDefinition[] 
                    {
                        new SubCategoryStructureDefinition(2, PropertyPanelRational.TITLE_TEXT, 
                          new PropertyStructureDefinition[] 
                          {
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
                              new PropertyStructureDefinition(10, "TextMargin")
                          }
                        ),
                    }
                )
            };

            // Wraps the finished category array in the structure that GetStructureDefinition
            // returns; the field is null until this assignment.
            s_refStructure = new PropertiesStructureDefinition(arrBehaviorCategory);
        }

        /// <summary>
        /// Instances keep no state of their own beyond what the base constructor sets up from the
        /// services locator.
        /// </summary>
        public DesignButtonTriggerViewVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        { }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Does not call base, so this list replaces any custom properties the base would declare.
        /// It holds only the name-from-text definition, built from the wrapper property info of
        /// Part's "Text" with "Button" as its last argument.
        /// </summary>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refComposite)
        {
            return new List<DesignPropertyDefinitionVM>() 
            {
                new DesignNameFromTextPropertyDefinitionVM(ServicesLocator, Part, refComposite.GetWrapperPropertyInfos(Part, "Text"), "Button")
                {
                    // Set through the object initializer after construction, which forces the
                    // multiline text editor for this property.
                    ExplicitEditorType = typeof(MultilineTextPropertyEditor)
                },
            };
        }

        /// <summary>
        /// Extends the base list with "Text", so the generated property is hidden and only the
        /// custom definition above edits it.
        /// </summary>
        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            var labels = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);

            labels.Add("Text");

            return labels;
        }

        /// <summary>
        /// Returns the shared static layout. This class does not override GetEditionImpactor, so
        /// the inherited one applies.
        /// </summary>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        #endregion Properties
    }
}

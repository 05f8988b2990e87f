/*
 * Declares the text input asset view, registered as "Text input". The static constructor lays out
 * Text, Appearance and Behavior categories once for the type, and GetStructureDefinition returns
 * that shared layout. DeclareCustomProperties and DeclareIgnoredGeneratedProperties act as a pair
 * on the "InstructionText" property. The first declares it as a model property with a multiline
 * editor. The second adds its name to the generated properties the base marks as ignored, so the
 * custom definition stands in for the generated one. Both methods use the same string literal, so
 * renaming it means changing both. GetEditionImpactor returns a
 * DefaultTextInputViewEditionImpactor from this extension's Impactors namespace.
 */
namespace SellaNex.Composer.Extension.DotNet
{
    using SellaNex.Composer.Common;
    using SellaNex.Composer.Common.Interfaces;
    using SellaNex.Composer.Common.Rational;
    using SellaNex.Composer.Extension.DotNet.Impactors;
    using SellaNex.Composer.Extensibility;
    using SellaNex.Composer.Extensibility.Attributes;
    using SellaNex.Composer.PropertiesManagement;

    /// <summary>
    /// TextInput view declaration
    /// </summary>
    [DesignPartAssetViewDefinition(View = "Text input")]
    public class DesignTextInputViewVM : DesignPartAssetViewDefinitionVM
    {
        #region Data

        /// <summary>
        /// Property structure for this asset view
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;
        #endregion

        /// <summary>
        /// .cctor
        /// </summary>
        static DesignTextInputViewVM()
        {
            // Text holds one subcategory, numbered 2, with eleven font and layout properties
            // numbered 0 to 10. Appearance splits the box styling into normal, edit and selection
            // state subcategories numbered 1 to 3, and each restarts its property numbers at 0.
            // Behavior has three subcategories: characters, whose two keyboard properties are
            // numbered 10 and 11; instruction, numbered 0 to 7; and password, numbered 10 to 12.
            // The first instruction entry is the "InstructionText" property that
            // DeclareCustomProperties redeclares.
            var categoryStructureDefinitionArray = new[]
                                          {
                                              // Text category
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
                                                new PropertyStructureDefinition(8, "TextAlignment"),
                                                new PropertyStructureDefinition(9, "TextVerticalAlignment"),
                                                new PropertyStructureDefinition(10, "TextMargin")
                                                )
                                              ),
                                            // Appearance category
                                              new CategoryStructureDefinition(
                                              PropertyPanelRational.POS_APPEARANCE,
                                              PropertyPanelRational.TITLE_APPEARANCE,
                                              PropertyPanelRational.ICON_APPEARANCE,
                                              new SubCategoryStructureDefinition(
                                                1,
                                                PropertyPanelRational.TITLE_TEXT_INPUT_NORMAL_STATE,
                                                new PropertyStructureDefinition(0, "BackgroundColor"),
                                                new PropertyStructureDefinition(1, "BorderThickness"),
                                                new PropertyStructureDefinition(2, "BorderColor"),
                                                new PropertyStructureDefinition(3, "BorderRadius")
                                                ),
                                              new SubCategoryStructureDefinition(
                                                2,
                                                PropertyPanelRational.TITLE_TEXT_INPUT_EDIT_STATE,
                                                new PropertyStructureDefinition(0, "EditionBackgroundColor"),
                                                new PropertyStructureDefinition(1, "EditionBorderColor"),
                                                new PropertyStructureDefinition(2, "EditionBorderThickness"),
                                                new PropertyStructureDefinition(3, "EditionBorderRadius")
                                                ),
                                              new SubCategoryStructureDefinition(
                                                3,
                                                PropertyPanelRational.TITLE_TEXT_INPUT_SELECTION_STATE,
                                                new PropertyStructureDefinition(0, "CaretColor"),
                                                new PropertyStructureDefinition(1, "SelectionAreaColor"),
                                                new PropertyStructureDefinition(2, "SelectionTextColor")
                                                )
                                              ),
                                            // Behavior category
                                              new CategoryStructureDefinition(
                                              PropertyPanelRational.POS_BEHAVIOR,
                                              PropertyPanelRational.TITLE_BEHAVIOR,
                                              PropertyPanelRational.ICON_BEHAVIOR,
                                              new SubCategoryStructureDefinition(
                                                0,
                                                PropertyPanelRational.TITLE_CHARACTERS,
                                                new PropertyStructureDefinition(10, "ForceKeyboard"),
                                                new PropertyStructureDefinition(11, "Keyboard")
                                                ),
                                              new SubCategoryStructureDefinition(
                                                1,
                                                PropertyPanelRational.TITLE_BEHAVIOR_INSTRUCTION,
                                                new PropertyStructureDefinition(0, "InstructionText"),
                                                new PropertyStructureDefinition(1, "HideInstruction"),
                                                new PropertyStructureDefinition(2, "InstructionFontSize"),
                                                new PropertyStructureDefinition(3, "InstructionFontColor"),
                                                new PropertyStructureDefinition(4, "InstructionFont"),
                                                new PropertyStructureDefinition(5, "InstructionBold"),
                                                new PropertyStructureDefinition(6, "InstructionItalic"),
                                                new PropertyStructureDefinition(7, "InstructionUnderline")
                                                ),
                                                new SubCategoryStructureDefinition(
                                                2,
                                                PropertyPanelRational.TITLE_BEHAVIOR_PASSWORD,
                                                new PropertyStructureDefinition(10, "IsPasswordModeEnabled"),
                                                new PropertyStructureDefinition(11, "PasswordReplacementChar"),
                                                new PropertyStructureDefinition(12, "PasswordReplacementCharDisplayTime")
                                                )
                                              )
                                          };
            // Runs once per type before first use, and every text input view instance shares this
            // structure.
            s_refStructure = new PropertiesStructureDefinition(categoryStructureDefinitionArray);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignTextInputViewVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">Services Locator</param>
        public DesignTextInputViewVM(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        /// <summary>
        /// Declare the Custom Properties which belongs to the Part
        /// </summary>
        /// <param name="refComposite">The composite definition</param>
        /// <returns>The collection of Property definitions</returns>
        public override System.Collections.Generic.List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refComposite)
        {
            // Resolves the property info by name on this view's Part, through the composite passed
            // in. The literal must match both the "InstructionText" entry in the Behavior
            // instruction subcategory and the name added in DeclareIgnoredGeneratedProperties.
            var refPropertyInfo = refComposite.GetWrapperPropertyInfos(this.Part, "InstructionText");
            // Builds a new one-item list without calling the base, so the returned list holds only
            // the instruction text definition. ExplicitEditorType names
            // MultilineTextPropertyEditor as the editor for this property.
            return new System.Collections.Generic.List<DesignPropertyDefinitionVM>() {
                new DesignModelPropertyDefinitionVM(this.ServicesLocator, this.Part, refPropertyInfo) { ExplicitEditorType = typeof(MultilineTextPropertyEditor) }
            };
        }

        /// <summary>
        /// Return a collection of generated properties of the part which are ignored by :
        /// --> generic mechanism of Input Model Definition
        /// (only concerning the default Input Model Definition)
        /// </summary>
        /// <param name="refCompositeDefinition">The composite definition</param>
        /// <returns>List of property names</returns>
        public override System.Collections.Generic.List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Starts from the base's list, so names the base already ignores stay ignored.
            var refProperties = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);
            // Marks the generated "InstructionText" property as ignored by the generic Input Model
            // Definition mechanism, which leaves the definition from DeclareCustomProperties to
            // cover it.
            refProperties.Add("InstructionText");

            // Returns the base's list instance with the one added name.
            return (refProperties);
        }

        /// <summary>
        /// Get the structure of Properties supported
        /// </summary>
        /// <returns>A list of properties</returns>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            // Returns the static structure built in the static constructor, so callers share one
            // object rather than receiving a copy.
            return s_refStructure;
        }

        /// <summary>
        /// This Impactor regulates the behavior of some properties when another property is modified
        /// </summary>
        /// <returns>A properties view impactor implementation</returns>
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            // Creates a new DefaultTextInputViewEditionImpactor on every call; this class keeps no
            // instance of it in a field.
            return new DefaultTextInputViewEditionImpactor();
        }
    }
}

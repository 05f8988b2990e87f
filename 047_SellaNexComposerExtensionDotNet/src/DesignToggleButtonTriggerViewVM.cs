/*
 * Configures the designer for the "ToggleButton" asset view. It lays out the property panel and
 * swaps the generated "Text" property for a custom property that also names the part from its
 * text. DeclareCustomProperties and DeclareIgnoredGeneratedProperties work as a pair: one adds the
 * wrapper built from the "Text" property info, the other hides the generated "Text" entry so it is
 * not listed twice. The static layout is shared by every instance.
 */
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using PropertyPanelRational=SellaNex.Composer.Common.Rational.PropertyPanelRational;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Attaches this view model to asset views named "ToggleButton".
    /// </summary>
    [DesignPartAssetViewDefinition(View = "ToggleButton")]
    public class DesignToggleButtonTriggerViewVM : DesignPartAssetViewDefinitionVM
    {
        #region attributes

        #region static

        #region static attributes

        /// <summary>
        /// Lays out two panel categories. Appearance holds Button State (Enabled, IsChecked) and
        /// Background (seven entries, from BackgroundColor to Shadow). Text holds a single
        /// subcategory of eleven text and font entries. Each entry is keyed by its integer
        /// ToggleButtonGeneratedProperty id and labelled by a string. Entries appear in the order
        /// listed here.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure = new PropertiesStructureDefinition(new[] {
            new CategoryStructureDefinition(PropertyPanelRational.POS_APPEARANCE, PropertyPanelRational.TITLE_APPEARANCE, PropertyPanelRational.ICON_APPEARANCE, new []{
                new SubCategoryStructureDefinition((int)ToggleButtonGeneratedProperty.Category.ButtonState, PropertyPanelRational.TITLE_BUTTON_STATE, new []{
                    new PropertyStructureDefinition((int)ToggleButtonGeneratedProperty.ButtonState.Enabled, "Enabled"),
                    new PropertyStructureDefinition((int)ToggleButtonGeneratedProperty.ButtonState.IsChecked, "IsChecked"),
                    }),
                new SubCategoryStructureDefinition((int)ToggleButtonGeneratedProperty.Category.Background, PropertyPanelRational.TITLE_BUTTON_BACKGROUND, new []{
                    new PropertyStructureDefinition((int)ToggleButtonGeneratedProperty.Background.BackgroundColor, "BackgroundColor"),
                    new PropertyStructureDefinition((int)ToggleButtonGeneratedProperty.Background.OutlineColor, "OutlineColor"),
                    new PropertyStructureDefinition((int)ToggleButtonGeneratedProperty.Background.PressedVeilColor, "PressedVeilColor"),
                    new PropertyStructureDefinition((int)ToggleButtonGeneratedProperty.Background.CheckedVeilColor, "CheckedVeilColor"),
                    new PropertyStructureDefinition((int)ToggleButtonGeneratedProperty.Background.Radius, "Radius"),
                    new PropertyStructureDefinition((int)ToggleButtonGeneratedProperty.Background.Flat, "Flat"),
                    new PropertyStructureDefinition((int)ToggleButtonGeneratedProperty.Background.Shadow, "Shadow"),
                    }),
                }),
            new CategoryStructureDefinition(PropertyPanelRational.POS_TEXT, PropertyPanelRational.TITLE_TEXT, PropertyPanelRational.ICON_TEXT, new []{
                new SubCategoryStructureDefinition((int)ToggleButtonGeneratedProperty.Category.Text, PropertyPanelRational.TITLE_TEXT, new []{
                    new PropertyStructureDefinition((int)ToggleButtonGeneratedProperty.Text.Text, "Text"),
                    new PropertyStructureDefinition((int)ToggleButtonGeneratedProperty.Text.Font, "Font"),
                    new PropertyStructureDefinition((int)ToggleButtonGeneratedProperty.Text.FontSize, "FontSize"),
                    new PropertyStructureDefinition((int)ToggleButtonGeneratedProperty.Text.FontColor, "FontColor"),
                    new PropertyStructureDefinition((int)ToggleButtonGeneratedProperty.Text.Bold, "Bold"),
                    new PropertyStructureDefinition((int)ToggleButtonGeneratedProperty.Text.Italic, "Italic"),
                    new PropertyStructureDefinition((int)ToggleButtonGeneratedProperty.Text.Underline, "Underline"),
                    new PropertyStructureDefinition((int)ToggleButtonGeneratedProperty.Text.LineWrap, "LineWrap"),
                    new PropertyStructureDefinition((int)ToggleButtonGeneratedProperty.Text.TextHorizontalAlignment, "TextHorizontalAlignment"),
                    new PropertyStructureDefinition((int)ToggleButtonGeneratedProperty.Text.TextVerticalAlignment, "TextVerticalAlignment"),
                    new PropertyStructureDefinition((int)ToggleButtonGeneratedProperty.Text.TextMargin, "TextMargin"),
                    }),
                }),
        });

        #endregion
        #endregion
        #endregion

        #region constructors

        /// <summary>
        /// Performs no setup of its own; it only passes the services locator to the base.
        /// </summary>
        public DesignToggleButtonTriggerViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        #endregion

        #region methods

        #region overridden methods

        /// <summary>
        /// Returns a fresh list, without the base's custom properties, holding one entry. That
        /// entry wraps the composite's "Text" property info for this Part and carries the label
        /// "Toggle Button".
        /// </summary>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            return new List<DesignPropertyDefinitionVM> { 
                new DesignNameFromTextPropertyDefinitionVM(ServicesLocator, 
                Part, 
                refCompositeDefinition.GetWrapperPropertyInfos(Part, "Text"), 
                "Toggle Button") };
        }

        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Keeps the names the base already ignores and adds "Text", which the custom property
            // above replaces.
            List<string> result = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);
            result.Add("Text");
            return result;
        }

        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            // Returns the shared static layout, so changes to it would affect every toggle button
            // view.
            return s_refStructure;
        }

        #endregion
        #endregion
    }
}

/*
 * Declares the Bing map asset view, registered under the view name "Bing". The static constructor
 * lays out two property categories once for the type, and GetStructureDefinition returns that
 * shared layout to every instance. GetEditionImpactor gives the property panel a
 * TitlePropertiesViewImpactor to use during editing. Triggers, actions and custom properties are
 * not overridden here and stay with the base class.
 */
namespace SellaNex.Composer.Extension.DotNet
{
    using SellaNex.Composer.Common;
    using SellaNex.Composer.Common.Impactors;
    using SellaNex.Composer.Common.Interfaces;
    using SellaNex.Composer.Common.Rational;
    using SellaNex.Composer.Extensibility;
    using SellaNex.Composer.Extensibility.Attributes;
    using SellaNex.Composer.PropertiesManagement;

    /// <summary>
    /// MapBingView declaration
    /// </summary>
    [DesignPartAssetViewDefinition(View = "Bing")]
    public class DesignMapBingViewVM : DesignPartAssetViewDefinitionVM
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
        static DesignMapBingViewVM()
        {
            // Two categories, each with a subcategory titled TITLE_BING_MAPS. The property numbers
            // form one sequence from 0 to 10 split across the categories. Numbers 3 to 5, the
            // translate, rotate and scale permissions, sit under Behavior. The key, display mode,
            // language, zoom, latitude, longitude, heading and label threshold take 0 to 2 and 6
            // to 10 under Appearance. The Appearance category passes null for its icon, whereas
            // Behavior passes ICON_BEHAVIOR.
            var categoryStructureDefinitionArray = new[]
                                          {
                                              // Appearance category
                                              new CategoryStructureDefinition(
                                              PropertyPanelRational.POS_APPEARANCE,
                                              PropertyPanelRational.TITLE_APPEARANCE,
                                              null,
                                              new SubCategoryStructureDefinition(
                                                0,
                                                PropertyPanelRational.TITLE_BING_MAPS,
                                                new PropertyStructureDefinition(0, "BingMapsKey"),
                                                new PropertyStructureDefinition(1, "DisplayMode"),
                                                new PropertyStructureDefinition(2, "Language"),
                                                new PropertyStructureDefinition(6, "Zoom"),
                                                new PropertyStructureDefinition(7, "Latitude"),
                                                new PropertyStructureDefinition(8, "Longitude"),
                                                new PropertyStructureDefinition(9, "Heading"),
                                                new PropertyStructureDefinition(10, "ZoomThresholdToDisplayLabels")
                                                )
                                              ),
                                              // Behavior category
                                              new CategoryStructureDefinition(
                                              PropertyPanelRational.POS_BEHAVIOR,
                                              PropertyPanelRational.TITLE_BEHAVIOR,
                                              PropertyPanelRational.ICON_BEHAVIOR,
                                              new SubCategoryStructureDefinition(
                                                0,
                                                PropertyPanelRational.TITLE_BING_MAPS,
                                                new PropertyStructureDefinition(3, "AllowTranslateMap"),
                                                new PropertyStructureDefinition(4, "AllowRotateMap"),
                                                new PropertyStructureDefinition(5, "AllowScaleMap")
                                                )
                                              )
                                          };
            // Built once per type; every instance shares this object.
            s_refStructure = new PropertiesStructureDefinition(categoryStructureDefinitionArray);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignMapBingViewVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">Services Locator</param>
        public DesignMapBingViewVM(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        /// <summary>
        /// Get the structure of Properties supported
        /// </summary>
        /// <returns>A list of properties</returns>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            // Returns the shared static field rather than a copy. Because the field is protected
            // and static, a derived class that reassigns it changes what every instance returns.
            return s_refStructure;
        }

        /// <summary>
        /// This impactor handle the enabling of title properties.
        /// </summary>
        /// <returns>Properties View Impactor</returns>
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            // A new impactor is created on each call rather than cached in a field.
            return new TitlePropertiesViewImpactor();
        }
    }
}

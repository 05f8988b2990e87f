/*
 * Declares the scratch card asset view, registered as "ScratchCard". The static constructor builds
 * a single property category holding brush size, brush harshness and scratched ratio, and
 * GetStructureDefinition returns it. The class has no overrides for triggers, actions or the
 * edition impactor.
 */
namespace SellaNex.Composer.Extension.DotNet
{
    using SellaNex.Composer.Extensibility;
    using SellaNex.Composer.Extensibility.Attributes;
    using SellaNex.Composer.PropertiesManagement;

    /// <summary>
    /// ScratchCardView View declaration
    /// </summary>
    [DesignPartAssetViewDefinition(View = "ScratchCard")]
    public class DesignScratchCardViewVM : DesignPartAssetViewDefinitionVM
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
        static DesignScratchCardViewVM()
        {
            // The category position is the literal 301 rather than a PropertyPanelRational
            // constant. Both the icon and the subcategory position are null. The category and its
            // one subcategory share the title "Scratch card", and the three properties are
            // numbered 0 to 2.
            var categoryStructureDefinitionArray = new[]
                                          {
                                              // Scratch card category
                                              new CategoryStructureDefinition(
                                              301,
                                              "Scratch card",
                                              null,
                                              new SubCategoryStructureDefinition(
                                                null,
                                                "Scratch card",
                                                new PropertyStructureDefinition(0, "BrushSize"),
                                                new PropertyStructureDefinition(1, "BrushHarshness"),
                                                new PropertyStructureDefinition(2, "ScratchedRatio")
                                                )
                                              )
                                          };
            // Stored once in the shared static field that GetStructureDefinition reads.
            s_refStructure = new PropertiesStructureDefinition(categoryStructureDefinitionArray);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="DesignScratchCardViewVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">Services Locator</param>
        public DesignScratchCardViewVM(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        /// <summary>
        /// Get the structure of Properties supported
        /// </summary>
        /// <returns>A list of properties</returns>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            // Every instance returns this same object.
            return s_refStructure;
        }
    }
}

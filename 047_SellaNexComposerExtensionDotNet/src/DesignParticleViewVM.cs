/*
 * Declares the particle asset view, registered under the view name "Particle". The static
 * constructor builds one property layout, and GetStructureDefinition returns it, shared, to every
 * instance. GetEditionImpactor supplies a DefaultParticleViewEditionImpactor from this extension's
 * Impactors namespace, which the property panel uses during editing.
 */
namespace SellaNex.Composer.Extension.DotNet
{
    using SellaNex.Composer.Common.Interfaces;
    using SellaNex.Composer.Extension.DotNet.Impactors;
    using SellaNex.Composer.Extensibility;
    using SellaNex.Composer.Extensibility.Attributes;
    using SellaNex.Composer.PropertiesManagement;

    /// <summary>
    /// Particle view declaration
    /// </summary>
    [DesignPartAssetViewDefinition(View = "Particle")]
    public class DesignParticleViewVM : DesignPartAssetViewDefinitionVM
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
        static DesignParticleViewVM()
        {
            // A single "Particles generation" category, which passes null for both its position
            // and its icon. It holds two subcategories, "Particles" and "Gravity", each passing
            // null for its own position and using a literal title rather than a
            // PropertyPanelRational constant. "ParticleType" and "GravityMode" both use the number
            // 2, each in its own subcategory.
            var categoryStructureDefinitionArray = new[]
                                          {
                                              // Particles generation category
                                              new CategoryStructureDefinition(
                                              null,
                                              "Particles generation",
                                              null,
                                              new SubCategoryStructureDefinition(
                                                null,
                                                "Particles",
                                                new PropertyStructureDefinition(2, "ParticleType"),
                                                new PropertyStructureDefinition(4, "ParticleEffect"),
                                                new PropertyStructureDefinition(5, "ParticleColors")
                                                ),
                                                new SubCategoryStructureDefinition(
                                                null,
                                                "Gravity",
                                                new PropertyStructureDefinition(2, "GravityMode")
                                                )
                                              )
                                          };
            // Runs once per type, and all particle view instances share the result.
            s_refStructure = new PropertiesStructureDefinition(categoryStructureDefinitionArray);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignParticleViewVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">Services Locator</param>
        public DesignParticleViewVM(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        /// <summary>
        /// Get the structure of Properties supported
        /// </summary>
        /// <returns>A list of properties</returns>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            // Returns the same static object on every call.
            return s_refStructure;
        }

        /// <summary>
        /// Return the particle view edition impactor
        /// </summary>
        /// <returns>Properties View Impactor</returns>
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            // Creates a fresh impactor instance on each call.
            return new DefaultParticleViewEditionImpactor();
        }
    }
}

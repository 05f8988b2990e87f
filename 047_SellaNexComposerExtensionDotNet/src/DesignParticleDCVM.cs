/*
 * Describes how the property panel shows particle-emitter parts. A static layout groups the part's
 * properties into a particle-generation category and a behavior category, and the overrides supply
 * editors for the min/max pairs. Each of the four ranges (speed, size, life, rotation velocity)
 * gets a min-bound definition whose partner is the matching max name, and a max-bound definition
 * that points back at the min. Those same eight names are then added to the ignored
 * generated-property list. Every instance shares one layout object held in a static field, and no
 * edition impactor is returned.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;
using SellaNex.Composer.Common.Rational;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// The Domain string tags this view-model class; each class in this group uses the same
    /// attribute with its own domain name.
    /// </summary>
    [DesignPartDomainDefinition(Domain = "DefaultParticle")]
    public class DesignParticleDCVM : DesignPartDomainDefinitionVM
    {
        #region Properties
        /// <summary>
        /// Built once per type and shared by every instance, because GetStructureDefinition hands
        /// out this same object each time. Property names here are plain strings, so renaming a
        /// part property means updating the string here and in DeclareCustomProperties and
        /// DeclareIgnoredGeneratedProperties as well.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure = new PropertiesStructureDefinition(
            new CategoryStructureDefinition(
                category: "Particles generation",
                lstSubCategories: new[] {
                                  new SubCategoryStructureDefinition(0, "Particles",
                                      new PropertyStructureDefinition(1, "Quantity"),
                                      new PropertyStructureDefinition(3, "SourceParticleImage")),

                                  new SubCategoryStructureDefinition(1, "Gravity",
                                      new PropertyStructureDefinition(1, "Gravity")),

                                  new SubCategoryStructureDefinition(1, "Speed",
                                      new PropertyStructureDefinition(1, "Speed"),
                                      new PropertyStructureDefinition(2, "SpeedMin"),
                                      new PropertyStructureDefinition(3, "SpeedMax")),

                                  new SubCategoryStructureDefinition(2, "Size",
                                      new PropertyStructureDefinition(1, "Size"),
                                      new PropertyStructureDefinition(2, "SizeMin"),
                                      new PropertyStructureDefinition(3, "SizeMax")),

                                  new SubCategoryStructureDefinition(3, "Life",
                                      new PropertyStructureDefinition(1, "Life"),
                                      new PropertyStructureDefinition(2, "LifeMin"),
                                      new PropertyStructureDefinition(3, "LifeMax")),

                                  new SubCategoryStructureDefinition(4, "Angle",
                                      new PropertyStructureDefinition(1, "DirectionAngle"),
                                      new PropertyStructureDefinition(2, "ConeAngle")),

                                  new SubCategoryStructureDefinition(5, "Angular velocity",
                                      new PropertyStructureDefinition(1, "RotationVelocityMin"),
                                      new PropertyStructureDefinition(2, "RotationVelocityMax"))
                                  }
                ),
                
                new CategoryStructureDefinition(
                category: PropertyPanelRational.TITLE_BEHAVIOR,
                lstSubCategories: new SubCategoryStructureDefinition(0, "Particles",
                                      new PropertyStructureDefinition(1, "ActiveTouch"),
                                      new PropertyStructureDefinition(2, "IsDemoMode"))
                )
            );
        #endregion

        #region Constructors

        /// <summary>
        /// Declaring a static constructor, even an empty one, makes C# run the s_refStructure
        /// initializer right before the type is first used, rather than at an earlier time the
        /// runtime may choose.
        /// </summary>
        static DesignParticleDCVM()
        {
        }

        /// <summary>
        /// Hands the locator to the base class; the inherited ServicesLocator used by every
        /// property definition below comes from there.
        /// </summary>
        public DesignParticleDCVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        {
        }
        #endregion


        #region Methods

        /// <summary>
        /// Builds eight definitions, two per range, anew on each call. For the Speed range, the
        /// min-bound definition wraps the part's SpeedMin property info and names SpeedMax as its
        /// partner, and the max-bound one wraps SpeedMax and names SpeedMin. Every entry calls
        /// GetWrapperPropertyInfos with Part, so refCompositeDefinition and Part must both be
        /// usable when this runs.
        /// </summary>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            return new List<DesignPropertyDefinitionVM>
            {
			    new DesignMinBoundPropertyDefinitionVM(ServicesLocator,
                                                          Part,
                                                          refCompositeDefinition.GetWrapperPropertyInfos(Part, "SpeedMin"),
                                                          "SpeedMax"),

                new DesignMaxBoundPropertyDefinitionVM(ServicesLocator,
                                                          Part,
                                                          refCompositeDefinition.GetWrapperPropertyInfos(Part, "SpeedMax"),
                                                          "SpeedMin"),

                new DesignMinBoundPropertyDefinitionVM(ServicesLocator,
                                                         Part,
                                                         refCompositeDefinition.GetWrapperPropertyInfos(Part, "SizeMin"),
                                                         "SizeMax"),

                new DesignMaxBoundPropertyDefinitionVM(ServicesLocator,
                                                          Part,
                                                          refCompositeDefinition.GetWrapperPropertyInfos(Part, "SizeMax"),
                                                          "SizeMin"),

                 new DesignMinBoundPropertyDefinitionVM(ServicesLocator,
                                                          Part,
                                                          refCompositeDefinition.GetWrapperPropertyInfos(Part, "LifeMin"),
                                                          "LifeMax"),

                 new DesignMaxBoundPropertyDefinitionVM(ServicesLocator,
                                                          Part,
                                                          refCompositeDefinition.GetWrapperPropertyInfos(Part, "LifeMax"),
                                                          "LifeMin"),

                new DesignMinBoundPropertyDefinitionVM(ServicesLocator,
                                                          Part,
                                                          refCompositeDefinition.GetWrapperPropertyInfos(Part, "RotationVelocityMin"),
                                                          "RotationVelocityMax"),

                new DesignMaxBoundPropertyDefinitionVM(ServicesLocator,
                                                          Part,
                                                          refCompositeDefinition.GetWrapperPropertyInfos(Part, "RotationVelocityMax"),
                                                          "RotationVelocityMin")
	        };
        }

        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Starts from the base list, so any base entries are kept and the eight range names
            // are appended after them.
            var ignored = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);
            // These eight names are the same ones wrapped in DeclareCustomProperties; other layout
            // names, such as Quantity, Gravity or ConeAngle, are not added here.
            ignored.Add("SpeedMin");
            ignored.Add("SpeedMax");
            ignored.Add("SizeMin");
            ignored.Add("SizeMax");
            ignored.Add("LifeMin");
            ignored.Add("LifeMax");
            ignored.Add("RotationVelocityMin");
            ignored.Add("RotationVelocityMax");
            return ignored;
        }

        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            // Returns the shared static layout, not a copy.
            return s_refStructure;
        }

        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            // No impactor object is supplied for particle parts, so callers get null; the
            // text-input class, by contrast, returns a new impactor.
            return null;
        }

#endregion


    }
}

/*
 * Builds a PropertiesStructure from the structure definition of each of two design view models,
 * with no property definitions, and checks the layout that results: subcategory counts, the
 * category a property belongs to and its position. The expected numbers come from those
 * definitions, so a change to either layout must be matched here.
 */
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extension.DotNet;
using SellaNex.Composer.PropertiesManagement;
using Xunit;

namespace Program.Tests
{
    public class DesignStructureDefinitionTests
    {
        [Fact]
        public void Layouts_PlaceTheirPropertiesUnderTheirCategories()
        {
            // The view model is built with null; only its structure definition is used.
            var refParticle = new PropertiesStructure(new List<PropertiesStructureDefinition> { new DesignParticleDCVM(null).GetStructureDefinition() }, new List<DesignPropertyDefinitionVM>());
            Assert.Equal(7, refParticle.Categories["Particles generation"].SubCategories.Count);
            Assert.Equal("Behavior", refParticle.Properties["IsDemoMode"].Category.CategoryName);
            Assert.Equal(2, refParticle.Properties["IsDemoMode"].Position);

            var refAssetFlow = new PropertiesStructure(new List<PropertiesStructureDefinition> { new DesignAssetFlowCollectionViewVM(null).GetStructureDefinition() }, new List<DesignPropertyDefinitionVM>());
            // Positions count across the whole layout, so Elasticity is at 108.
            Assert.Equal(108, refAssetFlow.Properties["Elasticity"].Position);
            Assert.Equal(3, refAssetFlow.Categories["Appearance"].SubCategories.Count);
        }
    }
}

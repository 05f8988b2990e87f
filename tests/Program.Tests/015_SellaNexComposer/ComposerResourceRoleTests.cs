/*
 * Checks that a method parameter typed IFWLatitude, carrying composer metadata, becomes exactly
 * one latitude argument when the composer builds an action definition from the method.
 */
using System.Linq;
using SellaNex.Common;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Common;
using SellaNex.SystemCore.Reflection;
using Xunit;

namespace Program.Tests
{
    public class ComposerResourceRoleTests
    {
        [Fact]
        public void RoleLessLatitudeParameterGetsTheLatitudeArgument()
        {
            // The parameter's type is IFWLatitude, and the argument kind checked below follows
            // from that type and the metadata registered next.
            var refParameter = new IFWTypeParameterInfo("dLatitude", "", null, typeof(IFWLatitude), null);
            refParameter.RegisterMetadata("Composer", new IFWComposerInfo("dLatitude", "", "Latitude", "Map"));
            var refMethod = new IFWTypeMethodInfo("GoTo", "", typeof(void), new IFWParameterInfo[] { refParameter }, null);

            var refAction = new DesignMethodActionDefinitionVM(null, refMethod, PartEnumType.Visual);

            Assert.Single(refAction.Arguments.OfType<DesignMethodActionLatitudeArgumentDefinitionVM>());
        }
    }
}

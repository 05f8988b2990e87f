/*
 * Checks that converter binding values compare by their definition. Two values built on the same
 * definition object are equal, and values built on definitions with different names are not.
 */
using SellaNex.Composer.Common;
using SellaNex.SystemCore.Reflection;
using Xunit;

namespace Program.Tests
{
    [Collection("PresentationModel")]
    public class ConverterBindingValueTests
    {
        private static DesignNativeConverterDefinitionVM Definition(string strName)
        {
            // Builds a method description with one string parameter and a string result, named
            // after the converter, so two definitions made here differ only by name.
            var refMethod = new IFWTypeMethodInfo(strName, "", typeof(string), new IFWParameterInfo[] { new IFWTypeParameterInfo("strValue", "", null, typeof(string), null) }, null);
            return new DesignNativeConverterDefinitionVM(null, strName, refMethod);
        }

        [Fact]
        public void ConvertersOfTwoDifferentDefinitions_AreNotEqual()
        {
            var refToUpper = Definition("ToUpper");
            var refUpper = new DesignConverterBindingValueVM(null, refToUpper);
            var refLower = new DesignConverterBindingValueVM(null, Definition("ToLower"));

            Assert.Equal(refUpper, new DesignConverterBindingValueVM(null, refToUpper));
            Assert.NotEqual(refUpper, refLower);
        }
    }
}

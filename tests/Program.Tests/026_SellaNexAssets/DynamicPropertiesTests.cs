/*
 * Registers an int-typed dynamic property with value 3 on both a dynamic domain component and a
 * dynamic container. It then checks that each accepts null in place of the value-type value and
 * reads null back.
 */
using SellaNex.Assets.Containers;
using SellaNex.Assets.Patterns.Dynamics;
using SellaNex.SystemCore.Reflection;
using Xunit;

namespace Program.Tests
{
    public class DynamicPropertiesTests
    {
        /// <summary>
        /// An empty subclass, so the abstract dynamic container base can be instantiated for the
        /// test.
        /// </summary>
        private class DynamicContainerVM : IFWAbstractDynamicContainerVM
        {
        }

        [Fact]
        public void PlainValue_IsReplacedByNull()
        {
            var type = IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(int));
            var component = new IFWDynamicDomainComponentVM();
            component.RegisterDynamicProperty("Count", type, 3, true, true);
            var container = new DynamicContainerVM();
            container.RegisterDynamicProperty("Count", type, 3, true, true);

            // Setting null must succeed even though the registered type is int, which cannot hold
            // null as a plain value.
            Assert.True(component.SetDynamicPropertyValue("Count", null));
            Assert.True(container.SetDynamicPropertyValue("Count", null));

            object value;
            Assert.True(component.GetDynamicPropertyValue("Count", out value));
            Assert.Null(value);
            Assert.True(container.GetDynamicPropertyValue("Count", out value));
            Assert.Null(value);
        }
    }
}

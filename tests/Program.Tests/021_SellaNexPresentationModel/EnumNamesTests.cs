/*
 * Checks two presentation model property rules. Assigning a new value to a property does not
 * deliver RuntimeDataChanged to a handler on that property. The property path depends on the
 * property's type: an attached property has none.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using Xunit;

namespace Program.Tests
{
    // Model trees are built one at a time: the tree view model base keeps unsynchronized type caches.
    [Collection("PresentationModel")]
    public class EnumNamesTests
    {
        [Fact]
        public void RuntimeDataChangedHasNoRouting()
        {
            var property = new PropertyModel { Name = "Width" };
            int nCalls = 0;
            // The handler is attached on the property that raises the event, so even one raised on
            // itself would be counted.
            property.AddTreeEventHandler(PropertyModel.RuntimeDataChangedTreeEvent, new IFWTreeEventHandler((s, a) => nCalls++));

            property.Value = new ValuePropertyValueModel { ExplicitValue = "300" };

            Assert.Equal(0, nCalls);
        }

        [Fact]
        public void AttachedPropertyHasNoPathWhereContainerPropertyHasOne()
        {
            Assert.Null(new PropertyModel { Name = "Width", Type = PartEnumType.Attached }.GetPropertyPath());
            // A container property's path is "ContainerInterface/" followed by its name; here that
            // gives "ContainerInterface/Width".
            Assert.Equal("ContainerInterface/Width", new PropertyModel { Name = "Width", Type = PartEnumType.Container }.GetPropertyPath());
        }
    }
}

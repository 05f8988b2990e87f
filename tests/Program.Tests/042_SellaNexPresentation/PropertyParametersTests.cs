using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.ViewModel.Visuals.Properties;
using Xunit;

namespace Program.Tests
{
    public class PropertyParametersTests
    {
        // A converted property's parameter follows the value of the parameter its model held from the start.
        [Fact]
        public void ConvertedParameterFollowsItsFirstParametersValue()
        {
            var parameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = "red" } };
            var refParameterVM = new ConvertedValueParameterVM(new ServiceParameterModel { ParamName = "color", Parameter = parameter }, null, null);

            parameter.Value = new ValuePropertyValueModel { ExplicitValue = "blue" };

            Assert.Equal("blue", refParameterVM.Value);
        }

        // Once released, the converted parameter no longer takes the value of a parameter swapped into its model.
        [Fact]
        public void AReleasedConvertedParameterLeavesItsSwappedParameter()
        {
            var model = new ServiceParameterModel { ParamName = "color", Parameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = "red" } } };
            var refParameterVM = new ConvertedValueParameterVM(model, null, null);
            var swapped = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = "blue" } };
            model.Parameter = swapped;
            refParameterVM.Dispose();

            swapped.Value = new ValuePropertyValueModel { ExplicitValue = "yellow" };

            Assert.Null(refParameterVM.Value);
        }
    }
}

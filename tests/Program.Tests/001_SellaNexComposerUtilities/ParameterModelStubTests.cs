/*
 * Checks the two parameter stubs that stand between an editor and a named parameter of an
 * InvokeServiceModel. Each test adds value models to the action's parameter list by name, builds a
 * stub for that name and reads or writes through it. The tests expect the stub to stay tied to
 * whichever value model the parameter holds at the time. Each test gets a fresh action, because
 * xUnit creates a new instance of the class for every test.
 */
using SellaNex.Composer.Utilities.Model;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator;
using Xunit;

namespace Program.Tests
{
    // Model trees are built one at a time: the tree view model base keeps unsynchronized type caches.
    [Collection("PresentationModel")]
    public class ParameterModelStubTests
    {
        readonly InvokeServiceModel action = new InvokeServiceModel { ServicesLocator = new IFWServicesLocator() };

        /// <summary>
        /// Wraps the value model in a ValueParameterModel and registers it under the name in the
        /// action's parameter list, which is where the stubs look it up. The wrapper is returned so
        /// that a test can swap its value model later.
        /// </summary>
        ValueParameterModel AddParameter(string name, PropertyValueModel value)
        {
            var parameter = new ValueParameterModel { Value = value };
            action.Parameters.Add(new ServiceParameterModel { ParamName = name, Parameter = parameter });
            return parameter;
        }

        [Fact]
        public void ValueStub_FollowsTheNamedParameter_BothWays()
        {
            var valueModel = new ValuePropertyValueModel { ExplicitValue = "0;10" };
            AddParameter("refViewport", valueModel);

            var stub = new ServiceParameterModelStub(action, "refViewport");
            Assert.Equal("0;10", stub.Value);

            // Writing through the stub lands in the value model, and a later change to the model
            // shows through the stub, so the link runs both ways.
            stub.Value = "5;15";
            Assert.Equal("5;15", valueModel.ExplicitValue);

            valueModel.ExplicitValue = "1;2";
            Assert.Equal("1;2", stub.Value);
        }

        [Fact]
        public void ValueStub_KeepsTheExplicitValueOfANewValueModel()
        {
            var parameter = AddParameter("refViewport", new ValuePropertyValueModel { ExplicitValue = "0;10" });
            var stub = new ServiceParameterModelStub(action, "refViewport");

            var newModel = new ValuePropertyValueModel { ExplicitValue = "1;2" };
            // Swapping the model behind the parameter must not push the stub's old value ("0;10")
            // into the new model. The stub follows the new model and reads "1;2".
            parameter.Value = newModel;

            Assert.Equal("1;2", newModel.ExplicitValue);
            Assert.Equal("1;2", stub.Value);
        }

        [Fact]
        public void UriStub_WithoutTheNamedParameter_KeepsTheTypedValue()
        {
            // The action has no parameter named "uri", so the stub has nothing to forward to and
            // keeps the value it was given.
            var stub = new ServiceUriParameterModelStub(action, "uri");

            stub.Value = "media/a.png";

            Assert.Equal("media/a.png", stub.Value);
        }

        [Fact]
        public void UriStub_ReadsTheKindOfUri_AndWritesANewModelOfTheChosenKind()
        {
            var parameter = AddParameter("uri", new LocalUriValueModel { LocalRelativePath = "media/a.png" });

            var stub = new ServiceUriParameterModelStub(action, "uri");
            Assert.Equal(UriTypes.eLocal, stub.UriType);
            Assert.Equal("media/a.png", stub.Value);

            // Changing the kind replaces the parameter's value model with one of the new kind and
            // carries the path over, so the data model holds "media/a.png".
            stub.UriType = UriTypes.eData;
            Assert.Equal("media/a.png", Assert.IsType<DataUriValueModel>(parameter.Value).DataRelativePath);

            stub.UriType = UriTypes.eExplicit;
            // The explicit kind holds a whole URI rather than a relative path, so the value is
            // read back through ExplicitUri.
            stub.Value = "http://127.0.0.1/a.png";
            Assert.Equal("http://127.0.0.1/a.png", Assert.IsType<ExplicitUriValueModel>(parameter.Value).ExplicitUri.ToString());
        }
    }
}

/*
 * Builds the view model that matches a parameter model's concrete type, handing it the model's own
 * services locator and the model. A model of none of the three handled types, or a null model,
 * yields null, so callers must check the result.
 */
using SellaNex.Presentation.Model.Parameters;

namespace SellaNex.Presentation.Parameters
{
    public static class ParameterHelper
    {
        public static AbstractParameterVM CreateParameterVM(AbstractParameterModel refParameterModel)
        {
            if (refParameterModel is ValueParameterModel)
            {
                return new ValueParameterVM(refParameterModel.ServicesLocator, refParameterModel);
            }
            else if (refParameterModel is ArgumentParameterModel)
            {
                return new ArgumentParameterVM(refParameterModel.ServicesLocator, refParameterModel);
            }
            else if (refParameterModel is SourceParameterModel)
            {
                return new SourceParameterVM(refParameterModel.ServicesLocator, refParameterModel);
            }

            return null;
        }
    }
}

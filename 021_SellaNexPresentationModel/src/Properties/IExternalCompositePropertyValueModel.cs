/*
 * Contract for a property value that holds a path and a services locator and returns a
 * CompositeModel.
 */
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Properties
{
    public interface IExternalCompositePropertyValueModel
    {
        string PropertyPath { get; set; }

        IIFWServicesLocator ServicesLocator {get;set;}

        CompositeModel GetComposite();
    }

}

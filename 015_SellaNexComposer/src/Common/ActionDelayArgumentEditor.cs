/*
 * Adds no behavior of its own; the constructor passes the services locator and argument view model
 * to DefaultActionArgumentEditor.
 */
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class ActionDelayArgumentEditor : DefaultActionArgumentEditor
    {
        public ActionDelayArgumentEditor(IIFWServicesLocator refServicesLocator, DesignActionArgumentVM refDesignActionArgument) 
            : base(refServicesLocator, refDesignActionArgument)
        {
        }
    }
}

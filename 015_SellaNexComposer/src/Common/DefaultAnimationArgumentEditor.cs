/*
 * Adds nothing to DefaultActionArgumentEditor; its constructor only passes the services locator
 * and design argument to the base editor.
 */
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DefaultAnimationArgumentEditor : DefaultActionArgumentEditor
    {
        public DefaultAnimationArgumentEditor(IIFWServicesLocator refServicesLocator, DesignActionArgumentVM refDesignActionArgument) : base(refServicesLocator, refDesignActionArgument)
        {}
    }
}

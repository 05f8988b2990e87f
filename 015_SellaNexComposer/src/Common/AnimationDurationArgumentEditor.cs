/*
 * A separate editor type with DefaultActionArgumentEditor's behavior. Its constructor just hands
 * the services locator and argument view model to the base.
 */
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class AnimationDurationArgumentEditor : DefaultActionArgumentEditor
    {
        public AnimationDurationArgumentEditor(IIFWServicesLocator refServicesLocator, DesignActionArgumentVM refDesignActionArgument)
            : base(refServicesLocator, refDesignActionArgument)
        {
        }
    }
}

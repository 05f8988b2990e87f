/*
 * Differs from DefaultActionArgumentEditor only by type. The constructor forwards the services
 * locator and the argument view model to the base unchanged.
 */
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class AnimationDelayBeforeRepeatArgumentEditor : DefaultActionArgumentEditor
    {
        public AnimationDelayBeforeRepeatArgumentEditor(IIFWServicesLocator refServicesLocator, DesignActionArgumentVM refDesignActionArgument) 
            : base(refServicesLocator, refDesignActionArgument)
        {
        }
    }
}

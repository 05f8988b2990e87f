/*
 * Runtime controller for the HTML perspective; its constructor passes the locator to
 * AbstractRuntimeControllerVM and then assigns the same reference to ServicesLocator.
 */
using SellaNex.Composer.Common.Perspective;
using SellaNex.Presentation.Model.Contracts;
using System.Windows;
using System.Windows.Media.Animation;

namespace SellaNex.Composer.Html5.Perspective
{
    public class Html5RuntimeControllerVM : AbstractRuntimeControllerVM
    {
        public Html5RuntimeControllerVM(ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
        }
    }
}

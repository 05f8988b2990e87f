/*
 * Abstract base for space nodes that adds no members to BaseNodeVM and only passes the services
 * locator to the base constructor.
 */
using System.Xml.Serialization;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace PresentationTree.Plugin.Composer.ViewModel
{
    public abstract class AbstractSpaceNodeVM : BaseNodeVM
    {
        public AbstractSpaceNodeVM(IIFWServicesLocator servicesLocator)
            : base(servicesLocator)
        {
        }
    }
}

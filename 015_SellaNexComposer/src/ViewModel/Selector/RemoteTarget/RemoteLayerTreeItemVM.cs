/*
 * Tree item for a remote layer model that adds nothing to RemoteTreeItemVM: it gets the inherited
 * Edit and Delete commands but sets no icons of its own, unlike the asset, collection and space
 * items.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.SystemCore;
using SellaNex.Presentation.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;

using SellaNex.Presentation.Model.Remoting;
using SellaNex.Composer.Common.Interfaces.Services;

namespace SellaNex.Composer.ViewModel.Selector.RemoteTarget
{
    public class RemoteLayerTreeItemVM : RemoteTreeItemVM
    {
        public RemoteLayerTreeItemVM(RemoteLayerModel refLayerModel, IIFWServicesLocator refServiceLocator)
            : base(refLayerModel, refServiceLocator)
        {
        }
    }
}

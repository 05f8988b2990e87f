/*
 * Tree item for a remote space model that, on top of RemoteTreeItemVM's commands, uses a fixed
 * icon pair.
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
    public class RemoteSpaceTreeItemVM : RemoteTreeItemVM
    {
        public RemoteSpaceTreeItemVM(RemoteSpaceModel refSpaceModel, IIFWServicesLocator refServiceLocator)
            : base(refSpaceModel, refServiceLocator)
        {
            // Fixed resource names are used instead of a design composite definition lookup, so
            // every space item shows the same icons.
            Icon = "SpaceIcon";
            IconOver = "SpaceIconPressed";
        }
    }
}

/*
 * Tree item for a remote asset model that takes its small icon pair from the design composite
 * definition of that model, on top of what RemoteTreeItemVM sets up.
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

using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Composer.Common.Interfaces.Services;

using SellaNex.Composer.ViewModel.TreeStructure;

namespace SellaNex.Composer.ViewModel.Selector.RemoteTarget
{
    public class RemoteAssetTreeItemVM : RemoteTreeItemVM
    {
        public RemoteAssetTreeItemVM(RemoteAssetModel refAssetModel, IIFWServicesLocator refServiceLocator)
            : base(refAssetModel, refServiceLocator)
        {
            // The tag passed here is the one released below; when no definition is found the icons
            // stay as the base constructor left them.
            DesignCompositeDefinitionVM refDefinition = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition(refAssetModel, "ReAsTrIt_Ctor");
            if (refDefinition != null)
            {
                Icon = refDefinition.IconsSet.SmallIcon;
                IconOver = refDefinition.IconsSet.SmallIconOver;
                // The definition is released only after both icons have been read.
                refDefinition.RemoveReference("ReAsTrIt_Ctor");
            }
        }

    }
}

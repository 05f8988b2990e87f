/*
 * Tree item for a remote collection model; besides RemoteTreeItemVM's setup, it reads its small
 * icon and hover icon from the model's design composite definition.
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
using SellaNex.Composer.Common;

namespace SellaNex.Composer.ViewModel.Selector.RemoteTarget
{
    public class RemoteCollectionTreeItemVM : RemoteTreeItemVM
    {
        public RemoteCollectionTreeItemVM(RemoteCollectionModel refGroupModel, IIFWServicesLocator refServiceLocator)
            : base(refGroupModel, refServiceLocator)
        {
            // Lookup and release use the same tag; with a null definition nothing is released and
            // the icons keep their base values.
            DesignCompositeDefinitionVM refDefinition = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition(refGroupModel, "ReCoTrIt_Ctor");
            if (refDefinition != null)
            {
                Icon = refDefinition.IconsSet.SmallIcon;
                IconOver = refDefinition.IconsSet.SmallIconOver;
                // Drops this tag's reference once the icons are read.
                refDefinition.RemoveReference("ReCoTrIt_Ctor");
            }
        }
    }
}

/*
 * View model contract for collections laid out along an axis. It exposes the axis and an event
 * that fires when the axis changes.
 */
using SellaNex.Assets.Containers.Families;
using SellaNex.Interfaces;
using SellaNex.Common;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Collections.CollectionViews
{
    public interface IIFWCollectionWithOrientation : IIFWViewModel
    {
        IFWAxis Axis { get; set; }

        event IFWPropertyChangedEventHandler<IFWAxis> AxisChanged;
    }
}


/*
 * Contract for containers shown as list-view items. It adds only a selection flag, with no change
 * event for that flag.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Families;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Interfaces;

namespace SellaNex.Assets.Containers.ContainerFamilies
{
    [IFWContainerFamilyDefinition(Name = "List view container family")]
    public interface IIFWListViewContainerFamily : IIFWContainerFamily
    {
        bool IsSelected { get; set; }
    }
}

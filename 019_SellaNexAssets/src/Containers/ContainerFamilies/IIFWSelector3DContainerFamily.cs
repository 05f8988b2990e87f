/*
 * Contract for 3D selector containers. It adds a position held as a string and a numeric scale,
 * neither of which has a change event or a composer attribute.
 */
using SellaNex.Attributes;
using SellaNex.Interfaces;

using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Families;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Containers.ContainerFamilies
{
    [IFWContainerFamilyDefinition(Name = "Selector 3D container family")]
    public interface IIFWSelector3DContainerFamily : IIFWContainerFamily
    {
        #region Properties

        string Position { get; set; }
        double Scale { get; set; }

        #endregion
    }
}

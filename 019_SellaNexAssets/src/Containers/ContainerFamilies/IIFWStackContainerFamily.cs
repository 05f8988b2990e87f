/*
 * Contract for containers in a stack, adding only width and height. No change events or composer
 * attributes are declared, so size changes cannot be subscribed to through this interface.
 */
using SellaNex.Attributes;

using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Containers.Families;

using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel;


namespace SellaNex.Assets.Containers.ContainerFamilies
{
    [IFWContainerFamilyDefinition(Name = "Stack container family")]
    public interface IIFWStackContainerFamily : IIFWContainerFamily
    {
        #region Public properties

        double Width
        {
            get;
            set;
        }

        double Height
        {
            get;
            set;
        }

        #endregion
    }
}

/*
 * Action arguments that expose, through a getter-only property, the container view model they
 * carry.
 */
using SellaNex.Presentation.Model.Actions;
using SellaNex.Assets.Containers;

namespace SellaNex.Presentation.Triggers.ActionArgumentsInterfaces
{
    public interface IContainerInterfaceActionArguments : IActionArguments
    {
        IFWContainerVM ContainerInterface { get; }
    }
}

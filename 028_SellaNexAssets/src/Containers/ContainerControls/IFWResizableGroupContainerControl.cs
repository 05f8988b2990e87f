/*
 * Declares the resizable group container control, bound to IFWResizableGroupContainerVM.
 */
namespace SellaNex.Assets.Containers.ContainerControls
{
    [Attributes.IFWViewControlDefinition(InterfaceType = typeof(IFWResizableGroupContainerVM))]
    public class IFWResizableGroupContainerControl: IFWAbstractGroupContainerControl
    {
    }
}

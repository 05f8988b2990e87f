/*
 * Declares the scallable group container control, bound to IFWScallableGroupContainerVM.
 */
namespace SellaNex.Assets.Containers.ContainerControls
{
    [Attributes.IFWViewControlDefinition(InterfaceType = typeof(IFWScallableGroupContainerVM))]
    public class IFWScallableGroupContainerControl : IFWAbstractGroupContainerControl
    {
    }
}

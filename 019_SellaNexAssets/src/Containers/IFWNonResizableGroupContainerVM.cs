/*
 * Group container view model registered under the group family with the non-resizable variation,
 * for the WPF 2D and WPF 3D renderers. Its constructor only sets the content relation to Add.
 */
using SellaNex.Assets.Containers.ContainerVariations;

namespace SellaNex.Assets.Containers
{
    [SellaNex.Assets.Attributes.IFWContainerDefinition(
            Name = "Non-resizable group container",
            Family = typeof(ContainerFamilies.IIFWGroupContainerFamily),
            Variation = typeof(IIFWNonResizableContainerVariation),
            Renderer = "WPF 2D;WPF 3D")]
    [SellaNex.Attributes.IFWComposer(DisplayedName = "No resize", IsBrowsable = true)]
    public class IFWNonResizableGroupContainerVM : IFWAbstractGroupContainerVM, IIFWNonResizableContainerVariation
    {
        public IFWNonResizableGroupContainerVM()
        {
            ContainerContentRelation = ContainerContentRelations.Add;
        }
    }
}

/*
 * Group container view model registered under the group family for the WPF 2D and WPF 3D
 * renderers, shown as "Resize". It implements the resizable variation interface while its
 * attribute names the default variation.
 */
using SellaNex.Assets.Containers.Variations;
using SellaNex.Assets.Containers.ContainerVariations;

namespace SellaNex.Assets.Containers
{
    [SellaNex.Assets.Attributes.IFWContainerDefinition(
            Name = "Resizable group container",
            Family = typeof(ContainerFamilies.IIFWGroupContainerFamily),
            Variation = typeof(IIFWDefaultContainerVariation),
            Renderer = "WPF 2D;WPF 3D")]
    [SellaNex.Attributes.IFWComposer(DisplayedName = "Resize", IsBrowsable = true)]
    public class IFWResizableGroupContainerVM : IFWAbstractGroupContainerVM, IIFWResizableContainerVariation
    {
        public IFWResizableGroupContainerVM()
        {
            // Content relation is set to Add, as in the other group container variants.
            ContainerContentRelation = ContainerContentRelations.Add;
        }
    }
}

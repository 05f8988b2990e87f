/*
 * Group container view model registered under the group family with the Scallable variation for
 * WPF 2D and 3D. Its constructor sets the content relation to Add.
 */
using SellaNex.Assets.Containers.ContainerVariations;

namespace SellaNex.Assets.Containers
{
    [SellaNex.Assets.Attributes.IFWContainerDefinition(
            Name = "Scallable group container",
            Family = typeof(ContainerFamilies.IIFWGroupContainerFamily), 
            Variation = typeof(IIFWScallableContainerVariation), 
            Renderer = "WPF 2D;WPF 3D")]
    [SellaNex.Attributes.IFWComposer(DisplayedName = "Scale", IsBrowsable = true)]
    public class IFWScallableGroupContainerVM : IFWAbstractGroupContainerVM, IIFWScallableContainerVariation
    {
        public IFWScallableGroupContainerVM()
        {
            ContainerContentRelation = ContainerContentRelations.Add;
        }
    }
}

using SellaNex.Assets.Attributes;
using SellaNex.Assets.CollectionViews;
using SellaNex.Assets.Collections.Contracts;
using SellaNex.Assets.Containers.ContainerFamilies;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// CanvasViewModel
    /// </summary>
    [IFWCollectionViewDefinition(Name = "Canvas", ContainerFamilyType = typeof(IIFWCanvasContainerFamily))]
    public class IFWCanvasCollectionViewVM : IFWCollectionViewVM
    {
 
    }
}

/*
 * Contract for a 3D group container linked to its parent collection.
 */
using SellaNex.Assets.Space3D;

namespace SellaNex.Assets.Containers.ContainerControls
{
    public interface IIFWGroupContainer3D
    {
        IFWGroupCollectionViewControl3D ParentCollection { get; set; }

        void UpdatePosition();
    }
}

using SellaNex.Assets.Containers.Families;

namespace SellaNex.Assets.Containers.ContainerFamilies
{
    /// <summary>
    /// Family of containers that a collection view places by index; the focused and without-focus families derive from it.
    /// </summary>
    public interface IIFWIndexedContainerFamily : IIFWScrolledContainerFamily
    {
    }
}

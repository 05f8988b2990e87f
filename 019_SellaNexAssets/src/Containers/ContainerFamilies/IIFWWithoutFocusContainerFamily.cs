using SellaNex.Assets.Containers.Families;

namespace SellaNex.Assets.Containers.ContainerFamilies
{
    /// <summary>
    /// Family of indexed containers that no item takes the focus in (asset grid, circular panel).
    /// </summary>
    public interface IIFWWithoutFocusContainerFamily : IIFWIndexedContainerFamily
    {
    }
}

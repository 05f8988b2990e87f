using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Families;

namespace SellaNex.Assets.Containers.ContainerFamilies
{
    /// <summary>
    /// Family of the containers that an asset grid collection view places.
    /// </summary>
    [IFWContainerFamilyDefinition(Name = "Asset grid container family")]
    public interface IIFWAssetGridContainerFamily : IIFWContainerFamily
    {
    }
}

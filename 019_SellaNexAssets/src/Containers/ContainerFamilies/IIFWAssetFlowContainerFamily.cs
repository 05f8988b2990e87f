using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Families;

namespace SellaNex.Assets.Containers.ContainerFamilies
{
    /// <summary>
    /// Family of the containers that an asset flow collection view places.
    /// </summary>
    [IFWContainerFamilyDefinition(Name = "Asset flow container family")]
    public interface IIFWAssetFlowContainerFamily : IIFWContainerFamily
    {
    }
}

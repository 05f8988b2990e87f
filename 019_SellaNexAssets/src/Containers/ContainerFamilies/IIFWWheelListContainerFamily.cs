using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Families;

namespace SellaNex.Assets.Containers.ContainerFamilies
{
    /// <summary>
    /// Family of the containers that a wheel list collection view places.
    /// </summary>
    [IFWContainerFamilyDefinition(Name = "Wheel list container family")]
    public interface IIFWWheelListContainerFamily : IIFWContainerFamily
    {
    }
}

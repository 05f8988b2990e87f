using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Families;

namespace SellaNex.Assets.Containers.ContainerFamilies
{
    /// <summary>
    /// Family of the containers that a circular panel collection view places.
    /// </summary>
    [IFWContainerFamilyDefinition(Name = "Circular panel container family")]
    public interface IIFWCircularPanelContainerFamily : IIFWContainerFamily
    {
    }
}

using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Families;

namespace SellaNex.Assets.Containers.ContainerFamilies
{
    /// <summary>
    /// Family of the containers placed in a 3D space.
    /// </summary>
    [IFWContainerFamilyDefinition(Name = "Simple 3D container family")]
    public interface IIFWSimple3DContainerFamily : IIFWContainerFamily
    {
    }
}

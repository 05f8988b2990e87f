using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Families;

namespace SellaNex.Assets.Containers.ContainerFamilies
{
    /// <summary>
    /// Family of the containers that the Ken Burns slide show collection view places.
    /// </summary>
    [IFWContainerFamilyDefinition(Name = "Ken Burns container family")]
    public interface IIFWKenBurnsContainerFamily : IIFWContainerFamily
    {
    }
}

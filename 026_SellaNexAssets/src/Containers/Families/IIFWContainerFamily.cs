using SellaNex.Assets.Attributes;

namespace SellaNex.Assets.Containers.Families
{
    /// <summary>
    /// Marks the interfaces that define a family of containers: the containers libraries list the
    /// interfaces deriving from it that carry IFWContainerFamilyDefinitionAttribute.
    /// </summary>
    public interface IIFWContainerFamily
    {
    }

    /// <summary>
    /// The family of containers that no other family describes.
    /// </summary>
    [IFWContainerFamilyDefinition(Name = "Default container family")]
    public interface IIFWDefaultContainerFamily : IIFWContainerFamily
    {
    }
}

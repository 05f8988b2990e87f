using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Families;

namespace SellaNex.Assets.Containers.ContainerFamilies
{
    /// <summary>
    /// Family of the containers that the flip chart and fade slide show collection views place.
    /// </summary>
    [IFWContainerFamilyDefinition(Name = "Flip chart container family")]
    public interface IIFWFlipChartContainerFamily : IIFWContainerFamily
    {
    }
}

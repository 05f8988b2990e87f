using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.ContainerVariations;
using SellaNex.Attributes;
using System;

namespace SellaNex.Assets.Containers
{
    /// <summary>
    /// Represents the Fill circular panel container
    /// </summary>
    [IFWContainerDefinition(Name = "Fill circular panel container", Family = typeof(SellaNex.Assets.Containers.ContainerFamilies.IIFWCircularPanelContainerFamily), Variation = typeof(IIFWFillContainerVariation))]
    [IFWComposer(DisplayedName = "Fill", IsBrowsable = true)]
    [Serializable]
    public class IFWFillCircularPanelContainerVM : IFWGenericCircularPanelContainerVM, IIFWFillContainerVariation
    {

    }
}

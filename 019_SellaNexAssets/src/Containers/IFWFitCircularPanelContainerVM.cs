using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.ContainerVariations;
using SellaNex.Assets.Containers.Variations;
using SellaNex.Attributes;
using System;

namespace SellaNex.Assets.Containers
{
    /// <summary>
    /// Represents the Fit circular panel container
    /// </summary>
    [IFWContainerDefinition(Name = "Fit circular panel container", Family = typeof(SellaNex.Assets.Containers.ContainerFamilies.IIFWCircularPanelContainerFamily), Variation = typeof(IIFWDefaultContainerVariation))]
    [IFWComposer(DisplayedName = "Fit", IsBrowsable = true)]
    [Serializable]
    public class IFWFitCircularPanelContainerVM : IFWGenericCircularPanelContainerVM, IIFWFitContainerVariation, IIFWDefaultContainerVariation
    {

    }
}

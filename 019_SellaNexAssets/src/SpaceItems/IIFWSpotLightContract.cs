/*
 * Spot light contract: adds inner and outer cone angles to a direction vector like the directional
 * light's and a range like the point light's, each value with its own typed change event.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using System;

namespace SellaNex.Assets.SpaceItems
{
    [IFWContractDefinition(Name = "Spot light")]
    [IFWComposer(IsBrowsable = true, DisplayedName = "Spot light")]
    [IFWViewModelInterface(Description = "Contract for spot lights", Version = 1.0)]
    public interface IIFWSpotLightContract : IIFWLightContract
    {
        /// <summary>
        /// Declared again here because this contract derives only from the base light, not from the
        /// directional or point light contracts.
        /// </summary>
        double DirectionX { get; set; }
        double DirectionY { get; set; }
        double DirectionZ { get; set; }
        double InnerConeAngle { get; set; }
        double OuterConeAngle { get; set; }
        double Range { get; set; }

        event IFWPropertyChangedEventHandler<double> DirectionXChanged;
        event IFWPropertyChangedEventHandler<double> DirectionYChanged;
        event IFWPropertyChangedEventHandler<double> DirectionZChanged;
        event IFWPropertyChangedEventHandler<double> InnerConeAngleChanged;
        event IFWPropertyChangedEventHandler<double> OuterConeAngleChanged;
        event IFWPropertyChangedEventHandler<double> RangeChanged;
    }
}

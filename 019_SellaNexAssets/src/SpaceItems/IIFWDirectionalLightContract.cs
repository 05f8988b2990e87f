/*
 * Directional light contract: extends the base light with a direction vector held as three
 * separate double components, each paired with its own change event.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using System;

namespace SellaNex.Assets.SpaceItems
{
    [IFWContractDefinition(Name = "Directional light")]
    [IFWComposer(IsBrowsable = true, DisplayedName = "Direction light")]
    [IFWViewModelInterface(Description = "Contract for directional lights", Version = 1.0)]
    public interface IIFWDirectionalLightContract : IIFWLightContract
    {
        double DirectionX { get; set; }
        double DirectionY { get; set; }
        double DirectionZ { get; set; }

        /// <summary>
        /// Each component reports on its own, so a listener that needs the whole vector must handle
        /// all three events.
        /// </summary>
        event IFWPropertyChangedEventHandler<double> DirectionXChanged;
        event IFWPropertyChangedEventHandler<double> DirectionYChanged;
        event IFWPropertyChangedEventHandler<double> DirectionZChanged;
    }
}

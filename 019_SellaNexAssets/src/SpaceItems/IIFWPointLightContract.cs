/*
 * Point light contract: extends the base light with only a Range value and its change event, and
 * the composer lists it under the display name "Position light".
 */
using SellaNex.Assets.Attributes;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using System;

namespace SellaNex.Assets.SpaceItems
{
    [IFWViewModelInterface(Description = "Contract for Point lights", Version = 1.0)]
    [IFWContractDefinition(Name = "Point light")]
    [IFWComposer(IsBrowsable = true, DisplayedName = "Position light")]

    public interface IIFWPointLightContract : IIFWLightContract
    {
        double Range { get; set; }

        event IFWPropertyChangedEventHandler<double> RangeChanged;
    }
}

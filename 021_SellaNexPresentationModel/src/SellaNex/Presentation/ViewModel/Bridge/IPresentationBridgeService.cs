/*
 * Declares a service contract, registered as a view-model interface and extending IIFWService,
 * with two Upgrade overloads: one for a PresentationModel, one for a mashup model, each returning
 * bool.
 */
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.ViewModel.Bridge
{
    [IFWViewModelInterface(Description = "Presentation Bridge service : used for retrocomatibility", Version = 1)]
    public interface IPresentationBridgeService : IIFWService
    {
        bool Upgrade(PresentationModel presentationModel);
        bool Upgrade(Model.MashUp.ModelsMashupModel refModelsMashupModel);
    }
}

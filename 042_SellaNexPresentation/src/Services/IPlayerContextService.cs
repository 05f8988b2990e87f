/*
 * Service contract that builds, for a given presentation, the composite mapping service between
 * models and view models.
 */
using SellaNex.Presentation.Visuals.Presentation;
using SellaNex.Presentation.ViewModel.Services;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Services
{
    public interface IPlayerContextService : IIFWService
    {
        IModelVMCompositeMappingService PrepareCompositeMappingService(PresentationVM refPresentation);
    }
}

/*
 * Creates a ComposerCompositeMappingService for each presentation passed to
 * PrepareCompositeMappingService, handing it the service locator given at construction. Each new
 * mapping service is announced through MappingServiceAdded before it is returned, so subscribers
 * can attach to it before the caller uses it.
 */
using System;
using SellaNex.Presentation.Services;
using SellaNex.Presentation.ViewModel.Services;
using SellaNex.Events;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Visuals.Presentation;

namespace SellaNex.Composer.Services
{
    public class PlayerContextService : IPlayerContextService
    {
        public event EventHandler<IFWGenericEventArgs<ComposerCompositeMappingService>> MappingServiceAdded;
        protected void RaiseMappingServiceAdded(ComposerCompositeMappingService refMappingService)
        {
            // The event is raised only when a handler is attached; with none, creation simply
            // continues.
            if (MappingServiceAdded != null)
                MappingServiceAdded(this, new IFWGenericEventArgs<ComposerCompositeMappingService>(refMappingService));
        }

        public IIFWServicesLocator ServicesLocator { get; set; }

        public PlayerContextService(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
        }

        public IModelVMCompositeMappingService PrepareCompositeMappingService(PresentationVM refPresentation)
        {
            ComposerCompositeMappingService refMappingService = new ComposerCompositeMappingService(ServicesLocator);
            // The presentation is assigned before the event fires, so subscribers already see it
            // on the new service.
            refMappingService.Presentation = refPresentation;

            RaiseMappingServiceAdded(refMappingService);
            return refMappingService;
        }
    }
}

/*
 * Contract for the service that pairs CompositeModel instances with IFWCompositeVM instances:
 * pairs are added and removed one at a time, with MappingAdded and MappingRemoved events typed on
 * that same pair, and GetCompositeVM looks up the view model for a model. Master root VisualModels
 * are added and removed separately. Listeners are registered against one composite model as
 * MappingListenerDelegate callbacks, which receive the model, its view model and whether it was
 * attached or detached.
 */
using System;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Visuals.Screen;
using SellaNex.Assets.Composites;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Events;

namespace SellaNex.Presentation.ViewModel.Services
{
    public enum MappingAction
    {
        eViewModelAttached,
        eViewModelDetached
    }

    public delegate void MappingListenerDelegate(CompositeModel refCompositeModel, IFWCompositeVM refCompositeViewModel, MappingAction eMappingAction);

    public interface IModelVMCompositeMappingService : IIFWService, IDisposable
    {
        // Events
        event EventHandler<IFWGenericEventArgs<CompositeModel, IFWCompositeVM>> MappingAdded;
        event EventHandler<IFWGenericEventArgs<CompositeModel, IFWCompositeVM>> MappingRemoved;

        void AddMapping(CompositeModel refCompositeModel, IFWCompositeVM refCompositeVM);
        bool RemoveMapping(CompositeModel refCompositeModel, IFWCompositeVM refCompositeVM);

        void AddMasterRootVisual(VisualModel refMasterRootVisual);
        bool RemoveMasterRootVisual(VisualModel refMasterRootVisual);
        IFWCompositeVM GetCompositeVM(CompositeModel refCompositeModel);

        void RegisterMappingListener(CompositeModel refCompositeModel, MappingListenerDelegate dlgMappingListener);
        void UnregisterMappingListener(CompositeModel refCompositeModel, MappingListenerDelegate dlgMappingListener);
    }
}

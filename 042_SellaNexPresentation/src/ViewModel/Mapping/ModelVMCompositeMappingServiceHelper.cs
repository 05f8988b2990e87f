namespace SellaNex.Presentation.ViewModel.Mapping
{
    using Assets.Composites;

    using SellaNex.Events;
    using SellaNex.Presentation.Model.Common;
    using SellaNex.Presentation.Model.Contracts;
    using SellaNex.Presentation.Model.Properties;
    using SellaNex.Presentation.Model.Visuals;
    using SellaNex.Presentation.ViewModel.Master;
    using SellaNex.Presentation.ViewModel.Services;
    using SellaNex.Presentation.ViewModel.Visuals;

    /// <summary>
    /// The ModelVMCompositeMappingServiceHelper is a helper class to manipulate the IModelVMCompositeMappingService easily.
    /// </summary>
    public static class ModelVMCompositeMappingServiceHelper
    {
        #region Public Methods

        /// <summary>
        /// Registers a Model To ViewModel Mapping. 
        /// </summary>
        /// <param name="refServiceLocator">The Service Locator to use.</param>
        /// <param name="refCompositeModel">The Model.</param>
        /// <param name="refCompositeVM">The ViewModel.</param>
        public static void AddMapping(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServiceLocator, CompositeModel refCompositeModel, IFWCompositeVM refCompositeVM)
        {
            // Without a registered mapping service every call is a silent no-op, so callers cannot
            // tell a skipped registration from a successful one.
            if (!refServiceLocator.HasService<IModelVMCompositeMappingService>())
            {
                return;
            }             

            // A model that already has a view model keeps its first one; the new view model is
            // ignored and no MappingAdded is raised for it.
            if (GetCompositeVM(refServiceLocator, refCompositeModel) != null)
            {
                return;
            }

            var refModelVMCompositeMappingService = refServiceLocator.Resolve<IModelVMCompositeMappingService>();
            refModelVMCompositeMappingService.AddMapping(refCompositeModel, refCompositeVM);
        }

        /// <summary>
        /// Removes a Model To ViewModel Mapping.
        /// </summary>
        /// <param name="refServiceLocator">The Service Locator to use.</param>
        /// <param name="refCompositeModel">The Model.</param>
        /// <param name="refCompositeVM">The ViewModel.</param>
        /// <returns>True is successful.</returns>
        public static bool RemoveMapping(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServiceLocator, CompositeModel refCompositeModel, IFWCompositeVM refCompositeVM)
        {
            // Returns false both when the service is absent and when the mapping was not removed.
            if (!refServiceLocator.HasService<IModelVMCompositeMappingService>())
            {
                return false;
            }

            var refModelVMCompositeMappingService = refServiceLocator.Resolve<IModelVMCompositeMappingService>();
            return refModelVMCompositeMappingService.RemoveMapping(refCompositeModel, refCompositeVM);
        }

        /// <summary>
        /// Registers the MasterModel Root Visual.
        /// </summary>
        /// <param name="refServiceLocator">The Service Locator to use.</param>
        /// <param name="refMasterRootVisual">The MasterModel Root Visual.</param>
        public static void AddMasterRootVisual(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServiceLocator, VisualModel refMasterRootVisual)
        {
            // The shown service implementation ignores the root visual, so this call currently has
            // no observable effect through it.
            if (!refServiceLocator.HasService<IModelVMCompositeMappingService>())
            {
                return;
            }

            var refModelVMCompositeMappingService = refServiceLocator.Resolve<IModelVMCompositeMappingService>();
            refModelVMCompositeMappingService.AddMasterRootVisual(refMasterRootVisual);
        }

        /// <summary>
        /// Removes the MasterModel Root Visual.
        /// </summary>
        /// <param name="refServiceLocator">The Service Locator to use.</param>
        /// <param name="refMasterRootVisual">The MasterModel Root Visual.</param>
        /// <returns>True is successful.</returns>
        public static bool RemoveMasterRootVisual(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServiceLocator, VisualModel refMasterRootVisual)
        {
            // Without the service this returns false, although the shown service itself always
            // returns true.
            if (!refServiceLocator.HasService<IModelVMCompositeMappingService>())
            {
                return false;
            }

            var refModelVMCompositeMappingService = refServiceLocator.Resolve<IModelVMCompositeMappingService>();
            return refModelVMCompositeMappingService.RemoveMasterRootVisual(refMasterRootVisual);
        }

        /// <summary>
        /// Gets a ViewModel from a Model.
        /// </summary>
        /// <param name="refServiceLocator">The Service Locator to use.</param>
        /// <param name="refCompositeModel">The Model.</param>
        /// <returns>The ViewModel.</returns>
        public static IFWCompositeVM GetCompositeVM(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServiceLocator, CompositeModel refCompositeModel)
        {
            // This is the only lookup helper that tolerates a null locator; AddMapping calls it
            // after already dereferencing the locator.
            if (refServiceLocator != null && refServiceLocator.HasService<IModelVMCompositeMappingService>())
            {
                var refModelVMCompositeMappingService = refServiceLocator.Resolve<IModelVMCompositeMappingService>();
                return refModelVMCompositeMappingService.GetCompositeVM(refCompositeModel);
            }

            return null;
        }

        /// <summary>
        /// Helper to bind to the eventhandler of a Mapping add.
        /// </summary>
        public static void BindToMappingAdded(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServiceLocator, System.EventHandler<IFWGenericEventArgs<CompositeModel, IFWCompositeVM>> refDelegateHandler)
        {
            // A null locator or a missing service leaves the handler unsubscribed, so an observer
            // created in that state never binds and is never released by an event.
            if (refServiceLocator != null)
            {
                if (!refServiceLocator.HasService<IModelVMCompositeMappingService>())
                {
                    return;
                }

                var refModelVMCompositeMappingService = refServiceLocator.Resolve<IModelVMCompositeMappingService>();

                // Guards against a locator that reports the service but resolves null.
                if (refModelVMCompositeMappingService != null)
                {
                    refModelVMCompositeMappingService.MappingAdded += refDelegateHandler;
                }
            }
        }

        /// <summary>
        /// Helper to unbind from the eventhandler of a Mapping add.
        /// </summary>
        public static void UnbindFromMappingAdded(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServiceLocator, System.EventHandler<IFWGenericEventArgs<CompositeModel, IFWCompositeVM>> refDelegateHandler)
        {
            // Mirrors BindToMappingAdded; the same locator must be passed for the unsubscription
            // to reach the same service instance.
            if (refServiceLocator != null)
            {
                if (!refServiceLocator.HasService<IModelVMCompositeMappingService>())
                {
                    return;
                }

                var refModelVMCompositeMappingService = refServiceLocator.Resolve<IModelVMCompositeMappingService>();

                if (refModelVMCompositeMappingService != null)
                {
                    refModelVMCompositeMappingService.MappingAdded -= refDelegateHandler;
                }
            }
        }

        /// <summary>
        /// Helper to bind to the eventhandler of a Mapping remove.
        /// </summary>
        public static void BindToMappingRemoved(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServiceLocator, System.EventHandler<IFWGenericEventArgs<CompositeModel, IFWCompositeVM>> refDelegateHandler)
        {
            // Unlike the MappingAdded helpers, this one throws on a null locator.
            if (!refServiceLocator.HasService<IModelVMCompositeMappingService>())
            {
                return;
            }

            var refModelVMCompositeMappingService = refServiceLocator.Resolve<IModelVMCompositeMappingService>();
            refModelVMCompositeMappingService.MappingRemoved += refDelegateHandler;
        }

        /// <summary>
        /// Helper to unbind from the eventhandler of a Mapping remove.
        /// </summary>
        public static void UnbindFromMappingRemoved(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServiceLocator, System.EventHandler<IFWGenericEventArgs<CompositeModel, IFWCompositeVM>> refDelegateHandler)
        {
            // Throws on a null locator, like BindToMappingRemoved.
            if (!refServiceLocator.HasService<IModelVMCompositeMappingService>())
            {
                return;
            }

            var refModelVMCompositeMappingService = refServiceLocator.Resolve<IModelVMCompositeMappingService>();
            refModelVMCompositeMappingService.MappingRemoved -= refDelegateHandler;
        }
        #endregion

        #region ModelVMCompositeMappingObserver Creators
        /// <summary>
        /// Creates a VisualModel To VisualViewModel Mapping Observer to bind automatically.
        /// </summary>
        /// <param name="refVisualPropertyValueModel">Ref For the Creation of the Mapping observer.</param>
        /// <param name="refBindingTargetObject">The target object to bind</param>
        /// <param name="strBindingTargetPropertyPath">The path to bind</param>
        /// <param name="refBindingTargetedComposite">The IFWComposite of the target object</param>
        public static void CreateMappingObserver(
            VisualPropertyValueModel refVisualPropertyValueModel,
            object refBindingTargetObject,
            string strBindingTargetPropertyPath,
            IIFWComposite refBindingTargetedComposite)
        {
            // The instance is not returned; it keeps itself alive through its MappingAdded
            // subscription and releases itself after binding once.
            new ModelVMCompositeVisualMappingObserver(refVisualPropertyValueModel, refBindingTargetObject, strBindingTargetPropertyPath, refBindingTargetedComposite);
        }

        /// <summary>
        /// Creates a ExternalAssetModel To ViewModel Mapping Observer to bind automatically.
        /// </summary>
        /// <param name="refExternalAssetPropertyValueModel">The ExternalAssetPropertyValueModel.</param>
        /// <param name="refBindingTargetObject">The target object to bind.</param>
        /// <param name="strBindingTargetPropertyPath">The path to bind.</param>
        /// <param name="refBindingTargetedComposite">The IFWComposite of the target object.</param>
        public static void CreateMappingObserver(
            ExternalAssetPropertyValueModel refExternalAssetPropertyValueModel,
            object refBindingTargetObject,
            string strBindingTargetPropertyPath,
            IIFWComposite refBindingTargetedComposite)
        {
            // Fire-and-forget like the visual overload; the caller cannot dispose the observer
            // early.
            new ModelVMCompositeExternalAssetMappingObserver(refExternalAssetPropertyValueModel, refBindingTargetObject, strBindingTargetPropertyPath, refBindingTargetedComposite);
        }
        #endregion
    }
}

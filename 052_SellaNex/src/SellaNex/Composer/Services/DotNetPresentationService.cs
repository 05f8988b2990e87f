/*
 * Builds and tears down the runtime view model of a presentation for the composer.
 * GeneratePresentationRuntimeInstance first swaps a set of services in the shared services
 * locator, but only when a WPF application with a main window exists. It then upgrades the
 * presentation model and wraps it in a new PresentationVM. Assigning that object to ViewModel
 * moves references from the old view model to the new one, clears the selection and looks up the
 * matching design presentation and its definition. ClearPresentationRuntimeInstance reverses this.
 * Size and platform changes are passed to the base class first and then mirrored onto the current
 * view model.
 */
using SellaNex.Assets.Bindings.Services;
using SellaNex.Assets.Converters;
using SellaNex.Assets.Resolvers;
using SellaNex.Assets.Services;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.ExternalAssets;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Utilities;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Common.Services;
using SellaNex.Presentation.Model.Helpers;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.ViewModel.Bridge;
using SellaNex.Presentation.ViewModel.Services;
using SellaNex.Presentation.Visuals.Presentation;
using SellaNex.Presentation.Visuals.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Error;
using SellaNex.ServicesLocator.Interfaces.FileWatcher;
using SellaNex.ServicesLocator.Services;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Composer.Services
{
    public class DotNetPresentationService : PresentationService
    {
        #region ViewModel

        /// <summary>
        /// Backing field for ViewModel; change it only through the property setter so that
        /// reference counts and the cached design presentation stay in step.
        /// </summary>
        private PresentationVM refViewModel;

        public PresentationVM ViewModel
        {
            get
            {
                return refViewModel;
            }

            // The setter does nothing when the same instance is assigned again, so reassigning
            // never adds a second reference or clears the selection.
            private set
            {
                if (refViewModel != value)
                {
                    PresentationVM refOldVM = refViewModel;
                    refViewModel = value;
                    HandleViewModelChanged(refOldVM, refViewModel);

                    if (refViewModel != null && refViewModel.Model != null)
                    {
                        // The definition and the composite are both fetched under the "PS_SetVM"
                        // tag, and each is released under that same tag right after, so the lookup
                        // leaves no reference held under it.
                        PresentationDefinition = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition(refViewModel.Model, "PS_SetVM") as DesignLocalPresentationDefinitionVM;
                        PresentationDefinition.RemoveReference("PS_SetVM");
                        Presentation = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refViewModel.Model, "PS_SetVM") as DesignLocalPresentationVM;
                        Presentation.RemoveReference("PS_SetVM");
                    }
                    else
                    {
                        // With no view model, or one without a model, both cached design objects
                        // are cleared so they cannot point at a previous presentation.
                        PresentationDefinition = null;
                        Presentation = null;
                    }
                }
            }
        }

        /// <summary>
        /// The old view model has its Model detached before its reference is dropped, and the new
        /// one gains a reference. The selection is cleared only if a selection service is
        /// registered.
        /// </summary>
        protected void HandleViewModelChanged(PresentationVM refOldValue, PresentationVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.Model = null;
                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference();
            }

            if (ServicesLocator.HasService<ISelectionService>())
                ServicesLocator.Resolve<ISelectionService>().UnselectAll(true);
        }

        #endregion

        public DotNetPresentationService(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        /// <summary>
        /// Resultat : viewmodel à jour
        /// </summary>
        public override OpenProjectResult GeneratePresentationRuntimeInstance()
        {
            // Outside a running WPF application with a main window, this whole block is skipped
            // and whatever services are already registered stay in use.
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                ServicesLocator.Remove<IIFWErrorService>();
                ServicesLocator.Add<IIFWErrorService>(new PlayerPreviewErrorService(ServicesLocator));

                ServicesLocator.Remove<IIFWUriResolver>();
                ServicesLocator.Add<IIFWUriResolver>(new IFWUriResolver(ServicesLocator));

                ServicesLocator.Remove<IIFWBindingService>();
                ServicesLocator.Add<IIFWBindingService>(new PlayerBindingService(ServicesLocator));

                // Unlike the other services, the converters service is disposed before removal,
                // and only when one is registered; it is always added again below.
                if (ServicesLocator.HasService<IIFWConvertersService>())
                {
                    ServicesLocator.Resolve<IIFWConvertersService>().Dispose();
                    ServicesLocator.Remove<IIFWConvertersService>();
                }

                ServicesLocator.Add<IIFWConvertersService>(new IFWConvertersService());

                ServicesLocator.Remove<IIFWCompositeControllerService>();
                ServicesLocator.Add<IIFWCompositeControllerService>(new SellaNex.Presentation.Visuals.Services.CompositeControllerService());

                ServicesLocator.Remove<IIFWFileWatchersService>();
                ServicesLocator.Add<IIFWFileWatchersService>(new IFWDefaultFileWatchersService());

                ServicesLocator.Remove<IPresentationModelService>();
                // The new model service is given the current PresentationModel, so it must be
                // created after that model is set.
                ServicesLocator.Add<IPresentationModelService>(new PresentationModelService() { PresentationModel = PresentationModel });

                ServicesLocator.Remove<IExperienceStylesService>();
                ServicesLocator.Add<IExperienceStylesService>(new ComposerExperienceStylesService());
                // Styles are loaded twice: first from the service's default directory, then from
                // the presentation model itself.
                string strStylesDirectory = ServicesLocator.Resolve<IExperienceStylesService>().GetDefaultStylesDirectory();
                ServicesLocator.Resolve<IExperienceStylesService>().LoadStyles(strStylesDirectory);
                ServicesLocator.Resolve<IExperienceStylesService>().LoadStyles(PresentationModel);

                ServicesLocator.Remove<IServerRestrictionsService>();
                ServicesLocator.Add<IServerRestrictionsService>(new ServerRestrictionsService(ServicesLocator));
                // Restrictions are loaded right after the service is registered, so they are
                // available before the model is upgraded below.
                ServicesLocator.Resolve<IServerRestrictionsService>().LoadRestrictions();
            }

            // The timing starts after the service setup. It covers the model upgrades and view
            // model creation and ends before the events are raised.
            var watch = new System.Diagnostics.Stopwatch();
            watch.Start();

            // The model upgrades run inside the DisableUndoManager scope, and view model creation
            // runs in a nested EnableUndoManager scope. Both scopes are disposed when the method
            // returns.
            using (UndoHelper.DisableUndoManager(ServicesLocator))
            {
                // upgrade the model
                ExternalAssetBridge bridge = new ExternalAssetBridge(ServicesLocator);
                bridge.Upgrade(PresentationModel);

                // The second upgrade step is optional and runs only when a presentation bridge
                // service is registered, after the external asset upgrade.
                if (ServicesLocator.HasService<IPresentationBridgeService>())
                {
                    var zeBridge = ServicesLocator.Resolve<IPresentationBridgeService>();
                    zeBridge.Upgrade(PresentationModel);
                }

                // create the viewmodel
                using (UndoHelper.EnableUndoManager(ServicesLocator))
                {
                    PresentationVM pViewModel = new PresentationVM(ServicesLocator, PresentationModel);
                    // Assigning through the property, rather than the field, triggers the
                    // reference handling and the design composite lookup.
                    ViewModel = pViewModel;

                    // With no spaces nothing is set. Otherwise the name of the first space, index
                    // 0, becomes the current space in design mode.
                    if (PresentationModel.Spaces.Count > 0)
                    {
                        SellaNex.Presentation.Common.Services.PlayerRuntimeStatusHelper.SetCurrentSpaceNameInDesignMode(ServicesLocator, PresentationModel.Spaces[0].Name);
                    }

                    watch.Stop();
                    // A failure while logging is swallowed so that it cannot stop the project from
                    // opening.
                    try { Logger.Info(string.Format("Deserialization time: {0}", watch.ElapsedMilliseconds)); }
                    catch { }

                    // The three events are raised in this order, after the view model is assigned
                    // and the timing is logged.
                    RaiseDeserializedEvent();
                    RaiseDeserializedAndInitializedEvent();
                    RaiseParsedEvent();

                    // Success is the only result returned here; any failure earlier in the method
                    // leaves as an exception.
                    return new OpenProjectResult() { IsSuccess = true, ReturnCode = OpenProjectReturnCode.None };
                }
            }
        }

        public override void ClearPresentationRuntimeInstance()
        {
            // The converters service is disposed and unregistered, which matches the replacement
            // made when the instance is generated.
            if (ServicesLocator.HasService<IIFWConvertersService>())
            {
                ServicesLocator.Resolve<IIFWConvertersService>().Dispose();
                ServicesLocator.Remove<IIFWConvertersService>();
            }

            if (ViewModel != null)
            {
                // The view model is disposed only when nothing still holds a reference to it.
                // Assigning null below then detaches its model and releases the reference that the
                // setter took.
                if (ViewModel.ReferencesCount == 0)
                    ViewModel.Dispose();
            }

            // This runs through the setter, which also clears Presentation and
            // PresentationDefinition and clears the selection.
            ViewModel = null;

            RaisePresentationRuntimeInstanceClearedEvent();
        }

        /// <summary>
        /// The base class is updated first, and the view model is updated only if one exists.
        /// </summary>
        public override void ChangePresentationSize(int dWidth, int dHeight)
        {
            base.ChangePresentationSize(dWidth, dHeight);

            if (ViewModel != null)
            {
                ViewModel.Width = dWidth;
                ViewModel.Height = dHeight;
            }
        }

        public override void ChangePresentationPlatform(Platform platform)
        {
            base.ChangePresentationPlatform(platform);

            if (ViewModel != null)
            {
                // As with the size, the platform is applied to the base class before it is
                // mirrored onto the view model.
                ViewModel.Platform = platform;
            }
        }

        /// <summary>
        /// Because the body is empty and the base implementation is not called, removing an
        /// obsolete property causes no action in this service.
        /// </summary>
        protected override void OnObsoletePropertyRemoved(SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel source, SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeEventArgs<SellaNex.Presentation.Model.Properties.PropertyModel> e)
        {
            // do nothing
        }
    }
}

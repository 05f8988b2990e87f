/*
 * Registers the .NET perspective's services in the shared services locator and builds the design
 * libraries, controllers and player wrapper that the base class exposes. The constructor adds the
 * long-lived group of services once. SwitchToPerspective adds a second group whose constructors
 * depend on services already registered. LeavePerspective removes that second group and the player
 * context service, and disposes only the converters service. Because of this, the constructor must
 * run before any switch, and each leave should follow a switch. CreatePngThumbnail asks the design
 * composite manager for a runtime instance of a visual model, renders its control into a bitmap
 * that fits a 100 by 100 box, then releases the composite reference it took.
 */
using System;
using System.ServiceModel;
using System.ComponentModel;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Composer.Wrapper;
using SellaNex.Composer.Common;
using System.Windows;

namespace SellaNex.Composer.Common.Perspective
{
    /// <summary>
    /// Class which provides player related ViewModel services
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class DotNetPlayerPerspectiveProviderVM :
        AbstractPlayerPerspectiveProviderVM
    {
        /// <summary>
        /// Name of this perspective
        /// </summary>
        public override string PerspectiveName
        {
            // This fixed name is passed to the design library and the design parts library in the
            // constructor, so changing it changes the name both libraries are created with.
            get { return ".NET"; }
        }

        /// <summary>
        /// Play available items library provider for this perspective
        /// </summary>
        public override Libraries.Extensibility.AbstractPlayerAvailableItemsLibraryVM PlayerAvailableItemsLibrary
        {
            // Assigned once in the constructor and not changed anywhere else in this class.
            get;protected set;
        }

        /// <summary>
        /// Model controller provider for this perspective
        /// </summary>
        public override AbstractModelControllerVM ModelController
        {
            get;protected set;
        }

        /// <summary>
        /// Run-Time controller provider for this perspective
        /// </summary>
        public override AbstractRuntimeControllerVM RuntimeController
        {
            get; protected set;
        }

        /// <summary>
        /// Play Wrapper provider for this perspective
        /// </summary>
        public override AbstractPlayerWrapper PlayerWrapper
        {
            get; protected set;
        }

        /// <summary>
        /// WorkFlow design library provider for this perspective
        /// </summary>
        public override Composer.Extensibility.Services.IComposerDesignLibrary DesignLibrary
        {
            get; protected set;
        }

        /// <summary>
        /// Design parts library provider for this perspective
        /// </summary>
        public override Composer.Extensibility.IDesignPartsLibrary DesignPartsLibrary
        {
            get; protected set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DotNetPlayerPerspectiveProviderVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // Shared services with any player 
            base.ServicesLocator.Add<ServicesLocator.Interfaces.Error.IIFWErrorService>(new Composer.Services.ComposerErrorService(this.ServicesLocator));
            // Each Add registers an instance under the interface given as its type argument. Many
            // of these constructors receive the locator itself rather than specific dependencies,
            // so they can look up other entries through it.
            base.ServicesLocator.Add<ServicesLocator.Interfaces.Timers.IIFWTimerService>(new SellaNex.Services.Timers.IFWDispatcherTimerService());
            base.ServicesLocator.Add<Animations.IIFWTasksSchedulerService>(new Composer.Services.ComposerTasksSchedulerService(this.ServicesLocator));
            base.ServicesLocator.Add<Assets.Services.IIFWContractsLibrary>(new Assets.Librairies.IFWContractsLibrary(this.ServicesLocator));
            base.ServicesLocator.Add<Assets.Services.IIFWDomainComponentsLibrary>(new Assets.Librairies.IFWDomainComponentsLibrary(this.ServicesLocator));
            base.ServicesLocator.Add<Assets.Services.IIFWAssetViewsLibrary>(new Assets.Librairies.IFWAssetViewsLibrary(this.ServicesLocator));
            base.ServicesLocator.Add<Assets.Services.IIFWViewControlsLibrary>(new Assets.Librairies.IFWViewControlsLibrary(this.ServicesLocator));
            base.ServicesLocator.Add<Assets.Services.IIFWContainersLibrary>(new Assets.Librairies.IFWContainersLibrary(this.ServicesLocator));
            base.ServicesLocator.Add<Assets.Services.IIFWStylesLibrary>(new Assets.Librairies.IFWStylesLibrary(this.ServicesLocator));
            base.ServicesLocator.Add<Assets.Services.IIFWCollectionViewsLibrary>(new Assets.Librairies.IFWCollectionViewsLibrary(this.ServicesLocator));
            base.ServicesLocator.Add<Assets.Services.IIFWInputVisualViewsLibrary>(new Assets.Librairies.IFWInputVisualViewsLibrary(this.ServicesLocator));
            base.ServicesLocator.Add<Presentation.Services.IPlayerDomainComponentsLibrary>(new Presentation.Librairies.PlayerDomainComponentsLibrary());
            base.ServicesLocator.Add<Presentation.Services.IPlayerViewsLibrary>(new Presentation.Librairies.PlayerViewsLibrary(this.ServicesLocator));
            // The runtime status service is marked as being in design mode, because the player
            // runs inside the composer here rather than as a standalone runtime.
            base.ServicesLocator.Add<IIFWRuntimeService>(new Presentation.Common.Services.PlayerRuntimeStatusService(false, false) { IsInDesignMode = true });
            base.ServicesLocator.Add<Presentation.Model.Services.IPlayerNamingService>(new Presentation.Model.Services.PlayerNamingService(base.ServicesLocator));
            // Dialogs are configured with the HTML IPC type for this perspective.
            base.ServicesLocator.Add<Presentation.Common.Services.Dialogs.IDialogService>(new Presentation.Common.Services.Dialogs.DialogService(Presentation.Common.Services.Dialogs.DialogInfo.IPCType.HTML));
            base.ServicesLocator.Add<Contracts.Services.IFileService>(new Composer.Services.FileService());            
            base.ServicesLocator.Add<Contracts.Services.IPresentationService>(new Composer.Services.DotNetPresentationService(this.ServicesLocator));
            base.ServicesLocator.Add<Contracts.Services.ISelectionService>(new Composer.Services.SelectionService(this.ServicesLocator));
            base.ServicesLocator.Add<Contracts.Services.IStencilsService>(new Composer.Services.StencilsService(this.ServicesLocator));
            base.ServicesLocator.Add<ServicesLocator.Interfaces.FileWatcher.IIFWFileWatchersService>(new ServicesLocator.Services.IFWDefaultFileWatchersService());
            base.ServicesLocator.Add<Extensibility.Services.IVisualGuidesManagementService>(new Composer.Services.VisualGuidesManagementService());
            base.ServicesLocator.Add<Contracts.Services.IExtensionCommandService>(new Composer.Services.ExtensionCommandService());
            // LeavePerspective removes this service, and SwitchToPerspective registers a new
            // instance only when none is present. On the first switch this constructor instance is
            // kept; after a leave, a fresh one is created.
            base.ServicesLocator.Add<Presentation.Services.IPlayerContextService>(new Composer.Services.PlayerContextService(this.ServicesLocator));
            base.ServicesLocator.Add<Services.Events.IEventAggregator>(new Services.Events.EventAggregator());
            base.ServicesLocator.Add<Extensibility.Services.IPPTImportersLibrary>(new Presentation.Librairies.PPTImportersLibrary(ServicesLocator));
            base.ServicesLocator.Add<Extensibility.Services.IFolderImportersLibrary>(new Presentation.Librairies.FolderImportersLibrary(ServicesLocator));
            base.ServicesLocator.Add<Contracts.Services.IUndoManagerService>(new Composer.Services.UndoManagerService(this.ServicesLocator));
            base.ServicesLocator.Add<Extensibility.Contracts.ICopyPasteService>(new Composer.Services.DotNetCopyPasteService(this.ServicesLocator));
            base.ServicesLocator.Add<Composer.Extensibility.Services.ICopyPainterService>(new Composer.Services.CopyPainterService(this.ServicesLocator));
            base.ServicesLocator.Add<Presentation.Common.Services.Dialogs.IWaitingDialogService>(new Composer.Services.WaitingDialogService());
            base.ServicesLocator.Add<Composer.Extensibility.Services.IInteractivityService>(new Composer.Services.Services.Interactivity.InteractivityService());
            base.ServicesLocator.Add<Composer.Services.IFileExceptionService>(new Composer.Services.FileExceptionService());
            base.ServicesLocator.Add<Contracts.Services.IRemotingManagerService>(new Composer.Services.RemotingManagerService());
            base.ServicesLocator.Add<Common.Interfaces.Services.IDesignCompositeManager>(new Composer.Services.Services.DesignCompositeManager.DesignCompositeManager(ServicesLocator));
            base.ServicesLocator.Add<Contracts.Services.IDragAndDropManager>(new Composer.Services.DragAndDropManager(ServicesLocator));
            // The optimizer service is kept in a local so that optimizers can be attached to it
            // right after it is registered.
            var lOptimizerService = new Composer.Common.Services.Optimizer.PresentationOptimizerService();
            base.ServicesLocator.Add<Composer.Common.Services.Optimizer.IPresentationOptimizerService>(lOptimizerService);

            // Resource optimizers
            lOptimizerService.AddResourceOptimizer(new Composer.Common.Services.Optimizer.Images.ImageOptimizer());

            // Asset optimizers
            lOptimizerService.AddAssetOptimizer(new Composer.Common.Services.Optimizer.Videos.VideoAssetOptimizer());
            // This gives one resource optimizer for images and two asset optimizers, one for video
            // and one for documents.
            lOptimizerService.AddAssetOptimizer(new Composer.Common.Services.Optimizer.Document.DocumentAssetOptimizer());

            base.ServicesLocator.Add<Composer.Extensibility.Services.IAttachmentDesignLibrary>(new Presentation.Librairies.AttachementDesignLibrary(this.ServicesLocator));
            base.ServicesLocator.Add<Composer.Common.IEnumDesignLibrary>(new Composer.Libraries.Extensibility.EnumDesignLibrary(this.ServicesLocator));

            base.ServicesLocator.Add<Assets.Services.IIFWCompositeControllerService>(new Presentation.Visuals.Services.CompositeControllerService());
            base.ServicesLocator.Add<Presentation.Services.IPlayerExportInterfaceService>(new Presentation.Services.PlayerExportInterfaceService());

            // The input manager is also kept in a local so that its per-type input visuals can be
            // configured after registration.
            var lInputManagerSvc = new Assets.Inputs.Services.IFWInputManagerService();
            base.ServicesLocator.Add<Assets.Inputs.Services.IIFWInputManagerService>(lInputManagerSvc);
            // String and Char input both use the "Keyboard"/"Alphanumeric" visual, while Number
            // uses "Keyboard"/"Numeric". Any other data type keeps whatever the service does by
            // default.
            lInputManagerSvc.SetInputVisualConfigurationForDataType(Assets.Inputs.IFWInputDataType.String, "Keyboard", "Alphanumeric");
            lInputManagerSvc.SetInputVisualConfigurationForDataType(Assets.Inputs.IFWInputDataType.Char, "Keyboard", "Alphanumeric");
            lInputManagerSvc.SetInputVisualConfigurationForDataType(Assets.Inputs.IFWInputDataType.Number, "Keyboard", "Numeric");

            base.ServicesLocator.Add<Presentation.ViewModel.Bridge.IPresentationBridgeService>(new Presentation.ViewModel.Bridge.PresentationBridgeService(this.ServicesLocator));
            var lDeviceSvc = new ServicesLocator.Services.IFWDeviceService();
            base.ServicesLocator.Add<IIFWDeviceService>(lDeviceSvc);
            // Autoplay is turned off on the device service while in the composer.
            lDeviceSvc.IsAutoplayAllowed = false;

            // Both design libraries receive the locator after every service above has been added,
            // together with the perspective name ".NET".
            DesignLibrary = new Composer.Libraries.Extensibility.ComposerDesignLibrary(this.ServicesLocator, PerspectiveName);
            DesignPartsLibrary = new Composer.Extensibility.DesignPartsLibrary(this.ServicesLocator, PerspectiveName);

            PlayerAvailableItemsLibrary = new Composer.Libraries.Extensibility.DotNetPlayerAvailableItemsLibraryVM(base.ServicesLocator);

            // The model and runtime controllers share the same locator as everything else.
            ModelController = new DotNetModelControllerVM(base.ServicesLocator);

            RuntimeController = new DotNetRuntimeControllerVM(base.ServicesLocator);

            // The wrapper is built last because it takes RuntimeController and DesignPartsLibrary
            // as arguments. Moving this line above their assignments would pass null values.
            PlayerWrapper = new DotNetPlayerWrapper(base.ServicesLocator, RuntimeController, DesignPartsLibrary);

        }

        #region IPerspectiveVM Members


        /// <summary>
        /// Action executed when switching to DotNet perspective
        /// </summary>
        public override void SwitchToPerspective()
        {
            // This guard keeps the first switch from adding a second player context service while
            // the constructor's instance is still present. It restores the service after a
            // LeavePerspective has removed it.
            if (!base.ServicesLocator.HasService<Presentation.Services.IPlayerContextService>())
                base.ServicesLocator.Add<Presentation.Services.IPlayerContextService>(new Composer.Services.PlayerContextService(this.ServicesLocator));
            // Add services that require existing services instances in services locator
            base.ServicesLocator.Add<Assets.Services.IIFWUriResolver>(new Assets.Resolvers.IFWUriResolver(this.ServicesLocator));
            // These services are added without a HasService check, so each switch expects the
            // previous leave to have removed them first.
            base.ServicesLocator.Add<Assets.Bindings.Services.IIFWBindingService>(new Presentation.ViewModel.Services.PlayerBindingService(this.ServicesLocator));
            base.ServicesLocator.Add<Assets.Converters.IIFWConvertersService>(new Assets.Converters.IFWConvertersService());
            base.ServicesLocator.Add<Assets.Services.IIFWVisualControlsFactory>(new Presentation.View.PlayerVisualControlsFactory());
            base.ServicesLocator.Add<Assets.Services.IIFWUriAliasesService>(new Presentation.ViewModel.Interpreter.PlayerUriAliasesService(this.ServicesLocator));
            base.ServicesLocator.Add<Composer.Extensibility.Librairies.IResourceFamilyLibrary>(new Composer.Libraries.Extensibility.ResourceFamilyLibrary(this.ServicesLocator));
            base.ServicesLocator.Add<Contracts.Services.IResourcesLibraryService>(new Composer.Services.ResourcesLibraryService(this.ServicesLocator));
            base.ServicesLocator.Add<Assets.ExternalAssets.Descriptor.IIFWExternalAssetDescriptorManager>(new Assets.ExternalAssets.Descriptor.IFWExternalAssetDescriptorManager());
        }

        /// <summary>
        /// Action executed when leaving DotNet perspective
        /// </summary>
        public override void LeavePerspective()
        {
            // Remove and dispose services instancie in SwitchTo method
            base.ServicesLocator.Remove<Presentation.Services.IPlayerContextService>();
            // The player context service is removed here even though it was added in the
            // constructor; a later switch registers it again.
            base.ServicesLocator.Remove<Assets.Bindings.Services.IIFWBindingService>();
            // Only the converters service is disposed before removal.
            if (base.ServicesLocator.HasService<Assets.Converters.IIFWConvertersService>())
            {
                // Only this service is resolved and disposed before removal, and only when it is
                // present, so a leave without a prior switch skips it.
                base.ServicesLocator.Resolve<Assets.Converters.IIFWConvertersService>().Dispose();
                base.ServicesLocator.Remove<Assets.Converters.IIFWConvertersService>();
            }
            // Unlike the converters service, these removals are not guarded by HasService and do
            // not dispose the instances they remove.
            base.ServicesLocator.Remove<Assets.Services.IIFWUriResolver>();
            base.ServicesLocator.Remove<Assets.Services.IIFWVisualControlsFactory>();
            base.ServicesLocator.Remove<Assets.Services.IIFWUriAliasesService>();            
            base.ServicesLocator.Remove<SellaNex.Composer.Extensibility.Librairies.IResourceFamilyLibrary>();
            base.ServicesLocator.Remove<Contracts.Services.IResourcesLibraryService>();
            base.ServicesLocator.Remove<Assets.ExternalAssets.Descriptor.IIFWExternalAssetDescriptorManager>();
            
        }

        /// <summary>
        /// Create a PNG thumbnail of the given visual
        /// </summary>
        public override System.Windows.Media.Imaging.BitmapFrame CreatePngThumbnail(VisualModel refVisualModel)
        {

            // The result stays null on every path that fails to produce an image: no composite,
            // wrong runtime type, no control, zero size or an exception.
            System.Windows.Media.Imaging.BitmapFrame lResult = null;

            // The key string identifies this caller's reference to the composite definition. The
            // same literal is released below, so the two must stay identical.
            var lCompositeDefinition = ServicesLocator.Resolve<Common.Interfaces.Services.IDesignCompositeManager>()
                .GetDesignCompositeDefinition(refVisualModel, "DotNetPPP_CPngT");

            // A thumbnail is only attempted when the runtime instance is a visual view model,
            // because that type exposes the VisualControl to render.
            if (lCompositeDefinition != null && lCompositeDefinition.RuntimeInstanceId != null &&
                lCompositeDefinition.RuntimeInstanceId is Assets.Visuals.IFWVisualVM)
            {
                // The control comes from the composite's runtime instance, not from the visual
                // model passed in.
                Assets.Controls.IIFWVisualControl lRootControl = (lCompositeDefinition.RuntimeInstanceId as Assets.Visuals.IFWVisualVM).VisualControl;

                if (lRootControl != null && lRootControl is UIElement)
                {
                    try
                    {
                        FrameworkElement lVisualControl = (lRootControl as FrameworkElement);
                        // A control with zero width or height has no aspect ratio and nothing to
                        // render, so it yields no thumbnail. This check also prevents a division
                        // by zero below.
                        if (lVisualControl.ActualWidth != 0 && lVisualControl.ActualHeight != 0)
                        {
                            double lDesiredWidth = 100;
                            double lDesiredHeigth = 100;

                            // Wider controls keep a width of 100 and get a reduced height; other
                            // controls keep a height of 100 and get a reduced width. For example,
                            // 400x200 gives a ratio of 2, so the box is 100x50. A control of
                            // 150x300 gives a ratio of 0.5, so the box is 50x100. A square control
                            // has a ratio of exactly 1, falls to the else branch, and stays
                            // 100x100.
                            double lAspectRatio = lVisualControl.ActualWidth / lVisualControl.ActualHeight;
                            if (lAspectRatio > 1)
                            {
                                lDesiredHeigth = lDesiredWidth / lAspectRatio;
                            }
                            else
                            {
                                lDesiredWidth = lDesiredHeigth * lAspectRatio;
                            }
                            // The computed box is passed with Uniform stretch and centre
                            // alignment, so the control is scaled to fit while keeping its
                            // proportions.
                            lResult = SellaNex.Helpers.IFWScreenshotMaker.GetBitmapFrameFromUIElement(lVisualControl,
                                                                                  lDesiredWidth, lDesiredHeigth,
                                                                                  System.Windows.Media.Stretch.Uniform,
                                                                                  System.Windows.Media.AlignmentX.Center,
                                                                                  System.Windows.Media.AlignmentY.Center);
                        }
                    }
                    catch (Exception)
                    {
                        // Any rendering failure is turned into a null thumbnail instead of
                        // propagating to the caller.
                        lResult = null;
                    }

                }

                // This release sits outside the try, so it runs whether or not rendering
                // succeeded, for every definition that passed the type check above.
                lCompositeDefinition.RemoveReference("DotNetPPP_CPngT");
            }

            // Callers get either a bitmap frame no larger than 100x100 or null.
            return lResult;
        }
        #endregion
    }
}

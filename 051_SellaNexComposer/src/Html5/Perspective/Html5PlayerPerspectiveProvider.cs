/*
 * Builds the HTML perspective of the composer. Its constructor registers a large set of services
 * in the shared locator, then creates the design libraries, the available-items library and the
 * model, runtime and player-wrapper controllers, all given that same locator. Because the services
 * are registered first, any library or controller that resolves a service while being constructed
 * finds it there. Two resource libraries exist only while the perspective is active:
 * SwitchToPerspective adds them and LeavePerspective removes them, so those calls come in pairs.
 */
using SellaNex.Composer.Common.Perspective;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility.Contracts;
using SellaNex.Composer.Extensibility.Librairies;
using SellaNex.Composer.Extensibility.PlugIns;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.Libraries;
using SellaNex.Composer.Libraries.Extensibility;
using SellaNex.Composer.Services;
using SellaNex.Composer.Wrapper;
using SellaNex.Presentation.Common.Services;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Librairies;
using SellaNex.Presentation.Model.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Error;
using SellaNex.ServicesLocator.Services;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SellaNex.ServicesLocator.Interfaces.FileWatcher;
using SellaNex.Composer.Services.Services.DesignCompositeManager;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Services.Services.Interactivity;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Services.Optimizer;
using SellaNex.Composer.Common.Services.Optimizer.Images;
using SellaNex.Composer.Common.Services.Optimizer.Videos;
using System.Windows.Media.Imaging;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Composer.Common.Services.Optimizer.Document;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Composer.Common.Services.Events;

namespace SellaNex.Composer.Html5.Perspective
{
    public class Html5PlayerPerspectiveProvider : AbstractPlayerPerspectiveProviderVM
    {
        #region Override

        /// <summary>
        /// Same string as the AssociatedPerspective value on DotNetComposerDesignPlugIn, and passed
        /// to both design libraries in the constructor.
        /// </summary>
        public override string PerspectiveName
        {
            get { return "HTML"; }
        }

        /// <summary>
        /// These overrides have protected setters and are assigned once, in the constructor;
        /// nothing in this class reassigns them.
        /// </summary>
        public override AbstractPlayerAvailableItemsLibraryVM PlayerAvailableItemsLibrary { get; protected set; }

        public override AbstractModelControllerVM ModelController { get; protected set; }

        public override AbstractRuntimeControllerVM RuntimeController { get; protected set; }

        public override AbstractPlayerWrapper PlayerWrapper { get; protected set; }

        public override IComposerDesignLibrary DesignLibrary { get; protected set; }

        public override IDesignPartsLibrary DesignPartsLibrary { get; protected set; }

        #endregion // Override

        /// <summary>
        /// Registration order is services, then libraries, then controllers, all into the locator
        /// given to the base, so every holder of that locator shares these instances.
        /// </summary>
        public Html5PlayerPerspectiveProvider(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            #region Services

            ServicesLocator.Add<IIFWErrorService>(new SellaNex.Composer.Services.ComposerErrorService(ServicesLocator));

            // The object initializer sets IsInDesignMode before the instance is passed to Add, so
            // the registered service reports design mode from the moment it is available.
            ServicesLocator.Add<IIFWRuntimeService>(new PlayerRuntimeStatusService(false, false)
            {
                IsInDesignMode = true
            });

            ServicesLocator.Add<IPlayerNamingService>(new PlayerNamingService(ServicesLocator));

            ServicesLocator.Add<IDialogService>(new DialogService(17));

            ServicesLocator.Add<IFileService>(new SellaNex.Composer.Services.FileService());

            ServicesLocator.Add<IPresentationService>(new Html5PresentationService(ServicesLocator));

            ServicesLocator.Add<ISelectionService>(new SellaNex.Composer.Services.SelectionService(ServicesLocator));

            ServicesLocator.Add<IStencilsService>(new SellaNex.Composer.Services.StencilsService(ServicesLocator));

            ServicesLocator.Add<IIFWFileWatchersService>(new IFWDefaultFileWatchersService());

            ServicesLocator.Add<IVisualGuidesManagementService>(new SellaNex.Composer.Services.VisualGuidesManagementService());

            ServicesLocator.Add<IExtensionCommandService>(new ExtensionCommandService());

            ServicesLocator.Add<IEventAggregator>(new EventAggregator());

            ServicesLocator.Add<IPPTImportersLibrary>(new PPTImportersLibrary(ServicesLocator));

            ServicesLocator.Add<IFolderImportersLibrary>(new FolderImportersLibrary(ServicesLocator));

            ServicesLocator.Add<IUndoManagerService>(new UndoManagerService(ServicesLocator));

            ServicesLocator.Add<ICopyPasteService>(new Html5CopyPasteService(ServicesLocator));

            ServicesLocator.Add<ICopyPainterService>(new CopyPainterService(ServicesLocator));

            ServicesLocator.Add<IWaitingDialogService>(new WaitingDialogService());

            ServicesLocator.Add<IInteractivityService>(new InteractivityService());

            ServicesLocator.Add<IFileExceptionService>(new FileExceptionService());

            ServicesLocator.Add<IDesignCompositeManager>(new DesignCompositeManager(ServicesLocator));

            ServicesLocator.Add<IDragAndDropManager>(new DragAndDropManager(ServicesLocator));

            // Kept in a local so that optimizers can be attached after registration; the object
            // registered is the one configured on the next lines.
            PresentationOptimizerService presentationOptimizerService = new SellaNex.Composer.Common.Services.Optimizer.PresentationOptimizerService();
            ServicesLocator.Add<IPresentationOptimizerService>(presentationOptimizerService);
            // Adds one resource optimizer for images and two asset optimizers, for video and for
            // documents.
            presentationOptimizerService.AddResourceOptimizer(new ImageOptimizer());
            presentationOptimizerService.AddAssetOptimizer(new VideoAssetOptimizer());
            presentationOptimizerService.AddAssetOptimizer(new DocumentAssetOptimizer());

            ServicesLocator.Add<IAttachmentDesignLibrary>(new AttachementDesignLibrary(ServicesLocator));

            ServicesLocator.Add<IEnumDesignLibrary>(new EnumDesignLibrary(ServicesLocator));
            
            // As with the optimizer, the instance is registered first and then configured, here
            // with autoplay turned off.
            IFWDeviceService deviceService = new IFWDeviceService();
            ServicesLocator.Add<IIFWDeviceService>(deviceService);
            deviceService.IsAutoplayAllowed = false;

            #endregion // Services

            #region Library

            // Both design libraries are scoped by PerspectiveName, so they are built for "HTML".
            DesignLibrary = new ComposerDesignLibrary(ServicesLocator, PerspectiveName);

            DesignPartsLibrary = new DesignPartsLibrary(ServicesLocator, PerspectiveName);

            PlayerAvailableItemsLibrary = new Html5PlayerAvailableItemsLibraryVM(ServicesLocator);

            #endregion // Library

            #region Controller

            // Controllers are created last, so the locator they receive already holds every
            // service registered above.
            ModelController = new Html5ModelControllerVM(ServicesLocator);

            RuntimeController = new Html5RuntimeControllerVM(ServicesLocator);

            PlayerWrapper = new Html5PlayerWrapper(ServicesLocator);

            #endregion // Controller
        }

        #region Event listerners

        /// <summary>
        /// The resource family and resources library services are not registered in the
        /// constructor, so they are unavailable until the first switch to this perspective; each
        /// switch adds fresh instances.
        /// </summary>
        public override void SwitchToPerspective()
        {
            ServicesLocator.Add<IResourceFamilyLibrary>(new ResourceFamilyLibrary(ServicesLocator));
            ServicesLocator.Add<IResourcesLibraryService>(new ResourcesLibraryService(ServicesLocator));
        }

        /// <summary>
        /// Removes only the two services added by SwitchToPerspective and leaves the constructor's
        /// services in place.
        /// </summary>
        public override void LeavePerspective()
        {
            ServicesLocator.Remove<IResourceFamilyLibrary>();
            ServicesLocator.Remove<IResourcesLibraryService>();
        }

        #endregion // Event listeners

        /// <summary>
        /// Returns null for every visual model, so callers get no PNG thumbnail from this
        /// perspective.
        /// </summary>
        public override System.Windows.Media.Imaging.BitmapFrame  CreatePngThumbnail(VisualModel refVisualModel)
        {
            return null;
        }
    }
}

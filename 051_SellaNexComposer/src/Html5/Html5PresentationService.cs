/*
 * Prepares the HTML5 composer's runtime presentation from the presentation model it already holds.
 * When a WPF main window exists, it first swaps fresh error, file-watcher and model services into
 * the shared services locator. It then upgrades external assets, and the bridge if one is
 * registered, with undo turned off. Finally it logs the elapsed time and raises the deserialized,
 * initialized and parsed events in turn.
 */
using System.Diagnostics;
using System.Windows;
using SellaNex.Composer.Common.ExternalAssets;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Services;
using SellaNex.Composer.Utilities;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Helpers;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.ViewModel.Bridge;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Error;
using SellaNex.ServicesLocator.Interfaces.FileWatcher;
using SellaNex.ServicesLocator.Services;

namespace SellaNex.Composer.Html5
{
    public class Html5PresentationService : PresentationService
    {
        public Html5PresentationService(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        public override OpenProjectResult GeneratePresentationRuntimeInstance()
        {
            // The service swaps happen only inside a running WPF application with a main window;
            // otherwise existing registrations stay.
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                // Removing before adding replaces any earlier registration instead of stacking a
                // second one.
                this.ServicesLocator.Remove<IIFWErrorService>();
                this.ServicesLocator.Add<IIFWErrorService>(new PlayerPreviewErrorService(this.ServicesLocator));

                this.ServicesLocator.Remove<IIFWFileWatchersService>();
                this.ServicesLocator.Add<IIFWFileWatchersService>(new IFWDefaultFileWatchersService());

                this.ServicesLocator.Remove<IPresentationModelService>();
                this.ServicesLocator.Add<IPresentationModelService>(new PresentationModelService { PresentationModel = this.PresentationModel });
            }

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            // Undo is off during both upgrades so their model changes stay out of undo history.
            UndoHelper.DisableUndoManager(this.ServicesLocator);

            var externalAssetBridge = new ExternalAssetBridge(ServicesLocator);
            externalAssetBridge.Upgrade(this.PresentationModel);

            // The bridge upgrade is optional and runs only when that service is registered.
            if (this.ServicesLocator.HasService<IPresentationBridgeService>())
            {
                var presentationBridgeService = this.ServicesLocator.Resolve<IPresentationBridgeService>();
                presentationBridgeService.Upgrade(this.PresentationModel);
            }

            UndoHelper.EnableUndoManager(this.ServicesLocator);

            stopwatch.Stop();
            // The logged figure covers only the upgrades, not the service swaps above it.
            Logger.Info(string.Format("Deserialization time: {0}", stopwatch.ElapsedMilliseconds));

            // Listeners get these three notifications in this fixed order.
            this.RaiseDeserializedEvent();
            this.RaiseDeserializedAndInitializedEvent();
            this.RaiseParsedEvent();

            // Success is returned without any check, so failures surface only as exceptions.
            return new OpenProjectResult { IsSuccess = true, ReturnCode = OpenProjectReturnCode.Success };
        }

        public override void ClearPresentationRuntimeInstance()
        {
            // Clearing only notifies listeners; nothing is reset here.
            this.RaisePresentationRuntimeInstanceClearedEvent();
        }

        public override void ChangePresentationSize(int dWidth, int dHeight)
        {
            base.ChangePresentationSize(dWidth, dHeight);
        }

        public override void ChangePresentationPlatform(Platform platform)
        {
            base.ChangePresentationPlatform(platform);
        }

        /// <summary>
        /// Left empty, this replaces whatever the base class does when an obsolete property is
        /// removed.
        /// </summary>
        protected override void OnObsoletePropertyRemoved(IFWTreeViewModel source, IFWTreeEventArgs<PropertyModel> e)
        {
        }
    }
}

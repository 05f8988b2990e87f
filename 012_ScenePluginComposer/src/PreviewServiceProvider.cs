using System;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Visuals.Presentation;
using SellaNex.ServicesLocator.Interfaces;

namespace Scene.Plugin.Composer
{
    /// <summary>
    /// Holds what a preview plays: the preview services locator (built by the scene panel), the
    /// presentation model, the space to start on and the play-only flag. Adds the presentation model
    /// service when the preview starts and removes it when the preview is disposed.
    /// </summary>
    public class PreviewServiceProvider : IDisposable
    {
        public IIFWServicesLocator ServicesLocator { get; protected set; }

        public PresentationModel PresentationModel { get; protected set; }

        public string StartSpaceName { get; protected set; }

        public bool PlayOnly { get; protected set; }

        /// <summary>
        /// Presentation played by the preview, once created.
        /// </summary>
        public PresentationVM Presentation { get; set; }

        public PreviewServiceProvider(IIFWServicesLocator refServicesLocator, PresentationModel refPresentationModel, string strStartSpaceName, bool bPlayOnly)
        {
            ServicesLocator = refServicesLocator;
            PresentationModel = refPresentationModel;
            StartSpaceName = strStartSpaceName;
            PlayOnly = bPlayOnly;
        }

        /// <summary>
        /// Adds the presentation model service for the previewed model.
        /// </summary>
        public void CreateServices()
        {
            ServicesLocator.Add<IPresentationModelService>(new PresentationModelService() { PresentationModel = PresentationModel });
        }

        /// <summary>
        /// Name of the screen the preview shows, or null before it shows one.
        /// </summary>
        public string GetCurrentScreenName()
        {
            if (Presentation != null && Presentation.CurrentScreen != null)
                return Presentation.CurrentScreen.Name;
            return null;
        }

        /// <summary>
        /// Logs the exception that ended the preview and gives the dialog service that reports it to
        /// the user (null when the preview has none).
        /// </summary>
        public IDialogService SendCrashReport(object objArguments)
        {
            ServicesLocator.WriteErrorEntry("Preview mode ended by an unexpected error", objArguments as Exception, IFWLogPriority.High);
            return ServicesLocator.HasService<IDialogService>() ? ServicesLocator.Resolve<IDialogService>() : null;
        }

        public void Dispose()
        {
            if (Presentation != null)
            {
                Presentation.RemoveReference();
                Presentation = null;
            }
            if (ServicesLocator != null && ServicesLocator.HasService<IPresentationModelService>())
                ServicesLocator.Remove<IPresentationModelService>();
        }
    }
}

using SellaNex.Assets.Controls;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using System;

namespace SellaNex.Assets.Services
{
    /// <summary>
    /// Every Request method here has a matching Release; hand each instance back through the
    /// Release call of the same kind.
    /// </summary>
    public interface IIFWVisualControlsFactory : IIFWService, IIFWServicesClient
    {
        #region Methods

        /// <summary>
        /// Gets an instance of a control for a given visual.
        /// </summary>
        /// <param name="refVisual">Visual</param>
        IIFWVisualControl RequestVisualControl(IFWVisualVM refVisual);

        /// <summary>
        /// Releases an inctance of a control for a given visual.
        /// </summary>
        /// <param name="refVisualControl">Visual control</param>
        void ReleaseVisualControl(IIFWVisualControl refVisualControl);

        /// <summary>
        /// Gets an instance of a control for a given visual.
        /// </summary>
        /// <param name="strRenderer">Renderer name</param>
        /// <param name="refVisual">Visual</param>
        IIFWVisualControl RequestVisualControlRendererAdapter(String strRenderer, IFWVisualVM refVisual);

        #endregion

        #region Loader Indicator

        /// <summary>
        /// Loader Indicator Style to load
        /// </summary>
        IFWStyleInfos LoadingIndicatorStyle
        { set; get; }

        /// <summary>
        /// Gets a new instance of the loader indicator library.
        /// </summary>
        IIFWLoadingIndicator RequestLoadingIndicator();

        /// <summary>
        /// Releases an instance of the loader indicator library.
        /// </summary>
        void ReleaseLoadingIndicator(IIFWLoadingIndicator refLoadingIndicator);

        #endregion

        #region Error Indicator

        /// <summary>
        /// Gets a new instance of the error indicator library.
        /// </summary>
        IIFWErrorIndicator RequestErrorIndicator();

        /// <summary>
        /// Releases an instance of the error indicator library.
        /// </summary>
        void ReleaseErrorIndicator(IIFWErrorIndicator refErrorIndicator);

        #endregion
    }
}

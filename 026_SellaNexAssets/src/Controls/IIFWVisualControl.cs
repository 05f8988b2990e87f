using System;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Visuals;

namespace SellaNex.Assets.Controls
{
    /// <summary>
    /// Base type for all visual controls
    /// </summary>
    public interface IIFWVisualControl : IDisposable, IIFWServicesClient
    {
        /// <summary>
        /// View model of the visual asset
        /// </summary>
        IFWVisualVM ViewModel { get; set; }


        /// <summary>
        /// Represent the view (i.e. the content) of this visual
        /// </summary>
        IIFWViewControl ViewControl { get; }

        /// <summary>
        /// Allow to know if the visual is requesting to be rendered as plain (even if the rendering device can do wonderful things)
        /// </summary>
        bool IsRequestingPlainRendering { get; set; }

        /// <summary>
        /// Event fired when the view control is changed
        /// </summary>
        event EventHandler ViewControlChanged;

        /// <summary>
        /// Event fired when the IsRequestingPlainRendering is changed
        /// </summary>
        event EventHandler IsRequestingPlainRenderingChanged;
    }
}

using SellaNex.Assets.Common;
using SellaNex.Assets.Controls;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using System;

namespace SellaNex.Assets.Services
{
    /// <summary>
    /// The attribute description reads IIFWVisualControlsLibrary while the interface is
    /// IIFWViewControlsLibrary; lookups by that description must use the attribute text.
    /// </summary>
    [IFWViewModelInterface(Description = "IIFWVisualControlsLibrary", Version = 1.0)]
    public interface IIFWViewControlsLibrary : IIFWService, IIFWServicesClient
    {
        #region Methods

        /// <summary>
        /// Creates a view control and that must be adapted to the view VM model renderer.
        /// </summary>
        /// <param name="refView">Corresponding view</param>
        IIFWViewControl CreateViewControl(IFWAbstractViewVM refView, String strRenderer = "WPF 2D");

        /// <summary>
        /// Releases a view control and that must be adpated to the view VM model renderer.
        /// </summary>
        /// <param name="refViewControl">Control to release</param>
        void ReleaseViewControl(IIFWViewControl refViewControl);

        #endregion

        #region Events

        /// <summary>
        /// Event fired when a view control has been created.
        /// </summary>
        event EventHandler<IFWGenericEventArgs<IIFWViewControl>> ViewControlCreated;

        #endregion
    }
}

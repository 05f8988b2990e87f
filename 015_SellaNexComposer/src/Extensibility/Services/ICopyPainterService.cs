using System;
using System.Collections.Generic;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Composer.Extensibility.Services
{
    /// <summary>
    /// Represents a service than can copy the properties of a element and paste
    /// it to anoter element.
    /// Paste is only possible with element of the same type (means composite model with the same factory).
    /// </summary>
    public interface ICopyPainterService : IIFWService, IIFWServicesClient
    {
        /// <summary>
        /// Gets a value indicating whether a copy has been performed and is
        /// pending a potential paste.
        /// </summary>
        /// <exception cref="InvalidOperationException">When there is no source item.</exception>
        Boolean IsCopyPainterPending { get; set; }

        /// <summary>
        /// Gets the CopyProperties command.
        /// </summary>
        IFWDelegateCommand CopyProperties { get; }

        /// <summary>
        /// Gets the PasteProperties command.
        /// It the painter is not pending, does nothing.
        /// </summary>
        IFWDelegateCommand PasteProperties { get; }

        /// <summary>
        /// Gets the ClearPainter command.
        /// </summary>
        IFWDelegateCommand ClearPainter { get; }

        /// <summary>
        /// Gets the arguments to use to consolidate the painter between two sessions
        /// during the same Composer SDK.
        /// Null when nothing known.
        /// </summary>
        /// <returns>Null or the arguments to consolidate the painter.</returns>
        List<CompositeModel> GetConsolidateCommandArgument();
    }
}

using System.Collections.Generic;

using SellaNex.Composer.Extensibility;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Composer.Extensibility.Contracts
{
    /// <summary>
    /// Defines the context provided to IClipboardOperation
    /// </summary>
    public interface IClipboardContext
    {
        #region Properties

        /// <summary>
        /// Gets the services locator.
        /// </summary>
        /// <value>The services locator.</value>
        IIFWServicesLocator ServicesLocator
        {
            // Services locator available to clipboard operations.
            get;
        }

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <value>The model.</value>
        AbstractModel Model
        {
            // Model carried by this clipboard context.
            get;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Pastes the specified copy.
        /// </summary>
        /// <param name="refContainer">The ref container.</param>
        /// <param name="lstNewSelection">The LST new selection.</param>
        /// <param name="bUseStrictContainer">if set to <c>true</c> [indicates true paste at the root].</param>
        void Paste(AbstractModel refContainer, List<AbstractModel> lstNewSelection, bool bUseStrictContainer = false);

        /// <summary>
        /// Finalizes the copy.
        /// </summary>
        void FinalizePaste();

        /// <summary>
        /// Releases the copy content.
        /// </summary>
        void ReleaseContent();
        #endregion
    }
}

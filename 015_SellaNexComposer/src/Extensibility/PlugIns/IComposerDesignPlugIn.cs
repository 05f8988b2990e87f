using System.Collections.Generic;
using SellaNex.Composer.Extensibility.Infos;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extensibility.PlugIns
{
    /// <summary>
    /// Defines the contract of a plug-in to define the design behaviors.
    /// </summary>
    public interface IComposerDesignPlugIn : IIFWPlugIn, IIFWServicesClient
    {
        /// <summary>
        /// Lists the available design infos.
        /// </summary>
        /// <returns>Design infos.</returns>
        List<CompositeDesignInfos> ListAvailableCompositeDesignInfos();

        /// <summary>
        /// Initializes the plug-in with a services locator.
        /// </summary>
        void InitializePlugIn(IIFWServicesLocator refServicesLocator);
    }
}

using System.Collections.Generic;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extensibility.PlugIns
{
    /// <summary>
    /// Represents the interface for the resource family plug-in. 
    /// </summary>
    public interface IResourceFamilyPlugIn : IIFWPlugIn, IIFWServicesClient
    {
        /// <summary>
        /// Lists the available resource families.
        /// </summary>
        /// <returns>Resource families.</returns>
        List<DesignResourceFamily> ListAvailableResourceFamily();
    }
}

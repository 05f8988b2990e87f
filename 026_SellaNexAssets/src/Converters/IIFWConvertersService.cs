using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.ExternalAssets.DomainComponents;
using System.Collections.Generic;
using SellaNex.SystemCore.Reflection;
using System;

namespace SellaNex.Assets.Converters
{
    /// <summary>
    /// Converters service interface
    /// </summary>
    public interface IIFWConvertersService : IIFWService, IIFWServicesClient, IDisposable
    {
        /// <summary>
        /// Get the list of native converters that can be applied
        /// </summary>
        /// <returns>The list of native converters</returns>
        List<IFWMethodInfo> GetNativeConverters();

        /// <summary>
        /// Apply the given converter
        /// </summary>
        /// <param name="converter">The name of the converter to apply</param>
        /// <param name="parameters">The data to be converter</param>
        /// <returns>The return value of the converter</returns>
        object Convert(string converter, Dictionary<string, object> parameters);

        /// <summary>
        /// Register an external converter
        /// </summary>
        /// <param name="externalAsset">The external asset component the converter belongs to</param>
        /// <param name="methodName">The name of the converter method</param>
        void RegisterExternalConverter(IFWExternalAssetDCVM externalAsset, string methodName);

    }
}

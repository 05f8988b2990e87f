/*
 * Keeps, per input data type, which view family, optional variation and optional style should edit
 * it. Configurations are registered by name, resolved to infos through the views library, and read
 * back by IFWInputVisualVM when a context arrives.
 */
namespace SellaNex.Assets.Inputs.Services
{
    using System;
    using System.Collections.Generic;
    using SellaNex.Assets.Infos;
    using SellaNex.Assets.Services;
    using SellaNex.Helpers;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.ServicesLocator.Interfaces.Logger;

    public class IFWInputManagerService : IIFWInputManagerService
    {
        public IIFWServicesLocator ServicesLocator { get; set; }

        protected Dictionary<IFWInputDataType, IFWInputVisualConfiguration> m_mapInputVisualTypeForData = new Dictionary<IFWInputDataType, IFWInputVisualConfiguration>();

        public void SetInputVisualConfigurationForDataType(IFWInputDataType refDataType, string strInputVisualFamily, 
            string strInputVisualVariation = null, string strInputVisualStyle = null)
        {
            // Without a locator or a views library, registration does nothing and logs nothing.
            if (ServicesLocator != null && ServicesLocator.HasService<IIFWInputVisualViewsLibrary>())
            {
                IIFWInputVisualViewsLibrary refViewsLib =
                    ServicesLocator.Resolve<IIFWInputVisualViewsLibrary>();

                if (!String.IsNullOrEmpty(strInputVisualFamily))
                {
                    IFWInputVisualFamilyInfos refInputVisualFamilyInfos 
                        = refViewsLib.GetInputVisualFamilyInfos(strInputVisualFamily);
                    if (refInputVisualFamilyInfos != null)
                    {
                        IFWInputVisualVariationInfos refInputVisualVariation = null;
                        if (!String.IsNullOrEmpty(strInputVisualVariation))
                        {
                            // An empty variation name stores a null Variation; a named one stores
                            // whatever the library returns for it.
                            refInputVisualVariation = refViewsLib.GetInputVisualVariationInfos(strInputVisualVariation);
                        }

                        // A later call for the same data type replaces the earlier configuration.
                        m_mapInputVisualTypeForData[refDataType] = new IFWInputVisualConfiguration
                        {
                            Family = refInputVisualFamilyInfos,
                            Variation = refInputVisualVariation,
                            Style = strInputVisualStyle
                        };
                    }
                    else
                    {
                        // An unknown family logs an error and leaves any earlier configuration for
                        // this data type in place.
                        IFWLoggerHelper.WriteErrorEntry(
                            ServicesLocator, "Input control family '" + strInputVisualFamily + "' can't be found", IFWLogPriority.Medium);
                    }
                }
                else
                {
                    IFWLoggerHelper.WriteErrorEntry(
                        ServicesLocator, "Input control family must not be null for data type '" + refDataType + "'", IFWLogPriority.Medium);
                }
            }
        }

        /// <summary>
        /// Returns null for a data type that was never configured.
        /// </summary>
        public IFWInputVisualConfiguration GetInputVisualForData(IFWInputDataType refDataType)
        {
            IFWInputVisualConfiguration refResult = null;
            m_mapInputVisualTypeForData.TryGetValue(refDataType, out refResult);
            return refResult;
        }
    }

    /// <summary>
    /// Holds a resolved family, an optional variation and a style name, which IFWInputVisualVM
    /// applies only when it is non-empty.
    /// </summary>
    public class IFWInputVisualConfiguration
    {
        public IFWInputVisualFamilyInfos Family { get; set; }
        public IFWInputVisualVariationInfos Variation { get; set; }
        public string Style { get; set; }
    }
}

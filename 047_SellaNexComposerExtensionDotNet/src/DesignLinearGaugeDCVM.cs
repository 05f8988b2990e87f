#region

using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extension.DotNet.Impactors;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator.Interfaces;

#endregion

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Design Component for a Linear Gauge PART
    /// </summary>
    [DesignPartDomainDefinition(Domain = "DefaultGauge")]
    public class DesignLinearGaugeDCVM : DesignPartDomainDefinitionVM
    {
        #region [Constructor(s)]

        /// <summary>
        /// Constructor of the Design Component for Linear Gauge PART
        /// </summary>
        /// <param name="refServicesLocator"> The service locator containing the services.</param>
        public DesignLinearGaugeDCVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        #endregion

        #region [Method(s)]

        /// <summary>
        /// Declare the Custom properties
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of DesignPropertyDefinitionVM associated to the Linear Gauge PART</returns>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Two image source properties are declared, each with its own default PNG. Both use
            // the label "Image", so they differ only by the wrapped property name.
            return new List<DesignPropertyDefinitionVM>
            {
                new DesignSourcePropertyDefinitionVM(ServicesLocator, this.Part, refCompositeDefinition.GetWrapperPropertyInfos(this.Part, "SourceEmptyGauge"), new DataUriValueModel { DataRelativePath = @"DefaultAssets/DefaultEmptyGauge.png" }, "Image"), new DesignSourcePropertyDefinitionVM(ServicesLocator, this.Part, refCompositeDefinition.GetWrapperPropertyInfos(this.Part, "SourceFullGauge"), new DataUriValueModel { DataRelativePath = @"DefaultAssets/DefaultFullGauge.png" }, "Image")
            };
        }

        /// <summary>
        /// Declare the properties to be hidden
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of properties to be hidden</returns>
        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Both gauge source properties are hidden to match the two custom definitions above. A
            // new gauge source added there also needs an entry here.
            List<string> baseGeneratedProperties = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);
            baseGeneratedProperties.Add("SourceEmptyGauge");
            baseGeneratedProperties.Add("SourceFullGauge");
            return baseGeneratedProperties;
        }
        #endregion
    }
}

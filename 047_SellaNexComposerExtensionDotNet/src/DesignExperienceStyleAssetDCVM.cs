#region

using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.ServicesLocator.Interfaces;

#endregion

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Design Component for a Experience Style Asset PART
    /// </summary>
    [DesignPartDomainDefinition(Domain = "ExperienceStyleAsset")]
    public class DesignExperienceStyleAssetDCVM : DesignPartDomainDefinitionVM
    {
        #region [Constructor(s)]

        /// <summary>
        /// Constructor of the Design Component for Experience Style Asset PART
        /// </summary>
        /// <param name="refServicesLocator"> The service locator containing the services.</param>
        public DesignExperienceStyleAssetDCVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        #endregion
    }
}

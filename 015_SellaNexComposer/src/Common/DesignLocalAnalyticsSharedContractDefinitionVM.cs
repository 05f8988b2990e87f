/*
 * Defines an analytics variant of the local shared contract definition view model. It reports a
 * fixed "Analytics" category and supplies a default icon set in which every slot (small, regular
 * and big, each with its hover state) points to the same pack URI image. Construction passes
 * straight to the base class.
 */
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Extensibility;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Contracts;


namespace SellaNex.Composer.Common
{
    public class DesignLocalAnalyticsSharedContractDefinitionVM : DesignLocalSharedContractDefinitionVM
    {
        /// <summary>
        /// Path to the analytics icon
        /// </summary>
        protected static readonly string AnalyticsIcon = @"pack://application:,,,/SellaNex.Composer.ExternalAssets;Component/Resources/Images/icon_analytics_32.png";
        
        /// <summary>
        /// Category
        /// </summary>
        public string Category
        {
            // The category is constant and does not depend on the wrapped model or its domain.
            get { return "Analytics"; }
        }

        public DesignLocalAnalyticsSharedContractDefinitionVM(IIFWServicesLocator refServicesLocator, ContractModel refModel)
            : base(refServicesLocator, refModel)
        {
        }

        protected override IconsSetDefinition GetDefaultIconsSetDefinition()
        {
            // A new icon set is built on each call, with an empty Name and all six icon paths set
            // to AnalyticsIcon.
            var defaultLocalIcon = new IconsSetDefinition
            {
                Name = "",
                SmallIcon = AnalyticsIcon,
                SmallIconOver = AnalyticsIcon,
                Icon = AnalyticsIcon,
                IconOver = AnalyticsIcon,
                BigIcon = AnalyticsIcon,
                BigIconOver = AnalyticsIcon
            };
            return defaultLocalIcon;
        }
    }
}

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Method argument definition edited with ExportInterfaceArgumentEditor; unlike its base it
    /// reports that it cannot be fetched.
    /// </summary>
    public class DesignMethodActionExportInterfaceArgumentDefinitionVM : DesignMethodActionArgumentDefinitionVM<ExportInterfaceArgumentEditor>
    {
        #region Constructors

        /// <summary>
        /// Gets this instance can be fetched.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can be fetched; otherwise, <c>false</c>.
        /// </value>
        public override bool CanBeFetched
        {
            get
            {
                return false;
            }
        }
        public DesignMethodActionExportInterfaceArgumentDefinitionVM(IIFWServicesLocator refServicesLocator, IFWParameterInfo refParameterInfos)
            : base(refServicesLocator, refParameterInfos)
        {
        }
        #endregion
    }
}

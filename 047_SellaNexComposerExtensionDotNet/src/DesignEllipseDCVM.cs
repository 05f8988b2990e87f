using System.ComponentModel;
using SellaNex.Assets.Medias.DomainComponents;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extension.DotNet.Impactors;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Design Component for a Ellipse PART
    /// </summary>
    [DesignPartDomainDefinition(Domain = "Ellipse")]
    public class DesignEllipseDCVM : DesignPartDomainDefinitionVM
    {
        #region [Constructor(s)]

        /// <summary>
        /// Constructor of the Design Component for Ellipse PART
        /// </summary>
        /// <param name="refServicesLocator"> The service locator containing the services.</param>
        public DesignEllipseDCVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        #endregion
    }
}

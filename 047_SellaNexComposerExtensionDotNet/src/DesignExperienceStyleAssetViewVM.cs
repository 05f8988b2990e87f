/*
 * Declares the ExperienceStyleAsset view for the designer. It keeps the base properties and adds
 * one simulated-background style property, and has no layout, triggers or impactor of its own.
 */
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Presentation.Model.Services;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartAssetViewDefinition(View = "ExperienceStyleAsset")]
    public class DesignExperienceStyleAssetViewVM : DesignPartAssetViewDefinitionVM
    {
        #region PROPERTIES DEFINITION

        public DesignExperienceStyleAssetViewVM(IIFWServicesLocator refServicesLocator)
            : base (refServicesLocator)
        {
        }

        #endregion

        #region IPROPERTIESVIEWDEFINITION METHODS

        /// <summary>
        /// Appends to the base list rather than replacing it, so the base properties stay first and
        /// the simulated-background entry comes last.
        /// </summary>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refComposite)
        {
            List<DesignPropertyDefinitionVM> refPropertyList = base.DeclareCustomProperties(refComposite);

            refPropertyList.Add(new DesignStyleSimulatedBackgroundPropertyDefinitionVM(refComposite.ServicesLocator));
            return refPropertyList;
        }
        #endregion
    }
}

/*
 * Design information for a pinboard collection whose items use scatter view icons. It extends the
 * base list of blacklisted properties so that Width and Height are excluded for every part of the
 * composite. A flag passed to the constructor records whether size properties are browsable.
 */
using InteractivityPanel.Plugin.Composer.DesignInfos.Infos;
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
    public class PinboardDesignCompositeInfos : DefaultDesignCollectionVisualsInfos<ScatterViewIconDefinition>
    {
        protected bool m_bAreSizePropertiesBrowsable = true;

        public PinboardDesignCompositeInfos(IIFWServicesLocator refServicesLocator, bool bAreSizePropertiesBrowsable = true)
            :base(refServicesLocator)
        {
            m_bAreSizePropertiesBrowsable = bAreSizePropertiesBrowsable;
        }

        public override List<BlacklistedItemDefinition> GetBlackListedProperties(DesignCompositeDefinitionVM refComposite)
        {
            List<BlacklistedItemDefinition> refBlacklistedItems = base.GetBlackListedProperties(refComposite);

            // The base may return null, so a fresh list is created to hold the two size entries.
            if (refBlacklistedItems == null)
                refBlacklistedItems = new List<BlacklistedItemDefinition>();

            // PartEnumType.All applies the entry to every part. Both entries are appended on each
            // call without checking what the base list already contains.
            refBlacklistedItems.Add(new BlacklistedItemDefinition()
            {
                Part = SellaNex.Presentation.Model.Common.PartEnumType.All,
                Name = "Width"
            });

            refBlacklistedItems.Add(new BlacklistedItemDefinition()
            {
                Part = SellaNex.Presentation.Model.Common.PartEnumType.All,
                Name = "Height"
            });

            return refBlacklistedItems;
        }
    }
}

/*
 * Design infos for a group layout collection that hide the content part's Width and Height. It
 * adds them to whatever the base class blacklists and starts a new list when the base returns
 * null.
 */
using System.Collections.Generic;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Composer.Common.Infos;
using InteractivityPanel.Plugin.Composer.DesignInfos.Infos;

namespace SellaNex.Composer.Extension.DotNet
{
    public class SizedGroupLayoutDesignCompositeInfos : DefaultDesignCollectionVisualsInfos<GroupLayoutIconDefinition>
    {
        protected bool m_bAreSizePropertiesBrowsable = true;
        /// <summary>
        /// The browsable flag defaults to true and is stored in m_bAreSizePropertiesBrowsable.
        /// </summary>
        public SizedGroupLayoutDesignCompositeInfos(IIFWServicesLocator refServicesLocator, bool bAreSizePropertiesBrowsable = true)
            : base(refServicesLocator)
        {
            m_bAreSizePropertiesBrowsable = bAreSizePropertiesBrowsable;
        }

        public override List<BlacklistedItemDefinition> GetBlackListedProperties(DesignCompositeDefinitionVM refComposite)
        {
            List<BlacklistedItemDefinition> bl = base.GetBlackListedProperties(refComposite);
            if (bl == null)
            {
                bl = new List<BlacklistedItemDefinition>();
            }
            // Both entries are appended on every call without checking whether the base list
            // already holds them.
            bl.Add(new BlacklistedItemDefinition() { Part = PartEnumType.Content, Name = "Width" });
            bl.Add(new BlacklistedItemDefinition() { Part = PartEnumType.Content, Name = "Height" });

            return bl;
        }

       
    }
}

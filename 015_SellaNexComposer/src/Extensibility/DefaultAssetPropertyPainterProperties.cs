/*
 * Gathers a composite's copyable properties from two families, Domain and Visual, each filtered by
 * its own black list supplied by the subclass. Before that, any painter properties the design
 * library registers for the containable visual definition get the first chance to fill the buffer.
 * Their entries therefore precede the Domain and Visual ones.
 */
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;

namespace SellaNex.Composer.Extensibility
{
    public abstract class DefaultAssetPropertyPainterProperties : AbstractPropertyPainterProperties
    {
        #region constructors / destructors
        protected DefaultAssetPropertyPainterProperties()
            : base()
        {

        }
        #endregion

        #region methods
        /// <summary>
        /// Both black lists are matched by exact property name against the family's entries; the
        /// Domain list filters the Domain pass and the asset view list filters the Visual pass.
        /// </summary>
        protected abstract List<string> GetDomainBlackListedProperties();
        protected abstract List<string> GetAssetViewBlackListedProperties();
        #endregion

        #region IVisualPropertyPainterProperties implementation
        public override void FullfillCopyPainterPropertiesPool(DesignLocalCompositeVM refComposite, CopyPainterBuffer refPainterBuffer)
        {
            // Resolve components
            var     refServicesLocator  = refComposite.ServicesLocator;
            // Looks up an extra painter provider from the design library for this definition; when
            // none is returned, that step is skipped.
            var     refProperties       = refServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.DesignLibrary.GetRestrictedContainableVisualDesignInfoProperties<IPropertyPainterProperties>(refComposite.Definition as DesignLocalContainableVisualDefinitionVM);

            if (refProperties != null)
            {
                refProperties.FullfillCopyPainterPropertiesPool(refComposite, refPainterBuffer);
            }

            // Both families accumulate into these local lists, which are appended to the buffer
            // only after both passes, with Domain entries placed before Visual ones.
            var     lstMatchingProperties   = new List<PropertyModel>();
            var     lstUndefinedProperties  = new List<CopyPainterUndefinedProperty>();
            var     lstBlackListedProperties = GetDomainBlackListedProperties();

            // Build the properties list for the given facet
            GetPropertiesForFamily(refComposite, "Domain", lstBlackListedProperties, lstMatchingProperties, lstUndefinedProperties);

            // Build the properties list for the given facet
            lstBlackListedProperties = GetAssetViewBlackListedProperties();
            GetPropertiesForFamily(refComposite, "Visual", lstBlackListedProperties, lstMatchingProperties, lstUndefinedProperties);

            // Finalyse the computed lists
            refPainterBuffer.ModifiedProperties.AddRange(lstMatchingProperties);
            refPainterBuffer.UndefinedProperties.AddRange(lstUndefinedProperties);
        }
        #endregion
    }
}

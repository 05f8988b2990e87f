/*
 * Gathers the copy painter's "Visual" family properties for a composite, skipping the names a
 * subclass blacklists. It first lets a properties object resolved from the design library
 * contribute, then appends its own results to the same buffer. Because it appends rather than
 * replaces, both contributions end up in the buffer.
 */
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Services;
using System.Collections.Generic;
using SellaNex.Presentation.Model.Properties;

namespace SellaNex.Composer.Extensibility
{
    public abstract class DefaultCollectionPropertyPainterProperties : AbstractPropertyPainterProperties
    {
        /// <summary>
        /// Property names returned here are passed to the "Visual" family gathering below as the
        /// names to skip.
        /// </summary>
        protected abstract List<string> GetCollectionViewBlackListedProperties();

        public override void FullfillCopyPainterPropertiesPool(Common.DesignLocalCompositeVM refComposite, CopyPainterBuffer refPainterBuffer)
        {
            IIFWServicesLocator locator = refComposite.ServicesLocator;
            // The composite's definition is cast with 'as', so a definition that is not a
            // DesignLocalContainableVisualDefinitionVM is passed on as null.
            IPropertyPainterProperties refProperties = locator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.DesignLibrary.GetRestrictedContainableVisualDesignInfoProperties<IPropertyPainterProperties>(refComposite.Definition as Common.DesignLocalContainableVisualDefinitionVM);

            // When the design library returns no properties object, only the "Visual" family
            // gathering below runs.
            if (refProperties != null)
                refProperties.FullfillCopyPainterPropertiesPool(refComposite, refPainterBuffer);

            List<PropertyModel> lstModifiedProperties = new List<PropertyModel>();
            List<CopyPainterUndefinedProperty> lstUndefinedProperties = new List<CopyPainterUndefinedProperty>();
            List<string> lstBlackListedProperties = GetCollectionViewBlackListedProperties();

            // The two lists are passed in empty and afterwards appended to the buffer.
            GetPropertiesForFamily(refComposite, "Visual", lstBlackListedProperties, lstModifiedProperties, lstUndefinedProperties);

            // AddRange keeps whatever the buffer already holds, including anything the resolved
            // properties object added above.
            refPainterBuffer.ModifiedProperties.AddRange(lstModifiedProperties);
            refPainterBuffer.UndefinedProperties.AddRange(lstUndefinedProperties);
        }
    }
}

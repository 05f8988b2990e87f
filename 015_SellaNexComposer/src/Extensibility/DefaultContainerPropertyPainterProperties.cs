/*
 * Gathers the copy painter's "Container" family properties for a containable visual composite,
 * skipping the names a subclass blacklists, and appends them to the buffer. It also records which
 * collection view and container the composite belongs to. For any other kind of composite the
 * buffer is left untouched.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;
using System.Collections.Generic;
using SellaNex.Presentation.Model.Properties;

namespace SellaNex.Composer.Extensibility
{
    public abstract class DefaultContainerPropertyPainterProperties : AbstractPropertyPainterProperties
    {
        /// <summary>
        /// Property names returned here are skipped by the "Container" family gathering; it is only
        /// called for containable visual composites.
        /// </summary>
        protected abstract List<string> GetContainerBlackListedProperties();

        public override void FullfillCopyPainterPropertiesPool(Common.DesignLocalCompositeVM refComposite, CopyPainterBuffer refPainterBuffer)
        {
            List<PropertyModel> lstModifiedProperties = new List<PropertyModel>();
            List<CopyPainterUndefinedProperty> lstUndefinedProperties = new List<CopyPainterUndefinedProperty>();

            // Composites that are not containable visuals produce no properties and no container
            // context.
            if (refComposite is DesignLocalContainableVisualVM)
            {
                List<string> lstBlackListedProperties = GetContainerBlackListedProperties();

                GetPropertiesForFamily(refComposite, "Container", lstBlackListedProperties, lstModifiedProperties, lstUndefinedProperties);

                // AddRange keeps the properties other painters already put in the buffer.
                refPainterBuffer.ModifiedProperties.AddRange(lstModifiedProperties);
                refPainterBuffer.UndefinedProperties.AddRange(lstUndefinedProperties);

                // A new context replaces any ContainerContext already set on the buffer.
                CopyPainterContainerContext refContainerContext = new CopyPainterContainerContext();

                // This relies on a containable visual composite having a
                // DesignLocalContainableVisualDefinitionVM definition; otherwise the 'as' cast
                // yields null and dereferencing it throws NullReferenceException.
                refContainerContext.ParentCollectionViewName = (refComposite.Definition as DesignLocalContainableVisualDefinitionVM).ParentCollectionViewName;
                refContainerContext.ContainerName = (refComposite.Definition as DesignLocalContainableVisualDefinitionVM).ContainerName;

                refPainterBuffer.ContainerContext = refContainerContext;
            }
        }
    }
}

/*
 * Default copy painter that gathers a composite's properties with no family filter and an empty
 * blacklist. Unlike the collection and container variants, it assigns its lists to the buffer and
 * so replaces earlier contents rather than appending to them. For containable visual composites it
 * also records the parent collection view name and the container name.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;
using System.Collections.Generic;
using SellaNex.Presentation.Model.Properties;

namespace SellaNex.Composer.Extensibility
{
    public sealed class DefaultPropertyPainterProperties : AbstractPropertyPainterProperties
    {
        public override void FullfillCopyPainterPropertiesPool(Common.DesignLocalCompositeVM refComposite, CopyPainterBuffer refPainterBuffer)
        {
            // The blacklist stays empty, so no property name is excluded.
            List<string> lstBlackListedProperties = new List<string>();
            List<PropertyModel> lstModifiedProperties = new List<PropertyModel>();
            List<CopyPainterUndefinedProperty> lstUndefinedProperties = new List<CopyPainterUndefinedProperty>();

            // A null family name is passed instead of "Visual" or "Container".
            GetPropertiesForFamily(refComposite, null, lstBlackListedProperties, lstModifiedProperties, lstUndefinedProperties);

            // Assignment replaces the buffer's lists, discarding anything earlier painters added.
            refPainterBuffer.ModifiedProperties = lstModifiedProperties;
            refPainterBuffer.UndefinedProperties = lstUndefinedProperties;

            // Only containable visuals get a container context; for others the buffer's
            // ContainerContext is left as it was.
            if (refComposite is DesignLocalContainableVisualVM)
            {
                CopyPainterContainerContext refContainerContext = new CopyPainterContainerContext();

                // This assumes the definition is a DesignLocalContainableVisualDefinitionVM; if it
                // is not, the 'as' cast gives null and dereferencing it throws.
                refContainerContext.ParentCollectionViewName = (refComposite.Definition as DesignLocalContainableVisualDefinitionVM).ParentCollectionViewName;
                refContainerContext.ContainerName = (refComposite.Definition as DesignLocalContainableVisualDefinitionVM).ContainerName;

                refPainterBuffer.ContainerContext = refContainerContext;
            }
        }
    }
}

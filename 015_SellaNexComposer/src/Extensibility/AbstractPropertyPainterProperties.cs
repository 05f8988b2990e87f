/*
 * Collects, for a composite, the properties the copy painter will transfer. Properties that have a
 * local value on the composite's model go into one list; those without one are recorded by name
 * and part type in another. Subclasses implement FullfillCopyPainterPropertiesPool and call
 * GetPropertiesForFamily once per property family, appending to shared lists that end up in a
 * CopyPainterBuffer. The buffer also carries optional container and space contexts, both null
 * until something sets them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Common;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Composer.Extensibility
{
    public abstract class AbstractPropertyPainterProperties : IPropertyPainterProperties
    {
        /// <summary>
        /// Implementations add to the buffer's lists and may set its contexts; CopyPainterService
        /// passes a freshly built buffer whose lists are empty.
        /// </summary>
        public abstract void FullfillCopyPainterPropertiesPool(DesignLocalCompositeVM refComposite, CopyPainterBuffer refPainterBuffer);

        /// <summary>
        /// Walks the definition's model properties for one family; each entry's Key is a
        /// PartEnumType name and its Value is a property name. Results are only appended, never
        /// cleared, so several calls can share the same lists. Requires Definition to be a
        /// DesignLocalCompositeDefinitionVM.
        /// </summary>
        protected void GetPropertiesForFamily(DesignLocalCompositeVM refComposite, string strFamily, List<string> lstBlackListedProperties, List<PropertyModel> lstMatchingProperties, List<CopyPainterUndefinedProperty> lstUndefinedProperties)
        {
            // Retrieve the underlying model
            CompositeModel refModel = refComposite.Model;

            // With no model, nothing is appended to either list.
            if (refModel != null)
            {
                // Iterate on the properties of the given facet
                var     lstUnderlyingModelProps = (refComposite.Definition as DesignLocalCompositeDefinitionVM).GetUnderlyingModelProperties(strFamily);

                foreach (var refUnderlyingFacetProp in lstUnderlyingModelProps)
                {
                    // Black-listing matches on the name alone, so a listed name is skipped for
                    // every part type.
                    var     strPropertyName = refUnderlyingFacetProp.Value;

                    // Check the name is not black-listed
                    if (!lstBlackListedProperties.Contains(refUnderlyingFacetProp.Value))
                    {
                        // Enum.Parse throws if the key is not the name of a PartEnumType member.
                        PartEnumType    refPartEnumType = (PartEnumType)Enum.Parse(typeof(PartEnumType), refUnderlyingFacetProp.Key);

                        // Search the result inside the property hierarchy
                        var     refMatchingProperty = refModel.Properties.Where(item => item.Name == strPropertyName && item.Type == refPartEnumType).FirstOrDefault();

                        // A match needs both name and part type to agree; when several agree only
                        // the first is taken, and its Clone() result is stored rather than the
                        // model's own instance.
                        if (refMatchingProperty != null)
                        {
                            var     refInnerMatchingProperty = refMatchingProperty.Clone() as PropertyModel;

                            lstMatchingProperties.Add(refInnerMatchingProperty);
                        }
                        else
                        {
                            // No local property with this name and type exists, so it is recorded;
                            // a paste uses this record to remove the target's own value for it.
                            var     refNewUndefinedProperty = new CopyPainterUndefinedProperty();

                            refNewUndefinedProperty.PropertyName = strPropertyName;
                            refNewUndefinedProperty.PropertyType = refPartEnumType;
                            lstUndefinedProperties.Add(refNewUndefinedProperty);
                        }
                    }
                }
            }
        }
    }

    #region CopyPainterContainerContext
    public class CopyPainterContainerContext
    {
        public string               ParentCollectionViewName { get; set; }
        public string               ContainerName { get; set; }
    }
    #endregion

    #region CopyPainterSpaceContext
    public class CopyPainterSpaceContext
    {
        public IFWColor             BackgroundColor { get; set; }
        public AssetModel           BackgroundAsset { get; set; }
    }
    #endregion

    #region CopyPainterUndefinedProperty
    public class CopyPainterUndefinedProperty
    {
        public string               PropertyName { get; set; }
        public PartEnumType         PropertyType { get; set; }
    }
    #endregion

    #region CopyPainterBuffer
    /// <summary>
    /// Holds what one copy captured until it is pasted again or discarded.
    /// </summary>
    public class CopyPainterBuffer
    {
        public CopyPainterContainerContext      ContainerContext { get; set; }
        public CopyPainterSpaceContext          SpaceContext { get; set; }
        public List<PropertyModel>              ModifiedProperties { get; set; }
        public List<CopyPainterUndefinedProperty>
                                                UndefinedProperties { get; set; }

        public CopyPainterBuffer()
        {
            ContainerContext = null;
            SpaceContext = null;
            // The lists start empty so implementations can add to them without null checks, while
            // both contexts start null.
            ModifiedProperties = new List<PropertyModel>();
            UndefinedProperties = new List<CopyPainterUndefinedProperty>();
        }
    }
    #endregion
}

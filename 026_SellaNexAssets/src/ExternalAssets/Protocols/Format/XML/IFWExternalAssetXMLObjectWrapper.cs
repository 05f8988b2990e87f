/*
 * Exposes an XML element as read-only named properties and caches each resolved value in
 * m_mapDynamicPropertyNameToValue. TryGetPropertyByName resolves a name in a fixed order: the
 * '_inner' pseudo-name for inner text, then an attribute, then child elements with that name.
 * GetPropertyValueFromInternalInstance then applies the type declared on a dynamic type
 * descriptor. Primitives are converted from text, while collections and nested objects are wrapped
 * again through Protocol.CreateObjectWrapper. String results become
 * IFWExternalAssetDataValueWrapper values rooted at the file protocol's path, and each
 * referencable value put in the cache gets AddReference.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Dynamic;
using SellaNex.Helpers;
using SellaNex.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.ExternalAssets.Protocols.Format.XML
{
    [IFWDomainComponentDefinition(Name = "IFWExternalAssetXMLObjectWrapper", DefaultContractType = typeof(IIFWContract))]
    public class IFWExternalAssetXMLObjectWrapper : IFWAbstractExternalObjectWrapper
    {
        #region Properties

        /// <summary>
        /// This is null when the wrapped object is not an XmlNode, and the lookup helpers
        /// dereference it without a check.
        /// </summary>
        public XmlNode XmlNodeInstance => WrappedObject as XmlNode;

        #endregion Properties

        public IFWExternalAssetXMLObjectWrapper(IFWTypeDescriptor wrappedObjectType, XmlNode wrappedObject, IFWAbstractExternalAssetProtocol protocol, IIFWServicesLocator servicesLocator)
                : base(wrappedObjectType, wrappedObject, protocol, servicesLocator)
        {
        }

        #region IFWDynamicObjectWrapper

        /// <summary>
        /// Returns false for every name, so properties of this wrapper can't be assigned through
        /// the dynamic interface. No change event is raised.
        /// </summary>
        public override bool SetDynamicPropertyValue(string strPropertyName, object refValue)
        {
            return false;
        }

        /// <summary>
        /// A name already in the cache returns true even when its value is null, such as a name
        /// that InitializeProperty registered with a null result. An uncached name is resolved and
        /// cached only if the result is non-null, so a missing name is looked up again on each
        /// call.
        /// </summary>
        public override bool GetDynamicPropertyValue(string strPropertyName, out object refValue)
        {
            refValue = null;
            if (m_mapDynamicPropertyNameToValue.ContainsKey(strPropertyName))
            {
                refValue = m_mapDynamicPropertyNameToValue[strPropertyName];

                return true;
            }

            refValue = GetPropertyValueFromInternalInstance(strPropertyName);
            if (refValue != null)
            {
                // String data values management
                if (refValue is string)
                {
                    refValue = new IFWExternalAssetDataValueWrapper(refValue as string, GetRootPath());
                }

                m_mapDynamicPropertyNameToValue[strPropertyName] = refValue;

                if (refValue is IIFWReferencable)
                {
                    ((IIFWReferencable)refValue).AddReference();
                }

                return true;
            }

            return false;
        }

        #endregion IFWDynamicObjectWrapper

        /// <summary>
        /// Only a file protocol yields a root, built by parsing its FilePath as a Uri. Every other
        /// protocol gives null.
        /// </summary>
        protected Uri GetRootPath()
        {
            if (Protocol is File.IFWExternalAssetFileProtocol)
            {
                var files_endWith_json = (Protocol as File.IFWExternalAssetFileProtocol).FilePath;
                return new Uri(files_endWith_json);
            }

            return null;
        }

        /// <summary>
        /// Looks up the declared type twice. The first lookup only decides whether the property is
        /// a collection, which changes how a single matching child is returned. The second picks
        /// the target type for conversion.
        /// </summary>
        protected object GetPropertyValueFromInternalInstance(string strPropertyName)
        {
            var isCollection = false;

            // Get attribute type from object type descriptor
            var dynamicObjectTypeDescriptor = WrappedObjectType as IFWDynamicObjectTypeDescriptor;
            if (dynamicObjectTypeDescriptor != null)
            {
                var propertyInfo = dynamicObjectTypeDescriptor.GetPropertyInfo(strPropertyName);
                if (propertyInfo != null)
                {
                    isCollection = propertyInfo.Type.CheckIsCollection();
                }
            }

            object refReturnValue = null;

            if (!TryGetPropertyByName(strPropertyName, isCollection, out refReturnValue))
            {
                return null;
            }

            if (refReturnValue == null)
            {
                return null;
            }

            // The runtime type of the raw value is the fallback target when no declared type
            // exists, for example XmlElement for a single child element.
            IFWTypeDescriptor payloadPropertyType = (IFWTypeDescriptor)refReturnValue.GetType();

            // Get attribute type from object type descriptor
            if (WrappedObjectType is IFWDynamicObjectTypeDescriptor)
            {
                var propertyInfo = ((IFWDynamicObjectTypeDescriptor)WrappedObjectType).GetPropertyInfo(strPropertyName);
                if (propertyInfo != null)
                {
                    payloadPropertyType = propertyInfo.Type;
                }
            }

            // For a primitive, an element is reduced to its InnerText, so <Price>12.5</Price> is
            // converted from "12.5". On a conversion error, a warning is logged and the
            // unconverted value is returned.
            if (payloadPropertyType.CheckIsPrimitive())
            {
                object valueStr = refReturnValue;

                // If returned value is a Node, take the inner text wich corresponds to the primitive value
                if (refReturnValue is XmlNode)
                {
                    valueStr = (refReturnValue as XmlNode).InnerText;
                }

                try
                {
                    return IFWReflection.ConvertToType(payloadPropertyType, valueStr);
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Error converting " + valueStr + " to type " + payloadPropertyType.GetType() +" _ "+ ex, IFWLogPriority.Medium);
                    return valueStr;
                }
            }
            else if (payloadPropertyType.CheckIsCollection())
            {
                // The raw value here is either one container node or a list of same-named
                // siblings, and the protocol picks the wrapper for it.
                return Protocol.CreateObjectWrapper(payloadPropertyType, refReturnValue);
            }
            else
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "New value : wrapping " + refReturnValue + " as ExternalAssetXMLObjectWrapper", IFWLogPriority.Medium);

                return Protocol.CreateObjectWrapper(payloadPropertyType, refReturnValue);
            }
        }

        /// <summary>
        /// Registers the property with the declared type, or with the raw value's runtime type when
        /// none is given, and optionally fills the cache. A name that matches no '_inner',
        /// attribute or child is logged and returns null without registering. Here the collection
        /// lookup depends only on the refPropertyType argument.
        /// </summary>
        protected IFWDynamicPropertyInfo InitializeProperty(string strPropertyName, IFWTypeDescriptor refPropertyType = null, bool bInitializeValue = true)
        {
            var bCollection = refPropertyType != null && refPropertyType.CheckIsCollection();
            object refReturnValue = null;
            if (!TryGetPropertyByName(strPropertyName, bCollection, out refReturnValue))
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "No declared property for " + strPropertyName, IFWLogPriority.Medium);
                return null;
            }

            IFWTypeDescriptor refTypeDescriptor = refPropertyType;
            if (refTypeDescriptor == null && refReturnValue != null)
            {
                refTypeDescriptor = (IFWTypeDescriptor)refReturnValue.GetType();
            }

            // Registrer the property with value
            var pDynamicPropertyInfo = RegisterDynamicProperty(strPropertyName, refTypeDescriptor, null, true, true);
            if (bInitializeValue)
            {
                refReturnValue = GetPropertyValueFromInternalInstance(strPropertyName);
                if (refReturnValue is IIFWReferencable)
                {
                    ((IIFWReferencable)refReturnValue).AddReference();
                }
                if (refReturnValue is string)
                {
                    refReturnValue = new IFWExternalAssetDataValueWrapper(refReturnValue as string, GetRootPath());
                }
                m_mapDynamicPropertyNameToValue[strPropertyName] = refReturnValue;
            }

            return pDynamicPropertyInfo;
        }


        /// <summary>
        /// Resolves a name against the wrapped node and returns false only when nothing matches.
        /// The result is a string for '_inner' and for attributes, and an XmlNode or a
        /// List&lt;XmlNode&gt; for children.
        /// </summary>
        private bool TryGetPropertyByName(string strPropertyName, bool isCollection, out object result)
        {
            XmlNode xmlInstance = XmlNodeInstance;

            // Try with a special constant wich represent the inner text
            if (strPropertyName == "_inner")
            {
                // '_inner' takes priority over an attribute or child with the same name and
                // returns the concatenated text of all descendants.
                result = xmlInstance.InnerText;
                return true;
            }

            // Try by attribute
            if (xmlInstance.Attributes != null && xmlInstance.Attributes[strPropertyName] != null)
            {
                // Attributes are checked before children, so for <a id='1'><id>2</id></a> the name
                // 'id' gives the string "1".
                result = xmlInstance.Attributes[strPropertyName].Value;
                return true;
            }


            // Else, try by child node name
            var lstValues = new List<XmlNode>();
            if (xmlInstance.ChildNodes != null)
            {
                foreach (XmlNode xmlNode in xmlInstance.ChildNodes)
                {
                    // Matching is case-sensitive, uses Name including any namespace prefix, and
                    // searches direct children only.
                    if (strPropertyName.Equals(xmlNode.Name))
                    {
                        lstValues.Add(xmlNode);
                    }
                }
            }

            // A single match becomes a list only when a collection is expected and the node is not
            // itself a container. <Tags><Tag/><Tag/></Tags> is returned as the node, whereas a
            // lone <Tag>x</Tag> for a collection property becomes a one-item list.
            if (lstValues.Count == 1)
            {
                if (isCollection && !IsRootCollectionNode(lstValues[0]))
                {
                    result = lstValues;
                }
                else
                {
                    result = lstValues[0];
                }
                return true;
            }

            // Two or more same-named children always come back as a list, whatever the declared
            // type.
            if (lstValues.Count > 1)
            {
                result = lstValues;
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// A node counts as a container when it has children, its name starts with the first
        /// child's name, and every child has that name.
        /// &lt;Items&gt;&lt;Item/&gt;&lt;Item/&gt;&lt;/Items&gt; passes;
        /// &lt;Items&gt;&lt;Item/&gt;&lt;Other/&gt;&lt;/Items&gt; and
        /// &lt;List&gt;&lt;Item/&gt;&lt;/List&gt; do not.
        /// </summary>
        private bool IsRootCollectionNode(XmlNode node)
        {
            if (node.ChildNodes.Count == 0) return false;

            string firstChildName = node.FirstChild.Name;

            if (!node.Name.StartsWith(firstChildName)) return false;

            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                var childNode = node.ChildNodes[i];
                if (childNode.Name != firstChildName) return false;
            }

            return true;
        }

        private bool TrySetPropertyByName(string strPropertyName, object value)
        {
            XmlNode xmlInstance = XmlNodeInstance;

            // Try by attribute
            if(xmlInstance.Attributes != null && xmlInstance.Attributes[strPropertyName] != null)
            {
                xmlInstance.Attributes[strPropertyName].Value = (value == null ? null : value.ToString());
                return true;
            }

            // Else, try by child node name
            if (xmlInstance.ChildNodes != null)
            {
                foreach (XmlNode xmlNode in xmlInstance.ChildNodes)
                {
                    if (strPropertyName.Equals(xmlNode.Name))
                    {
                        if (value is IFWExternalAssetXMLObjectWrapper)
                        {
                            xmlInstance.ReplaceChild((value as IFWExternalAssetXMLObjectWrapper).XmlNodeInstance, xmlNode);
                        }
                        else
                        {
                            xmlNode.Value = (value == null ?  null : value.ToString());
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Registers each property declared on a dynamic type descriptor and reads its value into
        /// the cache, so later reads come from the cache. Other descriptor kinds are left alone,
        /// and declared names absent from the XML are logged and skipped.
        /// </summary>
        public override void InitializeWrapperFromTypeDescriptor()
        {
            // Manage only dynamic types (model types)
            var wrappedObjectDynamicTypeDescriptor = WrappedObjectType as IFWDynamicObjectTypeDescriptor;
            if (wrappedObjectDynamicTypeDescriptor == null)
            {
                return;
            }

            foreach (var kpv in wrappedObjectDynamicTypeDescriptor.Properties)
            {
                InitializeProperty(kpv.Name, kpv.Type);
            }
        }
    }
}

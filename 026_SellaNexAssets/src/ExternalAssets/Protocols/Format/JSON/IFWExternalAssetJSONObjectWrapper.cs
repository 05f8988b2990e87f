/*
 * Exposes a dynamic JSON object as named properties and caches each value it hands out in
 * m_mapDynamicPropertyNameToValue. A read checks that cache first. Otherwise
 * GetPropertyValueFromInternalInstance takes the raw member from the JSON object, converts
 * primitives to the type declared on the wrapped type descriptor, and sends arrays and nested
 * objects back through Protocol.CreateObjectWrapper. String results are wrapped in
 * IFWExternalAssetDataValueWrapper, rooted at a file protocol's path. Each referencable value put
 * in the cache gets AddReference. Writes go to the JSON object first, and the cache is then
 * refreshed by reading the member back.
 */
using System;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.ExternalAssets.Protocols.RestV1.DynamicJSON;
using SellaNex.Dynamic;
using SellaNex.Helpers;
using SellaNex.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.ExternalAssets.Protocols.Format.JSON
{
    [IFWDomainComponentDefinition(Name = "IFWExternalAssetJSONObjectWrapper", DefaultContractType = typeof(IIFWContract))]
    public class IFWExternalAssetJSONObjectWrapper : IFWAbstractExternalObjectWrapper
    {
        #region Properties

        /// <summary>
        /// This is null when the wrapped object is not a DynamicJsonObject, and the members below
        /// dereference it without a check.
        /// </summary>
        public DynamicJsonObject JsonObjectInstance => WrappedObject as DynamicJsonObject;

        #endregion Properties

        public IFWExternalAssetJSONObjectWrapper(IFWTypeDescriptor wrappedObjectType, DynamicJsonObject wrappedObject, IFWAbstractExternalAssetProtocol protocol, IIFWServicesLocator servicesLocator) : base(wrappedObjectType, wrappedObject, protocol, servicesLocator)
        {
        }

        #region IFWDynamicObjectWrapper

        /// <summary>
        /// Writes into the JSON object, then rebuilds the cached entry by reading the member back,
        /// so it gets the same conversion and wrapping as a fresh read. If the write fails, the
        /// entry is cached as null rather than removed, so later reads return null with true
        /// instead of asking the JSON object again.
        /// </summary>
        public override bool SetDynamicPropertyValue(string strPropertyName, object refValue)
        {
            var bResult = JsonObjectInstance.TrySetMember(strPropertyName, refValue);
            object refOldValue;
            // The previous cached value is captured before the entry is overwritten, so its
            // reference can be released afterwards. TryGetValue leaves it null when there was no
            // entry.
            m_mapDynamicPropertyNameToValue.TryGetValue(strPropertyName, out refOldValue);
            if (bResult)
            {
                // Force new wrapping, new value have to be taken from json object
                var refNewValue = GetPropertyValueFromInternalInstance(strPropertyName);
                if (refNewValue is string)
                {
                    refNewValue = new IFWExternalAssetDataValueWrapper(refNewValue as string, GetRootPath());
                }
                if (refNewValue is IIFWReferencable)
                {
                    ((IIFWReferencable)refNewValue).AddReference();
                }
                m_mapDynamicPropertyNameToValue[strPropertyName] = refNewValue;
            }
            else
            {
                m_mapDynamicPropertyNameToValue[strPropertyName] = null;
            }

            // The value it replaces loses the reference the cache took on it.
            if (refOldValue is IIFWReferencable)
            {
                ((IIFWReferencable)refOldValue).RemoveReference();
            }

            // The change event fires in both branches, and only after the cache holds the new
            // entry, so handlers that read the property see the updated value.
            RaiseDynamicPropertyValueChanged(strPropertyName);

            return bResult;
        }

        /// <summary>
        /// A name already in the cache returns true with the cached value, even when that value is
        /// null. Otherwise the member is read through and only non-null results are cached, so a
        /// missing member is looked up again on every call and returns false.
        /// </summary>
        public override bool GetDynamicPropertyValue(string strPropertyName, out object refValue)
        {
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

                // Caching and AddReference happen together here. The matching RemoveReference
                // happens in SetDynamicPropertyValue when the entry is replaced.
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
        /// Only a file protocol yields a root, built by parsing its FilePath as a Uri. A relative
        /// path makes the Uri constructor throw, and every other protocol gives null.
        /// </summary>
        protected Uri GetRootPath()
        {
            if(Protocol is File.IFWExternalAssetFileProtocol)
            {
                var files_endWith_json = (Protocol as File.IFWExternalAssetFileProtocol).FilePath;
                return new Uri(files_endWith_json);
            }

            return null;
        }

        // 'DynamicJsonObject' is a normalized representation that don't know original type
        // We have to determine it from specified 'wrappedObjectType' type.
        protected object GetPropertyValueFromInternalInstance(string strPropertyName)
        {
            object refReturnValue = null;
            if (!JsonObjectInstance.TryGetMember(strPropertyName, out refReturnValue))
            {
                return null;
            }

            if (refReturnValue == null)
            {
                return null;
            }

            // The runtime type of the raw member is only a fallback. A property type declared on a
            // dynamic type descriptor replaces it just below.
            var payloadPropertyType = (IFWTypeDescriptor)refReturnValue.GetType();

            // Get attribute type from object type descriptor
            var dynamicObjectTypeDescriptor = WrappedObjectType as IFWDynamicObjectTypeDescriptor;
            if (dynamicObjectTypeDescriptor != null)
            {
                var propertyInfo = dynamicObjectTypeDescriptor.GetPropertyInfo(strPropertyName);
                if (propertyInfo != null)
                {
                    payloadPropertyType = propertyInfo.Type;
                }
            }

            // A declared primitive type is converted from the raw member. If the conversion
            // throws, a warning is logged and the raw value is returned unconverted, so callers
            // can receive a value whose type differs from the declared one.
            if (payloadPropertyType.CheckIsPrimitive())
            {
                try
                {
                    return IFWReflection.ConvertToType(payloadPropertyType, refReturnValue);
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Error converting " + refReturnValue + " to type " + payloadPropertyType.GetType() + " _ " + ex, IFWLogPriority.Medium);
                    return refReturnValue;
                }
            }

            // A declared collection type must be backed by a DynamicJsonArray. Anything else is
            // logged as an error and yields null.
            if (payloadPropertyType.CheckIsCollection())
            {
                var payloadArray = refReturnValue as DynamicJsonArray;
                if (payloadArray == null)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "JSON protocol: Unmanaged collection type '" + refReturnValue.GetType() + "'.", IFWLogPriority.Medium);
                    return null;
                }

                return Protocol.CreateObjectWrapper(payloadPropertyType, payloadArray);
            }

            IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "New value : wrapping " + refReturnValue + " as ExternalAssetJSONObjectWrapper", IFWLogPriority.Medium);

            // Every other non-null value, nested objects included, is given to the protocol to
            // build a wrapper for the declared type or the runtime type.
            return Protocol.CreateObjectWrapper(payloadPropertyType, refReturnValue);
        }

        /// <summary>
        /// Registers the property with the declared type, or with the raw member's runtime type
        /// when none is given, and optionally pre-fills the cache. A name absent from the JSON
        /// object is logged and returns null without registering. A member whose value is null and
        /// has no declared type is registered with a null type.
        /// </summary>
        protected IFWDynamicPropertyInfo InitializeProperty(string strPropertyName, IFWTypeDescriptor refPropertyType = null, bool bInitializeValue = true)
        {
            object refReturnValue = null;
            if (!JsonObjectInstance.TryGetMember(strPropertyName, out refReturnValue))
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
        /// For every property declared on a dynamic type descriptor, registers it and reads its
        /// value into the cache, so later reads of declared properties come from the cache.
        /// Declared names missing from the JSON object are logged by InitializeProperty and
        /// skipped.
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

/*
 * Exposes the members of a dynamic JSON object from a REST response as dynamic properties,
 * converting values on read and caching them per name. A read checks the cache first and then the
 * JSON object, where primitives are returned unchanged and objects and arrays are wrapped through
 * the protocol. A write goes to the JSON object and refreshes the cache from it. Every cached
 * referencable value holds one reference taken by this wrapper. When the wrapped type is a dynamic
 * type descriptor, InitializeWrapperFromTypeDescriptor registers and caches each declared
 * property.
 */
using System;
using SellaNex.Helpers;
using SellaNex.SystemCore;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Attributes;
using SellaNex.Dynamic;
using SellaNex.SystemCore.Reflection;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Interfaces;
using SellaNex.Assets.ExternalAssets.Protocols.RestV1.DynamicJSON;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Assets.ExternalAssets.Protocols.RestV1
{
    [IFWDomainComponentDefinition(
        Name = "IFWExternalAssetRestObjectWrapper",
        DefaultContractType = typeof(IIFWContract))]
    public class IFWExternalAssetRestObjectWrapper : IFWAbstractExternalObjectWrapper
    {
        public DynamicJsonObject JsonObjectInstance
        {
            get
            {
                // Null if the wrapped object is not a DynamicJsonObject.
                return WrappedObject as DynamicJsonObject;
            }
        }

        public IFWExternalAssetRestObjectWrapper(
            IFWTypeDescriptor wrappedObjectType,
            DynamicJsonObject wrappedObject,
            IFWAbstractExternalAssetProtocol protocol,
            IIFWServicesLocator servicesLocator)
            : base(wrappedObjectType, wrappedObject, protocol, servicesLocator)
        {
        }

        public override bool SetDynamicPropertyValue(string strPropertyName, object refValue)
        {
            // The write goes to the JSON object first, and the cache is updated from it afterward.
            bool isSet = JsonObjectInstance.TrySetMember(strPropertyName, refValue);

            object refOldValue;
            // A missing cache entry leaves refOldValue null, so nothing is released. The old value
            // is released only after the new one has taken its reference, so if both are the same
            // object its count never drops to zero in between.
            m_mapDynamicPropertyNameToValue.TryGetValue(strPropertyName, out refOldValue);

            if (isSet)
            {
                // Reads back from the JSON object, so the cached value is the wrapped form and not
                // refValue itself. The cache takes a reference on it, as on a first read.
                var refNewValue = GetPropertyValueFromInternalInstance(strPropertyName);
                if (refNewValue is IIFWReferencable)
                    (refNewValue as IIFWReferencable).AddReference();

                m_mapDynamicPropertyNameToValue[strPropertyName] = refNewValue;
            }
            else
            {
                // A failed write caches null. A later GetDynamicPropertyValue for that name then
                // returns true with a null value instead of reading the JSON object again.
                m_mapDynamicPropertyNameToValue[strPropertyName] = null;
            }

            // The value it replaces loses the reference the cache took on it.
            if (refOldValue is IIFWReferencable)
                (refOldValue as IIFWReferencable).RemoveReference();

            // Raised whether or not the write succeeded.
            RaiseDynamicPropertyValueChanged(strPropertyName);

            return isSet;
        }

        public override bool GetDynamicPropertyValue(string strPropertyName, out object refValue)
        {
            // A cached entry, even a null one, is returned without touching the JSON object.
            if (m_mapDynamicPropertyNameToValue.ContainsKey(strPropertyName))
            {
                refValue = m_mapDynamicPropertyNameToValue[strPropertyName];
                return true;
            }

            refValue = GetPropertyValueFromInternalInstance(strPropertyName);

            // Null values are not cached, so an absent or null member is looked up again on each
            // call and reports false.
            if (refValue != null)
            {
                // The cache takes its reference when it stores the value, as
                // SetDynamicPropertyValue and InitializeProperty do.
                m_mapDynamicPropertyNameToValue[strPropertyName] = refValue;

                if (refValue is IIFWReferencable)
                    (refValue as IIFWReferencable).AddReference();

                return true;
            }

            return false;
        }

        protected object GetPropertyValueFromInternalInstance(string strPropertyName)
        {
            object refInnerObj = null;
            if (JsonObjectInstance.TryGetMember(strPropertyName, out refInnerObj) == false)
                return null;

            if (refInnerObj == null)
                return null;

            // The runtime type of the stored value is the fallback; a property declared on a
            // dynamic type descriptor overrides it.
            var paramType = (IFWTypeDescriptor)refInnerObj.GetType();

            if (WrappedObjectType is IFWDynamicObjectTypeDescriptor)
            {
                IFWPropertyInfo propType = (WrappedObjectType as IFWDynamicObjectTypeDescriptor).GetPropertyInfo(strPropertyName);
                if (propType != null)
                    paramType = propType.Type;
            }

            // Primitive values are returned as stored, with no wrapper and no reference.
            if (paramType.CheckIsPrimitive())
            {
                return refInnerObj;
            }
            else if (paramType.CheckIsCollection())
            {
                DynamicJsonArray jsarray = refInnerObj as DynamicJsonArray;
                // A collection-typed value that isn't a DynamicJsonArray is logged and read as
                // null.
                if (jsarray == null)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "External Rest protocol: Unmanaged collection type '" + refInnerObj.GetType() + "'.", IFWLogPriority.Medium);
                    return null;
                }
                return Protocol.CreateObjectWrapper(paramType, jsarray);
            }

            IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "New value : wrapping " + refInnerObj + " as ExternalAssetRestObjectWrapper", IFWLogPriority.Medium);
            // The protocol supplies the wrapper on every call, and callers that cache the result
            // add the cache's reference to it.
            return Protocol.CreateObjectWrapper(paramType, refInnerObj);
        }

        protected IFWDynamicPropertyInfo InitializeProperty(string strPropertyName, IFWTypeDescriptor refPropertyType = null, bool bInitializeValue = true)
        {
            object wrappedJsonObject = null;

            // Unlike a read, a missing member here is logged as an error and nothing is
            // registered.
            if (JsonObjectInstance.TryGetMember(strPropertyName, out wrappedJsonObject) == false)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "No declared property for " + strPropertyName, IFWLogPriority.Medium);
                return null;
            }

            IFWTypeDescriptor propType = refPropertyType;
            // When no type is passed and the member value is null, propType stays null when the
            // property is registered.
            if (propType == null && wrappedJsonObject != null)
            {
                propType = (IFWTypeDescriptor)wrappedJsonObject.GetType();
            }

            IFWDynamicPropertyInfo refPropRegistered = RegisterDynamicProperty(strPropertyName, propType, null, true, true, null);

            // With bInitializeValue false, the property is registered but the cache is left for
            // the first read to fill.
            if (bInitializeValue)
            {

                var v = GetPropertyValueFromInternalInstance(strPropertyName);
                if (v is IIFWReferencable)
                {
                    ((IIFWReferencable)v).AddReference();
                }

                m_mapDynamicPropertyNameToValue[strPropertyName] = v;
            }

            return refPropRegistered;
        }

        public override void InitializeWrapperFromTypeDescriptor()
        {
            var dtype = WrappedObjectType as IFWDynamicObjectTypeDescriptor;

            // A descriptor that isn't dynamic declares no properties to register, so nothing is
            // done.
            if (dtype == null)
            {
                return;
            }

            foreach (IFWPropertyInfo prop in dtype.Properties)
            {
                // Each declared property is registered with its declared type, and its value is
                // cached now rather than on first read.
                InitializeProperty(prop.Name, prop.Type, true);
            }
        }

        internal override void ChangeWrappedObject(object newObject)
        {
            // The JSON object is fixed at construction, so re-pointing the wrapper isn't
            // supported.
            throw new NotSupportedException();
        }
    }
}

using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.ExternalAssets.Protocols
{
    /// <summary>
    /// Wraps a plain value (number, text, date...) given by a protocol, so that it can stand where
    /// an object is expected, for example as an item of a collection; the value is its "Value"
    /// property.
    /// </summary>
    [IFWDomainComponentDefinition(Name = "IFWExternalPrimitiveObjectWrapper", DefaultContractType = typeof(IIFWContract))]
    public class IFWExternalPrimitiveObjectWrapper : IFWAbstractExternalObjectWrapper
    {
        public const string VALUE_PROPERTY_NAME = "Value";

        public IFWExternalPrimitiveObjectWrapper(IFWTypeDescriptor wrappedObjectType, object wrappedObject, IFWAbstractExternalAssetProtocol protocol, IIFWServicesLocator servicesLocator)
            : base(wrappedObjectType, wrappedObject, protocol, servicesLocator)
        {
        }

        public object Value
        {
            get { return WrappedObject; }
        }

        public override void InitializeWrapperFromTypeDescriptor()
        {
            var refWrapperDescriptor = WrappedObjectType as IFWExternalPrimitiveObjectWrapperDescriptor;
            IFWTypeDescriptor refValueType = refWrapperDescriptor != null ? refWrapperDescriptor.ValueType : WrappedObjectType;
            RegisterDynamicProperty(VALUE_PROPERTY_NAME, refValueType, WrappedObject, true, false);
        }

        public override string ToString()
        {
            return WrappedObject != null ? WrappedObject.ToString() : string.Empty;
        }
    }

    /// <summary>
    /// The type of the wrapper of a plain value: an object with one "Value" property of the
    /// value's type.
    /// </summary>
    public class IFWExternalPrimitiveObjectWrapperDescriptor : IFWDynamicObjectTypeDescriptor
    {
        public IFWExternalPrimitiveObjectWrapperDescriptor(IFWTypeDescriptor refValueType)
        {
            ValueType = refValueType;
            Name = refValueType != null ? refValueType.Name : null;
            AddProperty(new SellaNex.Dynamic.IFWDynamicPropertyInfo(null, IFWExternalPrimitiveObjectWrapper.VALUE_PROPERTY_NAME, refValueType, true, false, null));
        }

        public IFWTypeDescriptor ValueType { get; private set; }

        /// <summary>
        /// Values of this type are plain values: protocols wrap them in a primitive wrapper.
        /// </summary>
        public override bool CheckIsPrimitive()
        {
            return true;
        }
    }
}

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using System.IO;

namespace SellaNex.Assets.ExternalAssets.Protocols.Format
{
    /// <summary>
    /// An instance of this class is responsible for the deserialization of the data fetched from an external formatted source
    /// </summary>
    public interface IIFWExternalAssetDataConverter
    {
        /// <summary>
        /// Deserialize data from any format to a usable .NET object
        /// </summary>
        /// <param name="reader">The stream reader containing the formatted text</param>
        object Deserialize(StreamReader reader);

        /// <summary>
        /// Serialize a .NET object to a data format
        /// </summary>
        string Serialize(object obj);

        /// <summary>
        /// Create an object wrapper to access another object through the methods defined in the <see cref="IFWAbstractExternalObjectWrapper"/>
        /// </summary>
        IFWAbstractExternalObjectWrapper CreateObjectWrapper(IIFWServicesLocator servicesLocator, 
            IFWAbstractExternalAssetProtocol protocol,
            IFWTypeDescriptor wrappedObjectType, 
            object wrappedObject);
    }
}

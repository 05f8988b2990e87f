using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Interfaces;
using SellaNex.MVVM.Contracts;
using SellaNex.SystemCore.Reflection;
using System;
using System.Collections.Generic;

namespace SellaNex.Assets.ExternalAssets.Protocols
{
    /// <summary>
    /// An external asset protocol defines how the external asset is
    /// described and how its properties are manipulated
    /// </summary>
    public interface IIFWExternalAssetProtocol : IIFWViewModel, IIFWReferencable
    {
        /// <summary>
        /// Event triggered when the protocol is changed
        /// </summary>
        event EventHandler ProtocolChanged;

        /// <summary>
        /// Look at <see cref="IFWExternalAssetDescriptor"/>        
        /// </summary>
        IFWExternalAssetDescriptor Descriptor { get; }

        /// <summary>
        /// External protocol can wait some time between each API call 
        /// It is for example useful for external protocol having 
        /// a limited number of API call per unit of time.
        /// </summary>
        /// <example>
        /// If a protocol can handle one call per second,  the getter will 
        /// return 1000 (1000 ms).
        /// If a protocol can handle ten call per second,  the getter will 
        /// return 100 (100 ms)
        /// </example>
        int RequestDelay { get; }

        /// <summary>
        /// Get the list of all top methods of the remote API
        /// </summary>
        /// <remarks>
        /// The type is used here instead of IMethod because IMethod is a Google API dependent object
        /// </remarks>
        List<Google.Apis.Discovery.IMethod> GetTopMethods();

        /// <summary>
        /// Get the list of all top properties of the remote API
        /// </summary>
        /// <param name="bIncludeResources">
        ///     May include resources as top properties
        /// </param>
        /// <remarks>
        /// The type is used here instead of IParameter because IParameter is a Google API dependent object
        /// </remarks>
        List<Google.Apis.Discovery.IParameter> GetTopProperties(bool bIncludeResources);

        /// <summary>
        /// Get the list of all top events of the remote API
        /// </summary>
        /// <remarks>
        /// The type is used here instead of IMethod because IParameter is a Google API dependent object
        /// </remarks>
        List<Google.Apis.Discovery.Schema.ISchema> GetTopEvents();

        /// <summary>
        /// Returns the value of a property
        /// </summary>
        /// <param name="strPropertyValue">The path to the property, such as "Article.Properties.Version"</param>
        object GetPropertyValue(string strPropertyValue);

        /// <summary>
        /// Set a new value to a given property
        /// </summary>
        /// <param name="strPropertyValue">The path to the property, such as "Article.Properties.Version"</param>
        /// <param name="value">The new value of the property</param>
        /// <returns>True if the property has been set, false otherwise</returns>
        bool SetPropertyValue(string strPropertyValue, object value);

        /// <summary>
        /// Invoke the method with the given parameters in the remote API
        /// </summary>
        /// <param name="strMethodName">The full path to the method, such as "Article.Methods.GetContent"</param>
        /// <param name="dicParameters">The method parameters</param>
        /// <returns>Result of the execution of the method</returns>
        object InvokeDynamicMethod(string strMethodName, Dictionary<string, object> dicParameters);

        /// <summary>
        /// Create an instance of an external asset according to a given asset summary.
        /// </summary>
        IFWAbstractDynamicDCVM GetExternalAssetInstance(ExternalAssets.Descriptor.IFWExternalAssetSummary summary);

        /// <summary>
        /// The only way to get an instance of <see cref="IFWAbstractExternalObjectWrapper"/> is to use this method.
        /// This is to let a specific protocol override the default behaviour of the wrapper.
        /// </summary>
        IFWAbstractExternalObjectWrapper CreateObjectWrapper(IFWTypeDescriptor wrappedObjectType, object wrappedObject);

        /// <summary>
        /// Reset this protocol
        /// </summary>
        void Reset();

        /// <summary>
        /// <para>Generate the descriptor of the external asset based on the protocol</para>
        /// Specializations of IIFWExternalAssetProtocol needs to define this method.
        /// </summary>
        /// <param name="contextPath ">
        /// <para>The path of the external asset to generate the descriptor of.</para>
        /// <para>ex : contextPath = "http://assets.example/api/Primitive/BrickWall"</para>
        /// </param>
        IIFWExternalAssetDescriptor GenerateDescriptor(string contextPath);
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Assets.ExternalAssets.DomainComponents;
using SellaNex.Assets.ExternalAssets.Protocols.Format;
using SellaNex.Dynamic;
using SellaNex.Helpers;
using SellaNex.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using Google.Apis.Discovery;
using Google.Apis.Requests;

namespace SellaNex.Assets.ExternalAssets.Protocols.RestV2
{
	/// <summary>
	/// Represents a directory context externalized with REST protocol
	/// </summary>
	[IFWDomainComponentDefinition( Name = "IFWExternalAssetRestResourceWrapper", DefaultContractType = typeof( IIFWContract ) )]
	public class IFWExternalAssetRestResourceWrapper : IFWAbstractExternalObjectWrapper
	{
		#region Properties

		/// <summary>
		/// Gives the associated resource
		/// </summary>
		public IFWExternalAssetResource Resource { get { return WrappedObject as IFWExternalAssetResource; } }
		#endregion

		#region Methods

		/// <summary>
		/// Pending request contexts; a context removed from this list (superseded, consumed by its
		/// callback, or cleared by Dispose) is ignored by InvokeRestMethod and by its response
		/// callback.
		/// </summary>
		protected List<IFWAsyncRestRequestContext> m_lstAsyncRequest = new List<IFWAsyncRestRequestContext>();
		/// <summary>
		/// Name under which the Refresh method is registered; InitializeAsOneMethodWrapper creates
		/// it, and RegisterDynamicMethod records it when a method of this name is registered.
		/// </summary>
		private const string UNIQUE_METHOD_REFRESH_NAME = "Refresh";
		/// <summary>
		/// Property name that receives the response of the unique method in single-method mode.
		/// </summary>
		private const string UNIQUE_METHOD_RESULT_NAME = "Result";

		/// <summary>
		/// The GET method wrapped in single-method mode; while null, parameter properties and
		/// Refresh handling are inactive and CheckRefreshParameters fails.
		/// </summary>
		private IFWDynamicMethodInfo m_refUniqueMethodInfo = null;
		/// <summary>
		/// Compared by reference in InvokeDynamicMethod to reroute Refresh to the unique method's
		/// REST call.
		/// </summary>
		private IFWDynamicMethodInfo m_refRefreshMethodInfo = null;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="wrappedObjectType">Type of the wrapped object</param>
		/// <param name="resource">Resource externalized by this wrapper</param>
		/// <param name="protocol">Protocol of this wrapper</param>
		/// <param name="servicesLocator">Services Locator</param>
		public IFWExternalAssetRestResourceWrapper( IFWTypeDescriptor wrappedObjectType, IFWExternalAssetResource resource, IFWAbstractExternalAssetProtocol protocol, IIFWServicesLocator servicesLocator )
			: base( wrappedObjectType, resource, protocol, servicesLocator )
		{
		}

		/// <summary>
		/// Accepts a name if it is a parameter of the unique method or, for an external asset, a
		/// top-level protocol property; otherwise logs an error, stores nothing and returns false.
		/// </summary>
		public override bool SetDynamicPropertyValue( string strPropertyName, object refValue )
		{
			if ( m_refUniqueMethodInfo != null && m_refUniqueMethodInfo.Parameters != null )
			{
				IFWParameterInfo param = m_refUniqueMethodInfo.Parameters.FirstOrDefault( info => info.Name == strPropertyName );
				if ( param != null )
				{
					m_mapDynamicPropertyNameToValue[ strPropertyName ] = refValue;
					RaiseDynamicPropertyValueChanged( strPropertyName );
					// Writing a parameter resends Refresh at once so Result follows the new value;
					// for example, setting "q" stores it, notifies, and issues a request that
					// replaces any Refresh still pending.
					InvokeDynamicMethod( m_refRefreshMethodInfo.Name, null );
					return true;
				}
			}

			// Values stored here are later merged into every method call by InvokeDynamicMethod,
			// unless the caller passes the same name explicitly.
			if ( Resource.IsExternalAsset )
			{
				IParameter property = Protocol.GetTopProperty( strPropertyName, false );
				if ( property != null )
				{
					m_mapDynamicPropertyNameToValue[ strPropertyName ] = refValue;
					RaiseDynamicPropertyValueChanged( strPropertyName );
					return true;
				}
			}

			IFWLoggerHelper.WriteErrorEntry( ServicesLocator, "Cannot find property " + strPropertyName + " in REST resource...", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High );
			return false;
		}

		/// <summary>
		/// Return the value of a dynamic property, the prpoerty must first be registered with <see cref="RegisterDynamicProperty"/> method
		/// </summary>
		/// <param name="strPropertyName">Property to search</param>
		/// <param name="refValue">Out parameter giving the value of the property</param>
		/// <returns>True if the value can be found false otherwise</returns>
		public override bool GetDynamicPropertyValue( string strPropertyName, out object refValue )
		{
			// Cached entries win, so a child wrapper created earlier, a stored parameter or a
			// received result is returned before any lookup.
			if ( m_mapDynamicPropertyNameToValue.ContainsKey( strPropertyName ) )
			{
				refValue = m_mapDynamicPropertyNameToValue[ strPropertyName ];
				return true;
			}

			//create dynamic wrapper for resource
			if ( Resource.Resources != null )
			{
				// A child resource is wrapped lazily on first read and cached, so later reads
				// return the same wrapper instance.
				if ( Resource.Resources.ContainsKey( strPropertyName ) )
				{
					IFWExternalAssetResource resResource = Resource.Resources[ strPropertyName ] as IFWExternalAssetResource;
					IFWTypeDescriptor typResourceDesc = null;
					// The property type comes from this wrapper's own descriptor; when that
					// descriptor declares no property of this name, the child wrapper is created
					// with a null type.
					IFWPropertyInfo infoProperty = ( ( IFWDynamicObjectTypeDescriptor )WrappedObjectType ).GetPropertyInfo( strPropertyName );
					if ( infoProperty != null )
					{
						typResourceDesc = infoProperty.Type;
					}

					IFWAbstractExternalObjectWrapper refWrapper = Protocol.CreateObjectWrapper( typResourceDesc, resResource );

					// The reference taken here belongs to the value map entry.
					refWrapper.AddReference();
					m_mapDynamicPropertyNameToValue[ strPropertyName ] = refWrapper;
					refValue = refWrapper;
					return true;
				}
			}

			refValue = null;
			return false;
		}

		/// <summary>
		/// Call a wrapped method
		/// </summary>
		/// <param name="strMethodName">Wrapped method name</param>
		/// <param name="dicParameters">Parameters of the wrapped method</param>
		/// <returns>Always null, the result is set asynchronously</returns>
		public override object InvokeDynamicMethod( string strMethodName, Dictionary<string, object> dicParameters )
		{
			//----------------------------
			//extract method informations
			//----------------------------
			IFWDynamicMethodInfo methodInfo = DynamicMethods.Where( item => item.Name == strMethodName ).FirstOrDefault();
			// An unregistered name throws rather than returning null, unlike the asynchronous
			// failures, which are only logged.
			if ( methodInfo == null )
			{
				throw new Exception( "Undefined dynamic method " + strMethodName );
			}

			// For ordinary methods the REST call and the property receiving its result both use
			// the method name, matching the result property registered in
			// InitializeWrapperFromTypeDescriptor.
			string strServiceName = strMethodName;
			string strServiceResultName = strMethodName;
			IFWTypeDescriptor typResult = methodInfo.ResultType;

			IMethod refMethod;
			if ( methodInfo == m_refRefreshMethodInfo )
			{
				//need to convert Refresh parameter into UniqueResource request
				strServiceName = m_refUniqueMethodInfo.Name;
				strServiceResultName = UNIQUE_METHOD_RESULT_NAME;
				typResult = m_refUniqueMethodInfo.ResultType;
				refMethod = ( m_refUniqueMethodInfo.Metadatas[ "Infos" ] as IMethod );
				// Refresh ignores any parameters passed in and rebuilds them from the current
				// property values of the unique method.
				dicParameters = new Dictionary<string, object>();
				foreach ( IFWParameterInfo param in m_refUniqueMethodInfo.Parameters )
				{
					object val;
					// Unset or null values are left out here; CheckRefreshParameters then rejects
					// those that are required.
					if ( GetDynamicPropertyValue( param.Name, out val ) && val != null )
					{
						// A value equal to the "[hidden]" placeholder is replaced by the
						// parameter's "hidden_value" metadata, so what is shown differs from what
						// is sent.
						if ( "[hidden]".Equals( val ) )
						{
							dicParameters.Add( param.Name, param.GetMetadata( "hidden_value" ) );
						}
						else
						{
							dicParameters.Add( param.Name, val );
						}
					}
				}

				// On failure nothing is sent and requests already pending are left as they are.
				if ( !CheckRefreshParameters( dicParameters ) )
				{
					IFWLoggerHelper.WriteErrorEntry( ServicesLocator, "Invalid properties values to refresh '" + strServiceName + "'.", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High );
					return null;
				}
			}
			else
			{
				refMethod = ( methodInfo.Metadatas[ "Infos" ] as IMethod );
			}

			if ( refMethod == null )
			{
				throw new Exception( "Undefined dynamic method " +  strServiceName );
			}

			//find top resource properties
			IList<IParameter> lstProps = Protocol.GetTopProperties( false );
			if ( lstProps != null )
			{
				if ( dicParameters == null )
					dicParameters = new Dictionary<string, object>();
				foreach ( IParameter parameter in lstProps )
				{
					if ( dicParameters.ContainsKey( parameter.Name ) )
						continue;

					if ( m_mapDynamicPropertyNameToValue.ContainsKey( parameter.Name ) )
					{
						dicParameters[ parameter.Name ] = m_mapDynamicPropertyNameToValue[ parameter.Name ];
					}
					else if ( parameter.IsRequired )
					{
						throw new Exception( "Cannot call method " + strServiceName + 
							" since required parameter " + parameter.Name + " has not been set !" );
					}
				}
			}

			// The protocol's RequestDelay travels with the context.
			IFWAsyncRestRequestContext requestContext = new IFWAsyncRestRequestContext( this, refMethod, strServiceName, strServiceResultName, typResult, dicParameters, Protocol.RequestDelay );

			lock( m_lstAsyncRequest )
			{
				// Pending contexts are matched by the REST method object, so of two quick Refresh
				// calls only the second stays pending and the first is cancelled.
				List<IFWAsyncRestRequestContext> lstToRemove = m_lstAsyncRequest.Where( pendingContext => pendingContext.Method == refMethod ).ToList();
				foreach ( IFWAsyncRestRequestContext context in lstToRemove )
				{
					m_lstAsyncRequest.Remove( context );
					IFWExternalAssetRestProtocol.CancelAsyncRestRequest( context );
				}

				m_lstAsyncRequest.Add( requestContext );
			}

			// The method always returns null on this path; callers observe the result through the
			// property change raised by the callback.
			IFWExternalAssetRestProtocol.InvokeAsyncRestRequest( requestContext );

			return null;
		}

		internal void InvokeRestMethod( IFWAsyncRestRequestContext refRequestContext )
		{
			lock( m_lstAsyncRequest )
			{
				// A context that was superseded or cleared is dropped silently.
				if ( !m_lstAsyncRequest.Contains( refRequestContext ) )
				{
					return;
				}
			}

			IFWLoggerHelper.WriteDebugEntry( ServicesLocator, "Invoking method " + refRequestContext.MethodName, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium );
			try
			{
				// The server URI is derived from the call's parameters; if that fails the request
				// is never built.
				Protocol.Descriptor.UpdateServerUri( refRequestContext.Parameters );
			}
			catch ( Exception e )
			{
				IFWLoggerHelper.WriteErrorEntry( ServicesLocator, "Error updating REST Server URL : has it been set as parameter ?", e, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium );
				return;
			}

			try
			{
				IRequest request = Protocol.Descriptor.CreateRequest( Resource.Path, refRequestContext.MethodName );
				if ( refRequestContext.Parameters != null && refRequestContext.Parameters.Count > 0 )
				{
					// For methods with a body, a parameter goes into the JSON body when the
					// request type declares a property of that name, and otherwise onto the
					// request; e.g. with a request type declaring "title", parameters {title, id}
					// send title in the body and id as a request parameter.
					if ( refRequestContext.Method.HasBody )
					{
						//find body parameters based on request type
						IFWDynamicObjectTypeDescriptor refRequestType = Protocol.Descriptor.GetDescriptorTypeByName( refRequestContext.Method.RequestType, null ) as IFWDynamicObjectTypeDescriptor;
						// Without a resolvable request type nothing is sent.
						if ( refRequestType == null )
						{
							IFWLoggerHelper.WriteErrorEntry( ServicesLocator, "Unable to find request type " + refRequestContext.Method.RequestType, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium );
							return;
						}

						Dictionary<string, object> bodyParameters = new Dictionary<string, object>();
						Dictionary<string, object> requestParameters = new Dictionary<string, object>();

						foreach ( KeyValuePair<string, object> item in refRequestContext.Parameters )
						{
							if ( refRequestType.GetPropertyInfo( item.Key ) != null )
							{
								bodyParameters[ item.Key ] = item.Value;
							}
							else
							{
								requestParameters[ item.Key ] = item.Value;
							}
						}

						if ( bodyParameters.Count > 0 )
						{
							string jsonResult = ( Protocol as IFWExternalAssetRestProtocol ).Converter.Serialize( bodyParameters );

							request.WithBody( jsonResult );
						}

						if ( requestParameters.Count > 0 )
						{
							request.WithParameters( requestParameters );
						}
					}
					else
					{
						request.WithParameters( refRequestContext.Parameters );
					}
				}

				// Stored on the context so the response callback can reach the request.
				refRequestContext.Request = request;

				request.ExecuteRequestAsync( ( asyncRequestResult ) =>
				{
					lock( m_lstAsyncRequest )
					{
						// Checked under the lock so a response that arrives after the context was
						// superseded or cleared does not overwrite the current result.
						if ( !m_lstAsyncRequest.Contains( refRequestContext ) )
						{
							//possible if this class has been detached from protocol
							return;
						}

						//remove call request temporary
						m_lstAsyncRequest.Remove( refRequestContext );
					}

					//avoid automatic error handler
					( refRequestContext.Request as Request ).MaximumRetries = 0;

					//read result as JSON
					IFWAbstractExternalObjectWrapper refObjectResult = null;
					// The same converter serializes bodies and deserializes responses.
					IIFWExternalAssetDataConverter converter = ( Protocol as IFWExternalAssetRestProtocol ).Converter;
					try
					{
						// Any failure reading or converting the response is logged and leaves the
						// previous result in the map.
						IResponse response = asyncRequestResult.GetResponse();

						using ( StreamReader reader = new StreamReader( response.Stream ) )
						{
							refObjectResult = Protocol.CreateObjectWrapper( refRequestContext.ResultType, converter.Deserialize( reader ) );
						}
					}
					catch ( Exception e )
					{
						IFWLoggerHelper.WriteErrorEntry( ServicesLocator, "Error calling web service", e, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium );
						return;
					}

					object refResult;
					// The old value is read before it is replaced so its reference can be
					// released.
					m_mapDynamicPropertyNameToValue.TryGetValue( refRequestContext.ResultName, out refResult );

					// The new result gains its reference before the old one loses its own, and the
					// map entry is overwritten even when the new wrapper is null.
					if (refObjectResult != null)
						refObjectResult.AddReference();

					if ( refResult is IIFWReferencable)
						( refResult as IIFWReferencable ).RemoveReference();

					m_mapDynamicPropertyNameToValue[ refRequestContext.ResultName ] = refObjectResult;

					// With no services locator the result is stored but no change notification is
					// raised.
					if ( ServicesLocator == null )
						return;

					// This throw happens inside the response callback, after the result has
					// already been stored.
					if ( !ServicesLocator.HasService< IIFWInvokationService >() )
					{
						throw new InvalidOperationException( "Can't raise dynamic property from external asset, you must add an IIFWInvokationService !" );
					}

					IIFWInvokationService services = ServicesLocator.Resolve< IIFWInvokationService >();
					// The notification is marshalled to the main thread through the invocation
					// service instead of being raised on the callback's thread.
					services.InvokeOnMainThread( () => { RaiseDynamicPropertyValueChanged( refRequestContext.ResultName ); } );
				} );
			}
			catch ( Exception e )
			{
				IFWLoggerHelper.WriteErrorEntry( ServicesLocator, "Error calling REST Web Service", e, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium );
				return;
			}
		}

		/// <summary>
		/// Chek the value of parameters in the given dictionary to be sure they are no null if the refresh parameters is required
		/// </summary>
		/// <param name="dictionary">the dictionary to check</param>
		/// <returns>true if ok</returns>
		private bool CheckRefreshParameters( Dictionary<string, object> dictionary )
		{
			// Outside single-method mode Refresh is always rejected.
			if ( m_refUniqueMethodInfo == null )
				return false;

			foreach ( IFWParameterInfo param in m_refUniqueMethodInfo.Parameters )
			{
				if ( param.Required )
				{
					object val;
					dictionary.TryGetValue( param.Name, out val );
					// Only null and empty or whitespace strings count as missing; a value such as
					// 0 or false passes.
					if ( val == null || ( val is string && String.IsNullOrWhiteSpace( ( val as string ) ) ) )
					{
						IFWLoggerHelper.WriteErrorEntry( ServicesLocator, "Missing required property '" + param.Name + "' value for Refresh.", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High );
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Register a method in service, since all registered methods will be removed after the next set of Infos or resource.
		/// </summary>
		/// <param name="strMethodName">Method to register</param>
		/// <param name="refMethodInfos">Associated metadata</param>
		/// <returns></returns>
		public override IFWDynamicMethodInfo RegisterDynamicMethod( string strMethodName, IFWMethodInfo refMethodInfos )
		{
			//extract resource properties
			IMethod refRestMethodInfo;
			// A name unknown to the resource leaves the REST method null; it is still stored as
			// "Infos", and calling the method later throws "Undefined dynamic method".
			Resource.Methods.TryGetValue( strMethodName, out refRestMethodInfo );

			IFWMethodInfo methodToRegister = refMethodInfos;
			if ( Resource.IsExternalAsset && refMethodInfos.Parameters != null )
			{
				List<IFWParameterInfo> lstParameters = new List<IFWParameterInfo>();
				foreach ( IFWParameterInfo parameter in refMethodInfos.Parameters )
				{
					// Parameters that match top-level properties are dropped because
					// InvokeDynamicMethod supplies them from the stored property values; e.g.
					// parameters (id, key) with top property key register with id only.
					if ( Protocol.GetTopProperty( parameter.Name, false ) == null )
					{
						lstParameters.Add( parameter );
					}
				}

				//Replace parameters if some parameters corresponds to top resource properties
				if ( lstParameters.Count < refMethodInfos.Parameters.Length )
				{
					// A new method info is built only when a parameter was dropped, and of its
					// metadata only "Composer" is copied over.
					methodToRegister = new IFWDynamicMethodInfo( null, refMethodInfos.Name, refMethodInfos.Description, refMethodInfos.ResultType, lstParameters.ToArray() );
					if ( refMethodInfos.GetMetadata( "Composer" ) != null )
					{
						methodToRegister.RegisterMetadata( "Composer", refMethodInfos.GetMetadata( "Composer" ) );
					}
				}
			}

			// "Infos" holds the REST method that InvokeDynamicMethod later reads to build the
			// request.
			IFWDynamicMethodInfo registeredMethod = base.RegisterDynamicMethod( strMethodName, methodToRegister );
			( registeredMethod.Metadatas[ "Infos" ] ) = refRestMethodInfo;

			// Registering a method named Refresh, including the one built by
			// InitializeAsOneMethodWrapper, replaces the stored Refresh reference with the
			// registered instance.
			if ( strMethodName == UNIQUE_METHOD_REFRESH_NAME )
			{
				m_refRefreshMethodInfo = registeredMethod;
			}

			return registeredMethod;
		}
		/// <summary>
		/// Initialize this wrapper based on its assciated type descriptor
		/// </summary>
		public override void InitializeWrapperFromTypeDescriptor()
		{
			//is used wrapper for resource : link type properties with context properties
			IFWDynamicObjectTypeDescriptor refObjTypeDesc = WrappedObjectType as IFWDynamicObjectTypeDescriptor;
			// A descriptor that is not a dynamic object descriptor leaves the wrapper with no
			// methods or properties.
			if ( refObjTypeDesc == null )
				return;

			//register "service" methods as dynamic method
			foreach ( IFWMethodInfo methodInfo in refObjTypeDesc.Methods )
			{
				RegisterDynamicMethod( methodInfo.Name, methodInfo );

				// Each method with a result type gets a property of the same name, which is where
				// InvokeRestMethod stores that method's response.
				if ( methodInfo.ResultType != null )
					RegisterDynamicProperty( methodInfo.Name, methodInfo.ResultType, null, true, false, null );
			}

			if ( Resource.IsExternalAsset )
			{
				//register dynamic parameters for top resource properties
				IList<IParameter> lstProps = Protocol.GetTopProperties( false );
				if ( lstProps != null )
				{
					foreach ( IParameter parameter in lstProps )
					{
						IFWExternalAssetParameter refParam = parameter as IFWExternalAssetParameter;
						bool canWrite = true;
						if ( refParam != null )
						{
							// Properties are writable unless the REST parameter is marked
							// ReadOnly; parameters of other types are always writable.
							canWrite = !refParam.ReadOnly;
						}

						//register as dynamic property
						IFWTypeDescriptor typType = Protocol.Descriptor.GetDescriptorTypeByName( parameter.ValueType, null );
						IFWDynamicPropertyInfo property = RegisterDynamicProperty( parameter.Name, typType, parameter.DefaultValue, true, canWrite, parameter.DefaultValue );

						IFWComposerRangeConstraintInfo constraint = null;
						// A missing or unparsable minimum stays at 0, as in the descriptor, and a
						// missing or unparsable maximum is left open; for example Minimum "5" with
						// no Maximum gives the range 5 upwards.
						if ( refParam != null && ( refParam.Minimum != null || refParam.Maximum != null ) )
						{
							double min;
							double max;

							double.TryParse(refParam.Minimum, out min);
							if ( !double.TryParse(refParam.Maximum, out max) )
								max = double.MaxValue;

							constraint = new IFWComposerRangeConstraintInfo( min, max, 1.0 );
						}

						// The display title falls back to the parameter name when no external
						// parameter metadata is available.
						IFWComposerInfo composerInfo = new IFWComposerInfo( parameter.Name, refParam != null ? refParam.Description : string.Empty, refParam != null ? refParam.Title : parameter.Name, string.Empty, string.Empty, string.Empty, string.Empty, IFWComposerResourceRole.None, true, false, constraint );
						property.RegisterMetadata( "Composer", composerInfo );
					}
				}
			}
		}

		/// <summary>
		/// Free resources allocated for this wrapper
		/// </summary>
		public override void Dispose()
		{
			// Clearing the list makes pending sends and in-flight callbacks return early; no
			// cancellation request is issued here.
			lock ( m_lstAsyncRequest )
			{
				m_lstAsyncRequest.Clear();
			}

			base.Dispose();
		}

		/// <summary>
		/// Switches the wrapper to single-method mode around one GET method, replacing the type's
		/// own methods and result properties.
		/// </summary>
		internal void InitializeAsOneMethodWrapper( IFWDynamicMethodInfo refMethod )
		{
			//is used wrapper for resource : link type properties with context properties
			IFWDynamicObjectTypeDescriptor refObjTypeDesc = WrappedObjectType as IFWDynamicObjectTypeDescriptor;
			if ( refObjTypeDesc == null )
			{
				return;
			}

			// Set first so SetDynamicPropertyValue and Refresh see the unique method during the
			// registrations below.
			m_refUniqueMethodInfo = refMethod;

			//register "service" methods as dynamic method
			foreach ( IFWMethodInfo methodInfo in refObjTypeDesc.Methods )
			{
				// The type's methods and their same-named result properties are removed so they
				// are no longer exposed beside the unique method.
				UnregisterDynamicMethod( methodInfo.Name );
				UnregisterDynamicProperty( methodInfo.Name );
			}

			IMethod refRestMethod = (refMethod.Metadatas[ "Infos" ] as IMethod);

			//Do not manage requests outside GET
			if ( !"GET".Equals( refRestMethod.HttpMethod ) )
			{
				throw new IFWExternalAssetException( "A PUT, POST or DELETE method cannot be defined as Interface Asset. The associated resource should be used !" );
			}

			// The method's title, or its name when no title is set, becomes the category of every
			// property and of Refresh.
			string title = refRestMethod.Name;

			IFWExternalAssetMethod extMethod = refRestMethod as IFWExternalAssetMethod;

			if ( extMethod != null && !string.IsNullOrEmpty(extMethod.Title) )
			{
				title = extMethod.Title;
			}

			//register parameters as dynamic properties
			foreach (IFWParameterInfo param in refMethod.Parameters)
			{
				IFWExternalAssetParameter refParam = null;
				// Parameter metadata comes from the method's own parameters first and then from
				// the top-level properties; it only decides whether the property is writable.
				if (refRestMethod.Parameters.ContainsKey(param.Name))
				{
					refParam = refRestMethod.Parameters[param.Name] as IFWExternalAssetParameter;
				}
				else
				{
					IList<IParameter> lstProps = Protocol.GetTopProperties(false);
					if (lstProps != null)
					{
						foreach (IParameter parameter in lstProps)
						{
							if (param.Name.Equals(parameter.Name))
							{
								refParam = parameter as IFWExternalAssetParameter;
								break;
							}
						}
					}
				}
				
				bool canWrite = true;

				if ( refParam != null )
				{
					canWrite = !refParam.ReadOnly;
				}

				//register as dynamic property
				IFWDynamicPropertyInfo property = RegisterDynamicProperty( param.Name, param.Type, param.DefaultValue, true, canWrite, param.DefaultValue );

				if ( param.Metadatas != null )
				{
					foreach ( KeyValuePair<string, object> metadata in param.Metadatas )
					{
						if ( metadata.Key == "Composer" )
						{
							IFWComposerInfo info = metadata.Value as IFWComposerInfo;
							if ( info != null )
							{
								// The Category is set on the existing composer info object, which
								// is then registered on the new property as is.
								info.Category = title;
							}
						}

						property.RegisterMetadata( metadata.Key, metadata.Value );
					}
				}
			}

			//register resultant
			RegisterDynamicResultProperty( refMethod.ResultType, title );
			// Refresh takes no parameters because InvokeDynamicMethod builds them from the current
			// property values.
			m_refRefreshMethodInfo = new IFWDynamicMethodInfo( this, UNIQUE_METHOD_REFRESH_NAME, "Refresh the data", null, new IFWParameterInfo[ 0 ] );
			IFWComposerInfo refreshComposerInfo = new IFWComposerInfo( UNIQUE_METHOD_REFRESH_NAME, "Refresh the data", UNIQUE_METHOD_REFRESH_NAME, title, string.Empty, string.Empty, string.Empty, IFWComposerResourceRole.None, true, false, null );
			m_refRefreshMethodInfo.RegisterMetadata( "Composer", refreshComposerInfo );
			// The registration also stores "Infos" for Refresh, but a Refresh call uses the unique
			// method's "Infos" instead.
			RegisterDynamicMethod( UNIQUE_METHOD_REFRESH_NAME, m_refRefreshMethodInfo );

			// The first Refresh runs immediately; if a required parameter has no default value it
			// is logged and nothing is sent.
			InvokeDynamicMethod( UNIQUE_METHOD_REFRESH_NAME, null );

		}

		/// <summary>
		/// Adds the read-only Result property that receives the unique method's response, filed
		/// under the given category.
		/// </summary>
		protected IFWDynamicPropertyInfo RegisterDynamicResultProperty( IFWTypeDescriptor typType, string category)
		{
			// A second Result property is refused with an exception.
			if ( Infos != null && Infos.GetPropertyByName( this, UNIQUE_METHOD_RESULT_NAME, false ) != null )
			{
				throw new Exception( "A property with the name 'Result' is already referenced" );
			}

			IFWLoggerHelper.WriteDebugEntry( ServicesLocator, "Registering property Result", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium );
			IFWDynamicPropertyInfo property = new IFWDynamicPropertyInfo( this, UNIQUE_METHOD_RESULT_NAME, typType, true, false, null );
			IFWComposerInfo info = new IFWComposerInfo( property.Name, property.Name, property.Name, category, string.Empty, string.Empty, string.Empty, IFWComposerResourceRole.None,  true, false, null );
			property.RegisterMetadata( "Composer", info );
			// Seeding the entry makes GetDynamicPropertyValue report Result as present, with a
			// null value, until the first response arrives.
			m_mapDynamicPropertyNameToValue[ UNIQUE_METHOD_RESULT_NAME ] = null;
			DynamicProperties.Add( property );

			// Listeners are told about the new property before any value arrives.
			RaiseDynamicPropertyAdded( property );

			return property;
		}
		#endregion
	}
}

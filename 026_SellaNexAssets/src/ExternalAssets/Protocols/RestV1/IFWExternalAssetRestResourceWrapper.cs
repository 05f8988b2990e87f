/*
 * Exposes a REST resource as a dynamic object whose properties live in a name-to-value map and
 * whose methods run as asynchronous REST requests. Each JSON reply is wrapped and stored under the
 * method's name, or under "Result" in one-method mode. InitializeWrapperFromTypeDescriptor sets up
 * full-resource mode, with every method and a result property per method.
 * InitializeAsOneMethodWrapper instead turns a single GET method's parameters into properties and
 * adds a synthetic Refresh that rebuilds the call from them. Pending requests are tracked in
 * m_lstAsyncRequest, and a new call cancels any pending one for the same method. Reply callbacks
 * first check that their context is still listed, so cancelled or disposed requests change
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore.Reflection;
using SellaNex.Assets.Attributes;
using SellaNex.Dynamic;
using SellaNex.Assets.Contracts;
using SellaNex.Interfaces;
using SellaNex.Assets.ExternalAssets.DomainComponents;
using Google.Apis.Requests;
using SellaNex.Assets.ExternalAssets.Protocols.RestV1.DynamicJSON;
using Newtonsoft.Json.Linq;
using SellaNex.Helpers;

namespace SellaNex.Assets.ExternalAssets.Protocols.RestV1
{
	/// <summary>
	/// Wrapper for IFWExternalAssetResource
	/// Provides a dynamic Object according to the external asset definition
	/// </summary>
	[IFWDomainComponentDefinition(Name = "IFWExternalAssetRestResourceWrapper", DefaultContractType = typeof(IIFWContract))]
	public class IFWExternalAssetRestResourceWrapper : IFWAbstractExternalObjectWrapper
	{
		/// <summary>
		/// Name of the synthetic method added in one-method mode; RegisterDynamicMethod also
		/// matches it to set m_refRefreshMethodInfo.
		/// </summary>
		private const string UNIQUE_METHOD_REFRESH_NAME = "Refresh";
		/// <summary>
		/// Map key and property name under which one-method replies are stored and announced.
		/// </summary>
		private const string UNIQUE_METHOD_RESULT_NAME = "Result";

		/// <summary>
		/// The single wrapped method in one-method mode. It stays null in full-resource mode, so
		/// SetDynamicPropertyValue skips the parameter path and CheckRefreshParameters returns
		/// false.
		/// </summary>
		private IFWDynamicMethodInfo m_refUniqueMethodInfo = null;
		/// <summary>
		/// InvokeDynamicMethod compares the looked-up method against this reference to choose the
		/// refresh path.
		/// </summary>
		private IFWDynamicMethodInfo m_refRefreshMethodInfo = null;

		public IFWExternalAssetResource Resource
		{
			get
			{
				return this.WrappedObject as IFWExternalAssetResource;
			}
		}

		/// <summary>
		/// Pending request contexts, read and written only under a lock on the list itself. Because
		/// each add first removes contexts for the same discovery method, at most one context per
		/// method remains after an add.
		/// </summary>
		protected List<IFWAsyncRestRequestContext> m_lstAsyncRequest = new List<IFWAsyncRestRequestContext>();

		public IFWExternalAssetRestResourceWrapper(IFWTypeDescriptor wrappedObjectType, IFWExternalAssetResource resource, IFWAbstractExternalAssetProtocol protocol, IIFWServicesLocator servicesLocator)
			: base(wrappedObjectType, resource, protocol, servicesLocator)
		{
		}

		/// <summary>
		/// A name is accepted in two cases. If it is a parameter of the unique method, the value is
		/// stored, announced and immediately refreshed. If it is a top property of an external
		/// asset, the value is only stored and announced. Any other name is logged and returns
		/// false without storing.
		/// </summary>
		public override bool SetDynamicPropertyValue(string strPropertyName, object refValue)
		{
			if(this.m_refUniqueMethodInfo?.Parameters != null)
			{
				IFWParameterInfo pInfo = this.m_refUniqueMethodInfo.Parameters.FirstOrDefault(info => info.Name == strPropertyName);
				if(pInfo != null)
				{
					// The value must be in the map before the refresh below, because the refresh
					// rebuilds its parameters through GetDynamicPropertyValue.
					this.m_mapDynamicPropertyNameToValue[strPropertyName] = refValue;
					this.RaiseDynamicPropertyValueChanged(strPropertyName);

					// Hack to setup the asset...
					this.InvokeDynamicMethod(this.m_refRefreshMethodInfo.Name, null);

					return true;
				}
			}
			// Values stored here are later merged into every call's parameters by
			// InvokeDynamicMethod, so no request is sent now.
			if(this.Resource.IsExternalAsset)
			{
				var refParameter = this.Protocol.GetTopProperty(strPropertyName, false);
				if(refParameter != null)
				{
					this.m_mapDynamicPropertyNameToValue[strPropertyName] = refValue;
					this.RaiseDynamicPropertyValueChanged(strPropertyName);

					return true;
				}
			}
			IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Cannot find property " + strPropertyName + " in REST resource...", IFWLogPriority.High);
			return false;
		}

		/// <summary>
		/// Lookup goes to the stored map first, then to child resources, and otherwise returns
		/// false with null. A name present in the map with a null value still returns true.
		/// </summary>
		public override bool GetDynamicPropertyValue(string strPropertyName, out object refValue)
		{
			if(this.m_mapDynamicPropertyNameToValue.ContainsKey(strPropertyName))
			{
				refValue = this.m_mapDynamicPropertyNameToValue[strPropertyName];
				return true;
			}
			else if(this.Resource.Resources != null && this.Resource.Resources.ContainsKey(strPropertyName))
			{
				// A child resource is wrapped lazily on first read and cached, so later reads
				// return the same wrapper. Its type comes from the descriptor's property of the
				// same name, or is null when there is none.
				IFWExternalAssetResource refAssetResource = this.Resource.Resources[strPropertyName] as IFWExternalAssetResource;

				IFWTypeDescriptor refTypeDescriptor = null;
				IFWPropertyInfo refPropertyInfo = (this.WrappedObjectType as IFWDynamicObjectTypeDescriptor).GetPropertyInfo(strPropertyName);
				if(refPropertyInfo != null)
				{
					refTypeDescriptor = refPropertyInfo.Type;
				}
				IFWAbstractExternalObjectWrapper refWrapper = this.Protocol.CreateObjectWrapper(refTypeDescriptor, refAssetResource);
				// The map holds this reference while the wrapper stays cached.
				refWrapper.AddReference();
				this.m_mapDynamicPropertyNameToValue[strPropertyName] = refWrapper;
				refValue = refWrapper;
				return true;
			}
			else
			{
				refValue = null;
				return false;
			}
		}

		/// <summary>
		/// Always returns null, and an unknown name throws. The reply arrives later and is stored
		/// under strRequestResultName, with a change notification raised on the main thread.
		/// </summary>
		public override object InvokeDynamicMethod(string strMethodName, Dictionary<string, object> dicParameters)
		{

			IFWDynamicMethodInfo refDynamicMethodInfo = this.DynamicMethods.Where(item => item.Name == strMethodName).FirstOrDefault();

			if(refDynamicMethodInfo == null)
			{
				throw (new Exception("Undefined dynamic method " + strMethodName));
			}
			// By default the real call is the named method and its result is stored under that
			// same name.
			string strRealMethodName = strMethodName;
			string strRequestResultName = strMethodName;
			IFWTypeDescriptor refResultType = refDynamicMethodInfo.ResultType;
			Google.Apis.Discovery.IMethod refMethod;

			// Refresh path: the call goes to the unique method with its result stored under
			// "Result". The caller's dictionary is discarded and rebuilt from current property
			// values, skipping names with no value or a null value. A value equal to "[hidden]" is
			// replaced by the parameter's "hidden_value" metadata.
			if(refDynamicMethodInfo == this.m_refRefreshMethodInfo)
			{
				strRealMethodName = this.m_refUniqueMethodInfo.Name;
				strRequestResultName = UNIQUE_METHOD_RESULT_NAME;
				refResultType = this.m_refUniqueMethodInfo.ResultType;
				refMethod = this.m_refUniqueMethodInfo.Metadatas["Infos"] as Google.Apis.Discovery.IMethod;
				dicParameters = new Dictionary<string, object>();
				foreach(var refParameterInfo in this.m_refUniqueMethodInfo.Parameters)
				{
					object refParameterValue;
					if(this.GetDynamicPropertyValue(refParameterInfo.Name, out refParameterValue))
					{
						if(refParameterValue != null)
						{ 
							if("[hidden]".Equals(refParameterValue))
							{
								dicParameters.Add(refParameterInfo.Name, refParameterInfo.GetMetadata("hidden_value"));
							}
							else
							{
								dicParameters.Add(refParameterInfo.Name, refParameterValue);
							}
						}
					}
				}
				// A missing or blank required value logs and returns null before any request is
				// queued.
				if(this.CheckRefreshParameters(dicParameters) == false)
				{
					IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Invalid properties values to refresh '" + strRealMethodName + "'.", IFWLogPriority.High);
					return null;
				}
			}
			else
			{
				refMethod = refDynamicMethodInfo.Metadatas["Infos"] as Google.Apis.Discovery.IMethod;
			}

			// "Infos" is filled by RegisterDynamicMethod from Resource.Methods and is null when
			// the resource has no method of that name.
			if(refMethod == null)
			{
				throw (new Exception("Undefined dynamic method " + strRealMethodName));
			}

			// link with external asset :
			List<Google.Apis.Discovery.IParameter> topProperties = this.Protocol.GetTopProperties(false);
			// Top properties of the external asset fill any parameter not passed explicitly,
			// taking stored property values, so explicit values win. An unset required top
			// property throws before anything is queued. Unset optional ones are left out.
			if(topProperties != null)
			{
				if(dicParameters == null)
				{
					dicParameters = new Dictionary<string, object>();
				}
				foreach(Google.Apis.Discovery.IParameter refParameter in topProperties)
				{
					if(!dicParameters.ContainsKey(refParameter.Name))
					{
						if(this.m_mapDynamicPropertyNameToValue.ContainsKey(refParameter.Name))
						{
							dicParameters[refParameter.Name] = this.m_mapDynamicPropertyNameToValue[refParameter.Name];
						}
						else if(refParameter.IsRequired)
						{
							throw new Exception("Cannot call method " + strRealMethodName + " since required parameter " + refParameter.Name + " has not been set !");
						}
					}
				}
			}



			// The context carries everything InvokeRestMethod and its reply callback need,
			// including the result type and the map key for the reply.
			IFWAsyncRestRequestContext refRequestBinder = new IFWAsyncRestRequestContext(this, refMethod, strRealMethodName, strRequestResultName, refResultType, dicParameters, this.Protocol.RequestDelay);
			lock(this.m_lstAsyncRequest)
			{
				// Pending requests for the same discovery method are removed and cancelled, so
				// rapid calls (for example one refresh per property set) leave only the newest.
				// Late replies from the removed contexts fail the membership checks in
				// InvokeRestMethod.
				List<IFWAsyncRestRequestContext> lstAsyncRequest = this.m_lstAsyncRequest.Where(requestContext => requestContext.Method == refMethod).ToList();
				foreach(var refPreviousRequest in lstAsyncRequest)
				{
					this.m_lstAsyncRequest.Remove(refPreviousRequest);
					IFWExternalAssetRestProtocol.CancelAsyncRestRequest(refPreviousRequest);
				}
				this.m_lstAsyncRequest.Add(refRequestBinder);
			}
			IFWExternalAssetRestProtocol.InvokeAsyncRestRequest(refRequestBinder);

			return null;
		}

		/// <summary>
		/// Does nothing if the context was cancelled or the wrapper disposed. Otherwise it updates
		/// the server URI from the parameters and builds a request from the resource path and
		/// method name. It then attaches the parameters and starts the request, with the reply
		/// handled in the callback.
		/// </summary>
		internal void InvokeRestMethod(IFWAsyncRestRequestContext refRequestContext)
		{

			lock(this.m_lstAsyncRequest)
			{
				if(!this.m_lstAsyncRequest.Contains(refRequestContext))
				{
					return;
				}
			}

			IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Invoking method " + refRequestContext.MethodName, IFWLogPriority.Low);
			try
			{
				// The server URI can depend on call parameters, so it is updated per request. A
				// failure is logged and the request is not sent.
				this.Protocol.Descriptor.UpdateServerUri(refRequestContext.Parameters);
			}
			catch(Exception e)
			{
				IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator,
					"Error updating REST Server URL : has it been set as parameter ?",
					e,
					IFWLogPriority.Low);
				return;
			}

			try
			{
				IRequest refRequest = (this.Protocol.Descriptor.CreateRequest(this.Resource.Path, refRequestContext.MethodName));

				if(refRequestContext.Parameters != null && refRequestContext.Parameters.Count > 0)
				{

					// For a method with a body, parameters naming a property of the request type
					// go into the JSON body, with enums written as strings. The rest are sent as
					// request parameters. For example, a request type with property "name" and
					// parameters {name:"x", id:3} gives body {"name":"x"} and parameters {id:3}.
					if(refRequestContext.Method.HasBody)
					{
						IFWDynamicObjectTypeDescriptor refTypeDescriptor =
							this.Protocol.Descriptor.GetDescriptorTypeByName(refRequestContext.Method.RequestType) as IFWDynamicObjectTypeDescriptor;

						// Without a known request type the parameters cannot be split, so nothing
						// is sent.
						if(refTypeDescriptor == null)
						{
							IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Unable to find request type " + refRequestContext.Method.RequestType, IFWLogPriority.Low);
							return;
						}

						// Split properties & parameters
						Dictionary<string, object> dicRestProperties = new Dictionary<string, object>();
						Dictionary<string, object> dicRestParameters = new Dictionary<string, object>();

						foreach(KeyValuePair<string, object> keyValue in refRequestContext.Parameters)
						{
							if(refTypeDescriptor.GetPropertyInfo(keyValue.Key) != null)
							{
								dicRestProperties[keyValue.Key] = keyValue.Value;
							}
							else
							{
								dicRestParameters[keyValue.Key] = keyValue.Value;
							}
						}

						if(dicRestProperties.Count > 0)
						{
							refRequest.WithBody(Newtonsoft.Json.JsonConvert
								.SerializeObject(dicRestProperties, new Newtonsoft.Json.Converters.StringEnumConverter()));
						}
						if(dicRestParameters.Count > 0)
						{
							refRequest.WithParameters(dicRestParameters);
						}

					}
					else
					{
						// Methods without a body send every parameter as a request parameter.
						refRequest.WithParameters(refRequestContext.Parameters);
					}
				}
				// Stored on the context so the reply callback can reach the request object.
				refRequestContext.Request = refRequest;

				// The callback checks and removes its context under the lock before touching any
				// state. A context already removed by a newer call or by Dispose ends the callback
				// without changing the stored result.
				refRequest.ExecuteRequestAsync(delegate (IAsyncRequestResult asyncRequestResult)
				{
					lock(this.m_lstAsyncRequest)
					{
						if(!this.m_lstAsyncRequest.Contains(refRequestContext))
						{
							return;
						}
						this.m_lstAsyncRequest.Remove(refRequestContext);
					}

					(refRequestContext.Request as Google.Apis.Requests.Request).MaximumRetries = 0;
					string strResponse = null;
					IResponse result;
					try
					{
						// A failed or unreadable response is logged and dropped, and the previous
						// result stays stored.
						result = asyncRequestResult.GetResponse();
						strResponse = result.ReadToEnd();
					}
					catch(Exception e)
					{
						IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Error calling web service", e, IFWLogPriority.Low);
						return;
					}

					IFWAbstractExternalObjectWrapper refResult = null;

					// A reply starting with '[' is parsed as a JSON array; anything else must
					// parse as a JSON object, or the reply is logged and dropped.
					try
					{
						if(strResponse.StartsWith("["))
						{
							JArray refJson = JArray.Parse(strResponse);
							refResult = this.Protocol.CreateObjectWrapper(refRequestContext.ResultType, refJson.AsDynamic());
						}
						else
						{
							JObject refJson = JObject.Parse(strResponse);
							refResult = this.Protocol.CreateObjectWrapper(refRequestContext.ResultType, refJson.AsDynamic());
						}
					}
					catch(Exception e)
					{
						IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Error reading web service response", e, IFWLogPriority.High);
						return;
					}

					object refPreviousValue;
					// TryGetValue leaves null when no result was stored yet. The new result gains
					// its reference before the old one releases its own, so a wrapper that is both
					// old and new is never released to zero.
					this.m_mapDynamicPropertyNameToValue.TryGetValue(refRequestContext.ResultName, out refPreviousValue);
					if(refResult != null)
					{
						refResult.AddReference();
					}
					if(refPreviousValue is IIFWReferencable)
					{
						(refPreviousValue as IIFWReferencable).RemoveReference();
					}


					// The map is written on the callback's thread, while the change event is
					// raised on the main thread.
					this.m_mapDynamicPropertyNameToValue[refRequestContext.ResultName] = refResult;

					
					// Without a services locator the result is still stored but no change event is
					// raised.
					if(this.ServicesLocator == null)
					{
						return;
					}
					// This exception is thrown inside the reply callback after the new result has
					// already been stored.
					if(!this.ServicesLocator.HasService<IIFWInvokationService>())
					{
						throw (new InvalidOperationException("Can't raise dynamic property from external asset, you must add an IIFWInvokationService !"));
					}
					IIFWInvokationService invokationService = this.ServicesLocator.Resolve<IIFWInvokationService>();
					invokationService.InvokeOnMainThread(delegate ()
					{
						this.RaiseDynamicPropertyValueChanged(refRequestContext.ResultName);
					});
				});
			}
			catch(Exception e)
			{
				// Failures while building or starting the request are logged here rather than
				// thrown to the caller.
				IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Error calling REST Web Service", e, IFWLogPriority.Low);
			}
		}


		/// <summary>
		/// Returns false in full-resource mode. A required parameter fails when its value is
		/// missing, null, or a string that is empty or whitespace. For example, a required "city"
		/// set to "  " fails, while a non-string value such as 0 passes.
		/// </summary>
		private bool CheckRefreshParameters(Dictionary<string, object> dictionary)
		{
			if(this.m_refUniqueMethodInfo == null)
			{
				return false;
			}
			foreach(var refParameter in this.m_refUniqueMethodInfo.Parameters)
			{
				if(refParameter.Required)
				{
					object refValue;
					dictionary.TryGetValue(refParameter.Name, out refValue);
					if(refValue == null || (refValue is String && string.IsNullOrWhiteSpace((string)refValue)))
					{
						IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Missing required property '" + refParameter.Name + "' value for Refresh.", IFWLogPriority.High);
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Attaches the resource's discovery method as "Infos" metadata, which is null when the
		/// resource has no such method. For external assets it also drops parameters that are top
		/// properties, since InvokeDynamicMethod fills those from stored values.
		/// </summary>
		public override IFWDynamicMethodInfo RegisterDynamicMethod(string strMethodName, IFWMethodInfo refMethodInfos)
		{
			Google.Apis.Discovery.IMethod refMetod;
			this.Resource.Methods.TryGetValue(strMethodName, out refMetod);
			IFWMethodInfo refNewMethodInfo = refMethodInfos;
			if(this.Resource.IsExternalAsset)
			{
				if(refMethodInfos.Parameters != null)
				{
					List<IFWParameterInfo> lstFilteredParameters = new List<IFWParameterInfo>();
					foreach(var refParameter in refMethodInfos.Parameters)
					{
						var refExternalParameter = this.Protocol.GetTopProperty(refParameter.Name, false);
						if(refExternalParameter == null)
						{
							lstFilteredParameters.Add(refParameter);
						}
					}
					// The method info is rebuilt only when something was dropped, carrying over
					// only the "Composer" metadata. For example, parameters (id, key), where key
					// is a top property, are registered as (id) alone.
					if(lstFilteredParameters.Count < refMethodInfos.Parameters.Length)
					{
						// Recreate filtered method (without external parameters)
						refNewMethodInfo = new IFWDynamicMethodInfo(null, refMethodInfos.Name, refMethodInfos.Description,
							refMethodInfos.ResultType, lstFilteredParameters.ToArray());
						if(refMethodInfos.GetMetadata("Composer") != null)
						{
							refNewMethodInfo.RegisterMetadata("Composer", refMethodInfos.GetMetadata("Composer"));
						}
					}
				}
			}

			IFWDynamicMethodInfo outValue = base.RegisterDynamicMethod(strMethodName, refNewMethodInfo);

			outValue.Metadatas["Infos"] = refMetod;
			// Any registration named Refresh, including the one in InitializeAsOneMethodWrapper,
			// replaces the stored refresh method with the registered instance.
			if(strMethodName == UNIQUE_METHOD_REFRESH_NAME)
			{
				this.m_refRefreshMethodInfo = outValue;
			}
			return outValue;
		}

		/// <summary>
		/// Full-resource mode. Each method with a result type gets a property of the same name,
		/// matching the key under which InvokeDynamicMethod stores replies. For external assets,
		/// each top property also becomes a property with its default value and composer metadata.
		/// Returns early if the type is not a dynamic object descriptor.
		/// </summary>
		public override void InitializeWrapperFromTypeDescriptor()
		{
			IFWDynamicObjectTypeDescriptor refDynamicDescriptor = this.WrappedObjectType as IFWDynamicObjectTypeDescriptor;
			if(refDynamicDescriptor == null)
			{
				return;
			}
			foreach(var refMethod in refDynamicDescriptor.Methods)
			{
				this.RegisterDynamicMethod(refMethod.Name, refMethod);
				if(refMethod.ResultType != null)
				{
					this.RegisterDynamicProperty(refMethod.Name, refMethod.ResultType, null, true, false, null);
				}
			}

			if(this.Resource.IsExternalAsset)
			{
				var externalAssetParameters = this.Protocol.GetTopProperties(false);
				if(externalAssetParameters != null)
				{
					foreach(Google.Apis.Discovery.IParameter refParameter in externalAssetParameters)
					{
						IFWExternalAssetParameter refExternalParameter = refParameter as IFWExternalAssetParameter;
						bool blIsRegisteredPropertyReadOnly = true;
						if(refExternalParameter != null)
						{
							blIsRegisteredPropertyReadOnly = refExternalParameter.ReadOnly == false;
						}
						// The property type is looked up by the parameter's value type name in the
						// protocol descriptor.
						var refType = this.Protocol.Descriptor.GetDescriptorTypeByName(refParameter.ValueType);
						IFWDynamicPropertyInfo refDynamicProperty = this.RegisterDynamicProperty(refParameter.Name, refType, refParameter.DefaultValue, true, blIsRegisteredPropertyReadOnly, refParameter.DefaultValue);

						// Hack : register metadata
						IFWComposerRangeConstraintInfo refRangeConstraint = null;
						if(refExternalParameter != null && (refExternalParameter.Minimum != null || refExternalParameter.Maximum != null))
						{
							// TryParse leaves 0 for a missing or unparsable minimum, and a missing or
							// unparsable maximum is left open. For example, Minimum "5" with no
							// Maximum gives a range of 5 upwards with step 1.
							double dMin, dMax;
							double.TryParse(refExternalParameter.Minimum, out dMin);
							if(!double.TryParse(refExternalParameter.Maximum, out dMax))
							{
								dMax = double.MaxValue;
							}
							refRangeConstraint = new IFWComposerRangeConstraintInfo(dMin, dMax, 1);
						}
						// Description and title come from the external parameter when it has one.
						// Otherwise the description is empty and the name is used as the title.
						IFWComposerInfo refInfo = new IFWComposerInfo(refParameter.Name, refExternalParameter != null ? refExternalParameter.Description : "", refExternalParameter != null ? refExternalParameter.Title : refParameter.Name, "", "", "", "", IFWComposerResourceRole.None, true, false, refRangeConstraint);
						refDynamicProperty.RegisterMetadata("Composer", refInfo);
					}
				}
			}
		}

		public override void Dispose()
		{
			// Clearing the list makes any not-yet-started InvokeRestMethod or pending reply
			// callback return early.
			lock(this.m_lstAsyncRequest)
			{
				this.m_lstAsyncRequest.Clear();
			}
			base.Dispose();
		}

		/// <summary>
		/// Initializes this wrapper from one and only method
		/// </summary>
		/// <param name="refMethod"></param>
		internal void InitializeAsOneMethodWrapper(IFWDynamicMethodInfo refMethod)
		{
			// Switches to one-method mode. It removes every method and same-named property
			// registered from the descriptor, then exposes each parameter as a property. It
			// finally adds a Result property and a parameterless Refresh, and the trailing Refresh
			// call queues the first load.
			IFWDynamicObjectTypeDescriptor refDynamicDescriptor = this.WrappedObjectType as IFWDynamicObjectTypeDescriptor;
			if(refDynamicDescriptor == null)
			{
				return;
			}
			this.m_refUniqueMethodInfo = refMethod;
			foreach(var refMethodInfo in refDynamicDescriptor.Methods)
			{
				this.UnregisterDynamicMethod(refMethodInfo.Name);
				this.UnregisterDynamicProperty(refMethodInfo.Name);
			}

			// Only GET is allowed. When this throws, the unique method is already recorded and the
			// earlier registrations are already removed.
			Google.Apis.Discovery.IMethod refExternalAssetMethod = this.m_refUniqueMethodInfo.Metadatas["Infos"] as Google.Apis.Discovery.IMethod;
			if(!"GET".Equals(refExternalAssetMethod.HttpMethod))
			{
				throw (new IFWExternalAssetException("A PUT, POST or DELETE method cannot be defined as Interface Asset. The associated resource should be used !"));
			}
			// The category is the external method's title when non-empty, otherwise its name. It
			// is applied to each parameter's composer metadata and to Refresh.
			string strCategory = refExternalAssetMethod.Name;
			if(refExternalAssetMethod is IFWExternalAssetMethod)
			{
				string strInterfaceTitle = (refExternalAssetMethod as IFWExternalAssetMethod).Title;
				if(!string.IsNullOrEmpty(strInterfaceTitle))
				{
					strCategory = strInterfaceTitle;
				}
			}

			foreach(var refParameterInfo in refMethod.Parameters)
			{
				IFWExternalAssetParameter refExternalParameter = null;
				// The external definition is looked up among the method's parameters first, then
				// among the top properties. It only affects the read-only flag.
				if(refExternalAssetMethod.Parameters.ContainsKey(refParameterInfo.Name))
				{
					refExternalParameter = refExternalAssetMethod.Parameters[refParameterInfo.Name] as IFWExternalAssetParameter;
				}
				else
				{
					var externalAssetParameters = this.Protocol.GetTopProperties(false);
					if(externalAssetParameters != null)
					{
						foreach(Google.Apis.Discovery.IParameter refParameter in externalAssetParameters)
						{
							if(refParameterInfo.Name.Equals(refParameter.Name))
							{
								refExternalParameter = refParameter as IFWExternalAssetParameter;
								break;
							}
						}
					}
				}
				bool blIsRegisteredPropertyReadOnly = true;
				if(refExternalParameter != null)
				{
					blIsRegisteredPropertyReadOnly = refExternalParameter.ReadOnly == false;
				}


				IFWDynamicPropertyInfo refDynamicProperty = this.RegisterDynamicProperty(refParameterInfo.Name, refParameterInfo.Type, refParameterInfo.DefaultValue, true, blIsRegisteredPropertyReadOnly, refParameterInfo.DefaultValue);
				if(refParameterInfo.Metadatas != null)
				{
					foreach(var keyValue in refParameterInfo.Metadatas)
					{

						// Hack : Adjust composer Category
						if(keyValue.Key == "Composer")
						{
							IFWComposerInfo refComposerInfo = keyValue.Value as IFWComposerInfo;
							if(refComposerInfo != null)
							{
								// IFWComposerInfo is a reference type, so this changes the
								// metadata object shared with the method's parameter info, not a
								// copy.
								refComposerInfo.Category = strCategory;
							}
						}
						refDynamicProperty.RegisterMetadata(keyValue.Key, keyValue.Value);
					}
				}

			}
			this.RegisterDynamicResultProperty(refMethod.ResultType);

			// Refresh declares no parameters because it reads them from the current property
			// values when invoked.
			this.m_refRefreshMethodInfo = new IFWDynamicMethodInfo(this, UNIQUE_METHOD_REFRESH_NAME, "Refresh the data", null, new IFWParameterInfo[0]);

			IFWComposerInfo refInfo = new IFWComposerInfo(UNIQUE_METHOD_REFRESH_NAME, "Refresh the data", UNIQUE_METHOD_REFRESH_NAME, strCategory,
				"", "", "", IFWComposerResourceRole.None, true, false, null);
			this.m_refRefreshMethodInfo.RegisterMetadata("Composer", refInfo);


			this.RegisterDynamicMethod(UNIQUE_METHOD_REFRESH_NAME, this.m_refRefreshMethodInfo);


			// Ask to init this properties
			this.InvokeDynamicMethod(UNIQUE_METHOD_REFRESH_NAME, null);
		}

		/// <summary>
		/// Registers Result once, or unconditionally when Infos is null. The map is seeded with
		/// null, so GetDynamicPropertyValue reports Result as present with a null value before the
		/// first reply. A second registration throws.
		/// </summary>
		protected IFWDynamicPropertyInfo RegisterDynamicResultProperty(IFWTypeDescriptor typType)
		{
			if(this.Infos == null || this.Infos.GetPropertyByName(this, UNIQUE_METHOD_RESULT_NAME) == null)
			{
				IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Registering property Result", IFWLogPriority.Low);
				IFWDynamicPropertyInfo item = new IFWDynamicPropertyInfo(this, UNIQUE_METHOD_RESULT_NAME, typType, true, false);
				this.m_mapDynamicPropertyNameToValue[UNIQUE_METHOD_RESULT_NAME] = null;
				this.DynamicProperties.Add(item);
				this.RaiseDynamicPropertyAdded(item);
				return item;
			}
			else
			{
				throw (new Exception("A property with the name 'Result' is already referenced"));
			}
		}
	}
}

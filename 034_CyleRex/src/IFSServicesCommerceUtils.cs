using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace CyleRex
{
    public class CookieBehavior : IEndpointBehavior
    {
        public void Validate(ServiceEndpoint endpoint){}

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters){}

        /// <summary>
        /// The inspector is added on the dispatch side only. The client side leaves the runtime
        /// unchanged.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // Create a dispatch message inspector
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new AuthenticatedMessageInspector());
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime){}

    }

    public class AuthenticatedMessageInspector : IDispatchMessageInspector
    {
        /// <summary>
        /// The header is only touched when the request carries an HTTP property, so non-HTTP
        /// bindings pass through unchanged.
        /// </summary>
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            #region Change Request

            HttpRequestMessageProperty httpRequestMessage;
            object httpRequestMessageObject;

            if (request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out httpRequestMessageObject))
            {
                httpRequestMessage = httpRequestMessageObject as HttpRequestMessageProperty;
                if (httpRequestMessage != null)
                    httpRequestMessage.Headers.Add("Cookie", "cookie1=blah; cookie2=blah2");
                // Do something with the headers.  In a WCF service, one might want headers to affect
                // variables in the scope of the entire service class.  For example, an authentication header
                // could be used to populate a variable regarding the current connection's authorization level.
                // The variables could then be checked in the method before performing sensitive operations.
            }

            #endregion
            
            // A null return means BeforeSendReply always receives a null correlationState.
            return null;

        }
        /// <summary>
        /// The reply is changed only when an HTTP response property is present; otherwise it is
        /// sent as is.
        /// </summary>
        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            #region Get Response

            HttpResponseMessageProperty httpResponseMessage;
            object httpResponseMessageObject;

            // Change reply
            if (reply.Properties.TryGetValue(HttpResponseMessageProperty.Name, out httpResponseMessageObject))
            {
                httpResponseMessage = httpResponseMessageObject as HttpResponseMessageProperty;
                if (httpResponseMessage != null)
                    httpResponseMessage.Headers.Add("Cookie", "cookie1=blah; cookie2=blah2");
            }

            #endregion
        }
    }
}

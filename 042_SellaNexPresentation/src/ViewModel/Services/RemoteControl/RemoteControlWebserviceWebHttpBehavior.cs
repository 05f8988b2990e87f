/*
 * Endpoints using this behavior get a custom operation selector in place of the standard one. When
 * the base selector finds no matching URI template, the selector rewrites "/input/rfid/" to
 * "/input/tags/" in the message's To address and tries the match again, so old-style rfid paths
 * reach the tags operations.
 */
using System;
using System.Linq;

using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace SellaNex.Presentation.ViewModel.Services.RemoteControl
{
    public class RemoteControlWebserviceWebHttpBehavior : WebHttpBehavior     
    {
        /// <summary>
        /// WCF calls this while applying the behavior to an endpoint, so every request on that
        /// endpoint passes through the selector below.
        /// </summary>
        protected override WebHttpDispatchOperationSelector GetOperationSelector(ServiceEndpoint refEndpoint)
        {
            return new RemoteControlWebServiceWebHttpDispatchOperationSelector(refEndpoint);
        }
    }

    public class RemoteControlWebServiceWebHttpDispatchOperationSelector : WebHttpDispatchOperationSelector
    {        
        public RemoteControlWebServiceWebHttpDispatchOperationSelector(ServiceEndpoint endpoint)
            : base(endpoint)
        { 
        }

        protected override string SelectOperation(ref Message refMessage, out bool bUriMatched)
        {
            string result = base.SelectOperation(ref refMessage, out bUriMatched);
            if (!bUriMatched)
            {
                //special model for compatibility V2
                var uri = refMessage.Headers.To.AbsoluteUri;
                if (!string.IsNullOrEmpty(uri) && uri.Contains("/input/rfid/"))
                {
                    // Replace changes every occurrence, not only the first; for example
                    // ".../input/rfid/5" becomes ".../input/tags/5".
                    uri = uri.Replace("/input/rfid/", "/input/tags/");
                    refMessage.Headers.To = new Uri(uri);
                    // The retry overwrites bUriMatched, so the caller sees whether the rewritten
                    // address matched.
                    result = base.SelectOperation(ref refMessage, out bUriMatched);
                }
            }
            return result;
        }

        protected string RedirectMessage(ref Message refMessage, Uri refUri)
        {
            string strOperationName = null;

            // A null URI yields a null operation name; otherwise the URI is stored under
            // "WebHttpRedirect" and an empty name is returned.
            if (refUri != null)
            {
                refMessage.Properties.Add("WebHttpRedirect", refUri);
                strOperationName = "";
            }

            return strOperationName;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;

namespace SellaNex.Presentation.ViewModel.Services.RemoteControl
{
    /// <summary>
    /// Class with static helpers to managed WCF connections
    /// </summary>
    public static class RemoteControlHelper
    {        
        /// <summary>
        /// Reads the port from the application configuration on every call, so a changed setting is
        /// picked up without restarting the service.
        /// </summary>
        static public int GetWebservicesPort()
        {
            var conf = SellaNex.Common.IFWApplicationConfiguration.GetConfig();
            return conf.RemoteControlPort;
        }

        /// <summary>
        /// This method allows to set the response of a WCF service to XML or JSON.
        /// </summary>        
        static public void SetOutgoingResponseFormat(string strFormat)
        {
            // Null, empty or any value other than "xml" or "json" leaves the current response
            // format unchanged.
            if (!String.IsNullOrEmpty(strFormat))
            {
                if (strFormat.Equals("xml", StringComparison.OrdinalIgnoreCase))
                {
                    if (WebOperationContext.Current != null)
                    {
                        // Set the output form to XML
                        WebOperationContext.Current.OutgoingResponse.Format = WebMessageFormat.Xml;
                    }
                }
                else if (strFormat.Equals("json", StringComparison.OrdinalIgnoreCase))
                {
                    if (WebOperationContext.Current != null)
                    {
                        // Set the output form to JSON
                        WebOperationContext.Current.OutgoingResponse.Format = WebMessageFormat.Json;
                    }
                }
            }
        }

        /// <summary>
        /// This method allows to set the response of a WCF service to XML or JSON.
        /// </summary>        
        static public void SetOutgoingResponseFormat()
        {
            // Outside a WCF web operation there is no context, so the call does nothing.
            var context = WebOperationContext.Current;
            if (context == null) return; 
            var accept = context.IncomingRequest.Accept;

            // A plain substring test: any Accept header that mentions "application/json" anywhere
            // selects JSON, and everything else, including a missing header, falls back to XML.
            if (accept != null && accept.Contains("application/json"))
            {
                context.OutgoingResponse.Format = WebMessageFormat.Json;
            }
            else
            {
                context.OutgoingResponse.Format = WebMessageFormat.Xml;
            }
        }

        /// <summary>
        /// Get the URL the current WCF request was addressed to.
        /// </summary>
        /// <returns>The calling URL, or null if not available</returns>
        static public string GetCallingUrl()
        {
            // Each link of the chain can be null outside a request or for messages without a To
            // header, so every step is checked before use.
            if (OperationContext.Current != null &&
                OperationContext.Current.RequestContext != null &&
                OperationContext.Current.RequestContext.RequestMessage != null &&
                OperationContext.Current.RequestContext.RequestMessage.Headers != null &&
                OperationContext.Current.RequestContext.RequestMessage.Headers.To != null)
            {
                return OperationContext.Current.RequestContext.RequestMessage.Headers.To.ToString();
            }

            return null;
        }

        /// <summary>
        /// Redirect the current WCF response to the given URL.
        /// </summary>
        static public void RedirectToUrl(string strNewUrl)
        {
            if (WebOperationContext.Current != null)
            {
                // 302 Found with a Location header; the client, not the service, performs the
                // second request.
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Found;
                WebOperationContext.Current.OutgoingResponse.Location = strNewUrl;
            }
        }

        /// <summary>
        /// Redirect the current WCF request to the matching inner webservice.
        /// </summary>
        static public void RedirectCurrentWebserviceToInnerWebservice()
        {
            string strCurrentUrl = GetCallingUrl();
            if (!String.IsNullOrEmpty(strCurrentUrl))
            {
                // The longer name is tried first so that "telvefenpresentationplayer" becomes
                // ".../inner" once, instead of matching the shorter "telvefen" prefix inside it.
                string strNewUrl = ReplaceFirstOccurence(strCurrentUrl, "telvefenpresentationplayer", "telvefenpresentationplayer/inner");
                // Equal means the first name was absent, so only then is the shorter name tried.
                if (strNewUrl.Equals(strCurrentUrl))
                {
                    // If neither name is present the URL is unchanged and the client is redirected
                    // to the same address.
                    strNewUrl = ReplaceFirstOccurence(strNewUrl, "telvefen", "telvefen/inner");
                }

                if (!String.IsNullOrEmpty(strNewUrl))
                {
                    RedirectToUrl(strNewUrl);
                }
            }
        }

        /// <summary>
        /// Parse a comma-separated list of key/value pairs.
        /// </summary>
        /// <returns>The parsed pairs, or null if the list is empty or has an odd number of items</returns>
        static public Dictionary<string, string> ParseListParams(string strListParams)
        {
            Dictionary<string, string> refDictParams = null;

            if(!String.IsNullOrEmpty(strListParams))
            {
                var arrParams = strListParams.Split(',');
                // Items are taken as key,value pairs, so "a,1,b,2" gives {a:1, b:2}; an odd count
                // such as "a,1,b" yields null rather than a partial result.
                if ((arrParams.Length % 2) == 0)
                {
                    for (int j = 0; j < arrParams.Length; j += 2)
                    {
                        if (refDictParams == null)
                        {
                            refDictParams = new Dictionary<string, string>();
                        }

                         // Add throws ArgumentException when a key repeats, e.g. "a,1,a,2".
                         refDictParams.Add(arrParams[j], arrParams[j + 1]);
                    }
                }
            }

            return refDictParams;
        }

        static public string ReplaceFirstOccurence(string strInput, string strTextToReplace, string strReplaceBy)
        {
            // Ordinal search is not requested, so this IndexOf is culture-sensitive and
            // case-sensitive; a null input throws.
            int index = strInput.IndexOf(strTextToReplace);
            if (index < 0)
            {
                return strInput;
            }  
            return strInput.Substring(0, index) + strReplaceBy + strInput.Substring(index + strTextToReplace.Length);
        }

        /// <summary>
        /// Allow to get the unnamed arguments present in request
        /// </summary>
        /// <returns>The decoded query arguments that have a value</returns>
        static public Dictionary<string, String> GetWebserviceArguments()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();

            if (WebOperationContext.Current != null &&
                WebOperationContext.Current.IncomingRequest != null &&
                WebOperationContext.Current.IncomingRequest.UriTemplateMatch != null)
            {
                var querystring = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters;

                if (querystring != null)
                {
                    foreach (var key in querystring.Keys)
                    {
                        string strKey = key as string;
                        string strValue = querystring[key as string];
                        // Arguments with an empty value are dropped entirely, not stored with an
                        // empty or null value.
                        string strDecodedValue = !String.IsNullOrEmpty(strValue) ? strValue : null; 
                        
                        // Add throws if a key repeats.
                        if(!String.IsNullOrEmpty(strDecodedValue))
                            dic.Add(strKey, strDecodedValue);
                    }
                }                
            }

            return dic;
        }
    }
}

/*
 * Declares an asynchronous HTTP client. Body, content type, timeout, user agent, headers,
 * parameters and proxy are set on the instance, then a GET or POST is issued with a callback that
 * receives the response.
 */
using System;
using System.Collections.Generic;
using System.Net;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Network
{
    /// <summary>
    /// None is 0 and is therefore the default status.
    /// </summary>
    public enum ResponseStatus
    {
        None,
        Completed,
        Error
    }

    #region Interface
    
    public interface IIFWRestClient
    {
        string RequestBody { get; set; }
        string RequestContentType { get; set; }
        int Timeout { get; set; }
        string UserAgent { get; set; }
        IList<HttpHeader> Headers { get; }
        IList<HttpParameter> Parameters { get; }
        IWebProxy Proxy { get; set; }

        void AddParameter(string name, string value);

        void POSTAsync(string Url, System.Action<IFWHttpResponse> callback);

        void GETAsync(string Url, System.Action<IFWHttpResponse> callback);
    }
    #endregion
}

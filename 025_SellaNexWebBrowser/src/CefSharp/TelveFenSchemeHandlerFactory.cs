/*
 * Creates resource handlers for a custom scheme by looking up the request URL's host in a map of
 * handler types; a new handler instance is built for each request.
 */
using CefSharp;
using System;
using System.Collections.Generic;

namespace SellaNex.WebBrowser.CefSharp
{
    internal class TelveFenSchemeHandlerFactory : ISchemeHandlerFactory
    {
        private IResourceHandler _lastHandler;

        private Dictionary<string, Type> _internalHandlers = new Dictionary<string, Type>();

        public TelveFenSchemeHandlerFactory()
            : base()
        {
            _internalHandlers.Add("youtube", typeof(YoutubeSchemeHandler));
        }

        public IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request)
        {
            Uri uri = new Uri(request.Url);
            // Any other host returns null, so CEF handles the request without a custom handler.
            if (_internalHandlers.TryGetValue(uri.Host, out Type type))
            {
                return (IResourceHandler)Activator.CreateInstance(type);
            }
            return null;
        }

    }
}

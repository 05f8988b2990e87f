// Stands in for DropNet.Exceptions.DropboxException of the DropNet library: an error answer of the
// Dropbox API, with its HTTP status.
using System;
using System.Net;

namespace DropNet.Exceptions
{
    public class DropboxException : Exception
    {
        public DropboxException(HttpStatusCode statusCode, string message) : base((int)statusCode + " " + message)
        {
        }
    }
}

/*
 * Exception thrown by FlickrClient.CheckApiKey when ApiKey is null or empty.
 */
using System;

namespace TelveFen.Flickr.InterFaceAsset
{
    internal class ApiKeyRequiredException : Exception
    {
        public ApiKeyRequiredException()
        {
        }
    }
}

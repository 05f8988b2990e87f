/*
 * Exception thrown by FlickrClient.CheckSigned when ApiSecret is null or empty.
 */
using System;

namespace TelveFen.Flickr.InterFaceAsset
{
    internal class SignatureRequiredException : Exception
    {
        public SignatureRequiredException()
        {
        }
    }
}

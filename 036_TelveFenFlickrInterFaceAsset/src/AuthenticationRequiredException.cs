/*
 * Exception type with a single parameterless constructor, adding no members or message.
 */
using System;

namespace TelveFen.Flickr.InterFaceAsset
{
    internal class AuthenticationRequiredException : Exception
    {
        public AuthenticationRequiredException()
        {
        }
    }
}

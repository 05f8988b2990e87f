/*
 * Callback signature that receives an image's source URI and the URI of its cached file.
 */
using System;

namespace SellaNex.Helpers
{
    public delegate void IFWImageCachedCallback(Uri sourceUri, Uri cachedFileUri);
}

/*
 * Keeps image bytes in one process-wide dictionary keyed by Uri. GetImage returns the bytes last
 * stored with StoreImage, or null for a null or unknown Uri.
 */
using System;
using System.Collections.Generic;
using SellaNex.Helpers;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Assets.DomainComponents.Medias
{
    public class IFWImageCache
    {
        public static byte[] GetImage(Uri uri)
        {
            if (uri != null && s_LoadedImages.ContainsKey(uri))
            {
                IFWLoggerHelper.WriteGeneralEntry(null, "Image " + uri + " is in cache :)", IFWLogPriority.Low);
                return s_LoadedImages[uri].Bytes;
            }
            return null;
        }

        public static void StoreImage(Uri uri, byte[] image)
        {
            // Overwrites any entry for an equal Uri; a null Uri makes the Dictionary indexer throw
            // ArgumentNullException.
            s_LoadedImages[uri] = new LoadedImage() { Bytes = image };
        }

        private static Dictionary<Uri, LoadedImage> s_LoadedImages = new Dictionary<Uri, LoadedImage>();
    }

    internal class LoadedImage
    {
        public String LocalFile { get; set; }

        public byte[] Bytes { get; set; }
    }
}

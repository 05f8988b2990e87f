/*
 * Holds a name, length and optional modification date; defaults are empty, -1 and null.
 */
using System;

namespace SellaNex.Composer.Services
{
    public class PhotoshopExtensionInfos
    {
        public string Name = String.Empty;
        public long Length = -1;
        public DateTime? LastModificationDate = null;
    }
}

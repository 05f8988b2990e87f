/*
 * Lists the two ways tile images can be cached: in memory, or as persistent files on disk. Each is
 * tagged with a display name and a description.
 */
using SellaNex.Attributes;
using System;
using System.ComponentModel;

namespace SellaNex.Maps.Common
{
    public enum IFWTileCacheType
    {
        [IFWComposer(DisplayedName = "Memory", IsBrowsable = true)]
        [Description("Store tile images in memory.")]
        Memory,
        [IFWComposer(DisplayedName = "File", IsBrowsable = true)]
        [Description("Store tile images as files on hard drive. This cache is persitent.")]
        File,
    }
}

// Stands in for the tile sources of the WPF Deep Zoom viewer (DeepZoom.dll): the multi-scale image
// a MultiScaleImage shows, here only the Deep Zoom .dzi file it comes from.
using System;

namespace DeepZoom
{
    public abstract class MultiScaleTileSource
    {
    }

    /// <summary>
    /// A Deep Zoom image given by its .dzi file (the tiles stand in the sibling "<name>_files" folder).
    /// </summary>
    public class DeepZoomImageTileSource : MultiScaleTileSource
    {
        public DeepZoomImageTileSource(Uri sourceUri)
        {
            UriSource = sourceUri;
        }

        public Uri UriSource { get; private set; }
    }
}

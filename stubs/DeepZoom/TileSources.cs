// Stands in for the tile sources of the WPF Deep Zoom viewer (DeepZoom.dll): the description of a
// multi-scale image, read from a Deep Zoom .dzi file.
using System;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace DeepZoom
{
    public abstract class MultiScaleTileSource
    {
        protected MultiScaleTileSource(long imageWidth, long imageHeight, int tileSize, int tileOverlap)
        {
            ImageSize = new Size(imageWidth, imageHeight);
            TileSize = tileSize;
            TileOverlap = tileOverlap;
        }

        public Size ImageSize { get; private set; }
        public int TileSize { get; private set; }
        public int TileOverlap { get; private set; }
    }

    /// <summary>
    /// A Deep Zoom image: the .dzi file gives the full size, the tile size and overlap; the tiles
    /// stand in the sibling "<name>_files" folder.
    /// </summary>
    public class DeepZoomImageTileSource : MultiScaleTileSource
    {
        public DeepZoomImageTileSource(Uri sourceUri)
            : this(sourceUri, XDocument.Load(sourceUri.IsAbsoluteUri && sourceUri.IsFile ? sourceUri.LocalPath : sourceUri.OriginalString))
        {
        }

        private DeepZoomImageTileSource(Uri sourceUri, XDocument document)
            : base(ReadSize(document, "Width"), ReadSize(document, "Height"), ReadAttribute(document.Root, "TileSize"), ReadAttribute(document.Root, "Overlap"))
        {
            UriSource = sourceUri;
        }

        public Uri UriSource { get; private set; }

        private static long ReadSize(XDocument document, string name)
        {
            XElement size = document.Root.Elements().First(e => e.Name.LocalName == "Size");
            return ReadAttribute(size, name);
        }

        private static int ReadAttribute(XElement element, string name)
        {
            return int.Parse(element.Attribute(name).Value);
        }
    }
}

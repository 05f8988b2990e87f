// Stands in for GMap.NET.PureImage and GMap.NET.PureImageProxy of GMap.NET: a decoded tile image with
// its encoded bytes, and the codec that turns bytes into tile images of one UI toolkit.
namespace GMap.NET
{
    using System;
    using System.IO;

    public abstract class PureImage : IDisposable
    {
        /// <summary>The encoded tile, as downloaded or read from a cache.</summary>
        public MemoryStream Data;

        public abstract void Dispose();
    }

    public abstract class PureImageProxy
    {
        public abstract PureImage FromStream(Stream stream);

        public abstract bool Save(Stream stream, PureImage image);

        /// <summary>
        /// Decodes a tile from bytes; the image keeps the bytes as its Data (their buffer stays
        /// readable through GetBuffer).
        /// </summary>
        public PureImage FromArray(byte[] data)
        {
            var m = new MemoryStream(data, 0, data.Length, false, true);
            var pi = FromStream(m);

            if (pi != null) {
                m.Position = 0;
                pi.Data = m;
            }
            else {
                m.Dispose();
            }

            return pi;
        }
    }
}

// Stands in for GMap.NET.CacheProviders.MemoryCache and GMap.NET.Internals.RawTile of GMap.NET: the
// in-memory store of encoded tiles, keyed by provider, tile position and zoom, trimmed to a capacity in
// megabytes, oldest tiles first.
namespace GMap.NET.Internals
{
    /// <summary>Key of a tile: provider number, tile position and zoom.</summary>
    internal struct RawTile
    {
        public int Type;
        public GPoint Pos;
        public int Zoom;

        public RawTile(int Type, GPoint Pos, int Zoom)
        {
            this.Type = Type;
            this.Pos = Pos;
            this.Zoom = Zoom;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is RawTile)) {
                return false;
            }

            var other = (RawTile)obj;
            return Type == other.Type && Pos == other.Pos && Zoom == other.Zoom;
        }

        public override int GetHashCode()
        {
            return Type ^ Pos.GetHashCode() ^ (Zoom << 24);
        }
    }
}

namespace GMap.NET.CacheProviders
{
    using System;
    using System.Collections.Generic;
    using GMap.NET.Internals;

    public class MemoryCache : IDisposable
    {
        private readonly Dictionary<RawTile, byte[]> m_mapTiles = new Dictionary<RawTile, byte[]>();
        private readonly LinkedList<RawTile> m_lstOrder = new LinkedList<RawTile>();
        private long m_nBytes;

        /// <summary>Most megabytes kept once RemoveOverload has run.</summary>
        public double Capacity = 22;

        /// <summary>Megabytes held.</summary>
        public double Size
        {
            get
            {
                lock (m_mapTiles) {
                    return m_nBytes / 1048576.0;
                }
            }
        }

        internal byte[] GetTileFromMemoryCache(RawTile tile)
        {
            lock (m_mapTiles) {
                byte[] data;
                return m_mapTiles.TryGetValue(tile, out data) ? data : null;
            }
        }

        internal void AddTileToMemoryCache(RawTile tile, byte[] data)
        {
            if (data == null) {
                return;
            }

            lock (m_mapTiles) {
                byte[] old;
                if (m_mapTiles.TryGetValue(tile, out old)) {
                    m_nBytes -= old.Length;
                    m_lstOrder.Remove(tile);
                }

                m_mapTiles[tile] = data;
                m_lstOrder.AddLast(tile);
                m_nBytes += data.Length;
            }
        }

        /// <summary>Drops the oldest tiles until the cache holds no more than Capacity.</summary>
        internal void RemoveOverload()
        {
            lock (m_mapTiles) {
                while (m_lstOrder.Count > 0 && m_nBytes / 1048576.0 > Capacity) {
                    var oldest = m_lstOrder.First.Value;
                    m_lstOrder.RemoveFirst();
                    m_nBytes -= m_mapTiles[oldest].Length;
                    m_mapTiles.Remove(oldest);
                }
            }
        }

        public void Clear()
        {
            lock (m_mapTiles) {
                m_mapTiles.Clear();
                m_lstOrder.Clear();
                m_nBytes = 0;
            }
        }

        public void Dispose()
        {
            Clear();
        }
    }
}

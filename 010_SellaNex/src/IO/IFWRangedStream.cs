/*
 * Exposes a read-only window of another stream, from an absolute start offset up to an absolute
 * end offset or, when the end is -1, up to the end of the base stream. Position and Length are
 * reported relative to the start, while reads are clamped against the base stream's absolute
 * position. The wrapper owns the base stream and disposes it with itself.
 */
using System;
using System.IO;

namespace SellaNex.IO
{
    public class IFWRangedStream : Stream
    {
        private Stream m_baseStream;
        private long m_startOffset;
        /// <summary>
        /// Absolute offset in the base stream where the window stops; -1 means the window runs to
        /// the base stream's end.
        /// </summary>
        private long m_endOffset;

        public IFWRangedStream(Stream s, long start, long end)
        {
            // A negative end skips this check, so -1 leaves the range open-ended.
            if (end > -1 && end < start)
            {
                throw new ArgumentException("End cannot be lower than start");
            }

            m_baseStream = s;
            m_startOffset = start;

            // Reads the base stream's Length, so the stream must support it.
            if (end > s.Length || start > s.Length)
            {
                throw new InvalidOperationException("Cannot constrain to an offset larger than the base stream");
            }
            m_endOffset = end;
        }

        public override long Length
        {
            get
            {
                if (m_endOffset > -1)
                {
                    // For start 10 and end 50 the window is 40 bytes long.
                    return m_endOffset - m_startOffset;
                }
                else
                {
                    return m_baseStream.Length - m_startOffset;
                }
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // don't read through the end of the stream.
            if (m_endOffset > -1 && count + m_baseStream.Position > m_endOffset)
            {
                // Both values are absolute base positions. Example: end 50, base position 45 and
                // count 20 give 65 > 50, so count becomes 5.
                count = (int)(m_endOffset - m_baseStream.Position);
            }
            
            return m_baseStream.Read(buffer, offset, count);
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return m_baseStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Position
        {
            get
            {
                return m_baseStream.Position - m_startOffset;
            }
            set
            {
                m_baseStream.Position = value + m_startOffset;
            }
        }

        public override void Flush()
        {
            // do nothing
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // Each origin is turned into a window-relative target, and the Position setter adds
            // the start offset back.
            Position = origin == SeekOrigin.Current ? Position + offset
                : origin == SeekOrigin.End ? Length + offset
                : offset;
            return Position;
        }

        public override void SetLength(long value)
        {
            throw new InvalidOperationException("Writing in a RangedStream is not supported");
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new InvalidOperationException("Writing in a RangedStream is not supported");
        }

        /// <summary>
        /// Disposing the window also disposes the base stream.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_baseStream != null)
            {
                m_baseStream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

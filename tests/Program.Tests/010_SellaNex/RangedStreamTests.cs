/*
 * Checks that seeking in a ranged stream counts positions from the start of the range, for both
 * the End and the Current origins.
 */
using System.IO;
using SellaNex.IO;
using Xunit;

namespace Program.Tests
{
    public class RangedStreamTests
    {
        [Fact]
        public void Seek_UsesTheOrigin()
        {
            var stream = new IFWRangedStream(new MemoryStream(new byte[] { 0, 1, 2, 3, 4, 5, 6, 7 }), 2, 6);

            // Bytes 2 to 5 form the range, so its length is 4. End minus 1 is position 3, which is
            // underlying byte 5.
            Assert.Equal(3, stream.Seek(-1, SeekOrigin.End));
            Assert.Equal(5, stream.ReadByte());
            // After the read the position is 4, and 4 - 3 = 1, which is underlying byte 2 + 1 = 3.
            Assert.Equal(1, stream.Seek(-3, SeekOrigin.Current));
            Assert.Equal(3, stream.ReadByte());
        }
    }
}

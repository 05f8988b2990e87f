using System.IO;
using System.Text;

namespace LandeRa.Helpers
{
    public class ConvertHelper
    {
        /// <summary>
        /// Reads text from bytes: the byte order mark decides the encoding, UTF-8 without one.
        /// The mark itself is not part of the result.
        /// </summary>
        public static string ConvertBytesToString(byte[] bytes)
        {
            using (var reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
